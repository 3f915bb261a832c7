/*
 * Serialized Inspector lists of atlas objects, fonts and shaders, with no behaviour.
 */
using UnityEngine;

// ResourceListで動作するアタッチスクリプト
public class ResourceList : MonoBehaviour
{
	[SerializeField]
	public GameObject[]		m_atlas_list;

	[SerializeField]
	public Font[]			m_font_list;

	[SerializeField]
	public Shader[]			m_shader_list;
}
