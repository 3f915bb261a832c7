/*
 * Draws one draggable battle medal as two stacked NGUI sprites: a faint bottom copy that marks the
 * medal's slot and a top copy that follows the finger. It turns NGUI press, click and drag
 * messages into the flick, move, long-touch and double-click callbacks. SetAtlas, SetCurrentParts
 * and SetSprite must run before CreateMedalSprite, because the sprites are built from the
 * resources they store. Each frame Update runs the drag-direction check, then the handler for the
 * current State, then copies PosMedalBottom and PosMedalTop into the sprites unless a handler
 * already placed them. SetNextPos, ThrowingMedal and SetNextParts are the entry points that start
 * slot moves, throws and cool-down refills.
 */
using System;
using UnityEngine;

/// <summary>
/// バトルメダルコンポーネント
/// </summary>
public class MenuBattleMedal : MonoBehaviour
{
	/// <summary>
	/// バトルメダルのレイヤー定数
	/// </summary>
	public static int BATTLE_GUI_LAYER = 8;

	/// <summary>
	///  フリック判定の受付時間
	/// </summary>
	public static float FLIP_ACCEPT_TIME = 0.25f;

	/// <summary>
	/// ダブルクリックの受付時間
	/// </summary>
	public static float DOUOBLE_CLICK_ACCEPT_TIME = 0.25f;

	/// <summary>
	/// 長押し検知時間
	/// </summary>
	public static float LONG_TOUCH_TIME = 1f;

	/// <summary>
	/// 移動先座標に移動する時間
	/// </summary>
	public static float MOVE_NEXTPOS_TIME = 0.15f;


	/// <summary>
	/// UIルート
	/// </summary>
	private UIRoot	m_ui_root;

	/// <summary>
	/// 背面スプライト
	/// </summary>
	private UISprite	m_SpriteBottom;

	/// <summary>
	/// 前面スプライト
	/// </summary>
	private UISprite	m_SpriteTop;

	/// <summary>
	/// メダル順番表示ラベル
	/// </summary>
	private UILabelGradation	m_LabelMedal;

	/// <summary>
	/// メダル順番表示フラグ
	/// </summary>
	private bool m_LabelDispFlg = false;

	/// <summary>
	/// “MyMedal”マーク表示（表示オブジェクトアクティブ状態）
	/// </summary>
	private UISprite	m_SpriteMine;

	/// <summary>
	/// “MyMedal”マーク表示（resource格納）
	/// </summary>
	private UISprite	m_ResSpriteMine;

	/// <summary>
	/// “MyMedal”表示アニメーション
	/// </summary>
	private TweenAlphaChild	m_MineMarkAnimation;

	/// <summary>
	/// 背面メダルの現在位置
	/// </summary>
	public Vector2	PosMedalBottom;

	/// <summary>
	/// 表面メダルの現在位置
	/// </summary>
	public Vector2	PosMedalTop;

	/// <summary>
	/// 次のメダルを再挿入するまでのクールタイム
	/// </summary>
	private float	m_RemainCoolTime;

	/// <summary>
	/// 次のメダルを再挿入する前の初期クールタイム
	/// </summary>
	private float	m_InitialCoolTime;

	/// <summary>
	/// メダルのクールタイム演出
	/// </summary>
	private GameObject	m_AnimeCoolTime;
	/// <summary>
	/// メダルのクールタイム演出（生成したインスタンス
	/// </summary>
	private GameObject	m_AnimeCoolTimeInstance;

	/// <summary>
	/// 手から離すまでに被るアニメーション時間
	/// </summary>
	private float m_RemainShakeTime;

	/// <summary>
	/// 次の座標への移動残り時間
	/// </summary>
	private float m_RemainNextPosMoveTime;

	/// <summary>
	/// 次の座標への移動量
	/// </summary>
	private Vector2	m_NextPosMoveAmount;

	/// <summary>
	/// バトルメダルの枚数
	/// </summary>
	private int	m_MedalCount;

	/// <summary>
	/// ドラッグ中？
	/// </summary>
	private bool m_IsNowDragging;

	/// <summary>
	/// このフレームでローカルポジションを変更したか
	/// </summary>
	private bool m_IsUpdatedLocalPos = false;

	/// <summary>
	/// クールタイム中か
	/// </summary>
	private bool m_IsCoolingTime = false;

	/// <summary>
	///  表示のアトラス
	/// </summary>
	private UIAtlas	m_ResAtlas;

