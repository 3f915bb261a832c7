/*
 * Loads and shows a dungeon item list, with an NPC character beside it who cycles through lines of
 * talk. Setup stores the map and rank, and the LoadData coroutine must finish before Show is
 * called, because Show uses the item list that LoadData creates. LoadData loads NPC data, talk
 * data and two menu resources. It then picks a talk id for the rank and builds the character and
 * the list. Show fades both panels in through the Coroutiner, which Update advances, and then
 * starts MessageLoop. Hide fades them out, and Delete then destroys the created objects and clears
 * the loaded data.
 */
using UnityEngine;
using System.Collections;

public class DungeonItemList : MonoBehaviour {

	private const uint NPC_GOD_ID = 100010;
	/// <summary>
	/// This is also the starting value of the timer in MessageLoop, so the first line appears on
	/// the first frame in which a window is free.
	/// </summary>
	private const float MESS_REP_TIME = 5.0f;		// セリフ切替時間

	[SerializeField] private UIFont m_FontRodin;
	[SerializeField] private UIFont m_FontSkip;

	[SerializeField] private UIPanel m_BackPanel;
	[SerializeField] private UIPanel m_PartsPanel;

	private MenuCommonTalkNPC		m_npc_chara;
	private uint					m_map_id;
	private byte					m_rank_id;
	private TexUICtx				m_ctx = null;
	/// <summary>
	/// This Coroutiner is advanced only from Update, so the fade animations and MessageLoop run
	/// only while this component is updating.
	/// </summary>
	private Coroutiner				m_coroutiner = new Coroutiner();

	private MenuItemList			m_item_list = null;


	//-------------------------------------------------------------------------------------------------------
	// 初期実行
	//-------------------------------------------------------------------------------------------------------
	void Awake() {}

	void Start() {}


	//-------------------------------------------------------------------------------------------------------
	// 更新
	//-------------------------------------------------------------------------------------------------------
	void Update() {
		m_coroutiner.MoveNext();
	}

	//-------------------------------------------------------------------------------------------------------
	//-------------------------------------------------------------------------------------------------------
	public void Setup( uint _map_id, byte _rank ) {

		// LoadData reads both values, so this must be called first.
		m_map_id = _map_id;
		m_rank_id = _rank;
	}

	//-------------------------------------------------------------------------------------------------------
	// データロード
	//-------------------------------------------------------------------------------------------------------
	public IEnumerator LoadData() {

		// ロード
		GameDataManager.MakePathExt	ext = new GameDataManager.MakePathExt();
		// If no map matches, ext keeps its default field and map ids for the loads below.
		GDSMapConfig.MapBase		map = GameDataManager.MapConfig.SearchMapBase( m_map_id );
		if( map != null ) {
			ext.field_id	= map.field_id;
			ext.map_id		= map.id;
		}

		// All four loads start together, and the loop below waits only on the game-data loads; the
		// menu resources are polled later, each just before it is used.
		GameDataManager.LoadAsyncGameData( GameDataManager.DataType.NPCConfig, ext );
		GameDataManager.LoadAsyncGameData( GameDataManager.DataType.NPCTalk, ext );
		MenuResourceManager.LoadResource( "ItemList", 0 );
		MenuResourceManager.LoadResource( "CommonTalkNPC", 0 );

		// 待ち
		while( GameDataManager.IsLoadingGameData == true ) {
			yield return null;
		}

		uint	talk_id = 0;
		GDSNPCTalk.NPCTalk	talk = GameDataManager.NPCTalk.SearchNPCTalk( NPC_GOD_ID );
		// Talk entries rank*10+0 through rank*10+9 are tried in order, and the first one that
		// exists and is not excluded wins. For example, rank 2 tries 20 to 29. If none qualifies,
		// talk_id stays 0.
		for( int i = 0; i < 10; ++i ) {

			GDSNPCTalk.TalkInfo	info = talk.SearchTalk( (uint)m_rank_id*10+(uint)i );

			// 存在チェック
			if( info == null ) {
				continue;
			}

			// 有効条件のチェック
			if( info.valid_cond != null && GameDataManager.Expression.Calc( info.valid_cond ) == true ) {
				if( GameDataManager.Expression.GetResult( 0 ) == false ) {
					continue;
				}
			}

			talk_id = info.talk_id;
			break;
		}

		// 会話リストをロード
		GDSTalkText.LoadNormalTalk( GameDataManager.DataType.TalkText, NPC_GOD_ID, m_map_id, talk_id );

		// 待ち
		while( GameDataManager.IsLoadingGameData == true ) {
			yield return null;
		}

		while( MenuResourceManager.IsLoadedResource( "CommonTalkNPC" ) == false ) {
			yield return null;
		}

		// キャラクター
		m_npc_chara = MenuResourceManager.CreateGameObject<MenuCommonTalkNPC>( "CommonTalkNPC" );
		// The loaded resource is released right after one object is created from it.
		MenuResourceManager.RemoveResource( "CommonTalkNPC" );

		GDSNPCConfig.Npc	npc = GameDataManager.NPCConfig.SearchNpcConfig( NPC_GOD_ID );
		// If the NPC config is missing, the character object still exists but gets no position,
		// icon or name.
		if( npc != null ) {
			Common.Utility.ResetTransform( m_npc_chara.transform, m_PartsPanel.transform );
			m_npc_chara.transform.localPosition = new Vector3( 48.0f, -56.0f );
			// The texture context is kept so that Delete can unload it.
			m_ctx = TextureUIHelper.LoadRequestTexture( npc.GetSpritePath( GDSCharaConfig.CHARA_FACE.NORMAL ) );
			m_npc_chara.CreateCharaIcon( m_ctx );
			m_npc_chara.SetupName( npc.GetName(), m_FontSkip );
		}


		// 所持アイテム一覧ロード
		while( MenuResourceManager.IsLoadedResource( "ItemList" ) == false ) {
			yield return null;
		}

		m_item_list = MenuResourceManager.CreateGameObject<MenuItemList>( "ItemList" );
		Common.Utility.ResetTransform( m_item_list.transform, m_BackPanel.transform.parent );
		MenuResourceManager.RemoveResource( "ItemList" );

		m_item_list.TitleText = GameDataManager.SystemText.SearchTextString( "dug_menu_item_list_title" );
		m_item_list.CanselText = GameDataManager.SystemText.SearchTextString( "sys_can", 1 );
		m_item_list.transform.localPosition = new Vector3( 0.0f, -10.0f, 0.0f );
		// Cancelling runs Hide, which ends with Delete destroying this list.
		m_item_list.OnCansel = delegate() {		// 戻る処理
			Hide();
		};

		// アイテム収集
		m_item_list.Setup( MenuItemList.CollectDungeonItem( m_map_id, m_rank_id ) );
	}


