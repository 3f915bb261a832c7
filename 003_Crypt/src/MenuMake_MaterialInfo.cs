/*
 * Shows one material slot of a crafting screen: icon, name with required count, owned count, fill
 * gauge, check mark and set button. Setup runs first with a slot index, stores the required item
 * id and count, lays out the icon and info text for the given mode, then calls UpdateInfo.
 * UpdateInfo can be called again with the same use-info array to refresh the check state, gauge,
 * button sprite and owned-count label. An id of zero marks an empty slot, and in NEED mode Update
 * keeps that slot's name background dimmed every frame.
 */
using UnityEngine;

public class MenuMake_MaterialInfo : MenuManagerBase
{
	[SerializeField]
	private GameObject m_item_icon_parent = null;
	[SerializeField]
	private UISprite m_item_icon = null;
	[SerializeField]
	private UISprite m_item_icon_bg = null;
	[SerializeField]
	private GameObject m_item_icon_no_set = null;
	[SerializeField]
	private UISprite m_item_icon_gauge = null;
	[SerializeField]
	private GameObject m_item_icon_csr = null;
	[SerializeField]
	private BoxCollider m_item_icon_col = null;
	[SerializeField]
	private GameObject m_check_icon = null;

	[SerializeField]
	private UILabelGradation m_info_text = null;
	[SerializeField]
	private UILabelGradation m_info_text_compo = null;
	[SerializeField]
	private GameObject m_info_arrow = null;
	[SerializeField]
	private UILabel m_item_name = null;
	[SerializeField]
	private UISprite m_item_name_bg = null;
	[SerializeField]
	private UILabelGradation m_item_have_num = null;
	[SerializeField]
	private GameObject m_item_have_num_icon = null;
	[SerializeField]
	private GameObject m_set_button = null;
	
	private uint m_need_item_id = 0;

	private uint m_need_item_num = 0;

	/// <summary>
	/// Set on each Setup call; while true, UpdateInfo hides the check mark, cursor, no-set marker,
	/// gauge and set button.
	/// </summary>
	private bool m_read_only = false;
	private SETUP_MODE m_setup_mode = SETUP_MODE.NEED;

	public GameObject ItemIcon {
		get { return m_item_icon.gameObject; }
	}

	public GameObject ItemGuage {
		get { return m_item_icon_gauge.gameObject; }
	}

	public UILabel CompoLabel {
		get { return m_info_text_compo; }
	}

	public enum SETUP_MODE
	{
		NEED,
		USE,
	}

