/*
 * Runs a 100-cell prize roulette. Setup turns the component list into cell spans
 * (CreateRouletteTarget), builds their sprites (BuildRoulette) and primes a StopInfo. Play then
 * runs _Play on a Coroutiner that Update pumps: it waits on the optional delegates, shows the
 * fairy-coin panel and START button, and waits for OnButtonClick. Spending coins in that window
 * widens expanding spans through ExpandRouletteTarget. The stop angle is then fixed, the arrow
 * spins through MenuSpin with follow-up slides driven by OnArrowSpinEnd until IsArrowStop, and the
 * chosen type is reported. Setup must run before Play; both share TargetPosList, m_stop_info and
 * m_roulette_state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class CommonRoulette : MonoBehaviour
{
	/// <summary>
	/// Every cell index runs 0..99. DEGREE_PER_ONE is 360/100, so cell 25 starts at 90 degrees.
	/// </summary>
	private const int HIT_TARGET_NUM = 100;	// 当たりマス数の定数.
	private const float DEGREE_PER_ONE = 3.6f; // 1コマ当たりの角度.

	///////////////////////////////////////////////////////////////////////
	private string m_yes_no_win_name = "YesNoWindow";
	private string m_fairy_coin_name = "FairyCoin";

	[SerializeField]
	private GameObject m_roulette_go = null;		// ルーレット親オブジェクト.
	[SerializeField]
	private GameObject RouletteBase = null;			// ルーレットベースオブジェクト.
	[SerializeField]
	private GameObject RouletteFairyCoin = null;	// 妖精コインオブジェクト.
	[SerializeField]
	private float m_fairy_coin_y;					// 妖精コイン座標y.
	[SerializeField]
	private UIPanel m_PanelBlack = null;

	[SerializeField]
	private GameObject RouletteStartButton = null;	// STARTボタンオブジェクト.
	[SerializeField]
	private AnimationCurve m_startbutton_anime;		// STARTボタンアニメーションカーブ.

	/// <summary>
	/// Both arrays run parallel to TargetPosList. Entries stay null for the base span and for
	/// disabled spans, which BuildRoulette skips.
	/// </summary>
	private GameObject[] m_roulette_obj = null;			// ルーレットマスオブジェクト.
	private GameObject[] m_roulette_mask_obj = null;	// ルーレットマスの光オブジェクト.
	/// <summary>
	/// Three clones made in Setup that trail and fade behind the arrow. The first OnArrowSpinEnd
	/// destroys them, so they only show during the main spin.
	/// </summary>
	private GameObject[] m_blur_arrow_obj = null;		// ルーレットのブレしてる矢印オブジェクト.

	[SerializeField]
	private AnimationCurve m_spin_curve;	// ルーレット稼動アニメーションカーブ.
	[SerializeField]
	private AnimationCurve m_slide_curve;	// ルーレット止める時アニメーションカーブ.
	[SerializeField]
	private AnimationCurve m_last_curve;	// ルーレット完全に止める時アニメーションカーブ.
	[SerializeField]
	private AnimationCurve m_fake_curve;	// ルーレット止める演出カーブ.
	[SerializeField]
	private AnimationCurve m_smooth_curve;	// ルーレットスムーズ演出カーブ.
	[SerializeField]
	private float m_spin_speed = 0.0028f;	// ルーレット稼動アニメーションスピード.
	/// <summary>
	/// Degrees per slide step. 7 degrees is just under two cells (7/3.6 ≈ 1.94).
	/// </summary>
	[SerializeField]
	private float m_slide_rot = 7f;			// ルーレット１コマ回転角度.
	[SerializeField]
	private float m_slide_duration = 0.45f;	// ルーレット１コマ回転時間.
	[SerializeField]
	private float m_slide_duration_last = 1.5f;// ルーレット１コマ回転時間(最終段階).
	[SerializeField]
	private float m_smooth_duration_add = 2f;	// ルーレットスムーズ演出時間加算タイム.
	[SerializeField]
	private float m_slide_delay = 0.25f;	// ルーレット回転開始ディレイ.
	[SerializeField]
	private float m_slide_delay_last = 0.75f;// ルーレット回転開始ディレイ(最終段階).
	/// <summary>
	/// Picked in PlayArrowSpin from min..max inclusive, and forced to 0 for Smooth stops.
	/// </summary>
	private int m_slide_num;				// ルーレットコマ数.
	/// <summary>
	/// Counts OnArrowSpinEnd calls. IsArrowStop needs it to pass m_slide_num.
	/// </summary>
	private int m_slide_count;				// カウンター.
	[SerializeField]
	private int m_slide_num_min = 2;		// ルーレットコマ数最小.
	[SerializeField]
	private int m_slide_num_max = 4;		// ルーレットコマ数最大.
	/// <summary>
	/// Full backward turns in the main spin. Smooth stops add 0 or 1 to this field in place, so
	/// later plays keep any added turn.
	/// </summary>
	[SerializeField]
	private int m_spin_num = 3;				// スピン回数.
	private ArrowStopType m_stop_type;		// ストップタイプ.
	[SerializeField]
	private float m_blur_rot_param = 1.0f;	// ブレ矢印回転追従値.
	[SerializeField]
	private float m_blur_alpha_param = 0.1f;// ブレ矢印透明度追従値.
	/// <summary>
	/// Degrees of arrow travel between tick sounds during the spin.
	/// </summary>
	[SerializeField]
	private float m_se_threshold = 30f;		// SE音閾値.

	// スピン用スクリプト.
	private MenuSpin m_spin = null;

	// コインデータ構造体.
	private struct EXLIST
	{
		public int v;
		public int type;
		public bool is_expand;
	}

	// ルーレットコンポーネントクラス.
	public class RouletteComponent
	{
		public RouletteComponent(){}
		/// <summary>
		/// Parameters map in order to type, hit_rate (cells out of 100), is_expand_use_coin,
		/// is_base, telop_id, color and has_mask. hit_rate is ignored for the base, which always
		/// spans all 100 cells.
		/// </summary>
		public RouletteComponent( int _t, int _s, bool _w, bool _b, int _i, TargetColor _color, bool _mask = false)
		{
			type = _t;
			hit_rate = _s;
			is_expand_use_coin = _w;
			is_base = _b;
			telop_id = _i;
			color = _color;
			has_mask = _mask;
		}
		public int type;
		public int hit_rate;
		public bool is_expand_use_coin;
		public bool is_base;
		public int telop_id;
		public TargetColor color;
		public bool has_mask;
	}

	// ルーレット情報クラス.
	public class RouletteTarget
	{
		public RouletteTarget(){}
		// コピーコンストラクタ
		public RouletteTarget( RouletteTarget _base ){
			type = _base.type;
			start_block = _base.start_block;
			width_block = _base.width_block;
			is_base = _base.is_base;
			is_enable = _base.is_enable;
			color = _base.color;
			has_mask = _base.has_mask;
		}
		public RouletteTarget( int _t, int _s, int _w, bool _b, TargetColor _color, bool _mask = false)
		{
			type = _t;
			start_block = _s;
			width_block = _w;
			is_base = _b;
			is_enable = true;
			color = _color;
			has_mask = _mask;
		}
		public float start_angle {
			// start_block 10 gives 36 degrees; width_block 5 gives 18 degrees.
			get{ return start_block * DEGREE_PER_ONE; }
		}
		public float width_angle {
			get{ return width_block * DEGREE_PER_ONE; }
		}
		public int type;
		public int start_block;
		public int width_block;
		public bool is_base;
		public bool is_enable;
		public TargetColor color;
		public bool has_mask;
	}

	// 当たり情報作成用クラス.
	private class HitTargetItem
	{
		public int type;
		public int trg_num;
		public int minim_size;	// 当たりで出せる最低数.
		public TargetColor color;
		public bool has_mask;
	}

	// ルーレットステージ管理
	private enum RouletteState
	{
		Ready,
		WaitTouch,
		Rotate,
		Stop,
	}
	private RouletteState m_roulette_state = RouletteState.Ready;

	// 矢印停止演出ステージ管理.
	private enum ArrowStopType
	{
		Normal,
		Delay,
		Back,
		Smooth,
	}

	/// <summary>
	/// Decides the stop angle. Priority is a fixed block, then the per-coin-type list, then the
	/// single m_target_type, then a random cell.
	/// </summary>
	public class StopInfo
	{
		/// <summary>
		/// Values index m_target_type_list, and Num (3) sizes it, so a caller-supplied list needs
		/// at least three entries.
		/// </summary>
		public enum FairyCoinUseType
		{
			None,
			Use3,
			Use5,
			Num,
		};
		public FairyCoinUseType m_fairy_coin_use_type = FairyCoinUseType.None;
		public float TargetRad {
			get;
			private set;
		}

		public int m_target_block	= -1;
		public int m_target_type	= -1;
		public int m_target_base_type;
		public int[] m_target_type_list;
		public RouletteTarget[] m_target_info_list;

		public StopInfo()
		{
			Initialize();
		}

		/// <summary>
		/// m_target_type is left untouched here, so a TargetType set earlier survives Setup.
		/// </summary>
		public void Initialize()
		{
			m_fairy_coin_use_type = FairyCoinUseType.None;
			m_target_block	= -1;
			m_target_type_list = new int[(int)StopInfo.FairyCoinUseType.Num];
			for( int i=0; i<m_target_type_list.Length; ++i ){
				m_target_type_list[i] = -1;
			}
		}

		/// <summary>
		/// When m_target_type_list is non-null, the m_target_type branch is skipped even if the
		/// list entry is -1; a random cell is used instead. With the list {-1,2,5} and Use3, the
		/// arrow targets type 2. TargetRad holds degrees: block 25 gives 90.
		/// </summary>
		public void CalcTargetRad()
		{
			int block = -1;
			if( m_target_block  >= 0 ) {
				block = m_target_block;
				Debug.Log("[StopInfo]Decide by m_target_block : "+block.ToString());
			} else if( m_target_type_list != null ) {
				Debug.Log("DecideTargetRadByTargetType::BGN");
				int b = DecideTargetRadByTargetType( m_target_type_list[(int)m_fairy_coin_use_type] );
				if( b >= 0 ) {
					block = b;
					Debug.Log("[StopInfo]Decide by m_target_type_list : "+block.ToString());
				}
			} else if( m_target_type >= 0 ) {
				Debug.Log("DecideTargetRadByTargetType::BGN");
				block = DecideTargetRadByTargetType( m_target_type );
				Debug.Log("[StopInfo]Decide by m_target_type : "+block.ToString());
			}

			if( block < 0 ) {
				block = UnityEngine.Random.Range( 0, HIT_TARGET_NUM );
				Debug.Log("[StopInfo]Decide by Random : "+block.ToString());
			}

			// Subtracts 100 while the block is above 100.
			for( ; block > HIT_TARGET_NUM; block -= HIT_TARGET_NUM ) {
			}
			TargetRad = block*DEGREE_PER_ONE;
		}

		/// <summary>
		/// Paints a 100-cell map with the base type and then every span, so later spans overwrite
		/// earlier ones. It walks forward, wrapping, from a random cell to the first cell of _type
		/// (b), finds the first non-matching cell after it (e), and picks a random cell in [b, e).
		/// Example: type 2 on cells 40-44 with a random start at 70 walks 70..99, 0..40, giving
		/// b=40, e=45 and a result in 40..44. Returns -1 when the type is absent.
		/// </summary>
		private int DecideTargetRadByTargetType( int _type )
		{
			if( _type < 0 ) {
				return -1;
			}
			if( m_target_info_list == null ) {
				return -1;
			}
			int[] block 	= new int[HIT_TARGET_NUM];
			for( int i=0; i<HIT_TARGET_NUM; ++i ) {
				block[i] = m_target_base_type;
			}
			for( int i=0; i<m_target_info_list.Length; ++i ) {
				RouletteTarget info = m_target_info_list[i];
				for( int j=0; j<info.width_block; ++j ) {
					block[ CommonRoulette.INDEX_LIMIT( info.start_block+j ) ] = info.type;
				}
			}
			bool sw = false;
			// Because the walk starts at a random cell, a type with several runs gets the first
			// run at or after that cell.
			int b = UnityEngine.Random.Range( 0, HIT_TARGET_NUM );	// ブロックをランダムで指定
			for( int i=0; i<HIT_TARGET_NUM; ++i ) {
				if( block[CommonRoulette.INDEX_LIMIT(b)] == _type ) {	// タイプ一致した
					sw = true;
					break;
				}
				b = (b+1)%HIT_TARGET_NUM;
			}
			if( sw == false ) {
				return -1;	// 見つからなかった
			}

			// タイプが一致しているブロックの幅を算出.
			int e = b;
			for( int i=0; i<HIT_TARGET_NUM; ++i ) {
				if( block[CommonRoulette.INDEX_LIMIT(e)] != _type ) {	// タイプが一致しない時ブレーク.
					break;
				}
				e = (e+1)%HIT_TARGET_NUM;
			}

			// タイプが一致しているブロック内の矢印位置を決める.
			int r_b = UnityEngine.Random.Range( b, e );
			// Moves r_b forward to a cell of the requested type if the random pick landed outside
			// the run.
			for( int i=0; i<HIT_TARGET_NUM; ++i ) {
				if( block[CommonRoulette.INDEX_LIMIT(r_b)] == _type ) {		// パラメータの範囲内になっている
					break;
				}
				r_b = (r_b+1)%HIT_TARGET_NUM;
			}
			return r_b;
		}
	}

	///////////////////////////////////////////////////////////////////////

	// 抽選マスコンポーネント
	public RouletteComponent[] Components {
		// Assigning this does not rebuild anything; Setup reads it.
		get { return m_compnent_list; }
		set { m_compnent_list = value; }
	}
	private RouletteComponent[] m_compnent_list;

	// 抽選マス情報.
	private RouletteTarget[] TargetPosList {
		// The current layout. Index 0 is the base span, because CreateRouletteTarget adds it
		// first; the rest follow in ascending start_block. ExpandRouletteTarget edits it in place.
		get { return m_target_pos_list; }
		set { m_target_pos_list = value; }
	}
	private RouletteTarget[] m_target_pos_list;
	/// <summary>
	/// Snapshot of the unexpanded layout, taken at the first expansion and cleared by Setup, so
	/// each expansion restarts from the original spans.
	/// </summary>
	private RouletteTarget[] TargetPosListBase {
		get { return m_target_pos_list_base; }
		set { m_target_pos_list_base = value; }
	}
	private RouletteTarget[] m_target_pos_list_base;
	private StopInfo m_stop_info = new StopInfo();
	/// <summary>
	/// Fallback stop type, used only when no fixed block and no type list are set.
	/// </summary>
	public int TargetType {
		get { return m_stop_info.m_target_type; }
		set { m_stop_info.m_target_type = value; }
	}
	/// <summary>
	/// Type of the base component, recorded by CreateRouletteTarget. Cells not covered by any span
	/// count as this type.
	/// </summary>
	private int m_target_base_type;

	// 矢印の結果.
	private int m_result;
	public int Result {
		get { return m_result; }
	}
	public StopInfo.FairyCoinUseType FairyCoinType {
		get { return m_stop_info.m_fairy_coin_use_type; }
	}

	// コルーチン.
	private Coroutiner m_coroutine = null;

	void Awake()
	{
		m_coroutine = new Coroutiner();
		m_spin = GameManager.AddComponentNoDuplication<MenuSpin>(m_roulette_go);
		if(RouletteFairyCoin){
			RouletteFairyCoin.SetActive(false);
		}
		//	テーブル初期化
		Components = new RouletteComponent[]{
			new RouletteComponent( 0, HIT_TARGET_NUM, false, true, 0, TargetColor.Blue, false ),
		};
	}

	void OnDestroy()
	{
		// Releases the yes/no window resource that Setup loads.
		MenuResourceManager.RemoveResource(m_yes_no_win_name);
		m_coroutine.AbortAll();
	}

	void Update () {
		m_coroutine.MoveNext();
	}

	/// <summary>
	/// Wraps an index into 0..99, for example -1 → 99 and 105 → 5. It is only correct for inputs of
	/// -100 or more.
	/// </summary>
	private static int INDEX_LIMIT( int _index ) { return (_index+HIT_TARGET_NUM)%HIT_TARGET_NUM; }

	//	ルーレットの色番号.
	public enum TargetColor
	{
		Blue,
		Beige,
		Yellow,
		Pink,
		LightBlue,
	}

    /**
     * ルーレットをセットアップする.
     * @param _components : ルーレットコンポーネント.
     *               先頭に設置するステータスを設定する.
     *               後ろに行くほど優先順位が上がる.
     * @param _targ : 負の場合はランダムに決まる. 0〜100を入れると矢印の位置固定になる
     */
    public void Setup( RouletteComponent[] _components=null, int _targ = -1, string _fairy_msg_id = null, int[] _stop_type_list = null)
	{
		// Cleared first so ExpandRouletteTarget snapshots the new layout instead of restoring the
		// previous one.
		TargetPosListBase = null;

		// Passing null keeps the previous Components, or the Awake default.
		if( _components != null ) {
			Components = _components;
		}

		//	衝突判定用テーブル作成
		RouletteTarget[] target_pos_list = CreateRouletteTarget(Components);
		// When creation fails (no base, or over 100 cells), the previous TargetPosList stays in
		// use.
		if( target_pos_list != null )
		{
			TargetPosList = target_pos_list;
		}
		// Runs on Unity's scheduler. Everything up to its first yield, meaning the new sprites, is
		// built before the next line.
		StartCoroutine(BuildRoulette());

		// The fresh type list from Initialize is then replaced by _stop_type_list, which may be
		// null; CalcTargetRad then skips that branch.
		m_stop_info.Initialize();
		m_stop_info.m_target_block		= _targ;
		m_stop_info.m_target_info_list	= TargetPosList;
		m_stop_info.m_target_type_list	= _stop_type_list;
		m_stop_info.m_target_base_type	= m_target_base_type;

		// 角度をリセットしておく
		m_roulette_go.transform.localRotation = new Quaternion();

		// ブレブレ矢印用意
		m_blur_arrow_obj = new GameObject[3];
		// Each clone starts hidden at alpha 0, with its sprite depth 1, 2 or 3 below the arrow so
		// the trail draws behind it.
		for(int i=0; i<3; i++){
			m_blur_arrow_obj[i] = Instantiate( m_roulette_go ) as GameObject;
			m_blur_arrow_obj[i].transform.parent = m_roulette_go.transform.parent;
			m_blur_arrow_obj[i].transform.localPosition = m_roulette_go.transform.localPosition;
			m_blur_arrow_obj[i].transform.localRotation = m_roulette_go.transform.localRotation;
			m_blur_arrow_obj[i].transform.localScale = m_roulette_go.transform.localScale;
			UIPanel panel = m_blur_arrow_obj[i].GetComponent<UIPanel>();
			if(panel){
				DestroyImmediate(panel);
			}
			UISprite sprite = m_blur_arrow_obj[i].GetComponentInChildren<UISprite>();
			if(sprite){
				sprite.color = new Color( sprite.color.r, sprite.color.g, sprite.color.b, 0f );
				sprite.depth = sprite.depth - i - 1;
			}
			m_blur_arrow_obj[i].SetActive(false);
		}

		// Removed again in OnDestroy.
		MenuResourceManager.LoadResource(m_yes_no_win_name, 0);

		if( m_roulette_setup_dlg != null ) {
			m_roulette_setup_dlg();
		}
	}

	/// <summary>
	/// Lets callers fire the result delegate outside _Play, with m_result or any value.
	/// </summary>
	public void ResultDelegateForce( bool _is_end )
	{
		ResultDelegateForce( m_result, _is_end );
	}
	public void ResultDelegateForce( int _result, bool _is_end )
	{
		if( m_roulette_result_dlg != null ) {
			m_roulette_result_dlg( _result, _is_end );
		}
	}

	/// <summary>
	/// Indexed by the fairy-coin use type, so it needs at least three entries. Calling it in the
	/// pre-start delegate still counts, because CalcTargetRad runs afterwards.
	/// </summary>
	public void SetTargetTypeList( int[] _trg_type_list )
	{
		m_stop_info.m_target_type_list = _trg_type_list;
	}

	/// <summary>
	/// Once set, stays set. ShowFairyCoin passes the text id to every coin button.
	/// </summary>
	private bool m_disableFairyButton		= false;
	private string m_disableFairyButtonTextId = "fairy_less_coin";
	public void SetDisableFairyButton( string _text_id )
	{
		m_disableFairyButton		= true;
		m_disableFairyButtonTextId	= _text_id;
	}

	public void Play()
	{
		// OnAborted is handed to the Coroutiner together with the routine.
		m_coroutine.Start(_Play(), OnAborted);
	}

	public void Abort()
	{
		m_coroutine.AbortAll();
	}

	private IEnumerator _Play()
	{
		MenuResourceManager.LoadResource(m_fairy_coin_name, 0);
		// Polls once per frame until the coin resource is loaded.
		while(!MenuResourceManager.IsLoadedResource(m_fairy_coin_name)){ yield return null; }
		GameObject fairy_coin = MenuResourceManager.CreateGameObject(m_fairy_coin_name);
		if(fairy_coin){
			fairy_coin.transform.parent = RouletteFairyCoin.transform;
			fairy_coin.transform.localPosition = Vector3.zero;
			fairy_coin.transform.localScale    = Vector3.one;
			MenuFairyCoin coin = fairy_coin.GetComponent<MenuFairyCoin>();
			if(coin){
				coin.Pos = new Vector3(320,m_fairy_coin_y,0);
			}
		}
		// The resource is released once the instance exists. The panel stays hidden until
		// ShowFairyCoin.
		MenuResourceManager.RemoveResource(m_fairy_coin_name);
		if(RouletteFairyCoin){
			RouletteFairyCoin.SetActive(false);
		}

        // Wait pattern used for every delegate below: raise the static flag, hand the delegate a
        // callback that clears it, and poll each frame. A delegate that calls back at once lets
        // the loop end immediately.
        is_wait_flag = false;
        if (m_roulette_show_dlg != null)
        {
            is_wait_flag = true;
            m_roulette_show_dlg(() => {
                is_wait_flag = false;
            });
        }
        while (is_wait_flag)
        {
            yield return null;
        }

        ShowFairyCoin();
		yield return m_coroutine.StartWaitForSeconds(0.2f);
		ShowStartButton();

		// Remembers the caller's UI-control state; it is restored after the spin only if it was
		// disabled.
		bool is_ui_enable = GameManager.IsEnableUIControl();
		GameManager.EnableUIControl();
		m_roulette_state = RouletteState.WaitTouch;
		// Ends when OnButtonClick moves the state to Rotate.
		while(m_roulette_state == RouletteState.WaitTouch) { yield return null; }

		HideStartButton();
		// Turns off coin button colliders so coins can't be spent after START.
		SetEnableCollisionFairyCoin(false);
		Debug.Log("!!!!!!! 確認ログ[No.00] !!!!!!");

        is_wait_flag = false;
        if (m_roulette_pre_start_dlg != null)
        {
            is_wait_flag = true;
            m_roulette_pre_start_dlg(() =>
            {
                Debug.Log("!!!!!!! タッチ完了 !!!!!!");
                is_wait_flag = false;
            });
        }
        while (is_wait_flag) { yield return null; }

        Debug.Log("!!!!!!! ルーレットPreStart待ち終了 !!!!!!");

        // Computed after the pre-start delegate and after any coin press, so both the coin type
        // and late list changes are taken into account.
        m_stop_info.CalcTargetRad();
		Debug.Log("!!!!!!! CalcTargetRad終了 !!!!!!");

		// Read from TargetPosList, which coin expansion may have widened.
		m_result = CheckHitRoulette( m_stop_info.TargetRad );
		if( m_stop_info.m_target_type_list != null ) {
			int ttype = m_stop_info.m_target_type_list[(int)m_stop_info.m_fairy_coin_use_type];
			// When a requested type is set for this coin type, the reported result is forced to it
			// even if the angle lands elsewhere.
			if( ttype >= 0 && m_result != ttype ) {
				Debug.LogError("!!!Different Stop Type, "+ttype.ToString()+" -> "+m_result.ToString());
				m_result = ttype;
			}
		}

		Debug.Log("!!!!!!! 確認ログ[No.01] !!!!!!");
		HideFairyCoin();

		is_wait_flag = false;
		if( m_roulette_start_dlg != null ) {
			is_wait_flag = true;
			Debug.Log("!!!!!!! ルーレットm_roulette_start_dlgデリゲート実行 !!!!!!");
			m_roulette_start_dlg(() => {
				is_wait_flag = false;
			});
		}
		while( is_wait_flag ) { yield return null; }
		Debug.Log("!!!!!!! ルーレットm_roulette_start_dlg待ち終了 !!!!!!");

		PlayArrowSpin();

		float tmp_rot_z	= 0;
		float se_play_tarm = 0;
		m_roulette_state = RouletteState.Rotate;
		// MenuSpin has m_self_update off, so this loop drives it. After IsArrowStop it waits
		// m_slide_delay_last, runs the body once more, and then exits.
		while(m_roulette_state != RouletteState.Stop){
			m_spin.UpdateRot();
			if(IsArrowStop()){
				m_roulette_state = RouletteState.Stop;
				yield return m_coroutine.StartWaitForSeconds( m_slide_delay_last );
			}

			float rot_z = m_roulette_go.transform.localRotation.eulerAngles.z;
			// Frame-to-frame travel. Going from 350 to 10 degrees gives 340, which is folded to
			// |340-360| = 20.
			float diff = Mathf.Abs( rot_z - tmp_rot_z );
			if(diff >= 180){
				diff = Mathf.Abs(diff - 360);	// 360度超えた時用.
			}
			// Null after the first OnArrowSpinEnd, so the trail and tick sounds stop when the main
			// spin ends.
			if(m_blur_arrow_obj != null){
				for(int i=0; i<m_blur_arrow_obj.Length; i++){
					// With diff 20, three clones and param 1, the clones sit at +6.7, +13.3 and
					// +20 degrees.
					float blur_rot_z = rot_z + diff*(i+1)/m_blur_arrow_obj.Length * m_blur_rot_param;
					m_blur_arrow_obj[i].transform.localRotation = Quaternion.Euler(0,0,blur_rot_z);
					// Faster spins make a brighter trail: diff 20 with param 0.1 gives alphas 1.2,
					// 1.0 and 0.8 for i = 0, 1, 2.
					float blur_alpha = (0.6f - i*0.1f) * diff * m_blur_alpha_param;
					UISprite sprite = m_blur_arrow_obj[i].GetComponentInChildren<UISprite>();
					sprite.color = new Color( sprite.color.r, sprite.color.g, sprite.color.b, blur_alpha );

				}
				tmp_rot_z = rot_z;
				se_play_tarm += diff;
				// At most one tick per frame. Travel of 75 with threshold 30 plays one tick and
				// keeps 15.
				if( se_play_tarm > m_se_threshold ) {
					SoundManager.Play( SND_TYP.SE, SND_NAME.SE1_30100_TICK, 1.0f );
					for( ; se_play_tarm > m_se_threshold; ) {
						se_play_tarm -= m_se_threshold;
					}
				}
			}

			yield return null;
		}

		if(is_ui_enable == false){
			GameManager.DisableUIControl();
		}

		is_wait_flag = false;
		if( m_roulette_stop_dlg != null ) {
			is_wait_flag = true;
			m_roulette_stop_dlg(()=>{
				is_wait_flag = false;
			}, m_result);
		}
		while( is_wait_flag ) { yield return null; }

		is_wait_flag = false;
		if( m_roulette_hide_dlg != null ) {
			is_wait_flag = true;
			m_roulette_hide_dlg(()=>{
				is_wait_flag = false;
			});
		}
		while( is_wait_flag ) { yield return null; }

		// Removes the segment and mask sprites built by BuildRoulette before the final result
		// callback.
		foreach(GameObject obj in m_roulette_obj){
			if(obj == null){
				continue;
			}
			DestroyImmediate(obj);
		}
		m_roulette_obj = null;
		foreach(GameObject obj in m_roulette_mask_obj){
			if(obj == null){
				continue;
			}
			DestroyImmediate(obj);
		}
		m_roulette_mask_obj = null;
		if(m_blur_arrow_obj != null){
			foreach(GameObject obj in m_blur_arrow_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			m_blur_arrow_obj = null;
		}
		Destroy(fairy_coin);

		// Always sent with true at the end of a full play.
		if( m_roulette_result_dlg != null ) {
			m_roulette_result_dlg( m_result, true );
		}
	}

    /**
     * ルーレットの３つスキルで当たりマスが固定の物を作成する.
     */
    private static bool is_wait_flag = false;
    /// <summary>
    /// Lays out the wheel. The first base component becomes a 0..99 span. Then the non-base type
    /// with the most unplaced cells (ties keep the earlier one) repeatedly gets one random free
    /// cell, plus up to trg_num/2 - 1 extra cells grown leftward (wrapping at 0) and then rightward
    /// until an occupied cell blocks. Finally, consecutive equal-type cells merge into spans.
    /// </summary>
    private RouletteTarget[] CreateRouletteTarget( RouletteComponent[] _components )
    {
        if (_components == null)
        {
			return null;
		}

		//	ベースを先に登録しておく
		List<RouletteTarget> target_list = new List<RouletteTarget>();
		RouletteComponent base_comp = null;
		foreach(RouletteComponent c in _components)
		{
			if( c.is_base ) {
				// A second base logs an error and ends the scan, so only the first base is
				// recorded.
				if( base_comp != null ) {
					Debug.LogError("### ルーレットに２つ以上ベース指定がされています.");
					break;
				}
				target_list.Add( new RouletteTarget( c.type, 0, HIT_TARGET_NUM, true, c.color, c.has_mask ) );
				base_comp = c;
				m_target_base_type = c.type;
			}
		}
		// ベースが登録されていない場合はエラー.
		if( base_comp == null ) {
			Debug.LogError("### ルーレットにベースが指定されていません.");
			return null;
		}
		
        // 抽選処理用のルーレット作成.
        HitTargetItem[] target = new HitTargetItem[_components.Length-1];
        int max_num = 0;
        int idx = 0;
        foreach (RouletteComponent c in _components)
        {
			if(c.is_base){
				continue;
			}
			target[idx] = new HitTargetItem();
            target[idx].type	= c.type;
            target[idx].trg_num	= c.hit_rate;
            target[idx].color	= c.color;
			target[idx].has_mask = c.has_mask;
            max_num += target[idx].trg_num;
            idx++;
        }

        //	HIT_TARGET_NUMを超えてはいけない
        if (max_num > HIT_TARGET_NUM) {
            Debug.LogError("### コマ数が上限超えました. ");
            return null;
        }

        // ルーレットの当たり作成.
        HitTargetItem[] m_target = new HitTargetItem[HIT_TARGET_NUM];
        // Each pass places at least one cell. The loop ends once every item is placed, or when no
        // free cell remains.
        for (; ; ){
            HitTargetItem item = null;
            foreach( HitTargetItem i in target ){
                if (i.trg_num <= 0) continue;											// 当たりなし
                if (item == null)	item = i;											// 初見なら設定
                else if (item.trg_num < i.trg_num) item = i;			// 数値が大きい方を選択
            }

			// 見つからなかった場合はぬける.
			if( item == null ) {
				break;
			}

			//　空いているテーブルを探す.
			int idxCount = 0;
			int[] rest_table = new int[HIT_TARGET_NUM];
			for (int j = 0; j < HIT_TARGET_NUM; j++) {
				HitTargetItem v = m_target[j];
				if (v == null) {
					rest_table[idxCount++] = j;
				}
			}

			//　空いているテーブルがない場合はぬける.
			if (idxCount == 0) break;
			int tabPoint = rest_table[UnityEngine.Random.Range(0, idxCount)];
			m_target[tabPoint] = new HitTargetItem();
            m_target[tabPoint].type		= item.type;
			m_target[tabPoint].color	= item.color;
			m_target[tabPoint].has_mask = item.has_mask;
            item.trg_num--;
            if (item.trg_num <= 0) continue;

			// 前後にも分割して配置.
            int randA = UnityEngine.Random.Range(0, item.trg_num / 2);
			int point = tabPoint - 1;
            for (; randA > 0; )
            {
                if (point < 0) point = HIT_TARGET_NUM - 1;
                if (m_target[point] != null) break;
                m_target[point] = new HitTargetItem();
                m_target[point].type    = item.type;
				m_target[point].color   = item.color;
				m_target[point].has_mask = item.has_mask;
                randA--; item.trg_num--;
                point--;
            }

            point = tabPoint + 1;
            for (; randA > 0; )
            {
                if (point >= HIT_TARGET_NUM) point = 0;
                if (m_target[point] != null) break;
                m_target[point] = new HitTargetItem();
                m_target[point].type    = item.type;
				m_target[point].color   = item.color;
				m_target[point].has_mask = item.has_mask;
                randA--; item.trg_num--;
                point++;
            }
        }

		// Cells 10, 11 and 12 of type 2 become one span with start 10 and width 3, taking color
		// and mask from the first cell. Runs are not joined across the 99 → 0 boundary, since the
		// scan stops at 99.
		for( int i=0; i<HIT_TARGET_NUM; i++ ) {
			if(m_target[i] == null){
				continue;
			}

			RouletteTarget t = new RouletteTarget();
			t.type			= m_target[i].type;
			t.is_base		= false;
			t.is_enable		= true;
			t.start_block	= i;
			t.width_block	= 1;
			t.color			= m_target[i].color;
			t.has_mask		= m_target[i].has_mask;

			// Advances i through the run so the outer loop resumes after it.
			for( ; i < 99; ++i ) {
				if( m_target[i+1] == null ) {
					break;
				} else if( m_target[i+1].type != t.type ) {
					break;
				} else {
					t.width_block++;
				}
			}
			target_list.Add(t);
		}

        return target_list.ToArray();
	}

	//	倍率分ルーレットをいじる
	private void ExpandRouletteTarget( float _rate )
	{
		//	一度リセットする
		if( TargetPosListBase != null ) {
			TargetPosList = new RouletteTarget[ TargetPosListBase.Length ];
			for( int i=0; i<TargetPosList.Length; ++i ) {
				TargetPosList[i] = new RouletteTarget( TargetPosListBase[i] );
			}
		} else {
			TargetPosListBase = new RouletteTarget[ TargetPosList.Length ];
			for( int i=0; i<TargetPosList.Length; ++i ) {
				TargetPosListBase[i] = new RouletteTarget( TargetPosList[i] );
			}
		}

		if( _rate < 0 ) {
			return;
		}

		//	倍率分のコインを読み込む
		EXLIST[] exList = new EXLIST[Components.Length];
		int v = (int)(_rate*10);
		int cnt = 0;
		// cnt2 ends as the cells not owned by expanding components.
		int cnt2 = HIT_TARGET_NUM;
		for(int i = 0; i < Components.Length; ++i) {
			if( Components[i].is_expand_use_coin ) {
				exList[i].type = Components[i].type;
				exList[i].v = v;
				exList[i].is_expand = true;
				cnt += exList[i].v;
				cnt2 -= Components[i].hit_rate;
			}
		}

		if( cnt2 > 0 ) {
			int cnt3 = cnt2;
			for(int i = 0; i < Components.Length; ++i) {
				if( Components[i].is_expand_use_coin == false && Components[i].is_base == false ) {
					exList[i].type = Components[i].type;
					exList[i].is_expand = false;
					// Example: one expanding type with hit_rate 20 at rate 3 gives cnt 30 and cnt2
					// 80. A non-expanding type with 20 gives up 30*20/80 = 7, and the base,
					// holding 60, gives up 30*60/80 = 22.
					exList[i].v = (cnt*Components[i].hit_rate)/cnt2;
					cnt3 -= Components[i].hit_rate;
				}
			}
			for(int i = 0; i < Components.Length; ++i) {
				if( Components[i].is_expand_use_coin == false && Components[i].is_base == true ) {
					exList[i].type = Components[i].type;
					exList[i].is_expand = false;
					exList[i].v = (cnt*cnt3)/cnt2;
				}
			}

			int cntD = 0;
			for(int i = 0; i < Components.Length; ++i) {
				// Rounding remainder: in that example, 30 - 7 - 22 = 1. It goes to the first
				// non-expanding entry in Components order with a nonzero budget.
				cntD += exList[i].is_expand ? exList[i].v : -exList[i].v;
			}
			if(cntD != 0) {
				for(int i = 0; i < Components.Length; ++i) {
					if( Components[i].is_expand_use_coin == true ) continue;
					if( exList[i].v == 0 ) continue;
					exList[i].v += cntD;
					break;
				}
			}
		} else {
			return;
		}
		foreach(EXLIST tmp in exList){
			print("拡縮情報: "+tmp.type+", "+tmp.v+", "+tmp.is_expand);
		}

		// 拡縮ではない矢印位置を取得しておく.
		int base_id = -1;
		for(int i = 0; i < exList.Length; ++i) {
			if( exList[i].type == Components[0].type ) {
				base_id = i;
				break;
			}
		}

		// XX回ループしてもダメだった場合は抜ける.
		for(int loop=0; loop<10; ++loop)
		{
			// ルーレットの位置から倍率マスを探して倍率処理実行.
			for(int i = 0; i < TargetPosList.Length; i++) {
				RouletteTarget info = TargetPosList[i];
				// 倍率マスでは無い時は抜ける.
				int e_id = -1;
				for(int j = 0; j < exList.Length; ++j) {
					if(info.type == exList[j].type){
						e_id = j;
						break;
					}
				}
				if( e_id < 0 || exList[e_id].v <= 0 || exList[e_id].is_expand == false ) continue;
		
				// 拡縮情報の最大数から最大拡張値(5)出来るか調べる.
				int deff = 5;
				if( deff > exList[e_id].v ) deff = exList[e_id].v;
		
				// 倍率できるだけ出来ることになるまで拡張する.
				int enable_mass_check = i+1;
				while(deff > 0 && exList[e_id].v > 0 && enable_mass_check < TargetPosList.Length){
					// 前に空きマスがあったらそっちにカウントアップする.
					if(!TargetPosList[enable_mass_check].is_enable){
						enable_mass_check++;
						continue;
					}
					int exdeff = 0;
					int n_id = -1;
					for(int j = 0; j < exList.Length; ++j) {
						if(TargetPosList[enable_mass_check].type == exList[j].type){
							n_id = j;
							break;
						}
					}
					if(n_id < 0){
						enable_mass_check++;
						continue;
					}
					// 拡張する矢印位置だった時はカウントアップする.
						int space = TargetPosList[enable_mass_check-1].start_block+TargetPosList[enable_mass_check-1].width_block;
					int space_num = TargetPosList[enable_mass_check].start_block - space;
					int n_width = TargetPosList[enable_mass_check].width_block;
					bool is_release = false;
					if(space_num > 0){
						// 拡張出来る空きブロックがある時は拡張する.
						if( exList[base_id].v <= 0){
							// 拡張すべき矢印に拡張数が残っていなければ抜ける.
							enable_mass_check++;
							continue;
						}
						exdeff = space_num < deff ? space_num : deff;
						exdeff = exList[base_id].v < exdeff ? exList[base_id].v : exdeff;
						exdeff = exList[e_id].v < exdeff ? exList[e_id].v : exdeff;
						exList[base_id].v -= exdeff;
					}else{
						if(exList[n_id].is_expand){
							// 相殺する矢印数が拡張する矢印だった場合は抜ける.
							enable_mass_check++;
							continue;
						}
						if(exList[n_id].v <= 0){
							// 数が残っていない矢印だった時は抜ける.
							enable_mass_check++;
							continue;
						}
						// 拡張数がある時は相殺しながら拡張する.
						exdeff = n_width < deff ? n_width : deff;
						exdeff = exList[n_id].v < exdeff ? exList[n_id].v : exdeff;
						exdeff = exList[e_id].v < exdeff ? exList[e_id].v : exdeff;
						TargetPosList[enable_mass_check].start_block += exdeff;
						TargetPosList[enable_mass_check].width_block -= exdeff;
						if(TargetPosList[enable_mass_check].width_block <= 0){
							TargetPosList[enable_mass_check].is_enable = false;
						}
						exList[n_id].v -= exdeff;
						is_release = true;
					}
					if(exdeff > 0){
						// 拡張分後ろにズラす.
						for(int j = i+1; j < enable_mass_check; j++) {
							TargetPosList[j].start_block += exdeff;
						}
						TargetPosList[i].width_block += exdeff;
						exList[e_id].v -= exdeff;
						deff -= exdeff;
					}
					// Once a neighbour has been shrunk, the scan moves past it. After filling a
					// gap, it retries the same span.
					if(is_release){
						enable_mass_check++;
					}
				}

				// 後ろ
				// 倍率できるだけ出来ることになるまで拡張する.
				enable_mass_check = i-1;
				while(deff > 0 && exList[e_id].v > 0 && enable_mass_check >= 0){
					// 前に空きマスがあったらそっちにカウントアップする.
					if(!TargetPosList[enable_mass_check].is_enable){
						enable_mass_check--;
						continue;
					}
					int exdeff = 0;
					int n_id = -1;
					for(int j = 0; j < exList.Length; ++j) {
						if(TargetPosList[enable_mass_check].type == exList[j].type){
							n_id = j;
							break;
						}
					}
					if(n_id < 0){
						enable_mass_check--;
						continue;
					}
					// 拡張する矢印位置だった時はカウントアップする.
					int space = TargetPosList[enable_mass_check+1].start_block;
					int n_start = TargetPosList[enable_mass_check].start_block;
					int n_width = TargetPosList[enable_mass_check].width_block;
					bool is_release = false;
					// Gap between this span's end and the start of the next one.
					int space_num = space-(n_width+n_start);
					if(space_num > 0){
						// 拡張出来る空きブロックがある時は拡張する.
						if(exList[base_id].v <= 0){
							// 拡張すべき矢印に拡張数が残っていなければ抜ける.
							enable_mass_check--;
							continue;
						}
						exdeff = space_num < deff ? space_num : deff;
						exdeff = exList[base_id].v < exdeff ? exList[base_id].v : exdeff;
						exdeff = exList[e_id].v < exdeff ? exList[e_id].v : exdeff;
						exList[base_id].v -= exdeff;
					}else{
						if(exList[n_id].is_expand){
							// 相殺する矢印数が拡張する矢印だった場合は抜ける.
							enable_mass_check--;
							continue;
						}
						if(exList[n_id].v <= 0){
							// 数が残っていない矢印だった時は抜ける.
							enable_mass_check--;
							continue;
						}
						// 拡張数がある時は相殺しながら拡張する.
						exdeff = n_width < deff ? n_width : deff;
						exdeff = exList[n_id].v < exdeff ? exList[n_id].v : exdeff;
						exdeff = exList[e_id].v < exdeff ? exList[e_id].v : exdeff;
						TargetPosList[enable_mass_check].width_block -= exdeff;
						if(TargetPosList[enable_mass_check].width_block <= 0){
							TargetPosList[enable_mass_check].is_enable = false;
						}
						exList[n_id].v -= exdeff;
						is_release = true;
					}
					if(exdeff > 0){
						// 拡張分前ににズラす.
						for(int j = enable_mass_check+1; j < i; j++) {
							TargetPosList[j].start_block -= exdeff;
						}
						TargetPosList[i].start_block -= exdeff;
						TargetPosList[i].width_block += exdeff;
						exList[e_id].v -= exdeff;
						deff -= exdeff;
					}
					if(is_release){
						enable_mass_check--;
					}
				}
			}
			// Stops early once every budget is used up.
			bool is_all_end = true;
			foreach(EXLIST tmp in exList){
				if(tmp.v > 0){
					is_all_end = false;
					break;
				}
			}
			if(is_all_end){
				break;
			}
		}

		bool is_analy_check = true;
		foreach(EXLIST tmp in exList){
			if(tmp.v > 0){
				is_analy_check = false;
				break;
			}
		}
		if(is_analy_check == false){
			Debug.LogError("***** ERROR: ルーレット倍率操作時にマスが倍率通りに広がりませんでした。");
		}
	}

	/// <summary>
	/// Builds the new sprites, waits one frame, and only then destroys the previous ones, so a
	/// rebuild never leaves a frame without segments.
	/// </summary>
	private IEnumerator BuildRoulette()
	{
		GameObject[] old_obj = m_roulette_obj;
		m_roulette_obj = null;
		GameObject[] old_mask_obj = m_roulette_mask_obj;
		m_roulette_mask_obj = null;

		// リセットした後から作り直す.
		m_roulette_obj		= new GameObject[TargetPosList.Length];
		m_roulette_mask_obj	= new GameObject[TargetPosList.Length];
		for (int i = 0; i < TargetPosList.Length; i++)
		{
			if( TargetPosList[i].is_base ) {
				// ベース部分は虫眼鏡でしか見えないようにしたので表示登録しない.
				continue;
			}
			if( TargetPosList[i].is_enable == false ) {
				continue;
			}

			// 領域オブジェクトを作る
			m_roulette_obj[i] = Instantiate( RouletteBase ) as GameObject;
			m_roulette_obj[i].name = "tmp_rult"+i.ToString("d2");
			m_roulette_obj[i].transform.parent = RouletteBase.transform.parent;
			m_roulette_obj[i].transform.localPosition = RouletteBase.transform.localPosition;
			m_roulette_obj[i].transform.localRotation = RouletteBase.transform.localRotation;
			m_roulette_obj[i].transform.localScale = RouletteBase.transform.localScale;

			// スプライト部分を差し替える
			var widget = m_roulette_obj[i].GetComponent<UIFilledSprite>();
			// A width of 10 cells (36 degrees) gives a fill of 0.1.
			widget.fillAmount = TargetPosList[i].width_angle / 360f;	// 満々度を変える
			widget.depth += 1;											// 表示順を上げる
			widget.spriteName = "rult_target"+((int)TargetPosList[i].color);						// スプライトを差し替える

			// Turned back half a cell (1.8 degrees). CheckHitRoulette adds the same half cell.
			m_roulette_obj[i].transform.Rotate(new Vector3(0f, 0f, 1f), TargetPosList[i].start_angle-1.8f);
			
			// マスクスプライト部分も作る.
			if(TargetPosList[i].has_mask){
				// The mask is a copy of the finished segment, drawn above it with the lit sprite
				// and ping-ponging alpha.
				m_roulette_mask_obj[i] = Instantiate( m_roulette_obj[i] ) as GameObject;
				m_roulette_mask_obj[i].name = "tmp_rult"+i.ToString("d2")+"_mask";
				m_roulette_mask_obj[i].transform.parent = m_roulette_obj[i].transform.parent;
				m_roulette_mask_obj[i].transform.localPosition = m_roulette_obj[i].transform.localPosition;
				m_roulette_mask_obj[i].transform.localRotation = m_roulette_obj[i].transform.localRotation;
				m_roulette_mask_obj[i].transform.localScale = m_roulette_obj[i].transform.localScale;
				UIFilledSprite mask_widget = m_roulette_mask_obj[i].GetComponent<UIFilledSprite>();
				mask_widget.depth += 2;											// 表示順を上げる
				mask_widget.spriteName = "rult_target_lit";						// スプライトを差し替える
				TweenAlpha tweenAlpha = GameManager.AddComponentNoDuplication<TweenAlpha>(m_roulette_mask_obj[i]);
				tweenAlpha.enabled = false;
				tweenAlpha.from = 0f;
				tweenAlpha.to	= 1f;
				tweenAlpha.method = UITweener.Method.EaseIn;
				tweenAlpha.duration = 1f;
				tweenAlpha.style = UITweener.Style.PingPong;
				tweenAlpha.Reset();
				tweenAlpha.enabled = true;
			}
		}
		yield return null;

		// 前のオブジェクトを消す
		if(old_obj != null) {
			foreach(GameObject obj in old_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			old_obj = null;
		}
		// 前のマスクオブジェクトを消す
		if(old_mask_obj != null) {
			foreach(GameObject obj in old_mask_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			old_mask_obj = null;
		}
	}

	/// <summary>
	/// Returns the type at an arrow angle: the base type unless a non-base span contains the angle
	/// plus half a cell. TargetRad 90 becomes 91.8, which lies in a span with start 25 and width 3
	/// (90 to 100.8). Angles outside 0..360 match no span and give the base type.
	/// </summary>
	private int CheckHitRoulette( float _trg )
	{
		int result = 0;
		foreach(RouletteTarget info in TargetPosList) {
			if( info.is_base ) {
				result = info.type;
				break;
			}
		}

		_trg += 1.8f;		// ずれを直す為の調整値が必要
		foreach(RouletteTarget info in TargetPosList) {
			if( info == null ) continue;
			if( info.is_base ) continue;
			if (info.start_angle <= _trg && _trg < (info.start_angle + info.width_angle)) {
				result = info.type;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// True when any component of this type spends coins to expand.
	/// </summary>
	private bool IsExpandType( int _type )
	{
		foreach( RouletteComponent info in m_compnent_list )
		{
			if( info.type == _type && info.is_expand_use_coin ) {
				return true;
			}
		}
		return false;
	}

    private void OnButtonClick()
	{
		// Clicks are ignored while any coin button reports IsActionLock.
		MenuCommonButtonFairyCoin[] compoes = RouletteFairyCoin.GetComponentsInChildren<MenuCommonButtonFairyCoin>();
		foreach(MenuCommonButtonFairyCoin compo in compoes) {
			if(compo.IsActionLock) {
				return;
			}
		}

		if(m_roulette_state == RouletteState.WaitTouch){
			m_roulette_state = RouletteState.Rotate;
		}

		// The decide sound plays for every accepted click, even outside WaitTouch.
		SoundManager.Play( SND_TYP.SE, SND_NAME.SE1_20010_DECIDE, 1.0f );

		return;
	}

    /// <summary>
    /// Hides the UI and destroys every segment, mask and blur object. It also removes a
    /// MenuYesNoWindow found in the scene before calling the aborted delegate.
    /// </summary>
    private void OnAborted()
	{
		if(RouletteStartButton){
			RouletteStartButton.SetActive(false);
		}

		if(RouletteFairyCoin){
			RouletteFairyCoin.SetActive(false);
		}

		// 前のオブジェクトを消す
		if(m_roulette_obj != null) {
			foreach(GameObject obj in m_roulette_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			m_roulette_obj = null;
		}
		// 前のマスクオブジェクトを消す
		if(m_roulette_mask_obj != null) {
			foreach(GameObject obj in m_roulette_mask_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			m_roulette_mask_obj = null;
		}
		if(m_blur_arrow_obj != null) {
			foreach(GameObject obj in m_blur_arrow_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			m_blur_arrow_obj = null;
		}

		MenuYesNoWindow yes_no_window = FindObjectOfType(typeof(MenuYesNoWindow)) as MenuYesNoWindow;
		if( yes_no_window != null ) {
			// 開始時に中止予定だったケースのみ起動.
			print("妖精コイン使用確認YesNoWindowを削除");
			Destroy( yes_no_window.gameObject );
		}

		if( m_roulette_aborted_dlg != null ) {
			m_roulette_aborted_dlg();
		}
	}

	public void OnFairyButtonClick_30( GameObject _go )
	{
		if(m_roulette_state != RouletteState.WaitTouch){
			return;
		}
		// Set before expansion so CalcTargetRad later uses this coin type's list entry. A rate of
		// 3 adds 30 cells to each expanding type.
		m_stop_info.m_fairy_coin_use_type = StopInfo.FairyCoinUseType.Use3;
		m_coroutine.Start(OnFairyButtonClick(_go, 3, 3),()=>{
		});
	}

	public void OnFairyButtonClick_50( GameObject _go )
	{
		if(m_roulette_state != RouletteState.WaitTouch){
			return;
		}
		m_stop_info.m_fairy_coin_use_type = StopInfo.FairyCoinUseType.Use5;
		m_coroutine.Start(OnFairyButtonClick(_go, 5, 5),()=>{
		});
	}

	/// <summary>
	/// Waits a frame, widens the spans, rebuilds the sprites, deducts _coin coins and fades the
	/// panel out.
	/// </summary>
	public IEnumerator OnFairyButtonClick( GameObject _go, int _rate, int _coin)
	{
		yield return null;
		ExpandRouletteTarget(_rate);
		SoundManager.Play( SND_TYP.SE, SND_NAME.SE1_30440_COIN, 1.0f, 0f, 0f );
		StartCoroutine(BuildRoulette());
		GameManager.DecFairyCoin( _coin );
		HideFairyCoin();
	}

	/// <summary>
	/// Fades the panel in over 0.2 s. When the disable option is set, it also flags every coin
	/// button to show the disabled window with the stored text.
	/// </summary>
	private void ShowFairyCoin()
	{
		if( RouletteFairyCoin == null ) {
			return;
		}

		RouletteFairyCoin.SetActive(true);
		TweenAlphaChild tw = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteFairyCoin);
		tw.ResetWidget();
		tw.enabled = false;
		tw.duration = 0.2f;
		tw.method = UITweener.Method.EaseOut;
		tw.from = 0f;
		tw.to   = 1.0f;
		tw.Reset();
		tw.enabled = true;
		tw.onFinished = null;

		if( m_disableFairyButton ) {
			MenuCommonButtonFairyCoin[] compoes = RouletteFairyCoin.GetComponentsInChildren<MenuCommonButtonFairyCoin>();
			foreach(MenuCommonButtonFairyCoin compo in compoes) {
				compo.IsShowDisableUseWindow	= true;
				compo.DisableUseWindowTextId	= m_disableFairyButtonTextId;
			}
		}
	}

	private void HideFairyCoin( bool _is_no_anime = false )
	{
		if( RouletteFairyCoin == null ) {
			return;
		}

		if( _is_no_anime ) {
			RouletteFairyCoin.SetActive(false);
		} else {
			TweenAlphaChild tw = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteFairyCoin);
			tw.enabled = false;
			tw.duration = 0.2f;
			tw.method = UITweener.Method.EaseOut;
			tw.from = 1f;
			tw.to   = 0f;
			tw.Reset();
			tw.enabled = true;
			// The panel is deactivated only after the fade-out finishes.
			tw.onFinished = (UITweener _tw) => { RouletteFairyCoin.SetActive(false); };
		}
	}

	private void SetEnableCollisionFairyCoin( bool _enable )
	{
		if( RouletteFairyCoin == null ) {
			return;
		}

		// Includes inactive children, so hidden buttons are covered too.
		Collider[] collist = RouletteFairyCoin.GetComponentsInChildren<Collider>(true);
		foreach( Collider col in collist )
		{
			if( col == null ) {
				continue;
			}
			col.enabled = _enable;
		}
	}

	/// <summary>
	/// Fades the button in and loops its scale between 1 and 1.1 along m_startbutton_anime.
	/// StartButtonFlush ties the brightness to that scale.
	/// </summary>
	private void ShowStartButton()
	{
		if( RouletteStartButton == null ) {
			return;
		}

		RouletteStartButton.SetActive(true);
		TweenAlphaChild tw = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteStartButton);
		tw.duration = 0.2f;
		tw.method = UITweener.Method.EaseOut;
		tw.from = 0f;
		tw.to   = 1f;
		tw.Reset();
		tw.Play(true);

		TweenScale tw2 = GameManager.AddComponentNoDuplication<TweenScale>(RouletteStartButton);
		tw2.duration = 2f;
		tw2.animationCurve = m_startbutton_anime;
		tw2.style = UITweener.Style.Loop;
		tw2.from  = new Vector3(1f,1f,1f);
		tw2.to    = new Vector3(1.1f,1.1f,1f);
		tw2.Reset();
		tw2.Play(true);

		StartCoroutine(StartButtonFlush());
	}

	/// <summary>
	/// Brightness is 2*(scale-1)+1, so a scale of 1.05 gives 1.1. It waits a frame for the tween to
	/// start and resets to white once the state leaves WaitTouch.
	/// </summary>
	private IEnumerator StartButtonFlush()
	{
		if( RouletteStartButton == null ) {
			yield break;
		}
		yield return null;
		UISprite sprite = RouletteStartButton.GetComponentInChildren<UISprite>();
		if( sprite == null ) {
			yield break;
		}

		float color_add = 0.2f;
		while( m_roulette_state == RouletteState.WaitTouch ) {
			float scale = RouletteStartButton.transform.localScale.x;
			float color = color_add * 10.0f * (scale-1f) + 1.0f;
			sprite.color = new Color( color, color, color );
			yield return null;
		}
		sprite.color = new Color( 1f, 1f, 1f );
	}

	/// <summary>
	/// Fades out in 0.2 s and then deactivates the button, resets its scale and destroys the alpha
	/// tween. It replaces the looping scale with a single 0.2 s pop towards 1.5, which destroys
	/// itself when finished.
	/// </summary>
	private void HideStartButton()
	{
		if( RouletteStartButton == null ) {
			return;
		}

		TweenAlphaChild tw = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteStartButton);
		tw.duration = 0.2f;
		tw.delay = 0;
		tw.method = UITweener.Method.Linear;
		tw.from = 1f;
		tw.to   = 0f;
		tw.onFinished = (UITweener _tw) => {
			RouletteStartButton.SetActive(false);
			RouletteStartButton.transform.localScale = Vector3.one;
			tw.Sample(0f, false);
			Destroy(tw);
		};
		tw.Reset();
		tw.Play(true);

		DestroyImmediate(RouletteStartButton.GetComponent<TweenScale>());

		TweenScale tw2 = GameManager.AddComponentNoDuplication<TweenScale>(RouletteStartButton);
		tw2.duration = 0.2f;
		tw2.method = UITweener.Method.EaseOut;
		tw2.style  = UITweener.Style.PingPong;
		tw2.from   = RouletteStartButton.transform.localScale;
		tw2.to	   = new Vector3(1.5f, 1.5f, 1f);
		tw2.onFinished = (UITweener _tw) => { Destroy(tw2); };
		tw2.Play(true);

		tw2.Reset();
		tw2.Play(true);
	}

	/// <summary>
	/// Yields until the alpha tween disables itself at the end.
	/// </summary>
	private IEnumerator TweenAlphaCoroutine( GameObject _go, float _from, float _to, float _sec )
	{
		TweenAlphaChild twn_alpha = TweenAlphaChild.Begin(_go, _sec, _to);
		twn_alpha.from = _from;
		twn_alpha.Reset();
		while(twn_alpha.enabled){
			yield return null;
		}
	}

	private void PlayArrowSpin()
	{
		if(m_blur_arrow_obj != null){
			UISprite base_sprite = m_roulette_go.GetComponentInChildren<UISprite>();
			for(int i=0; i<3; i++){
				m_blur_arrow_obj[i].SetActive(true);
				UISprite sprite = m_blur_arrow_obj[i].GetComponentInChildren<UISprite>();
				if(base_sprite && sprite){
					sprite.color = new Color( sprite.color.r, sprite.color.g, sprite.color.b, 0f );
					sprite.depth = base_sprite.depth - i - 1;
				}
			}
		}

		int rate_delay = 20;
		// bias below 20 (a 20% chance) gives Normal; otherwise Smooth.
		int bias = UnityEngine.Random.Range( 0, HIT_TARGET_NUM ); 
		m_stop_type = (bias < rate_delay) ? ArrowStopType.Normal : ArrowStopType.Smooth;

		m_slide_num = UnityEngine.Random.Range( m_slide_num_min, m_slide_num_max+1 );
		m_slide_count = 0;

		if( m_stop_type == ArrowStopType.Normal ) {
			int chk0 = CheckHitRoulette( m_stop_info.TargetRad );
			int chk1 = CheckHitRoulette( m_stop_info.TargetRad + m_slide_rot );
			int chk2 = CheckHitRoulette( m_stop_info.TargetRad - m_slide_rot );
			// Normal becomes Delay or Back, each on a coin flip, when the target is an expanding
			// type and the cell one slide away in that direction is not. Back is checked second,
			// so it wins when both apply.
			if( IsExpandType(chk0) &&  IsExpandType( chk1 ) == false && UnityEngine.Random.Range( 0, HIT_TARGET_NUM )%2 == 0 ) {
				m_stop_type = ArrowStopType.Delay;
			}
			if( IsExpandType(chk0) &&  IsExpandType( chk2 ) == false && UnityEngine.Random.Range( 0, HIT_TARGET_NUM )%2 == 0 ) {
				m_stop_type = ArrowStopType.Back;
			}
		}

		float smooth_add = 0;
		// スムーズ演出にするかどうか.
		if( m_stop_type == ArrowStopType.Smooth ) {
			m_spin_num += UnityEngine.Random.Range( 0, HIT_TARGET_NUM )%2;
			m_slide_num = 0;	// スムーズ演出の際は矢印スライドが使えない.
			smooth_add = m_smooth_duration_add;
		}

		m_spin.m_curve = (m_stop_type == ArrowStopType.Smooth) ? m_smooth_curve : m_spin_curve;
		m_spin.m_delay = 0;
		sbyte m_negate = -1;
		m_spin.m_from = 0;
		// Spins backward whole turns and stops m_slide_num slides short of the target. With 3
		// turns, a target of 90, a slide of 7 and 2 slides, the spin goes to -1080 + 90 + 14 =
		// -976 over 0.0028*976 ≈ 2.73 s, and two 7-degree slides then land on 90.
		m_spin.m_to = m_negate * (360*m_spin_num) + m_stop_info.TargetRad + m_slide_rot * m_slide_num;
		m_spin.m_duration = m_spin_speed * Mathf.Abs(m_spin.m_to - m_spin.m_from) + smooth_add;
		m_spin.m_callback_target = this.gameObject;
		// MenuSpin calls OnArrowSpinEnd on this GameObject by name each time a move ends.
		m_spin.m_callback_method = "OnArrowSpinEnd";
		m_spin.m_self_update = false;
		m_spin.Reset();
		m_spin.Play();
	}

	/// <summary>
	/// With m_slide_num 2, the main spin and two slides raise the count to 3, which passes 2. For
	/// Back, the extra move raises it further.
	/// </summary>
	private bool IsArrowStop()
	{
		if(m_slide_count <= m_slide_num){
			return false;
		}

		if(m_spin.IsPlaying){
			return false;
		}

		return true;
	}

	/// <summary>
	/// Chains the slides. Each call starts the next 7-degree backward slide while slides remain, or
	/// the Back move right after the last slide. Delays grow with the count (0.25*1/2 = 0.125 s for
	/// the second slide of two), and durations shrink by 0.05 s per step (0.45, then 0.40). A Delay
	/// stop instead uses the last-slide delay, curve and duration.
	/// </summary>
	private void OnArrowSpinEnd()
	{
		// No tick after the main spin; one tick after each later move.
		if(m_slide_count != 0){
			SoundManager.Play( SND_TYP.SE, SND_NAME.SE1_30100_TICK, 1.0f );
		}
		if(m_blur_arrow_obj != null){
			foreach(GameObject obj in m_blur_arrow_obj){
				if(obj == null){
					continue;
				}
				DestroyImmediate(obj);
			}
			m_blur_arrow_obj = null;
		}
		if(m_slide_count < m_slide_num){
			// 矢印スライド.
			m_spin.m_from = m_roulette_go.transform.localRotation.eulerAngles.z;
			m_spin.m_to   = m_spin.m_from - m_slide_rot;
			if(m_slide_count == m_slide_num-1 && m_stop_type == ArrowStopType.Delay){
				m_spin.m_delay = m_slide_delay_last;
				m_spin.m_curve = m_last_curve;
				m_spin.m_duration = m_slide_duration_last;
			}else{
				m_spin.m_delay = m_slide_delay * m_slide_count / m_slide_num;
				m_spin.m_curve = m_slide_curve;
				m_spin.m_duration = m_slide_duration -m_slide_count*0.05f;
			}
			m_spin.Reset();
			m_spin.Play();
		}else if(m_slide_count == m_slide_num && m_stop_type == ArrowStopType.Back){
			// 失敗した際の演出.
			m_spin.m_curve = m_fake_curve;
			m_spin.m_delay = m_slide_delay_last;
			m_spin.m_duration = m_slide_duration_last;
			m_spin.m_from  = m_roulette_go.transform.localRotation.eulerAngles.z;
			m_spin.m_to	= m_spin.m_from - m_slide_rot;
			m_spin.Reset();
			m_spin.Play();
		}
		m_slide_count++;
	}

	public Action m_roulette_aborted_dlg;
	public Action m_roulette_setup_dlg;
	/// <summary>
	/// Each Action&lt;Action&gt; receives a continuation that _Play waits for before moving on. The
	/// stop delegate also receives the result type.
	/// </summary>
	public Action<Action>		m_roulette_show_dlg;
	public Action<Action>		m_roulette_pre_start_dlg;
	public Action<Action>		m_roulette_start_dlg;
	public Action<Action,int>	m_roulette_stop_dlg;
	public Action<Action>		m_roulette_hide_dlg;
	public Action<int, bool>	m_roulette_result_dlg;
}