	/// <summary>
	/// 現在の表示パーツ
	/// </summary>
	private string	m_ResPartName;

	/// <summary>
	/// ドラッグの移動量
	/// </summary>
	private Vector2	m_DraggingAmount;

	/// <summary>
	/// 最後のドラッグデプス
	/// </summary>
	private int m_LastDragDepth;

	/// <summary>
	/// メニュー状態による制御無効指定マスク
	/// </summary>
	private MenuStateCtrl.MenuMask	m_DisableCtrlMask = 0;

	/// <summary>
	/// メダルの移動方向
	/// </summary>
	public enum MoveVector
	{
		/// <summary>
		/// Picked by StateNone from the top sprite's drag offset; Up is also the value it starts
		/// from there.
		/// </summary>
		Up = 0,
		Down,
		Left,
		Right,
	};

	/// <summary>
	/// 状態
	/// </summary>
	public enum State
	{
		None = 0,
		/// <summary>
		/// Set by SetNextPos and cleared by StateMovingNext after MOVE_NEXTPOS_TIME seconds.
		/// </summary>
		MovingNext,			// 別座標へ移動中
		CoolTime,			// クールタイム中
		/// <summary>
		/// Entered on press and held for FLIP_ACCEPT_TIME seconds, during which only a flick can
		/// fire.
		/// </summary>
		Shake,				// 振舞中
		/// <summary>
		/// Set by ThrowingMedal and left when the top sprite reaches its target.
		/// </summary>
		Throwing,			// 投げ中
	};

	/// <summary>
	/// 現在の状態
	/// </summary>
	private MenuBattleMedal.State	m_State = MenuBattleMedal.State.None;

	/// <summary>
	/// フリックイベント
	/// </summary>
	public Func<MenuBattleMedal, Vector2, bool>	EventFlick;

	/// <summary>
	/// 移動イベント
	/// </summary>
	public Action<MenuBattleMedal, MoveVector, bool>	EventMove;

	/// <summary>
	/// 長押しイベント
	/// </summary>
	public Func<MenuBattleMedal, bool>	EventLongTouch;

	/// <summary>
	/// ダブルクリックイベント
	/// </summary>
	public Func<MenuBattleMedal, bool>	EventDoubleClick;

	/// <summary>
	/// PressかReleaseの最終
	/// </summary>
	private bool	m_LastDisableCtrl = false;

	/// <summary>
	/// ダブルクリック判定カウンド（-1は無効）
	/// </summary>
	private float	m_DoubleClickTimeCnt = -1f;

	/// <summary>
	/// 長押し判定カウンド（-1は無効）
	/// </summary>
	private float	m_LongTouchTimeCnt = -1f;

	/// <summary>
	/// クールタイムを取得
	/// </summary>
	/// <value>クールタイム</value>
	public float InitialCoolTime {
		get {
			return m_InitialCoolTime;
		}
		set {
			m_InitialCoolTime = value;
		}
	}

	/// <summary>
	/// 次のメダルがくる前の演出を取得
	/// </summary>
	/// <value>次のメダルがくる前の演出</value>
	public GameObject AnimeCoolTime {
		get {
			return m_AnimeCoolTime;
		}
		set {
			m_AnimeCoolTime = value;
		}
	}

	/// <summary>
	/// クールタイム中かを取得
	/// </summary>
	/// <value>クールタイム中か</value>
	public bool IsCoolingTime {
		// True from SetNextParts until the refill animation's end callback runs, or cleared at
		// once when no AnimeCoolTime prefab is set.
		get {
			return m_IsCoolingTime;
		}
	}

	/// <summary>
	/// メニュー状態による制御無効指定マスク
	/// </summary>
	/// <value>Disable control mask</value>
	public MenuStateCtrl.MenuMask DisableCtrlMask {
		get {
			return m_DisableCtrlMask;
		}
		set {
			m_DisableCtrlMask = value;
		}
	}

	/// <summary>
	/// 現在のステートを取得
	/// </summary>
	/// <returns>現在のステート</returns>
	public State GetState()
	{
		return m_State;
	}

	/// <summary>
	/// 起動時にキャッシュを作る
	/// </summary>
	void Awake() {
		// The cached root scales drag deltas in OnDrag; it stays null when no root is found.
		GameObject ui_root_obj = NGUIUtilPos.GetUIRootGameObject(gameObject);
		if( ui_root_obj != null )
		{
			m_ui_root = ui_root_obj.GetComponent( typeof(UIRoot)) as UIRoot;
		}
	}

