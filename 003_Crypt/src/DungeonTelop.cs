/*
 * Builds and plays slanted captions that announce a dungeon clear. Each caption is a caption
 * sprite plus an optional rank sprite under a shared group object. CreateTelop builds one
 * caption's objects as children of this component's GameObject, starting invisible, and returns a
 * TelopInfo with the sprites and their MenuCommonObject handles. Play runs the captions in array
 * order: each fades in while shrinking, then jitters vertically. After a wait it fades everything
 * out and destroys every child of this object. So all captions must be built with CreateTelop
 * before the Play call, and none survive it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ダンジョンのクリアをつたえる斜線テロップ
/// </summary>
public class DungeonTelop : MonoBehaviour
{
	/************************************************************
	 * 構造体宣言.
	 ************************************************************/
	#region 構造体宣言.
	//! ダンジョンクリアテロップ情報
	public class TelopInfo
	{
		//!	テロップ画像スプライト.
		public UISprite m_telop_spr;
		//!	テロップMenuCommonObject.
		public MenuCommonObject m_telop_com;

		//!	ランク画像スプライト.
		public UISprite m_number_spr;
		//!	ランクMenuCommonObject.
		public MenuCommonObject m_number_com;

		//!	グループのゲームオブジェクト
		public GameObject m_group_obj;
		//!	グループのMenuCommonObject
		public MenuCommonObject m_group_com;

		/// <summary>
		/// 座標のセット
		/// </summary>
		public Vector3 PositionAll
		{
			// Writes one value to both the caption and the rank through their own setters. Each
			// setter does nothing when its sprite or MenuCommonObject is missing.
			set
			{
				this.PositionTelop = value;
				this.PositionNum = value;
			}
			// Reads back only the caption position; the rank can hold a different value if
			// PositionNum was set separately.
			get
			{
				return this.PositionTelop;
			}
		}

		/// <summary>
		/// テロップの座標のセット
		/// </summary>
		public Vector3 PositionTelop
		{
			set
			{
				// Positions are written through the MenuCommonObject handle rather than the
				// transform, so without a handle the write is dropped instead of throwing.
				if(m_telop_spr == null || m_telop_com == null){ return; }
				m_telop_com.Position = value;
			}
			get
			{
				// Returns the sprite's local position, or Vector3.zero when the sprite is null or
				// destroyed, because Unity's object-to-bool conversion is false for both.
				return m_telop_spr ? m_telop_spr.transform.localPosition : Vector3.zero;
			}
		}

		/// <summary>
		/// テロップ画像スプライト.
		/// </summary>
		public UISprite Telop { get{ return m_telop_spr; } }

		/// <summary>
		/// ランクの座標のセット
		/// </summary>
		public Vector3 PositionNum
		{
			set
			{
				if(m_number_spr == null || m_number_com == null){ return; }
				m_number_com.Position = value;
			}
			get
			{
				return m_number_spr ? m_number_spr.transform.localPosition : Vector3.zero;
			}
		}
		
		/// <summary>
		/// ランク画像スプライト.
		/// </summary>
		public UISprite Number { get{ return m_number_spr; } }

		/// <summary>
		/// グループの座標のセット
		/// </summary>
		public Vector3 PositionGroup
		{
			set
			{
				// The group follows the same rule: no write unless both the object and its handle
				// exist.
				if(m_group_obj == null || m_group_com == null){ return; }
				m_group_com.Position = value;
			}
			get
			{
				return m_group_obj ? m_group_obj.transform.localPosition : Vector3.zero;
			}
		}
	}
	#endregion	//構造体宣言.

	/************************************************************
	 * メンバ関数.
	 ************************************************************/
	#region 標準関数.
	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{
		;
	}
	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update ()
	{
		;
	}
	#endregion

	/// <summary>
	/// テロップ情報を生成
	/// </summary>
	/// <returns>テロップ情報</returns>
	/// <param name="_name">オブジェクト名</param>
	/// <param name="_atlas">スプライトUIAtlas</param>
	/// <param name="_telopSprName">テロップ画像のスプライト名</param>
	/// <param name="_rankSprName">ランク画像のスプラス名</param>
	public TelopInfo CreateTelop(string _name, UIAtlas _atlas, string _telopSprName, string _rankSprName = null)
	{
		//テロップ情報の生成.
		GameObject group_obj = MenuLayoutParts.CreateChild("Null", this.gameObject, this.gameObject.layer);
		// Tested with Unity's object-to-bool conversion, so a null or destroyed result ends
		// creation with null before anything else is built.
		if (group_obj == false)
		{
			return null;
		}

		// Puts the group exactly at this object's origin. The 2.5→1 enlargement in _FadeWithScale
		// is then applied as an offset scale on top of this base.
		group_obj.transform.localPosition	= Vector3.zero;
		group_obj.transform.localRotation	= Quaternion.identity;
		group_obj.transform.localScale		= Vector3.one;
		
		//クラス情報を取得.
		MenuCommonObject group_mco = group_obj.gameObject.AddComponent<MenuCommonObject>();
		group_mco.Scale = Vector3.one;

		//テロップゲームオブジェクトを生成.
		GameObject telop_obj = MenuLayoutParts.CreateChild(_name, group_obj, group_obj.layer);
		telop_obj.transform.localPosition	= Vector3.zero;
		telop_obj.transform.localRotation	= Quaternion.identity;
		telop_obj.transform.localScale	= Vector3.one;
		
		//テロップスプライト.
		UISprite telop_spr = MenuLayoutParts.CreateSprite( telop_obj, _atlas, UIWidget.Pivot.Center, _telopSprName, 0 );
		
		// Without a caption sprite there is no TelopInfo for the caller.
		if(telop_spr == false)
		{
			return null;
		}
		
		telop_spr.transform.localRotation	= Quaternion.identity;

		MenuCommonObject telop_mco = telop_spr.gameObject.AddComponent<MenuCommonObject>();
		// The sprite's scale as left by CreateSprite becomes the handle's base scale, so later
		// offsets start from it.
		telop_mco.Scale = telop_spr.gameObject.transform.localScale;
	
		//初期透明.
		telop_spr.alpha = 0.0f;
		
		// The info is filled only after the caption sprite exists. The rank fields stay null when
		// no rank name is given, and the position setters, fade and shake check for that.
		TelopInfo info = new TelopInfo();
		info.m_group_obj	= group_obj;
		info.m_group_com	= group_mco;
		info.m_telop_spr	= telop_spr;
		info.m_telop_com	= telop_mco;
		
		// A null or empty rank name skips the rank object entirely.
		if(string.IsNullOrEmpty(_rankSprName) == false)
		{
			//ランクゲームオブジェクトを生成.
			GameObject num_obj = MenuLayoutParts.CreateChild("rankNum", group_obj, group_obj.layer);
			num_obj.transform.localPosition	= Vector3.zero;
			num_obj.transform.localRotation	= Quaternion.identity;
			num_obj.transform.localScale	= Vector3.one;
				
			// ランク画像スプライトを生成
			UISprite num_spr = MenuLayoutParts.CreateSprite( num_obj, _atlas, UIWidget.Pivot.Center, _rankSprName, 0 );
			
			// A failed rank sprite discards the whole result, even though the caption itself was
			// built.
			if(num_spr == false)
			{
				return null;
			}
			
			num_spr.transform.localRotation	= Quaternion.identity;
			
			MenuCommonObject num_mco = num_spr.gameObject.AddComponent<MenuCommonObject>();
			num_mco.Scale = num_spr.gameObject.transform.localScale;

			//初期透明.
			num_spr.alpha = 0.0f;
			
			info.m_number_spr = num_spr;
			info.m_number_com = num_mco;
		}
		
		return info;
	}

	/// <summary>
	/// テロップの再生処理
	/// </summary>
	/// <returns>IEnumerator</returns>
	/// <param name="_info">テロップ情報</param>
	/// <param name="_is_skip_continue">接続したスキップ処理の呼び出しを許可するか</param>
	/// <param name="_wait_func">終了判定関数 = 指定なしは秒数指定.</param>
	public IEnumerator Play(TelopInfo[] _info, bool _is_skip_continue = false, System.Func<bool> _wait_func = null)
	{
		// スキップを有効化
		GameManager.StartSkipControl(0.25f, null, _is_skip_continue);
		
		// Each caption's fade and shake runs as its own coroutine, while the 0.5 s skippable wait
		// staggers their starts. For example, three captions begin at 0, 0.5 and 1.0 s.
		foreach(TelopInfo info in _info)
		{
			// Entries lacking a caption sprite or its handle are passed over with no delay.
			if(info.m_telop_spr == null || info.m_telop_com == null){ continue; }
			// Group scale is reset to 1 so the offset scale animated in _FadeWithScale is the only
			// enlargement.
			info.m_group_com.Scale = Vector3.one;

			StartCoroutine(_PlayExec(info, 0.5f));
			yield return GameManager.WaitForSecondsWithSkip(0.5f);

		}

		// 待ち
		const bool is_wait =true;
		
		// is_wait is a constant true, so this block always runs.
		if(is_wait == true)
		{
			if (_wait_func != null)
			{
				// 指定関数で終了判定
				while(GameManager.IsSkippingControl() == false && (_wait_func() == true))
				{
					yield return null;
				}
			}
			else
			{
				// 固定秒数待ち
				yield return GameManager.WaitForSecondsWithSkip(1.75f);	
			}

			// This final 0.25 s uses plain WaitForSeconds, so skipping does not shorten it.
			yield return new WaitForSeconds(0.25f);
		}

		// すべてフェードアウト
		const float fade_out_time = 0.25f;
		// A function that always returns false keeps skip input from cutting the fade-out short.
		System.Func<bool> skip_func = () => {return false;};	// スキップ無効
		
		// Fades every UIWidget under this object to alpha 0 over 0.25 s and waits for it to
		// finish.
		yield return StartCoroutine(Common.Enumerator.WidgetFade<UIWidget>(this.gameObject, 0.0f, fade_out_time, 0.0f, skip_func));

		// 生成した親以外削除
		Transform[] widget = this.gameObject.GetComponentsInChildren<Transform>();

		// GetComponentsInChildren includes this object's own Transform, so that one is excluded
		// and the host stays alive for the next Play.
		foreach(Transform w in widget)
		{
			if( w.gameObject != this.gameObject )
			{
				Destroy(w.gameObject);
			}
		}

		// スキップを無効化
		GameManager.EndSkipControl();
		// Stops any _PlayExec or _Shake coroutines still running on this component.
		StopAllCoroutines();
	}

	/// <summary>
	/// 各処理を実行する
	/// </summary>
	/// <param name="_info">テロップ情報</param>
	/// <param name="_fade_in_time">再生時間</param>
	private IEnumerator _PlayExec(TelopInfo _info, float _fade_in_time)
	{
		// Shaking starts only after the fade-in completes and is not awaited.
		yield return StartCoroutine(_FadeWithScale(_info, _fade_in_time));
		StartCoroutine(_Shake(_info));
	}

	/// <summary>
	/// スケールを変えながらフェードインさせる
	/// </summary>
	/// <param name="_info">テロップ情報</param>
	/// <param name="_fade_in_time">フェードの時間</param>
	private IEnumerator _FadeWithScale(TelopInfo _info, float _fade_in_time)
	{
		float speed_rate	= 1.0f;
		float fade_in		= 0.0f;
		while(fade_in < _fade_in_time)
		{
			// Progress is clamped to _fade_in_time so the last frame lands exactly on rate 1.
			fade_in = Mathf.Min(fade_in + Time.deltaTime / speed_rate, _fade_in_time);

			// While skipping, progress grows four times faster (deltaTime / 0.25). The change
			// applies from the next frame, because this frame's increment already ran.
			if(GameManager.IsSkippingControl() == true)
			{
				speed_rate = 0.25f;
			}

			// Example: with _fade_in_time 0.5 and 0.25 s elapsed, rate is 0.5. As rate goes 0→1,
			// alpha goes 0→1 and the group's offset scale goes 2.5→1.
			float rate = fade_in/_fade_in_time;

			float alpha = Common.Math.LerpDec(0.0f, 1.0f, rate);
			float scale	= Common.Math.LerpDec(2.50f, 1.0f, rate);

			_info.m_telop_spr.alpha = alpha;
			
			// The rank fades with the same alpha only when its sprite and handle exist.
			if(_info.m_number_spr && _info.m_number_com)
			{
				_info.m_number_spr.alpha = alpha;
			}

			_info.m_group_com.OffsetScale = new Vector3(scale, scale, 1.0f);
			yield return null;
		}
	}

	/// <summary>
	/// 揺らす
	/// </summary>
	/// <param name="_info">テロップ情報</param>
	private IEnumerator _Shake(TelopInfo _info)
	{
		// Each frame the offset flips sign and shrinks by one. Starting from 4 it yields -3, 2,
		// -1, then 0, which ends the loop with the sprites back at zero offset.
		int height			= 4;

		while(height != 0)
		{
			height = -(height - (int)Mathf.Sign(height));

			Vector3 shakeVec = new Vector3(0, height, 0);
			_info.m_telop_com.OffsetPosition = shakeVec;
			
			// The rank shakes with the same offset when its handle exists.
			if(_info.m_number_com)
			{
				_info.m_number_com.OffsetPosition = shakeVec;
			}

			yield return null;
		}
	}
}
