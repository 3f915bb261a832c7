/*
 * Holds the same six shader arrays as ShaderBank and exposes them as one concatenated list with
 * the same count and index lookup, but it keeps no static table and registers nothing.
 */
using UnityEngine;

public class ShaderList : MonoBehaviour
{
	public Shader[]	m_shader_list;
	public Shader[]	m_chara_shader_list;
	public Shader[]	m_common_shader_list;
	public Shader[]	m_effect_shader_list;
	public Shader[]	m_map_shader_list;
	public Shader[]	m_post_effect_shader_list;

	public int GetShaderNum()
	{
		// Null arrays count as zero, so the total can be 0 even though the component exists.
		int num = 0;
		if( m_shader_list != null )				{ num += m_shader_list.Length; }
		if( m_chara_shader_list != null )		{ num += m_chara_shader_list.Length; }
		if( m_common_shader_list != null )		{ num += m_common_shader_list.Length; }
		if( m_effect_shader_list != null )		{ num += m_effect_shader_list.Length; }
		if( m_map_shader_list != null )			{ num += m_map_shader_list.Length; }
		if( m_post_effect_shader_list != null )	{ num += m_post_effect_shader_list.Length; }
		return num;
	}
	
	
	/// <summary>
	/// Walks the arrays in declaration order, moving head_idx past each non-null one. With lengths
	/// 2, null and 4, index 5 passes the first array (0-1), ignores the null one and returns
	/// m_common_shader_list[3]. Out-of-range indices return null.
	/// </summary>
	public Shader GetShaderData( int _idx )
	{
		int head_idx = 0;
		if( m_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_shader_list.Length ) )
			{
				return m_shader_list[ _idx - head_idx ];
			}
			head_idx += m_shader_list.Length;
		}
		if( m_chara_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_chara_shader_list.Length ) )
			{
				return m_chara_shader_list[ _idx - head_idx ];
			}
			head_idx += m_chara_shader_list.Length;
		}
		if( m_common_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_common_shader_list.Length ) )
			{
				return m_common_shader_list[ _idx - head_idx ];
			}
			head_idx += m_common_shader_list.Length;
		}
		if( m_effect_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_effect_shader_list.Length ) )
			{
				return m_effect_shader_list[ _idx - head_idx ];
			}
			head_idx += m_effect_shader_list.Length;
		}
		if( m_map_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_map_shader_list.Length ) )
			{
				return m_map_shader_list[ _idx - head_idx ];
			}
			head_idx += m_map_shader_list.Length;
		}
		if( m_post_effect_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_post_effect_shader_list.Length ) )
			{
				return m_post_effect_shader_list[ _idx - head_idx ];
			}
			head_idx += m_post_effect_shader_list.Length;
		}
		return null;
	}
}