	/// <summary>
	/// メダル表示を作る
	/// </summary>
	public void CreateMedalSprite()
	{
		// Pass 0 builds the bottom sprite (depth 0, alpha 0.3, hidden until pressed) and pass 1
		// builds the top sprite (depth 1). Both are Filled so that fillAmount can empty the top
		// sprite.
		for( int i = 0; i < 2; ++i )
		{
			GameObject medal_obj;
			Transform root;

			medal_obj = new GameObject();
			medal_obj.layer = BATTLE_GUI_LAYER;
			root = medal_obj.transform;
			root.parent = this.transform;
			root.localPosition = Vector3.zero;
			root.localScale = Vector3.one;

			UISprite sprite = GameManager.AddComponentNoDuplication<UISprite>(medal_obj);
			sprite.atlas = this.m_ResAtlas;
			sprite.spriteName = this.m_ResPartName;
			sprite.depth = i;
			sprite.type = UISprite.Type.Filled;
			sprite.invert = true;

			UIAtlas.Sprite spr_atlas = m_ResAtlas.GetSprite(m_ResPartName);

			float width;
			float height;
			width = spr_atlas.outer.width;
			height = spr_atlas.outer.height;

			width = 116;
			height = 116;

			// The node scale sets the drawn size to 116 units square; the 58-unit thresholds in
			// StateNone and StateMovingNext are half of this.
			root.localScale = new Vector3(width, height, 1f);

			if( i == 0 )
			{
				medal_obj.name = this.name + "_b";
				this.m_SpriteBottom = sprite;
				this.m_SpriteBottom.alpha = 0.3f;
				this.m_SpriteBottom.enabled = false;
			}
			else
			{
				medal_obj.name = this.name + "_t";
				this.m_SpriteTop = sprite;
			}
		}

		GameObject label_obj;
		label_obj = new GameObject();
		// Clones the mark sprite stored by SetSprite, so SetSprite must have run first.
		GameObject mine_obj = Instantiate(m_ResSpriteMine.gameObject) as GameObject;


		label_obj.layer = BATTLE_GUI_LAYER;
		mine_obj.layer = BATTLE_GUI_LAYER;
		Transform label_root = label_obj.transform;
		label_root.parent = this.transform;
		// The medal's name must hold a digit at index 6, or the parse throws. If that digit is 3,
		// z becomes -10 - 0.15 = -10.15 and the mark depth becomes 13, so each medal's mark gets
		// its own draw order.
		label_root.localPosition = new Vector3(-0.7f, -2.3f, -10f - 0.05f * (float.Parse(this.name.Substring(6,1))));
		label_root.localScale	= Vector3.one;
		mine_obj.transform.parent = label_root;
		mine_obj.transform.localPosition = Vector3.zero;
		mine_obj.transform.localScale = Vector3.one;
		mine_obj.SetActive(true);

		m_SpriteMine = mine_obj.GetComponent<UISprite>();
		m_SpriteMine.depth = int.Parse(this.name.Substring(6,1)) + 10;
		m_SpriteMine.MakePixelPerfect();
		m_SpriteMine.transform.localScale = new Vector3(116f,116f);

		// Loops the mark's alpha along a 1 → 0 → 1 curve over one second; the mark stays hidden
		// until Update shows it.
		m_MineMarkAnimation = GameManager.AddComponentNoDuplication<TweenAlphaChild>(label_obj);
		m_MineMarkAnimation.method = UITweener.Method.EaseIn;
		m_MineMarkAnimation.style = UITweener.Style.Loop;
		m_MineMarkAnimation.from = 1;
		m_MineMarkAnimation.to = 0;

		Keyframe[] key = new Keyframe[3];
		key[0] = new Keyframe(0, 1);
		key[1] = new Keyframe(0.5f, 0);
		key[2] = new Keyframe(1f, 1);
		m_MineMarkAnimation.animationCurve = new AnimationCurve(key);
		m_MineMarkAnimation.duration = 1f;
		m_SpriteMine.gameObject.SetActive(false);

		label_obj.name = this.name + "_label";
	}

