/*
 * Displays GP and the gathering level for each genre. Init adds alpha and position tweens to the
 * panel and leaves them stopped. Show and Hide play those tweens forward or in reverse, and do
 * nothing if Init was never called. Setup() reads the player status, builds a Status with GP and
 * one level per ObjectSet type, and hands it to Setup(Status). That overload updates each slot's
 * icon and labels, the GP number and the GP bar.
 */
using UnityEngine;


/// <summary>
/// ダンジョン宝探しのステータスUI.
/// </summary>
public class DungeonMineStatus : MonoBehaviour
{
	/// <summary>
	/// ステータス構造体.
	/// </summary>
	public class Status
	{
		public ushort m_gp_cur = 0;			//!< 現在のGP.
		public ushort m_gp_max = 0;			//!< 最大GP.
		/// <summary>
		/// Levels line up by index with m_ObjSet.
		/// </summary>
		public byte[] m_lv_ary = null;		//!< 各ジャンルのレベル.
	}

	[System.Serializable]
	public class ObjectSet
	{
		public UISprite m_Icon = null;			//!< アイコン.
		public UISprite m_Bg = null;			//!< 背景.
		public UILabel m_LvNum = null;			//!< 現在のレベル.
		public UILabel m_LvFont = null;			//!< Lv表示.
		public PickingManager.PickingType m_type;	//!< 対応タイプ.
	}



	//! 構築オブジェクト.
	[SerializeField] private UIPanel m_Panel = null;
	[SerializeField] private UILabel m_GpCur = null;
	[SerializeField] private MenuCommonNumber m_GpMax = null;
	[SerializeField] private UISprite m_GpBar = null;

	//! アニメーション.
	private TweenAlpha m_TweenAlpha = null;
	private TweenPosition m_TweenPosition = null;

	//! 構築情報.
	[SerializeField] private ObjectSet[] m_ObjSet = new ObjectSet[4];
	/// <summary>
	/// The bar's x scale at full GP. The displayed width is this base times cur/max.
	/// </summary>
	[SerializeField] private float m_bar_scale_base = 200;



