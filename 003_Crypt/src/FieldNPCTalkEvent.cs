/*
 * Runs a short NPC conversation scene. FieldNPCTalkEventProperty supplies the scene references and
 * assigns itself as Property on Awake, so Initialize must come after that; Initialize places the
 * model, hides the main map and sets the camera's start and end poses. Play activates the event
 * root, runs __Play on a Coroutiner ticked in Update, and then calls OnPlayEnd. __Play shows the
 * map, fades, flies the camera in, loads the talk menu and its text, runs the talk and its network
 * request, and fades out; the model is destroyed along with this component.
 */
using UnityEngine;
using System.Collections;

using Common;

public class FieldNPCTalkEvent : MonoBehaviour
{
	#region definition

	/// <summary>
	/// Length of the camera fly-in in seconds.
	/// </summary>
	private const float CAMERA_ANIME_TIME = 1f;

	private const string LINE_TALK_MENU = "LineTalk";

	#endregion

	#region private member

	private FieldNPCTalkEventProperty m_Property;

	private GameObject m_model_obj = null;
	private GameObject m_map_obj = null;

	private uint m_talk_id = 0;
	private uint m_chara_id = 0;

	private MenuTalk m_menu_talk = null;

	private System.Action m_callback_end = null;

	private Transform m_camera_end_trans;

	private Coroutiner m_coroutiner = new Coroutiner();

	#endregion

	#region property

	public FieldNPCTalkEventProperty	Property { set { m_Property = value; } }
	public System.Action				OnPlayEnd { set { m_callback_end = value; } }

	#endregion

	#region method

	/*===========================================================================*/
	private void OnDestroy()
	{
		if (m_model_obj != null)
		{
			Destroy(m_model_obj);
			m_model_obj = null;
		}
	}

	/*===========================================================================*/
	private void Update()
	{
		m_coroutiner.MoveNext();
	}

	/*===========================================================================*/
	public void Initialize(uint _chara_id, uint _talk_id, GameObject _model_obj,
						   Vector3 _camera_end_pos, Vector3 _camera_end_rot)
	{
		m_chara_id = _chara_id;
		m_talk_id = _talk_id;
		m_model_obj = _model_obj;

		// モデル設定
		m_model_obj.transform.parent = GameManager.globalObject.transform;
		m_model_obj.transform.position = m_Property.ModelTrans.position;
		m_model_obj.transform.rotation = m_Property.ModelTrans.rotation;
		m_model_obj.transform.localScale = Vector3.one;
		m_model_obj.SetActive(true);

		m_map_obj = MapManager.GetMainMap();
		// Unity's implicit bool is false for both null and a destroyed map.
		if (m_map_obj)
		{
			m_map_obj.transform.localPosition = Vector3.zero;
			m_map_obj.transform.localRotation = Quaternion.identity;
			m_map_obj.transform.localScale = Vector3.one;
			m_map_obj.SetActive(false);
		}

		// 指定トランスフォームに合わせる
		Camera camera = m_Property.MainCamera;
		Transform from_trans = m_Property.FromCameraTrans;
		camera.transform.position = from_trans.position;
		camera.transform.rotation = from_trans.rotation;
		m_camera_end_trans = m_Property.ToCameraTrans;
		// The shared ToCameraTrans is overwritten with the passed local pose, so its authored pose
		// is replaced.
		m_camera_end_trans.localPosition = _camera_end_pos;
		m_camera_end_trans.localRotation = Quaternion.Euler(_camera_end_rot);

		// FOCUS_POINTをターゲット３に設定する
		WFPostEffect pe = camera.GetComponent<WFPostEffect>();
		if (pe)
		{
			pe.DoFParam.focalTransform = m_Property.ModelTrans;
		}

		// AspectCameraのscene_rendererを有効にする
		AspectCamera ac = camera.GetComponent<AspectCamera>();
		if (ac)
		{
			ac.ActiveSceneRenderer = true;
		}

		// スクリーン全体を真っ黒に隠すテクスチャ
		if (m_Property.FadeTex)
		{
			// A 1x1 white texture tinted black by the widget colour; alpha 0 keeps it invisible
			// until faded.
			Texture2D tex = new Texture2D(1, 1);
			tex.SetPixel(0, 0, Color.white);
			tex.Apply();
			m_Property.FadeTex.mainTexture = tex;
			m_Property.FadeTex.color = Color.black;
			m_Property.FadeTex.alpha = 0.0f;
		}
	}

	/*===========================================================================*/
	public IEnumerator Play()
	{
		m_Property.EventRoot.SetActive(true);

		// The caller must step this iterator, while __Play advances through Update; the loop polls
		// until the Coroutiner no longer knows the id.
		int id = m_coroutiner.Start(__Play());
		while (m_coroutiner.IsExist(id))
		{
			yield return null;
		}

		if (m_callback_end != null)
		{
			m_callback_end();
		}
	}

	/*===========================================================================*/
	private IEnumerator __Play()
	{
		if (m_map_obj)
		{
			m_map_obj.SetActive(true);
			MapManager.EnableLight(m_map_obj);
		}

		//一番下の階層（部屋コマンド、ミッション受注用）使用とする
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);

		// カメラ移動
		yield return m_coroutiner.StartChild(CameraMove(), () => {});