	/// <summary>
	/// Update
	/// </summary>
	void Update() {
		// Cleared here so that a state handler can claim the sprite positions for this frame.
		m_IsUpdatedLocalPos = false;

		// Runs every frame whatever m_State is, because it checks its own conditions.
		StateNone();

		switch( m_State )
		{
		case State.MovingNext:
			StateMovingNext();
			break;
		case State.Shake:
			StateShake();
			break;
		case State.Throwing:
			StateThrowing();
			break;
		default:
			break;
		}

		// Only BattleMenuAll is checked here, while the input handlers also add DisableCtrlMask.
		MenuStateCtrl.MenuState menu_state = MenuStateCtrl.GetMenuState( 
			MenuStateCtrl.MenuMask.BattleMenuAll );

		// The mark shows only while the medal is at rest (top sprite visible, bottom copy hidden).
		// When the menu is not shown, SetAppearTelop(false) also clears the flag, so
		// SetAppearTelop(true) must be called again later.
		if( m_LabelDispFlg && menu_state == MenuStateCtrl.MenuState.Show ){
			if( !m_SpriteMine.gameObject.activeSelf && this.m_SpriteTop.enabled && !this.m_SpriteBottom.enabled)
			{
				m_SpriteMine.gameObject.SetActive( true );
				m_MineMarkAnimation.Play( true );
			}
			else if( m_SpriteMine.gameObject.activeSelf )
			{
				if( !this.m_SpriteTop.enabled || this.m_SpriteBottom.enabled)
				{
					m_SpriteMine.gameObject.SetActive( false );
				}
			}
		}
		else
		{
			SetAppearTelop( false );
		}

		// Positions are offsets from this transform; the sprites' own z is kept.
		if( !this.m_IsUpdatedLocalPos )
		{
			this.m_SpriteBottom.transform.localPosition = new Vector3( this.PosMedalBottom.x, this.PosMedalBottom.y, this.m_SpriteBottom.transform.localPosition.z );
			this.m_SpriteTop.transform.localPosition = new Vector3( this.PosMedalTop.x, this.PosMedalTop.y, this.m_SpriteTop.transform.localPosition.z );
		}

		// m_LastDisableCtrl makes the colour change and ResetDragging happen only on the frame the
		// menu state flips, not on every frame.
		if( !m_LastDisableCtrl && menu_state != MenuStateCtrl.MenuState.Show ){
			this.m_SpriteTop.color = MenuStateCtrl.BasicColorDisable;
			ResetDragging();
			m_LastDisableCtrl = true;
		}else if( m_LastDisableCtrl && menu_state == MenuStateCtrl.MenuState.Show ){
			this.m_SpriteTop.color = MenuStateCtrl.BasicColorEnable;
			m_LastDisableCtrl = false;
		}

		// OnClick starts this at 0; it grows until 0.25 s and then returns to -1, which closes the
		// double-click window.
		if( m_DoubleClickTimeCnt >= 0f )
		{
			m_DoubleClickTimeCnt += Time.deltaTime;
			if( m_DoubleClickTimeCnt >= DOUOBLE_CLICK_ACCEPT_TIME ){
				m_DoubleClickTimeCnt = -1f;
			}
		}

		// Counts only while dragging, fires EventLongTouch once after 1 s, then stays at -1 until
		// the next press sets it to 0.
		if( m_LongTouchTimeCnt >= 0f && this.m_IsNowDragging )
		{
			m_LongTouchTimeCnt += Time.deltaTime;
			if( m_LongTouchTimeCnt >= LONG_TOUCH_TIME ){
				if( EventLongTouch != null ){
					EventLongTouch(this);
				}
				m_LongTouchTimeCnt = -1f;
			}
		}
	}

	/// <summary>
	/// アトラスのセットを行います
	/// </summary>
	/// <param name="_atlas">Atlas.</param>
	public void SetAtlas( UIAtlas _atlas )
	{
		this.m_ResAtlas = _atlas;
	}
	/// <summary>
	/// スプライトのセットを行います
	/// </summary>
	/// <param name="_sprite">Sprite.</param>
	public void SetSprite( UISprite _sprite )
	{
		this.m_ResSpriteMine = _sprite;
	}
	/// <summary>
	/// 順位表示フォントのセットを行います
	/// </summary>
	/// <param name="_font">Font.</param>
	public void SetTelopFont( UIFont _font )
	{
	}
	/// <summary>
	/// 現在のパーツをセットする
	/// </summary>
	/// <param name="_part_name">Part name.</param>
	public void SetCurrentParts( string _part_name )
	{
		// Before CreateMedalSprite, UpdatePartsSprite returns early, so this only stores the name
		// that creation uses.
		this.m_ResPartName = _part_name;
		UpdatePartsSprite( false );
	}
	/// <summary>
	/// “MyMedal”マークの表示状態を設定する
	/// </summary>
	/// <param name="_appear">If set to <c>true</c> _appear.</param>
	public void SetAppearTelop( bool _appear )
	{
		// Update also calls this with false whenever the menu is not shown.
		m_LabelDispFlg = _appear;
		if ( m_SpriteMine != null ) {
			m_SpriteMine.gameObject.SetActive( _appear );
		}
	}

