/*
 * Runs a 3×3 bingo board of emo panels. Setup, called from Awake, binds the panel sprites by child
 * name, places emo i on panel i and lights panels 0, 4 and 7. StartBingo chains six coroutines
 * through CoroutineTask: fade the board in, light the panel holding the earned emo, test the eight
 * lines, show the reward window, shuffle and clear the board, then fade out and set the finished
 * flag. All steps share m_board and the sprite arrays in m_Objects. Each wait on the button ends
 * when OnButtonClick hides it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuBingo : MonoBehaviour {
	// ビンゴ盤用定数
	static readonly int Column = 3;
	static readonly int Row = 3;

	// ビットパターン(右上から右下に向かって0, 1, 2, 3, ...)
	static readonly int[] BingoBitPattern = {
		7, 56, 448, 273,	// 横×3-斜め
		292, 146, 73, 84		// 縦×3-斜め
	};
	
	// 盤面リセット時の経路
	static readonly int[][] ResetTurn = {
		new int[]{ 0 },
		new int[]{ 1, 3 },
		new int[]{ 2, 4, 6 },
		new int[]{ 5, 7 },
		new int[]{ 8 }
	};
	
	// 盤面パネルの種類
	public enum EmoPlateType {
		Emo0,
		Emo1,
		Emo2,
		Emo3,
		Emo4,
		Emo5,
		Emo6,
		Emo7,
		Emo8,
		
		/// <summary>
		/// Num is not an emo. Passed to StartBingo, it matches no panel, so panel 0 is used.
		/// </summary>
		Num
	}
	
	#region  構造体
	
	// 盤面の状態
	struct BingoBoard {
		/// <summary>
		/// Indexed by panel position 0–8. emoType is the emo placed there, and active says whether
		/// the panel counts toward a line.
		/// </summary>
		public BingoPoint[] panels;
	};
	
	// 盤面パネルの状態
	struct BingoPoint {
		public EmoPlateType emoType;
		public bool active;
	};
	
	#endregion
	
	#region  外部情報
	
	// オブジェクト情報
	[System.Serializable]
	public class BingoObjects {
		public GameObject m_FairyObjectNull;     // 紹介妖精
		public GameObject m_EmoObjectNull;       // エモ
		public GameObject m_ItemObjectNull;      // アイテム
		public GameObject m_WindowObjectNull;    // アイテム獲得通知
		public GameObject m_Button;				 // ボタン
		public string m_EmoObjectName = "Emo";       // エモ表示用オブジェクト名
		public string m_EmoFrameObjectName = "Frame"; // エモフレーム表示用オブジェクト名
		public string m_ItemObjectName = "Item";     // アイテム表示用オブジェクト名
		public string m_ItemFrameObjectName = "Frame";     // アイテム枠表示用オブジェクト名

		/// <summary>
		/// Setup fills these arrays with one slot per panel, indexed by panel position. A slot
		/// stays null when no child with the matching name exists.
		/// </summary>
		[HideInInspector] public UISprite[]   m_EmoSprites;       // エモ用オブジェクト
		/// <summary>
		/// Set by Setup and AddEmoPlate for lit panels. ResetBoard creates one for every panel,
		/// then destroys them all and nulls the slots.
		/// </summary>
		[HideInInspector] public UISprite[]   m_EmoBackSprites;   // エモスポット用オブジェクト
		[HideInInspector] public UISprite[]   m_EmoFrameSprites;  // エモ枠用オブジェクト
		[HideInInspector] public UISprite[]   m_ItemSprites;      // アイテム用オブジェクト
		[HideInInspector] public UISprite[]   m_ItemFrameSprites; // アイテム枠用オブジェクト
	};

	
	// パラメータ情報
	[System.Serializable]
	public class BingoParams {
		public Vector3 MovePanelGet = new Vector3(0, 10, 0);          // エモ獲得額縁移動量
		public float SecPanelGetAnim = 0.5f;          // エモ獲得額縁移動時間
		public AnimationCurve AnimPanelGet;           // エモ獲得額縁アニメーションカーブ
		public float ScaleRateEffFrom = 0.5f;         // エモ獲得エフェクトの開始比率
		public float ScaleRateEffTo   = 1.5f;         // エモ獲得エフェクトの終了比率
		public float SecFade = 0.3f;                  // 盤面のフェード時間
		public float SecEffScaling = 0.4f;            // エフェクトの拡大時間
		public float SecEffScalingWait = 0.2f;        // エフェクトの拡大演出時間
		public float SecEffFade = 0.1f;               // エフェクトのフェード時間
		public float SecResetShine = 0.4f;            // リセット時の枠線エフェクト時間
		public float SecStartWait = 1.0f;             // ビンゴ演出開始時の待ち
		/// <summary>
		/// Also the pause at the end of FadeinPanel, before the earned emo is placed.
		/// </summary>
		public float SecGetWait = 0.5f;               // エモ獲得後の待ち
		public float SecViewWindowWait = 1.0f;        // ビンゴ獲得演出後の待ち
		public float SecResetWait = 0.05f;            // 盤面リセット時の点灯から消灯までの時間
	};

	// スプライト情報
	[System.Serializable]
	public class BingoSprites {
		public UIAtlas m_Atlas;                       // 汎用UIのAtlasに添付
		public string m_PathTexture = "Menu/Image/Battle/";    // ビンゴ画像のアセットパス
		public string m_EmoSpriteName = "bing_emo";   // エモ画像名(後に番号を付与)
		public string m_EmoBackSpriteName = "bing_shin_emo0";   // エモスポット画像名
		public string m_EmoFrameSpriteName = "bing_frame_emo";   // エモ枠画像名
		public string m_EmoShineFrameSpriteName = "bing_shin_emo1"; // エモ枠発光画像名
		public string m_EmoShineSpriteName = "bing_shin";   // 発光時のエフェクト画像名
		public string[] m_ItemShineSpriteName = {           // アイテム発光画像名
			"bing_shin_item0",                          // 0種類目(ゴールド花吹雪)
			"bing_shin_item1"                           // 1種類目(薔薇花吹雪)
		};
		/// <summary>
		/// Indexed by a line's position in the bit-pattern table, so it needs one entry per line,
		/// eight in all. Each value is an index into m_ItemShineSpriteName.
		/// </summary>
		public int[] m_ItemShineSpriteIndices = {           // エモ1〜8に対応したアイテム発光画像の指定
			0,0,0,1,0,0,0,1
		};
	};

	[SerializeField] UIPanel m_BingoPanel;          // ビンゴ盤パネル
	[SerializeField] UIPanel m_OtherPanel;          // その他のパネル
	[SerializeField] BingoObjects m_Objects;        // オブジェクト情報
	[SerializeField] BingoParams m_Params;          // パラメータ情報
	[SerializeField] BingoSprites m_Sprites;        // スプライト情報
	[SerializeField] AudioClip m_SeIconFix;         // エモ確定SE
	[SerializeField] AudioClip m_SeGetItem;         // アイテム獲得SE
	[SerializeField] AudioClip m_SeResetIcon;       // 盤面リセットSE

	/// <summary>
	/// Head of the step chain built in StartBingo. Break calls Reset on it when no line is
	/// complete.
	/// </summary>
	CoroutineTask m_task;
	BingoBoard m_board;
	
	#endregion
	
	#region  プロパティ
	
	/// <summary>盤面パネル数</summary>
	int PanelNum { get { return Column * Row; } }
	/// <summary>盤面が終了で真</summary>
	public bool IsFinidhed { get { return is_finished; } }
	
	/// <summary>使用テクスチャのパス</summary>
	public string TexturePath { get { return m_Sprites.m_PathTexture; } }
	/// <summary>エモ画像名</summary>
	public string EmoTextureName { get { return m_Sprites.m_EmoSpriteName; } }
	
	#endregion

	#region 初期化(Unity)

	void Awake()
	{
		// Builds the sprite arrays and the board, then hides the object until it is shown for a
		// bingo.
		Setup();
		this.gameObject.SetActive( false );
	}

	#endregion
	
	#region  外部から触れる処理
	
	/// <summary>初期化</summary>
	private void Setup() {
		// オブジェクトが割り振られていない場合は無視
		if ((m_Objects == null) || ! m_BingoPanel) { return; }

		// 盤面の数だけ配列を生成
		int panel_num = Column * Row;
		m_Objects.m_EmoSprites  = new UISprite[panel_num];
		m_Objects.m_EmoFrameSprites = new UISprite[panel_num];
		m_Objects.m_EmoBackSprites = new UISprite[panel_num];
		m_Objects.m_ItemSprites = new UISprite[panel_num];
		m_Objects.m_ItemFrameSprites = new UISprite[panel_num];

		// 外部設定されたオブジェクトの情報を格納
		for (int ii=0; ii<panel_num; ii++) {
			// Children are found by name plus panel index, e.g. "Emo" + 3 gives "Emo3". Emo frames
			// are looked up under the emo container and item frames under the item container.
			Transform emo_transform = m_Objects.m_EmoObjectNull.transform.FindChild(m_Objects.m_EmoObjectName + ii);
			if (emo_transform) {
				m_Objects.m_EmoSprites[ii] = emo_transform.GetComponent<UISprite>();	
			}

			Transform emo_frame_transform = m_Objects.m_EmoObjectNull.transform.FindChild(m_Objects.m_EmoFrameObjectName + ii);
			if (emo_frame_transform) {
				m_Objects.m_EmoFrameSprites[ii] = emo_frame_transform.GetComponent<UISprite>();
			}

			Transform item_transform = m_Objects.m_ItemObjectNull.transform.FindChild(m_Objects.m_ItemObjectName + ii);
			if (item_transform) {
				m_Objects.m_ItemSprites[ii] = item_transform.GetComponent<UISprite>();	
			}

			Transform item_frame_transform = m_Objects.m_ItemObjectNull.transform.FindChild(m_Objects.m_ItemFrameObjectName + ii);
			if (item_frame_transform) {
				m_Objects.m_ItemFrameSprites[ii] = item_frame_transform.GetComponent<UISprite>();
			}
		}

		// 盤面の情報を初期化
		m_board.panels = new BingoPoint[panel_num];
		for (int ii=0; ii<panel_num; ii++) {
			// Before any shuffle, panel i holds emo i.
			m_board.panels[ii].emoType = (EmoPlateType)ii;
		}
		
		// エモスポットの設定
		m_board.panels[0].active = true;
		// Together with panel 0 above, panels 4 and 7 start lit. One more panel can then complete
		// a line: earning panel 1 completes {1,4,7}, and earning panel 8 completes {0,4,8}.
		m_board.panels[4].active = true;
		m_board.panels[7].active = true;
		
		for (int ii=0; ii<panel_num; ii++) {
			if (! m_Objects.m_EmoSprites[ii]) { continue; }

			// エモ画像の設定
			UISprite emo_sprite = m_Objects.m_EmoSprites[ii];
			// The emo number is appended to the sprite prefix, e.g. "bing_emo" + 5 gives
			// "bing_emo5".
			emo_sprite.spriteName = m_Sprites.m_EmoSpriteName + (int)m_board.panels[ii].emoType;
			emo_sprite.MakePixelPerfect();
			
			if (m_board.panels[ii].active) {
				// エモスポットの作成
				UISprite back_sprite = CreateSprite(m_Objects.m_EmoSprites[ii].transform.parent.gameObject, emo_sprite.atlas, m_Sprites.m_EmoBackSpriteName);
				if (back_sprite) {
					back_sprite.name = "EmoBack";
					back_sprite.transform.localPosition = emo_sprite.transform.localPosition;
					// One depth below the emo, so the spot shows behind it.
					back_sprite.depth = emo_sprite.depth - 1;
				}
				m_Objects.m_EmoBackSprites[ii] = back_sprite;
			} else {
				// エモを薄く表示
				emo_sprite.alpha = 0.4f;
				emo_sprite.transform.localScale *= 0.8f;
			}
		}
	}
	
	/// <summary>ビンゴ演出開始</summary>
	public void StartBingo(EmoPlateType _get_emo_type) {
		// 取得位置を探索
		int idx = 0;
		// Finds the panel currently holding the earned emo. Emo types on the board are a
		// permutation of 0–8, so only Num misses, which leaves idx at 0.
		for (int ii=0; ii<m_board.panels.Length; ii++) {
			if (m_board.panels[ii].emoType == _get_emo_type) {
				idx = ii;
				break;
			}
		}

		// ビンゴ開始タスク作成
		m_task  = new CoroutineTask(FadeinPanel());
		// Each step starts when the previous one ends. AddEmoPlate must come before JudgeBingo
		// because it sets the active flag that the line test reads.
		m_task  = m_task.ContinuousTask(AddEmoPlate(idx));
		m_task  = m_task.ContinuousTask(JudgeBingo(idx));
		m_task  = m_task.ContinuousTask(ViewWindow());
		m_task  = m_task.ContinuousTask(ResetBoard());
		m_task  = m_task.ContinuousTask(Finish());
		
		// ビンゴ開始
		StartCoroutine(m_task);
	}
	
	/// <summary>エモ表示を未獲得状態に戻す</summary>
	private void ResetEmoSprite(UISprite _emo_spr) {
		if (! _emo_spr) { return; }

		// エモを薄く表示
		_emo_spr.alpha = 0.4f;
		// エモ画像を縮小
		_emo_spr.MakePixelPerfect();
		// The size is refit to the current sprite first, then shrunk to 80%.
		_emo_spr.transform.localScale *= 0.8f;
	}

	private static UISprite CreateSprite(GameObject _parent, UIAtlas _atlas, string _sprite_name) {
		// Adds the widget as a child of _parent. On success it is sized to the sprite and placed
		// at the parent's origin, so callers then move and layer it.
		UISprite emo_back_sprite = NGUITools.AddWidget<UISprite>(_parent);
		if (emo_back_sprite) {
			emo_back_sprite.atlas = _atlas;
			emo_back_sprite.spriteName = _sprite_name;
			emo_back_sprite.MakePixelPerfect();
			emo_back_sprite.transform.localPosition = Vector3.zero;
		}

		return emo_back_sprite;
	}
	
	private IEnumerator StartShineEffect(GameObject _parent, Vector3 _position, int _depth) {
		// エフェクトスポットの作成
		UISprite eff_spr = CreateSprite(_parent, m_Sprites.m_Atlas, m_Sprites.m_EmoShineSpriteName);
		if (! eff_spr) { yield break; }

		eff_spr.name = "EffShine";
		eff_spr.transform.localPosition = _position;
		eff_spr.depth = _depth;

		// 拡縮アニメーションの作成
		TweenAlpha tween_alpha = TweenAlpha.Begin(eff_spr.gameObject, m_Params.SecEffFade, 1);
		tween_alpha.from = 0;
		// Scale runs from ScaleRateEffFrom to ScaleRateEffTo times the fitted size, 0.5× to 1.5×
		// by default.
		TweenScale tween_scale = TweenScale.Begin(eff_spr.gameObject, m_Params.SecEffScaling, m_Params.ScaleRateEffTo * eff_spr.transform.localScale);
		tween_scale.from = m_Params.ScaleRateEffFrom * eff_spr.transform.localScale;	// 縮小した大きさからスタート

		// 拡縮アニメーション待ち
		float wait_sec = (m_Params.SecEffScaling - m_Params.SecEffFade);
		// The fade-in lasts SecEffFade. Waiting SecEffScaling − SecEffFade (defaults 0.4 − 0.1 =
		// 0.3 s) before the 0.1 s fade-out makes the fade end with the scale-up, at 0.4 s.
		while (wait_sec > 0) {
			wait_sec       -= Time.deltaTime;
			yield return null;
		}
		
		tween_alpha.from = 1;
		tween_alpha.to = 0;
		
		// フェードアウト開始
		tween_alpha.enabled = true;
		tween_alpha.Reset();

		// アニメーション終了待ち
		while (tween_alpha.enabled || tween_scale.enabled) { yield return null; }

		// 破棄
		Destroy(eff_spr.gameObject);
	}

	/// <summary>
	/// ビンゴにかすったときの処理
	/// </summary>
	/// <param name="_frame_spr">エモ額縁スプライト</param>
	private void ShineBingoPanel(UISprite _frame_spr) {
		// 引数のチェック
		if (! _frame_spr) { return; }

		// 発光開始
		if (m_SeIconFix) { AudioSource.PlayClipAtPoint(m_SeIconFix, Vector3.zero); }
		// Swaps the frame to its lit image. The burst effect, one depth above the frame, runs on
		// its own coroutine, so this returns at once.
		_frame_spr.spriteName = m_Sprites.m_EmoShineFrameSpriteName;
		_frame_spr.MakePixelPerfect();

		// エフェクト開始
		StartCoroutine(StartShineEffect(_frame_spr.transform.parent.gameObject, _frame_spr.transform.localPosition, _frame_spr.depth+1));
	}

	#endregion
	
	#region  メインフロー用セット処理
	
	/// <summary>額縁のフェードイン</summary>
	IEnumerator FadeinPanel() {
		if (! m_BingoPanel) { yield break; }

		UITweener[] tweeners = m_BingoPanel.GetComponents<UITweener>();
		// With no tweeners the step ends at once, without activating the panel or the fairy.
		if (tweeners == null || tweeners.Length == 0) { yield break; }

		yield return new WaitForSeconds(m_Params.SecStartWait);

		if (m_BingoPanel) { m_BingoPanel.gameObject.SetActive(true); }

		int tween_num = tweeners.Length;
		// フェードイン開始処理
		for(int i=0; i < tween_num; ++i){
			if (! tweeners[i]) { continue; }
			tweeners[i].enabled = true;
			tweeners[i].Reset();
		}

		// フェードイン終了待ち
		bool is_continue = true;
		while (is_continue) {
			yield return null;

			// 各コンポーネントのアニメーション終了を監視
			for(int i=0; i < tween_num; ++i){
				// is_continue is never set back to true. The wait therefore ends on the first
				// frame any tweener reports disabled, not when all of them have.
				is_continue &= tweeners[i].enabled;
			}
		}

		if (m_Objects != null && m_Objects.m_FairyObjectNull) {
				m_Objects.m_FairyObjectNull.SetActive(true);
		}

		yield return new WaitForSeconds(m_Params.SecGetWait);
	}

	/// <summary>エモスポットにエモを配置</summary>
	IEnumerator AddEmoPlate(int _idx) {
		// This flag is what JudgeBingo counts. It is set even when the sprites are missing and the
		// visuals are skipped.
		m_board.panels[_idx].active = true;

		UISprite emo_spr = null;
		UISprite frame_spr = null;

		emo_spr = m_Objects.m_EmoSprites[_idx];
		frame_spr = m_Objects.m_EmoFrameSprites[_idx];

		if (! emo_spr || ! frame_spr) { yield break; }

		// エモを通常表示
		emo_spr.alpha = 1.0f;
		emo_spr.MakePixelPerfect();

		// 額縁移動アニメーションの作成と開始
		TweenPosition tween_pos = TweenPosition.Begin(emo_spr.gameObject, m_Params.SecPanelGetAnim, emo_spr.transform.localScale + m_Params.MovePanelGet);
		tween_pos.animationCurve = m_Params.AnimPanelGet;
		tween_pos.from = emo_spr.transform.localPosition;
		tween_pos.to   = emo_spr.transform.localPosition + m_Params.MovePanelGet;

		// Unlike in Setup, the spot is parented to the emo container, and it replaces this panel's
		// stored entry.
		UISprite back_spr = CreateSprite(m_Objects.m_EmoObjectNull, emo_spr.atlas, m_Sprites.m_EmoBackSpriteName);
		// 額縁の裏に配置
		if (back_spr) {
			back_spr.name = "EmoBack";
			back_spr.transform.localPosition = emo_spr.transform.localPosition;
			back_spr.depth = emo_spr.depth - 1;
			m_Objects.m_EmoBackSprites[_idx] = back_spr;
		}

		// 額縁を発光
		ShineBingoPanel(frame_spr);

		// Waits one scale-up of the shine effect before the line test runs.
		yield return new WaitForSeconds(m_Params.SecEffScaling);
	}

	/// <summary>ビンゴ判定</summary>
	IEnumerator JudgeBingo(int _idx) {
		// 入力されたビットパターンを作成
		int  now_bit = 0;
		int  bingo_bit = 0;
		int panel_num = PanelNum;
		for (int ii=0; ii<panel_num; ii++) {
			// Example: with panels 0, 4 and 7 lit and panel 8 just earned, now_bit = 1 + 16 + 128
			// + 256 = 401.
			now_bit += m_board.panels[ii].active ? 1 << ii : 0;
		}

		List<int> get_item_idx_list = new List<int>();

		// ビンゴ成立しているビットパターンをチェック
		for (int ii=0; ii<BingoBitPattern.Length; ii++) {
			// A line is complete when all its bits are set. The patterns are panel triples:
			// 7={0,1,2}, 56={3,4,5}, 448={6,7,8}, 273={0,4,8}, 292={2,5,8}, 146={1,4,7},
			// 73={0,3,6}, 84={2,4,6}. With now_bit 401 only 273 matches, so bingo_bit = 273 and
			// line index 3 is recorded.
			int bit_ret = now_bit & BingoBitPattern[ii];
			if (bit_ret == BingoBitPattern[ii]) {
				bingo_bit |= bit_ret;
				get_item_idx_list.Add(ii);
			}
		}

		// ビンゴしていないならここで終了
		if (bingo_bit == 0) {
			// With no complete line, Break starts the closing step on its own coroutine and calls
			// Reset on the chain.
			Break();
			yield break;
		}

		// ビンゴ成立した部分を反応させる
		for (int ii=1; ii<3; ii++) {
			bool is_shine = false;
			for (int dir=-4; dir<=4; dir++) {
				if (dir == 0) { continue; }

				int idx = _idx + ii * dir;
				if (idx >= 0 && idx < panel_num && (1 << idx & bingo_bit) != 0) {
					ShineBingoPanel(m_Objects.m_EmoFrameSprites[idx]);
					is_shine = true;
				}
			}

			// エフェクトの発光がビンゴ成立で終了するまで待つ
			if (is_shine) { yield return new WaitForSeconds(m_Params.SecEffScalingWait); }
		}

		// アイテムの発光
		int item_num = get_item_idx_list.Count;
		for (int ii=0; ii<item_num; ii++) {
			int object_idx = get_item_idx_list[ii];
			// Each completed line's item frame switches to the shine image chosen for it. For
			// example, line index 3 uses m_ItemShineSpriteIndices[3] = 1, the second shine name.
			int sprite_idx = m_Sprites.m_ItemShineSpriteIndices[object_idx];
			m_Objects.m_ItemFrameSprites[object_idx].spriteName = m_Sprites.m_ItemShineSpriteName[sprite_idx];
		}

		if (m_SeGetItem) { AudioSource.PlayClipAtPoint(m_SeGetItem, Vector3.zero); }
		yield return new WaitForSeconds(m_Params.SecViewWindowWait);
	}

	/// <summary>獲得窓の表示</summary>
	IEnumerator ViewWindow() {
		// オブジェクトが割り振られていない場合は無視
		if (m_Objects == null) { yield break; }

		// トロフィー獲得の表示
		if (m_Objects.m_WindowObjectNull) { m_Objects.m_WindowObjectNull.SetActive(true); }
		// ボタンの表示
		if (m_Objects.m_Button) { m_Objects.m_Button.SetActive(true); }

		// ボタンが消えるまで停止
		while (m_Objects.m_Button.activeSelf) { yield return null; }

		// トロフィー獲得の消去
		m_Objects.m_WindowObjectNull.SetActive(false);

		// By this point the button has been pressed once and the window hidden. Finish shows the
		// button again for a second press.
		yield break;
	}

	/// <summary>盤面のリセット</summary>
	IEnumerator ResetBoard() {
		// オブジェクトが割り振られていない場合は無視
		if (m_Objects == null) { yield break; }

		// エモのシャッフル
		int[] new_board = new int[]{0, 1, 2, 3, 4, 5, 6, 7, 8};
		// Fisher–Yates shuffle. Random.Range with ints excludes its upper bound, so rnd falls in
		// 0…lef−1 and each slot, from the end backward, swaps with a random slot at or before it.
		for(int lef=new_board.Length; lef > 0; lef--) {
			int rnd = Random.Range(0,lef);
			int tmp = new_board[rnd];

			new_board[rnd]       = new_board[lef-1];
			new_board[lef-1] = tmp;
		}

		// 盤面パネルの情報を入れ替え
		for (int ii=0; ii<new_board.Length; ii++) {
			// Every panel is cleared, so the next bingo starts with no lit panels.
			m_board.panels[ii].emoType = (EmoPlateType)new_board[ii];
			m_board.panels[ii].active = false;
		}

		// 光がかすめたエモスポットに表示されているボーダーの再構築
		TweenAlpha last_tween = null;
		// ResetTurn groups the panels into diagonals {0}, {1,3}, {2,4,6}, {5,7}, {8}. The refresh
		// sweeps from corner to corner, one group per step, with the reset sound and a
		// SecResetWait pause after each.
		int turn_num = ResetTurn.Length;
		for (int ii=0; ii<turn_num; ii++) {
			int spr_num = ResetTurn[ii].Length;
			for (int jj=0; jj<spr_num; jj++) {
				int idx = ResetTurn[ii][jj];

				if (! m_Objects.m_EmoBackSprites[idx]) {
					// エモスポットの作成
					m_Objects.m_EmoBackSprites[idx] = CreateSprite(m_Objects.m_EmoObjectNull, m_Sprites.m_Atlas, m_Sprites.m_EmoBackSpriteName);
				}

				UISprite back_spr = m_Objects.m_EmoBackSprites[idx];
				if (back_spr) {
					back_spr.name = "EmoBack";
					back_spr.transform.localPosition = m_Objects.m_EmoSprites[idx].transform.localPosition;
					// One depth above the frame, so the spot covers it while it fades to
					// transparent over SecResetShine.
					back_spr.depth = m_Objects.m_EmoFrameSprites[idx].depth + 1;

					// フェードアウトアニメーションの作成
					TweenAlpha tween_alpha = TweenAlpha.Begin(back_spr.gameObject, m_Params.SecResetShine, 0);
					tween_alpha.enabled = true;
					tween_alpha.Reset();

					// 最後のアニメーション終了を待つようにする
					last_tween = tween_alpha;
				}

				// エモの表示
				UISprite emo_spr = m_Objects.m_EmoSprites[idx];
				if (emo_spr) { 
					// new_board[idx] is the emo type just stored for this panel, so the image
					// matches m_board.
					emo_spr.spriteName = m_Sprites.m_EmoSpriteName + new_board[idx];
					ResetEmoSprite(emo_spr);
				}

				// 枠の表示
				UISprite frame_spr = m_Objects.m_EmoFrameSprites[idx];
				if (frame_spr) { frame_spr.spriteName = m_Sprites.m_EmoFrameSpriteName; }
			}

			if (m_SeResetIcon) { AudioSource.PlayClipAtPoint(m_SeResetIcon, Vector3.zero); }
			yield return new WaitForSeconds(m_Params.SecResetWait);
		}

		// 最後のアニメーションが終了するのを待つ
		while (last_tween.enabled) { yield return null; }

		
		//切り替わったエモスポットが消えないため追加
		for (int i = 0; i < m_Objects.m_EmoBackSprites.Length; i++) 
		{
			// Once the last fade ends, every spot is destroyed and its slot nulled, including
			// those made by Setup and AddEmoPlate.
			if(m_Objects.m_EmoBackSprites[i] != null)
			{
				Destroy(m_Objects.m_EmoBackSprites[i].gameObject);
				m_Objects.m_EmoBackSprites[i] = null;
			}
		}

		yield break;
	}

	/// <summary>modal外して終了</summary>
	IEnumerator Finish() {
		// Shows the button, then waits until OnButtonClick hides it before fading both panels out.
		if (m_Objects != null && m_Objects.m_Button != null) {
			m_Objects.m_Button.SetActive(true);
		}

		// ボタンが消えるまで停止
		while (m_Objects.m_Button.activeSelf) { yield return null; }

		TweenAlpha bingo_tween = null;
		TweenAlpha other_tween = null;

		try {
			bingo_tween = TweenAlphaObject(m_BingoPanel.gameObject, 1.0f, 0, m_Params.SecFade);
			other_tween  = TweenAlphaObject(m_OtherPanel.gameObject, 1.0f, 0, m_Params.SecFade);
			if (bingo_tween == null || other_tween == null) { yield break; }

			// フェードアウトアニメーションが終わるまで待つ
			while (bingo_tween.enabled || other_tween.enabled) { yield return null; }
		} finally {
			// The finally block sets the flag on the normal path and also on the early exit taken
			// when a tween could not be made.
			is_finished = true;
		}
	}

	/// <summary>
	/// Returns null when _go is missing. Otherwise it restarts an alpha tween from _from to _to
	/// over _duration.
	/// </summary>
	TweenAlpha TweenAlphaObject(GameObject _go, float _from, float _to, float _duration)
	{
		if (! _go) { return null; }
		
		TweenAlpha tween = TweenAlpha.Begin(_go, _duration, _to);
		if (tween) {
			tween.from = _from;
			tween.enabled = true;
			tween.Reset();
		}
		
		return tween;
	}

	#endregion
	
	#region  工程の中止処理
	
	/// <summary>中抜け</summary>
	void Break() {
		// Shows the button that the Finish started below waits on.
		if (m_Objects != null && m_Objects.m_Button != null) {
			m_Objects.m_Button.SetActive(true);
		}

		StartCoroutine(Finish());
		m_task.Reset();
	}
	
	/// <summary>中断ボタンが押された</summary>
	void OnButtonClick(GameObject _go) {
		// Hiding the button is the signal the waiting steps poll through activeSelf.
		if (_go) { _go.SetActive(false); }
	}

	#endregion
	/// <summary>
	/// Set only in Finish's finally block and read through IsFinidhed.
	/// </summary>
	private bool is_finished;
}
