/*
 * Shows a friend-menu choice window. Play fills the title and button labels from system text
 * chosen by a text type, opens the window with a tween and runs the start callbacks. A button
 * click turns the button's name into an index and queues End on a Coroutiner that Update advances
 * each frame; End plays the closing tween and reports the choice through OnEndPst. UI input is
 * enabled when opening finishes and disabled when closing begins.
 */
using UnityEngine;
using System.Collections;

public class MenuFriend_SelectWindow : MonoBehaviour 
{
	[SerializeField]
	private MenuCommonAnimation				m_window;
	[SerializeField]
	private UILabelGradation				m_window_label;
	[SerializeField]
	private UILabelGradation[]				m_button_label;
	[SerializeField]
	private UISprite[]						m_button_sprite;
	[SerializeField]
	private GameObject						m_button_cancel;

	private bool							m_is_need_confirm;
	private int								m_selected_idx = 0;


	private Coroutiner						m_coroutiner= new Coroutiner();
	private string							m_text_type = string.Empty;


	/// <summary>
	/// ウィンドウを開く前処理.
	/// </summary>
	public System.Action OnStartPre { get; set; }
	
	/// <summary>
	/// ウィンドウを開き終わった後の処理.
	/// </summary>
	public System.Action OnStartPst { get; set; }



	/// <summary>
	/// 説明ウィンドウを閉じる前の処理.
	/// </summary>
	public System.Action OnEndPre { get; set; }

	/// <summary>
	/// ウィンドウを閉じた直後の処理
	/// 
	/// decide : 0以上:該当ボタン, -1:cancel
	/// </summary>
	public System.Action<int> OnEndPst { get; set; }


	// Use this for initialization
	void Awake () 
	{
		m_button_cancel.SetActive( false );
		m_window.gameObject.SetActive( false );
	}

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_coroutiner.MoveNext();
	}

	public void Play(string _text_type ,bool _need_confirm )
	{
		m_is_need_confirm = _need_confirm;
		m_text_type = _text_type;
		if( m_window_label != null ) {
			// For a text type of "add", the title key is "friend_add_win_title", and each button i
			// is looked up under "friend_add_btn" with index i.
			m_window_label.text = GameDataManager.SearchSystemTextString( "friend_" + m_text_type + "_win_title" );
		}
		if( m_button_label != null ) {
			string text_type = "friend_" + m_text_type + "_btn";
			for( int i = 0; i < m_button_label.Length; i++ ) {
				m_button_label[i].text = GameDataManager.SearchSystemTextString( text_type ,i );
			}
		}

		if( m_window ) {
			m_window.gameObject.SetActive( true );
			if( OnStartPre != null ) {
				OnStartPre();
			}
			// Index 0 is played when opening and index 1 when closing.
			m_window.PlayListIndex = 0;
			m_window.OnCompeteFunc = () => {
				if( m_button_cancel ) {
					m_button_cancel.SetActive( true );
				}
				if( OnStartPst != null ) {
					OnStartPst();
				}
				GameManager.EnableUIControl();
			};
			m_window.RunTween();
		}
	}

	private IEnumerator End( int _sel )
	{
		// Waits one Update frame after the click before closing.
		yield return null;
		GameManager.DisableUIControl();

		if( OnEndPre != null ) {
			OnEndPre();
		}
		if( m_button_cancel ) {
			m_button_cancel.SetActive( false );
		}
		if( m_window ) {
			m_window.PlayListIndex = 1;
			m_window.OnCompeteFunc = () => {
				gameObject.SetActive( false );
				if( OnEndPst != null ) {
					OnEndPst( _sel );
				}
			};
			m_window.RunTween();
		}
	}

	private void OnButtonClick( GameObject _obj )
	{
		int sel = -1;
		if( _obj.name != "act_cancel" ) {
			// Drops the first four characters, so "abcd2" gives 2; a name with no number after
			// those characters throws a FormatException.
			sel = int.Parse( _obj.name.Substring(4) );
		}
		m_coroutiner.Start( End( sel ) );
	}
}