		// Holds until any BGM volume fade has finished before the pause and fade-out.
		while (SoundManager.IsFadingVolumeBGM())
		{
			yield return null;
		}

		// キャラが見えるのを一瞬見せて台詞にいけるように0.5秒待つ
		yield return m_coroutiner.StartWaitForSeconds(0.5f);

		// フェードアウト
		MenuFade.PlayFadeOut(false, 0.2f, MenuFade.FadeDepth.Bottom, true);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		// 会話テキストロード
		bool is_loaded_talk = false;
		m_coroutiner.StartChild(LoadResourceTalk(m_chara_id, m_talk_id, (bool x) => 
		{
			is_loaded_talk = true;
		}), () =>
		{
			if (m_menu_talk)
			{
				DestroyImmediate(m_menu_talk.gameObject);
				m_menu_talk = null;
			}
		});
		// The load callback only ever passes true, so this waits until the menu and text exist.
		while (!is_loaded_talk)
		{
			yield return null;
		}

		// フィールド用UIコントロール機能を有効化
		GameManager.EnableUIControl();

		// 会話開始
		if (m_menu_talk.IsReady)
		{
			// フェードイン
			MenuFade.PlayFadeIn(false, 0.2f, MenuFade.FadeDepth.Bottom, true);
			while (MenuFade.IsPlaying())
			{
				yield return null;
			}

			// 会話開始
			bool is_end = false;
			// The end handler is attached before the talk starts so its completion can't be
			// missed.
			m_menu_talk.OnEnd = (() => { is_end = true; });
			bool is_fade_in = true;
			m_menu_talk.FadeIn(() => { is_fade_in = false; });
			while (is_fade_in)
			{
				yield return null;
			}
			
			m_menu_talk.Normal_StartTalk();
			while (!is_end)
			{
				yield return null;
			}

			// ネットワーク送信
			bool is_end_network = false;
			// The request iterator is stepped by hand once per frame until its callback fires.
			IEnumerator network_itr = m_menu_talk.Request(() => { is_end_network = true; });
			while (!is_end_network)
			{
				network_itr.MoveNext();
				yield return null;
			}
		}

		// Removes the talk menu whether or not the talk ran.
		if (m_menu_talk != null)
		{
			Destroy(m_menu_talk.gameObject);
			m_menu_talk = null;
		}

		// フェイド戻し
		MenuFade.PlayBlurFadeIn(false, MenuFade.FadeDepth.Bottom);

		// フェードアウト
		MenuFade.PlayFadeOut(false, 1.0f, MenuFade.FadeDepth.Bottom, true);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		yield break;
	}

	/*===========================================================================*/
	private IEnumerator LoadResourceTalk(uint _chara_id, uint _talk_id, System.Action<bool> _callback)
	{
		// テキストデータロード
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NPCTalk, new GameDataManager.MakePathExt
		{
			mode = 3,
			field_id = PlayDataManager.PlayerData.CurFieldID
		});

		// 会話メニュー　ロード
		MenuResourceManager.LoadResource(LINE_TALK_MENU, 0);
		// Both the menu resource and the NPC talk data must have finished loading.
		while (!MenuResourceManager.IsLoadedResource(LINE_TALK_MENU) || GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
		
		m_menu_talk = MenuResourceManager.CreateGameObject<MenuTalk>(LINE_TALK_MENU);
		// The loaded resource is released right after the single instance is created from it.
		MenuResourceManager.RemoveResource(LINE_TALK_MENU);
		
		m_menu_talk.gameObject.SetActive(true);
		m_menu_talk.SetTalkType(MenuTalk.Type.Line);

		GameObject scene_obj = SceneManager.GetActiveSceneRootGameObject();
		if (m_menu_talk && scene_obj)
		{
			m_menu_talk.transform.parent = scene_obj.transform;
		}

		// npc会話未指定なら現在の会話を選択
		if (_talk_id == 0)
		{
			GDSNPCTalk.TalkInfo info = GameDataManager.NPCTalk.SelectCurrentTalk(_chara_id);
			if (info != null)
			{
				_talk_id = info.talk_id;
			}
			GameDataManager.ClearGameData(GameDataManager.DataType.NPCTalk);
		}
		
		// 会話セットアップ　テキストロード
		m_menu_talk.Field_LoadTalkText(_chara_id, _talk_id, PlayDataManager.PlayerData.CurFieldID);
		while (m_menu_talk.IsLoading)
		{
			yield return null;
		}

		if (_callback != null)
		{
			_callback(true);
		}
	}

	/*===========================================================================*/
	private IEnumerator CameraMove()
	{
		Camera camera = m_Property.MainCamera;
		Transform start_point = m_Property.FromCameraTrans;
		Transform end_point = m_camera_end_trans;

		float time = 0f;
		// Time advances before the yield and the pose is applied after it, so the last pass runs
		// with time just past one second and rat slightly above 1.
		while (time <= CAMERA_ANIME_TIME)
		{
			time += Time.deltaTime;

			yield return null;

			float rat = time / CAMERA_ANIME_TIME;
			camera.transform.position = Math.LerpDec(start_point.position, end_point.position, rat);
			camera.transform.rotation = Math.SLerpInc(start_point.rotation, end_point.rotation, rat);
		}
	}

	#endregion
}
