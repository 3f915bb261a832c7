/*
 * Stages a scripted scene with a character, a background effect, a dice object and two explanatory
 * conversations. PrepareToStart loads the character, the effect, the dice and talk A, then sets
 * m_loaded. Until m_loaded is set, Update does nothing. After that, Update steps through
 * GodDiceState: talk A, the dice throw via GodDiceManager, loading and playing talk B, and finally
 * OnEnd. TalkOut clears its m_talk slot, and Update uses that cleared slot as the signal to
 * advance. m_talk_ref keeps the objects so OnEnd can destroy them. OnEnd fades out, requests a
 * quest and either saves start flags or returns to title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/** 神々のサイコロのエフェクト */
public class GodDice : MonoBehaviour {

	/// <summary>
	/// Update moves through these in declared order from Talk_Start_A to End.
	/// </summary>
	enum GodDiceState
	{
		None,
		Talk_Start_A,
		Talk_Update_A,
		Talk_End_A,
		ThrowDice,
		Talk_Start_B,
		Talk_Update_B,
		Talk_End_B,
		End,
	}

	private const string EffBGName	= "eo002200";
	private const string CharaName	= "cp002000";
	private const string CharaMotionName = "cp002000_p000";

	GameObject 	 m_God;				//! キャラオブジェ
	GameObject 	 m_BG;				//! BGエフェクトオブジェ
	GameObject 	 m_dropDice;		//! さいころオブジェ
	MenuTalk[] 	 m_talk;			//! 会話オブジェ
	/// <summary>
	/// Keeps the talk objects after TalkOut nulls m_talk, so OnEnd can still destroy them.
	/// </summary>
	MenuTalk[]   m_talk_ref;		//! 会話オブジェ参照
	/// <summary>
	/// Per-slot flags that LoadTalk sets only after both the text and the window have loaded.
	/// </summary>
	bool[]		 m_talkloaded;		//! 会話ロード完了
	bool 		 m_loaded;			//! ロード完了
	GodDiceState m_phase;			//! 更新遷移
	GodDiceManager m_diceMngr;		//! サイコロロジック

	[SerializeField] GameObject	m_effectcamera;	//! 演出用カメラ
	[SerializeField] int m_quest_id = 10000000;	//! 再生クエストID
	[SerializeField] int m_talk_id_A = 1;	//! 会話ID A
	[SerializeField] int m_talk_id_B = 2;	//! 会話ID B

	// ============================================================================


	/*
	 * 開始 
	 */
	void Start()
	{
		// Slot 0 holds talk A and slot 1 holds talk B.
		m_phase = GodDiceState.Talk_Start_A;
		m_talk  = new MenuTalk[2];
		m_talk_ref	= new MenuTalk[2];
		m_talkloaded = new bool[2];

		StartCoroutine( PrepareToStart() );

		// 演出用カメラ設定
		if( m_effectcamera != null )
		{
			// The scene is built 100 units along x, and camera depth is scaled by 10 to match the
			// 10x model and background scales. For example, (0,1,-2) becomes (100,1,-20).
			Vector3 dicePos = MenuUtil.GOD_DICE_CAMERA_POS;
			dicePos += new Vector3( 100, 0 , 0);			// 横に100
			dicePos.z *= 10;								// zを10倍にする
				
			m_effectcamera.transform.position = dicePos;
			m_effectcamera.transform.rotation = MenuUtil.GOD_DICE_CAMERA_ROT;
		}
		
		// BGMを鳴らす
		SoundManager.Play(SND_TYP.BGM, 16020);
	}

	/*
	 * 後処理 
	 */
	void OnDestroy()
	{
		// Releases what PrepareToStart created and the resources it requested.
		if( m_God != null )
		{
		 	Destroy ( m_God.gameObject );
		}
		if( m_BG != null )
		{
		 	Destroy ( m_BG.gameObject );
		}

		EffectManager.RemoveResource(EffBGName);
		MenuResourceManager.RemoveResource("GodDice");
	 }

	 /*
	  * データロード
	  */
	private IEnumerator PrepareToStart()
	{
		// When a SceneLauncher exists, loading waits until it reports IsLoaded.
		var launcher = FindObjectOfType(typeof(SceneLauncher)) as SceneLauncher;
		if (launcher != null)
		{
			while (!launcher.IsLoaded)
			{
				yield return null;
			}
		}

		bool createGod = true;
		if( createGod )
		{
			var pathGod = GameDataManager.CharaData.SearchDataPath(CharaName);
			m_God = CharaManager.LoadChara(CharaName, pathGod);
			if (m_God != null)
			{
				GameCharaLogic chara = m_God.GetComponent<GameCharaLogic>();
				if (chara == null)
				{
					chara = m_God.AddComponent<GameCharaLogic>();
				}
				CharaManager.LoadCharaMotionFromFileName(chara, CharaMotionName + ".prefab");
				m_God.transform.parent = this.transform;
				// The offset matches the camera's x shift of 100. The scale works out to 6.5 on
				// every axis.
				m_God.transform.position += new Vector3(100.0f, 0.0f, 16.0f);
				// カメラの距離が10倍になることを加味して、0.65倍を10倍にする
				m_God.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f) * 10;

			}
		}