	//***********************************************************

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		SetupView();
	}

	/// <summary>
	/// 構築.
	/// プレイヤーステータスから設定します.
	/// </summary>
	public void Setup()
	{
		Status status = new Status();
		// Four levels are filled by reading m_ObjSet[0..3], so m_ObjSet needs at least four
		// entries.
		status.m_lv_ary = new byte[4];

		GDDCharaStatus data = PlayDataManager.PlayerData.PlayerStatus;
		if(data == null)
		{
			return;
		}

		// Current GP is taken from MaxGp as well, so this overload always shows a full bar.
		status.m_gp_cur = data.MaxGp;
		status.m_gp_max = data.MaxGp;

		for(int i=0; i<status.m_lv_ary.Length; i++)
		{
			PickingManager.PickingType type = m_ObjSet[i].m_type;
			status.m_lv_ary[i] = data.GetGatherLv(type);
		}

		Setup(status);
	}

	/// <summary>
	/// 構築.
	/// ステータスから設定します.
	/// </summary>
	/// <param name="_status"></param>
	public void Setup(Status _status)
	{
		if(_status == null || _status.m_lv_ary == null)
		{
			return;
		}

		// ジャンル毎.
		int num = Mathf.Min(_status.m_lv_ary.Length, m_ObjSet.Length);
		// Only the shorter of the two lengths is used, so extra entries on either side are
		// ignored.
		for(int i=0; i<num; i++)
		{
			// ステータス情報.
			SetupObjectSet(i, _status.m_lv_ary[i]);
		}

		// GP.
		m_GpCur.text = _status.m_gp_cur.ToString();
		// GPバー.
		m_GpMax.Number = _status.m_gp_max;
		m_GpMax.UpdateNumber(true);	// これがUpdate()の前に実行されないと、スライムの頭上にGP数値がワンカウント遅れで反映されるので、ここで強制更新する.
		// For example, cur 30 and max 60 with a base of 200 give 100. With max 0, the float
		// division yields NaN when cur is 0 and infinity otherwise.
		float gp_scale_x = m_bar_scale_base * (_status.m_gp_cur / (float)_status.m_gp_max);
		// Only x is changed; the bar's y and z scale are kept.
		m_GpBar.transform.localScale = new Vector3(gp_scale_x, m_GpBar.transform.localScale.y, m_GpBar.transform.localScale.z);
	}

	/// <summary>
	/// 表示.
	/// </summary>
	public void Show()
	{
		PlayView(true);
	}

	/// <summary>
	/// 非表示.
	/// </summary>
	public void Hide()
	{
		PlayView(false);
	}

	//***********************************************************


	/// <summary>
	/// ステータス情報を構築.
	/// </summary>
	/// <param name="_idx"></param>
	/// <param name="_lv"></param>
	private void SetupObjectSet(int _idx, int _lv)
	{
		if(m_ObjSet == null || _idx >= m_ObjSet.Length)
		{
			return;
		}

		ObjectSet data = m_ObjSet[_idx];

		// タイプが採取可能かどうか.
		bool enable = PickingManager.IsEnablePickingType(data.m_type);

		// ステータス情報.
		// アイコン.
		data.m_Icon.color = (enable == true) ? Color.white : Color.black;
		// A disabled type gets a black icon at half alpha, and its background and labels are
		// hidden. The level text is still written.
		data.m_Icon.alpha = (enable == true) ? 1.0f : 0.5f;
		// 背景.
		Common.Utility.SetActive(data.m_Bg,    enable);
		// レベル表示.
		Common.Utility.SetActive(data.m_LvFont, enable);
		data.m_LvNum.text = _lv.ToString();
		Common.Utility.SetActive(data.m_LvNum,  enable);
	}

	/// <summary>
	/// 表示の設定.
	/// </summary>
	private void SetupView()
	{
		// 構築時間.
		float time = 0.25f;
		// 初期透明度.
		float fromAlpha = 0.0f;
		// 最終透明度.
		float toAlpha = 1.0f;

		// フェードのセットアップ.
		m_TweenAlpha = GameManager.AddComponentNoDuplication<TweenAlpha>(m_Panel.gameObject);
		m_TweenAlpha.from = fromAlpha;
		m_TweenAlpha.to = toAlpha;
		m_TweenAlpha.duration = time;
		m_TweenAlpha.method = UITweener.Method.Linear;
		// Playing, then resetting, then disabling leaves the tween at its starting values without
		// advancing, so nothing moves until PlayView.
		m_TweenAlpha.Play(true);
		m_TweenAlpha.Reset();
		m_TweenAlpha.enabled = false;

		// 初期座標 Y=30.
		Vector3 fromTransform = new Vector3(0.0f, 30.0f, 0.0f);
		// 最終座標 Y=0.
		Vector3 toTransform = Vector3.zero;
		// 設定.
		m_TweenPosition = GameManager.AddComponentNoDuplication<TweenPosition>(m_Panel.gameObject);
		// The panel slides from 30 units above down to rest, over the same 0.25 seconds and linear
		// curve as the fade.
		m_TweenPosition.from = fromTransform;
		m_TweenPosition.to = toTransform;
		m_TweenPosition.duration = time;
		m_TweenPosition.method = UITweener.Method.Linear;
		m_TweenPosition.Play(true);
		m_TweenPosition.Reset();
		m_TweenPosition.enabled = false;

	}

	/// <summary>
	/// 再生開始.
	/// </summary>
	/// <param name="_show">表示かどうか</param>
	private void PlayView(bool _show)
	{
		// Passing true plays the fade-in and slide-down forward. Passing false plays them in
		// reverse, which fades out and slides up.
		if(m_TweenAlpha)
		{
			m_TweenAlpha.enabled = true;
			m_TweenAlpha.Play(_show);
			
		}
		if(m_TweenPosition)
		{
			m_TweenPosition.enabled = true;
			m_TweenPosition.Play(_show);
			
		}
	}
}