	/// <summary>
	/// 次のパーツをセット
	/// </summary>
	/// <param name="_part_name">次のパーツ名</param>
	/// <param name="_cool_time">次のパーツが投入されるまでのクールタイム</param>
	public void SetNextParts( string _part_name, float _cool_time )
	{
		// The part name and cool time are stored and the state reset before any checks, so they
		// take effect even when the method returns early.
		m_ResPartName = _part_name;
		
		m_RemainCoolTime = _cool_time;
		m_IsCoolingTime = true;
		UpdatePartsSprite( false );
		ResetState();
		
		// Without a refill prefab the cooldown ends at once, and both sprites keep their current
		// enabled state.
		if( m_AnimeCoolTime == null )
		{
			m_RemainCoolTime = 0;
			m_IsCoolingTime = false;
			return;
		}

		if(m_SpriteTop == null || m_SpriteBottom == null)
		{
			return;
		}
		
		// Both sprites stay hidden until the animation's first callback re-enables the top one.
		m_SpriteBottom.enabled = false;
		m_SpriteTop.enabled = false;
		if( m_AnimeCoolTimeInstance != null )
		{
			m_AnimeCoolTimeInstance.SetActive( false );
			Destroy( m_AnimeCoolTimeInstance );
			m_AnimeCoolTimeInstance = null;
		}
		GameObject instance = Instantiate( m_AnimeCoolTime ) as GameObject;
		if( instance != null ){
			instance.transform.parent = transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
			instance.SetActive( true );
			MenuBattleReMedal anime = instance.GetComponentInChildren<MenuBattleReMedal>();
			if( anime != null )
			{
				// The first callback shows the top sprite again and re-centres it unless a slot
				// move is running. The second callback ends the cooldown and destroys the
				// instance. _cool_time is passed on as the animation length.
				anime.StartAnime( 
					(new System.Action(()=>{
						if( m_SpriteTop != null )
						{
							m_SpriteTop.enabled = true;
							if( m_State != State.MovingNext ){
								PosMedalTop = Vector2.zero;
							}
						}
					})), 
					(new System.Action(()=>{
						m_RemainCoolTime = 0;
						m_IsCoolingTime = false;
						if( m_AnimeCoolTimeInstance != null )
						{
							Destroy( m_AnimeCoolTimeInstance );
							m_AnimeCoolTimeInstance = null;
						}
					})), 
				_cool_time );
				// The instance is kept only when it carries MenuBattleReMedal, so that the next
				// call or the end callback can destroy it.
				m_AnimeCoolTimeInstance = instance;
			}
		}
	}

	public Vector3 GetPartsSize()
	{
		// Returns the 116-unit scale set at creation, or Vector3.one before the sprites exist.
		if( m_SpriteTop != null )
		{
			return m_SpriteTop.transform.localScale;
		}
		else{
			return Vector3.one;
		}
	}

	/// <summary>
	/// 画像の更新
	/// </summary>
	/// <param name="_top_hide">Set _top_hide</param>
	private void UpdatePartsSprite( bool _top_hide )
	{
		// Does nothing until the atlas is set and CreateMedalSprite has made both sprites.
		if( m_ResAtlas == null || m_SpriteBottom == null || m_SpriteTop == null ){
			return;
		}
		m_SpriteBottom.spriteName = m_ResPartName;
		m_SpriteTop.spriteName = m_ResPartName;
		// True empties the filled top sprite, and false shows it fully.
		if( _top_hide ){
			m_SpriteTop.fillAmount = 0f;
		}
		else
		{
			m_SpriteTop.fillAmount = 1f;
		}
	}

	/// <summary>
	/// ステートをリセットする
	/// </summary>
	private void ResetState()
	{
		m_State = MenuBattleMedal.State.None;
	}