		bool createEffect = true;

		// 背景
		if (createEffect && EffectManager.LoadResourceRequest(EffBGName))
		{
			// ロード待ち
			while (!EffectManager.IsLoadedResource(EffBGName))
			{
				yield return null;
			}
			
			// 生成
			m_BG = EffectManager.CreateGameObject(EffBGName, false, default(Vector3), default(Quaternion));
			if (m_BG != null) 
			{
				m_BG.transform.position = new Vector3(100.0f, 0.0f, 0.0f);				//! 横に100
				m_BG.transform.localScale = MenuUtil.GOD_DICE_BG_SCALE*10;
				m_BG.transform.parent = this.transform;
			}
		}	

		if( MenuResourceManager.LoadResource("GodDice") )
		{
			while (!MenuResourceManager.IsLoadedResource("GodDice"))
			{
				yield return null;
			}

			// 生成
			m_dropDice = MenuResourceManager.CreateGameObject("GodDice");
			if( m_dropDice != null )
			{
				m_dropDice.transform.parent = this.transform;
			}

			// The dice manager is only activated here. Its Play call waits for the Talk_End_A
			// phase.
			m_diceMngr = m_dropDice.GetComponent<GodDiceManager>();
			m_diceMngr.gameObject.SetActive(true);
		}

		// 解説会話ロード
		m_talkloaded[0] = false;
		// Only talk A is loaded before the start. Talk B is loaded after the dice finish.
		StartCoroutine( LoadTalk(0, (uint)m_quest_id, (uint)m_talk_id_A) );
		while (m_talkloaded[0] == false)
		{
			yield return null;
		}

