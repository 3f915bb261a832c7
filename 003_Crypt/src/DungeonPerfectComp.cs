/*
 * Plays the full-clear reward sequence as one coroutine. It shows a telop with a clacker effect,
 * fades out, loads the Prize resource, moves the dungeon camera to the prize's camera transform
 * and hides the dungeon UI. It then draws an item, fades in, plays a gold treasure box, fades out,
 * restores the camera and UI, and fades back in. Main must be set first, or the sequence exits
 * immediately. DecideItemID caches its draw so that later calls agree. AddCompItem clears that
 * cache before drawing and then grants the item.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ダンジョン完全踏破演出の流れ.
/// </summary>
public class DungeonPerfectComp : MonoBehaviour
{
	/// <summary>
	/// Effect resource key. It is loaded in PlayTelop and released right after one instance is
	/// created.
	/// </summary>
	private const string EFFECT_CLACKER = "eo002400";

	#region [SerializeField] セッタブル変数.
	
	[SerializeField] UISprite m_Telop = null;		// 「穴場を見つけた！」テロップ.
	[SerializeField] UISprite m_TelopBG = null;		// 「穴場を見つけた！」テロップの背景.

	#endregion // [SerializeField] セッタブル変数.


	#region コードでアタッチする参照.

	DungeonScript m_main = null;					// メイン管理クラス.
	Prize m_prize = null;							// 報酬演出用.

	/// <summary>
	/// PlayPerfectCompGet polls this flag, because Build is started without being awaited.
	/// </summary>
	bool m_building = false;						// 構築中かどうか.

	Camera m_camera = null;							// ダンジョンカメラへの参照.
	Transform m_camera_parent = null;				// ダンジョンカメラの親への参照.
	CameraAnime m_camera_anime = null;				// ダンジョンカメラアニメへの参照.
	/// <summary>
	/// The camera's original parent, world position, world rotation and local scale are saved in
	/// Initialize_Camera and written back in Finalize_Camera.
	/// </summary>
	Vector3 m_camera_position = Vector3.zero;		// ダンジョンカメラ初期座標.
	Vector3 m_camera_scale = Vector3.one;			// ダンジョンカメラ初期スケール.
	Quaternion m_camera_rotation = Quaternion.identity;		// ダンジョンカメラ初期回転.


	/// <summary>
	/// Stores the LotPanel's active state from before it was hidden, so the finish step puts it
	/// back as it was.
	/// </summary>
	bool m_prev_lot_enable = false;					// 宝箱開放の表示がオンかオフか.

	/// <summary>
	/// These fields cache one draw. While m_item_decided is true, DecideItemID returns the stored
	/// id, count and success flag instead of drawing again.
	/// </summary>
	bool m_item_decided = false;					// アイテム抽選済みかどうか.
	bool m_item_result = false;						// 抽選結果が有効かどうか.
	uint m_item_id = 0;								// 抽選済みアイテムID.
	uint m_item_num = 0;							// 抽選済みアイテム数.

	#endregion //  コードでアタッチする参照.


	#region Property

	/// <summary>
	/// このコンポーネントを格納するダンジョンスクリプトを設定.
	/// </summary>
	public DungeonScript Main { get { return m_main; } set { m_main = value; } }

	#endregion // Property

	#region Public Method

	/// <summary>
	/// ダンジョン完全踏破演出 : 全体.
	/// </summary>
	public IEnumerator PlayPerfectCompGet()
	{
		if(m_main == null)
		{
			yield break;
		}

		// パネルを表示.
		UIPanel panel = GetComponent<UIPanel>();
		// The panel is fully opaque for the whole sequence and set back to zero alpha before the
		// final fade-in.
		if(panel != null)
		{
			panel.alpha = 1.0f;
		}

		yield return StartCoroutine(PlayTelop());

		// フェードアウト.
		MenuFade.PlayFadeOut(false, 0.5f, MenuFade.FadeDepth.Top);
		while(MenuFade.IsPlaying() == true)
		{
			yield return null;
		}

		StartCoroutine(Build());

		while(m_building == true)
		{
			yield return null;
		}

		yield return StartCoroutine(Initialize());
		
		// アイテムの決定.
		uint item_id = 0;
		uint item_num = 0;
		// If the draw fails, both outputs stay 0 and the treasure box still plays with them.
		DecideItemID(out item_id, out item_num);

		// 宝箱の読み込み.
		m_prize.LoadTreasureBox(Prize.TBOX_TYPE.GOLD);
		
		// フェードイン.
		MenuFade.PlayFadeIn(false, 0.5f, MenuFade.FadeDepth.Top);
		while(MenuFade.IsPlaying() == true)
		{
			yield return null;
		}

		// UI control is enabled only while the treasure box plays.
		GameManager.EnableUIControl();

		yield return StartCoroutine(PlayTreasureBox(item_id, item_num));

		GameManager.DisableUIControl();


		// フェードアウト.
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		while(MenuFade.IsPlaying() == true)
		{
			yield return null;
		}
		
		// The finish step runs while the screen is black, so the camera and UI changes happen off
		// screen.
		yield return StartCoroutine(FinalizeComp());

		// パネルを非表示.
		if(panel != null)
		{
			panel.alpha = 0.0f;
		}
		
		// フェードイン.
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Top);
		while(MenuFade.IsPlaying() == true)
		{
			yield return null;
		}
	
		yield break;
	}
	
	#endregion // Public Method

	#region Private Method.

	#region 構築.

	/// <summary>
	/// リソースの読み込み.
	/// </summary>
	private IEnumerator Build()
	{
		// Stays true until the Prize object has been created, or creation has failed.
		m_building = true;

		// 演出ロード.
		MenuResourceManager.LoadResource("Prize");
		while (!MenuResourceManager.IsLoadedResource("Prize"))
		{
			yield return null;
		}
		GameObject prize_obj   = MenuResourceManager.CreateGameObject("Prize");

		// The resource entry is released after instantiation, and only the created object is kept.
		MenuResourceManager.RemoveResource("Prize");

		// m_prize is assigned only when creation returned an object.
		if(prize_obj != null)
		{
			m_prize = prize_obj.GetComponent<Prize>();
		}

		m_building = false;
		yield break;
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	private IEnumerator Initialize()
	{
		// prizeの表示.
		if(m_prize != null)
		{
			// The prize is placed under the main script's parent, at its local origin and with
			// identity rotation.
			m_prize.transform.parent = m_main.transform.parent;
			m_prize.transform.localPosition = Vector3.zero;
			m_prize.transform.localRotation = Quaternion.identity;
		}

		// テロップを消しておく.
		Common.Utility.SetActive(m_Telop,   false);
		Common.Utility.SetActive(m_TelopBG, false);

		// カメラ配置.
		Initialize_Camera();

		// 抽選表示のオン/オフを覚えておく.
		m_prev_lot_enable = m_main.LotPanel.gameObject.activeSelf;

		// 不要パーツの非表示.
		Common.Utility.SetActive(m_main.LankBtnPanel, false);
		Common.Utility.SetActive(m_main.ScrollBarPanel, false);
		Common.Utility.SetActive(m_main.LotPanel, false);
		ControlMessage.Close();
		NoticeBanner.SwitchActive(false, true, false);
		MenuMainStatus.DisableMenu();
		Banner.SetActive(false);
		Common.Utility.SetActive(m_main.Bag, false);

		yield break;
	}

	/// <summary>
	/// カメラの用意.
	/// </summary>
	private void Initialize_Camera()
	{
		// 演出時のカメラの位置・スケール・回転.
		Transform target_trans = m_prize != null ? m_prize.GetCameraTrans : null;
		// Without a prize camera transform, the camera is left untouched and m_camera is not
		// assigned.
		if(target_trans == null)
		{
			return;
		}
		
		// 元情報格納.
		m_camera = m_main.BackCamera;
		// World position and rotation are saved, but scale is saved as localScale, matching how it
		// is restored.
		m_camera_parent   = m_camera.transform.parent;
		m_camera_position = m_camera.transform.position;
		m_camera_rotation = m_camera.transform.rotation;
		m_camera_scale    = m_camera.transform.localScale;
		
		// カメラに情報を設定.
		m_camera.transform.parent     = m_main.transform;
		m_camera.transform.position   = target_trans.position;
		m_camera.transform.rotation   = target_trans.rotation;
		m_camera.transform.localScale = target_trans.localScale;
		
		// 自動演出の可能性があるので切っておく.
		m_camera_anime = m_camera.GetComponent<CameraAnime>();
		if(m_camera_anime != null)
		{
			// CameraAnime is turned off here and back on in Finalize_Camera.
			m_camera_anime.enabled = false;
		}
	}

	/// <summary>
	/// 終了.
	/// </summary>
	private IEnumerator FinalizeComp()
	{

		// prize終端.
		Destroy(m_prize.gameObject);


		// ベースに戻るときになってからカメラを戻す.
		Finalize_Camera();

		// 不要パーツの表示.
		Common.Utility.SetActive(m_main.ScrollBarPanel, true);
		Common.Utility.SetActive(m_main.LankBtnPanel, true);
		// LotPanel returns to its saved state, while the other parts are switched back on
		// unconditionally.
		Common.Utility.SetActive(m_main.LotPanel, m_prev_lot_enable);
		NoticeBanner.SwitchActiveLastState();
		MenuMainStatus.EnableMenu();
		Banner.SetActive(true);
		Common.Utility.SetActive(m_main.Bag, true);
		
		yield break;
	}

	/// <summary>
	/// カメラの終了.
	/// </summary>
	private void Finalize_Camera()
	{
		// 最終位置に戻す.
		m_camera.transform.parent     = m_camera_parent;
		m_camera.transform.position   = m_camera_position;
		m_camera.transform.rotation   = m_camera_rotation;
		m_camera.transform.localScale = m_camera_scale;
		
		// 自動演出再開.
		if(m_camera_anime != null)
		{
			m_camera_anime.enabled = true;
		}
	}
	
	#endregion // 構築.

	#region 再生.

	/// <summary>
	/// テロップの再生.
	/// </summary>
	private IEnumerator PlayTelop()
	{
		// If either telop sprite is missing, the whole telop is skipped, including the effect and
		// sound.
		if(m_Telop == null || m_TelopBG == null)
		{
			yield break;
		}

		// エフェクトの読み込み.
		EffectManager.LoadResourceRequest( EFFECT_CLACKER );
		// Waits one frame at a time until the clacker effect resource is loaded.
		while( !EffectManager.IsLoadedResource(EFFECT_CLACKER) )
		{
			yield return null;
		}
		
		// テロップを表示しておく.
		Common.Utility.SetActive(m_Telop,   true);
		Common.Utility.SetActive(m_TelopBG, true);

		// テロップのTweenPositionを再生.
		TweenPosition tp = m_Telop.GetComponent<TweenPosition>();
		if(tp != null)
		{
			tp.enabled = true;
			// Enabling the tween and then resetting it replays it from the start each time.
			tp.Reset();
		}

		// The timing is 0.75 seconds of telop, then the sound and effect, then 1.25 seconds more,
		// about 2 seconds after loading in total.
		yield return new WaitForSeconds(0.75f);

		// SE.
		SoundUtil.PlaySE("se_dug_perfect_comp_clacker");

		// カチンコエフェクト再生.
		GameObject eff = EffectManager.CreateGameObject(EFFECT_CLACKER);
		if(eff)
		{
			eff.transform.parent = m_Telop.transform.parent;	// 全体が同じ階層にあるので、テロップの親に格納するだけでOK.
			// The effect takes the telop's layer, and the loop below copies that layer to every
			// transform under the effect, including the effect itself.
			eff.layer = m_Telop.gameObject.layer;				// 違っていたのでレイヤー修正がいりました.
			// 残りの子もレイヤー修正しておかないと.
			Transform[] transforms = eff.GetComponentsInChildren<Transform>();
			foreach(Transform trans in transforms)
			{
				trans.gameObject.layer = eff.layer;
			}

			// 座標設定.
			eff.transform.localPosition = new Vector3(320.0f, -568.0f);
			eff.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
			eff.transform.localScale    = new Vector3(200.0f, 200.0f, 200.0f);
		}
		
		// The resource entry is released while the created effect instance stays in the scene.
		EffectManager.RemoveResource(EFFECT_CLACKER);

		yield return new WaitForSeconds(1.25f);
		yield break;
	}

	/// <summary>
	/// 宝箱の再生.
	/// </summary>
	/// <param name="_item_id">アイテムID</param>
	/// <param name="_item_num">アイテム数</param>
	private IEnumerator PlayTreasureBox(uint _item_id, uint _item_num)
	{
		// 報酬演出開始.
		m_prize.PlayTreasure(Prize.TBOX_TYPE.GOLD, _item_id, (int)_item_num, 0.0f, 0.5f, 0.1f, false, true);
 
		// Waits frame by frame until the prize reports that it has finished.
		while(!m_prize.IsEnd)
		{
			yield return null;
		}
	}

	/// <summary>
	/// アイテムIDの決定.
	/// </summary>
	/// <param name="_item_id"></param>
	/// <param name="_item_num"></param>
	/// <returns></returns>
	private bool DecideItemID(out uint _item_id, out uint _item_num)
	{
		// Outputs are zeroed first, so every return path leaves defined values.
		_item_id = 0;
		_item_num = 0;

		// This is called both in AddCompItem, which runs first and draws anew, and for display,
		// which returns the same result.
		if(m_item_decided)
		{
			_item_id = m_item_id;
			_item_num = m_item_num;
			return m_item_result;
		}
		// The draw comes from the main script's completion encounter id. The decided flag is set
		// before the null check, so a failed draw is also cached and returns false with zeros
		// until the cache is cleared.
		ulong encount_id = m_main.GetCompEncountId();
		GDSEncountConfig.ItemData item = GameDataManager.EncountConfig.LotItem(encount_id);
		m_item_decided = true;
		m_item_result = false;
		m_item_id = 0;
		m_item_num = 0;
		if(item.IsNull)
		{
			return false;
		}

		_item_id = item.item_id;
		_item_num = item.item_num;
		m_item_id = _item_id;
		m_item_num = _item_num;
		m_item_result = true;
		return true;
    }

    #endregion // 再生.

    #region 終了.

    /// <summary>
    /// アイテムの加算.
    /// 演出終了してローカルマップシーンに戻ってきてから加算、でも良いのではあるが、
    /// ローカルマップシーンに戻ってくるタイミングは非アクティブ→アクティブの状態変化になるので、
    /// コルーチンのアウトストローク処理をそこで実行するには処理が足りない.
    /// したがって、演出終了時にアイテム加算を行うようにしておく.
    /// </summary>
    public void AddCompItem()
	{
		uint item_id;
		uint item_num;
		// Clearing the flag discards any draw cached by an earlier call.
		m_item_decided = false;
		if(DecideItemID(out item_id, out item_num))
		{
			// The item is added only when the draw succeeded, and with no extra add attributes.
			PlayDataManager.InventoryStatus.AddItem(item_id, item_num, ADD_ITEM_ATTR_BIT.NONE);
		}
	}

	#endregion // 終了.

	#endregion // Private Method.
}

/* EOF */
