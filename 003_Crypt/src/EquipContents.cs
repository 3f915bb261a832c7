/*
 * Makes an item icon draggable and throwable toward equip slots. Awake adds a MenuThrowContents
 * that reports press, click, drag, throw and hold to this object by message name. A press stores
 * the touch position and the conveyor scroll lock. Drag, hold and throw each pass through
 * IsThrowCheck and then ThrowCtrl, which compares the direction with two fixed panel targets and
 * creates one temporary EquipIcon under Equip2Script's icon root. A thrown icon flies to its
 * target on its own; a held icon follows the touch in Update until release, when Update sends it
 * OnDrop and the scroll lock is restored.
 */
using UnityEngine;


public class EquipContents : MonoBehaviour
{
	private enum Dir
	{
		None = 0,
		Up = 1,
		Down = 2,
	}

	public delegate void OnThrow(EquipContents _contents);

	/// <summary>
	/// Z depth given to every temporary icon position.
	/// </summary>
	public const float THROW_DEF_Z = -50.0f;

	//----------------------------------------------
	public static readonly Vector2 TRG_POS		= new Vector2(320.0f, -1072.0f);
	public static readonly Vector2 TRG_UP_POS	= new Vector2(320.0f, -400.0f);
	//----------------------------------------------
	private Vector2		m_tch_pos = Vector2.zero;
	/// <summary>
	/// The single temporary icon for this press; CreateIcon does nothing while it is set, and
	/// Update clears it on release.
	/// </summary>
	private GameObject	m_temp_obj;

	private UIRoot		m_ui_root;
	/// <summary>
	/// Set when a gesture matches neither target; it blocks further throws until the next press
	/// clears it.
	/// </summary>
	private bool		m_is_ctrl_lock;
	/// <summary>
	/// Ensures the error sound plays at most once per press.
	/// </summary>
	private bool		m_is_se_play;
	//--------------------------------------------------
	public MainMenuItemIcon	ItemIcon	{ get; set; }
	public MenuCommonObject IconOffset	{ get; set; }

	public bool		IsRemoveIcon		{ get; set; }

	public int		SeIconCatch			{ get; set; }
	public int		SeIconRelease		{ get; set; }
	
	public INVENTORY_HANDLE	TouchEquipHandle{ get; set; }

	public Equip2Script		EquipScript	{ get; set; }

	public int				ErrorSE		{ get; set; }

	//----------------------------------------------------
	MenuThrowContents m_throw;
	//----------------------------------------------------
	bool		m_is_save_enabled_drag;

	//-------------------------------------------------------
	private void Awake()
	{
		m_ui_root = NGUIUtilPos.GetUIRootGameObject(gameObject).GetComponent<UIRoot>();

		// スローに必要なコンポーネント追加
		m_throw = gameObject.AddComponent<MenuThrowContents>();
		m_throw.Reciver = this.gameObject;

		// MenuThrowContents delivers these events by name, so the strings must match the handler
		// methods below.
		m_throw.OnClickEvent	= "OnClickEvent";
		m_throw.OnDragEvent		= "OnDragEvent";
		m_throw.OnPressEvent	= "OnPressEvent";
		m_throw.OnThrowEvent	= "OnThrowEvent";
		m_throw.OnHoldEvent		= "OnHoldEvent";
	}

	//-------------------------------------------------------
	void Start()
	{

	}

	//-------------------------------------------------------
	void Update()
	{
		// 離した時
		if(!m_throw.IsPressed && m_temp_obj != null){
			// 決定音
			SoundManager.Play(SND_TYP.SE, SeIconRelease);

			// On release, an icon still in Catch, meaning it was held and not thrown, is dropped
			// onto the original sprite's object; EquipIcon.OnDrop then decides whether it goes to
			// a slot or returns. The reference is cleared either way, and the icon animates itself
			// from then on.
			EquipIcon icon = m_temp_obj.GetComponent<EquipIcon>();
			if(icon != null && icon.MoveState == EquipIcon.State.Catch){
				icon.SendMessage("OnDrop", ItemIcon.IconSprite.gameObject);
			}
			m_temp_obj = null;
		}

		// アイコンを少し上げる
		if(m_throw.IsPressed){
			// Lifts the source icon while it is pressed.
			IconOffset.OffsetPosition = Equip2Script.PRESS_ICON_OFFSET;
		}else{
			IconOffset.OffsetPosition = Vector3.zero;
		}

		if(m_throw.IsPressed){
			UpdatePos();
		}
	}

