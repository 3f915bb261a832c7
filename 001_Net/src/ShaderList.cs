/*
 * Unity component holding six Inspector-filled shader arrays and exposing them as one flat,
 * zero-based list. GetShaderNum gives the combined count and GetShaderData maps an index into that
 * range, both walking the arrays in the same fixed order: m_shader_list, then chara, common,
 * effect, map and post effect. A null array counts as empty in both, which keeps their indices
 * aligned.
 */
using UnityEngine;

public class ShaderList : MonoBehaviour {
	public Shader[] m_shader_list=null;
	public Shader[] m_chara_shader_list=null;
	public Shader[] m_common_shader_list=null;
	public Shader[] m_effect_shader_list=null;
	public Shader[] m_map_shader_list=null;
	public Shader[] m_post_effect_shader_list=null;

	/// <summary>
	/// Lengths 3, null and 2, with the other three null, give 5.
	/// </summary>
	public int GetShaderNum() {
		int num = 0;
		if (m_shader_list != null) {
			num += m_shader_list.Length;
		}
		if (m_chara_shader_list != null) {
			num += m_chara_shader_list.Length;
		}
		if (m_common_shader_list != null) {
			num += m_common_shader_list.Length;
		}
		if (m_effect_shader_list != null) {
			num += m_effect_shader_list.Length;
		}
		if (m_map_shader_list != null) {
			num += m_map_shader_list.Length;
		}
		if (m_post_effect_shader_list != null) {
			num += m_post_effect_shader_list.Length;
		}
		return num;
	}

	/// <summary>
	/// idx_offset is the flat index where the current array starts; with m_shader_list of 3, chara
	/// null and common of 2, index 4 passes offset 3 and returns m_common_shader_list[1]. Negative
	/// or too-large indices fall through to null.
	/// </summary>
	public Shader GetShaderData(int _idx) {
		int idx_offset = 0;
		if (m_shader_list != null) {
			if (idx_offset <= _idx && _idx < idx_offset+m_shader_list.Length) {
				return m_shader_list [_idx - idx_offset];
			}
			idx_offset += m_shader_list.Length;
		}
		if (m_chara_shader_list != null) {
			if (idx_offset <= _idx && _idx < idx_offset+m_chara_shader_list.Length) {
				return m_chara_shader_list [_idx - idx_offset];
			}
			idx_offset += m_chara_shader_list.Length;
		}
		if (m_common_shader_list != null) {
			if (idx_offset <= _idx && _idx < idx_offset+m_common_shader_list.Length) {
				return m_common_shader_list [_idx - idx_offset];
			}
			idx_offset += m_common_shader_list.Length;
		}
		if (m_effect_shader_list != null) {
			if (idx_offset <= _idx && _idx < idx_offset+m_effect_shader_list.Length) {
				return m_effect_shader_list [_idx - idx_offset];
			}
			idx_offset += m_effect_shader_list.Length;
		}
		if (m_map_shader_list != null) {
			if (idx_offset <= _idx && _idx < idx_offset+m_map_shader_list.Length) {
				return m_map_shader_list [_idx - idx_offset];
			}
			idx_offset += m_map_shader_list.Length;
		}
		if (m_post_effect_shader_list != null) {
			if (idx_offset <= _idx && _idx < idx_offset+m_post_effect_shader_list.Length) {
				return m_post_effect_shader_list [_idx - idx_offset];
			}
			idx_offset += m_post_effect_shader_list.Length;
		}
		return null;
	}
}
