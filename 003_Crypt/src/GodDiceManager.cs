/*
 * Runs a one-dice throw sequence as a per-frame state machine. Play sets the first state, Update
 * calls one handler per state, and each handler does its one-time setup on the first frame after
 * ChangeState, then polls for the condition that moves it on. The sequence fades a black overlay
 * to 0.75 alpha, swaps in a stronger gravity and turns on the dice colliders, waits for the dice
 * to stop, records the spots and shows them through GodDiceUI, then restores the saved gravity and
 * sets IsFinished. Awake must run Initialize before Play, because Play reads the initial state
 * that Initialize stores.
 */
using UnityEngine;
using System.Collections;

public class GodDiceManager : MonoBehaviour {
	// Local Data

	private const string EffDiceCollideName = "eo000900";

	public uint BonusType { get; set; } // 獲得ボーナスタイプ

	/// <summary>
	/// Becomes true on the first Update in the End state, and nothing in this class sets it back to
	/// false.
	/// </summary>
	public bool IsFinished { get { return m_is_end; } }

	private enum DropDiceState
	{
		None = 0,
		FadeOutHalf,
		ThrowDice,
		DisAppearFairy,
		GetPrize,
		End
	}

	/// <summary>
	/// Replaces Physics.gravity only while the dice is being thrown; the scene's own gravity is
	/// saved in m_gravity and restored in DisAppearFairy.
	/// </summary>
	public static Vector3 Gravity = 25.0f * Vector3.down;

	[SerializeField]
	private GameObject m_dropDiceObject; // DropDiceObject

	[SerializeField]
	private GameObject m_sceneCamera; // シーンのカメラ

	[SerializeField]
	private DropDiceCamera m_dropDiceCamera;

	[SerializeField]
	private GameObject m_diceParent; // diceの親

	[SerializeField]
	private RollOfDice_God m_dice; // サイコロ

	[SerializeField]
	private GameObject m_collider; // コライダー親オブジェ

	[SerializeField]
	private GodDiceUI m_UIRoot;

	GameObject m_black; // db_blackのオブジェロード

	[SerializeField]
	private float m_fadeSec = 1.0f; // フェード時間

	[SerializeField]
	private float m_moveSpeed = 2.0f; // サイコロの移動スピード

	[SerializeField]
	private float m_diceRotSpeedPrepare = 15.0f; // サイコロの移動前の回転速度

	[SerializeField]
	private Vector3 m_diceScalePrepare = 0.8f * Vector3.one; // サイコロのスケール

	/// <summary>
	/// While this is None, Update does nothing, so nothing happens until Play is called.
	/// </summary>
	private DropDiceState m_state = DropDiceState.None; // サイコロ画面の状態

	private uint m_spots; // 出目

	/// <summary>
	/// ChangeState sets this, and each handler clears it after its one-time setup, so the setup
	/// runs once per state entry.
	/// </summary>
	private bool m_isFirstUpdate = true;

	private bool m_is_end = false;

	private DropDiceState m_init_state;

	/// <summary>
	/// Stops the stop-check in ThrowDice from firing again on every frame of the one-second wait,
	/// which would replay the sound and start another coroutine.
	/// </summary>
	private bool m_waiting;

	private Vector3 m_gravity = Vector3.zero;

	private void Initialize()
	{
		m_init_state = DropDiceState.FadeOutHalf;

		// ルートを表示
		m_dropDiceObject.SetActive(true);

		// With no main camera, the camera assigned in the inspector is kept.
		if (Camera.main != null) {
			m_sceneCamera = Camera.main.gameObject;
		}

		// カメラを初期化
		m_dropDiceCamera.Setup(m_sceneCamera);

		// 影
		Transform black = m_dropDiceObject.transform.FindChild("Black");
		if(black)
			m_black = black.gameObject;

		// 重力保存
		m_gravity = Physics.gravity;
		
		// フォント再構築
		RebuildFont();

	}
	