	//-------------------------------------------------------
	void UpdatePos()
	{
		if(InputTouch.GetTouchCount() == 0){
			return;
		}
		// 何も射出されていない
		if(m_temp_obj == null){
			return;
		}
		// 範囲選択済み.
		EquipIcon icon = m_temp_obj.GetComponent<EquipIcon>();
		// Once an icon is thrown (Target state), the touch no longer moves it.
		if(icon.MoveState != EquipIcon.State.Catch){
			return;
		}
		Vector2 pos = CalcTouchPos();

		m_temp_obj.transform.localPosition = new Vector3(pos.x, pos.y, THROW_DEF_Z);
	}

	//-----------------------------------------------------
	private Vector2 CalcTouchPos()
	{
		// スケール
		float scale = NGUIUtilPos.GetAdjustRation(m_ui_root);

		// 入力座標取得
		Vector2 pos = InputTouch.GetTouchPos(0);
		// sc is screen height over design height, and ss is half the unused horizontal width. For
		// example, on a screen twice the design height and 2.5 times its width, sc is 2 and ss is
		// a quarter of the design width in pixels.
		float sc = Screen.height / Common.UI.ScreenSize.y;
		float ss = (Screen.width - sc * Common.UI.ScreenSize.x) * 0.5f;
		pos.x -= ss;

		pos.x *= scale;
		pos.y *= scale;
		// The touch y is multiplied by the adjust ratio and then has the design height subtracted,
		// so the result is a negative UI y.
		pos.y = pos.y - Common.UI.ScreenSize.y;

		return pos;
	}
	
	//-----------------------------------------------------
	void OnPressEvent(MenuThrowContents.PressInfo _press)
	{
		// A press is ignored while any EquipIcon exists under the conveyor; releases still pass so
		// the scroll lock is restored.
		if(_press.m_is_pressed && IsExistIcon){
			return;
		}
		if(_press.m_is_pressed){
			// The lock value saved here is put back on release, because ThrowCtrl forces the lock
			// on during a recognised gesture.
			m_is_save_enabled_drag = EquipScript.Conveyor.m_ScrollLock;

			// 操作ロック
			m_is_ctrl_lock = false;
			m_is_se_play = false;

			m_tch_pos = CalcTouchPos();
		}else{
			EquipScript.Conveyor.m_ScrollLock = m_is_save_enabled_drag;
		}
	}
	
	//-----------------------------------------------------
	void OnClickEvent(MenuThrowContents.ClickInfo _click)
	{
		// Taps are ignored while a thrown icon is still flying.
		if(EquipScript.RunningTargetIcon){
			return;
		}
		EquipScript.OnIconTouchEvent(this, TouchEquipHandle, true);
	}

	//-----------------------------------------------------
	private void OnDragEvent(MenuThrowContents.DragInfo _drag)
	{
		if(!IsThrowCheck()){
			return;
		}

		// Drags count only after MenuThrowContents reaches Hold.
		if(m_throw.ThrowState != MenuThrowContents.State.Hold){
			return;
		}

		// Normalised because ThrowCtrl compares unit vectors through dot products.
		ThrowCtrl(false, _drag.m_delta.normalized);
	}

	//--------------------------------------------------
	private void OnThrowEvent(MenuThrowContents.ThrowInfo _throw)
	{
		if(!IsThrowCheck()){
			return;
		}
		// A zero direction would give a dot product of 0, an angle of 90 degrees and then a
		// control lock, so it is skipped.
		if(_throw.m_dir == Vector2.zero){
			return;
		}
		ThrowCtrl(true, _throw.m_dir);
	}

	//--------------------------------------------------
	private void OnHoldEvent(MenuThrowContents.HoldInfo _hold)
	{
		if(!IsThrowCheck()){
			return;
		}
		if(_hold.m_dir == Vector2.zero){
			return;
		}
		ThrowCtrl(false, _hold.m_dir);
	}

