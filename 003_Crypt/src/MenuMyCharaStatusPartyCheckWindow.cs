/*
 * Runs the confirmation window for adding a character to the party, as a set of coroutines driven
 * by a private Coroutiner that Update advances each frame. PlayShow plays the opening animation
 * and waits for the yes or no handler. It then plays the closing animation and, after a yes, may
 * first show the dismissal screen. It then shows the touch-wait message and adds the member. The
 * touch-wait and dismissal prefabs are created on demand. OnDestroy frees their resources only
 * when this class loaded them itself.
 */
using UnityEngine;
using System;
using System.Collections;

public class MenuMyCharaStatusPartyCheckWindow : MonoBehaviour
{
	private const string	MENU_TCH_WAIT_WIN = "TouchWaitWindow";
	private const string	MENU_RES_PARTY_OUT	= "PartyOut";	// 解雇画面.

	[SerializeField]
	private MenuCommonAnimation	m_CommonAnime;
	[SerializeField]
	private UILabelGradation	m_LabelUseNum;
	[SerializeField]
	private UILabelGradation	m_LabelHaveNum;
	[SerializeField]
	private GameObject			m_WindowParent;
	[SerializeField]
	private GameObject			m_ButtonYesParent;
	[SerializeField]
	private GameObject			m_ButtonNoParent;
	[SerializeField]
	private UIFont				m_FontSkip;
	[SerializeField]
	private UIFont				m_FontRodin;

	/// <summary>
	/// Cost passed to MenuGameDataUtil.AddPartyMember when the character is added.
	/// </summary>
	public int HireMoney{ get; set; } // かかるゼニー.

	/// <summary>
	/// Sound effect id played after a confirmed yes; 0 plays nothing.
	/// </summary>
	private int	m_se_yes;
	public int SEYes{
		get{ return m_se_yes; }
		set{ m_se_yes = value; }
	}

	/// <summary>
	/// Text put into the touch-wait window shown after the player confirms.
	/// </summary>
	public string TouchWaitMessage{ get; set; }

	public GDDCharaStatus CharaStatus{ get; set; }

	public UILabelGradation LabelUseNum{
		get{ return m_LabelUseNum; }
	}

	public UILabelGradation LabelHaveNum{
		get{ return m_LabelHaveNum; }
	}

	private Coroutiner				m_coroutine = new Coroutiner();
	private MenuTouchWaitWindow		m_TouchWaitWindow;	// メッセージウィンドウ.
	private MenuPartyOut			m_PartyOut;			// 解雇画面.

	public	Action<bool>	OnPreFinish{ get; set; }	// 閉じる直前に呼ばれる.
	public	Action<bool>	OnFinish{ get; set; }		// 終了時に呼ばれる.

	/// <summary>
	/// Set only when CreateTouchWaitWindow had to load the resource itself, so OnDestroy removes it
	/// only in that case.
	/// </summary>
	private	bool	m_need_remove_res;				// リソースの削除が必要か.
	private	bool	m_need_remove_res_partyout;

	public	bool	Result	{ get;	private set; }	// true=OK、false=キャンセル.
	public	bool	IsBusy	{ get;	private set; }  // true=処理中.

	/// <summary>
	/// Holds Show in its wait between the open and close animations until the yes or no handler
	/// clears it.
	/// </summary>
	private bool 	m_is_loop = false;

	// 解雇ボタン座標.
	public	Vector3		PartyOutPosition{ get; set; }

	// 解雇ボタン親Transform.
	public	Transform	PartyOutParent{ get; set; }

	// 追加できるかIDでの条件に合致しているか.
	public MenuCharaApproach.AddEnableType AddEnable{ get; set; }

	// Use this for initialization.
	void Start ()
	{
		// Window and buttons stay hidden until PlayShow starts Show.
		this.m_WindowParent.SetActive(false);
		this.m_ButtonYesParent.SetActive(false);
		this.m_ButtonNoParent.SetActive(false);
	}

