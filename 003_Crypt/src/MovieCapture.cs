/*
 * Each Update, while IsCapture reports a capture in progress, finds every UITweener and
 * SpringPosition in the scene and clears ignoreTimeScale on them, so their motion follows the
 * scaled game time.
 */
using UnityEngine;

public class MovieCapture : MonoBehaviour {

	static private MovieCapture m_inst = null;

	static public void BeginCapture()
	{
	}

	static public void EndCapture()
	{
	}

	static public void PauseCapture( bool _enable )
	{
	}

	static public bool IsCapture()
	{
		if( m_inst != null )
			return ( m_inst.m_add_capture_component != null );

		return false;
	}

	public Camera			m_camera;
	public CameraCapture	m_add_capture_component;


	void Awake()
	{

	}

	void Update()
	{
		if( IsCapture() == true )
		{
			// The scene is searched again on every frame, so components created during a capture
			// are also switched over.
			UnityEngine.Object[] tween_list = Object.FindObjectsOfType( typeof( UITweener ) );
			for( int i = 0, imax = tween_list.Length; i < imax; ++i )
			{ UITweener obj = tween_list[ i ] as UITweener; obj.ignoreTimeScale = false; }

			UnityEngine.Object[] spring_list = Object.FindObjectsOfType( typeof( SpringPosition ) );
			for( int i = 0, imax = spring_list.Length; i < imax; ++i )
			{ SpringPosition obj = spring_list[ i ] as SpringPosition; obj.ignoreTimeScale = false; }
		}
	}
}
