// 動画キャプチャのモンスター挙動対策のためにUI系のアニメーションをすべて等倍に戻す
// あらゆる部分のサービスは一時停止してスロー処理がはいらないようにする

public class MovieCapture : UnityEngine.MonoBehaviour
{
	public UnityEngine.Camera 	m_camera;
	public CameraCapture		m_add_capture_component;

	private static MovieCapture m_inst = null;
	public static void BeginCapture()
	{
		#if BuildForDev
		if( m_inst == null ){ return; }
		if( IsCapture() ){ return; }

		var script_cam		= m_inst.m_camera.GetComponent<CameraCapture>();
		if( script_cam != null ){ return; }
		m_inst.m_add_capture_component = m_inst.m_camera.gameObject.AddComponent<CameraCapture>(); 
		#endif
	}
	public static void EndCapture()
	{
		#if BuildForDev
		if( m_inst == null ){ return; }
		if( IsCapture() == false ){ return; }
		UnityEngine.Object.Destroy( m_inst.m_add_capture_component );
		m_inst.m_add_capture_component = null;
		#endif
	}

	public static void PauseCapture( bool _enable )
	{
		#if BuildForDev
		if( m_inst == null ){ return; }
		if( IsCapture() == false ){ return; }
		m_inst.m_add_capture_component.Pause( _enable );
		#endif
	}

	public static bool IsCapture()
	{
		if( m_inst != null )
		{
			return m_inst.m_add_capture_component != null;
		}
		return false;
	}


	void Awake()
	{
		#if BuildForDev
		m_inst = this;
		#endif
	}
	void Update()
	{
		if( IsCapture() )
		{
			// キャプチャ中にUI系の等倍チェック関係を通常に戻す
			var ary_tweens = UnityEngine.Object.FindObjectsOfType( typeof(UITweener) );
			foreach( var tween in ary_tweens ){ (tween as UITweener).ignoreTimeScale = false; }
			var ary_pos = UnityEngine.Object.FindObjectsOfType( typeof(SpringPosition) );
			foreach( var pos in ary_pos ){ (pos as SpringPosition).ignoreTimeScale = false; }
		}
	}
}
