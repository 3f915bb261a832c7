/*
 * Holds inspector references to two logo objects and a scene-info object.
 */
using UnityEngine;

public class SceneMain : MonoBehaviour
{
	[SerializeField]
	private GameObject	m_Logo;
	
	[SerializeField]
	private GameObject	m_LogoCRI;
	
	[SerializeField]
	private GameObject	m_SceneInfo;
}
