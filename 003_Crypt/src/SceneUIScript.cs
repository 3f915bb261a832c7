using UnityEngine;

/// <summary>
/// シーンのUIルート.
/// Holds the scene's SceneRenderer, the UI camera drawn after the scene camera, and the filter
/// texture that a LightData lays over the scene (FilterLightData is the light that owns it).
/// Instance is the active scene's UI object.
/// </summary>
public class SceneUIScript : MonoBehaviour
{
	private static GameObject s_Instance = null;

	[SerializeField] private SceneRenderer	m_SceneRenderer = null;
	[SerializeField] private Camera			m_Camera = null;
	[SerializeField] private UITexture		m_FilterTexture = null;

	public static GameObject Instance { get { return s_Instance; } }

	public SceneRenderer sceneRenderer { get { return m_SceneRenderer; } }

	public LightData FilterLightData { get; set; }

	void Awake()
	{
		s_Instance = gameObject;
		if( m_SceneRenderer == null )
		{
			m_SceneRenderer = GetComponentInChildren<SceneRenderer>();
		}
		if( m_Camera == null )
		{
			m_Camera = GetComponentInChildren<Camera>();
		}
	}

	void OnDestroy()
	{
		if( s_Instance == gameObject )
		{
			s_Instance = null;
		}
	}

	public void SetCameraDepth( float _depth )
	{
		if( m_Camera != null )
		{
			m_Camera.depth = _depth;
		}
	}

	/// <summary>
	/// フィルターを貼る. null なら外す.
	/// </summary>
	public void SetFilterTexture( Texture _tex )
	{
		if( m_FilterTexture != null )
		{
			m_FilterTexture.mainTexture = _tex;
			m_FilterTexture.gameObject.SetActive( _tex != null );
		}
	}
}
