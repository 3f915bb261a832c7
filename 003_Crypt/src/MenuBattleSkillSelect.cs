/*
 * Builds a scrolling list of rune skill icons on a MenuCommonConveyor and turns taps and upward
 * flicks on them into EventFlick calls. SetSkill appends entries, and the conveyor calls AddIcon
 * and RemoveIcon to create and destroy the icon object for an index. The conveyor also routes
 * press, drag and click to the handlers registered in Awake. While a press is held, Update lifts
 * the pressed icon by 8 units. An attention highlight requested by SetAttentionItem is applied on
 * the next Update and cleared by EndAttentionAnime or ResetBeforeShow. Conveyor indices index
 * m_SkillList directly, so ObjectNum is kept equal to its count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

	public class MenuBattleSkillSelect : MonoBehaviour
	{
		/// <summary>
		/// item_go and sprite are set only while the conveyor shows the icon; bese_pos is the icon
		/// sprite's resting local position.
		/// </summary>
		public class SkillInfo
		{
			public int item_id;
			public uint command_id;
			public uint consume_mp;
			public string skill_name;
			public GameObject item_go;
			public UISprite sprite = null;
			public Vector3	bese_pos;
		}
		/// <summary>
		/// Arguments are index, icon position, drag delta (zero for a click), icon sprite, clicked
		/// flag and ThrowMedalinfo; the result goes back to the conveyor.
		/// </summary>
		public delegate bool DelegateEventFlick( int a, Vector2 b, Vector2 d, UISprite e,bool _clicked ,uint _medal_hdl);
		public DelegateEventFlick EventFlick;

		public Action<uint> EventCancel = null;

		/// <summary>
		/// Passed unchanged to EventFlick and EventCancel.
		/// </summary>
		public uint ThrowMedalinfo;  // falseフリック後がここにはいる

		[SerializeField] private MenuCommonConveyor m_conv;
		[SerializeField] private GameObject ItemBase;
		bool m_isPressed = false;


		/// <summary>
		/// -1 means none; the next index is set by SetAttentionItem and consumed by the following
		/// Update.
		/// </summary>
		int m_current_attention_item = -1;
		int m_next_attention_item = -1;
		private List<SkillInfo> m_SkillList = new List<SkillInfo>();


		/// <summary>
		/// 現在押されているインデックス
		/// </summary>
		private int m_PressingIndex = -1;


		private void Awake()
		{
			this.m_conv.ObjectNum = this.m_SkillList.Count;
			this.m_conv.CallbackFuncAddObject = new Action<int, Transform>(this.AddIcon);
			this.m_conv.CallbackFuncRemoveObject = new Action<int, Transform>(this.RemoveIcon);
			this.m_conv.OperateCallbackClick = new Func<int, bool>(this.EventOnClick);
			this.m_conv.OperateCallbackDrag = new Func<Vector2, int, bool>(this.EventOnDrag);
			this.m_conv.OperateCallbackPress = new Func<bool, int, bool>(this.EventOnPress);
		}


		private void OnEnable()
		{
			// Clears any press left over from before the object was disabled.
			m_PressingIndex=-1;
		}


		public void Reset()
		{
			this.m_SkillList.Clear();
			this.m_conv.Reset(false, false);
		}

		/// <summary>
		/// An unknown rune gets the name "-" with command and MP left at 0. A known rune whose
		/// command has no data gets an MP cost of 0.
		/// </summary>
		public void SetSkill(int _item_id)
		{
			SkillInfo info = new SkillInfo();
			info.item_id = _item_id;
			GDSItemConfig.RuneInfo _item_data = GameDataManager.ItemConfig.SearchRune((uint)_item_id);
			if(_item_data != null)
			{
				info.skill_name = _item_data.GetName();
				info.command_id = _item_data.GetBtlCmd();
				GDSBtlCmd.Data _data = BattleManager.SearchBtlCmdData(info.command_id);
				if(_data != null)
				{
					info.consume_mp = _data.mpCost;
				}
				else
				{
					info.consume_mp = 0;
				}
			}
			else
			{
				info.skill_name = "-";
			}
			this.m_SkillList.Add(info);
			// The conveyor count is updated after each add so that it always matches the list.
			this.m_conv.ObjectNum = this.m_SkillList.Count;
		}

		/// <summary>
		/// Out-of-range indices return null instead of throwing.
		/// </summary>
		public SkillInfo GetSkillInfo(int _index)
		{
			if (_index < 0 || _index >= m_SkillList.Count) {
				return null;
			}
			return m_SkillList [_index];
		}

		public int GetSkillNum()
		{
			return m_SkillList.Count;
		}

		private void AddIcon(int _index, Transform _trns)
		{
			if (_index < 0 || _index >= this.m_SkillList.Count)
			{
				return;
			}
			// The template is activated so that the clone starts active, then deactivated again at
			// the end.
			this.ItemBase.SetActive(true);
			GameObject icon_go = UnityEngine.Object.Instantiate(this.ItemBase) as GameObject;
			// Example: index 3 gives "SkillIcon_03".
			icon_go.name = "SkillIcon_" + _index.ToString("d2");
			Transform icon_trns = icon_go.transform;
			icon_trns.parent = _trns;
			icon_trns.localPosition = new Vector3(0f, 0f, -20f);
			icon_trns.localScale = Vector3.one;
			SkillInfo info = this.m_SkillList[_index];
			info.item_go = icon_go;

			UISprite icon_sprite = null;
			// The first child sprite named "SkillIcon" supplies the rest position and hosts the
			// item texture.
			foreach (UISprite sprite in icon_go.GetComponentsInChildren<UISprite>())
			{
				if (sprite.name == "SkillIcon")
				{
					icon_sprite = sprite;
					break;
				}
			}
			Vector3 base_pos = icon_sprite.transform.localPosition;
			TexMergeCtx tex_ctx = IconManager.LoadRequestTextureFromItem((uint)info.item_id);
			info.sprite = IconManager.CreateRequestNGUIObject(tex_ctx, icon_sprite.gameObject, false);
			info.bese_pos = base_pos;

			UILabel[] labels = icon_go.GetComponentsInChildren<UILabel>();
			if (labels != null)
			{
				foreach (UILabel label in labels)
				{
					// The label named "SkillNum" gets the MP cost; every other label gets the
					// skill name.
					if (string.Compare(label.name, "SkillNum") == 0)
					{
						label.text = info.consume_mp.ToString();
					}
					else
					{
						label.text = info.skill_name;
					}
				}
			}
			MenuCommonAnimation anim = icon_go.GetComponentInChildren<MenuCommonAnimation>();
			if (anim != null)
			{
				// The attention highlight sprite starts fully transparent.
				anim.gameObject.GetComponent<UISprite>().alpha = 0f;
			}
			this.ItemBase.SetActive(false);
		}

		private void RemoveIcon(int _index, Transform _trns)
		{
			if (_index < 0 || _index >= this.m_SkillList.Count)
			{
				return;
			}
			// Clearing the references makes Update and the handlers skip this index until it is
			// added again.
			this.m_SkillList[_index].item_go = null;
			this.m_SkillList[_index].sprite = null;
			if (_trns.childCount > 0 && _trns.GetChild(0))
			{
				UnityEngine.Object.DestroyImmediate(_trns.GetChild(0).gameObject);
			}
		}

		/// <summary>
		/// A press records the index and plays a touch sound; a release restores that icon's rest
		/// position. The result is always true.
		/// </summary>
		private bool EventOnPress(bool _is_press, int _index)
		{
			this.m_isPressed = _is_press;
			if ( m_isPressed ) {
				m_PressingIndex = _index;
				MenuBattleMain.PlaySeShakeTouchMedalStatic();
			}
			else
			{
				m_PressingIndex = -1;
				if (0 <= _index && _index < m_SkillList.Count) {
					SkillInfo skillinfo = this.m_SkillList [_index];
					if( skillinfo.sprite != null ){
						skillinfo.sprite.transform.localPosition = skillinfo.bese_pos;
					}
				}
			}


			return true;
		}

		void Update()
		{
			if (this.m_isPressed) {
				// Indexes m_SkillList with conveyor indices, which relies on ObjectNum matching
				// the list count.
				for (int idx = 0; idx < this.m_conv.ObjectNum; ++idx) {
					SkillInfo data_idx = this.m_SkillList [idx];

					if(data_idx.sprite != null ){
						if( idx == m_PressingIndex ){
							data_idx.sprite.transform.localPosition = data_idx.bese_pos + new Vector3(0,8,0);
						}else{
							data_idx.sprite.transform.localPosition = data_idx.bese_pos;
						}
					}
				}
			}



			// On a change, the previous item plays list 1, and the new item becomes opaque,
			// reinitialises and plays list 0. Requesting the current item again restarts nothing.
			if (m_next_attention_item >= 0 &&
				m_current_attention_item != m_next_attention_item) {
				if(m_current_attention_item >= 0){
					SkillInfo skillinfo = this.m_SkillList[m_current_attention_item];
					if (skillinfo != null &&
						skillinfo.item_go != null) {
						MenuCommonAnimation anim = skillinfo.item_go.GetComponentInChildren< MenuCommonAnimation >();
						if( anim != null ){
							anim.PlayListIndex = 1;
							anim.RefreshTween();
						}
					}
				}

				m_current_attention_item = m_next_attention_item;

				SkillInfo skillinfo2 = this.m_SkillList[m_current_attention_item];
				if (skillinfo2 != null &&
					skillinfo2.item_go != null) {
					MenuCommonAnimation anim = skillinfo2.item_go.GetComponentInChildren< MenuCommonAnimation >();
					if( anim != null ){
						UISprite sprite2 = anim.gameObject.GetComponent<UISprite>();
						sprite2.alpha = 1.0f;

						anim.InitializeParam();
						anim.PlayListIndex = 0;
						anim.RefreshTween();
					}
				}
			}
			// Requests last only one frame; any that do not apply are dropped.
			m_next_attention_item = -1;

		}

		private bool EventOnDrag(Vector2 _delta, int _index)
		{
			if (!m_isPressed) {
				return true;
			}

			if (_index < 0 || _index >= this.m_conv.ObjectNum)
			{
				return false;
			}
			SkillInfo info = this.m_SkillList[_index];
			// atan2(x, y) measures the angle from straight up, and Abs folds left and right
			// together. A delta of (30, 10) gives about 1.25 rad, so the press is cancelled; (10,
			// 30) gives about 0.32 rad and is kept.
			float atanDEG = Mathf.Abs(Mathf.Atan2( _delta.x , _delta.y ));

			// Beyond about 60° from vertical the press ends, and this includes downward drags,
			// whose angle is near π.
			if(atanDEG > 1.04f){
				m_isPressed = false;
				return true;
			}
			// A kept drag longer than 24 units counts as a flick; (10, 30) has length about 31.6
			// and fires.
			if (_delta.magnitude > 24f)
			{
				if(info.sprite == null)
				{
					return false;
				}

				// The position comes from the sprite's grandparent, offset by (85, 170).
				Transform icon_trns = info.sprite.transform.parent.parent;
				Vector2 icon_pos = new Vector2(icon_trns.localPosition.x + 85f, icon_trns.localPosition.y + 170f);
				m_PressingIndex = -1;
				return this.EventFlick(_index, icon_pos, _delta,info.sprite,false,ThrowMedalinfo);

			}

			return true;
		}

		// 予約コマンド画面に戻ったときにアンドゥする
		public void ResetInitialPosition()
		{
			for (int idx = 0; idx < this.m_conv.ObjectNum; ++idx) {
				SkillInfo data_idx = this.m_SkillList [idx];
				
				if(data_idx.sprite != null ){
					data_idx.sprite.transform.localPosition = data_idx.bese_pos;
				}
			}
		}

		private bool EventOnClick(int _index)
		{
			SkillInfo info = this.m_SkillList[_index];
			if(info.sprite == null)
			{
				return false;
			}

			Transform icon_trns = info.sprite.transform.parent.parent;
			Vector2 icon_pos = new Vector2(icon_trns.localPosition.x + 85f, icon_trns.localPosition.y + 170f);
			m_PressingIndex = -1;
			// Same as a flick, except that the delta is zero and the clicked flag is true.
			return this.EventFlick(_index, icon_pos, Vector2.zero ,info.sprite,true,ThrowMedalinfo);
		}

		private void OnCancel(GameObject _go)
		{
			if (this.EventCancel != null)
				this.EventCancel(ThrowMedalinfo);
		}

		/// <summary>
		/// Hides every highlight and forgets both the current and the pending attention item.
		/// </summary>
		public void ResetBeforeShow()
		{
			foreach (SkillInfo skillinfo in m_SkillList) {
				if (skillinfo.item_go == null) {
					continue;
				}
				MenuCommonAnimation anim = skillinfo.item_go.GetComponentInChildren< MenuCommonAnimation >();
				if( anim == null ){
					continue;
				}
				UISprite sprite = anim.gameObject.GetComponent<UISprite>();
				if( sprite == null ){
					continue;
				}
				sprite.alpha = 0.0f;
			}
			m_current_attention_item = -1;
			m_next_attention_item = -1;
		}

		/// <summary>
		/// Reports whether the item is listed, without scheduling a highlight.
		/// </summary>
		public bool IsExistAttentionItem( int _item_id )
		{
			for(int i=0;i<m_SkillList.Count;i++){
				if(m_SkillList[i].item_id == _item_id){
					// ok
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Schedules the first matching entry, so a duplicated item highlights its lowest index.
		/// </summary>
		public bool SetAttentionItem( int _item_id )
		{
			for(int i=0;i<m_SkillList.Count;i++){
				if(m_SkillList[i].item_id == _item_id){
					// ok
					m_next_attention_item = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hides the current highlight at once with alpha 0 instead of playing the exit list.
		/// </summary>
		public void EndAttentionAnime()
		{
			if (m_current_attention_item >= 0)
			{
				SkillInfo skillinfo = this.m_SkillList[m_current_attention_item];
				if (skillinfo != null &&
				    skillinfo.item_go != null) {
					MenuCommonAnimation anim = skillinfo.item_go.GetComponentInChildren< MenuCommonAnimation >();
					if( anim != null ){
						UISprite sprite = anim.gameObject.GetComponent<UISprite>();
						sprite.alpha = 0.0f;
					}
				}
			}
			m_current_attention_item = -1;
		}
	}