	/// <summary>
	/// ステート：None
	/// </summary>
	private void StateNone()
	{
		// Acts only while dragging in None or MovingNext.
		if( m_IsNowDragging && m_State != State.Shake && m_State != State.CoolTime && m_State != State.Throwing )
		{
			float diff_x = PosMedalTop.x / 58f;
			float diff_y = PosMedalTop.y / 58f;

			// With PosMedalTop = (70, -90), diff is (1.21, -1.55); x is tested first, so Right is
			// chosen even though y is larger.
			if( Mathf.Abs(diff_x) > 1f || Mathf.Abs(diff_y) > 1f ){
				bool issue = true;
				MoveVector mvvect = MoveVector.Up;
				if( diff_x < -1f ){
					mvvect = MoveVector.Left;
				}else if( diff_x > 1f ){
					mvvect = MoveVector.Right;
				}else if( diff_y < -1f ){
					mvvect = MoveVector.Down;
				}else if( diff_y > 1f ){
					mvvect = MoveVector.Up;
				}else{
					issue = false;
				}
				if( issue && EventMove != null ){
					// The third argument is true when the drag leans right.
					EventMove(this, mvvect, diff_x > 0);
				}
			}
		}
	}

	/// <summary>
	/// ステート：MovingNext
	/// </summary>
	private void StateMovingNext()
	{
		// Each frame adds only the change between the previous and current curve values, so the
		// offsets sum to the whole curve over the move.
		bool end_flag = false;
		float old_time = m_RemainNextPosMoveTime;

		m_RemainNextPosMoveTime -= Time.deltaTime;

		if( m_RemainNextPosMoveTime < 0f )
		{
			end_flag = true;
			m_RemainNextPosMoveTime = 0f;
		}

		// Remaining time maps to an angle that runs from π down to 0 over MOVE_NEXTPOS_TIME.
		float cs = m_RemainNextPosMoveTime / MOVE_NEXTPOS_TIME * Mathf.PI;
		float os = old_time / MOVE_NEXTPOS_TIME * Mathf.PI;

		Vector2 new_pos = Vector2.zero; 
		// On an axis with almost no travel, the sine terms sum to zero: the medal bumps out and
		// back. Halfway through, the bump is -58 units when not dragging and 34.8 units when
		// dragging.
		if( Mathf.Abs(m_NextPosMoveAmount.x) < 1f ){
			new_pos.x = (Mathf.Sin( cs ) - Mathf.Sin( os )) * 58f * (m_IsNowDragging ? 0.6f : -1f);
		}else
		{
			// On a travelling axis, the cosine terms sum to 2, so the bottom copy moves by the
			// whole amount. With amount.x = 100 it goes from -100 to 0.
			new_pos.x = (Mathf.Cos( cs ) - Mathf.Cos( os )) * m_NextPosMoveAmount.x * 0.5f;
		}

		if( Mathf.Abs(m_NextPosMoveAmount.y) < 1f ){
			new_pos.y = (Mathf.Sin( cs ) - Mathf.Sin( os )) * 58f * (m_IsNowDragging ? 0.6f : -1f);
		}else
		{
			new_pos.y = (Mathf.Cos( cs ) - Mathf.Cos( os )) * m_NextPosMoveAmount.y * 0.5f;
		}

		this.PosMedalBottom += new_pos;

		if( end_flag )
		{
			// Snaps exactly to the slot on the last frame, dropping any rounding left from the
			// summed steps.
			this.PosMedalBottom = Vector2.zero;
			ResetState();
		}
		// While dragging, the finger owns the top sprite; otherwise the top sprite follows the
		// bottom one.
		if( !m_IsNowDragging ){
			this.PosMedalTop = this.PosMedalBottom;
		}
	}

	/// <summary>
	/// 次の座標をセットする
	/// </summary>
	public void SetNextPos( Vector2 _pos ){
		// The transform jumps straight to _pos, and both sprites are offset back by the jump so
		// that nothing moves on screen. With the medal at (0,0) and _pos at (120,0),
		// PosMedalBottom becomes (-120,0), and StateMovingNext eases it to 0 over 0.15 s while y
		// bumps.
		Vector2 cur_pos = new Vector2( transform.localPosition.x, transform.localPosition.y );
		Vector2 amount = _pos - cur_pos;

		this.PosMedalBottom = -amount;
		this.PosMedalTop -= amount;
		if( m_IsNowDragging ){
			// Since PosMedalBottom is -amount here, the drag total grows by the jump.
			m_DraggingAmount -= PosMedalBottom;
		}

		m_State = State.MovingNext;
		transform.localPosition = new Vector3( _pos.x, _pos.y, transform.localPosition.z );
		m_RemainNextPosMoveTime = MOVE_NEXTPOS_TIME;
		m_NextPosMoveAmount = amount;
	}


