/*
 * Plays preset UI animations (scale, fade, move, rotate, colour) on its own GameObject through
 * iTween and NGUI tweeners. Awake records the base scale, position and alpha through
 * InitializeParam and fills a static table that maps every AnimationType value to a static
 * routine; RunTween looks up the entry at PlayListIndex in PlayList and calls it. Each routine
 * calls tween helpers such as Scaling, Fading or Moving, and each helper adds one to
 * m_RunningCount. Non-looping iTween tweens reach OnComplete by message name, which counts down
 * and marks completion at zero. Update then clears the running flag and invokes OnCompeteFunc and
 * the configured SendMessage target; OnEnable auto-starts and OnDisable stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// メニュー用共通アニメーションクラス
/// </summary>
public class MenuCommonAnimation : MonoBehaviour
{
	/// <summary>
	/// Durations in seconds, passed as tween times; DURATION_VERY_FAST (0.1) is also reused below
	/// as a plain factor on AmountScale for offsets.
	/// </summary>
	public const float DURATION_ZERO = 0.0f;			//長さ
	public const float DURATION_FAST = 0.2f;			//長さ
	public const float DURATION_MIDDLE = 0.5f;			//長さ
	public const float DURATION_VERY_FAST = 0.1f;		//長さ
	public const float DURATION_LONG = 1.2f;			//長さ
	public const float DURATION_VERY_LONG = 1.6f;		//長さ
	public const float DURATION_SUPER_LONG = 2.5f;		//長さ
	
	public const float WAITTIME_MIDDLE = 3.0f;			//待つ時間

	/// <summary>
	/// Factors multiplied into base scale or base alpha; AMOUNT_ZERO is tiny but nonzero, so a
	/// scale or alpha built from it never reaches exactly 0.
	/// </summary>
	public const float AMOUNT_CHANGE_FROM_MIDDLE = 0.7f;//変動値
	public const float AMOUNT_ONE = 1.00f;				//変動値
	public const float AMOUNT_ZERO = 0.00001f;			//変動値(ほぼ0)
	public const float AMOUNT_EXPAND_1 = 1.05f;			//変動値
	public const float AMOUNT_EXPAND_2 = 1.20f;			//変動値

	
	/// <summary>
	/// アニメータイプ
	/// </summary>
	public enum AnimationType
	{
		//	拡大フェードイン1
		ExpandFadeIn01		=	0,
		//	ストレッチ
		Stratch01			=	1,
		//	ストレッチアウト
		StratchOut01		=	2,
		//	縮小フェードアウト
		ReductionFadeOut01	=	3,
		//	拡大フェードイン2
		ExpandFadeIn02		=	4,
		//	縮小フェードアウト2
		ReductionFadeOut02	=	5,
		//	スライドイン
		SlideIn				=	6,
		//	スライドアウト
		SlideOut			=	7,
		//	縮小1
		Reduction01			=	8,


		//	拡大ポップ
		ExpandPop01			=	40,
		//	拡大縮小ループ
		ExpandReduction01	=	41,
		//	拡大から大きくフェードアウト
		ExpandInOver		=	42,

		//	フェードイン
		FadeInFast			=	50,
		//	フェードアウト
		FadeOutFast			=	51,
		//	フェードイン
		FadeInMiddle		=	52,
		//	フェードアウト
		FadeOutMiddle		=	53,
		//	フェードイン
		FadeInVeryFast		=	54,
		//	フェードアウト
		FadeOutVeryFast		=	55,
		
		//	フェードイン・アウト(早)1
		FadeInOutFast01		=	70,
		//	フェードイン・アウト(早)2
		FadeInOutFast02		=	71,


		//	ボタン1
		Button01			=	100,
		//	ボタン2
		Button02			=	101,


		//	ウィンドウ1
		Window01			=	200,
		//	ウィンドウ会話
		WindowTalk01		=	210,


		//	テロップ
		Telop01				=	300,
		//	テロップ
		Telop02				=	301,
		//	テロップ
		Telop03				=	302,
		//	テロップ
		Telop04				=	303,
		//	テロップ
		Telop05				=	304,


		//	上下移動
		UpDown01			=	400,
		//	上下移動
		UpDown02			=	401,
		//	上下移動
		UpDown03			=	402,
		//	左右移動
		LeftRight01			=	410,


		//	輝度変化
		LuminanceBlink01	=	500,


		//	ロゴテロップフェードイン-待機-アウト
		LogoTelopFadeInOut	=	900,
		//	警告
		Warning01			=	901,
		//	警告
		Warning01OFF		=	902,
		//	プレイヤーステータス
		PlayerStatusInHD	=	903,
		//	プレイヤーステータス
		PlayerStatusOutHD	=	904,
		//	プレイヤーステータス
		PlayerStatusCloseHD	=	905,

		
		//	メダルマイン個別マーク
		MedalMineMarkIn		=	906,
		//	待機
		LogoTelopWaitMiddle	=	907,
		
	}

	/// <summary>
	/// Set at the end of Awake; until then OnEnable does nothing.
	/// </summary>
	private bool	m_IsInit		=	false;				//初期化

	/// <summary>
	/// True from RunTween until Update reports completion or StopTween clears it; while true,
	/// RunTween returns early.
	/// </summary>
	private bool	m_RunningAnime	=	false;				//実行中フラグ

	/// <summary>
	/// Incremented once by every tween helper and by WaitSimple, and decremented by OnComplete;
	/// completion is flagged when it drops to 0 or below.
	/// </summary>
	private int		m_RunningCount	=	0;					//実行中カウント

	/// <summary>
	/// Captured from localScale and localPosition in InitializeParam; every routine reads these as
	/// its rest pose, so setting them through the properties changes later animations.
	/// </summary>
	private Vector3	m_BaseScale;
	private Vector3	m_BasePosition;

	/// <summary>
	/// Per-axis largest magnitude of any child widget's accumulated scale, at least 1; routines use
	/// it as a travel distance, e.g. UpDown01 with y = 50 moves 50 * 0.1 = 5 units.
	/// </summary>
	private Vector3	m_AmountScale;							//最大移動量

	/// <summary>
	/// Fade values are multiplied by this before being tweened, so a fade from 0 to 1 ends at the
	/// captured alpha, not necessarily 1.
	/// </summary>
	private float	m_BaseAlpha;							//基本

	/// <summary>
	/// Checked in OnEnable; when false, the animation only starts from an explicit RunTween.
	/// </summary>
	[SerializeField]
	private bool	m_AutoStartOnEnable		=	true;		//自動でスタート

	/// <summary>
	/// Seconds passed as the iTween "delay" by Scaling, Fading, Moving, Coloring, ColoringLoop,
	/// ScalingLoop, FadingLoop and MovingLoopDealy; Telop03 waits it out in a coroutine instead,
	/// and LogoTelopFadeInOut overwrites it.
	/// </summary>
	[SerializeField]
	private float	m_Delay			=	0.0f;				//遅延秒数

	/// <summary>
	/// Only the entry at m_PlayListIndex is played per RunTween; nothing here advances the index.
	/// </summary>
	[SerializeField]
	private AnimationType[] m_PlayList = null;				//再生リスト

	/// <summary>
	/// RunTween plays nothing when this is negative or not below the list length.
	/// </summary>
	private int		m_PlayListIndex		=	0;				//再生リスト

	/// <summary>
	/// Receives m_OnCompleteFuncName by SendMessage from Update once the animation has completed.
	/// </summary>
	[SerializeField]							//アニメーション完了時に指定メソッドを実行する場合は必要
	private GameObject	m_OnCompleteGameObject = null;		//完了したときに呼び出すメソッドがあるオブジェクト

	/// <summary>
	/// An empty or null name disables the SendMessage in Update.
	/// </summary>
	[SerializeField]							
	private string		m_OnCompleteFuncName	= "OnCompleteAnimation";//完了時に行うメソッド名

	/// <summary>
	/// Invoked from Update before the SendMessage, each time a run completes.
	/// </summary>
	public System.Action	OnCompeteFunc	=	null;				//アニメーション再生終了時実行関数

	/// <summary>
	/// Set by OnComplete when the count reaches zero and consumed by Update; the callbacks
	/// therefore run in Update rather than inside the tween callback.
	/// </summary>
	private bool	m_AnimationComplete	=	false;				//アニメーション完了フラグ

	// --------------------------------------------------.
	// アニメ用デリゲートを登録
	private static Dictionary<AnimationType, System.Action<GameObject> > m_AnimeActionList = null;	// アニメ用デリゲート

	/// <summary>
	/// 起動時
	/// </summary>
	private void Awake()
	{
		// Runs before m_IsInit is set, so the base values exist before any OnEnable-triggered run.
		InitializeParam();

		m_IsInit = true;

		// ---------------
		if( m_AnimeActionList == null )
		{
			// Every AnimationType value gets exactly one entry below; a duplicate key would make
			// Dictionary.Add throw.
			m_AnimeActionList		= new Dictionary<AnimationType, System.Action<GameObject> >();

			m_AnimeActionList.Add(AnimationType.ExpandFadeIn01			,		ExpandFadeIn01);
			m_AnimeActionList.Add(AnimationType.Stratch01				,		Stratch01);
			m_AnimeActionList.Add(AnimationType.StratchOut01			,		StratchOut01);
			m_AnimeActionList.Add(AnimationType.Reduction01				,		Reduction01);
			m_AnimeActionList.Add(AnimationType.ReductionFadeOut01		,		ReductionFadeOut01);
			m_AnimeActionList.Add(AnimationType.ExpandFadeIn02			,		ExpandFadeIn02);
			m_AnimeActionList.Add(AnimationType.ReductionFadeOut02		,		ReductionFadeOut02);
			m_AnimeActionList.Add(AnimationType.SlideIn					,		SlideIn);
			m_AnimeActionList.Add(AnimationType.SlideOut				,		SlideOut);

			m_AnimeActionList.Add(AnimationType.ExpandPop01				,		ExpandPop01);
			m_AnimeActionList.Add(AnimationType.ExpandReduction01		,		ExpandReduction01);
			m_AnimeActionList.Add(AnimationType.ExpandInOver			,		ExpandInOver);

			m_AnimeActionList.Add(AnimationType.FadeInFast				,		FadeInFast);
			m_AnimeActionList.Add(AnimationType.FadeOutFast				,		FadeOutFast);
			m_AnimeActionList.Add(AnimationType.FadeInMiddle			,		FadeInMiddle);
			m_AnimeActionList.Add(AnimationType.FadeOutMiddle			,		FadeOutMiddle);
			// The VeryFast enum values map to the FadeInQuick and FadeOutQuick routines.
			m_AnimeActionList.Add(AnimationType.FadeInVeryFast			,		FadeInQuick);
			m_AnimeActionList.Add(AnimationType.FadeOutVeryFast			,		FadeOutQuick);

			m_AnimeActionList.Add(AnimationType.FadeInOutFast01			,		FadeInOutFast01);
			m_AnimeActionList.Add(AnimationType.FadeInOutFast02			,		FadeInOutFast02);

			m_AnimeActionList.Add(AnimationType.Button01				,		Button01);
			m_AnimeActionList.Add(AnimationType.Button02				,		Button02);

			
			m_AnimeActionList.Add(AnimationType.Window01				,		Window01);
			m_AnimeActionList.Add(AnimationType.WindowTalk01			,		WindowTalk01);

			m_AnimeActionList.Add(AnimationType.Telop01					,		Telop01);
			m_AnimeActionList.Add(AnimationType.Telop02					,		Telop02);
			m_AnimeActionList.Add(AnimationType.Telop03					,		Telop03);
			m_AnimeActionList.Add(AnimationType.Telop04					,		Telop04);
			m_AnimeActionList.Add(AnimationType.Telop05					,		Telop05);

			m_AnimeActionList.Add(AnimationType.UpDown01				,		UpDown01);
			m_AnimeActionList.Add(AnimationType.UpDown02				,		UpDown02);
			m_AnimeActionList.Add(AnimationType.UpDown03				,		UpDown03);
			m_AnimeActionList.Add(AnimationType.LeftRight01				,		LeftRight01);

			m_AnimeActionList.Add(AnimationType.LuminanceBlink01		,		LuminanceBlink01);

			
			m_AnimeActionList.Add(AnimationType.LogoTelopFadeInOut		,		LogoTelopFadeInOut);

			m_AnimeActionList.Add(AnimationType.Warning01				,		Warning01);
			m_AnimeActionList.Add(AnimationType.Warning01OFF			,		Warning01OFF);

			m_AnimeActionList.Add(AnimationType.PlayerStatusInHD		,		PlayerStatusInHD);
			m_AnimeActionList.Add(AnimationType.PlayerStatusOutHD		,		PlayerStatusOutHD);
			m_AnimeActionList.Add(AnimationType.PlayerStatusCloseHD		,		PlayerStatusCloseHD);
			
			m_AnimeActionList.Add(AnimationType.MedalMineMarkIn			,		MedalMineMarkIn);
			m_AnimeActionList.Add(AnimationType.LogoTelopWaitMiddle		,		LogoTelopWaitMiddle);
			
		}
	}


	// -------------------------------------
	// 初期化
	// -------------------------------------
	/// <summary>
	/// 初期化
	/// </summary>
	public void InitializeParam()
	{
		// --------------------.
		// 初期値位置取得.
		m_BaseScale								= transform.localScale;

		m_BasePosition							= transform.localPosition;

		m_AmountScale							= Vector3.one;

		// Includes a UIWidget on this GameObject itself as well as those on all descendants.
		UIWidget[] tObjList = this.gameObject.GetComponentsInChildren<UIWidget>();

		foreach( UIWidget tObj in tObjList )
		{
			Vector3	sAmountScale	= tObj.transform.localScale;

			Transform	tParent	= tObj.transform;

			// Multiplies the widget scale by every ancestor's scale up to and including this
			// GameObject's own, because the multiply happens before the loop test. Example: widget
			// (200,50,1) under a child (2,1,1) under this object (1,1,1) gives (400,50,1).
			while( tParent != null && tParent != this.gameObject.transform )
			{
				tParent	=	tParent.parent;

				if( tParent != null )
				{
					sAmountScale	= new Vector3( sAmountScale.x * tParent.localScale.x, sAmountScale.y * tParent.localScale.y, sAmountScale.z * tParent.localScale.z );
				}
			}

			// Each axis keeps the value with the larger magnitude, sign included; starting from
			// Vector3.one means no axis falls below magnitude 1.
			if( Mathf.Abs(m_AmountScale.x) < Mathf.Abs(sAmountScale.x ) )
			{
				m_AmountScale	= new Vector3(sAmountScale.x, m_AmountScale.y, m_AmountScale.z);
			}

			if( Mathf.Abs(m_AmountScale.y) < Mathf.Abs(sAmountScale.y ) )
			{
				m_AmountScale	= new Vector3(m_AmountScale.x, sAmountScale.y, m_AmountScale.z);
			}

			if( Mathf.Abs(m_AmountScale.z) < Mathf.Abs(sAmountScale.z ) )
			{
				m_AmountScale	= new Vector3(m_AmountScale.x, m_AmountScale.y, sAmountScale.z );
			}

			// Ends as the alpha of the last widget visited; with no widgets and no panel it keeps
			// the float default of 0.
			m_BaseAlpha			= tObj.alpha;
		}

		// A UIPanel found anywhere in this hierarchy overrides the widget alpha, matching
		// FadingWidgets, which writes to the panel in preference to the widgets.
		UIPanel tPanel			= this.gameObject.GetComponentInChildren<UIPanel>();

		if( tPanel != null )
		{
			m_BaseAlpha			= tPanel.alpha;
		}
	}


	// -------------------------------------
	public bool IsRunning
	{
		// True while a run is active, including looping runs that never report completion.
		get { return m_RunningAnime; }
	}

	public Vector3 BaseScale
	{
		get { return m_BaseScale; }
		set { m_BaseScale	= value; }
	}

	public Vector3 BasePosition
	{
		get { return m_BasePosition; }
		set { m_BasePosition	= value; }
	}

	/// <summary>
	/// Read-only; only InitializeParam recomputes it.
	/// </summary>
	public Vector3 AmountScale
	{
		get { return m_AmountScale; }
	}

	public float BaseAlpha
	{
		get { return m_BaseAlpha; }
		set { m_BaseAlpha = value; }
	}

	public bool AutoStartOnEnable
	{
		get { return m_AutoStartOnEnable; }
		set { m_AutoStartOnEnable = value; }
	}

	public float Delay
	{
		get { return m_Delay; }
		set { m_Delay = value; }
	}

	public AnimationType[] PlayList
	{
		get { return m_PlayList; }
		set { m_PlayList = value; }
	}

	/// <summary>
	/// Not range-checked here; RunTween ignores out-of-range values.
	/// </summary>
	public int PlayListIndex
	{
		get { return m_PlayListIndex; }
		set { m_PlayListIndex = value; }
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{
		// --------------.
		// 指定メソッドに指定パラメータを渡して実行.
		if( m_RunningAnime && m_AnimationComplete )
		{
			// Both flags are cleared before the callbacks run, so a callback may call RunTween
			// again.
			m_RunningAnime				= false;
			m_AnimationComplete			= false;

			if( OnCompeteFunc != null )
			{
				OnCompeteFunc();
			}

			// DontRequireReceiver means a target without that method raises no error.
			if( m_OnCompleteGameObject != null && !string.IsNullOrEmpty( m_OnCompleteFuncName ) )
			{
				m_OnCompleteGameObject.SendMessage( m_OnCompleteFuncName, SendMessageOptions.DontRequireReceiver );
			}

		}
	}


	/// <summary>
	/// トゥイン実行.
	/// </summary>
	public void RunTween()
	{
		// A second call while running is ignored; RefreshTween calls StopTween first to force a
		// restart.
		if( m_RunningAnime )
		{
			return;
		}

		// Flag ON.
		m_RunningAnime = true;


		// Reset before the routine runs, so the helpers it calls start counting from zero.
		m_RunningCount		= 0;

		m_AnimationComplete	= false;

		// アニメーション開始.
		if( PlayList != null && PlayListIndex < m_PlayList.Length && 0 <= PlayListIndex )
		{
			// When PlayList is null or the index is out of range, no routine runs, yet
			// m_RunningAnime stays true, so later calls return early until StopTween clears it.
			m_AnimeActionList[ PlayList[ PlayListIndex ] ](gameObject);
		}
	}

	/// <summary>
	/// トゥイン再設定.
	/// </summary>
	public void RefreshTween()
	{
		// StopTween clears m_RunningAnime; without it, RunTween would return at once on an active
		// run.
		StopTween();

		RunTween();
	}

	/// <summary>
	/// トゥイン停止.
	/// </summary>
	public void StopTween()
	{
		if( m_RunningAnime )
		{
			// アニメ停止.
			iTween.Stop(this.gameObject);

			// Cancels pending waits such as WaitSimple and Telop03's delay coroutine, so their
			// completion or follow-up tween never happens.
			StopAllCoroutines();

			TweenColorChild tColor	= GetComponent<TweenColorChild>();

			if( tColor != null )
			{
				// The NGUI colour tween started by ColoringLoopNGUI is not an iTween, so
				// iTween.Stop does not halt it.
				tColor.enabled	= false;
			}

			// Flag OFF.
			m_RunningAnime = false;
		}
	}

	/// <summary>
	/// トゥイン一時停止.
	/// </summary>
	public void PauseTween()
	{
		// Pauses iTween tweens only; coroutines and the TweenColorChild tween keep running.
		iTween.Pause(this.gameObject);
	}

	/// <summary>
	/// トゥイン再開.
	/// </summary>
	public void ResumeTween()
	{
		iTween.Resume(this.gameObject);
	}

	/// <summary>
	/// 完了時.
	/// </summary>
	private void OnComplete()
	{
		// Called by iTween through the "oncomplete" string, by WaitSimple and by
		// ColoringImmediateryNGUI; renaming it would silently break the string references. Looping
		// helpers register no oncomplete, so a run made only of loops never reaches zero.
		--m_RunningCount;

		if( m_RunningCount <= 0 )
		{
			m_AnimationComplete = true;
		}
	}

	/// <summary>
	/// 実行したとき
	/// </summary>
	private void OnEnable()
	{
		// Guards against starting before Awake has captured the base values and built the routine
		// table.
		if( !m_IsInit )
		{
			return;
		}

		if( m_AutoStartOnEnable )
		{
			RunTween();
		}
	}


	/// <summary>
	/// 非表示になったとき
	/// </summary>
	private void OnDisable()
	{
		// Stopping here means re-enabling restarts from the base values through OnEnable instead
		// of resuming.
		if( m_RunningAnime )
		{
			StopTween();
		}
	}


	/// <summary>
	/// 拡大フェードイン01
	/// </summary>
	private static void ExpandFadeIn01( GameObject _go )
	{
		// Grows from 0.7x the base scale with an overshooting ease while fading from 0.7 to 1
		// (times base alpha), both over 0.2s; two helpers run, so the count reaches 2 and needs
		// both to finish.
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// スケール拡張.
		anm.Scaling(anm.BaseScale * MenuCommonAnimation.AMOUNT_CHANGE_FROM_MIDDLE ,anm.BaseScale, DURATION_FAST, iTween.EaseType.easeOutBack );
		
		// フェードイン.
		anm.Fading( MenuCommonAnimation.AMOUNT_CHANGE_FROM_MIDDLE , 1.0f, DURATION_FAST, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// 縮小フェードアウト01
	/// </summary>
	private static void ReductionFadeOut01( GameObject _go )
	{
		// Reverse of ExpandFadeIn01: shrinks from base scale to 0.7x and fades to 0.7, over 0.2s
		// with ease-in curves.
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}
		
		// スケール拡張.
		anm.Scaling(anm.BaseScale, anm.BaseScale * MenuCommonAnimation.AMOUNT_CHANGE_FROM_MIDDLE , DURATION_FAST, iTween.EaseType.easeInBack );
		
		// フェードアウト.
		anm.Fading( 1.0f, MenuCommonAnimation.AMOUNT_CHANGE_FROM_MIDDLE, DURATION_FAST, iTween.EaseType.easeInSine );
	}


	/// <summary>
	/// 拡大フェードイン02
	/// </summary>
	private static void ExpandFadeIn02( GameObject _go )
	{
		// Like ExpandFadeIn01, but the scale starts from almost nothing (base times 0.00001).
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// スケール拡張.
		anm.Scaling(anm.BaseScale * MenuCommonAnimation.AMOUNT_ZERO ,anm.BaseScale, DURATION_FAST, iTween.EaseType.easeOutBack );
		
		// フェードイン.
		anm.Fading( MenuCommonAnimation.AMOUNT_CHANGE_FROM_MIDDLE , 1.0f, DURATION_FAST, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// 縮小フェードアウト02
	/// </summary>
	private static void ReductionFadeOut02( GameObject _go )
	{
		// Shrinks to almost nothing while fading only to 0.7 of base alpha.
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}
		
		// スケール拡張.
		anm.Scaling(anm.BaseScale, anm.BaseScale * MenuCommonAnimation.AMOUNT_ZERO , DURATION_FAST, iTween.EaseType.easeInBack );
		
		// フェードアウト.
		anm.Fading( 1.0f, MenuCommonAnimation.AMOUNT_CHANGE_FROM_MIDDLE, DURATION_FAST, iTween.EaseType.easeInSine );
	}


	/// <summary>
	/// 縮小アニメ
	/// </summary>
	private static void Reduction01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Scale-only collapse to nearly zero, so the count is 1.
		anm.Scaling(anm.BaseScale, anm.BaseScale * MenuCommonAnimation.AMOUNT_ZERO , DURATION_FAST, iTween.EaseType.easeInBack );
	}

	/// <summary>
	/// ストレッチアニメ01
	/// </summary>
	private static void Stratch01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Only y starts near zero; x and z keep the base, so the object opens vertically.
		Vector3		beginScale		= new Vector3(anm.BaseScale.x, anm.BaseScale.y * MenuCommonAnimation.AMOUNT_ZERO, anm.BaseScale.z);

		anm.Scaling( beginScale ,anm.BaseScale, MenuCommonAnimation.DURATION_FAST, iTween.EaseType.easeOutBack );
		// A zero-length fade from 1 to 1 forces full alpha at once; it still adds to the count and
		// reports through OnComplete.
		anm.Fading( 1.0f , 1.0f, 0.0f, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// ストレッチアウトアニメ01
	/// </summary>
	private static void StratchOut01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Mirror of Stratch01: collapses y toward zero while x and z stay at the base.
		Vector3		endScale		= new Vector3(anm.BaseScale.x, anm.BaseScale.y * MenuCommonAnimation.AMOUNT_ZERO, anm.BaseScale.z);

		anm.Scaling(anm.BaseScale, endScale  , MenuCommonAnimation.DURATION_FAST, iTween.EaseType.easeInBack );
		anm.Fading( 1.0f , 1.0f, 0.0f, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// フワリと拡大
	/// </summary>
	private static void ExpandPop01( GameObject _go )
	{
		MenuCommonAnimation	anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Target of the first scale: base x and z with y near zero.
		Vector3	popStartScale	= new Vector3(anm.BaseScale.x, anm.BaseScale.y * MenuCommonAnimation.AMOUNT_ZERO, anm.BaseScale.z);
		anm.Scaling( anm.BaseScale , popStartScale, MenuCommonAnimation.DURATION_FAST, iTween.EaseType.easeInBack);
		// A second ScaleTo on the same object from 1.05x back to 1.0x base; the count becomes 2,
		// so completion needs an oncomplete from each.
		anm.Scaling( anm.BaseScale * MenuCommonAnimation.AMOUNT_EXPAND_1, anm.BaseScale * MenuCommonAnimation.AMOUNT_ONE, MenuCommonAnimation.DURATION_FAST, iTween.EaseType.easeInBounce);

	}

	/// <summary>
	/// スライドイン
	/// </summary>
	private static void SlideIn( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Starts at x doubled (BasePosition + right * x), e.g. x = 100 slides from 200 to 100;
		// when x is 0 there is no movement.
		tAnm.Moving( tAnm.BasePosition + Vector3.right * tAnm.BasePosition.x, tAnm.BasePosition, 0.5f, iTween.EaseType.easeInOutCirc );
	}

	/// <summary>
	/// スライドアウト
	/// </summary>
	private static void SlideOut( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Reverse of SlideIn: from the base to x doubled over 0.5s.
		tAnm.Moving( tAnm.BasePosition	, tAnm.BasePosition + Vector3.right * tAnm.BasePosition.x, 0.5f, iTween.EaseType.easeInOutCirc );
	}

	/// <summary>
	/// 拡張縮小ループアニメスタート.
	/// </summary>
	private static void ExpandReduction01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Ping-pongs between base and 1.2x scale; it registers no oncomplete, so the run never
		// reports completion.
		anm.ScalingLoop(anm.BaseScale, anm.BaseScale * MenuCommonAnimation.AMOUNT_EXPAND_2 , 0.5f, iTween.EaseType.easeInBack, true );
	}

	/// <summary>
	/// 拡大フェードアウトアニメ
	/// </summary>
	private static void ExpandInOver( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// x and y both start near zero, so the object grows from a point.
		Vector3		beginScale		= new Vector3( anm.BaseScale.x * MenuCommonAnimation.AMOUNT_ZERO, anm.BaseScale.y * MenuCommonAnimation.AMOUNT_ZERO, anm.BaseScale.z);

		anm.Scaling( beginScale ,anm.BaseScale, 0.5f, iTween.EaseType.easeOutBack );

		anm.Fading( 1.0f , 1.0f, 0.0f, iTween.EaseType.easeOutSine );
	}


	/// <summary>
	/// 高速フェードインアニメスタート.
	/// </summary>
	private static void FadeInFast( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Fades from almost 0 to 1 (times base alpha) over 0.2s.
		tAnm.Fading(MenuCommonAnimation.AMOUNT_ZERO , MenuCommonAnimation.AMOUNT_ONE, MenuCommonAnimation.DURATION_FAST, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// 高速フェードアウトアニメスタート.
	/// </summary>
	private static void FadeOutFast( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Fades from 1 to almost 0 over 0.2s, with an ease-in curve.
		tAnm.Fading(MenuCommonAnimation.AMOUNT_ONE , MenuCommonAnimation.AMOUNT_ZERO, MenuCommonAnimation.DURATION_FAST, iTween.EaseType.easeInSine );
	}



	/// <summary>
	/// 中速フェードインアニメスタート.
	/// </summary>
	private static void FadeInMiddle( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Same as FadeInFast but over 0.5s.
		tAnm.Fading(MenuCommonAnimation.AMOUNT_ZERO , MenuCommonAnimation.AMOUNT_ONE, MenuCommonAnimation.DURATION_MIDDLE, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// 中速フェードアウトアニメスタート.
	/// </summary>
	private static void FadeOutMiddle( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Same as FadeOutFast but over 0.5s.
		tAnm.Fading(MenuCommonAnimation.AMOUNT_ONE , MenuCommonAnimation.AMOUNT_ZERO, MenuCommonAnimation.DURATION_MIDDLE, iTween.EaseType.easeInSine );
	}


	/// <summary>
	/// 超高速フェードインアニメスタート.
	/// </summary>
	private static void FadeInQuick( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Same fade-in over 0.1s.
		tAnm.Fading(MenuCommonAnimation.AMOUNT_ZERO , MenuCommonAnimation.AMOUNT_ONE, MenuCommonAnimation.DURATION_VERY_FAST, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// 超高速フェードアウトアニメスタート.
	/// </summary>
	private static void FadeOutQuick( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Same fade-out over 0.1s.
		tAnm.Fading(MenuCommonAnimation.AMOUNT_ONE , MenuCommonAnimation.AMOUNT_ZERO, MenuCommonAnimation.DURATION_VERY_FAST, iTween.EaseType.easeInSine );
	}


	/// <summary>
	/// 高速フェードイン・アウトアニメ1スタート.
	/// </summary>
	private static void FadeInOutFast01( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Endless ping-pong between almost 0 and full base alpha, 0.5s each way.
		tAnm.FadingLoop(MenuCommonAnimation.AMOUNT_ZERO, 1.0f, 0.5f, iTween.EaseType.easeInSine, true);
	}
	/// <summary>
	/// 高速フェードイン・アウトアニメ2スタート.
	/// </summary>
	private static void FadeInOutFast02( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Ping-pong whose low point is 0.3 of base alpha instead of almost 0.
		tAnm.FadingLoop(0.3f, 1.0f, 0.5f, iTween.EaseType.easeOutSine, true);
	}




	/// <summary>
	/// ボタン01アニメスタート.
	/// </summary>
	private static void Button01( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}
		// Bobs 4 local units up and back, 1.2s each way, with no delay applied by MovingLoop.
		tAnm.MovingLoop(tAnm.BasePosition, tAnm.BasePosition + new Vector3(0.0f, 4.0f, 0.0f), DURATION_LONG, iTween.EaseType.easeInOutSine, true);
	}

	/// <summary>
	/// ボタン02アニメスタート.
	/// </summary>
	private static void Button02( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Pulses between base and 1.05x scale, 1.2s each way.
		tAnm.ScalingLoop(tAnm.BaseScale, tAnm.BaseScale * AMOUNT_EXPAND_1 , DURATION_LONG, iTween.EaseType.easeInOutQuad, true );
	}



	/// <summary>
	/// ウィンドウ01アニメスタート.
	/// </summary>
	private static void Window01( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Same pulse as Button02 with a sine ease-in.
		tAnm.ScalingLoop(tAnm.BaseScale, tAnm.BaseScale * AMOUNT_EXPAND_1 , DURATION_LONG, iTween.EaseType.easeInSine, true );
	}


	/// <summary>
	/// ウィンドウ会話アニメスタート.
	/// </summary>
	private static void WindowTalk01( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// x and y start near zero while z keeps its base value, so the window pops out from a
		// point.
		Vector3		beginScale		= new Vector3(tAnm.BaseScale.x * AMOUNT_ZERO, tAnm.BaseScale.y * AMOUNT_ZERO, tAnm.BaseScale.z);
		tAnm.Scaling( beginScale ,tAnm.BaseScale, DURATION_FAST, iTween.EaseType.easeOutBack );
		tAnm.Fading( 1.0f , 1.0f, 0.0f, iTween.EaseType.easeOutSine );
	}
	
	/// <summary>
	/// テロップ01アニメスタート.
	/// </summary>
	private static void Telop01( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// BasePosition minus a negative y is an upward offset: with AmountScale.y = 50 the path
		// runs +5, then +30, then back to the base, with a bounce ease.
		Vector3[] path			= new Vector3[]{
			tAnm.BasePosition - new Vector3(0.0f, -tAnm.AmountScale.y * DURATION_VERY_FAST, 0.0f),
			tAnm.BasePosition - new Vector3(0.0f, -tAnm.AmountScale.y * 0.6f, 0.0f),
			tAnm.BasePosition,
		};
		tAnm.MovingPath(path[0], path,0.5f, iTween.EaseType.easeOutBounce );
	}

	/// <summary>
	/// テロップ02アニメスタート.
	/// </summary>
	private static void Telop02( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		List<Vector3> path = new List<Vector3>();
		
		// FloorToInt yields 14 random points, and the base appended below makes 15 path points.
		int PATH_AMOUNT			= Mathf.FloorToInt(14.705881f); 
		
		for( int i = 0; i < PATH_AMOUNT; ++i )
		{
			// The angle spans two full turns; only its sine and cosine are used.
			var r = Random.Range(-Mathf.PI * 2, Mathf.PI * 2);
			
			// Each point lies on an ellipse of radii 0.1 * AmountScale.x and 0.1 * AmountScale.y
			// around the base, e.g. radii 20 and 5 for amounts 200 and 50.
			Vector3		amount	=	new Vector3(
				Mathf.Cos(r) * tAnm.AmountScale.x,
				Mathf.Sin(r) * tAnm.AmountScale.y,
				0.0f
			) * DURATION_VERY_FAST;


			path.Add(tAnm.BasePosition + amount );
		}

		path.Add( tAnm.BasePosition );
		
		// path[0] is random, so the start point differs on every run.
		tAnm.MovingPath(path[0], path.ToArray(),0.5f, iTween.EaseType.easeOutBounce );
	}

	/// <summary>
	/// テロップ03アニメスタート.
	/// </summary>
	private static void Telop03( GameObject _go )
	{
		MenuCommonAnimation	anm					= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// The second point is 16 units above the base, since subtracting -16 adds it.
		Vector3[]	path						= new Vector3[]
		{
			anm.BasePosition,
			anm.BasePosition - new Vector3(0.0f, -16.0f, 0.0f)
		};

		// MovingLoop ignores m_Delay, so the delay is waited out here first; the loop starts from
		// the callback given to CoroutineTask.OnComplete, and StopTween's StopAllCoroutines
		// cancels it while still waiting.
		CoroutineTask tCoroutine		= new CoroutineTask(anm.WaitForSeconds(anm.m_Delay))
			.OnComplete(
			delegate(CoroutineTask x)
			{
				anm.MovingLoop( path[0], path[1], DURATION_MIDDLE, iTween.EaseType.easeInSine, true );
			});

		anm.StartCoroutine(tCoroutine);
	}

	/// <summary>
	/// テロップ04アニメスタート.
	/// </summary>
	private static void Telop04( GameObject _go )
	{

		MenuCommonAnimation	anm					= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Two loops run together, a 1.0x to 1.2x scale ping-pong over 0.2s and a z rotation from 0
		// to 180 repeating over 0.5s; neither reports completion.
		anm.ScalingLoop(1.0f * anm.m_BaseScale, 1.2f * anm.m_BaseScale, DURATION_FAST, iTween.EaseType.easeOutQuad, true);
		anm.RotatingLoop(0.0f, 180.0f, DURATION_MIDDLE, iTween.EaseType.linear, false);
	}


	/// <summary>
	/// テロップ05アニメスタート.
	/// </summary>
	private static void Telop05( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		float	amount		= 1.5f;

		// Moves along x from 1.5 screen widths to minus half a screen width, keeping the base y
		// and z, at linear speed over 2.5s.
		Vector3	tStartPos	= new Vector3( amount * Common.UI.ScreenSize.x	, anm.BasePosition.y, anm.BasePosition.z );
		Vector3 tEndPos		= new Vector3( -Common.UI.ScreenHalf.x	, anm.BasePosition.y, anm.BasePosition.z );

		anm.Moving( tStartPos, tEndPos, DURATION_SUPER_LONG, iTween.EaseType.linear);
	}

	/// <summary>
	/// Wait.
	/// </summary>
	private IEnumerator WaitForSeconds( float _time )
	{
		// Used by Telop03 as a delay; it does not touch m_RunningCount.
		yield return new WaitForSeconds( _time );
	}


	/// <summary>
	/// 上下アニメ01スタート.
	/// </summary>
	private static void UpDown01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Ping-pongs between the base and 0.1 * AmountScale.y above it.
		anm.MovingLoop(anm.BasePosition, new Vector3(anm.BasePosition.x, anm.BasePosition.y + anm.AmountScale.y * DURATION_VERY_FAST, anm.BasePosition.z), 0.5f, iTween.EaseType.easeInOutSine, true);
	}
	
	/// <summary>
	/// 上下アニメ02スタート.
	/// </summary>
	private static void UpDown02( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// A small hop of 0.05 * AmountScale.y above the base and back, repeated as a loop rather
		// than a ping-pong.
		Vector3[] path			= new Vector3[]{
			anm.BasePosition,
			anm.BasePosition - new Vector3(0.0f, -anm.AmountScale.y * 0.05f, 0.0f),
			anm.BasePosition,
		};
		anm.MovingPathLoop(path[0], path, 0.5f, iTween.EaseType.easeInOutCirc, false);
	}

	/// <summary>
	/// 上下アニメ03スタート.
	/// </summary>
	private static void UpDown03( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Same shape as Telop01 with the middle point at 0.3 instead of 0.6 of AmountScale.y.
		Vector3[] path			= new Vector3[]{
			anm.BasePosition - new Vector3(0.0f, -anm.AmountScale.y * DURATION_VERY_FAST, 0.0f),
			anm.BasePosition - new Vector3(0.0f, -anm.AmountScale.y * 0.3f, 0.0f),
			anm.BasePosition,
		};
		anm.MovingPath(path[0], path,0.5f, iTween.EaseType.easeOutBounce );
	}


	/// <summary>
	/// 左右アニメ01スタート.
	/// </summary>
	private static void LeftRight01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Ping-pongs leftward by 0.1 * AmountScale.x over 0.5s.
		anm.MovingLoop(anm.BasePosition, new Vector3(anm.BasePosition.x - anm.AmountScale.x * DURATION_VERY_FAST, anm.BasePosition.y, anm.BasePosition.z), DURATION_MIDDLE, iTween.EaseType.easeInOutSine, true);
	}

	/// <summary>
	/// 光彩アニメ01スタート.
	/// </summary>
	private static void LuminanceBlink01( GameObject _go )
	{
		MenuCommonAnimation anm	= _go.GetComponent<MenuCommonAnimation>();

		if( anm == null )
		{
			return;
		}

		// Same as FadeInOutFast01 but from exactly 0 alpha.
		anm.FadingLoop(0.0f, 1.0f, 0.5f, iTween.EaseType.easeInSine, true);
	}



	/// <summary>
	/// ロゴテロップアニメスタート.
	/// </summary>
	private static void LogoTelopFadeInOut( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}
		
		// The 1.6s becomes the delay of the fade-out below and stays on this instance, so later
		// tweens that honour m_Delay wait 1.6s too.
		tAnm.m_Delay		= MenuCommonAnimation.DURATION_VERY_LONG;

		tAnm.Fading(MenuCommonAnimation.AMOUNT_ONE , MenuCommonAnimation.AMOUNT_ZERO, MenuCommonAnimation.DURATION_MIDDLE, iTween.EaseType.easeOutSine );
	}

	/// <summary>
	/// ロゴテロップ待機アニメスタート.
	/// </summary>
	private static void LogoTelopWaitMiddle( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// A pure 2.5s wait that completes through WaitSimple with no tween.
		tAnm.StartCoroutine( tAnm.WaitSimple(MenuCommonAnimation.DURATION_SUPER_LONG) );
	}


	/// <summary>
	/// 警告アニメスタート.
	/// </summary>
	private static void Warning01( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}

		// Runs the NGUI colour tween between white and red; it registers no completion, so the run
		// stays active until StopTween.
		tAnm.ColoringLoopNGUI( Color.white , Color.red, MenuCommonAnimation.DURATION_MIDDLE, UITweener.Method.EaseIn, true );
	}

	/// <summary>
	/// 警告OFFアニメ.
	/// </summary>
	private static void Warning01OFF( GameObject _go )
	{
		MenuCommonAnimation tAnm	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnm == null )
		{
			return;
		}
		
		// Sets from and to white and completes within the same call, so Update reports completion
		// on the next frame.
		tAnm.ColoringImmediateryNGUI( Color.white  );
	}


	/// <summary>
	/// プレイヤーステータス表示.
	/// </summary>
	private static void PlayerStatusInHD( GameObject _go )
	{
		MenuCommonAnimation tAnimation	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnimation == null )
		{
			return;
		}

		// Moves in from AmountScale.x to the right of the base over 0.2s.
		tAnimation.Moving( tAnimation.m_BasePosition + new Vector3( tAnimation.AmountScale.x, 0.0f, 0.0f ), tAnimation.m_BasePosition, DURATION_FAST, iTween.EaseType.easeInBack );
	}

	/// <summary>
	/// プレイヤーステータス非表示.
	/// </summary>
	private static void PlayerStatusOutHD( GameObject _go )
	{
		MenuCommonAnimation tAnimation	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnimation == null )
		{
			return;
		}

		// Reverse of PlayerStatusInHD: moves out to AmountScale.x right of the base.
		tAnimation.Moving( tAnimation.m_BasePosition, tAnimation.m_BasePosition + new Vector3( tAnimation.AmountScale.x, 0.0f, 0.0f ), DURATION_FAST, iTween.EaseType.easeInBack );
	}

	/// <summary>
	/// プレイヤーステータス即時非表示.
	/// </summary>
	private static void PlayerStatusCloseHD( GameObject _go )
	{
		MenuCommonAnimation tAnimation	= _go.GetComponent<MenuCommonAnimation>();

		if( tAnimation == null )
		{
			return;
		}

		// Same target as PlayerStatusOutHD with time 0.
		tAnimation.Moving( tAnimation.m_BasePosition, tAnimation.m_BasePosition + new Vector3( tAnimation.AmountScale.x, 0.0f, 0.0f ), 0.0f, iTween.EaseType.easeInBack );
	}

	/// <summary>
	/// メダルマインの個別マーク表示.
	/// </summary>
	private static void MedalMineMarkIn( GameObject _go )
	{
		MenuCommonAnimation animation	= _go.GetComponent<MenuCommonAnimation>();

		if( animation == null )
		{
			return;
		}

		// Enters from AmountScale.x to the left of the base, the opposite side from
		// PlayerStatusInHD.
		animation.Moving( animation.m_BasePosition - new Vector3( animation.AmountScale.x, 0.0f, 0.0f ), animation.m_BasePosition, DURATION_FAST, iTween.EaseType.easeInBack );
	}



	// -------------------------------------
	// 行列計算コンポーネント用
	// -------------------------------------

	/// <summary>
	/// 計算用WAIT
	/// </summary>
	private IEnumerator WaitSimple( float _time )
	{
		// The count rises on the first step of the coroutine, which StartCoroutine runs
		// immediately.
		m_RunningCount++;
		
		float tTime	= _time;

		// Counts down by frame time, so it finishes on the first frame after at least _time
		// seconds; with _time at 0 or below it skips the loop but still yields nothing and
		// completes at once.
		while( tTime > 0.0f )
		{
			tTime	-= Time.deltaTime;

			yield return null;
		}

		OnComplete();
	}

	// 拡大縮小.
	private void Scaling( Vector3 _from, Vector3 _to, float _time, iTween.EaseType _ease_type )
	{
		// A zero-time ScaleFrom at _from, then a ScaleTo to _to that honours m_Delay and reports
		// through OnComplete.
		iTween.ScaleFrom(this.gameObject, iTween.Hash("scale", _from, "time", 0.0f));
		iTween.ScaleTo(this.gameObject, iTween.Hash("oncomplete", "OnComplete", "scale", _to, "time", _time, "delay", m_Delay, "easetype", _ease_type));
		
		m_RunningCount++;
	}
	// 拡大縮小.
	private void ScalingLoop( Vector3 _from, Vector3 _to, float _time, iTween.EaseType _ease_type , bool _ping_pong)
	{
		// Like Scaling but looping or ping-ponging with no oncomplete, so this count is never
		// decremented.
		iTween.ScaleFrom(this.gameObject, iTween.Hash("scale", _from, "time", 0.0f));
		iTween.ScaleTo(this.gameObject, iTween.Hash("scale", _to, "time", _time, "delay", m_Delay,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}

	// 回転.
	private void Rotating( float _from, float _to, float _time, iTween.EaseType _ease_type )
	{
		// Rotates about z only; m_Delay is not applied.
		iTween.RotateFrom(this.gameObject, iTween.Hash("z", _from, "time", 0.0f));
		iTween.RotateTo(this.gameObject, iTween.Hash("oncomplete", "OnComplete", "z", _to, "time", _time, "easetype", _ease_type));
		
		m_RunningCount++;
	}
	// 回転.
	private void RotatingLoop( float _from, float _to, float _time, iTween.EaseType _ease_type , bool _ping_pong)
	{
		// Looping z rotation with no oncomplete and no delay.
		iTween.RotateFrom(this.gameObject, iTween.Hash("z", _from, "time", 0.0f));
		iTween.RotateTo(this.gameObject, iTween.Hash("z", _to, "time", _time,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}

	// フェード.
	private void Fading(  float _from, float _to, float _time, iTween.EaseType _ease_type )
	{
		// Sets the alpha straight to _from, unscaled, while the tween runs on _from and _to times
		// m_BaseAlpha. Example: base 0.5, Fading(0.7, 1.0) sets 0.7 at once, then tweens from 0.35
		// to 0.5.
		FadingWidgets(	_from );
		// ValueTo sends each interpolated float to FadingWidgets through the "onupdate" name.
		iTween.ValueTo(this.gameObject, iTween.Hash("onupdate", "FadingWidgets", "oncomplete", "OnComplete", "from", _from * m_BaseAlpha, "to", _to * m_BaseAlpha, "time", _time,"delay", m_Delay, "easetype", _ease_type));
		
		m_RunningCount++;
	}
	// フェード.
	private void FadingLoop(  float _from, float _to, float _time, iTween.EaseType _ease_type, bool _ping_pong )
	{
		// Same as Fading but looping, with no oncomplete.
		FadingWidgets(	_from );
		iTween.ValueTo(this.gameObject, iTween.Hash("onupdate", "FadingWidgets", "from", _from * m_BaseAlpha, "to", _to * m_BaseAlpha, "time", _time,"delay", m_Delay,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}
	// フェードウィジェット(iTweenではこの形にしないと値を渡すことが出来ない）.
	private void FadingWidgets( float _value )
	{
		// A UIPanel in the hierarchy takes precedence, and only its alpha is set; widgets are
		// written only when no panel is found.
		UIPanel tPanel	= this.gameObject.GetComponentInChildren<UIPanel>();

		if( tPanel != null )
		{
			tPanel.alpha	= _value;

			return;
		}

		UIWidget[] tObjList = this.gameObject.GetComponentsInChildren<UIWidget>();

		if( tObjList != null )
		{
			foreach( UIWidget tObj in tObjList )
			{
				tObj.alpha = _value;
			}
		}
	}

	// 移動.
	private void Moving( Vector3 _from, Vector3 _to, float _time, iTween.EaseType _ease_type )
	{
		// "islocal" makes the tween use localPosition, the same space m_BasePosition was captured
		// in.
		iTween.MoveFrom(this.gameObject, iTween.Hash("position", _from, "islocal", true, "time", 0.0f));
		iTween.MoveTo(this.gameObject, iTween.Hash("oncomplete", "OnComplete", "position", _to, "time", _time, "islocal", true, "delay", m_Delay, "easetype", _ease_type));
		
		m_RunningCount++;
	}
	// 移動.
	private void MovingLoop( Vector3 _from, Vector3 _to, float _time, iTween.EaseType _ease_type, bool _ping_pong )
	{
		// Looping move with no m_Delay and no oncomplete; MovingLoopDealy below is the same with
		// the delay.
		iTween.MoveFrom(this.gameObject, iTween.Hash("position", _from, "islocal", true, "time", 0.0f));
		iTween.MoveTo(this.gameObject, iTween.Hash("position", _to, "time", _time, "islocal", true,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}
	// 移動.
	private void MovingLoopDealy( Vector3 _from, Vector3 _to, float _time, iTween.EaseType _ease_type, bool _ping_pong )
	{
		iTween.MoveFrom(this.gameObject, iTween.Hash("position", _from, "islocal", true, "time", 0.0f));
		iTween.MoveTo(this.gameObject, iTween.Hash("position", _to, "time", _time, "islocal", true, "delay", m_Delay,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}

	// 経路移動.
	private void MovingPath( Vector3 _from, Vector3[] _to, float _time, iTween.EaseType _ease_type )
	{
		// With "movetopath" false, iTween builds no extra leg from the current position to the
		// path start; the zero-time MoveFrom sets that start.
		iTween.MoveFrom(this.gameObject, iTween.Hash("position", _from, "islocal", true,  "time", 0.0f));
		iTween.MoveTo(this.gameObject, iTween.Hash("oncomplete", "OnComplete", "path", _to, "time", _time, "islocal", true, "movetopath", false, "easetype", _ease_type));
		
		m_RunningCount++;
	}
	
	// 経路移動.
	private void MovingPathLoop( Vector3 _from, Vector3[] _to, float _time, iTween.EaseType _ease_type, bool _ping_pong )
	{
		iTween.MoveFrom(this.gameObject, iTween.Hash("position", _from, "islocal", true,  "time", 0.0f));
		// Looping path move with no oncomplete and no delay.
		iTween.MoveTo(this.gameObject, iTween.Hash("path", _to, "time", _time, "islocal", true, "movetopath", false,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}

	// 色変化.
	private void Coloring(  Color _from, Color _to, float _time, iTween.EaseType _ease_type )
	{
		// iTween colour tween that honours m_Delay and completes through OnComplete.
		iTween.ColorFrom(this.gameObject, iTween.Hash("color", _from, "time", 0.0f));
		iTween.ColorTo(this.gameObject, iTween.Hash("oncomplete", "OnComplete", "color", _to, "time", _time,"delay", m_Delay, "easetype", _ease_type));
		
		m_RunningCount++;
	}

	// 色変化.
	private void ColoringLoop(  Color _from, Color _to, float _time, iTween.EaseType _ease_type, bool _ping_pong )
	{
		iTween.ColorFrom(this.gameObject, iTween.Hash("color", _from, "time", 0.0f));
		// Looping colour tween that forwards updates by the "ColoringWidgets" message with this
		// GameObject as the parameter.
		iTween.ColorTo(this.gameObject, iTween.Hash("onupdate", "ColoringWidgets",  "onupdateparams", this.gameObject, "color", _to, "time", _time, "delay", m_Delay,
			"looptype", _ping_pong ? iTween.LoopType.pingPong : iTween.LoopType.loop,
			"easetype", _ease_type));
		
		m_RunningCount++;
	}

	
	// 色変化NGUI用のやつだよ.
	private void ColoringImmediateryNGUI(  Color _from )
	{
		// Obtains the TweenColorChild through GameManager.AddComponentNoDuplication and keeps it
		// disabled, so only the colour values are applied.
		TweenColorChild tAnimation			= GameManager.AddComponentNoDuplication<TweenColorChild>(gameObject);

		tAnimation.enabled			= false;

		tAnimation.from				= _from;

		tAnimation.to				= _from;

		tAnimation.Reset();

		// Increment and immediate OnComplete keep the count balanced and flag completion in the
		// same call.
		m_RunningCount++;

		OnComplete();
	}

	// 色変化NGUI用のやつだよ.
	private void ColoringLoopNGUI(  Color _from, Color _to, float _time, UITweener.Method _ease_type, bool _ping_pong )
	{
		TweenColorChild tAnimation			= GameManager.AddComponentNoDuplication<TweenColorChild>(gameObject);

		// Disabled while its fields are configured, then Reset, and enabled with zero delay at the
		// end; StopTween disables it again.
		tAnimation.enabled			= false;

		tAnimation.from				= _from;
		tAnimation.to				= _to;
		
		tAnimation.duration			= _time;
		tAnimation.method			= _ease_type;
		tAnimation.style			= _ping_pong ? UITweener.Style.PingPong : UITweener.Style.Loop;
		
		tAnimation.Reset();
		tAnimation.delay			= 0.0f;
		tAnimation.enabled			= true;

		m_RunningCount++;
	}

	
	// -------------------------------------.
	// 汎用的な実行コンポーネント用.
	// -------------------------------------.
	private void Waiting(float _time)
	{
		// Hands timing to a MenuCommonAnimationWaiting component, naming this class's OnComplete
		// as its completion method.
		MenuCommonAnimationWaiting tAnimation		= GameManager.AddComponentNoDuplication<MenuCommonAnimationWaiting>(gameObject);
		
		tAnimation.LimitTime						= _time;
		tAnimation.OnCompleteFunc					= "OnComplete";

		m_RunningCount++;
	}
}
