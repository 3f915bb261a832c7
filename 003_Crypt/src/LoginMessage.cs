using UnityEngine;

/// <summary>
/// The message window over the title while the startup login runs: LOGGED_IN while the device keys
/// are checked, LOGIN once the game server session is open. A window shown to wait for the player
/// stays busy until a button picks START or DOWNLOAD (download all data again). Without a window in
/// the scene nothing is shown and nothing is busy.
/// </summary>
public class LoginMessage : MonoBehaviour
{
	public enum LOGIN_MESSAGE_TYPE {
		LOGGED_IN,
		LOGIN,
	}

	public enum LOGIN_MESSAGE_RESULT {
		NONE,
		START,
		DOWNLOAD,
	}

	[SerializeField]
	private GameObject m_LoggedIn;		// 認証中の表示
	[SerializeField]
	private GameObject m_Login;			// ログイン完了の表示

	private static LoginMessage s_Instance = null;

	private bool m_Wait = false;
	private LOGIN_MESSAGE_RESULT m_Result = LOGIN_MESSAGE_RESULT.NONE;

	void Awake()
	{
		if ( s_Instance != null ) {
			return;
		}
		s_Instance = this;
		gameObject.SetActive( false );
	}

	void OnDestroy()
	{
		if ( s_Instance == this ) {
			s_Instance = null;
		}
	}

	public static void Show( LOGIN_MESSAGE_TYPE _type, bool _wait_select )
	{
		if ( s_Instance == null ) {
			return;
		}
		s_Instance.m_Wait	= _wait_select;
		s_Instance.m_Result	= LOGIN_MESSAGE_RESULT.NONE;
		s_Instance.gameObject.SetActive( true );
		if ( s_Instance.m_LoggedIn != null ) {
			s_Instance.m_LoggedIn.SetActive( _type == LOGIN_MESSAGE_TYPE.LOGGED_IN );
		}
		if ( s_Instance.m_Login != null ) {
			s_Instance.m_Login.SetActive( _type == LOGIN_MESSAGE_TYPE.LOGIN );
		}
	}

	/// <summary>
	/// Ends the wait for the player; only with _close is the window put away, otherwise it stays
	/// shown (so it stays open across an error and its retry).
	/// </summary>
	public static void Hide( bool _close )
	{
		if ( s_Instance == null ) {
			return;
		}
		s_Instance.m_Wait = false;
		if ( _close ) {
			s_Instance.gameObject.SetActive( false );
		}
	}

	public static bool CheckBusy()
	{
		return s_Instance != null && s_Instance.m_Wait && s_Instance.m_Result == LOGIN_MESSAGE_RESULT.NONE;
	}

	public static LOGIN_MESSAGE_RESULT GetResult()
	{
		return s_Instance != null ? s_Instance.m_Result : LOGIN_MESSAGE_RESULT.NONE;
	}

	//  ボタン
	void OnClickStart()
	{
		m_Result = LOGIN_MESSAGE_RESULT.START;
	}

	void OnClickDownload()
	{
		m_Result = LOGIN_MESSAGE_RESULT.DOWNLOAD;
	}
}