	//--------------------------------------------------
	private bool IsThrowCheck()
	{
		// Checks run in this order: pressed, not locked, sub-weapon slot open for sub weapons,
		// equippable by the player's gender, job and job level, not already equipped by the
		// current job (error sound once per press), and icon not off screen.
		if(!m_throw.IsPressed){
			return false;
		}

		if(m_is_ctrl_lock){
			return false;
		}

		uint item_id = PlayDataManager.InventoryStatus.GetItemID(TouchEquipHandle);
		// サブ武器の場合はサブ装備枠が解放されているかチェック
		if(!TouchEquipHandle.IsNull && MenuUtil.IsCheckItemTypeToEquipParts(GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON, item_id) && !Equip2Script.IsEnableSubWeapon(EquipScript.CharaStatus)){
			return false;
		}

		GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(item_id, GameDataCommon.JOB.NONE);
		if(equip_info != null){
			GDDCharaStatus     status = PlayDataManager.PlayerData.PlayerStatus;
			GameDataCommon.GENDER gender = status.CharaMake.GetGender();
			GameDataCommon.JOB    job    = status.CurJobID;
			byte                  job_lv = status.CurJobLv;

			// 装備可能でない場合はスロー禁止
			if(!equip_info.IsEnableEquip(gender, job, job_lv)){
				return false;
			}
		}

		if(IsCheckEquip()){
			if(!m_is_se_play){
				SoundManager.Play(SND_TYP.SE, ErrorSE);
				m_is_se_play = true;
			}
			return false;
		}
		// 射出移動先が画面外なら射出不可.
		if(IsCheckScreenOut()){
			return false;
		}
		return true;
	}

	//----------------------------------------------
	private void ThrowCtrl(bool _is_throw, Vector2 _dir)
	{
		bool is_throw = _is_throw;

		// This object's panel-space position, taken from the translation column of its matrix.
		Matrix4x4 mtx = NGUIUtilPos.CalcMatrixToPanel(this.gameObject);
		Vector2 this_pos = mtx.GetColumn(3);

		Vector2 target_down		= TRG_POS;
		Vector2 target_up		= TRG_UP_POS;

		Vector2 vec_down	= (target_down- this_pos).normalized;
		Vector2 vec_up		= (target_up- this_pos).normalized;

		Vector2 touch_dir	= _dir;

		// 内積で角度を求める.
		float dot_d = Vector2.Dot(vec_down, touch_dir);
		float dot_up = Vector2.Dot(vec_up, touch_dir);

		// ベクトル間の角度を求める
		float deg_d	= Mathf.Acos(dot_d) * Mathf.Rad2Deg;
		float deg_up = Mathf.Acos(dot_up) * Mathf.Rad2Deg;

		Dir dir = Dir.None;

		if(Mathf.Abs(deg_d)<45.0f)
		{
			// A throw of an icon without ItemInfo is turned into a held icon.
			if(_is_throw && ItemIcon.ItemInfo==null){
				is_throw = false;
			}
			dir = Dir.Down;
			EquipScript.Conveyor.m_ScrollLock = true;
		}
		else if(Mathf.Abs(deg_up)<45.0f && !EquipScript.ItemStatus.IsVisible)
		{
			if(_is_throw && ItemIcon.ItemInfo==null){
				is_throw = false;
			}
			dir = Dir.Up;
			EquipScript.Conveyor.m_ScrollLock = true;
		}
		else{
			// Neither direction matched, so gestures are locked until the next press.
			m_is_ctrl_lock = true;
			return;
		}


		// アイコン生成
		CreateIcon(is_throw, dir);
	}

	//--------------------------------------------------
	private bool IsExistIcon
	{
		get
		{
			if(EquipScript.Conveyor.GetComponentInChildren<EquipIcon>() != null){
				return true;
			}
			return false;
		}
	}
	//--------------------------------------------------
	private bool IsCheckEquip()
	{
		if(TouchEquipHandle.IsNull){
			return false;
		}
		// The equip slot set is picked by the character's current job index.
		GDDPlayerData.EquipHandle equip = PlayDataManager.PlayerData.EquipHandleList[EquipScript.CharaStatus.CurJobIndex];
		foreach(INVENTORY_HANDLE handle in equip.equip_slot){
			if(TouchEquipHandle.key == handle.key){
				return true;
			}
		}
		return false;
	}

