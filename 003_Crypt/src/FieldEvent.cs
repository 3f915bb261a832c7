/*
 * Keeps one static, priority-ordered queue of field events and runs them one at a time from its
 * head, each through a Begin, Loop and End phase. A caller builds one of the derived events and
 * passes it to AddEvent, which places it ahead of later-typed events that have not finished Begin.
 * Update counts delays and play times with Time.deltaTime and advances only the head, which stays
 * at the front until its End returns true; the head is then removed and the next event starts.
 * Each phase method returns false to be called again on the next Update and true to move on, so
 * the derived events poll loading, fades, menus and hand-stepped Coroutiner instances across many
 * calls. Some End methods queue follow-up events, such as FieldEventStone queuing a
 * FieldEventUpdatePhase, and these land behind the finishing head because it is already past
 * BEGIN.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>管理イベント
/// </summary>
public class FieldEvent
{
	/// <summary>イベント種別
	/// </summary>
	public enum TYPE
	{
		/// <summary>
		/// Declaration order sets queue priority: AddEvent compares the underlying integers (NONE
		/// 0, MENU_EVENT 1, up to AUTO_MOVE 17), so an earlier member is placed ahead of later
		/// members that have not started.
		/// </summary>
		NONE,
		MENU_EVENT,				//FieldMenuScriptから移行したイベント
		STONE,					//大魔石
		ENTER_SELECT,			//ダンジョン入場選択
		TALK_NPC,				//NPC会話
		BATTLE_LOSE,			//バトル負けイベント
		QUEST_CLEAR,			//クエストクリア表示
		QUEST_RESULT,			//クエスト完了の画面表示リクエストがあれば表示する
		UPDATE_PHASE,			//フェーズ進行確認イベント
		UNLOCK,					//解禁の表示リクエストがあれば表示する
		RESUME,					//再会
		GRAND_BOSS_WIN,			//グランドボス討伐時イベント
		GRAND_BOSS_TICKET,		//グランドボスチケット表示
		GRAND_BOSS_APPER,		//グランドボス出現確認
		WORLD_SHUFFLE,			//世界シャッフル
		RANKING,					//ランキング表示
		CONTROL_MESSAGE,			//コントロールメッセージ提示
		AUTO_MOVE,				//自動移動
	};

	/// <summary>
	/// Member order matters: Update, AddEvent, DeleteEventAll and IsReserveRunEvent compare states
	/// with &lt; and &lt;=, and events only move forward from BEGIN through LOOP to END.
	/// </summary>
	public enum STATE
	{
		NONE,
		BEGIN,
		LOOP,
		END
	};

	/// <summary>
	/// Count of queued events, raised by AddEvent and lowered or reset by the deletion methods;
	/// IsExistStackEvent and IsReserveRunEvent read the list's own Count instead.
	/// </summary>
	static private uint m_eventNum = 0;
	/// <summary>
	/// Last issued handle, incremented before use, so the first event gets 1 and each AddEvent call
	/// gets the next value until the uint wraps.
	/// </summary>
	static private uint m_eventHdlCount = 0;
	/// <summary>
	/// Shared by every event; the head is the only entry Update advances, and AddEvent keeps the
	/// list ordered by TYPE among entries not yet past BEGIN.
	/// </summary>
	static private LinkedList<FieldEvent> m_event_list = new LinkedList<FieldEvent>();
	protected uint m_handle;
	protected TYPE m_type;
	/// <summary>
	/// Starting at BEGIN lets AddEvent place newer, higher-priority events ahead of this one and
	/// makes DeleteEventAll treat it as not running, until Begin returns true.
	/// </summary>
	protected STATE m_eventState = STATE.BEGIN;
	protected float m_delayTime;		/// <summary>遅延再生時間
	protected float m_playTime;			/// <summary>再生時間


	public uint handle{
		get{
			return m_handle;
		}
	}
	public TYPE type{
		get{
			return m_type;
		}
	}
	public STATE state{
		get{
			return m_eventState;
		}
	}
	/// <summary>
	/// Read only in UpdateBegin, so a value set before queuing postpones the first Begin call; it
	/// counts down only while the event is at the head.
	/// </summary>
	public float delayTime{
		get{
			return m_delayTime;
		}
		set{
			m_delayTime = value;
		}
	}

	/// <summary>
	/// Consumed by the base Loop, which ends the LOOP phase once this counts down to zero or below.
	/// </summary>
	public float playTime{
		get{
			return m_playTime;
		}
		set{
			m_playTime = value;
		}
	}



	//=============================================================================
	/// <summary>プロパティ
	/// </summary>
	//=============================================================================
	/// <summary>イベントリスト取得
	/// </summary>
	static public LinkedList<FieldEvent> list{
		// Returns the live list itself; m_eventNum is only adjusted by AddEvent and the deletion
		// methods.
		get{
			return m_event_list;
		}
	}
	/// <summary>イベントリストの先頭を取得する
	/// </summary>
	static public FieldEvent eventTop{
		get{
			// Null on an empty queue.
			return m_event_list.First != null ? m_event_list.First.Value : null;
		}
	}
	/// <summary>イベント数取得
	/// </summary>
	static public uint eventNum{
		get{
			return m_eventNum;
		}
	}


	/// <summary>イベント更新
	/// </summary>
	/// <returns></returns>
	static public bool Update()
	{
		// Only the head is ever processed: node is replaced only after the head is removed, and
		// any phase returning false breaks out and leaves the head in place for the next call.
		bool ret = false;
		LinkedListNode<FieldEvent> node = m_event_list.First;
		while(node!=null){
			FieldEvent eve = node.Value;
			// NONE also falls into this branch because it sorts below BEGIN. A successful Begin
			// sets LOOP, so the checks below run Loop, and possibly End, in the same call.
			if(eve.m_eventState <= STATE.BEGIN){
				//BEGINの間はLOOPに進まない
				if(UpdateBegin(eve)==false){
					break;
				}
			}
			if(eve.m_eventState == STATE.LOOP){
				if(UpdateLoop(eve)==false){
					break;
				}
			}
			if(eve.m_eventState == STATE.END){
				if(UpdateEnd(eve)==false){
					break;
				}
				// End succeeded, so the head is dropped and the new head is processed in the same
				// call. Example: two queued events whose Begin, Loop and End all return true at
				// once are both removed in one Update, which returns true.
				DeleteEventTop();
				node = m_event_list.First;
				ret = true;
			}
		}

		// True when at least one event was removed during this call.
		return ret;
	}

	/// <summary>
	/// While delayTime is positive it only subtracts the frame's deltaTime and returns false, so
	/// Begin first runs on the call after the delay reaches zero or below. Example: delayTime 0.05
	/// with deltaTime 0.02 gives 0.03, 0.01, -0.01 over three calls, and Begin runs on the fourth.
	/// Returns true only when Begin does, after moving the event to LOOP.
	/// </summary>
	static public bool UpdateBegin(FieldEvent eve)
	{
		//先に終了までしてから次へ
		if(eve.m_delayTime > 0){
			eve.m_delayTime -= UnityEngine.Time.deltaTime;
		}else{
			if(eve.Begin()){
				eve.m_eventState = STATE.LOOP;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the event to END once Loop reports completion; false leaves it in LOOP to be polled
	/// again.
	/// </summary>
	static public bool UpdateLoop(FieldEvent eve)
	{
		if(eve.Loop()){
			eve.m_eventState = STATE.END;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Leaves the state unchanged; Update removes the head itself when this returns true, so End
	/// keeps being called until it does.
	/// </summary>
	static public bool UpdateEnd(FieldEvent eve)
	{
		if(eve.End()){
			return true;
		}
		return false;
	}

	/// <summary>先頭のイベントを消去
	/// </summary>
	static private void DeleteEventTop()
	{
		// On an empty list the counter is forced back to zero instead of being decremented, which
		// would wrap the uint.
		if(m_event_list.First==null){
			m_eventNum = 0;
			return;
		}

		// Removes whatever is first; Update depends on the finishing event still being first,
		// which holds because AddEvent never inserts before an entry past BEGIN.
		m_event_list.RemoveFirst();
		m_eventNum--;
	}

	/// <summary>イベントを追加登録する
	/// </summary>
	/// <returns>イベントハンドル</returns>
	/// <param name="_event">イベント情報</param>
	static public uint AddEvent( FieldEvent _event )
	{
		// The handle is assigned before insertion, so each AddEvent call gets a distinct value
		// whatever the type.
		m_eventHdlCount++;
		_event.m_handle = m_eventHdlCount;

		//挿入先探索
		LinkedListNode<FieldEvent> node = m_event_list.First;
		for(; node != null ; node = node.Next){
			//アタマと同じか前だったら挿入
			if( (int)node.Value.type >= (int)_event.type && node.Value.state <= FieldEvent.STATE.BEGIN ){
				m_event_list.AddBefore(node,_event);
				break;
			}
		}

		//最後までいったら最後に追加
		if(node==null){
			// Reached only when no entry qualified, including on an empty list.
			m_event_list.AddLast(_event);
		}

		m_eventNum++;

		Debug.Log("Addevent Hdl["+m_eventHdlCount+"] Num["+m_eventNum+"] Type["+_event.type+"]");

		// Same value just stored in the event's handle.
		return m_eventHdlCount;
	}

	/// <summary>スタックされているイベントの消去
	/// </summary>
	/// <param name="_withRunningEvent">再生中のものも消去するかどうか</param>
	static public void DeleteEventAll( bool _withRunningEvent )
	{

		// Nothing to remove on an empty list; the counter is left as it is.
		if(m_event_list.First==null){
			return;
		}

		//再生中のものも消す場合はすべてクリア
		if(_withRunningEvent || m_event_list.First.Value.state == FieldEvent.STATE.BEGIN){
			// Taken when requested or when the head is still in BEGIN, because an event that has
			// not finished Begin counts as not running.
			m_event_list.Clear();
			m_eventNum=0;
		}else{
			//再生中のもの以外全部消す
			while(m_event_list.First != m_event_list.Last){
				// Otherwise the running head (LOOP or END) is kept and every entry behind it is
				// removed from the tail, so exactly one remains.
				m_event_list.RemoveLast();
			}
			m_eventNum = 1;
		}
	}


	/// <summary>スタックされているイベントにあるかどうか
	/// </summary>
	/// <returns><c>true</c>, if stack event was found, <c>false</c> otherwise.</returns>
	/// <param name="_type">Type.</param>
	static public bool IsStackEvent( TYPE _type )
	{
		// Checks every queued entry, the head included, whatever its state, and returns on the
		// first match.
		LinkedListNode<FieldEvent> node = m_event_list.First , node_next;
		for(; node != null; node = node_next){
			node_next = node.Next;
			if(node.Value.m_type==_type){
				return true;
			}
		}
		return false;
	}

	/// <summary>イベントが存在するかどうか
	/// </summary>
	/// <returns><c>true</c>, if exist stack event was ised, <c>false</c> otherwise.</returns>
	static public bool IsExistStackEvent()
	{
		// Uses the list's Count rather than m_eventNum.
		return m_event_list.Count > 0;
	}

	/// <summary>探索中のイベントが完了できるかどうか
	/// </summary>
	/// <returns><c>true</c>, if reserve run event was ised, <c>false</c> otherwise.</returns>
	static public bool IsReserveRunEvent()
	{
		if(m_event_list.Count <= 0){
			return false;
		}

		FieldEvent eve = m_event_list.First.Value;
		// True only while the head has not finished Begin (NONE or BEGIN); false on an empty queue
		// or once the head is in LOOP or END.
		if(eve.state < STATE.LOOP){
			return true;
		}
		return false;
	}


	//=============================================================================
	/// <summary>派生クラス用
	/// </summary>
	//=============================================================================
	protected FieldEvent(TYPE _type)
	{
		// Only derived classes construct events; the type fixed here decides queue priority in
		// AddEvent.
		m_type = _type;
	}
	#region オーバーライド用
	/// <summary>
	/// The defaults complete each phase at once; derived classes override them and return false to
	/// be polled again on the next Update.
	/// </summary>
	protected virtual bool Begin()
	{
		return true;
	}
	protected virtual bool Loop()
	{
		// Counts playTime down by deltaTime and ends when it reaches zero or below; a value
		// already at zero or below ends at once. Example: playTime 0.05 with deltaTime 0.02
		// returns false, false, then true on the third call.
		if(m_playTime>0.0f){
			m_playTime -= UnityEngine.Time.deltaTime;
			if(m_playTime > 0.0f){
				return false;
			}
		}
		return true;
	}
	protected virtual bool End()
	{
		return true;
	}

	#endregion
}

//=============================================================================
/// <summary>フィールドメニューイベント
/// </summary>
//=============================================================================
public class FieldEventMenuEvent : FieldEvent
{
	private bool m_is_end = false;

	public FieldEventMenuEvent()
		: base(TYPE.MENU_EVENT)
	{
	}

	protected override bool Begin()
	{
		// フェード終了待ち
		if( MenuFade.IsPlaying() ){
			// Stays in BEGIN while a menu fade is playing.
			return false;
		}

		if( PlayDataManager.QuestStatus.IsShowTodoMessageFlag ){
			QuestUtil.ShowTodoMessage( ()=>{m_is_end = true;} );
		}else{
			m_is_end = true;
		}

		return true;
	}

	protected override bool Loop()
	{
		return m_is_end;
	}

	protected override bool End()
	{
		return true;
	}
}

//=============================================================================
/// <summary>ゲームオーバーイベント
/// </summary>
//=============================================================================
public class FieldEventBattleLose : FieldEvent
{
	/// <summary>
	/// Steps LoadResource by hand: Begin calls MoveNext on each pass, so loading advances only
	/// while this event is at the head in BEGIN.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	private int m_coroutine_id = -1;
	private MenuTalk m_menu_talk = null;

	/// <summary>
	/// m_is_load_bgn makes the loader start once, m_is_load_end is set by the loader when the talk
	/// text is ready, and m_is_end_bgn makes End start its fade-out once.
	/// </summary>
	private bool m_is_load_bgn = false;
	private bool m_is_load_end = false;
	private bool m_is_end_bgn = false;
	private bool m_is_talk_end = false;

	public FieldEventBattleLose()
		: base(TYPE.BATTLE_LOSE)
	{
	}


	private System.Collections.IEnumerator LoadResource()
	{
		// Loads the line-talk UI and the NPC talk data with path mode 1, then yields until the
		// resource is loaded and no game data is still loading.
		MenuResourceManager.LoadResource("LineTalk",0);

		GameDataManager.MakePathExt path_ext = new GameDataManager.MakePathExt();
		path_ext.mode = 1;	//1:gameover
		GameDataManager.LoadAsyncGameData( GameDataManager.DataType.NPCTalk, path_ext );

		while( MenuResourceManager.IsLoadedResource("LineTalk")==false || GameDataManager.IsLoadingGameData ){
			yield return null;
		}

		// The resource entry is released right after the instance is created; the instance is
		// parented under the active scene's root object when one exists.
		m_menu_talk = MenuResourceManager.CreateGameObject<MenuTalk>("LineTalk");
		MenuResourceManager.RemoveResource("LineTalk");
		m_menu_talk.gameObject.SetActive(true);
		m_menu_talk.SetTalkType(MenuTalk.Type.Line);
		GameObject scene_obj = SceneManager.GetActiveSceneRootGameObject();
		if(m_menu_talk != null && scene_obj != null)
		{
			m_menu_talk.transform.parent = scene_obj.transform;
		}

		// Yields until the requested talk text has loaded, then flags completion for Begin.
		m_menu_talk.Commonl_LoadTalkText(100010,10);
		while( m_menu_talk.IsLoading ){
			yield return null;
		}

		m_is_load_end = true;
	}

	/// <summary>
	/// SDファイルのアンロード
	/// </summary>
	private void UnLoadResource()
	{
		// Clears the NPC talk data loaded in LoadResource; called from End after the talk object
		// is destroyed.
		GameDataManager.ClearGameData( GameDataManager.DataType.NPCTalk );
	}

	protected override bool Begin()
	{
		if(m_is_load_bgn==false){
			// Started only on the first Begin call.
			m_coroutine_id = m_coroutiner.Start( LoadResource() );
			m_is_load_bgn = true;
		}

		bool ret = false;

		// m_is_load_end is set during a MoveNext, which runs below this check, so completion is
		// seen on the Begin call after the one in which loading finished.
		if(m_is_load_end){
			// Fades in and starts the talk if it is ready, then moves to LOOP whether or not the
			// talk started.
			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );

			if( m_menu_talk.IsReady ){
				m_menu_talk.Normal_StartTalk();
			}

			ret = true;
		}

		m_coroutiner.MoveNext();

		return ret;
	}

	protected override bool Loop()
	{
		// Ends when the talk has finished or has no content; a null talk object keeps the event in
		// LOOP.
		return( m_menu_talk != null && (m_menu_talk.IsTalkEnd || m_menu_talk.IsEmpty) );
	}

	protected override bool End()
	{
		//終了フォーカスに移る
		if(m_is_end_bgn==false){
			// The fade-out is started once; End then returns false until the fade-out completes.
			MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
			m_is_end_bgn = true;
		}

		bool ret = false;
		if(MenuFade.IsFadeOut()){
			// Once faded out: destroy the talk object, unload its data, show the stamina tutorial
			// when stamina is at or below MenuTutorial.STAMINA_POINT, and fade back in.
			ret = true;

			//終了
			GameObject.Destroy( m_menu_talk.gameObject );
			UnLoadResource();

			//フィールドでスタミナが尽きている場合はチュートリアル再生
			if( PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT ){
				MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.STAMINA );
			}

			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
		}
		return ret;
	}
}

//=============================================================================
/// <summary>世界シャッフル
/// </summary>
//=============================================================================
public class FieldEventWorldShuffle : FieldEvent
{
	/// <summary>
	/// Supplies the coroutine that performs the shuffle; it is invoked in Begin, not at
	/// construction.
	/// </summary>
	public delegate System.Collections.IEnumerator ShuffleEvent();

	private ShuffleEvent m_event;
	private Coroutiner m_coroutiner = new Coroutiner();
	private int m_coroutine_id = -1;

	public FieldEventWorldShuffle(ShuffleEvent _eve)
		: base(TYPE.WORLD_SHUFFLE)
	{
		// UI control is disabled as soon as the event is constructed, while it still waits in the
		// queue, and re-enabled only in End.
		GameManager.DisableUIControl();
		m_event = _eve;
	}

	protected override bool Begin()
	{
		//抽選処理呼び出し
		m_coroutine_id = m_coroutiner.Start( m_event() );
		return true;
	}

	protected override bool Loop()
	{
		// Steps the coroutine once per call and ends when the Coroutiner no longer holds it.
		m_coroutiner.MoveNext();
		if(m_coroutiner.IsExist(m_coroutine_id)==false){
			return true;
		}
		return false;
	}

	protected override bool End()
	{
		GameManager.EnableUIControl();
		return true;
	}
}

//=============================================================================
/// <summary>フェーズ更新イベント
///	発行されたフェーズを1つクリアする度に、再度フェーズ情報を取得する
/// </summary>
//=============================================================================
public class FieldEventUpdatePhase : FieldEvent
{
	private int m_coroutine_id = -1;
	private Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Arguments passed to QuestUtil.UpdatePhaseAndRunCmd in Begin.
	/// </summary>
	private GDSQuestConfig.PPS_TYPE m_pps_type;
	private uint m_id;
	/// <summary>
	/// Set once in Loop when the prologue end is prepared; End then requests the scene change.
	/// </summary>
	private bool m_playTrialEnd;


	public FieldEventUpdatePhase( GDSQuestConfig.PPS_TYPE _type, uint _id )
		: base( TYPE.UPDATE_PHASE )
	{
		m_pps_type = _type;
		m_id = _id;;
	}

	protected override bool Begin()
	{
		//チュートリアル用表示テキストが控えているだけなら次へ行っても良い
		if( MenuTutorial.IsShowTutorialFast ){
			// Stays in BEGIN while a tutorial text is pending, so the phase update is not started
			// under it.
			return false;
		}

		//FlagStatusを書き換えるとQuestUtil.UpdatePhaseAndRunCmdからのEndScreenFadeIn
		//を起動させ、ディゾルヴしてしまいかねない。場合によっては
		//見せたくない会話や、チュートリアルが見えてしまう。
		m_coroutine_id = m_coroutiner.Start( QuestUtil.UpdatePhaseAndRunCmd( false, m_pps_type, false, m_id ) );

		return true;
	}

	protected override bool Loop()
	{
		// Steps the phase-update coroutine; once it finishes, the same id is reused for
		// RequestUpdate, which End steps.
		m_coroutiner.MoveNext();
		/// <summary>プロローグでは「EventManager.Busy中はフェードインを開始しない」で決めうちとしているため、
		/// EventManager.Clearが呼ばれてからプロローグ終了画面を立ち上げると、ディゾルヴを速めるグラフィックを
		/// 表示して無駄なディゾルヴが発生してしまう。
		/// EventManagerがBusy中にプロローグ終了を立ち上げると、FadeInが開始されなくなるので
		/// 『どうせ終了』する瞬間でもEventManagerがBusy中にプロローグ終了シーンを立ち上げる。
		/// </summary>
		if( PlayDataManager.IsPrologeFlg && EventManager.IsBusy && ( !m_playTrialEnd ) )
		{
			UnityEngine.Debug.Log("プロローグ用終了準備");
			// Done at most once per event: clears EndScreenFadeIn while EventManager is busy
			// during the prologue, and m_playTrialEnd makes End request the prologue end scene.
			EventManager.SetAttrBit(EventManager.Attribute.EndScreenFadeIn, false);
			m_playTrialEnd = true;
		}
		// When the phase update finishes, the quest-status menu flag is raised and, if any
		// Update-type requests are reserved, RequestUpdate starts under the same id; LOOP ends
		// either way.
		if(m_coroutiner.IsExist(m_coroutine_id)==false){
			//クエスト更新があるかを調べるフラグを上げる
			PlayDataManager.IsQuestStatusChangeMenu = true;

			//更新があればRequestUpdateを行い、その完了はEndで待つ
			if(QuestUtil.GetReserveRequestNum(GDDQuestStatus.RequestInfo.Type.Update) > 0){
				m_coroutine_id = m_coroutiner.Start( QuestUtil.RequestUpdate() );
			}
			return true;
		}
		return false;
	}

	protected override bool End()
	{
		// Steps RequestUpdate if one was started; if not, the id is the one Loop already saw as
		// gone, so End finishes on its first call.
		m_coroutiner.MoveNext();

		/// <summary>プロローグでは「EventManager.Busy中はフェードインを開始しない」で決めうちとしているため、
		/// EventManager.Clearが呼ばれてからプロローグ終了画面を立ち上げると、ディゾルヴを速めるグラフィックを
		/// 表示して無駄なディゾルヴが発生してしまう。
		/// EventManagerがBusy中にプロローグ終了を立ち上げると、FadeInが開始されなくなるので
		/// 『どうせ終了』する瞬間でもEventManagerがBusy中にプロローグ終了シーンを立ち上げる。
		/// </summary>
		if( m_playTrialEnd ){
			UnityEngine.Debug.Log("プロローグ終了画面へ");

			// Requests the scene change with the parameter built here when Loop prepared the
			// prologue end.
			FieldScript.ChangeSceneParam scene_param = new FieldScript.ChangeSceneParam();
			scene_param.next_scene = 5;
			SceneManager.RequestEndScene( null, scene_param );
		}

		//クエストクリアをReserveしていたら表示させる
		if(PlayDataManager.QuestStatus.IsReservedQuestResult)
		{
			// The head is past BEGIN, so this result event lands behind it and runs after it is
			// removed.
			FieldEvent.AddEvent( new FieldEventQuestResult() );
		}

		// Finishes when the coroutine under m_coroutine_id no longer exists; End repeats until
		// then, so the checks above run on each call.
		return(!m_coroutiner.IsExist(m_coroutine_id));
	}
}

//=============================================================================
/// <summary>クエストクリアイベント
/// </summary>
//=============================================================================
public class FieldEventQuestClear : FieldEvent
{
	private Coroutiner m_coroutiner = new Coroutiner();
	private int m_coroutine_id = -1;
	/// <summary>
	/// Decided once in the constructor: true when achieved quests not yet shown exist; when false,
	/// Begin and End skip the resource and layer work.
	/// </summary>
	private bool is_show;
	private QuestCardUIRoot m_quest_ui_root;
	/// <summary>
	/// Records that IncLayer was called so End calls DecLayer to balance it.
	/// </summary>
	bool m_is_inc_layer = false;

	public FieldEventQuestClear()
		: base( TYPE.QUEST_CLEAR )
	{
		//クエストは全フィールド共通の表示のため、現在フィールド位置に依存しない表示はここで行う
		uint [] quest_ids = GameDataManager.QuestConfig.SearchAchieveQuestNotYetShown(GDSQuestConfig.TYPE.NONE); 

		// The search runs at construction, so the display reflects the quests known when the event
		// is created.
		is_show = ( quest_ids != null && quest_ids.Length > 0 );
		if(is_show){
			MenuResourceManager.LoadResource("QuestCardUIRoot");
		}
	}

	protected override bool Begin()
	{
		if(is_show){
			// The layer is raised only on the first Begin call, although Begin repeats while the
			// resource loads.
			if(m_is_inc_layer == false) {
				MenuLayerManager.IncLayer(true);	//回線が抜けているエラー表示抑止
				m_is_inc_layer = true;
				}
			Debug.Log("QuestClear Loading End");
			bool ret = MenuResourceManager.IsLoadedResource("QuestCardUIRoot");
			// Stays in BEGIN until the card UI resource is loaded, then starts the display
			// coroutine with 0.0f as its second argument.
			if(ret){
				m_coroutine_id = m_coroutiner.Start( QuestCardUIRoot.ShowAchieveQuestNotYetShown(MenuResourceManager.GetResource("QuestCardUIRoot").GetComponent<QuestCardUIRoot>(),0.0f) );
			}
			return ret;
		}
		return true;
	}

	protected override bool Loop()
	{
		// Steps the display coroutine until the Coroutiner no longer holds it.
		m_coroutiner.MoveNext();
		if(m_coroutiner.IsExist(m_coroutine_id)==false){
			return true;
		}
		return false;
	}

	protected override bool End()
	{
		if(is_show){
			// Releases the resource and lowers the layer raised in Begin.
			MenuResourceManager.RemoveResource("QuestCardUIRoot");
			
				      if(m_is_inc_layer == true) {
					      MenuLayerManager.DecLayer();
				      }			
		}

		Debug.Log("QuestClear End");
		return true;
	}
}

//=============================================================================
/// <summary>解禁イベント
/// </summary>
//=============================================================================
public class FieldEventUnlock : FieldEvent
{
	public FieldEventUnlock()
		: base( TYPE.UNLOCK )
	{
	}

	protected override bool Begin()
	{
		// Begin succeeds only when a reserved unlock message is shown; otherwise the event stays
		// at the head in BEGIN, holds back the events behind it and retries on each Update.
		bool ret = PlayDataManager.FlagStatus.ShowReservedUnlockMessage();
		if(ret){
			Debug.Log("Show Unlock Bgn");
		}
		return ret;
	}

	protected override bool Loop()
	{
		// Ends once the common UI is no longer showing.
		return( MenuCommonUI.IsShowing == false );
	}

	protected override bool End()
	{
		Debug.Log("Show Unlock End");

		return true;
	}
}

//=============================================================================
/// <summary>クエスト完了演出
/// </summary>
//=============================================================================
public class FieldEventQuestResult : FieldEvent
{
	Coroutiner m_coroutiner = new Coroutiner();
	int m_coroutine_id = -1;

	public FieldEventQuestResult()
		: base( TYPE.QUEST_RESULT )
	{
	}

	protected override bool Begin()
	{
		Debug.Log("QuestResult Begin");
		// The display starts only if a result is reserved; otherwise no coroutine is started here.
		if(PlayDataManager.QuestStatus.IsReservedQuestResult)
		{
			m_coroutine_id = m_coroutiner.StartImmediate( QuestUtil.ShowQuestResult(), null );
		}
		return true;
	}

	protected override bool Loop()
	{
		// Steps the display coroutine and ends once the Coroutiner no longer holds it.
		m_coroutiner.MoveNext();
		if(m_coroutiner.IsExist(m_coroutine_id)==false)
		{
			return true;
		}
		return false;
	}

	protected override bool End()
	{
		return true;
	}
}

//=============================================================================
/// <summary>再会
/// </summary>
//=============================================================================
public class FieldEventResume : FieldEvent
{
	/// <summary>
	/// Supplied by the caller and used directly by every phase.
	/// </summary>
	FieldScript main_script = null;
	FieldMenuScript main_menu = null;
	TweenPosition tween_road_alpha = null;
	MenuStaminaWindow m_stamina_window = null;
	/// <summary>
	/// Whether the stamina window was visible before Begin hid it; passed to ResumeMove on resume
	/// and used to restore the window on cancel.
	/// </summary>
	bool m_is_stamina_window_show = false;

	public FieldEventResume( FieldScript _fs, FieldMenuScript _menu, TweenPosition _tween_road_pos, MenuStaminaWindow _stamina_window )
		: base( TYPE.RESUME )
	{
		main_script = _fs;
		main_menu = _menu;
		tween_road_alpha = _tween_road_pos;
		m_stamina_window = _stamina_window;
	}

	protected override bool Begin()
	{
		// Sets up and shows the resume menu with the destination name and hides the camera zoom.
		main_menu.ResumeMenu.Setup( main_script.DestinationPlaceName );
		main_menu.ResumeMenu.ShowResumeMenu( true );
		main_menu.HideCameraZoom();

		// 道をモンスターの方へ伸ばす
		tween_road_alpha.from = new Vector3( 0.5f, 0f, 0f );

		// スタミナ表示を隠す
		m_is_stamina_window_show = m_stamina_window.IsShow;
		// Visibility is saved before hiding, so End knows whether to show the window again.
		m_stamina_window.Hide( 0f );

		// Field menu input is disabled here; only the cancel branch in Loop re-enables it.
		MenuStateCtrl.SetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenu );

		return true;
	}

	protected override bool Loop()
	{
		// Waits until the resume menu reports it is finished.
		if( main_menu.ResumeMenu.IsFinish ){
			// 再会メニューの結果によって、移動状態の変更
			if( main_menu.ResumeMenu.ResultResume == FieldResumeMenu.Result.Resume ){
				// A Resume result continues the move; Cancel cancels it and restores the camera
				// zoom and both menu masks. Any other result does neither.
				main_script.ResumeMove( m_is_stamina_window_show );
			} else if( main_menu.ResumeMenu.ResultResume == FieldResumeMenu.Result.Cancel ){
				main_script.CancelResumeMove();
				main_menu.ShowCameraZoom();
				MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.SubMenu );

				// 確実にタップ処理可能なように、consoleボタンの入力抑止状態を解除
				MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenu );
			}

			// Puts the road tween start back from 0.5 to 1 on the x axis for any result, then
			// starts hiding the menu.
			tween_road_alpha.from = new Vector3( 1f, 0f, 0f );

			// 再会終了演出を再生し終わるのを待ってメニュー非表示
			main_menu.ResumeMenu.HideResumeMenu( true );
			return true;
		}

		return false;
	}

	protected override bool End()
	{
		// Ends only once the resume menu's GameObject has become inactive after its hide.
		if( main_menu.ResumeMenu.gameObject.activeSelf == false ){
			// After a cancel, shows the stamina tutorial when stamina is at or below the threshold
			// and re-shows the stamina window over 0.3 if it was visible before.
			if( main_menu.ResumeMenu.ResultResume == FieldResumeMenu.Result.Cancel ){
				// スタミナ切れの確認
				if( PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT ){
					MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.STAMINA );
				}

				if( m_is_stamina_window_show ){
					m_stamina_window.Show( 0.3f );
				}
			}

			return true;
		}
		return false;
	}
}

//=============================================================================
/// <summary>大魔石
/// </summary>
//=============================================================================
public class FieldEventStone : FieldEvent
{
	FieldScript main = null;

	/// <summary>
	/// Sub-states of LOOP, advanced by the switch in Loop.
	/// </summary>
	enum State
	{
		Idle,
		Check,			// 魔石ウィンドウの表示チェック
		StoneSelect,	// 魔石の召喚のタップ待ちチェック
		EndEffect,		// 封印終了演出を始めるチェック
	}	
	/// <summary>
	/// Idle until Begin sets Check.
	/// </summary>
	State m_state;

	MenuYesNoWindow m_yn_win = null;
	FieldDaimasekiMenu m_stone_menu = null;
	FieldDaimasekiChangeEffect m_change_eff = null;
	bool m_is_load_init = false;
	/// <summary>
	/// Set when the Yes answer opens the stone menu; End then queues a phase update event.
	/// </summary>
	bool m_is_changed = false;
	/// <summary>
	/// Set by the callback passed to SetChangeDaimasekiMenu; ChangeMapCoroutine waits on it.
	/// </summary>
	bool m_is_change_end = false;

	/// <summary>
	/// Runs the yes/no window's ShowWindow and is stepped by Loop.
	/// </summary>
	Coroutiner m_coroutiner = new Coroutiner();
	
	public FieldEventStone( FieldScript _fs )
		: base( TYPE.STONE )
	{
		main = _fs;
	}

	protected override bool Begin()
	{
		// Loading is requested only on the first Begin call; later calls only poll.
		if(m_is_load_init==false){
			// ロード処理
			MenuResourceManager.LoadResource("YesNoWindow",0);
			MenuResourceManager.LoadResource("DaimasekiMenu",0);
			MenuResourceManager.LoadResource("DaimasekiChangeEffect",0);

			m_is_load_init = true;
		}
		// Stays in BEGIN until MenuResourceManager reports all resources loaded.
		if( MenuResourceManager.IsLoadedResourceAll() == false ){
			return false;
		}
		
		m_yn_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow");
		m_stone_menu = MenuResourceManager.CreateGameObject<FieldDaimasekiMenu>("DaimasekiMenu");
		
		m_yn_win.transform.parent = main.transform.parent;
		m_stone_menu.transform.parent = main.transform.parent;

		// 大魔石メニュー表示
		if( m_stone_menu != null ){
			m_stone_menu.Setup();
			m_stone_menu.gameObject.SetActive(false);
		}
		// Two of the three resources are released after instantiation; DaimasekiChangeEffect stays
		// loaded because it is instantiated later, in the menu callback.
		MenuResourceManager.RemoveResource("YesNoWindow");
		MenuResourceManager.RemoveResource("DaimasekiMenu");

		// Check makes Loop wait for the answer to the stone_check text.
		m_state = State.Check;
		m_yn_win.IsAutoResize = true;
		m_yn_win.WinText.text = GameDataManager.SystemText.SearchTextString("stone_check");
		m_coroutiner.Start( m_yn_win.ShowWindow() );
		
		return true;
	}
	
	protected override bool Loop()
	{
		// Steps the yes/no window coroutine on every Loop call, before the state switch.
		m_coroutiner.MoveNext();
		
		switch( m_state )
		{
		case State.Idle:
			break;

		case State.Check:
			// YesNo入力まち
			if( m_yn_win.IsShow == false ){
				// YesNo結果
				if( m_yn_win.Result == true ){
					m_stone_menu.gameObject.SetActive(true);

					// When the stone menu reports success, the phase is updated with the player's
					// stone level and the change effect plays, running ChangeMapCoroutine.
					m_stone_menu.CallBackEnd = (bool _ret) =>{
						if( _ret == true ){
							// フェーズ更新イベント発生
							GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.USE_DAIMASEKI , PlayDataManager.PlayerData.StoneLv);

							// 切り替わりエフェクト
							m_change_eff= MenuResourceManager.CreateGameObject<FieldDaimasekiChangeEffect>("DaimasekiChangeEffect");
							m_change_eff.Play(ChangeMapCoroutine);
						};
					};

					// 大魔石メニュー
					m_stone_menu.Show();
					
					m_state = State.StoneSelect;
					// Set on Yes whatever the stone menu's later result.
					m_is_changed = true;
				}
				else{
					// イベント終了
					return true;		// true で終了
				}
			}
			break;
		case State.StoneSelect:
			// StoneSelect moves to EndEffect when the stone menu stops playing.
			if( m_stone_menu.IsPlaying == false ){
				m_state = State.EndEffect;
			}
			break;
			
		case State.EndEffect:
			// 切り替わりエフェクト終了まち
			if( m_change_eff != null && m_change_eff.IsPlaying ){
				// Waits while the effect plays; if the menu callback never created it, the event
				// ends at once.
				break;
			}
			return true;		// true で終了
		}
		
		return false;		// false で継続
	}

	protected override bool End()
	{
		// Destroys whichever UI objects were created and clears the references.
		if( m_yn_win != null ){
			GameObject.Destroy( m_yn_win.gameObject );
			m_yn_win = null;
		}
		if( m_stone_menu != null ){
			GameObject.Destroy( m_stone_menu.gameObject );
			m_stone_menu = null;
		}
		if( m_change_eff != null ){
			GameObject.Destroy( m_change_eff.gameObject );
			m_change_eff = null;
		}

		if( m_is_changed == true ){
			// Queued while this event is past BEGIN at the head, so it lands behind the head,
			// ahead of any queued event of type UPDATE_PHASE or later that has not begun.
			FieldEvent.AddEvent( new FieldEventUpdatePhase(GDSQuestConfig.PPS_TYPE.NONE,0) );
		}
		return true;
	}


	/// <summary>封印解除演出
	/// </summary>
	/// <returns>The map coroutine.</returns>
	/// <param name="_call_back_end">Call back end.</param>
	System.Collections.IEnumerator ChangeMapCoroutine( System.Action _call_back_end = null )
	{
		// Starts the field script's map-change coroutine on its runner, yields until the callback
		// sets m_is_change_end, then calls the optional callback passed in by the effect.
		main.Coroutine.StartCoroutine( main.SetChangeDaimasekiMenu( PlayDataManager.PlayerData.StoneLv, ()=>{
			m_is_change_end = true;
		}) );
		
		while( m_is_change_end == false )
		{
			yield return null;
		}
		
		if( _call_back_end != null ){
			_call_back_end();
		}
	}

}


//=============================================================================
/// <summary>目的地の大魔石のそばに来たときのイベント
/// </summary>
//=============================================================================
public class FieldEventEnterSelect : FieldEvent
{
	FieldScript main = null;

	/// <summary>
	/// Sub-states of LOOP; Idle is the resting state after a successful dungeon move.
	/// </summary>
	enum State
	{
		Idle,
		Check,			// YesNoの入力
		Select,			// ダンショゴン入場メニュー
		Moving,			// ダンジョンへ移動
	}
	State m_state;

	MenuYesNoWindow m_yn_win = null;
	FieldEnterSelect m_select_menu = null;
	GDSFieldConfig.FieldObject m_field_object;
	GDSFieldConfig.Place m_place;
	bool m_is_load_init = false;
	bool m_is_moving = false;
	/// <summary>
	/// Cleared in the constructor if any referenced map gives false from InterruptEnterMap; when
	/// false, every phase skips the menus.
	/// </summary>
	bool m_enable_enter = true;

	public FieldEventEnterSelect(FieldScript _fs, uint _field_object_id )
		: base( TYPE.ENTER_SELECT )
	{
		main = _fs;

		// When the object or its place is missing, m_place stays null and the event ends without
		// menus while m_enable_enter stays true.
		m_field_object = GameDataManager.FieldConfig.SearchObject( _field_object_id );
		if( m_field_object != null ){
			m_place = GameDataManager.FieldConfig.SearchPlace( m_field_object.point_name );
			// 入場先のマップに割り込みがあれば入場できない
			if( m_place != null && m_place.ref_map_id != null ){
				foreach( uint map_id in m_place.ref_map_id ){
					// ANDs each map's result into m_enable_enter and stops at the first false.
					m_enable_enter &= main.InterruptEnterMap( GameDataManager.MapConfig.SearchMapBase( map_id ) );
					if( !m_enable_enter ){
						break;
					}
				}
			}
		}
	}

	protected override bool Begin()
	{
		// Blocked entry skips the menu masks and loading; Loop then waits only for the common UI
		// to close, and End returns at once.
		if( !m_enable_enter ){
			return true;
		}

		// Disables the listed sub and field menu masks; End resets this same set.
		MenuStateCtrl.SetMenuStateDisable( MenuStateCtrl.MenuMask.SubMenuMain
		                                 | MenuStateCtrl.MenuMask.SubMenuMyChara
		                                 | MenuStateCtrl.MenuMask.SubMenuProp
		                                 | MenuStateCtrl.MenuMask.SubMenuMake
		                                 | MenuStateCtrl.MenuMask.SubMenuMyHome
		                                 | MenuStateCtrl.MenuMask.SubMenuBack
		                                 | MenuStateCtrl.MenuMask.SubMenuReturn
		                                 | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
		                                 | MenuStateCtrl.MenuMask.FieldMain
		                                 | MenuStateCtrl.MenuMask.FieldPoint
		                                 | MenuStateCtrl.MenuMask.FieldCamp
		                                 | MenuStateCtrl.MenuMask.FieldMenuSubSearch
		                                 | MenuStateCtrl.MenuMask.FieldMenuSubHeal
		                                 | MenuStateCtrl.MenuMask.FieldMenuSubShop
		                                 | MenuStateCtrl.MenuMask.FieldMenuSubTicket
		                                 | MenuStateCtrl.MenuMask.FieldMenuSubBanner
		);

		if(m_is_load_init==false){
			// ロード処理
			MenuResourceManager.LoadResource("YesNoWindow",0);
			MenuResourceManager.LoadResource("FieldEnterSelect",0);

			m_is_load_init = true;
		}
		// Stays in BEGIN until MenuResourceManager reports all resources loaded.
		if( MenuResourceManager.IsLoadedResourceAll() == false ){
			return false;
		}

		// 大魔石の場所が見つからなければイベントを終える
		if( m_place == null ) {
			// A missing place ends Begin here; End still resets the masks set above, since
			// m_enable_enter is true.
			return true;
		}

		m_yn_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>( "YesNoWindow" );
		m_select_menu = MenuResourceManager.CreateGameObject<FieldEnterSelect>( "FieldEnterSelect" );
		m_yn_win.transform.parent = main.transform.parent;
		m_select_menu.transform.parent = main.transform.parent;

		// クエスト目的地情報
		PlayDataManager.QuestDestinationInfo qdi = PlayDataManager.CurrentQuestDestInfo( true );
		// The select menu gets the current quest destination info and stays hidden until Yes is
		// chosen.
		m_select_menu.Setup( m_place, qdi, main.FieldAtlas );
		m_select_menu.gameObject.SetActive( false );
		MenuResourceManager.RemoveResource( "YesNoWindow" );
		MenuResourceManager.RemoveResource( "FieldEnterSelect" );
		// m_field_object is non-null here because m_place is only found through it.
		m_yn_win.WinText.text = m_field_object.GetName()+"\n"+
			GameDataManager.SystemText.SearchTextString( "field_menu_dug_in" );

		// 表示を促す
		main.Coroutine.StartCoroutine( m_yn_win.ShowWindow() );
		// The window coroutine runs on the field script's runner, unlike FieldEventStone, so Loop
		// does not step it.
		m_state = State.Check;
		return true;
	}

	protected override bool Loop()
	{
		if(m_place == null) {
			//ごく稀に大魔石と以外の情報がデータに入っているので、イベント入力を抜けてしまえばいいことにする
			return true;
		}

		if( !m_enable_enter ){
			return( MenuCommonUI.IsShowing == false );
		}

		switch( m_state )
		{
		case State.Idle:
			break;

		case State.Check:
			// YesNo入力まち
			if( m_yn_win.IsShow == false ){
				// YesNo結果
				if( m_yn_win.Result == true ){
					m_state = State.Select;
					m_select_menu.gameObject.SetActive(true);
					m_select_menu.Show();
				}
				else{
					// イベント終了
					return true;		// true で終了
				}
			}
			break;
		case State.Select:
			// ダンショゴン入場メニュー
			if( m_select_menu.IsPlaying == false ){
				// 結果mapid がゼロ以外なら、移動メニュー
				if( m_select_menu.ResultMapId != 0 ){
					// A non-zero map id means a dungeon was picked; if DeltaStaminaEvent fails,
					// the stamina window is shown and the event ends instead of moving. A zero id
					// ends the event.
					if( !main.DeltaStaminaEvent(FieldScript.PlaceEventType.EnterDungeon) ){
						main.ShowStaminaWindow();
						return true;
					}
					m_state = State.Moving;
					m_is_moving = true;
					// The dungeon entry runs on the field script's runner; its callback clears
					// m_is_moving when it finishes.
					main.Coroutine.StartCoroutine( ToEnterDungeon( ()=>{
						// イベント終わったら再び入場メニュー表示
						m_is_moving = false;
					}) );
				}
				else{
					// イベント終了
					return true;		// true で終了
				}
			}
			break;
		case State.Moving:
			// After the move, a scene that is ending leaves the state in Idle with Loop returning
			// false; otherwise the select menu resumes and Select is polled again.
			if( m_is_moving == false ){
				// 移動終了待ち
				if( main.IsEndScene == true ) {
					m_state = State.Idle;
				} else {
					// 自動遷移に失敗したケース
					m_select_menu.ResumePlay();
					m_state = State.Select;
				}
			}
			break;
		}

		return false;		// false で継続
	}

	protected override bool End()
	{
		if( !m_enable_enter ){
			return true;
		}

		// Destroys the menus created in Begin and clears any automatic destination point before
		// re-enabling the masks.
		if( m_yn_win != null ){
			GameObject.Destroy( m_yn_win.gameObject );
			m_yn_win = null;
		}
		if( m_select_menu != null ){
			GameObject.Destroy( m_select_menu.gameObject );
			m_select_menu = null;
		}

		// オート遷移解除
		// アイコンのクリックによる遷移
		if( PlayDataManager.PlayerData.AutoDestPoint != 0 )
		{
			PlayDataManager.PlayerData.AutoDestPoint = 0;
		}

		MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.SubMenuMain
		                                   | MenuStateCtrl.MenuMask.SubMenuMyChara
		                                   | MenuStateCtrl.MenuMask.SubMenuProp
		                                   | MenuStateCtrl.MenuMask.SubMenuMake
		                                   | MenuStateCtrl.MenuMask.SubMenuMyHome
		                                   | MenuStateCtrl.MenuMask.SubMenuBack
		                                   | MenuStateCtrl.MenuMask.SubMenuReturn
		                                   | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
		                                   | MenuStateCtrl.MenuMask.FieldMain
		                                   | MenuStateCtrl.MenuMask.FieldPoint
		                                   | MenuStateCtrl.MenuMask.FieldCamp
		                                   | MenuStateCtrl.MenuMask.FieldMenuSubSearch
		                                   | MenuStateCtrl.MenuMask.FieldMenuSubHeal
		                                   | MenuStateCtrl.MenuMask.FieldMenuSubShop
		                                   | MenuStateCtrl.MenuMask.FieldMenuSubTicket
		                                   | MenuStateCtrl.MenuMask.FieldMenuSubBanner
		);

		return true;
	}


	/// <summary>
	/// ダンジョンへ移動 -> 戦利品画面
	/// </summary>
	private System.Collections.IEnumerator ToEnterDungeon( System.Action _dlg )
	{
		// Returns FieldScript.EnterDungeon's enumerator for the map chosen in the select menu.
		return main.EnterDungeon( m_select_menu.ResultMapId, _dlg );
	}
}


//=============================================================================
/// <summary>NPCの会話イベント
/// </summary>
//=============================================================================
public class FieldEventTalkNPC : FieldEvent
{
	private FieldScript main = null;
	/// <summary>
	/// Resolved in the constructor; the NPC parameters are found through the object's
	/// map_model_param_id and stay null when the object is missing.
	/// </summary>
	private GDSFieldConfig.FieldObject m_field_object;
	private GDSFieldConfig.FieldNPCParam m_npc_param;
	private uint m_chara_id;
	private uint m_talk_id;
	/// <summary>
	/// Set by the callback passed to PlayNPCTalkEvent; Loop ends on it.
	/// </summary>
	private bool m_event_end = false;

	public FieldEventTalkNPC( FieldScript _fs, uint _field_object_id, uint _chara_id, uint _talk_id )
		: base( FieldEvent.TYPE.TALK_NPC )
	{
		main = _fs;
		m_field_object = GameDataManager.FieldConfig.SearchObject( _field_object_id );
		if( m_field_object != null ){
			m_npc_param = GameDataManager.FieldConfig.SearchNPCParam( m_field_object.map_model_param_id );
		}

		m_chara_id = _chara_id;
		m_talk_id = _talk_id;
	}

	protected override bool Begin()
	{
		// A missing field object makes Begin and Loop return true at once, so the event passes
		// through without a talk.
		if( m_field_object == null ){
			// 存在するはずのないふれあいイベントを指定
			return true;
		}


		// Starts the talk on the field script with the stored ids and parameters.
		main.PlayNPCTalkEvent( m_field_object, m_chara_id, m_talk_id, m_npc_param, ()=>{ m_event_end = true; } );

		return true;
	}

	protected override bool Loop()
	{
		if( m_field_object == null ){
			return true;
		}

		return m_event_end;
	}

	protected override bool End()
	{
		return true;
	}

}
