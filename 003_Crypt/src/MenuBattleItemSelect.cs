/*
 * Shows a conveyor palette of consumable items and lets the player throw one, either by tapping
 * the highlighted item or by pressing it and dragging upward. SetItem fills m_ItemList and keeps
 * the conveyor's ObjectNum equal to its size. The conveyor calls back into AddIcon and RemoveIcon
 * to build and drop icons, and into EventOnPress, EventOnDrag and EventOnClick to report input. A
 * press records the touch point, drags add up into m_DragAmount, and a release or tap calls
 * EventFlick; when it returns true, one item is used up and m_NotUpdatePos keeps that icon where
 * it was thrown. Update moves the pressed icon with the drag, darkens empty items and applies the
 * highlight queued by SetAttentionItem.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アイテム選択UI
/// 
/// メダルパレットの左右に、押下+移動で選択した位置にメダルを配置できる機能を追加
/// </summary>
public class MenuBattleItemSelect : MonoBehaviour
{
	/// <summary>
	/// アイテムを投げる時に呼び出されます。
	/// ドラッグ時はm_DragAmountの値が渡されています。クリック時はVector2.Zeroが渡されています。
	/// </summary>
	/// <param name="_index">選択アイテムのindex</param>
	/// <param name="_drop_offset">投下座標</param>
	/// <param name="_touch_pos">タッチ開始座標</param>
	/// <param name="_drag_amount">m_DragAmount</param>
	/// <param name="_sprite">アイテムアイコンのUISprite</param>
	/// <param name="_clicked">クリックで選択した場合は true</param>
	/// <param name="_medal_hdl">投げたアイテムハンドル</param>
	/// <returns></returns>
	public delegate bool DelegateEventFlick(int _index, Vector2 _drop_offset, Vector2 _touch_pos, Vector2 _drag_amount, UISprite _sprite, bool _clicked, uint _medal_hdl);

	/// <summary>
	/// Per-item state. The id and both counts go through Crypt wrappers and are read and written
	/// via Value. AddIcon fills in the GameObject, sprite and base position, and RemoveIcon clears
	/// the GameObject and sprite.
	/// </summary>
	public class ItemInfo
	{
		private Crypt.cint	m_item_id;
		private Crypt.cuint m_remin_num;
		private Crypt.cuint m_first_remin_num;

		public string			item_name;
		public GameObject		item_go;
		public UISprite			sprite;
		/// <summary>
		/// Local position of the sprite when the icon was built; every reset and the drag offset in
		/// Update start from it.
		/// </summary>
		public Vector3			bese_pos;

		/// <summary>
		/// メダルのID
		/// </summary>
		public	int				item_id{
			get{ return m_item_id.Value;}
			set{ m_item_id.Value  = value;}
		}

		/// <summary>
		/// レジューム時の補正時に使用
		/// </summary>
		public uint first_remain_num{
			get{return m_first_remin_num.Value;}
			set{m_first_remin_num.Value = value;}
		}

		/// <summary>
		/// 今所持している残り枚数
		/// </summary>
		public uint remain_num{
			get{return m_remin_num.Value;}
			set{m_remin_num.Value = value;}
		}
	}

	[SerializeField]
	private MenuCommonConveyor m_conv = null;
	[SerializeField]
	private GameObject ItemBase = null;

	/// <summary>
	/// Invoked without a null check on both the release path and the tap path, so it has to be
	/// assigned before input arrives; only a true result uses up an item.
	/// </summary>
	public DelegateEventFlick EventFlick;
	/// <summary>
	/// Optional; OnCancel checks it for null before passing ThrowMedalInfoHdl.
	/// </summary>
	public System.Action<uint> EventCancel;
	
	private List<ItemInfo> m_ItemList = new List<ItemInfo>();

	private int m_current_attention_item = -1;	// 選択しているメダルのindex
	private int m_next_attention_item = -1;		// 次に選択するメダルのindex
	/// <summary>
	/// Set after a successful EventFlick so that Update and release leave that sprite in place.
	/// OnCancel is refused while it is 0 or more, and OnEnable and ResetBeforeShow clear it.
	/// </summary>
	private int m_NotUpdatePos = -1;			// 投げたメダルで座っくる所。リセットさせないようにする

	// --------------------------------
	// 投下指定で追加した変数
	private UIAnchor m_ui_anchor;	// 親となっているAnchor
	private UIRoot m_ui_root;		// UIRoot
	
	/// <summary>
	/// Set only when the pressed item still has stock; -1 means no icon follows the drag.
	/// </summary>
	private int 	m_PressingIndex = -1;		// 押下中のメダルのindex
	private Vector2 m_DragAmount;				// 設定した投げられる位置
	/// <summary>
	/// True from the press until the first drag passes the angle test; a release while it is still
	/// true throws nothing.
	/// </summary>
	private bool 	m_FirstDragEvent;			// 一番最初のドラッグ
	private bool	m_isPressed;				// 押下中か否か

	private Vector2 m_touch_pos;				// 投げ始めの座標
	// --------------------------------

	public uint ThrowMedalInfoHdl = 0;		//!< 投げるメダルの情報ハンドル
	// --------------------------------

	/// <summary>
	/// 詳細情報の取得
	/// </summary>
	/// <param name="_index"></param>
	/// <returns></returns>
	public ItemInfo GetItemInfo(int _index)
	{
		// Out-of-range indexes, including the -1 used elsewhere for none, return null instead of
		// throwing.
		if(_index < 0 || _index >= m_ItemList.Count)	return null;
		return m_ItemList[_index];
	}

	/// <summary>
	/// 詳細リストの取得
	/// </summary>
	/// <returns></returns>
	public int GetItemInfoNum()
	{
		if(m_ItemList == null)	return 0;
		return m_ItemList.Count;
	}

	/// <summary>
	/// アイテム詳細情報の取得
	/// </summary>
	/// <param name="_item_id"></param>
	/// <returns></returns>
	public ItemInfo SearchItemInfo(uint _item_id)
	{
		// Returns the first entry with a matching id, or null.
		foreach(ItemInfo info in m_ItemList)
		{
			if((uint)info.item_id == _item_id)
			{
				return info;
			}
		}
		return null;
	}

	// --------------------------------

	/// <summary>
	/// 初期化
	/// </summary>
	private void Awake()
	{
		// SetItem sends the count again after each addition, so the conveyor keeps seeing the
		// current list size.
		m_conv.ObjectNum = m_ItemList.Count;
		m_conv.CallbackFuncAddObject = AddIcon;
		m_conv.CallbackFuncRemoveObject = RemoveIcon;
		m_conv.OperateCallbackClick = EventOnClick;
		m_conv.OperateCallbackDrag = EventOnDrag;
		m_conv.OperateCallbackPress = EventOnPress;

		// The anchor and root are used later to turn touch positions and drag deltas into this
		// menu's units.
		m_ui_anchor = NGUIUtilPos.GetUIAnchor(gameObject);
		m_ui_root = NGUIUtilPos.GetUIRootGameObject(gameObject).GetComponent<UIRoot>();
	}

	/// <summary>
	/// Resetで描画した後、各アイテムのSpriteの位置を初期座標にリセットします。
	/// </summary>
	private void OnEnable()
	{
		// Because m_NotUpdatePos is cleared here, the loop below also returns a thrown icon to
		// bese_pos when the menu is shown again.
		m_current_attention_item = -1;
		m_PressingIndex = -1;
		m_NotUpdatePos = -1;

		foreach(ItemInfo info in m_ItemList)
		{
			if(info.sprite != null)
			{
				info.sprite.transform.localPosition = info.bese_pos;
			}
		}
	}

	/// <summary>
	/// アイテム追加
	/// </summary>
	/// <param name="_item_id"></param>
	/// <param name="_remain_num"></param>
	public void SetItem( int _item_id , uint _remain_num )
	{
		ItemInfo info = new ItemInfo();
		info.item_id = _item_id;
		// Both counts start equal. remain_num then drops with each throw, while first_remain_num
		// keeps the starting value for resume correction.
		info.first_remain_num = info.remain_num = _remain_num;

		// If no config entry is found, the name becomes "-" instead of failing.
		GDSItemConfig.ConsumeInfo cnf = GameDataManager.ItemConfig.SearchConsume((uint) _item_id );
		if(cnf != null)
		{
			info.item_name = cnf.GetName();
		}
		else
		{
			info.item_name = "-";
		}

		// ここでリストに格納しちゃいましょう☆
		m_ItemList.Add(info);

		// アイテム個数あたらしくしちゃいましょう☆
		m_conv.ObjectNum = m_ItemList.Count;
	}

	/// <summary>
	/// メダル表示
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_trns"></param>
	private void AddIcon(int _index, Transform _trns)
	{
		if(_index < 0 || _index >= m_ItemList.Count)	return;
		
		// ItemBase is the template: it is switched on only while it is cloned and switched off
		// again at the end, so the template itself stays hidden.
		ItemBase.SetActive(true);
		GameObject trobj_base = Instantiate(ItemBase) as GameObject;
		trobj_base.name = "ItemIcon_" + _index.ToString("d2");
		Transform	trobj = trobj_base.transform;
		trobj.parent = _trns;
		trobj.localPosition = new Vector3( 0.0f , 0.0f , -20.0f );
		trobj.localScale = Vector3.one;
		ItemInfo pInfo = m_ItemList[_index];
		pInfo.item_go = trobj_base;


		UISprite		pSprite = trobj_base.GetComponentInChildren<UISprite>();
		// Read before the sprite may be replaced below, so bese_pos is the template sprite's own
		// local position.
		Vector3			vBesePos = pSprite.transform.localPosition;

		// リクエストしてスプライト設定
		TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem( (uint) pInfo.item_id );
		// The sprite is swapped for one built from the texture only when the texture is usable;
		// otherwise the template sprite stays.
		if( ctx.status == TextureMergeSystem.Status.Usable )
		{
			pSprite = IconManager.CreateRequestNGUIObject( ctx , pSprite.gameObject , false );
		}
		pInfo.sprite = pSprite;
		pInfo.bese_pos = vBesePos;

		UILabel[] uiLabels = trobj_base.GetComponentsInChildren<UILabel>();
		if(uiLabels != null)
		{
			foreach(UILabel pLbl in uiLabels)
			{
				// The label named ItemNum shows the count, and every other label gets the item
				// name.
				if(string.Compare( pLbl.name , "ItemNum" ) == 0)
				{
					pLbl.text = pInfo.remain_num.ToString();
				}
				else
				{
					pLbl.text = pInfo.item_name;
				}
			}
		}

		// The animated child is the highlight. It starts fully transparent, and Update makes it
		// visible when the item is selected.
		MenuCommonAnimation pAnim = trobj_base.GetComponentInChildren<MenuCommonAnimation>();
		if(pAnim != null)
		{
			pSprite = pAnim.gameObject.GetComponent<UISprite>();
			pSprite.alpha = 0.0f;
		}
		ItemBase.SetActive(false);
	}

	/// <summary>
	/// 残り枚数を更新します。
	/// </summary>
	/// <param name="_item_info"></param>
	private void UpdateItemNumLabel(ItemInfo _item_info)
	{
		// Needs item_go to be set, i.e. the icon is currently on the conveyor.
		UILabel[] uiLabels = _item_info.item_go.GetComponentsInChildren<UILabel>();
		if(uiLabels != null)
		{
			foreach(UILabel pLbl in uiLabels)
			{
				if(string.Compare( pLbl.name , "ItemNum" ) == 0)
				{
					pLbl.text = _item_info.remain_num.ToString();
				}
				// Once the stock reaches zero, every label turns gray, not only the count.
				if(_item_info.remain_num <= 0)
				{
					pLbl.color = Color.gray;
				}
			}
		}
	}

	/// <summary>
	/// メダル削除
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_trns"></param>
	private void RemoveIcon(int _index , Transform _trns)
	{
		// Clearing these lets Update, EndAttentionAnime and the reset methods skip this item while
		// it is off the conveyor.
		m_ItemList[_index].item_go = null;
		m_ItemList[_index].sprite = null;

		if(_trns.childCount > 0 && _trns.GetChild(0))
		{
			DestroyImmediate(_trns.GetChild(0).gameObject);
		}
	}

	/// <summary>
	/// メダルパレット押下時に呼ばれます。
	/// </summary>
	/// <param name="_is_press"></param>
	/// <param name="_index"></param>
	/// <returns></returns>
	private bool EventOnPress( bool _is_press , int _index )
	{
		// A negative index means the press hit no item.
		if(_index < 0) return false;

		ItemInfo info = m_ItemList[_index];

		m_isPressed = _is_press;
		if(m_isPressed)
		{
			// A press on an empty item drops the pressed state, so the following drag and release
			// are ignored.
			if(info.remain_num > 0)
			{
				m_PressingIndex = _index;
				MenuBattleMain.PlaySeShakeTouchMedalStatic();
				
				// The touch is made relative to the anchor and scaled by the root ratio. Then y is
				// mirrored against 256, e.g. 56 becomes 200.
				m_touch_pos = (UICamera.currentTouch.pos - NGUIUtilPos.GetRelativeOffsetMenuPos(m_ui_anchor))
								* NGUIUtilPos.GetAdjustRation(m_ui_root);
				m_touch_pos = new Vector2(m_touch_pos.x,256-m_touch_pos.y);	//!< YだけはUGUIにもっていくので補正しておく
				m_DragAmount = Vector2.zero;
				m_FirstDragEvent = true;
			}
			else	m_isPressed = false;
		}
		else if(m_PressingIndex >= 0)
		{

			// Atan2(x, y) measures the angle of the total drag from straight up: 0 for up, rising
			// toward pi for down, with Abs making left and right equal. A drag of (10, 100) gives
			// about 0.1 and throws; (100, 10) gives about 1.47, which is over 1.45, and does not.
			float radian = Mathf.Abs( Mathf.Atan2(m_DragAmount.x,m_DragAmount.y) );

			if(radian < 1.45f && !m_FirstDragEvent)
			{
				// The drop point comes from the icon's grandparent transform, not from the drag,
				// with y raised by 170.
				Vector2 drag_offset = new Vector2(info.sprite.transform.parent.parent.localPosition.x,
												  info.sprite.transform.parent.parent.localPosition.y + 170.0f);
				// The highlight ends whether or not the callback accepts the throw.
				EndAttentionAnime();
				if(EventFlick(_index,drag_offset, m_touch_pos, m_DragAmount, info.sprite, false,ThrowMedalInfoHdl))
				{
					// 残りが０枚になってしまうと、Updateメソッドにより　元位置に戻されてしまうので

					m_NotUpdatePos = _index;
					info.remain_num--;
					// 残り表示も変更できるなら
					UpdateItemNumLabel(info);
				}
			}

			m_PressingIndex = -1;
			// The icon snaps back on release only when no thrown icon is being held in place.
			if(m_NotUpdatePos < 0 && info.sprite != null)
			{
				info.sprite.transform.localPosition = info.bese_pos;
			}
		}
		return true;
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		// Items with no stock and a live icon are tinted dark every frame.
		foreach(ItemInfo info in m_ItemList)
		{
			if(info != null && info.item_go != null && info.remain_num <= 0 && info.sprite != null)
			{
				info.sprite.color = new Color(0.3f,0.3f,0.3f);
			}
		}


		// While a press is active, the pressed icon follows the drag and every other icon, except
		// a held thrown one, is pinned to bese_pos.
		if(m_isPressed)
		{
			for(int i=0;i<m_ItemList.Count;i++)
			{
				ItemInfo info = m_ItemList[i];
				// 元位置と同じだった場合に割り込む
				if(i == m_PressingIndex)
				{
					if(info.sprite != null)
					{
						// Subtracting (0,-8,0) adds 8 to y, so a base of (0,0) with a drag of
						// (5,40) lands at (5,48).
						info.sprite.transform.localPosition = info.bese_pos - new Vector3(0.0f,-8.0f,0.0f) + new Vector3(m_DragAmount.x, m_DragAmount.y , 0.0f);
					}
					continue;
				}
				if(m_NotUpdatePos != i && info.sprite != null)
				{
					info.sprite.transform.localPosition = info.bese_pos;
				}
			}
		}

		// 反映(リソースの読み込み遅延対策)
		if(m_next_attention_item >= 0)
		{
			// 指定したいアイテムが変更した場合
			if(m_current_attention_item != m_next_attention_item)
			{
				// 現在表示中を OFF に戻す
				if(m_current_attention_item >= 0)
				{
					// The old highlight is turned off by switching its animation to list entry 1
					// and restarting the tween.
					ItemInfo info = m_ItemList[m_current_attention_item];
					if(info != null && info.item_go != null)
					{
						MenuCommonAnimation curAnim = info.item_go.GetComponentInChildren<MenuCommonAnimation>();
						if(curAnim != null)
						{
							curAnim.PlayListIndex = 1;
							curAnim.RefreshTween();
						}
					}
				}
				// 変更後のアイテムを表示
				m_current_attention_item = m_next_attention_item;
				// The new highlight becomes opaque, and its animation restarts from list entry 0.
				ItemInfo info2 = m_ItemList[m_current_attention_item];
				if(info2 != null && info2.item_go != null)
				{
					MenuCommonAnimation nextAnim = info2.item_go.GetComponentInChildren<MenuCommonAnimation>();
					if(nextAnim != null)
					{
						// Visible
						UISprite icon = nextAnim.gameObject.GetComponent<UISprite>();
						icon.alpha = 1.0f;

						nextAnim.InitializeParam();
						nextAnim.PlayListIndex = 0;
						nextAnim.RefreshTween();
					}
				}
			}
			// The request is used up even when it matches the current item, so it is not applied
			// again on every frame.
			m_next_attention_item = -1;
		}
	}
	
	/// <summary>
	/// 表示前に 1フレーム分の座標更新と、アイコン表示の消去を行います。
	/// </summary>
	public void ResetBeforeShow()
	{
		// 1フレーム分の座標更新
		m_conv.DoUpdate(true);

		// すべてのアイコン表示をOFFに戻す
		foreach(ItemInfo info in m_ItemList)
		{
			if(info.item_go == null)	continue;

			MenuCommonAnimation pAnim = info.item_go.GetComponentInChildren<MenuCommonAnimation>();
			if(pAnim != null)
			{
				UISprite pSprite = pAnim.gameObject.GetComponent<UISprite>();
				if(pSprite != null)
				{
					pSprite.alpha = 0.0f;
				}
			}
		}
		// Clearing both indexes also drops any highlight that was requested before the reset.
		m_current_attention_item = -1;
		m_next_attention_item = -1;
		m_NotUpdatePos = -1;
	}

	/// <summary>
	/// 選択中メダルをハイライトする
	/// </summary>
	/// <param name="_item_id"></param>
	/// <returns></returns>
	public bool SetAttentionItem( int _item_id )
	{
		// _item_id を内部で探しておきます
		for(int i=0;i<m_ItemList.Count;i++)
		{
			// Only items with stock can be highlighted. The first matching index is queued for the
			// next Update; if none matches, the result is false.
			if(m_ItemList[i].item_id == _item_id && m_ItemList[i].remain_num > 0)
			{
				m_next_attention_item = i;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// メダルパレットのドラッグ時に呼ばれます。
	/// </summary>
	/// <param name="_delta"></param>
	/// <param name="_index"></param>
	/// <returns></returns>
	private bool EventOnDrag(Vector2 _delta , int _index )
	{
		// Drags are ignored after a press on an empty item or after a first drag that was
		// rejected.
		if(!m_isPressed) return true;

		// The bounds check uses the conveyor count, which SetItem keeps equal to the list size.
		if(_index < 0 || _index >= m_conv.ObjectNum)	return true;

		if(m_FirstDragEvent)
		{
			// Only the first drag decides the gesture. If it points more than 1.45 rad from
			// straight up, e.g. a mostly sideways drag, the press ends: the icon stops following,
			// and the release throws nothing.
			float radian = Mathf.Abs( Mathf.Atan2(_delta.x,_delta.y) );
			if(radian > 1.45f)
			{
				m_isPressed = false;
				return true;
			}
			m_FirstDragEvent = false;
		}

		// 入力座標を加算して表示
		m_DragAmount += _delta * NGUIUtilPos.GetAdjustRation(m_ui_root);

		return false;
	}

	/// <summary>
	/// 選択中メダルをハイライト終了
	/// </summary>
	public void EndAttentionAnime()
	{
		// The highlight is hidden by alpha only, without switching its animation. Clearing the
		// index makes EventOnClick ignore later taps on that item until it is highlighted again.
		if(m_current_attention_item >= 0)
		{
			ItemInfo info = m_ItemList[m_current_attention_item];
			if(info != null && info.item_go != null)
			{
				MenuCommonAnimation pAnim = info.item_go.GetComponentInChildren<MenuCommonAnimation>();
				if(pAnim != null)
				{
					UISprite icon= pAnim.gameObject.GetComponent<UISprite>();
					icon.alpha = 0.0f;
				}
			}
			m_current_attention_item = -1;
		}
	}
	
	/// <summary>
	/// 選択アイテムの初期化
	/// </summary>
	public void ResetInitialPosition()
	{
		// Moves every built icon back, including one held after a throw, and leaves all indexes
		// unchanged.
		foreach(ItemInfo info in m_ItemList)
		{
			if(info != null && info.sprite != null)
			{
				info.sprite.transform.localPosition = info.bese_pos;
			}
		}
	}

	/// <summary>
	/// メダルパレットタップ時に呼ばれます。
	/// </summary>
	/// <param name="_index"></param>
	/// <returns></returns>
	private bool EventOnClick(int _index)
	{
		// A tap throws only when it hits the item that is already highlighted; every tap returns
		// false.
		if(m_current_attention_item != _index)	return false;
		ItemInfo info = m_ItemList[_index];

		m_PressingIndex = -1;
		if(info.remain_num > 0)
		{
			EndAttentionAnime();
			UISprite sprite = info.sprite;
			if(sprite != null)
			{
				Vector2 drag_offset = new Vector2(sprite.transform.parent.parent.localPosition.x,
												  sprite.transform.parent.parent.localPosition.y + 170.0f);
				// 残りが０枚になってしまうと、Updateメソッドにより　元位置に戻されてしまうので
				if(EventFlick(_index,drag_offset, Vector2.zero, Vector2.zero, info.sprite, true,ThrowMedalInfoHdl))
				{
					m_NotUpdatePos = _index;
					info.remain_num--;
					// 残り表示も変更できるなら
					UpdateItemNumLabel(info);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// キャンセル処理が確定した時に呼ばれます。
	/// </summary>
	/// <param name="_go"></param>
	private void OnCancel(GameObject _go)
	{
		// 投げている最中はキャンセルできない
		if(m_NotUpdatePos >= 0) return;
		
		// The highlight ends first, and then the current handle is reported if a listener is set.
		EndAttentionAnime();
		if(EventCancel != null)
		{
			EventCancel(ThrowMedalInfoHdl);
		}
	}

	/// <summary>
	/// レジューム時の補正処理に使用
	/// </summary>
	/// <param name="_item_id"></param>
	/// <param name="_first_remine_num"></param>
	/// <param name="_remain_num"></param>
	public void SetResumeItemInfo(int _item_id,int _first_remine_num, int _remain_num)
	{
		// Every entry with the id is updated, and the ints are cast to uint. Labels are not
		// touched here.
		for(int i=0;i<m_ItemList.Count;i++)
		{
			if(m_ItemList[i].item_id == _item_id)
			{
				m_ItemList[i].first_remain_num = (uint)_first_remine_num;
				m_ItemList[i].remain_num = (uint)_remain_num;
			}
		}
	}
}