	/// <summary>
	/// ステート：CoolTime
	/// </summary>
	private void StateCoolTime()
	{
		m_RemainCoolTime -= Time.deltaTime;
		if( m_RemainCoolTime < 0f )
		{
			m_SpriteTop.fillAmount = 1f;
			m_RemainCoolTime = 0f;
			m_IsCoolingTime = false;
		}

		float	cool_time_per = m_RemainCoolTime / m_InitialCoolTime;

		m_SpriteTop.fillAmount = 1f - cool_time_per;
	}

	/// <summary>
	/// ステート：振舞中（痙攣）
	/// </summary>
	private void StateShake()
	{
		// While time remains, places the top sprite directly and claims the position. When time
		// runs out it returns to None, so that StateNone's move check can run.
		if( m_RemainShakeTime > 0f )
		{
			this.m_SpriteTop.transform.localPosition = new Vector3( this.PosMedalTop.x, this.PosMedalTop.y, this.m_SpriteTop.transform.localPosition.z );
			this.m_IsUpdatedLocalPos = true;
			m_RemainShakeTime -= Time.deltaTime;
			if( m_RemainShakeTime < 0f )
			{
				m_RemainShakeTime = 0f;
				ResetState();
			}
		}
	}

	/// <summary>
	/// 操作可能か
	/// </summary>
	/// <returns><c>true</c>, if enable operation was ised, <c>false</c> otherwise.</returns>
	private bool IsEnableOperation()
	{
		// Presses are refused during a cooldown and during MovingNext.
		return !m_IsCoolingTime && (m_State == State.None || m_State == State.Shake || m_State == State.Throwing);
	}

	/// <summary>
	/// ステート：Throwing
	/// </summary>
	private void StateThrowing()
	{
		// Moves the top sprite toward PosMedalTop at 3600 units per second. At 60 fps the step is
		// 60, so a 150-unit gap closes in three frames: 60, 60, 30.
		Vector3 now_pos = this.m_SpriteTop.transform.localPosition;
		Vector2 diff = this.PosMedalTop - new Vector2( now_pos.x, now_pos.y );

		float upd = 3600f * Time.deltaTime;
		bool move_end = true;
		float mag = diff.magnitude;

		if( Mathf.Abs(mag) > upd )
		{
			mag = upd * ((mag > 0f) ? 1f : -1f);
			move_end = false;
		}

		this.m_SpriteTop.transform.localPosition = m_SpriteTop.transform.localPosition
				+ new Vector3( diff.x, diff.y, 0f).normalized * mag;

		if( move_end )
		{
			// Resetting the target to the bottom offset keeps Update's copy from moving the landed
			// sprite.
			this.m_State = State.None;
			this.PosMedalTop = this.PosMedalBottom;
		}
		this.m_IsUpdatedLocalPos = true;
	}

	/// <summary>
	/// メダルを投げる演出を行う
	/// </summary>
	/// <param name="_pos">移動先座標</param>
	public void ThrowingMedal( Vector2 _pos )
	{
		// This makes the target relative to the medal, as SetNextPos measures its move.
		_pos -= new Vector2( transform.localPosition.x, transform.localPosition.y );
		m_State = State.Throwing;
		this.PosMedalTop = _pos;
		// Ends the drag so that OnDrag and StateNone stop moving the top sprite during the throw.
		m_IsNowDragging = false;
	}

