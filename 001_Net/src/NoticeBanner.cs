/*
 * A singleton notice banner that rotates between delivered messages and a base message. Update
 * acts only in the Stop or Finish state. If a start-check callback is set and returns false, it
 * waits. Otherwise it plays the next delivered text or the base text as a CoroutineTask, and the
 * task's completion sets Finish so the next frame chooses again. The base text is managed with Set
 * and a Push/Pop stack. Delivered texts live in one list, from which play-once entries are removed
 * after showing. SwitchActive and SwitchActiveLastState toggle visibility with an optional
 * history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoticeBanner : MonoBehaviour {

	// Ver.OSP2 では、オーバーレイ版
	public struct NoticeTextInfo
	{
		public string	text;
		/// <summary>
		/// When true, Update removes the entry from the delivered list after it has been shown
		/// once.
		/// </summary>
		public bool		is_at_once;
		/// <summary>
		/// A sound effect played when the text starts showing; 0 means none.
		/// </summary>
		public int		start_se_id;

		/// <summary>
		/// Looks up the system text key built from the index padded to three digits; for example, 7
		/// gives the suffix "007".
		/// </summary>
		public NoticeTextInfo(int _idx, bool _is_at_once = false)
		{
			text = GameDataCommon.SystemText.SearchTextString("notice_msss_" + _idx.ToString("000"));
			is_at_once = _is_at_once;
			start_se_id = 0;
		}
		public NoticeTextInfo(string _text, bool _is_at_once = false)
		{
			text = _text;
			is_at_once = _is_at_once;
			start_se_id = 0;
		}
	
	}
	
	// Label
	private const float LABEL_ANIM_AMOUNT_Y = 24;
	
	/// <summary>
	/// Stop and Finish both let Update start the next text, while PlayBase and PlayOnce mark a
	/// running task that Update leaves alone.
	/// </summary>
	private enum PlayState
	{
		Stop = 0,
		PlayBase,
		PlayOnce,
		Finish,
	}
	
	/// <summary>
	/// Only the first instance to wake is stored here, and every static method works through it.
	/// </summary>
	private static NoticeBanner		Instance = null;
	private bool					m_IsInitialize;
	
	[SerializeField]
	private UILabel					m_NoticeText;
	[SerializeField]
	private GameObject				m_NoticeTextParent;
	
	private NoticeTextInfo				m_BaseTextInfo;
	/// <summary>
	/// Base texts saved by PushBaseText for PopBaseText to restore, with the most recent on top.
	/// </summary>
	private Stack<NoticeTextInfo>		m_BaseTextInfoStack;
	/// <summary>
	/// Holds both repeating delivered texts and play-once entries, which are told apart only by
	/// is_at_once.
	/// </summary>
	private List<NoticeTextInfo>		m_DeliveredTextInfo;
	private List<NoticeTextInfo>		m_PlayOnceTextInfo;

	private CoroutineTask			m_Task;
	private float					m_LabelInitPosY;
	private bool					m_IsChangeBaseText;
	/// <summary>
	/// Index of the next delivered entry to show. It wraps to 0 after the last entry and is reset
	/// to 0 after each base showing.
	/// </summary>
	private int						m_DeliveredTextIndex;
	private PlayState				m_PlayState;
	/// <summary>
	/// Active states saved by SwitchActive with _is_push, restored most recent first by
	/// SwitchActiveLastState.
	/// </summary>
	private List<bool>				m_ActiveHistory;
	private Func<bool>				m_CheckIsStartTelop;
	
	//----------------------------------------------------------------
	//	INIT
	//----------------------------------------------------------------
	void Awake()
	{
		// The banner starts hidden, including instances that do not register, and SwitchActive
		// shows it.
		gameObject.SetActive(false);
		
		if( Instance != null )
		{
			return;
		}
		
		Instance = this;
		m_IsInitialize = true;

		m_BaseTextInfo.text = "このアプリケーションは、【ワンダーフリック ver." + Version.SystemMajorVersion + "." + Version.SystemMinorVersion.ToString("d02") + Version.SystemExtVersion + " Rev." + Version.StringRevision + "】です。";
		
		m_BaseTextInfoStack = new Stack<NoticeTextInfo>();
		m_DeliveredTextInfo = new List<NoticeTextInfo>();
		m_ActiveHistory = new List<bool>();

		// Stored so the in-animation can bring the label back to this height each time.
		m_LabelInitPosY = m_NoticeText.transform.localPosition.y;
	}
	
	//----------------------------------------------------------------
	//	UPDATE
	//----------------------------------------------------------------
	void Update () {
		if( m_IsInitialize == false )
		{
			return;
		}
		
		switch( m_PlayState )
		{
			case PlayState.Stop:
			case PlayState.Finish:
				// An optional gate. When the callback returns false, nothing starts and the state
				// stays unchanged, so the callback is asked again next frame.
				if (m_CheckIsStartTelop != null) {
					var _is_start = m_CheckIsStartTelop();
					if (!_is_start) {
						break;
					}
				}

				// The base text plays when the index is not below the count. Because of the
				// wrap-around below, that happens when the list is empty or has shrunk below the
				// index.
				if( m_DeliveredTextIndex < m_DeliveredTextInfo.Count )
				{
					m_PlayState = PlayState.PlayOnce;
					m_Task = new CoroutineTask( ShowText( m_DeliveredTextInfo[ m_DeliveredTextIndex ], false ) )
								.OnComplete( ( x ) =>
									{
										//	単発用は表示を終えたら削除
										if( m_DeliveredTextIndex < m_DeliveredTextInfo.Count && m_DeliveredTextInfo[ m_DeliveredTextIndex ].is_at_once == true )
										{
											m_DeliveredTextInfo.RemoveAt( m_DeliveredTextIndex );
											m_DeliveredTextIndex--;
										}
										
										m_PlayState = PlayState.Finish;
										m_Task = null;
										m_DeliveredTextIndex++;
										// Wraps back to the first entry after the last, so
										// delivered texts loop until the list empties.
										if( m_DeliveredTextIndex >= m_DeliveredTextInfo.Count )
										{
											m_DeliveredTextIndex = 0;
										}
									}
								);
							
					StartCoroutine( m_Task );
				}
				else
				{
					m_PlayState = PlayState.PlayBase;
					m_Task = new CoroutineTask( ShowText( m_BaseTextInfo, true ) )
								.OnComplete( ( x ) =>
									{
										m_PlayState = PlayState.Finish;
										m_Task = null;
										// Delivered texts restart from the first entry after each
										// base showing.
										m_DeliveredTextIndex = 0;
									}
								);
					
					StartCoroutine( m_Task );
					m_IsChangeBaseText = false;
				}
				break;
		}
	}
	
	/// <summary>
	/// Each value is a text index passed to NoticeTextInfo(int). GrandBossTicket and
	/// GrandBossCoinShop follow implicitly as 62 and 63.
	/// </summary>
	public enum MsgType : int
	{
		CharaMake = 5,
		LineTalk = 6,
		
		Town = 7,
		TownShop = 8,
		TownPlaza = 9,
		TownBar = 10,
		TownInn = 11,
		TownUnion = 12,
		TownHouse = 13,
		TownInstitution = 14,
		TownReward = 15,
		TownTurtle = 16,
		TownMushroom = 17,
		TownAuction = 18,
		TownOven = 19,
		TownTribute = 20,
		TownLot = 21,
		TownCasino = 22,
		TownColosseum = 23,
		TownRevival = 24,
		TownMemory = 25,
		
		Field = 26,
		FieldHaunt = 27,
		FieldSearch = 28, // ウロウロの方
		FieldTravel = 29, // ボタンのほう
		
		DungeonRank = 30,
		DungeonRoute = 31,
		DungeonFloor = 32,
		
		Pick = 33,// ワールド概略時
		
		MainMenu = 34, // メインメニュートップ
		MainMenuRoyal = 35,
		MainMenuItem = 36,//　持ち物
		MainMenuNote = 37,//	ギルドカード
		MainMenuNoteMonster = 38,// ギルドカード　モンスター
		MainMenuNoteLegend = 39, // ギルドカード　伝説
		MainMenuFriend = 40,// フレンド
		MainMenuFriendPresent = 41,// フレンド＞プレゼント
		MainMenuFriendChat = 42,// フレンド＞チャット
		MainMenuLetter = 43, // おてがみ
		MainMenuFairy = 44, // フェアリ屋
		MainMenuSetting = 45, // 設定ページ
		
		MyCharaMenu = 46, // キャラステトップ
		MyCharaEquip = 47,// キャラステ-装
		MyCharaStatus = 48,// キャラステ-能
		MyCharaRune = 49,// キャラステ-績
		MyCharaParty = 50,// キャラステ-党
		
		Purpose = 51, // クエトップ
		PurposeAchieve = 52, // クエ-達
		PurposeTitle = 53, // クエ-号
		PurposeQuest = 54, // クエ-勇
		
		Create = 55, // 錬金釜最上位
		CreateMake = 56, // 錬金釜-作
		CreateCompose = 57, // 錬金釜-製
		CreateMarge = 58, // 錬金釜-成
		CreatePuzzle = 59, // 錬金釜-謎
		DungeonShop = 60, // ダンジョン中の宝箱画面(お店)

		GrandBossPrepare = 61, // グランドボス　出撃準備
		GrandBossTicket, // グランドボス　チケット購入
		GrandBossCoinShop, // グランドボス　コインショップ

		Camp = 64, //	キャンプ
		DungeonLot = 65, // ダンジョン中の海くじ

		// 呼び出し側での別名
		TALK = LineTalk, ShopTitle = TownShop, Shop = TownShop, SHOP_DEFAULT_1 = TownShop, Plaza = TownPlaza, BAR = TownBar,
		/// <summary>
		/// Each alias shares the value of the member it names, so both select the same text.
		/// </summary>
		TOWN_DUST_INFO = TownReward, TurtleClear = TownTurtle, Lot = TownLot, LOT = TownLot, STAMINA_RECOVER_DIVISION = TownLot,
		SHOP_HOME = TownMemory, HauntSearch = FieldHaunt, DungeonSearch = FieldSearch, DungeonSelect = DungeonRank, DUN_3 = DungeonFloor,
		POINT_1 = Pick, RoyalRoom = MainMenuRoyal, Item = MainMenuItem, BAG = MainMenuItem, FairyKingBook = MainMenuNote,
		PictorialBookMonsterTitle = MainMenuNoteMonster, PictorialBookDataTitle = MainMenuNoteLegend, Friend = MainMenuFriend,
		ITEM_SELECT_PRESENT = MainMenuFriendPresent, DICPLETE = MainMenuFriendChat, Letter = MainMenuLetter, FairyKingShop = MainMenuFairy,
		Set = MainMenuSetting, CHARA = MyCharaMenu, TRIAL = Purpose, ACHIEVE = PurposeAchieve, QUEST = PurposeQuest,
		INFO_MAKE_START = Create, HELP_CLEAR_MAKE = CreateMake, MakeCompoMsg = CreateCompose, MakeMeltMsg = CreateMarge, INFO_MAKE_PUZZLE = CreatePuzzle,
		LOADING = GrandBossPrepare, Point_GrandBoss = GrandBossTicket, SHOP_DEFAULT_6 = GrandBossCoinShop,
	}
	
	//----------------------------------------------------------------
	//	ベーステキストの管理
	//----------------------------------------------------------------
	public static void PushBaseText( MsgType _type ){ PushBaseText((int)_type); }
	public static void PushBaseText( int _idx ){ PushBaseText(new NoticeTextInfo(_idx)); }
	/// <summary>
	/// Saves the current base text before replacing it, so PopBaseText can restore it later.
	/// </summary>
	public static void PushBaseText( NoticeTextInfo _text_info )
	{
		Instance.m_BaseTextInfoStack.Push( Instance.m_BaseTextInfo );
		SetBaseText( _text_info );
	}
	public static void PopBaseText()
	{
		// An empty stack leaves the current base text as it is.
		if (Instance.m_BaseTextInfoStack.Count <= 0) {
			return;
		}
		
		SetBaseText( Instance.m_BaseTextInfoStack.Pop() );
	}
	/// <summary>
	/// 思考中文言の更新 
	/// </summary>
	/// <param name="_type">Message type.</param>
	public static void SetBaseText( MsgType _type ){ SetBaseText((int)_type); }
	public static void SetBaseText( int _idx )
	{
		SetBaseText(new NoticeTextInfo(_idx));
	}
	public static void SetBaseText( NoticeTextInfo _text_info )
	{
		if( Instance == null )
		{
			return;
		}
		
		// The change flag is raised only when the text differs, but the whole entry, including
		// is_at_once and start_se_id, is still replaced.
		if( string.Compare( Instance.m_BaseTextInfo.text, _text_info.text ) != 0 )
		{
			Instance.m_IsChangeBaseText = true;
		}
		
		Instance.m_BaseTextInfo = _text_info;
	}
	
	//----------------------------------------------------------------
	//	文言のプッシュ
	//----------------------------------------------------------------
	/// <summary>
	/// 送信関数 
	/// </summary>
	/// <param name="_text_info">Notice message.</param>
	public static void SetDeliveredText( NoticeTextInfo _text_info  )
	{
		if( Instance == null )
		{
			return;
		}
		
		// An added text repeats in the rotation until ResetDeliveredText clears it, unless it is
		// marked is_at_once.
		Instance.m_DeliveredTextInfo.Add( _text_info );
	}
	/// <summary>
	/// Resets the delivered text.
	/// </summary>
	public static void ResetDeliveredText()
	{
		if( Instance == null )
		{
			return;
		}
		
		Instance.m_DeliveredTextInfo.Clear();
	}
	
	//----------------------------------------------------------------
	//	文言単発再生
	//----------------------------------------------------------------
	/// <summary>
	/// 送信関数 
	/// </summary>
	/// <param name="_text_info">Notice message.</param>
	public static void SetPlayOnceText( NoticeTextInfo _text_info )
	{
		if( Instance == null )
		{
			return;
		}
		
		// Play-once texts share the delivered list and differ only by this flag, which Update uses
		// to delete them after one showing.
		_text_info.is_at_once = true;
		Instance.m_DeliveredTextInfo.Add( _text_info );
	}
	/// <summary>
	/// Resets the play once text.
	/// </summary>
	public static void ResetPlayOnceText()
	{
		if( Instance == null )
		{
			return;
		}
		
		var _count = Instance.m_DeliveredTextInfo.Count;
		// Walks backwards so that RemoveAt does not shift entries still to be checked.
		for( var i = _count - 1; i >= 0; --i )
		{
			if( Instance.m_DeliveredTextInfo[i].is_at_once == true )
			{
				Instance.m_DeliveredTextInfo.RemoveAt( i );
			}
		}
	}
	
	//----------------------------------------------------------------
	//	アクティブ化操作
	//----------------------------------------------------------------
	public static void SwitchActive(bool _is_on, bool _is_push = false, bool _is_no_history_clear = false)
	{
		if( Instance == null )
		{
			return;
		}
		
		//	履歴を足す
		if( _is_push == true )
		{
			// Push records the current active state before switching, for SwitchActiveLastState to
			// restore.
			Instance.m_ActiveHistory.Add( Instance.gameObject.activeSelf );
		}
		else
		{
			// ヒストリがあって、ヒストリーの忘却がOFFの時だけクリアする
			if( Instance.m_ActiveHistory.Count > 0 && _is_no_history_clear == false )
			{
				// Without push, the history is discarded unless _is_no_history_clear is set, which
				// SwitchActiveLastState does.
				Instance.m_ActiveHistory.Clear();
			}
		}
		
		if( _is_on == true )
		{
			if( Instance.gameObject.activeSelf == false )
			{
				Instance.gameObject.SetActive( true );
			}
		}
		else
		{
			if( Instance.gameObject.activeSelf == true )
			{
				// Deactivating the object stops its running coroutines, so the task's completion
				// never runs. Setting Stop here lets Update start a new text once the banner is
				// shown again.
				Instance.m_NoticeText.alpha = 0.0f;
				Instance.m_PlayState = PlayState.Stop;
				Instance.gameObject.SetActive( false );
			}
		}
	}

	//	テロップの表示を開始してよいか判定する関数を登録する
	public static void SetCheckStartBannerCallback( System.Func<bool> _callback )
	{
		if( Instance == null )
		{
			return;
		}

		Instance.m_CheckIsStartTelop = _callback;
	}
	
	//----------------------------------------------------------------
	//	アクティブ化操作
	//----------------------------------------------------------------
	public static void SwitchActiveLastState()
	{
		if( Instance == null )
		{
			return;
		}
		
		// Restores the most recent saved state without clearing the rest of the history, then
		// drops that entry.
		var _last_index = Instance.m_ActiveHistory.Count - 1;
		if( _last_index < 0 )
		{
			return;
		}
		
		var _is_on = Instance.m_ActiveHistory[_last_index];
		SwitchActive( _is_on, false, true );
		
		Instance.m_ActiveHistory.RemoveAt( _last_index );
	}
	
	//----------------------------------------------------------------
	//	表示と消去を処理
	//----------------------------------------------------------------
	private IEnumerator ShowText( NoticeTextInfo _text_info, bool _is_base )
	{
		// Alpha is zeroed before the text changes, so the new text appears only through the
		// in-animation.
		m_NoticeText.alpha = 0.0f;
		m_NoticeText.text = _text_info.text;
		
		//	テキストの更新判定はここで行う
		if( _is_base == true )
		{
			m_IsChangeBaseText = false;
		}
		
		//	インアニメーション
		yield return StartCoroutine( PlayInAnimation() );
		
		//	文言の留まり時間は 2.0
		var wait_start_time = 2.0f;
		
		//	スクロール判定を行う
		var is_need_marquee = false;
		// Base texts scroll only when wider than 640 units, while delivered texts always scroll.
		var text_length = m_NoticeText.relativeSize.x * m_NoticeText.transform.localScale.x;
		if ( text_length > 640.0f || _is_base == false )
		{
			is_need_marquee = true;
		}
		
		//	ある場合だけ起動音を鳴らす
		if( _text_info.start_se_id != 0 )
		{
			SoundManager.Play( SND_TYP.SND_TYP_SE, _text_info.start_se_id );
		}
		
		// A delivered text stays until it has scrolled out. A base text also ends as soon as any
		// delivered text exists, checked before each frame.
		while( _is_base == false || m_DeliveredTextInfo.Count == 0 )
		{
			yield return null;
			
			//	スタートから待つ時間は固定
			if( wait_start_time > 0.0f )
			{
				wait_start_time -= Time.deltaTime;
			}
			else if( is_need_marquee == true )
			{
				//	スクロールが必要だった時だけスクロールを行う
				m_NoticeTextParent.transform.localPosition += new Vector3( -60.0f * Time.deltaTime, 0.0f, 0.0f );
				if( -m_NoticeTextParent.transform.localPosition.x > text_length )
				{
					break;
				}
			}
			else
			{
				// A base text that does not scroll leaves after its 2 s hold.
				break;
			}
		}
		
		//	基礎テキストが終わったら、アニメーションが入る
		if( _is_base == true )
		{
			// Only base texts fade out here; delivered texts end once they have scrolled past
			// their width.
			yield return StartCoroutine( PlayOutAnimation() );
		}
	}
	
	//----------------------------------------------------------------
	//	アニメーション準備
	//----------------------------------------------------------------
	private IEnumerator PlayInAnimation()
	{
		var ta = Common.Utility.AddComponentNoDuplication< TweenAlpha >( m_NoticeText.gameObject );
		var tp = Common.Utility.AddComponentNoDuplication< TweenPosition >( m_NoticeTextParent );
		
		ta.enabled = false;
		tp.enabled = false;
		
		ta.from = 0.0f;
		ta.to = 1.0f;
		// The parent drops from LABEL_ANIM_AMOUNT_Y above its rest height down to it while the
		// label fades in, both over 1 s, and x returns to 0 after any earlier scroll.
		tp.from = new Vector3( 0.0f, m_LabelInitPosY + LABEL_ANIM_AMOUNT_Y, tp.transform.localPosition.z );
		tp.to = new Vector3( 0.0f, m_LabelInitPosY, tp.transform.localPosition.z );
		
		ta.method = UITweener.Method.EaseIn;
		tp.method = UITweener.Method.EaseIn;
		ta.duration = tp.duration = 1.0f;
		
		ta.Reset();
		tp.Reset();
		
		ta.enabled = true;
		tp.enabled = true;
		
		// Counts the two tweens still running. Each finish callback decrements the count once and
		// unhooks itself, and the coroutine ends when both are done.
		int inanim_counter = 2;
		ta.onFinished = ( x ) =>
		{
			inanim_counter--;
			ta.onFinished = null;
		};
		tp.onFinished = ( x ) =>
		{
			inanim_counter--;
			tp.onFinished = null;
		};
		
		while( inanim_counter > 0 )
		{
			yield return null;
		}
	}
	private IEnumerator PlayOutAnimation()
	{
		var ta = Common.Utility.AddComponentNoDuplication< TweenAlpha >( m_NoticeText.gameObject );
		
		ta.enabled = false;
		ta.from = 1.0f;
		ta.to = 0.0f;
		ta.method = UITweener.Method.EaseIn;
		ta.duration = 0.5f;
		ta.Reset();
		ta.enabled = true;;
		
		int inanim_counter = 1;
		ta.onFinished = ( x ) =>
		{
			inanim_counter--;
			ta.onFinished = null;
		};
		
		while( inanim_counter > 0 )
		{
			yield return null;
		}
	}
}
