/*
 * Keeps per-slot battle values for up to three players (level, HP, MP, maxima, status flags and
 * attention) and pushes them into MenuBattlePlayerStatus tabs. When EnableAutoUpdate is on, Update
 * redraws each shown tab from the arrays every frame. It also toggles a shared low-HP effect for
 * the tab of the battle's current character. LateUpdate makes the root panel follow a linked
 * panel. Active-player handling highlights either one tab or, in all-active mode, every tab, and
 * it remembers the single index so that index can be restored. Level, HP and MP setters only store
 * values that reach the tabs on the next UpdateMenu; status flags, attention, name, job and face
 * are forwarded at once.
 */
using System;
using UnityEngine;

public class MenuPlayerStatus : MonoBehaviour
{
	/// <summary>
	/// Level starts at 1 per slot while the other arrays start at zero.
	/// </summary>
	private int[]		m_LV		= new int[3]{1,1,1};
	/// <summary>
	/// A per-slot flag passed through to UpdateStatus together with the level.
	/// </summary>
	private bool[]		m_LVSync	= new bool[3];
	[SerializeField]	private
	int[]				m_HP		= new int[3];
	[SerializeField]	private
	int[]				m_MaxHP		= new int[3];
	[SerializeField]	private
	int[]				m_MP		= new int[3];
	[SerializeField]	private
	int[]				m_MaxMP		= new int[3];
	[SerializeField]	private
	ulong[]				m_SteffFlg	= new ulong[3];

	/// <summary>
	/// The vertical distance UpdateActivePlayer uses between active and inactive tab heights.
	/// </summary>
	[SerializeField]	private float					m_activeMoveHeight	 = 16f;
	[SerializeField]	private MenuBattlePlayerStatus[]	m_PlayerStatus		 = new MenuBattlePlayerStatus[3];
						/// <summary>
						/// Starts high so Start's minimum search replaces it with the lowest tab y.
						/// </summary>
						private float					m_baseStatusHeight	 = 1000f;
						/// <summary>
						/// The slot count drawn by UpdateMenu and ResetAllTabPosition; it must not
						/// exceed the three-element arrays.
						/// </summary>
						private uint					m_playerNum			 = 3;
						/// <summary>
						/// -1 means no active player; methods given index -1 fall back to this
						/// value.
						/// </summary>
						private int						m_activePlayer		 = -1;//現在アクティブプレイヤー番号
						private bool[]					m_attentionPlayer	 = new bool[3];//ゲージ割れのキャラクターの注目状態

	[SerializeField]  private bool			m_EnableAutoUpdate;
	private			  GameObject			m_LinkPanel;
	private			  Vector3				m_LinkPanelOffset;
	private			  float					m_LinkPanelDepth;
	[SerializeField]  private GameObject	m_root_panel;
	private			  Camera				m_root_camera;
					  /// <summary>
					  /// While true, ChangeActivePlayer keeps every tab active and UpdateMenu skips
					  /// the low-HP effect.
					  /// </summary>
					  bool					m_allPlayerActive	= false;		//タブを戦闘に参加している全プレイヤー数に応じて切り替える

					  /// <summary>
					  /// The shared low-HP effect supplied by SetDeadEffectObject; UpdateMenu
					  /// tolerates it being null.
					  /// </summary>
					  private GameObject	TabDeadEffect;
	