	/// <summary>
	/// Returns true for an empty slot, false when the id has no item config, otherwise the result
	/// of UpdateInfo, which is whether the slot's requirement is met.
	/// </summary>
	public bool Setup(int _idx, TexMergeCtx _tex_mrg_ctx, ref MenuMake.UseItemInfo[] _use_info, uint _need_item_id, uint _need_item_num,  SETUP_MODE _mode, bool _read_only)
	{
		m_read_only = _read_only;
		m_setup_mode = _mode;

		if(m_item_icon_col)
		{
			MenuEventReceiver mer = m_item_icon_col.GetComponent<MenuEventReceiver>();
			if(mer)
			{
				// The slot index is attached as the event user parameter so the touch and click
				// handlers can tell which slot fired.
				mer.SetUserParam(MenuEventManager.EventType.TOUCH, 0, _idx);
			}
		}

		if(m_set_button)
		{
			MenuEventReceiver mer = m_set_button.GetComponent<MenuEventReceiver>();
			if(mer)
			{
				mer.SetUserParam(MenuEventManager.EventType.CLICK, 0, _idx);
			}
		}

		// Id zero is an empty slot: NEED mode hides the whole row, while USE mode shows an
		// "unknown" name with the cursor and no-set marker.
		if(_need_item_id == 0)
		{
			m_need_item_id = 0;
			m_need_item_num = 0;
			if(_mode == SETUP_MODE.NEED)
			{
				if(m_item_icon_parent)	m_item_icon_parent.SetActive(false);
				if(m_info_text)			m_info_text.gameObject.SetActive(false);
				if(m_info_text_compo)	m_info_text_compo.gameObject.SetActive(false);
				if(m_item_name)			m_item_name.gameObject.SetActive(false);
				if(m_item_have_num)		m_item_have_num.gameObject.SetActive(false);
				if(m_item_have_num_icon)		m_item_have_num_icon.SetActive(false);
				if(m_set_button)		m_set_button.SetActive(false);

				if(m_item_name_bg)	m_item_name_bg.spriteName = "line_mat_name";
				// Alpha 0.25 dims the name line for an empty slot; Update restores this value if
				// anything changes it.
				if(m_item_name_bg)	m_item_name_bg.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
			}
			else
			{
				if(m_info_arrow)		m_info_arrow.SetActive(false);
				if(m_info_text)			m_info_text.gameObject.SetActive(false);
				if(m_info_text_compo)	m_info_text_compo.gameObject.SetActive(false);
				if(m_item_name)			m_item_name.text = GameDataManager.SearchSystemTextString("make_menu_unknown");
				if(m_item_have_num)		m_item_have_num.gameObject.SetActive(false);
				if(m_item_have_num_icon)		m_item_have_num_icon.SetActive(false);
				if(m_item_icon)			m_item_icon.gameObject.SetActive(false);
				if(m_item_icon_bg)		m_item_icon_bg.gameObject.SetActive(false);
				if(m_item_icon_gauge)	m_item_icon_gauge.gameObject.SetActive(false);
				if(m_item_icon_csr)		m_item_icon_csr.SetActive(true);
				if(m_item_icon_no_set)	m_item_icon_no_set.SetActive(true);
				if(m_check_icon)		m_check_icon.SetActive(false);
				if(m_set_button)
				{
					SetButtonSprite("btn_set");
				}

				if(m_item_name_bg)	m_item_name_bg.spriteName = "line_mat_name";
			}
			return true;
		}

		// An empty slot clears the id and num above, and a real item stores them here;
		// Update and UpdateInfo read these fields.
		m_need_item_id = _need_item_id;
		m_need_item_num = _need_item_num;

		GDSItemConfig.BaseInfo item_conf = GameDataManager.ItemConfig.SearchAll( m_need_item_id );

		if(item_conf != null)
		{
			IconManager.CreateRequestNGUIObject( _tex_mrg_ctx, m_item_icon.gameObject, false );
			m_item_icon.gameObject.SetActive( true );
			MenuUtil.SetupItemPlate( m_item_icon_bg, item_conf );
			if(_mode == SETUP_MODE.NEED)
			{
				if(m_info_text_compo)	m_info_text_compo.gameObject.SetActive(false);
				if(m_info_text)
				{
					m_info_text.text = item_conf.GetObtainText(true);
					m_info_text.gameObject.SetActive(true);
				}
			}
			else
			{
				if(m_info_arrow)	m_info_arrow.SetActive(false);
				if(m_info_text)		m_info_text.gameObject.SetActive(false);
				// In USE mode a MATERIAL_OTHER material cannot be set by the button; instead a red
				// composition text is prepared, and UpdateInfo decides whether it is shown.
				if(item_conf.item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL
				&& item_conf.item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER)
				{
					if(m_set_button)	m_set_button.SetActive(false);
					if(m_info_text_compo)
					{
						m_info_text_compo.text = GameDataManager.SearchSystemTextString("make_menu_short_composition_powder");
						m_info_text_compo.TopColor = new Color32(255, 50, 50, 255);
						m_info_text_compo.BottomColor = new Color32(255, 50, 50, 255);
					}
				}
			}

			return UpdateInfo(_idx, ref _use_info, _mode);
		}

		// The id and count are already stored at this point, so a later UpdateInfo call will also
		// find no config and return true early.
		return false;
	}