	//-------------------------------------------------------------------------------------------------------
	// セリフ切り替え
	//-------------------------------------------------------------------------------------------------------
	IEnumerator MessageLoop() {

		int		cnt = 0;
		float	wait = MESS_REP_TIME;

		// The loop lasts only while the character object exists. After Delete destroys it, the
		// Unity bool conversion gives false and the loop ends.
		while( (bool)m_npc_chara == true ) {

			// The timer only advances when there is no window or the previous line has finished,
			// so the 5 seconds count from the end of the last line.
			if( m_npc_chara.TalkWin == null || m_npc_chara.TalkWin.IsSpeakEnd == true ) {

				wait += Time.deltaTime;
				if( wait >= MESS_REP_TIME ) {		// 最上位のテキスト表示
					wait = 0.0f;
					// 最初の設定
					m_npc_chara.SetupWindow( MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.TalkText.TalkTextList[cnt].text, m_FontSkip );
					m_npc_chara.ShowWindow( true, false, true );

					// The index wraps around. With 3 lines the order is 0, 1, 2, 0, and so on.
					cnt++;
					if( cnt >= GameDataManager.TalkText.TalkTextList.Length ) {
						cnt = 0;
					}

					// テキストがひとつしかない
					if( GameDataManager.TalkText.TalkTextList.Length <= 1 ) {
						break;
					}
				}
			}

			yield return null;
		}

		// This keeps the coroutine alive until the character is destroyed.
		while( (bool)m_npc_chara == true ) {
			yield return null;
		}
	}


	//-------------------------------------------------------------------------------------------------------
	// 表示
	//-------------------------------------------------------------------------------------------------------
	public void Show( System.Action _dlg = null ) {

		// The sub-menu state hidden here is restored by Hide once its fade finishes.
		MenuStateCtrl.SetMenuStateHide( MenuStateCtrl.MenuMask.SubMenu );
		m_item_list.Show();

		MenuBoost.SetVisible( false );
		Banner.FadeOut();

		// アニメ
		m_coroutiner.Start( Common.Enumerator.TimeAnimation(
								(object p, float r) => {
									float	alpha = Mathf.Lerp( 0.0f, 1.0f, r );
									m_BackPanel.alpha = alpha;
									m_PartsPanel.alpha = alpha;
								},
								null, 0.25f, 0.0f,
								delegate( object p ) {
									m_coroutiner.Start( MessageLoop() );
									if( _dlg != null ) {
										_dlg();
									}
								} ) );
	}
	

	//-------------------------------------------------------------------------------------------------------
	// 非表示
	//-------------------------------------------------------------------------------------------------------
	public void Hide( System.Action _dlg = null ) {

		Banner.FadeIn();
		MenuBoost.SetVisible( true );

		// アニメ
		m_coroutiner.Start( Common.Enumerator.TimeAnimation(
								(object p, float r) => {
									float	alpha = Mathf.Lerp( 1.0f, 0.0f, r );
									m_BackPanel.alpha = alpha;
									m_PartsPanel.alpha = alpha;
								},
								null, 0.25f, 0.0f,
								delegate( object p ) {
									Delete();
									MenuStateCtrl.ResetMenuStateHide( MenuStateCtrl.MenuMask.SubMenu );
									if( _dlg != null ) {
										_dlg();
									}
								} ) );
	}

	//-------------------------------------------------------------------------------------------------------
	// 削除
	//-------------------------------------------------------------------------------------------------------
	private void Delete() {
		// UI削除
		if( m_item_list != null ) {
			// Each field is set to null after its object is destroyed, so a second Delete skips
			// the objects already removed.
			Destroy( m_item_list.gameObject );
			m_item_list = null;
		}

		// カットイン削除
		if( m_npc_chara != null ) {
			Destroy( m_npc_chara.gameObject );
			m_npc_chara = null;
		}

		if( m_ctx != null ) {
			TextureUIHelper.UnloadRequestTexture( m_ctx );
			m_ctx = null;
		}

		// ダンジョン内会話は削除
		GDSTalkText.ClearTalk( GameDataManager.DataType.TalkText );

		// This clears the NPC config and NPC talk data loaded in LoadData.
		GameDataManager.ClearGameData( GameDataManager.DataType.NPCConfig );
		GameDataManager.ClearGameData( GameDataManager.DataType.NPCTalk );
	}
}