	/// <summary>
	/// 押下・解放
	/// </summary>
	private void OnPress( bool _is_press )
	{
		// Input also honours DisableCtrlMask, on top of the whole battle menu.
		MenuStateCtrl.MenuState menu_state = MenuStateCtrl.GetMenuState( 
			MenuStateCtrl.MenuMask.BattleMenuAll | DisableCtrlMask );
		if( menu_state != MenuStateCtrl.MenuState.Show ){
			// ボタンが有効じゃない場合は抜けてしまう。
			return;
		}
		if( _is_press )
		{
			if( IsEnableOperation() )
			{
				m_IsNowDragging = true;
				m_State = State.Shake;
				// Lifts the top sprite 16 units on press.
				this.PosMedalTop = new Vector2(0, 16f);
				m_RemainShakeTime = FLIP_ACCEPT_TIME;
				m_DraggingAmount = Vector2.zero;
				m_LastDragDepth = m_SpriteTop.depth;
				// Depth 50 draws the held medal above the others; release and ResetDragging
				// restore the saved depth.
				m_SpriteTop.depth = 50;
				m_SpriteBottom.enabled = true;
				m_LongTouchTimeCnt = 0f;
			}else{
				// A refused press plays a sound instead.
				MenuBattleMain.PlaySeDisableControlMedalStatic();
			}
		}
		else
		{
			m_IsNowDragging = false;
			m_SpriteTop.depth = m_LastDragDepth;
			if( m_State != State.Throwing ){
				// A throw keeps its target; any other release returns the top sprite to the slot.
				this.PosMedalTop = Vector2.zero;
			}
			if( m_State == State.None || m_State == State.Shake )
			{
				if( !m_IsCoolingTime )
				{
					this.m_SpriteBottom.enabled = false;
				}
			}
			m_LongTouchTimeCnt = -1f;
		}
	}

	/// <summary>
	/// クリック
	/// </summary>
	private void OnClick()
	{
		MenuStateCtrl.MenuState menu_state = MenuStateCtrl.GetMenuState( 
			MenuStateCtrl.MenuMask.BattleMenuAll | DisableCtrlMask );
		if( menu_state != MenuStateCtrl.MenuState.Show ){
			// ボタンが有効じゃない場合は抜けてしまう。
			return;
		}
		Debug.Log("Click!!" + m_DoubleClickTimeCnt);

		// クリックチェック
		if( m_DoubleClickTimeCnt < 0f )
		{
			Debug.Log("ClickStart!!");
			// The first click opens the window that Update closes after DOUOBLE_CLICK_ACCEPT_TIME.
			m_DoubleClickTimeCnt = 0f;
		}
		else if( m_DoubleClickTimeCnt <= DOUOBLE_CLICK_ACCEPT_TIME )
		{
			if( EventDoubleClick != null ){
				EventDoubleClick(this);
			}
		}
	}

	/// <summary>
	/// ドラッグ中
	/// </summary>
	private void OnDrag( Vector2 _delta )
	{
		MenuStateCtrl.MenuState menu_state = MenuStateCtrl.GetMenuState( 
			MenuStateCtrl.MenuMask.BattleMenuAll | DisableCtrlMask );
		if( menu_state != MenuStateCtrl.MenuState.Show ){
			// ボタンが有効じゃない場合は抜けてしまう。
			return;
		}
		if( this.m_IsNowDragging )
		{
			// Screen delta is scaled by the factor from the UI root, so that offsets match the
			// sprites' local units.
			Vector2 amount = _delta * NGUIUtilPos.GetAdjustRation(m_ui_root);
			m_DraggingAmount += amount;

			if( m_State == State.Shake )
			{
				this.PosMedalTop += amount;
				// A drag of (30, 30) totals 42.4 units, which passes 40, so EventFlick gets the
				// total. If it returns true the drag ends, and later drags are ignored until the
				// next press.
				if( m_DraggingAmount.magnitude > 40.0f  )
				{
					bool end = EventFlick( this, m_DraggingAmount );
					if( end )
					{
						m_IsNowDragging = false;
					}
				}
			}
			else
			{
				// After Shake, the top sprite just follows the finger, and StateNone decides on
				// slot moves.
				this.PosMedalTop += amount;
			}
		}
	}

	/// <summary>
	/// ドラッグのリセット
	/// </summary>
	public void ResetDragging()
	{
		// A held medal is released as on lift; if nothing is held, any throw is cancelled and the
		// top sprite snaps back.
		if( m_IsNowDragging )
		{
			m_DraggingAmount = Vector2.zero;
			m_IsNowDragging = false;
			m_SpriteTop.depth = m_LastDragDepth;
			if( m_State != State.Throwing ){
				this.PosMedalTop = Vector2.zero;
			}
			if( m_State == State.None && !m_IsCoolingTime )
			{
				this.m_SpriteBottom.enabled = false;
			}
		}
		else if( m_State == State.Throwing )
		{
			this.PosMedalTop = this.PosMedalBottom;
			this.m_State = State.None;
		}
	}
}
