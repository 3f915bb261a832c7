/*
 * Only holds inspector-assigned arrays of atlas GameObjects, fonts and shaders; it has no logic of
 * its own.
 */
using UnityEngine;


//--------------------------------------
//	class ResourceList
//--------------------------------------
public class ResourceList : MonoBehaviour
{
	public GameObject[]	m_atlas_list;
	public Font[]		m_font_list;
	public Shader[]		m_shader_list;
}