		// 終了
		m_loaded = true;
	}

	/*
	 * 解説会話ロード 
	 */
	private IEnumerator LoadTalk( int _idx, uint quest_id, uint talk_id )
	{
		// The flag is cleared first and set true only on the final line. Any early exit leaves it
		// false.
		m_talkloaded[_idx] = false;

		if (MenuResourceManager.LoadResource("LineTalk") == false) yield break;

		while (MenuResourceManager.IsLoadedResource("LineTalk") == false)
		{
			yield return null;
		}

		// The talk object is created from the shared LineTalk resource, which is removed again
		// right after instancing.
		m_talk[_idx] = MenuResourceManager.CreateGameObject("LineTalk").GetComponent<MenuTalk>();
		m_talk_ref[_idx] = m_talk[_idx];
		MenuResourceManager.RemoveResource("LineTalk");

		if( m_talk[_idx] == null ) yield break;

		GameObject sceneObj = SceneManager.GetActiveSceneRootGameObject();
		if (m_talk[_idx] != null && sceneObj != null)
		{
			m_talk[_idx].transform.parent = this.transform;
		}

		GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig(quest_id);
		if (quest == null) yield break;

		// フロントタイプの会話
		m_talk[_idx].SetTalkType( MenuTalk.Type.Front3D );

		m_talk[_idx].gameObject.SetActive(true);
		// Text loading and window preloading each set IsLoading, so each has its own wait.
		m_talk[_idx].Quest_LoadTalkText(quest_id, talk_id);

		while (m_talk[_idx].IsLoading == true)
		{
			yield return null;
		}

		m_talk[_idx].PreLoadTalkWindow();

		while (m_talk[_idx].IsLoading == true)
		{
			yield return null;
		}

		m_talkloaded[_idx] = true;
	}

	// ============================================================================


	/*
	 * 会話〜FadeIn
	 */
	private IEnumerator TalkIn( int _idx, float _wait, bool _fadein )
	{
		// An optional screen fade-in runs first, then _wait seconds of delay. After that the talk
		// activates, starting only if it reports IsReady.
		if( _fadein )
		{
			MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
			while (MenuFade.IsPlaying())
			{
				yield return null;
			}
		}

		float time = _wait;
		while( time > 0 )
		{
			time -= Time.deltaTime;
			yield return null;
		}


		m_talk[_idx].gameObject.SetActive(true);
		if (m_talk[_idx].IsReady)
	 	{
	 		m_talk[_idx].Quest_StartTalk(0, true);
	 	}
	}

	/*
	 * 会話〜FadeOut
	 */
	private IEnumerator TalkOut( int _idx )
	{
		// Clearing the slot is the signal Update waits for in Talk_End_A and Talk_End_B.
		m_talk[_idx].FadeOut();
		while( !m_talk[_idx].IsFinishedFadeOut )
		{
			yield return null;

		}
		m_talk[_idx].gameObject.SetActive(false);

		m_talk[_idx] = null;
	}

	// ============================================================================


	/*
	 * オワリ〜
	 */
	private IEnumerator OnEnd( )
	{
		// Holds for 2 seconds, then stops the BGM over 1 second and waits for the screen fade-out.
		float time = 2.0f;
		while( time > 0 )
		{
			time -= Time.deltaTime;
			yield return null;
		}
		SoundManager.StopBGM(1.0f);
		// フェードアウト
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() )
		{
			yield return null;
		}

		// フラグを戻して、周回クエストを発動
		uint init_quest = 10000000;
		bool is_accept = false;

		if( m_talk_ref != null )
		{
			// Destroys the talk objects still referenced by m_talk_ref.
			for( int i = m_talk_ref.Length-1; i >= 0; i-- )
			{
				if( m_talk_ref[i] != null )
				{
					Destroy(m_talk_ref[i].gameObject);
					m_talk_ref[i] = null;
				}
			}
		}
		// Destroy takes effect at the end of the frame, so yielding one frame lets it complete
		// before the request.
		yield return null;

		// The accept request is stepped manually, and its result arrives through the callback into
		// is_accept.
		var itr = QuestUtil.RequestAccept(init_quest, (x)=>is_accept = x);
		while (itr.MoveNext()) yield return null;

		if (is_accept)
		{
			GameDataManager.QuestConfig.AddActiveQuest(init_quest);
			PlayDataManager.FlagStatus.SetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_GAME_START, true);

			// Saving is forced on for this one save, then turned off again only if it had been off
			// before.
			bool bPrevEnable = SaveData.IsEnableSave();
			SaveData.EnableSave();
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
			if (bPrevEnable == false)
				SaveData.DisableSave();
		}
		else
		{
			// If the quest is not accepted, the scene returns to title instead of saving.
			var itr_return = MenuGameDataUtil.ReturnToTitle();
			while (itr_return.MoveNext()) yield return null;
		}

		// Both the accepted path and the return-to-title path re-enable save-on-sleep and command
		// calls.
		SaveData.EnableSaveOnSleep(true);

		RunCmdScript.SetEnableCallCmd(true);
	}
	
	
	/*
	 * DrawUpdate
	 */
	void Update () 
	{
		// Nothing advances until PrepareToStart has finished.
		if ( m_loaded == true )
		{
			switch( m_phase )
			{
			// 会話A開始 
			case GodDiceState.Talk_Start_A:
				// Talk A waits 2 seconds after the fade-in before starting.
				StartCoroutine( TalkIn(0, 2.0f, true) );
				m_phase = GodDiceState.Talk_Update_A;
				break;
			// 会話A更新 
			case GodDiceState.Talk_Update_A:
				if( m_talk[0] != null && m_talk[0].IsTalkEnd == true )
				{
					StartCoroutine( TalkOut(0) );
					m_phase = GodDiceState.Talk_End_A;
				}
				break;
			// 会話A終了 
			case GodDiceState.Talk_End_A:
				// Advances once TalkOut has nulled slot 0 and a dice manager exists.
				if( m_talk[0] == null && m_diceMngr != null )
				{
			 		m_diceMngr.Play();
			 		m_phase = GodDiceState.ThrowDice;
				}
				break;
			// さいころを振っている状態 
			case GodDiceState.ThrowDice:
				{
					// サイコロ終了
					if( m_diceMngr != null && m_diceMngr.IsFinished )
					{
						m_phase = GodDiceState.Talk_Start_B;
						m_talkloaded[1] = false;
						// Talk B's load runs while the phase is already Talk_Start_B, which waits
						// on m_talkloaded[1].
						StartCoroutine( LoadTalk(1, (uint)m_quest_id, (uint)m_talk_id_B) );
					}
				}
				break;
			// 会話B開始 
			case GodDiceState.Talk_Start_B:
				if( m_talkloaded[1] )
				{
					StartCoroutine( TalkIn(1, 0.0f, false) );
					m_phase = GodDiceState.Talk_Update_B;
				}
				break;
			// 会話B更新 
			case GodDiceState.Talk_Update_B:
				if( m_talk[1] != null && m_talk[1].IsTalkEnd == true )
				{
					StartCoroutine( TalkOut(1) );
					m_phase = GodDiceState.Talk_End_B;
				}
				break;
			// 会話B終了
			case GodDiceState.Talk_End_B:
				// End has no case, so Update stays idle after OnEnd starts.
				if( m_talk[1] == null && m_diceMngr != null )
				{
			 		StartCoroutine( OnEnd() );
			 		m_phase = GodDiceState.End;
				}
				break;
	 		}

		}
	}
}
