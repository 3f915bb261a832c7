/*
 * Keeps a single scene-persistent component that flattens six inspector shader arrays into a
 * static table of shaders paired with the CRC32 of their names, then warms up all shaders. Find
 * first scans that table for a CRC match on the requested name. It falls back to Shader.Find only
 * when that fails, logging a warning on a miss unless _log_off is set. The table is built in the
 * first instance's Awake, so Find called before that goes straight to Shader.Find.
 */
using UnityEngine;

public class ShaderBank : MonoBehaviour {

	private class ShaderData
	{
		public int load_hdl;
		public Shader shader;
		/// <summary>
		/// CRC32 of shader.name; it stays 0 for empty slots, which Find skips by their null shader.
		/// </summary>
		public uint shader_crc;

		public ShaderData()
		{
			load_hdl = -1;
			shader = null;
			shader_crc = 0;
		}
	}

	static private ShaderBank m_inst = null;

	/// <summary>
	/// Static, so Find works without an instance reference; it stays null when all six arrays are
	/// empty or missing.
	/// </summary>
	static private ShaderData[] m_shader_data_list;
	//--------------------------------------
	//	static function
	//--------------------------------------
	public static Shader Find( string _shader_name, bool _log_off = false )
	{
		if( m_shader_data_list != null )
		{
			// Matching is by CRC alone: the requested name is hashed once and compared with each
			// stored entry in table order, and the first hit wins.
			uint shader_crc = CRC.CRC32( _shader_name );
			
			foreach( ShaderData shader_data in m_shader_data_list )
			{
				if( ( shader_data.shader != null ) && ( shader_crc == shader_data.shader_crc ) )
				{
					return shader_data.shader;
				}
			}
		}

		Shader shader = Shader.Find( _shader_name );
		if( ( shader == null ) && ( ! _log_off ) )
		{
			Debug.LogWarning( "!!! [ShaderBank] Failed shader is not found!!! -> " + _shader_name );
		}
		return shader;
	}

	public static void MaterialShaderCopy( ref Material _dst, Material _src )
	{
		// Besides the shader, only these seven named float properties are copied; all other values
		// on _dst are left as they were.
		_dst.shader	= _src.shader;
		_dst.SetFloat( "_HalfAddLum", _src.GetFloat( "_HalfAddLum" ) );
		_dst.SetFloat( "_BlendOp", _src.GetFloat( "_BlendOp" ) );
		_dst.SetFloat( "_SrcFactor", _src.GetFloat( "_SrcFactor" ) );
		_dst.SetFloat( "_DstFactor", _src.GetFloat( "_DstFactor" ) );
		_dst.SetFloat( "_ZWrite", _src.GetFloat( "_ZWrite" ) );
		_dst.SetFloat( "_ZTest", _src.GetFloat( "_ZTest" ) );
		_dst.SetFloat( "_Cull", _src.GetFloat( "_Cull" ) );
	}

	//--------------------------------------
	//	public instance function
	//--------------------------------------
	void Awake()
	{
		// A second instance removes only this component, not its GameObject, and leaves the first
		// instance's table in place.
		if( m_inst != null )
		{
			if( m_inst != this )
				Destroy( this );

			return;
		}

		m_inst	= this;
		DontDestroyOnLoad( gameObject );

		__SetupCommonShader();
	}

	private void __SetupCommonShader()
	{
		//	静的な共通シェーダ設定
		int num	= GetShaderNum();
		if( 0 < num )
		{
			// Indices run across the six arrays in a fixed order, so slot i here holds
			// GetShaderData(i).
			m_shader_data_list = new ShaderData[num];

			for( int i = 0; i < num; ++i )
			{
				m_shader_data_list[ i ] = new ShaderData();
				Shader shader = GetShaderData( i );
				if( shader != null ) {
					m_shader_data_list[ i ].shader = shader;
					m_shader_data_list[ i ].shader_crc = CRC.CRC32( shader.name );
				}
			}
		}
		Shader.WarmupAllShaders();
	}

	public int GetShaderNum()
	{
		int num = 0;
		if( m_shader_list != null ) {
			num += m_shader_list.Length;
		}
		if( m_chara_shader_list != null ) {
			num += m_chara_shader_list.Length;
		}
		if( m_common_shader_list != null ) {
			num += m_common_shader_list.Length;
		}
		if( m_effect_shader_list != null ) {
			num += m_effect_shader_list.Length;
		}
		if( m_map_shader_list != null ) {
			num += m_map_shader_list.Length;
		}
		if( m_post_effect_shader_list != null ) {
			num += m_post_effect_shader_list.Length;
		}
		
		return num;
	}
	
	/// <summary>
	/// Treats the six arrays as one list in this order, skipping null arrays. With 3 base shaders
	/// and 2 chara shaders, index 4 falls in the chara range that starts at 3 and returns
	/// m_chara_shader_list[1]. A negative index or one past the total gives null.
	/// </summary>
	public Shader GetShaderData( int _idx )
	{
		int head_idx = 0;
		
		if( m_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_shader_list.Length ) )
			{
				return m_shader_list[_idx - head_idx];
			}
			head_idx += m_shader_list.Length;
		}
		
		if( m_chara_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_chara_shader_list.Length ) )
			{
				return m_chara_shader_list[_idx - head_idx];
			}
			head_idx += m_chara_shader_list.Length;
		}
		
		if( m_common_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_common_shader_list.Length ) )
			{
				return m_common_shader_list[_idx - head_idx];
			}
			head_idx += m_common_shader_list.Length;
		}
		
		if( m_effect_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_effect_shader_list.Length ) )
			{
				return m_effect_shader_list[_idx - head_idx];
			}
			head_idx += m_effect_shader_list.Length;
		}
		
		if( m_map_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_map_shader_list.Length ) )
			{
				return m_map_shader_list[_idx - head_idx];
			}
			head_idx += m_map_shader_list.Length;
		}
		
		if( m_post_effect_shader_list != null )
		{
			if( ( head_idx <= _idx ) && ( _idx < head_idx + m_post_effect_shader_list.Length ) )
			{
				return m_post_effect_shader_list[_idx - head_idx];
			}
			head_idx += m_post_effect_shader_list.Length;
		}
		
		return null;
	}

	public Shader[]		m_shader_list;
	public Shader[]		m_chara_shader_list;
	public Shader[]		m_common_shader_list;
	public Shader[]		m_effect_shader_list;
	public Shader[]		m_map_shader_list;
	public Shader[]		m_post_effect_shader_list;
}