	private void RebuildFont()
	{
		// Asks each label's FontSetup to prepare glyphs for the label's current text; labels whose
		// font has no FontSetup are skipped.
		UILabel[] labels = GetComponentsInChildren<UILabel>();
		if(labels != null)
		{
			foreach(UILabel label in labels)
			{
				FontSetup fs = label.font.gameObject.GetComponent<FontSetup>();
				if(fs == null)
					continue;
				
				fs.RequestSetup(label.text);
			}
		}
			
		UILabelGradation[] lgs = GetComponentsInChildren<UILabelGradation>();
		if(lgs != null)
		{
			foreach(UILabelGradation lg in lgs)
			{
				FontSetup fs = lg.font.gameObject.GetComponent<FontSetup>();
				if(fs == null)
					continue;
				
				fs.RequestSetup( lg.text );
			}
		}

	}
	
	void Start()
	{
		// 演出で使うのでリクエスト
		EffectManager.LoadResourceRequest(EffDiceCollideName, EffectManager.GROUP_ID.NONE, null);
		EffectManager.LoadResourceRequest("eb000100", EffectManager.GROUP_ID.NONE, null);
	}
	
	void OnDestroy()
	{
		EffectManager.RemoveResource(EffDiceCollideName, -1);
		EffectManager.RemoveResource("eb000100", -1);
	}

	public void Play()
	{
		m_dropDiceObject.SetActive(true);
		m_dice.gameObject.SetActive(true);
		// Uses the state stored by Initialize, so Awake must already have run.
		ChangeState(m_init_state);
	}
	
	void Awake()
	{
		Initialize ();
	}

	// サイコロを振る＝＞ボタンがクリックされたら
	void OnThrowButtonClick() {
		// The button is hidden first so a second click cannot throw the dice again.
		m_UIRoot.DiceButton.SetActive (false);
		m_dice.ThrowOnFree( m_moveSpeed );
	}
	
	private void FadeOutHalf()
	{
		if(m_isFirstUpdate)
		{
			StartCoroutine( Fade(0.75f) );
			m_isFirstUpdate = false;
		}
		// Fade writes exactly 0.75 when it finishes, so this check is sure to pass once the fade
		// completes.
		if(m_black.guiTexture.color.a >= 0.75f)
			ChangeState(DropDiceState.ThrowDice);
	}
	
	private void ThrowDice()
	{
		if(m_isFirstUpdate)
		{
			GameManager.EnableUIControl();
			
			Physics.gravity = Gravity;
			
			m_dropDiceCamera.LookDown();
			m_UIRoot.SetupUI();
			m_dice.gameObject.SetActive(true);
			
			// サイコロスケールをセット
			TweenScale ts = m_dice.GetComponent<TweenScale>();
			if(ts != null)
				ts.to = m_diceScalePrepare;
			
			// 回転させる
			m_dice.Rotate(m_diceRotSpeedPrepare);
			m_UIRoot.ShowSpots();
			
			// 当たり判定をオンにする
			for(int i = 0; i < m_collider.transform.childCount; i++)
			{
				Transform tr = m_collider.transform.GetChild(i);
				if(tr != null)
				{
					tr.gameObject.SetActive(true);
				}
			}

			m_isFirstUpdate = false;
		}
		else
		{
			// 止まったら
			if(m_dice.IsStop() && m_waiting == false)
			{
				// 止まった時の音
				SoundManager.Play(SND_TYP.SE, 30200, 1.0f);

				// 計算
				m_dice.FixDice();
				// Index 0 is used because this screen rolls a single dice.
				ChangeSpot (0);
				
				// 出目表示
				UILabelReplaceTag.AddReplaceS("<SPOT>", m_spots.ToString());

				// The spot stays on screen for one second before the sequence moves on.
				StartCoroutine(WaitAndChangeState(1.0f, DropDiceState.DisAppearFairy));
			}
		}
	}