	private const float				m_activePlayerTabHeight		= 0f;
	private const float				m_medalInPlayerTabHeight	= 162f;
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	bool				AutoUpdate
	 * @brief	プロパティ
	 */
	public bool	EnableAutoUpdate
	{
		get { return m_EnableAutoUpdate; }
		set { m_EnableAutoUpdate = value; }
	}

	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	GameObject			追尾パネル
	 * @brief	プロパティ
	 */
	public GameObject			LinkPanel
	{
		get { return m_LinkPanel; }
		set { m_LinkPanel = value; }
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	Vector3				オフセット
	 * @brief	プロパティ
	 */
	public Vector3				LinkPanelOffset
	{
		get { return m_LinkPanelOffset; }
		set { m_LinkPanelOffset = value; }
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	float				深度
	 * @brief	プロパティ
	 */
	public float				LinkPanelDepth
	{
		get { return m_LinkPanelDepth; }
		set { m_LinkPanelDepth = value; }
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	_index				プレイヤー番号
	 * @return	UI					プレイヤーステータスのUI参照
	 * @brief	取得
	 */
	public MenuBattlePlayerStatus GetPlayerStatusMenu(int _index)
	{
		return m_PlayerStatus[_index];
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	何人表示か取得.
	 */
	public uint			PlayerCount
	{
		get
		{
			return m_playerNum;
		}
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	現在アクティブプレイヤー取得
	 */
	public int			ActivePlayer
	{
		get
		{
			return m_activePlayer;
		}
	}
    //------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	深度取得
	 */
	public float		CameraDepth
	{
		// Uses the camera found in Awake, so this needs a child Camera.
		get { return m_root_camera.depth; }
		set { m_root_camera.depth = value; }
	}

	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	カメラ取得
	 */
	private void Awake()
	{
		m_root_camera	= GetComponentInChildren<Camera>();
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	スタート
	 */
	private void Start()
	{
		foreach( var ps in m_PlayerStatus)
		{
			if(ps == null){continue;}

			// Keeps the minimum tab y; for example, tabs at -20, -12 and -20 give -20.
			if(m_baseStatusHeight > ps.transform.localPosition.y)
			{
				m_baseStatusHeight = ps.transform.localPosition.y;
			}
		}

		m_allPlayerActive = false;
	}
	
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	更新処理
	 */
	private void Update()
	{
		if ( EnableAutoUpdate )
		{
			UpdateMenu();
		}
	}

	private void LateUpdate()
	{
		if( m_LinkPanel != null )
		{
			// Copies the link's local x and y, sets z to 0 and adds the offset. The depth is
			// rewritten every frame here, so while a link panel is set it overrides the
			// CameraDepth setter.
			m_root_panel.transform.localPosition = new Vector3( LinkPanel.transform.localPosition.x, LinkPanel.transform.localPosition.y , 0.0f ) + LinkPanelOffset ;
			m_root_camera.depth = LinkPanelDepth;
		}
	}

	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	更新
	 */
	public void UpdateMenu()
	{
		for ( int i = 0; i < m_playerNum; i++ )
		{ 
			m_PlayerStatus[i].UpdateStatus( m_LV[i], m_HP[i], m_MaxHP[i], m_MP[i], m_MaxMP[i], m_LVSync[i] );

			//HPが減ってた時、戦闘中UIとして.
			if( !m_allPlayerActive 
				&& TabDeadEffect != null
				&& ( (i + 1) == BattleManager.GetCurrentCharaID() ) )
			{
				// Low HP means below 30% of the maximum: with MaxHP 100, HP 29 shows the effect
				// and HP 30 hides it.
				if( m_HP[i] < m_MaxHP[i] * 0.3f )
				{
					// The activeSelf check starts the animations once when the effect appears,
					// instead of restarting them every frame.
					if( !TabDeadEffect.activeSelf )
					{
						TabDeadEffect.gameObject.SetActive( true );

						MenuCommonAnimation[] animes = TabDeadEffect.GetComponentsInChildren<MenuCommonAnimation>();
						foreach( var anime in animes )
						{
							anime.RefreshTween();				// Awakeが呼ばれていないので、Tween取得
							anime.RunTween();
						}

						m_PlayerStatus[i].RefreshTabDead();		//MenuCommonAnimationでTabDead用位置変更を行うので上書き
					}
				}
				else
				{
					TabDeadEffect.gameObject.SetActive( false );
				}
			}
		}
	}
	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	開く
	 */
	public void	OpenAnime( bool _is_no_anime = false)
	{
		if( !m_root_panel.activeSelf )
		{
			m_root_panel.SetActive(true);
		}

		// PlayListIndex 0 is the open animation and 1 the close; the root panel needs a
		// MenuCommonAnimation.
		MenuCommonAnimation anime =	 m_root_panel.GetComponent<MenuCommonAnimation>();
		anime.PlayListIndex = 0;
		anime.RunTween();
	}
	//---------------------------------------------------------------------------
	/*!
	 * @param	_is_no_anime		アニメーディスフラグ
	 * @return	なし
	 * @brief	閉じる
	 */
	public void	ClosePanel( bool _is_no_anime = false)
	{
		// With no animation, the panel is hidden immediately and the close tween is not run.
		if( _is_no_anime )
		{
			m_root_panel.SetActive(false);
			return;
		}

		MenuCommonAnimation anime =	 m_root_panel.GetComponent<MenuCommonAnimation>();
		anime.PlayListIndex = 1;
		anime.RunTween();
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	プレイヤー人数更新
	 */
	public void SetupPlayerNum( uint _num )
	{
		m_playerNum		= _num;

		for( uint i = 0; i < m_PlayerStatus.GetLength(0); i++ )
		{
			// Tabs at or beyond the count switch to their empty-tab state; with _num 2, tab 2 is
			// empty and tabs 0 and 1 are normal. Null tabs are skipped.
			if( i >= _num )
			{
				if( m_PlayerStatus[i] != null )
				{
					m_PlayerStatus[i].SetPlayerNoneTabActive( true );
				}
			}
			else
			{
				if( m_PlayerStatus[i] != null )
				{
					m_PlayerStatus[i].SetPlayerNoneTabActive( false );
				}
			}
		}
	}

	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	アクティブプレイヤー切り替え
	 */
	public void ChangeActivePlayer( int _index = -1, bool _is_no_anime = true )
	{
		int beforeActivePlayer	= m_activePlayer;
		// The index is stored first, even in all-active mode, so ResetAllPlayerActive can restore
		// it later.
		m_activePlayer			= _index;

		//全員アクティブ
		if(m_allPlayerActive)
		{
			SetAllPlayerActive();
			return;
		}

		// The previous tab is deactivated before the new one is activated; passing the same index
		// leaves it active, and -1 only clears.
		if( beforeActivePlayer >= 0 )
		{
			m_PlayerStatus[beforeActivePlayer].ChangeState( MenuBattlePlayerStatus.ActiveState.Deactive );
		}
		if( m_activePlayer >= 0 )
		{
			m_PlayerStatus[m_activePlayer].ChangeState( MenuBattlePlayerStatus.ActiveState.Active );
		}
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	全員アクティブ
	 */
	public void SetAllPlayerActive()
	{
		// Expects every entry of m_PlayerStatus and the effect object from SetDeadEffectObject to
		// be non-null.
		m_allPlayerActive = true;

		//アクティブ状態
		foreach( var status in m_PlayerStatus )
		{
			status.ChangeState( MenuBattlePlayerStatus.ActiveState.Active );
		}

		//状態異常エフェクト削除
		TabDeadEffect.SetActive(false);
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	全員アクティブをもとに戻す
	 */
	public void ResetAllPlayerActive()
	{
		m_allPlayerActive = false;

		//アクティブ状態
		foreach( var status in m_PlayerStatus )
		{
			status.ChangeState( MenuBattlePlayerStatus.ActiveState.Deactive );
		}

		// Re-applies the remembered index, which is deactivated then activated again, so only that
		// tab ends active.
		ChangeActivePlayer( m_activePlayer, true );
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	メダルタブの座標を移動する
	 */
	public void MoveTabMedalIn( int _index = -1, bool _is_no_anime = false )
	{
		if( _index < 0)//指定がなければアクティブプレイヤー
		{
			_index = m_activePlayer;
		}

		GameObject ps	= m_PlayerStatus[_index].gameObject;
		TweenPosition tw = ps.GetComponent<TweenPosition>();

		// Instant mode disables the tween so it cannot move the tab back, then sets y to 162.
		// Animated mode re-targets the tab's TweenPosition from the current position to y 162 and
		// restarts it with Reset and enable.
		if( _is_no_anime )
		{
			tw.enabled	= false;
			ps.transform.localPosition = new Vector3( ps.transform.localPosition.x, m_medalInPlayerTabHeight, ps.transform.localPosition.z );
		}
		else
		{
			tw.enabled	= false;
			tw.from		= ps.transform.localPosition;
			tw.to		= new Vector3( ps.transform.localPosition.x, m_medalInPlayerTabHeight, ps.transform.localPosition.z );
			tw.Reset ();
			tw.enabled = true;
		}
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	_result_damage		結果ダメージ
	 * @param	_is_critical		クリティカルダメージフラグ
	 * @return	なし
	 * @brief	ダメージを受けた際の演出を再生する
	 */
	public void PlayDamageShake( int _index, uint _result_damage, bool _is_critical )
	{
		if( _index < 0)//指定がなければアクティブプレイヤー
		{
			_index = m_activePlayer;
		}

		m_PlayerStatus[_index].PlayDamageShake( _result_damage, _is_critical );
	}

    //------------------------------------------------------------------------
	/*!
	 * @brief	デッドエフェクト設定
	 * @param	_object		ゲームオブジェクト
	 * @return	なし
	 */
	public void SetDeadEffectObject(GameObject _object)
	{
		TabDeadEffect = _object;
	}
	
	//------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	メダルタブと通常タブの更新
	 */
	public void ResetAllTabPosition( bool _is_no_anime )
	{
		for( int i = 0; i < m_playerNum; i++ )
		{ 
			// Every shown tab is sent to y 0 (m_activePlayerTabHeight), either instantly or
			// through its TweenPosition as in MoveTabMedalIn.
			float setHeight = i == m_activePlayer ? m_activePlayerTabHeight : m_activePlayerTabHeight;
			GameObject ps	= m_PlayerStatus[i].gameObject;
			TweenPosition tw = ps.GetComponent<TweenPosition>();
			if( _is_no_anime )
			{
				tw.enabled	= false;
				ps.transform.localPosition = new Vector3( ps.transform.localPosition.x, setHeight, ps.transform.localPosition.z );
			}
			else
			{
				tw.enabled	= false;
				tw.from		= ps.transform.localPosition;
				tw.to		= new Vector3( ps.transform.localPosition.x, setHeight, ps.transform.localPosition.z );
				tw.Reset ();
				tw.enabled = true;
			}
		}
	}
	//------------------------------------------------------------------------
	/*!
	 * @param	_rate		変化率
	 * @return	なし
	 * @brief	アクティブプレイヤー切り替え
	 */
	private void UpdateActivePlayer( float _rate )
	{
		// Example: with base -20, height 16 and rate 0.25, the active tab goes to at least -16 and
		// the others to at most -8.
		float setHeight		= m_activeMoveHeight * _rate               + m_baseStatusHeight;
		float deactiveHeight= m_activeMoveHeight * ( 1.0f - _rate )    + m_baseStatusHeight;


		for( int i = 0; i < m_playerNum; i++ )
		{ 
			if( m_PlayerStatus.GetLength(0) <= i )
			{
				break;
			}

			GameObject ps	= m_PlayerStatus[i].gameObject;
			Vector3 setPos = ps.transform.localPosition;

			if( i == m_activePlayer )
			{
				// Clamping works in one direction only: the active tab is raised to at least
				// setHeight and the others lowered to at most deactiveHeight.
				if( setPos.y < setHeight )
				{
					setPos.y = setHeight;
				}
			}
			else
			{
				if( setPos.y > deactiveHeight )
				{
					setPos.y = deactiveHeight;
				}
			}

			ps.transform.localPosition = setPos;
		}
	}
	//------------------------------------------------------------------------
	/*!
	 * @brief	情報
	 */
	public int GetLV(int index)
	{
		// These getters and the setters below index the arrays directly, so valid indices are 0 to
		// 2.
		return m_LV[index];
	}
	public int GetHP(int index)
	{
		return m_HP[index];
	}
	public int GetMaxHP(int index)
	{
		return m_MaxHP[index];
	}
	public int GetMP(int index)
	{
		return m_MP[index];
	}
	public int GetMaxMP(int index)
	{
		return m_MaxMP[index];
	}
	public ulong GetSteffFlg(int index)
	{
		return m_SteffFlg[index];
	}
	public bool GetAttentionFlg(int index)
	{
		return m_attentionPlayer[index];
	}
	public void SetLV(int index, int value)
	{
		m_LV[index] = value;
	}
	public void SetLvSync(int index, bool value)
	{
		m_LVSync[index] = value;
	}
	public void SetHP(int index, int value)
	{
		m_HP[index]	= value;
	}
	public void SetMaxHP(int index, int value)
	{
		m_MaxHP[index] = value;
	}
	public void SetMP(int index, int value)
	{
		m_MP[index] = value;
	}
	public void SetMaxMP(int index, int value)
	{
		m_MaxMP[index] = value;
	}
	public void SetSteffFlg(int index, ulong value)
	{
		if (index < 0 || index >= m_SteffFlg.Length)
		{
			Debug.LogError("Index Out of Range:" + index);
			return;
		}
		m_SteffFlg[index] = value;
		// The value is stored and forwarded to the tab at once rather than waiting for UpdateMenu.
		m_PlayerStatus[index].SetSteffFlg(m_SteffFlg[index]);
	}
	public void SetAttentionPlayer(int index, bool _active)
	{
		if (index < 0 || index >= m_PlayerStatus.Length)
		{
			Debug.LogError("Index Out of Range:" + index);
			return;
		}
		// The range is checked against the tab array; the attention flag is written only if its
		// own array is long enough.
		if (index < m_attentionPlayer.Length)
		{
			m_attentionPlayer[index] = _active;
		}
		m_PlayerStatus[index].SetAttentionTabActive(_active);
	}
	// 名前をUI反映
	public void UpdateName(int index, string _name)
	{
		// Uses the status-flag array length as the slot count and ignores out-of-range indices
		// silently; UpdateJob and UpdateFaceTex do the same.
		if (index < 0 || index >= m_SteffFlg.Length)
		{
			return;
		}
		m_PlayerStatus[index].UpdateName(_name);
	}
	// 職業をUI反映
	public void UpdateJob(int index, GameDataCommon.JOB _job)
	{
		if (index < 0 || index >= m_SteffFlg.Length)
		{
			return;
		}
		m_PlayerStatus[index].UpdateJob(_job);
	}

	// 顔アイコンをUI反映
	public void UpdateFaceTex(int index, bool _reserve = false)
	{
		if (index < 0 || index >= m_SteffFlg.Length)
		{
			return;
		}
		m_PlayerStatus[index].UpdateFaceTex(index, _reserve);
	}
    //------------------------------------------------------------------------
	/*!
	 * @brief	ステータスタブのリセット
	 *			0 : 初期化
	 * @param	なし
	 * @return	なし
	 */
	public void ResetAllPlayerStatusTab()
	{
		// index walks m_SteffFlg in step with the tabs; only the attention display is turned off,
		// and m_attentionPlayer keeps its values.
		int index = 0;
		foreach (var playerTab in m_PlayerStatus)
		{
			m_SteffFlg[index] = 0;
			playerTab.SetSteffFlg(0);
			playerTab.SetAttentionTabActive(false);
			++index;
		}
	}
}