	/// <summary>
	/// Each resource is removed only if its ownership flag is set, so a resource that was already
	/// loaded elsewhere is left for its owner.
	/// </summary>
	void OnDestroy ()
	{
		if( this.m_need_remove_res ){
			MenuResourceManager.RemoveResource( MENU_TCH_WAIT_WIN );
		}
		if( this.m_TouchWaitWindow ){
			Destroy( this.m_TouchWaitWindow );
		}
		if( this.m_need_remove_res_partyout ){
			MenuResourceManager.RemoveResource( MENU_RES_PARTY_OUT );
		}
		if( this.m_PartyOut ){
			Destroy( this.m_PartyOut );
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// All coroutines of this class, children included, advance only here, so they pause while
		// this component is not updated.
		this.m_coroutine.MoveNext();
	}

	/// <summary>
	/// Returns at once if a window exists; otherwise reuses a loaded resource or loads it, waits,
	/// creates the window and takes ownership. The window destroys itself when it finishes, and
	/// Unity's null check then lets a later call create it again.
	/// </summary>
	private IEnumerator CreateTouchWaitWindow()
	{
		if( this.m_TouchWaitWindow != null )	yield break;
		// リソースが読み込み済みか.
		if( MenuResourceManager.IsLoadedResource( MENU_TCH_WAIT_WIN ) == true ){
			// 生成.
			this.m_TouchWaitWindow = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>( MENU_TCH_WAIT_WIN );
			yield break;
		}
		// リソースを読み込んでおく.
		MenuResourceManager.LoadResource( MENU_TCH_WAIT_WIN, 0 );
		// リソースが読み込まれるまで待つ.
		while( !MenuResourceManager.IsLoadedResource( MENU_TCH_WAIT_WIN ) ){
			yield return null;
		}
		// 生成.
		this.m_TouchWaitWindow = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>( MENU_TCH_WAIT_WIN );
		// このクラスでリソース管理.
		this.m_need_remove_res = true;
	}

	/// <summary>
	/// 解雇ウィンドウ生成.
	/// </summary>
	/// <returns>The party out.</returns>
	private IEnumerator CreatePartyOut()
	{
		// Same load-or-reuse pattern as CreateTouchWaitWindow, but the screen is placed under this
		// object's parent at z -25.
		if( this.m_PartyOut != null )	yield break;
		// リソースが読み込み済みか.
		if( MenuResourceManager.IsLoadedResource( MENU_RES_PARTY_OUT ) == true ){
			// 生成.
			this.m_PartyOut = MenuResourceManager.CreateGameObject<MenuPartyOut>( MENU_RES_PARTY_OUT );
			Common.Utility.ResetTransform( this.m_PartyOut.transform, this.transform.parent );
			this.m_PartyOut.transform.localPosition = new Vector3(0,0,-25);
			// No reference is taken here, so the removal flag is left as it is.
			yield break;
		}
		// リソースを読み込んでおく.
		MenuResourceManager.LoadResource( MENU_RES_PARTY_OUT, 0 );
		// リソースが読み込まれるまで待つ.
		while( !MenuResourceManager.IsLoadedResource( MENU_RES_PARTY_OUT ) ){
			yield return null;
		}
		// 生成.
		this.m_PartyOut = MenuResourceManager.CreateGameObject<MenuPartyOut>( MENU_RES_PARTY_OUT );
		Common.Utility.ResetTransform( this.m_PartyOut.transform, this.transform.parent );
		this.m_PartyOut.transform.localPosition = new Vector3(0,0,-25);
		// このクラスでリソース管理.
		this.m_need_remove_res_partyout = true;
	}

	/// <summary>
	/// ウィンドウ表示.
	/// </summary>
	public void PlayShow()
	{
		// IsBusy stays true until Show reaches its last line, after OnFinish has run.
		this.IsBusy = true;
		this.m_coroutine.Start( Show() );
	}

	private IEnumerator Show()
	{
		this.m_WindowParent.SetActive(true);
		// 開くアニメーション.
		{
			bool	is_end = false;
			// List index 0 is the opening tween and 1 the closing one; each wait ends when
			// OnCompeteFunc fires.
			this.m_CommonAnime.PlayListIndex = 0;
			this.m_CommonAnime.OnCompeteFunc = ()=>{
				is_end = true;
			};
			this.m_CommonAnime.RefreshTween();
			while( !is_end ){
				yield return null;
			}
		}

		// Buttons appear only after the opening tween, so no answer can arrive mid-animation.
		this.m_ButtonYesParent.SetActive(true);
		this.m_ButtonNoParent.SetActive(true);

		m_is_loop = true;
		while( this.m_is_loop ){
			yield return null;
		}

		this.m_ButtonYesParent.SetActive(false);
		this.m_ButtonNoParent.SetActive(false);
		// 閉じるアニメーション.
		{
			bool	is_end = false;
			this.m_CommonAnime.PlayListIndex = 1;
			this.m_CommonAnime.OnCompeteFunc = ()=>{
				is_end = true;
			};
			this.m_CommonAnime.RefreshTween();
			while( !is_end ){
				yield return null;
			}
		}
		this.m_WindowParent.SetActive(false);

		// 解雇できるならば解雇ウィンドウを表示.
		if( Result == true && AddEnable == MenuCharaApproach.AddEnableType.Enable && PlayDataManager.PlayerData.PartyNum >= 3 ){
			// The dismissal screen runs only after yes, with adding allowed and a party of 3 or
			// more. Its result replaces Result: with PartyNum 3, pressing yes and then cancelling
			// the dismissal leaves Result false, so nothing is added and OnFinish gets false.
			yield return this.m_coroutine.StartChild( PlayPartyOut( (bool _out)=>{ Result = _out; } ), null );
		}
		// 使うと答えたら.
		if( true == Result ){
			// 捜査限にするためのウィンドウを生成.
			yield return this.m_coroutine.StartChild( this.CreateTouchWaitWindow(), null );
			// SE.
			if( this.SEYes != 0 ){
				SoundManager.Play( SND_TYP.SE, this.SEYes );
			}
			bool	is_end = false;
			// Fixed screen position for the message window.
			this.m_TouchWaitWindow.Win.transform.localPosition = new Vector3(320,-870);
			this.m_TouchWaitWindow.WinText.text = this.TouchWaitMessage;
			this.m_TouchWaitWindow.IsAutoResize = true;
			// Finishing the message both releases the wait below and destroys the window object.
			this.m_TouchWaitWindow.OnFinish = ()=>
			{
				is_end = true;
				// ウィンドウ削除.
				GameObject.Destroy( this.m_TouchWaitWindow.gameObject );
			};
			this.m_coroutine.Start( this.m_TouchWaitWindow.Show() );
			while( is_end == false ){
				yield return null;
			}

			// キャラ追加.
			if( AddEnable == MenuCharaApproach.AddEnableType.Enable ){
				// The member is added only when AddEnable is Enable; OnPreFinish gets whether the
				// add succeeded, while OnFinish below still gets Result.
				bool is_ok = false;
				yield return this.m_coroutine.StartChild( MenuGameDataUtil.AddPartyMember( CharaStatus, HireMoney, (bool b)=>{ is_ok = b; } ), null );
				if( this.OnPreFinish != null )	this.OnPreFinish( is_ok );
			}
		}
		// Reached on every path, yes or no, so callers always hear the outcome.
		if( OnFinish != null )	OnFinish( Result );
		this.IsBusy = false;
	}

	private void OnYesButtonClick( GameObject go )
	{
		// Result must be set before the loop flag is cleared, since Show reads it right after
		// leaving the loop.
		Result = true;
		this.m_is_loop = false;
	}

	private void OnNoButtonClick( GameObject go )
	{
		Result = false;
		this.m_is_loop = false;
	}

	/// <summary>
	/// 解雇ウィンドウ表示.
	/// </summary>
	/// <param name="_OnEnd">End.</param>
	private IEnumerator PlayPartyOut( Action<bool> _OnEnd )
	{
		// Creates the screen, loads its resources, shows it, then waits until either cancel or a
		// member-out callback clears is_loop.
		yield return this.m_coroutine.StartChild( CreatePartyOut(), null );
		yield return this.m_coroutine.StartChild( this.m_PartyOut.LoadResource(), null );

		bool	is_out = false;
		bool	is_loop = true;
		MenuPartyOut.SetupParam param = new MenuPartyOut.SetupParam();
		param.m_FontRodin24 = m_FontRodin;
		param.m_FontSkip24 = m_FontSkip;
		param.m_Parent = PartyOutParent;
		param.m_localPos = PartyOutPosition;

		m_PartyOut.UseTopBlackBoard_B = true;

		param.m_OnClickCancel = ()=>{
			is_loop = false;
		};
		m_PartyOut.m_OnOutMember = ()=>{
			is_out = true;
			is_loop = false;
		};
		m_PartyOut.gameObject.SetActive( true );
		// StartChildImmediate runs the show step via the Coroutiner; the loop below waits for the
		// player.
		yield return this.m_coroutine.StartChildImmediate( m_PartyOut.Show( param ), null );

		while( is_loop ) yield return null;

		// Colliders are switched off so no further touches reach the screen while it hides and
		// unloads.
		foreach( Collider col in m_PartyOut.GetComponentsInChildren<Collider>() ){
			if( col )	col.enabled = false;
		}

		yield return this.m_coroutine.StartChild( m_PartyOut.Hide(), null );
		yield return this.m_coroutine.StartChild( m_PartyOut.UnloadResource(), null );

		GameObject.Destroy( m_PartyOut.gameObject );

		// Reports true only when a member was dismissed; cancelling reports false.
		if( _OnEnd != null )	_OnEnd( is_out );
	}
}
