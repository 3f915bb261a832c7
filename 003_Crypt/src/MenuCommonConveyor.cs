/*
 * Runs a recycled NGUI scroll list. UpdatePanel builds a fixed pool of node objects grouped into
 * layers: one column when scrolling horizontally, one row when scrolling vertically. The pool
 * covers the visible grid plus padding layers at each end. Each frame DoUpdate applies momentum,
 * clamps the scroll offset, releases layers that left the index window and binds idle layers to
 * new object indexes, reporting both through the add and remove callbacks. NGUI press, drag and
 * click messages drive hit-testing, scrolling, scroll-bar dragging and the Operate callbacks. Set
 * the sizes before ObjectNum, because its setter builds the pool when none exists; Reset destroys
 * the pool so the next ObjectNum assignment builds it again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuCommonConveyor : IgnoreTimeScale 
{
	/// <summary>
	/// Selects the scroll axis. Separators are only counted, positioned and shown for Vertical;
	/// with Horizon they are stored but ignored.
	/// </summary>
	private enum ScrollType
	{
		Vertical,	// for バーチカルスクロール
		Horizon,	// for ホライズンスクロール
	};

	private enum InitPositioningType
	{
		Centering,	// センタリング配置
		NotCentering,	// 非センタリング配置
	};

	private enum PositioningType
	{
		Centering,	// センタリング配置
		NotCentering,	// 非センタリング配置
	};

	[SerializeField]
	private ScrollType m_ScrollType = ScrollType.Horizon;

	/// <summary>
	/// Visible area in UI units, measured right and downward from this transform's origin;
	/// UpdatePanel divides it by m_ObjectSize to get the visible grid.
	/// </summary>
	[SerializeField] private Vector2 m_PanelSize = Vector2.zero;

	/// <summary>
	/// Extra room allowed past the last object along the scroll axis; it widens the clamp in
	/// LimitVirtualArea and is subtracted from the content length that scroll-bar sizing uses.
	/// </summary>
	[SerializeField] private float m_LimitPaddingSpaceEnd = 0f;
	[SerializeField]
	public Vector2 m_ObjectSize = Vector2.zero;

	[SerializeField]
	public Vector2 m_SeparatorSize = Vector2.zero;

	/// <summary>
	/// Number of extra layers pooled beyond each end of the visible layers, so partly visible
	/// layers on both edges stay bound.
	/// </summary>
	[SerializeField] private int m_PaddingObjectNum = 1;

#region Property
	public UnityEngine.Vector2 PanelSize
	{
		get { return m_PanelSize; }
		set { m_PanelSize = value; }
	}
#endregion

	[SerializeField] private InitPositioningType m_InitPositioningType = InitPositioningType.NotCentering;

	[SerializeField] private PositioningType m_PositioningType = PositioningType.NotCentering;

	/// <summary>
	/// Layers currently bound to object indexes, kept in ascending index order: DoUpdate appends
	/// forward-filled layers and inserts backward-filled ones at the front, and it reads the first
	/// and last entries as the bound range.
	/// </summary>
	private List<MenuCommonConveyorNode[]> m_NodeUsed = null;

	/// <summary>
	/// Idle layers waiting to be bound; their nodes carry ObjectIndex -1 once released.
	/// </summary>
	private List<MenuCommonConveyorNode[]> m_NodeRest = null;

	private List<MenuCommonConveyorSeparator> m_Separators = new List<MenuCommonConveyorSeparator>();
	/// <summary>
	/// Total object count. Assigning it through ObjectNum also derives m_ObjectGridX and
	/// m_ObjectGridY.
	/// </summary>
	[SerializeField] private int m_ObjectNum = 0;

#region Property
	public int ObjectNum
	{
		get { return m_ObjectNum; }
		set 
		{ 
			m_ObjectNum = value; 
			// The pool and the panel grid are built only when no pool exists, so later changes to
			// PanelSize or ObjectSize are not applied until Reset has run.
			if((null == m_NodeUsed) || (null == m_NodeRest))
			{
				UpdatePanel();
			}
			if(m_ScrollType == ScrollType.Vertical)
			{
				// Rounds up to whole layers. For example, with 3 columns and 10 objects, 10 / 3 =
				// 3 with remainder 1, giving 4 rows.
				m_ObjectGridX = m_PanelGridX;
				m_ObjectGridY = m_ObjectNum / m_ObjectGridX;
				if((m_ObjectNum % m_ObjectGridX) > 0)
				{
					m_ObjectGridY += 1;
				}
			}
			else
			{
				m_ObjectGridY = m_PanelGridY;
				m_ObjectGridX = m_ObjectNum / m_ObjectGridY;
				if((m_ObjectNum % m_ObjectGridY) > 0)
				{
					m_ObjectGridX += 1;
				}
			}
		}

	}
#endregion

	/// <summary>
	/// Total columns and rows of the whole content, derived in the ObjectNum setter; the layer
	/// count along the scroll axis caps the index window in DoUpdate.
	/// </summary>
	public int m_ObjectGridX = 0;

	public int m_ObjectGridY = 0;

	/// <summary>
	/// Visible columns and rows, at least 1 each, set by UpdatePanel.
	/// </summary>
	public int m_PanelGridX = 0;

	public int m_PanelGridY = 0;

	private UIRoot m_UiRoot = null;

	private UIAnchor m_UiAnchor = null;

	/// <summary>
	/// Object indexes of the current interaction; -1 means none. m_ClickedObjectIndex is set on
	/// release only when no drag took place.
	/// </summary>
	public int m_SelectObjectIndex = -1;

	public int m_PressedObjectIndex = -1;

	public int m_ClickedObjectIndex = -1;

	public int m_DragObjectIndex = -1;

	/// <summary>
	/// Scroll offset of the content. When scrolling horizontally x runs from 0 toward negative
	/// values; when scrolling vertically y runs from 0 toward positive values. LimitVirtualArea
	/// clamps both axes.
	/// </summary>
	[SerializeField]
	public Vector2 m_PanelPosOnVirtualArea = Vector2.zero;

	/// <summary>
	/// Offset seen by the previous DoUpdate; the difference from the current offset gives the
	/// scroll direction and triggers rebinding.
	/// </summary>
	[SerializeField]
	public Vector2 m_PanelPosOnVirtualAreaLast = Vector2.zero;

	/// <summary>
	/// Called with (pressed, index) on press and release; returning false during a press stops
	/// scrolling for that press. The index can be -1 when the press hit no node.
	/// </summary>
	public System.Func<bool, int, bool> OperateCallbackPress;

	/// <summary>
	/// Called with the drag delta and the dragged index; a false result clears m_IsDraggable so the
	/// list stops scrolling for the rest of the press.
	/// </summary>
	public System.Func<Vector2, int, bool> OperateCallbackDrag;

	public System.Func<int, bool> OperateCallbackClick;
	/// <summary>
	/// Called on every press and release before any other handling.
	/// </summary>
	public System.Func<bool, bool> OperateCallbackPressAction;
	/// <summary>
	/// Asked on each drag; a false result cancels momentum and skips all further drag handling for
	/// that event.
	/// </summary>
	public System.Func<bool> OperateIsDragEventCallbackClick;
	public System.Func<Vector2, bool> OperateCallbackDragAction;

	public MenuCommonConveyorNode m_PressedObjectNode = null;

	public MenuCommonConveyorNode m_DragObjectNode = null;

	public UIScrollBar m_ScrollBar = null;

	public bool m_PressScrollBar = false;

	public Vector2 m_ScrollPressPosition = Vector2.zero;

	// スクロールバーボタン
	public GameObject m_ScrollButton = null;
	/// <summary>
	/// Flick velocity. OnDragEvent adds to it and DoUpdate decays it and applies it while not
	/// pressed.
	/// </summary>
	private Vector3 m_Momentum = Vector3.zero;

	public float m_MomentumAmount = 0f;
	// ボックスコライダーのオフセット
	[SerializeField] public Vector2 m_ColliderCenterOffset = Vector2.zero;

	/// <summary>
	/// Only its y component is used: it adds height to the BoxCollider so the scroll bar area also
	/// receives input.
	/// </summary>
	public Vector2 m_ScrollBarColliderSize = Vector2.zero;

	/// <summary>
	/// Set by OnPressEvent; while true, DoUpdate still decays momentum but does not move the
	/// content with it.
	/// </summary>
	private bool m_Pressed = false;

	public bool m_ScrollLock = false;

	// クリッピング
#region Property
	[SerializeField] private UIDrawCall.Clipping m_PanelClipping = UIDrawCall.Clipping.AlphaClip;
	public UIDrawCall.Clipping PanelClipping
	{
		get { return m_PanelClipping; }
		set { m_PanelClipping = value; }
	}
#endregion

#region Property
	[SerializeField] public Vector2 m_PanelSoftness = Vector2.one * 40f;
	public Vector2 PanelSoftness
	{
		get { return m_PanelSoftness; }
		set { m_PanelSoftness = value; }
	}
#endregion

	// クリッピングオフセット
#region Property
	[SerializeField] public Vector2 m_PanelPosOffset = Vector2.zero;
	public Vector2 PanelPosOffset
	{
		get { return m_PanelPosOffset; }
		set { m_PanelPosOffset = value; }
	}
#endregion

#region Property
	[SerializeField] private Vector2 m_PanelSizeOffset = Vector2.zero;
	public Vector2 PanelSizeOffset
	{
		get { return m_PanelSizeOffset; }
		set { m_PanelSizeOffset = value; }
	}
#endregion

#region Property
	[SerializeField] private float m_PanelAlpha = 1f;
	public float PanelAlpha
	{
		get { return m_PanelAlpha; }
		set { m_PanelAlpha = value; }
	}
#endregion

#region Property
	[SerializeField] private bool m_EnableNodeHasPanel = false;

	[SerializeField] private UIAtlas m_PanelExtraAtlas = null;
	public UIAtlas PanelExtraAtlas
	{
		get { return m_PanelExtraAtlas; }
		set { m_PanelExtraAtlas = value; }
	}

	[SerializeField] private UIFont m_PanelExtraFont = null;
	public UIFont PanelExtraFont
	{
		get { return m_PanelExtraFont; }
		set { m_PanelExtraFont = value; }
	}
#endregion

#region Property
	public UnityEngine.Vector2 ObjectSize
	{
		get { return m_ObjectSize; }
		set { m_ObjectSize = value; }
	}
#endregion

	private float m_ScrollBarMinLength = 0f;

	private float m_ScrollBarMaxLength = 1.0f;

#region Property
	public float ScrollBarMinLength
	{
		get { return m_ScrollBarMinLength; }
		// Clamp01 keeps both bar lengths in 0..1, the range NGUI's barSize takes.
		set { m_ScrollBarMinLength = Mathf.Clamp01(value); }
	}
#endregion

#region Property
	public float ScrollBarMaxLength
	{
		get { return m_ScrollBarMaxLength; }
		set { m_ScrollBarMaxLength = Mathf.Clamp01(value); }
	}
#endregion

	private void Awake()
	{
		// Caches the UI root and anchor used to convert touch positions and drag deltas into UI
		// units; press handling reads both.
		GameObject root_object = NGUIUtilPos.GetUIRootGameObject(this.gameObject);
		if(null != root_object)
		{
			m_UiRoot = root_object.GetComponent<UIRoot>();
		}
		m_UiAnchor = NGUIUtilPos.GetUIAnchor(this.gameObject);
	}
	
	public void UpdatePanel()
	{
		// Resets scale so the pixel sizes below match the node positions directly.
		this.transform.localScale = Vector3.one;
		// Visible grid from whole objects only. For example, a 400x300 panel with 100x120 objects
		// gives 4 columns and 2 rows; a panel smaller than one object still counts as 1.
		int x_num = Mathf.FloorToInt(m_PanelSize.x / m_ObjectSize.x);
		int y_num = Mathf.FloorToInt(m_PanelSize.y / m_ObjectSize.y);
		if(x_num == 0)
		{
			x_num = 1;
		}
		if(y_num == 0)
		{	
			y_num = 1;
		}	
		m_PanelGridX = x_num;
		m_PanelGridY = y_num;

		// Builds layers along the scroll axis. In the example above, scrolling horizontally with
		// one padding layer gives 4 + 2 = 6 layers of 2 nodes each, 12 nodes in all.
		int extend = m_ScrollType == ScrollType.Horizon ? m_PanelGridX : m_PanelGridY;
		int node_layers = extend + m_PaddingObjectNum*2;
		int node_num = m_ScrollType == ScrollType.Horizon ? m_PanelGridY : m_PanelGridX;
		if(null == m_NodeUsed)
		{
			m_NodeUsed = new List<MenuCommonConveyorNode[]>();
		}
		if(null == m_NodeRest)
		{
			m_NodeRest = new List<MenuCommonConveyorNode[]>();
		}
		for(int j=0; j<node_layers; j++)
		{
			m_NodeRest.Add(new MenuCommonConveyorNode[node_num]);
			for(int k=0; k<m_NodeRest[j].Length; k++)
			{
				GameObject obj = new GameObject();
				obj.name = "cnvynode_" + j.ToString("d02") + "_" + k.ToString("d02");
				obj.layer = this.gameObject.layer;
				Transform tr = obj.transform;
				// Each node is a child of this transform, so node positions share this object's
				// local space.
				tr.parent = transform;
				tr.localPosition = Vector3.zero;
				tr.localScale = Vector3.one;
				MenuCommonConveyorNode script = obj.AddComponent<MenuCommonConveyorNode>();
				AddPanel(obj);
				m_NodeRest[j][k] = script;
			}
		}
		
		BoxCollider collider = this.GetComponent<BoxCollider>();
		if(null == collider){
			collider = this.gameObject.AddComponent<BoxCollider>();
		}
		// The panel extends right and downward from the origin, so its centre lies at half width
		// and minus half height; the offsets shift it and the scroll-bar height only enlarges it.
		// NGUI sends press, drag and click messages to the object that owns this collider.
		collider.center = new Vector3(m_PanelSize.x*0.5f + m_ColliderCenterOffset.x, -m_PanelSize.y*0.5f + m_ColliderCenterOffset.y, 0.0f);
		collider.size = new Vector3(m_PanelSize.x, m_PanelSize.y + m_ScrollBarColliderSize.y, 1.0f);

	}

	private void AddPanel(GameObject _obj)
	{
		// Only when nodes have their own panel does each node object, and each separator object,
		// get a MenuCommonConveyorPanel configured with this conveyor's clipping, atlas and font.
		bool bEnableNodeHasPanel = m_EnableNodeHasPanel;
		if(bEnableNodeHasPanel){
			MenuCommonConveyorPanel panel_com = _obj.AddComponent<MenuCommonConveyorPanel>();
			panel_com.Conveyor = this;
			panel_com.Panel.clipping = PanelClipping;
			panel_com.Panel.ExtraAtlas = PanelExtraAtlas;
			panel_com.Panel.ExtraFont = PanelExtraFont;
		}
	}

	private void ResetPanel(GameObject _obj)
	{
		bool bEnableNodeHasPanel = m_EnableNodeHasPanel;
		if(bEnableNodeHasPanel){
			MenuCommonConveyorPanel panel_com = _obj.GetComponent<MenuCommonConveyorPanel>();
			if(panel_com && panel_com.Panel){
				// Turning the panel off and on again makes Unity run its disable and enable
				// handlers, so a recycled node's panel starts again from a fresh state.
				panel_com.Panel.enabled = false;
				panel_com.Panel.enabled = true;
			}
		}
	}

	private void LateUpdate()
	{
	}
	
	/// <summary>
	/// Registers a separator placed before the given object index. Its GameObject is positioned and
	/// shown by DoUpdate only when scrolling vertically.
	/// </summary>
	public void AddSeparactor(int _objectIndex, GameObject _gameObject)
	{
		MenuCommonConveyorSeparator sep = new MenuCommonConveyorSeparator();
		sep.ObjectIndex = _objectIndex;
		sep.ViewGameObject = _gameObject;
		AddPanel(_gameObject);
		m_Separators.Add(sep);
	}
	
	private int GetSeparactorCount()
	{
		return m_Separators.Count;
	}
	
	private int CountSeparactorsByNode(MenuCommonConveyorNode _node)
	{
		return CountSeparactorsByObjIndex(_node.ObjectIndex);
	}
	
	/// <summary>
	/// Counts the separators at or before the index, because each of them pushes the object further
	/// down. For example, with separators at indexes 0 and 6, index 6 gives 2. The count is always
	/// 0 when scrolling horizontally.
	/// </summary>
	private int CountSeparactorsByObjIndex(int _objectIndex)
	{
		if(ScrollType.Horizon == m_ScrollType)
		{
			return 0;
		}
		int count = 0;
		for(int i=0; i<m_Separators.Count; i++)
		{
			if(m_Separators[i].ObjectIndex <= _objectIndex)
			{
				count += 1;
			}
		}
		return count;
	}
	
	private bool HasSeparactorByNode(MenuCommonConveyorNode _node)
	{
		return HasSeparactorByObjIndex(_node.ObjectIndex);
	}
	
	private bool HasSeparactorByObjIndex(int _objectIndex)
	{
		if(ScrollType.Horizon == m_ScrollType)
		{
			return false;
		}
		if(m_PanelGridX <= 1)
		{
			for(int i=0; i<m_Separators.Count; i++)
			{
				if(m_Separators[i].ObjectIndex == _objectIndex)
				{
					return true;
				}
			}
		}
		else
		{
			// Rounds down to the start of the row, so any object in a row matches a separator
			// registered at the row's first index. For example, with 3 columns, index 7 becomes 6.
			int index = _objectIndex /m_PanelGridX * m_PanelGridX;
			for(int i=0; i<m_Separators.Count; i++)
			{
				if(m_Separators[i].ObjectIndex == index)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	private float GetPositionByNode(MenuCommonConveyorNode _node)
	{
		return GetPositionByObjIndex(_node.ObjectIndex);
	}
	
	/// <summary>
	/// Distance of the object's layer from the start of the content along the scroll axis, with
	/// separators included. For example, scrolling vertically with 3 columns, 100-high objects,
	/// 20-high separators and separators at 0 and 6, index 7 is in row 2, so the result is 200 + 2
	/// * 20 = 240.
	/// </summary>
	private float GetPositionByObjIndex(int _objectIndex)
	{
		switch(m_ScrollType)
		{
		case ScrollType.Horizon:
		{
			int sep_count = CountSeparactorsByObjIndex(_objectIndex);
			int count = m_PanelGridY <= 1 ? _objectIndex : _objectIndex /m_PanelGridY;
			return count*m_ObjectSize.x + sep_count*m_SeparatorSize.x;
		}
		case ScrollType.Vertical:
		{
			int sep_count = CountSeparactorsByObjIndex(_objectIndex);
			int count = m_PanelGridX <= 1 ? _objectIndex : _objectIndex /m_PanelGridX;
			return count*m_ObjectSize.y + sep_count*m_SeparatorSize.y;
		}
		}
		return 0f;
	}
	
	private float GetPositionBySepIndex(int _SeaparatorIndex)
	{
		if(ScrollType.Horizon == m_ScrollType)
		{
			return 0f;
		}
		if((null == m_Separators) || (m_Separators.Count <= _SeaparatorIndex))
		{
			return 0f;
		}
		// The separator sits directly before its object. With the example above, a separator at
		// index 6 lies at 240 - 20 = 220.
		return GetPositionByObjIndex(m_Separators[_SeaparatorIndex].ObjectIndex) - m_SeparatorSize.y;
	}

	private void Update()
	{
		DoUpdate(false);
	}

	public void DoUpdate(bool _bForce)
	{
		bool bForceUpdateChild = false;
		if(m_Momentum.magnitude > 0.0001f)
		{
			float rtDelta = UpdateRealTimeDelta();
			// Momentum decays by NGUI's spring dampening at strength 9, using the real-time delta
			// from the IgnoreTimeScale base, so it keeps moving when the game's time scale is
			// changed.
			Vector3 offset = NGUIMath.SpringDampen(ref m_Momentum, 9f, rtDelta);
			if(m_Pressed == false)
			{
				m_PanelPosOnVirtualArea.x += offset.x;
				m_PanelPosOnVirtualArea.y += offset.y;
			}
		}
		else
		{
			m_Momentum = Vector3.zero;
		}
		// Clamping happens before the change vector is taken, so motion pushed past the ends does
		// not count as movement.
		LimitVirtualArea();
		
		Vector2 changeVectorOfVirtualArea = m_PanelPosOnVirtualArea - m_PanelPosOnVirtualAreaLast;
		m_PanelPosOnVirtualAreaLast = m_PanelPosOnVirtualArea;
		
		// Without a pool there is nothing to lay out, and the scroll bar is not updated either.
		if((null == m_NodeUsed) || (null == m_NodeRest))
		{
			return;
		}
		bool bForceUpdate = _bForce || m_NodeUsed.Count <= 0;
		// Rebinds when forced, when nothing is bound yet, when the offset moved, or when idle
		// layers remain to be filled.
		if( bForceUpdate || changeVectorOfVirtualArea != Vector2.zero || m_NodeRest.Count > 0 )
		{
			int maxObjectGridCount = m_ScrollType == ScrollType.Horizon ? m_ObjectGridX : m_ObjectGridY;
			// 表示されるノードを収納できる数
			int countNodeFillPanel = m_ScrollType == ScrollType.Horizon ? m_PanelGridX : m_PanelGridY;
			// 実際に生成されるノードの最大数
			int countNodeWhole = countNodeFillPanel + m_PaddingObjectNum*2;
			int countNodeOneLayer = m_ScrollType == ScrollType.Horizon ? m_PanelGridY : m_PanelGridX;
			// オブジェクトのサイズ
			float objSize = m_ScrollType == ScrollType.Horizon ? m_ObjectSize.x : m_ObjectSize.y;
			float sepSize = m_ScrollType == ScrollType.Horizon ? m_SeparatorSize.x : m_SeparatorSize.y;
			// 仮想エリアからODが出ているノードの数（配置し直す）
			int movedNodeCount = 0;
			// 仮想エリアから外れているノードの数（新しくノードを生成した数）
			int breakOffNodeCount = 0;
			// 仮想エリア上の現在のノードの配列
			int nowNodeIndexHead = -1;
			int nowNodeIndexTail = -1;
			
			// offset vertical方向の仮想エリアのはみ出し
			float regionHead = m_ScrollType == ScrollType.Horizon ? -m_PanelPosOnVirtualArea.x : m_PanelPosOnVirtualArea.y;
			float regionTail = (m_ScrollType == ScrollType.Horizon ? -m_PanelPosOnVirtualArea.x + m_PanelSize.x : m_PanelPosOnVirtualArea.y + m_PanelSize.y) - objSize;
			// 現在位置のオブジェクトインデックス
			int nowObjnectIndex = (int)(regionHead/(objSize+sepSize));
			// 現在位置のオブジェクトインデックスの位置がNGUI幅の位置でどこまでか
			while(true)
			{
				// Advances to the first layer that starts at or after the panel's leading edge; a
				// partly visible layer before it is covered by the padding subtracted below.
				float now_pos = GetPositionByObjIndex(nowObjnectIndex * countNodeOneLayer);
				if(regionHead <= now_pos)
				{
					break;
				}
				nowObjnectIndex++;
			}
			
			nowNodeIndexHead = nowObjnectIndex - m_PaddingObjectNum;
			if(nowNodeIndexHead < 0)
			{
				nowNodeIndexHead = 0;
			}
			
			// Continues from the head layer to the first layer starting at or past regionTail; the
			// padding added after it makes the tail exclusive.
			while(true)
			{
				float now_pos = GetPositionByObjIndex(nowObjnectIndex * countNodeOneLayer);
				if(regionTail <= now_pos)
				{
					break;
				}
				nowObjnectIndex++;
			}
			nowNodeIndexTail = nowObjnectIndex + m_PaddingObjectNum;
			
			
			// Caps the window at the real layer count and at the pool size, keeps at least one
			// layer, and ensures head is below tail. For example, scrolling horizontally with
			// 100-wide objects, a 400-wide panel, padding 1 and x = -250: head 250 and tail 550
			// give layers 3 and 6, so the window is layers 2 to 7.
			if(nowNodeIndexTail > maxObjectGridCount)
			{
				nowNodeIndexTail = maxObjectGridCount;
			}
			
			if((nowNodeIndexTail - nowNodeIndexHead) > countNodeWhole)
			{
				nowNodeIndexTail = nowNodeIndexHead + countNodeWhole;
			}
			
			if(nowNodeIndexTail > maxObjectGridCount){
				nowNodeIndexTail = maxObjectGridCount;
			}
			if(nowNodeIndexTail <= 0){
				nowNodeIndexTail = 1;
			}
			if(nowNodeIndexHead == nowNodeIndexTail)
			{	// 逆上った時など、現在のノードの終点Indexが開始Indexに追いついた時は-1しておく
				nowNodeIndexHead = nowNodeIndexTail - 1;
			}
			// floor
			nowNodeIndexHead = nowNodeIndexHead * countNodeOneLayer;
			nowNodeIndexTail = nowNodeIndexTail * countNodeOneLayer;
			
			
			// OD越えノードを無効化
			if(m_NodeUsed.Count > 0)
			{
				for(int i=0; i<m_NodeUsed.Count; i++)
				{
					// A layer is judged by its first node, since its nodes hold consecutive
					// indexes.
					MenuCommonConveyorNode node = m_NodeUsed[i][0];
					
					if((nowNodeIndexHead <= node.ObjectIndex) && (node.ObjectIndex < nowNodeIndexTail))
					{
						for(int j=0; j<m_NodeUsed[i].Length; j++)
						{
							// Layers still in the window only receive the current scroll offset.
							m_NodeUsed[i][j].Offset = m_PanelPosOnVirtualArea;
						}
					}
					else
					{
						for(int j=0; j<m_NodeUsed[i].Length; j++)
						{
							node = m_NodeUsed[i][j];
							if(null != CallbackFuncRemoveObject)
							{
								// The remove callback sees each node's old index before it is
								// cleared to -1.
								CallbackFuncRemoveObject.Invoke(node.ObjectIndex, node.transform);
							}
							ResetPanel(node.gameObject);
							node.ObjectIndex = -1;
						}
						m_NodeRest.Add(m_NodeUsed[i]);
						m_NodeUsed.RemoveAt(i);
						// Steps back after RemoveAt so the next layer, which shifted into this
						// slot, is not skipped.
						i -= 1;
						movedNodeCount += 1;
					}
				}
			}
			
			int lastSeek = -1;
			int lastObjIndex = -1;
			if(m_NodeUsed.Count > 0)
			{
				// Bound range, inclusive start and exclusive end, read from the first and last
				// layers; this relies on m_NodeUsed staying in ascending order.
				lastSeek = m_NodeUsed[0][0].ObjectIndex;
				lastObjIndex = m_NodeUsed[m_NodeUsed.Count - 1][0].ObjectIndex + countNodeOneLayer;
			}
			if(m_NodeRest.Count > 0)
			{
				// rest の入れ替え(使用中ノードにないレストを捜してマッピング)
				if((lastSeek != nowNodeIndexHead) || (lastObjIndex != nowNodeIndexTail))
				{
					bool isIncreased = false;
					// Direction of filling: the sign of this frame's motion, or with no motion,
					// the end with the larger gap (forward when nothing is bound). Forward filling
					// starts after the last bound layer; backward filling starts one layer before
					// the first and steps negatively.
					float changeValue = m_ScrollType == ScrollType.Horizon ? -changeVectorOfVirtualArea.x : changeVectorOfVirtualArea.y;
					if(0f == changeValue)
					{
						if(lastSeek < 0 && lastObjIndex < 0)
						{
							isIncreased = true;
						}
						else
						{
							isIncreased = (nowNodeIndexTail - lastObjIndex) >= (lastSeek - nowNodeIndexHead) ? true : false;
						}
					}
					else
					{
						isIncreased = changeValue > 0f ? true : false;
					}
					int seekStep = countNodeOneLayer;
					int seekStart = 0;
					if(isIncreased)
					{	// 増えた
						if(m_NodeUsed.Count <= 0)
						{	// 新規
							seekStart = nowNodeIndexHead;
						}
						else
						{
							seekStart = lastObjIndex;
						}
					}
					else
					{	// 減った
						if(m_NodeUsed.Count <= 0)
						{	// 新規
							seekStart = nowNodeIndexTail - countNodeOneLayer;
						}
						else
						{
							seekStart = lastSeek - countNodeOneLayer;
						}
						seekStep *= -1;
					}
					
					// 入れ替え
					int usedCount = m_NodeUsed.Count;
					if((lastSeek != nowNodeIndexHead) || (lastObjIndex != nowNodeIndexTail))
					{
						int seek = seekStart;
						while(m_NodeRest.Count > 0)
						{
							if(!((nowNodeIndexHead <= seek) && (seek < nowNodeIndexTail)))
							{
								break;
							}
							// Nodes of a layer share one scroll-axis position and are spread along
							// the other axis, with y negative because the layout grows downward.
							float current_pos = GetPositionByObjIndex(seek);
							for(int j=0; j<countNodeOneLayer; j++)
							{
								MenuCommonConveyorNode _node = m_NodeRest[0][j];
								switch(m_ScrollType)
								{
								case ScrollType.Horizon:
									_node.Position = new Vector2(current_pos, -j*m_ObjectSize.y);
									break;
								case ScrollType.Vertical:
									_node.Position = new Vector2(j*m_ObjectSize.x, -current_pos);
									break;
								}
								// In a partial last layer these indexes can pass ObjectNum. For
								// example, with 10 objects and 3 per layer the window ends at 12,
								// so the add callback also receives 10 and 11.
								_node.ObjectIndex = seek + j;
								_node.Active = true;
								_node.Offset = m_PanelPosOnVirtualArea;
								if(null != CallbackFuncAddObject)
								{
									CallbackFuncAddObject.Invoke(_node.ObjectIndex, _node.transform);
								}
							}
							
							if(seekStep < 0)
							{
								// Backward-filled layers go to the front to keep m_NodeUsed
								// ascending.
								m_NodeUsed.Insert(0, m_NodeRest[0]);
							}
							else
							{
								m_NodeUsed.Add(m_NodeRest[0]);
							}
							m_NodeRest.RemoveAt(0);
							
							seek += seekStep;
							breakOffNodeCount += 1;
							
							// Unless forced, and when layers hold more than one node: on first
							// display layers are bound until the visible layers are filled, and
							// after that one layer per frame. Layers of a single node have no such
							// limit.
							if(!bForceUpdate)
							{
								if(countNodeOneLayer > 1)
								{	// 表示オブジェクトが１行以上ある場合
									if(usedCount < countNodeFillPanel)
									{	// 初期表示の場合は、埋まるまで生成して抜ける
										if(breakOffNodeCount >= countNodeFillPanel)
										{
											break;
										}
									}
									else
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			
			
			// 空席の入れ替え
			if(m_NodeRest.Count > 0)
			{
				// Idle nodes also follow the scroll offset, so all pooled nodes share the same
				// offset.
				foreach(var _node in m_NodeRest)
				{
					foreach(var node in _node)
					{
						if(null != node)
						{
							node.Offset = m_PanelPosOnVirtualArea;
						}
					}
				}
			}

			if(m_ScrollType == ScrollType.Vertical)
			{
				bool[] bVisibleSeps = new bool[m_Separators.Count];
				for(int i=0; i<m_Separators.Count; i++)
				{
					int nObjIndex = m_Separators[i].ObjectIndex;
					// A separator is shown only while its object index lies in the bound window,
					// placed by its content position plus the current scroll y.
					if((nowNodeIndexHead <= nObjIndex) && (nObjIndex < nowNodeIndexTail))
					{
						bVisibleSeps[i] = true;
						m_Separators[i].ViewGameObject.transform.localPosition = 
							new Vector3(0, -GetPositionBySepIndex(i) + m_PanelPosOnVirtualArea.y, 0);
					}
					else
					{
						bVisibleSeps[i] = false;
					}
				}
				if(bForceUpdate)
				{	// 強制更新
					for(int i=0; i<m_Separators.Count; i++)
					{
						GameObject obj = m_Separators[i].ViewGameObject;
						if(null != obj)
						{
							obj.SetActive(bVisibleSeps[i]);
						}
					}
				}
				else
				{	// 通常更新
					// Calls SetActive only on a change, unlike a forced update, which sets every
					// separator.
					for(int i=0; i<m_Separators.Count; i++)
					{
						GameObject obj = m_Separators[i].ViewGameObject;
						if(null != obj)
						{
							if(obj.activeSelf != bVisibleSeps[i])
							{
								obj.SetActive(bVisibleSeps[i]);
							}
						}
					}
				}
			}
		}

		UpdateScrollBar();
		
		if(bForceUpdateChild)
		{
			ForceUpdateChild();
		}
	}

	/// <summary>
	/// Unbinds and destroys every pooled node and nulls both lists, so the next ObjectNum
	/// assignment builds a new pool. Separators and the scroll offset are cleared unless the flags
	/// keep them.
	/// </summary>
	public void Reset(bool _bKeepVirtualArea = false, bool _bKeepSeparator = false)
	{
		m_IsDraggable = false;

		if(null != m_NodeUsed)
		{
			while(m_NodeUsed.Count > 0)
			{
				m_NodeRest.Add(m_NodeUsed[0]);
				m_NodeUsed.RemoveAt(0);
			}
			m_NodeUsed.Clear();
			m_NodeUsed = null;
		}
		if(null != m_NodeRest)
		{
			// The remove callback and the panel reset run only when a remove callback is set; idle
			// nodes are reported with index -1.
			if(null != CallbackFuncRemoveObject){
				foreach(var _node in m_NodeRest)
				{
					foreach(var node in _node)
					{
						if(null != node)
						{
							CallbackFuncRemoveObject.Invoke(node.ObjectIndex, node.transform);
							ResetPanel(node.gameObject);
						}
					}
				}
			}
			if(null != CallbackFuncResetObject)
			{
				// The reset callback always receives 0.
				CallbackFuncResetObject.Invoke(0);
			}
			foreach(var _node in m_NodeRest)
			{
				foreach(var node in _node)
				{
					if(null != node)
					{
						// Destroyed at once, not at frame end, so a pool built right after this
						// call does not coexist with the old nodes.
						DestroyImmediate(node.gameObject);
					}
				}
			}
			m_NodeRest.Clear();
			m_NodeRest = null;
		}
		if(!_bKeepSeparator)
		{
			// Only the list is cleared; the separator GameObjects are left as they are.
			m_Separators.Clear();
		}
		if(!_bKeepVirtualArea)
		{
			m_PanelPosOnVirtualArea = Vector2.zero;
			m_PanelPosOnVirtualAreaLast = Vector2.zero;
		}

		m_SelectObjectIndex = -1;
		m_PressedObjectIndex = -1;
		m_PressedObjectNode = null;
		m_DragObjectIndex = -1;
		m_DragObjectNode = null;
		m_ClickedObjectIndex = -1;

		m_Momentum = Vector3.zero;
	}
	
	public void LimitVirtualArea()
	{
		// Clamps both axes whatever the scroll type. When not centering, horizontal x is kept
		// between panel width minus content width and 0. For example, a 400-wide panel with 20
		// columns of 100 allows -1600 to 0. When centering, the first and last objects stop at the
		// panel centre. If the content is shorter than the panel, the later check wins and the
		// offset rests at the left limit.
		float moveLimitLeft = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.x/2.0f - m_ObjectSize.x/2.0f : 0f;
		float moveLimitRight = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.x/2.0f + m_ObjectSize.x/2.0f : m_PanelSize.x;
		if(m_ScrollType == ScrollType.Horizon)
		{
			moveLimitRight += m_LimitPaddingSpaceEnd;
		}
		if(m_PanelPosOnVirtualArea.x + m_ObjectSize.x * m_ObjectGridX < moveLimitRight)
		{
			m_PanelPosOnVirtualArea.x = moveLimitRight - m_ObjectSize.x * m_ObjectGridX;
		}
		if(m_PanelPosOnVirtualArea.x > moveLimitLeft)
		{
			m_PanelPosOnVirtualArea.x = moveLimitLeft;
		}
		
		float moveLimitTop = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.y/2.0f - m_ObjectSize.y/2.0f : 0f;
		float moveLimitBottom = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.y/2.0f + m_ObjectSize.y/2.0f : m_PanelSize.y;
		if(ScrollType.Vertical == m_ScrollType)
		{
			moveLimitBottom += m_LimitPaddingSpaceEnd;
			// Separators add content height, so subtracting them here raises the upper y limit.
			// For example, 10 rows of 100 with a 300-high panel and two 20-high separators allow y
			// up to 1000 - (300 - 40) = 740. The top check runs last, so short content rests at
			// the top limit.
			moveLimitBottom += - m_SeparatorSize.y * GetSeparactorCount();
		}
		if(m_PanelPosOnVirtualArea.y > m_ObjectSize.y * m_ObjectGridY - moveLimitBottom)
		{
			m_PanelPosOnVirtualArea.y = m_ObjectSize.y * m_ObjectGridY - moveLimitBottom;
    	}
		if(m_PanelPosOnVirtualArea.y < moveLimitTop)
		{
			m_PanelPosOnVirtualArea.y = moveLimitTop;
    	}
	}
	
	/// <summary>
	/// These getters repeat the bounds from LimitVirtualArea; UpdateScrollBar uses them to map the
	/// clamped offset onto 0..1.
	/// </summary>
	private float GetPanelLimitLeft()
	{
		float moveLimitLeft = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.x/2.0f - m_ObjectSize.x/2.0f : 0f;
		
		return moveLimitLeft;
	}
	
	private float GetPanelLimitRight()
	{
		float moveLimitRight = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.x/2.0f + m_ObjectSize.x/2.0f : m_PanelSize.x;
		if(m_ScrollType == ScrollType.Horizon)
		{
			moveLimitRight += m_LimitPaddingSpaceEnd;
		}
		return moveLimitRight;
	}
	
	private float GetPanelLimitTop()
	{
		float moveLimitTop = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.y/2.0f - m_ObjectSize.y/2.0f : 0f;
		
		return moveLimitTop;
	}
	
	private float GetPanelLimitBottom()
	{
		float moveLimitBottom = m_PositioningType == (int)PositioningType.Centering ?
			m_PanelSize.y/2.0f + m_ObjectSize.y/2.0f : m_PanelSize.y;
		if(ScrollType.Vertical == m_ScrollType)
		{
			moveLimitBottom += m_LimitPaddingSpaceEnd;
			moveLimitBottom += - m_SeparatorSize.y * GetSeparactorCount();
		}
		
		return moveLimitBottom;
	}
	
	public void UpdateScrollBar()
	{
		if(null == m_ScrollBar)
		{
			return;
		}
		float forColor = 0;
		if(ScrollType.Horizon == m_ScrollType)
		{
			float moveLimitRight = GetPanelLimitRight();
			// region1 is the most negative allowed x, so dividing maps the start to 0 and the end
			// to 1. For example, x = -800 with region1 = -1600 gives 0.5, and a 400 panel over
			// 2000 of content gives a bar size of 0.2. A zero region returns early, leaving the
			// bar unchanged.
			float region1 = moveLimitRight - m_ObjectSize.x * m_ObjectGridX;
			if(0f == region1)
			{
				return;
			}
			float region2 = m_ObjectSize.x * m_ObjectGridX - m_LimitPaddingSpaceEnd;
			if(0f == region2)
			{
				return;
			}
			m_ScrollBar.barSize = Mathf.Clamp(m_PanelSize.x/region2, m_ScrollBarMinLength, m_ScrollBarMaxLength);
			m_ScrollBar.scrollValue = m_PanelPosOnVirtualArea.x/region1;
			// The bar gets alpha 1 only when the content is longer than the panel; otherwise alpha
			// is 0.
			if(region1 < 0)
			{
				forColor = 1;
			}
		}
		if(ScrollType.Vertical == m_ScrollType)
		{
			float moveLimitBottom = GetPanelLimitBottom();
			// Here region1 is the largest allowed y, and the bar shows when it is positive.
			float region1 = (m_ObjectSize.y * m_ObjectGridY) - moveLimitBottom;
			if(0f == region1)
			{
				return;
			}
			float region2 = m_ObjectSize.y * m_ObjectGridY - m_LimitPaddingSpaceEnd;	
			if(0f == region2)
			{
				return;
			}
			m_ScrollBar.barSize = Mathf.Clamp(m_PanelSize.y/region2, m_ScrollBarMinLength, m_ScrollBarMaxLength);
			m_ScrollBar.scrollValue = m_PanelPosOnVirtualArea.y/region1;
			if(region1 > 0)
			{
				forColor = 1;
			}
		}
		if(m_ScrollBar.alpha != forColor)
		{
			m_ScrollBar.alpha = forColor;
		}
		
		if (m_ScrollButton != null)
		{
			// While the bar is being dragged and visible, the button follows the foreground at the
			// offset where the press landed; ForceUpdate on the bar first moves the foreground to
			// the current scroll value.
			if(m_PressScrollBar && forColor == 1)
			{
				m_ScrollButton.gameObject.SetActive(true);
				m_ScrollBar.ForceUpdate();
				Vector3 pos = NGUIUtilPos.GetLocalPosOnWidgetFromPanel(m_ScrollBar.foreground.gameObject);
				m_ScrollButton.transform.localPosition = new Vector3(
					-pos.x + m_ScrollPressPosition.x, -pos.y + m_ScrollPressPosition.y, m_ScrollButton.transform.localPosition.z);
			}
			else
			{
				m_ScrollButton.gameObject.SetActive(false);
			}
		}
	}

	public void ForceUpdate()
	{
		DoUpdate(true);

		ForceUpdateChild();
	}

	/// <summary>
	/// Asks every bound node to refresh itself after a forced layout.
	/// </summary>
	private void ForceUpdateChild()
	{
		if(null != m_NodeUsed)
		{
			foreach(var _node in m_NodeUsed)
			{
				foreach(var node in _node)
				{
					node.ForceUpdate();
				}
			}
		}
	}

	public bool m_IsDraggable = false;
	
	/// <summary>
	/// Add fires after a node is bound and positioned; Remove fires before a node is unbound or
	/// destroyed.
	/// </summary>
	public System.Action<int, Transform> CallbackFuncAddObject;
	public System.Action<int, Transform> CallbackFuncRemoveObject;
	public System.Action<int> CallbackFuncResetObject;
	
	public void OnDragEvent(UnityEngine.Vector2 _delta)
	{
		// Any drag cancels a pending click, even while disabled.
		m_ClickedObjectIndex = -1;

		if(enabled == false)
		{
			return;
		}
		
		if(null != OperateCallbackDragAction)
		{
			OperateCallbackDragAction(_delta);
		}

		if(null != OperateIsDragEventCallbackClick)
		{
			bool isError = OperateIsDragEventCallbackClick();
			if(!isError)
			{
				ResetDrag();
				return;
			}
		}

		if(m_PressScrollBar)
		{
			if(m_ScrollType == ScrollType.Horizon)
			{
				// Dragging the bar moves the content by the ratio of content length to panel
				// length, negated because content moves opposite to the bar. For example, 2000 of
				// content in a 400 panel turns a 10-unit drag into 50. Bar dragging ignores
				// m_ScrollLock.
				float moveLimit = m_ObjectSize.x * m_ObjectGridX - m_LimitPaddingSpaceEnd;	// 要素幅-最後の余白
				float val = -_delta.x;
				val *= (moveLimit/m_PanelSize.x);
				m_PanelPosOnVirtualArea += new Vector2(val, 0) * NGUIUtilPos.GetAdjustRation(m_UiRoot);
			}
			if(m_ScrollType == ScrollType.Vertical)
			{
				float moveLimit = m_ObjectSize.y * m_ObjectGridY - m_LimitPaddingSpaceEnd;
				float val = -_delta.y;
				val *= (moveLimit/m_PanelSize.y);
				m_PanelPosOnVirtualArea += new Vector2(0, val) * NGUIUtilPos.GetAdjustRation(m_UiRoot);
			}
			m_Momentum = Vector3.zero;
			return;
		}
		// A drag that starts on a pressed node makes it the drag target, which later suppresses
		// the click on release.
		if(null != m_PressedObjectNode)
		{
			m_DragObjectNode = m_PressedObjectNode;
			m_DragObjectIndex = m_PressedObjectIndex;
		}

		if((null != m_DragObjectNode) && (null != OperateCallbackDrag))
		{
			if(m_DragObjectIndex < ObjectNum)
			{
				bool isOK = OperateCallbackDrag(_delta, m_DragObjectIndex);
				if(m_IsDraggable && !isOK)
				{
					m_IsDraggable = false;
				}
			}
		}
		if(false == m_ScrollLock)
		{
			if(m_IsDraggable)
			{
				if(m_ScrollType == ScrollType.Horizon)
				{
					m_PanelPosOnVirtualArea += new Vector2(_delta.x, 0) * NGUIUtilPos.GetAdjustRation(m_UiRoot);
				}
				if(m_ScrollType == ScrollType.Vertical)
				{
					m_PanelPosOnVirtualArea += new Vector2(0, _delta.y) * NGUIUtilPos.GetAdjustRation(m_UiRoot);
				}
				// Momentum grows only along the scroll axis, from the raw delta. For example, from
				// 0 with a delta of 10 and m_MomentumAmount 35, the target is 3.5 and the lerp
				// gives 2.345; an amount of 0 adds nothing.
				Vector3 vel = Vector3.zero;
				if(m_ScrollType == ScrollType.Horizon)
				{
					vel.x = _delta.x;
				}
				if(m_ScrollType == ScrollType.Vertical)
				{
					vel.y = _delta.y;
				}
				m_Momentum = Vector3.Lerp(m_Momentum, m_Momentum + vel * (0.01f * m_MomentumAmount), 0.67f);
			}
		}

	}
	
	public void OnPressEvent(bool _is_press)
	{
		if(false == enabled)
		{
			return;
		}
		
		if(null != OperateCallbackPressAction)
		{
			OperateCallbackPressAction(_is_press);
		}
		m_Pressed = _is_press;
		
		if(_is_press)
		{
			m_ClickedObjectIndex = -1;
			m_DragObjectNode = null;
			m_DragObjectIndex = -1;
			
			// Press handling runs only when no node press is in progress.
			if (m_PressedObjectNode == null)
			{
				// ドラッグできる場合
				m_IsDraggable = true;
				
				//押した時の座標を取得する
				Vector2 pos = (UICamera.currentTouch.pos - NGUIUtilPos.GetRelativeOffsetMenuPos(m_UiAnchor))
					* NGUIUtilPos.GetAdjustRation(m_UiRoot);
				
				// Shifts y by the root's manual height, or half of it, according to the anchor
				// side before the scroll bar hit test.
				if(m_UiAnchor.side == UIAnchor.Side.Top || m_UiAnchor.side == UIAnchor.Side.TopLeft
				   || m_UiAnchor.side == UIAnchor.Side.TopRight){
					pos = new Vector2(pos.x, pos.y - m_UiRoot.manualHeight);
				}
				else if(m_UiAnchor.side == UIAnchor.Side.Center || m_UiAnchor.side == UIAnchor.Side.Left
				        || m_UiAnchor.side == UIAnchor.Side.Right){
					pos = new Vector2(pos.x, pos.y - (m_UiRoot.manualHeight / 2.0f));
				}
				
				// スクロールバーの座標取得
				if(null != m_ScrollBar && null != m_ScrollBar.foreground)
				{
					Vector2 forePos = NGUIUtilPos.GetLocalPosOnWidgetFromPanel(m_ScrollBar.foreground.gameObject);
					Vector2 _pos; _pos.x = -forePos.x; _pos.y = -forePos.y;
					// For top, centre and bottom pivots the foreground is centred on its x; other
					// pivots extend right from x. Its size is read from localScale, extending
					// downward, and the stored press offset later positions the scroll button.
					if(UIWidget.Pivot.Top == m_ScrollBar.foreground.pivot ||
					   UIWidget.Pivot.Center == m_ScrollBar.foreground.pivot ||
					   UIWidget.Pivot.Bottom == m_ScrollBar.foreground.pivot)
					{
						float half_val = (m_ScrollBar.foreground.transform.localScale.x/2.0f);
						if (pos.x >= (_pos.x - half_val) && pos.x <= (_pos.x + half_val) && pos.y <= _pos.y &&
						    pos.y >= (_pos.y - m_ScrollBar.foreground.transform.localScale.y))
						{
							// スクロールバーを押した
							m_PressScrollBar = true;
							m_ScrollPressPosition = pos - new Vector2(-forePos.x, -forePos.y);
						}
					}
					else
					{
						if (pos.x >= _pos.x && pos.x <= (_pos.x + m_ScrollBar.foreground.transform.localScale.x) && pos.y <= _pos.y &&
						    pos.y >= (_pos.y - m_ScrollBar.foreground.transform.localScale.y))
						{
							// スクロールバーを押した
							m_PressScrollBar = true;
							m_ScrollPressPosition = pos- new Vector2(-forePos.x, -forePos.y);
						}
					}
				}
				
				// Accumulates scale and position up the parents until reaching the child of the
				// UIAnchor, so the press point is expressed in this conveyor's local space, where
				// the nodes lie.
				Vector3 localPosition = transform.localPosition;
				Transform target = transform;
				while(null == target.parent.GetComponent<UIAnchor>())
				{
					target = target.parent;
					localPosition = Vector3.Scale(localPosition, target.localScale);
					localPosition += target.localPosition;
				}
				pos = new Vector2(pos.x - localPosition.x, pos.y - localPosition.y);
				
				{	// move upper
					m_PressedObjectNode = SearchPositionNode(pos);
					if(null != m_PressedObjectNode)
					{
						m_PressedObjectIndex = m_PressedObjectNode.ObjectIndex;
					}
				}
				
				// With no node hit the index is -1, which still passes this check, so the callback
				// receives -1.
				if((null != OperateCallbackPress) && (m_PressedObjectIndex < ObjectNum))
				{
					bool isOK = OperateCallbackPress(true, m_PressedObjectIndex);
					if(m_IsDraggable && !isOK)
					{
						m_IsDraggable = false;
					}
				}
				// A new press stops any flick.
				m_Momentum = Vector3.zero;
			}
		}
		else
		{
			m_PressScrollBar = false;
			
			if(null != m_PressedObjectNode)
			{
				if((null != OperateCallbackPress) && (m_PressedObjectIndex < ObjectNum))
				{
					OperateCallbackPress(false, m_PressedObjectIndex);
				}
				
				if(m_IsDraggable)
				{
					m_IsDraggable = false;
				}
				//ドラッグしていない場合はクリックインデックスに座標を入れる
				if(m_DragObjectIndex >= 0)
				{
					m_ClickedObjectIndex = -1;
				}
				else
				{
					m_ClickedObjectIndex = m_PressedObjectIndex;
				}
				
				m_PressedObjectIndex = -1;
				m_PressedObjectNode = null;
				m_DragObjectIndex = -1;
				m_DragObjectNode = null;
			}
			else
			{
				m_DragObjectIndex = -1;
				m_DragObjectNode = null;
			}
		}
	}
	
	public void OnClickEvent()
	{
		if(enabled == false)
		{
			return;
		}
		
		// ドラッグされていたクリックリスナー呼び出しを無視する
		if(m_DragObjectIndex >= 0)
		{
			return;
		}
		
		if(null != OperateCallbackClick && (m_ClickedObjectIndex >= 0))
		{
			OperateCallbackClick(m_ClickedObjectIndex);
			// Sets MenuCommonButton's shared delay to its PREVENT_EVENT_TIME value after a handled
			// click, then clears momentum.
			MenuCommonButton.s_prevent_send_message_span_click
				= MenuCommonButton.PREVENT_EVENT_TIME;
			ResetDrag();
		}
	}
	
	/// <summary>
	/// NGUI's UICamera sends these messages to the collider owner; they only forward to the public
	/// handlers so the handlers can also be called directly.
	/// </summary>
	private void OnDrag(Vector2 _delta)
	{
		OnDragEvent(_delta);
	}
	 
	private void OnPress(bool _is_press)
	{
		OnPressEvent(_is_press);
	}
	
	private void OnClick()
	{
		OnClickEvent();
	}
	
	// 入力受付けの設定をします。
	public void SetEventEnable(bool _enable)
	{
		// Disabling also stops Update, so momentum, layout and scroll bar refresh pause along with
		// input.
		this.GetComponent<MenuCommonConveyor>().enabled = _enable;
	}
	
	/// <summary>
	/// Linear search over bound nodes only; returns null for indexes not bound now or when no pool
	/// exists.
	/// </summary>
	public MenuCommonConveyorNode GetObjetIndexNode(int _objectIndex)
	{
		if(null == m_NodeUsed)
		{
			return null;
		}
		foreach(var _node in m_NodeUsed)
		{
			foreach(var node in _node)
			{
				if(node.ObjectIndex == _objectIndex)
				{
					return node;
				}
			}
		}
		return null;
	}
	
	public MenuCommonConveyorNode SearchPositionNode(Vector2 _pos)
	{
		if(null == m_NodeUsed)
		{
			return null;
		}
		foreach(var _node in m_NodeUsed)
		{
			foreach(var node in _node)
			{
				// A node's rectangle extends right and down from its GetX/GetY corner; the bounds
				// are strict, so a point exactly on an edge matches no node.
				if(((node.GetX() < _pos.x) && (_pos.x < node.GetX() + m_ObjectSize.x)) &&
				   ((node.GetY() > _pos.y) && (_pos.y > node.GetY() - m_ObjectSize.y)))
				{
					return node;
				}
			}
		}
		return null;
	}
	
	public List<MenuCommonConveyorNode> SearchRectNodeList(float _left, float _top, float _width, float _height)
	{
		List<MenuCommonConveyorNode> nodeList = new List<MenuCommonConveyorNode>();
		if(null != m_NodeUsed)
		{
			float area_left = _left;
			float area_top = _top;
			float area_right = _left + _width;
			float area_bottom = _top - _height;
			foreach(var _node in m_NodeUsed)
			{
				foreach(var node in _node)
				{
					float obj_left = node.GetX();
					float obj_top = node.GetY();
					float obj_right = node.GetX() + m_ObjectSize.x;
					float obj_bottom = node.GetY() - m_ObjectSize.y;
					// Standard overlap test with y growing downward as negative values; touching
					// edges do not count. The result is empty when no pool exists.
					if((area_left < obj_right) && (obj_left < area_right) &&
					   (area_top > obj_bottom) && (obj_top > area_bottom))
					{
						nodeList.Add(node);
					}
				}
			}
		}
		return nodeList;
	}
	
	public void SetScrollLock(bool _lock)
	{
		// Syncing the last offset makes the next DoUpdate see no movement, so locking causes no
		// rebinding from leftover motion.
		if(_lock)
		{
			m_Momentum = Vector3.zero;
			m_PanelPosOnVirtualAreaLast = m_PanelPosOnVirtualArea;
		}

		m_ScrollLock = _lock;
	}

	/// <summary>
	/// Stops the flick and marks the current offset as seen, without moving the content.
	/// </summary>
	public void ResetDrag()
	{
		m_Momentum = Vector3.zero;
		m_PanelPosOnVirtualAreaLast = m_PanelPosOnVirtualArea;
	}
}