	/// <summary>
	/// Requires _idx to be a valid index into _use_info and, for materials, m_material_use_num to
	/// hold at least three entries. Returns true without touching the UI when the stored id has no
	/// config.
	/// </summary>
	public bool UpdateInfo(int _idx, ref MenuMake.UseItemInfo[] _use_info, SETUP_MODE _mode)
	{
		GDSItemConfig.BaseInfo item_conf = GameDataManager.ItemConfig.SearchAll(m_need_item_id);
		if(item_conf == null)
		{
			return true;
		}

		int equip_lv = 0;
		if(_use_info[_idx].m_equip_data != null)
		{
			equip_lv = _use_info[_idx].m_equip_data.item_lv;
		}
		MenuUtil.SetupMenuItemLabel(m_item_name, item_conf, equip_lv, false, 1);

		// With a count above one, the name is reformatted through the "sys_item_num" system text
		// to include the count.
		if( m_need_item_num > 1)
		{
			string str = GameDataManager.SearchSystemTextString("sys_item_num", 0);
			m_item_name.text = string.Format(str, string.Empty, m_item_name.text, m_need_item_num);
		}

		bool ok = false;
		int item_num = 0;
		// A material is satisfied only when the three use counts add up to exactly the required
		// number. For example, with 5 required, {2,3,0} gives 5 and is ok, but {2,4,0} gives 6 and
		// is not.
		bool is_material = GDSItemConfig.GetCategory(m_need_item_id) == GDSItemConfig.CATEGORY.MATERIAL;
		if(is_material)
		{
			for(int i = 0; i < 3; ++i)
			{
				item_num += _use_info[_idx].m_material_use_num[i];
			}
			ok = (item_num == m_need_item_num);
		}
		else
		{
			// A non-material is satisfied when the equip data set in this slot has the required
			// item id, and it then counts as 1 toward the gauge.
			ok = (_use_info[_idx].m_equip_data != null && _use_info[_idx].m_equip_data.item_id == m_need_item_id);
			item_num = (ok ? 1 : 0);
		}

		m_check_icon.SetActive(ok && !m_read_only);
		m_item_icon_no_set.SetActive(!ok && !is_material && !m_read_only);
		m_item_icon_csr.SetActive(!ok && !is_material && !m_read_only);
		m_item_icon_gauge.gameObject.SetActive(!m_read_only);
		// The gauge shows the fraction set so far: 2 of 5 gives 0.4.
		m_item_icon_gauge.fillAmount = item_num / (float)m_need_item_num;

		if(m_set_button)
		{

			if(ok)
			{
				SetButtonSprite("btn_set2");
			}
			else
			{
				// 必要数に現在セットしているものの数を加味
				uint use_num = 0;
				// Counts how many of the first three use-info entries already hold this item with
				// equip data set. CheckItemNum then asks for that many extra, so with 1 required
				// and one such entry it checks for 2.
				for(int i = 0; i < 3; ++i)
				{
					if(_use_info[i].m_item_id == m_need_item_id
					&& _use_info[i].m_equip_data != null)
					{
						use_num += 1;
					}
				}

				// セットの状態により必要な数を変更する
				if(MenuMake_SubMake.CheckItemNum(m_need_item_id, m_need_item_num + use_num))
				{
					// アイテムが足りていたら灰色の丸ボタン
					SetButtonSprite("btn_set");
				}
				else
				{
					// アイテムが足りていなかったら短いボタン
					SetButtonSprite("btn_short");
				}
			}

			// A button already hidden, for example by the MATERIAL_OTHER case in Setup, stays
			// hidden, and read-only hides it as well.
			m_set_button.SetActive(!m_read_only && m_set_button.activeSelf);
		}

		if(is_material)
		{
			// The last decimal digit of the id selects which use-count position belongs to this
			// item. With a digit of 2, positions 0 and 2 are checked, and a positive count at
			// either sets intag_mat, which shows "--" and the alternate name background.
			int own_info_idx = (int)m_need_item_id % 10;

			bool intag_mat = false;
			for(int i = 1; i <= 3; ++i)
			{
				if(i == own_info_idx) continue;
				if( _use_info[_idx].m_material_use_num[i-1] > 0 )
				{
					intag_mat = true;
					break;
				}
			}

			// The owned count is the normal count plus the over count. The label is capped at 99
			// and turns red when fewer than the required number are owned.
			uint item_have_num = PlayDataManager.InventoryStatus.GetItemNum(m_need_item_id) + PlayDataManager.InventoryStatus.GetOverItemNum(m_need_item_id);

			m_item_have_num.gameObject.SetActive(true);
			m_item_have_num.text = intag_mat ? "--" : System.Math.Min(item_have_num, 99u).ToString();
			Color b_color = (intag_mat || item_have_num >= m_need_item_num)? Color.white : new Color(1.0f, 0.196f, 0.196f);
			m_item_have_num.TopColor = b_color;
			m_item_have_num.BottomColor = b_color;
			m_item_have_num_icon.gameObject.SetActive(true);
			m_item_name_bg.spriteName = (intag_mat) ? "line_mat_name2" : "line_mat_name";

			// For MATERIAL_OTHER the owned count overrides the earlier state: with none owned only
			// the composition text shows, otherwise the gauge and check mark show.
			if(GDSItemConfig.GetType(m_need_item_id) == GDSItemConfig.TYPE.MATERIAL_OTHER)
			{
				if(m_info_text_compo)	m_info_text_compo.gameObject.SetActive(item_have_num == 0);
				if(m_item_icon_gauge)	m_item_icon_gauge.gameObject.SetActive(item_have_num != 0);
				if(m_check_icon)	m_check_icon.gameObject.SetActive(item_have_num != 0);
			}
		}
		else
		{
			uint item_have_num = PlayDataManager.InventoryStatus.GetItemNum(m_need_item_id) + PlayDataManager.InventoryStatus.GetOverItemNum(m_need_item_id);

			m_item_have_num.gameObject.SetActive(true);
			m_item_have_num.text = System.Math.Min(item_have_num, 99u).ToString();
			Color b_color = (item_have_num >= m_need_item_num) ? Color.white : new Color(1.0f, 0.196f, 0.196f);
			m_item_have_num.TopColor = b_color;
			m_item_have_num.BottomColor = b_color;
			m_item_have_num_icon.gameObject.SetActive(true);

			if(_use_info[_idx].m_equip_data != null && _use_info[_idx].m_equip_data.item_lv > 0 && _mode == SETUP_MODE.NEED)
			{
				// 強化したピースなので変換される
				m_item_name_bg.spriteName = "line_mat_name2";
			}
			else
			{
				m_item_name_bg.spriteName = "line_mat_name";
			}
		}

		return ok;
	}

	/// <summary>
	/// Changes the sprite of the first UISprite found on the set button or under it, and does
	/// nothing if none is found.
	/// </summary>
	private void SetButtonSprite(string _name)
	{
						UISprite sprite = m_set_button.GetComponentInChildren<UISprite>();
						if(sprite)
						{
							sprite.spriteName = _name;
						}
	}

	private void Update()
	{
		// Runs every frame, but only resets the color when an empty NEED slot's alpha has moved
		// away from 0.25.
		if(m_setup_mode == SETUP_MODE.NEED && m_need_item_id == 0)
		{
			if( m_item_name_bg.color.a != 0.25f )
			{
				m_item_name_bg.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
			}
		}
	}
}