	/// <summary>
	/// Counts down using frame times, so the wait follows game time; m_waiting stays true for the
	/// whole wait.
	/// </summary>
	private IEnumerator WaitAndChangeState(float _time, DropDiceState _state)
	{
		m_waiting = true;
		float time = _time;
		while( time > 0.0f )
		{
			time -= Time.deltaTime;
			yield return 0;
		}
		ChangeState(_state);
		m_waiting = false;
	}
	

	private void DisAppearFairy()
	{
		if(m_isFirstUpdate)
		{
			m_diceParent.SetActive(false);
			// Restores the gravity that Initialize saved, undoing the change made in ThrowDice.
			Physics.gravity = m_gravity;
			
			m_isFirstUpdate = false;
		}
		
		// The state changes on the same frame as the setup, so this state lasts one frame.
		ChangeState(DropDiceState.GetPrize);
	}

	/// <summary>
	/// Pauses the BGM, plays a sound effect, and resumes the BGM with a one-second fade once the
	/// effect ends, or at once if Play returned null.
	/// </summary>
	IEnumerator PlayHitBGM()
	{
		SoundManager.PauseBGM(true, 0.01f);
		
		SoundData sd = SoundManager.Play(SND_TYP.SE, 16030, 1.0f);
		while(sd != null && sd.IsPlaying())
		{
			yield return 0;
		}
		
		SoundManager.PauseBGM(false, 1.0f);
	}

	private void GetPrize()
	{
		if(m_isFirstUpdate)
		{
			// 説明のスポットライトを消す
			m_UIRoot.HideSpots();

			m_isFirstUpdate = false;
			// The prize step only hides the spot display and goes straight to End.
			ChangeState(DropDiceState.End);
		}
	}
	
	IEnumerator DelayAction(System.Action _dlg, float _delay)
	{
		yield return new WaitForSeconds(_delay);
		_dlg();
	}
	
	private void End()
	{
		m_is_end = true;
	}

	// 状態を変更
	private void ChangeState(DropDiceState _state) {
		m_state = _state;
		m_isFirstUpdate = true;

		print ("DropDice:" + m_state.ToString ());
	}

	// 出目を変更（降る前にも呼ぶ）
	public void ChangeSpot(uint _dice_idx)
	{
		// 計算
		m_spots = m_dice.CalculateSpot(false);
		// The spot value is read from the dice, stored for the <SPOT> label text, and shown in the
		// sprite slot for this index.
		m_UIRoot.ChangeSpotUI(_dice_idx, m_spots);

		// サイコロを振った時のエフェクト
		m_UIRoot.PlayDiceFixEffect(_dice_idx);
	}
	
	/// <summary>
	/// Steps the overlay alpha linearly: rat rises by frame time over m_fadeSec, and alpha = start
	/// + rat × (target − start); from 0 to 0.75 over 1 s, alpha is 0.375 at 0.5 s, and the loop
	/// ends by writing the target exactly.
	/// </summary>
	IEnumerator Fade(float _trg)
	{
		Color color = m_black.guiTexture.color;
		
		float from = color.a;
		float rat = 0.0f;
		
		while(rat <= 1.0f)
		{
			rat += Time.deltaTime / m_fadeSec;
			
			Color cur_color = color;
			cur_color.a = color.a + rat * (_trg - from);
			
			m_black.guiTexture.color = cur_color;
			
			yield return 0;
		}
		
		color.a = _trg;
		m_black.guiTexture.color = color;
	}

	// Update is called once per frame
	void Update() {
		switch(m_state)
		{
			case DropDiceState.FadeOutHalf:
				FadeOutHalf();
				break;
			case DropDiceState.ThrowDice:
				ThrowDice();
				break;
			case DropDiceState.DisAppearFairy:
				DisAppearFairy();
				break;
			case DropDiceState.GetPrize:
				GetPrize();
				break;
			case DropDiceState.End:
				End();
				break;
			default:
				break;
		}
	}
}