	//--------------------------------------------------
	private bool IsCheckScreenOut()
	{
		// The icon's left-top corner is the sum of its parent's and grandparent's local positions,
		// and its size is WinSprite's scale. It counts as off screen when it extends more than 20%
		// of its width past either edge: at width 100, a left x of -25 is beyond the -20 limit.
		Vector3 left_top = this.transform.parent.parent.localPosition + this.transform.parent.localPosition;
		Vector3 right_bottom = left_top + new Vector3(ItemIcon.WinSprite.transform.localScale.x, -ItemIcon.WinSprite.transform.localScale.y, 0.0f);
		float offset_val = (ItemIcon.WinSprite.transform.localScale.x * 0.2f);// 左右それぞれ20%オフセット
		if(left_top.x < -offset_val){
			return true;
		}
		if(right_bottom.x > Common.UI.ScreenSize.x + offset_val){
			return true;
		}
		return false;
	}

	//--------------------------------------------------
	private void CreateIcon(bool _is_throw, Dir _dir)
	{
		if(m_temp_obj != null){
			return;
		}
		// Passes false here, while a plain click passes true.
		EquipScript.OnIconTouchEvent(this, TouchEquipHandle, false);
		// スプライトを消す.
		ItemIcon.IconSprite.enabled = false;

		m_temp_obj = MenuLayoutParts.CreateChild("Temp", EquipScript.IconRoot, EquipScript.IconRoot.layer);
		m_temp_obj.transform.localPosition = new Vector3(m_tch_pos.x, m_tch_pos.y, THROW_DEF_Z);

		// 掴み音
		if(SeIconCatch != 0){
			SoundManager.Play(SND_TYP.SE, SeIconCatch);
		}

		BoxCollider collider = m_temp_obj.AddComponent<BoxCollider>();
		collider.size = new Vector3(124.0f, 124.0f, 1.0f);

		EquipIcon icon = m_temp_obj.AddComponent<EquipIcon>();
		icon.SourceObject	= ItemIcon.IconSprite.transform.parent.gameObject;
		icon.IconSprite		= ItemIcon.IconSprite;
		icon.EquipItemHandle = TouchEquipHandle;
		icon.TargetEquipInfo = GetTargetEquipInfo();
		icon.MoveState		= EquipIcon.State.Catch;
		// Default target, replaced below for a downward throw.
		icon.TargetPos		= new Vector3(TRG_UP_POS.x, TRG_UP_POS.y, THROW_DEF_Z);
		icon.EquipScript	= EquipScript;


		GameObject obj_s = MenuLayoutParts.CreateChild("Sprite", m_temp_obj, m_temp_obj.layer);
		UISprite sprite = obj_s.AddComponent<UISprite>();
		sprite.atlas = ItemIcon.IconSprite.atlas;
		sprite.spriteName = ItemIcon.IconSprite.spriteName;
		sprite.depth = 5;
		sprite.pivot = UIWidget.Pivot.Center;
		sprite.transform.localScale = Equip2Script.ICON_SIZE;
		
		if(_is_throw){
			if(_dir == Dir.Up){
				icon.TargetPos		= new Vector3(TRG_UP_POS.x, TRG_UP_POS.y, THROW_DEF_Z);
			}else if(_dir == Dir.Down){
				// Centre of the target slot's background: half its scale with y flipped, added to
				// the slot parent's position. A 100×80 background at (200,-300) gives (250,-340).
				Vector3 ofs = Vector3.Scale(icon.TargetEquipInfo.m_BgSprite.transform.localScale*0.5f, new Vector3(1.0f, -1.0f, 1.0f));
				Vector2 trg = icon.TargetEquipInfo.m_Parent.transform.localPosition + ofs;
				icon.TargetPos = new Vector3(trg.x, trg.y, THROW_DEF_Z);
			}
			icon.MoveState = EquipIcon.State.Target;

			// Blocks clicks until EquipIcon clears this at the end of its flight.
			EquipScript.RunningTargetIcon = true;
		}else{
			// A held icon is placed under the touch immediately.
			UpdatePos();
		}
	}

	//--------------------------------------------------
	private Equip2Script.EquipInfo GetTargetEquipInfo()
	{
		// With no handle there is no target slot info.
		if(TouchEquipHandle.IsNull){
			return null;
		}

		uint item_id = PlayDataManager.InventoryStatus.GetItemID(TouchEquipHandle);
		GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(item_id, GameDataCommon.JOB.NONE);

		return Equip2Script.GetSameTypeEquipInfo(EquipScript.EquipSlot, equip_info);
	}
}
