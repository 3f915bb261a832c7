/*
 * Fills the status screen's UI widgets from character and equipment data. Each nested serializable
 * class groups the inspector-assigned widgets for one kind of row: a plain value, a point value
 * with a gauge and digit sprites, a level row with a gauge, an equipment slot, and a set-effect
 * list. The two gauge rows share the private SetGageRate helper. Each must have Setup called once
 * before any SetStatus, because Setup reads the gauge's full width from its initial scale.
 * EquipStatus owns a loaded icon texture: UpdateStatus releases it before loading the next one,
 * and Destroy releases it on teardown.
 */
using UnityEngine;
using System;


/// <summary>
/// 理想郷のステータス表示処理群
/// </summary>
public class MenuMyCharaUtility
{
	/// <summary>
	/// Scales the widget's x to _size times _now_val/_next_val and keeps y and z. A _next_val of 0
	/// counts as a full gauge (rate 1). The rate is not clamped. With size 200, 30 of 120 gives 50,
	/// and 150 of 100 gives 300. A zero rate hides the widget by alpha and leaves its previous
	/// scale in place. A null widget is ignored.
	/// </summary>
	private static void SetGageRate(UIWidget _widget, uint _now_val, uint _next_val, float _size)
	{
		if (_widget == null) {
			return;
		}
		

		// ゲージの割合を求める
		float rate = 1.0f;
		if (_next_val > 0) {
			rate = _now_val / (float)_next_val;
		}

		// 割合分のスケールセット
		if (rate > 0.0f) {
			_widget.alpha = 1.0f;
			
			Transform tr = _widget.transform;
			tr.localScale = new Vector3(_size * rate, tr.localScale.y, tr.localScale.z);
		}
		else {
			_widget.alpha = 0.0f;
		}
	}


	/// <summary>
	/// シンプルパラメータ1個分
	/// </summary>
	[Serializable]
	public class SimpleStatus
	{
		[SerializeField]	private GameObject		m_Parent;
		[SerializeField]	private UILabelGradation	m_LabelName;
		[SerializeField]	private UILabelGradation	m_LabelValue;
		[SerializeField]	private UISprite		m_SpriteBg;
		[SerializeField]	private UISprite		m_SpriteNowBg;
		
		public void Setup()
		{

		}
		
		public void SetStatus(uint _val)
		{
			m_LabelValue.text = _val.ToString();
		}

		/// <summary>
		/// The name label takes the text color and the value label takes the frame color. MAIN and
		/// SUB each use one color for both labels and show the highlight background. Any other
		/// aptitude uses two different colors and hides that background.
		/// </summary>
		public void SetAptitude(GDSCharaParam.EQUIP_APTITUDE _aptitude)
		{
			// パラメータ見本文字色、背景枠色
			Color32 font_color = Color.white;
			Color32 base_color = Color.white;

			// 適正別に色セット
			if (_aptitude == GDSCharaParam.EQUIP_APTITUDE.MAIN) {
				font_color = new Color32(211, 9, 9, 255);		// 赤色
				base_color = font_color;
				Common.Utility.SetActive(m_SpriteNowBg, true);
			}
			else if (_aptitude == GDSCharaParam.EQUIP_APTITUDE.SUB) {
				font_color = new Color32(0, 54, 255, 255);		// 青色
				base_color = font_color;
				Common.Utility.SetActive(m_SpriteNowBg, true);
			}
			else {
				font_color = new Color32(94, 42, 0, 255);		// 茶色
				base_color = new Color32(28, 28, 28, 255);		// 黒色
				Common.Utility.SetActive(m_SpriteNowBg, false);
			}
			
			// グラデーション2色色セット
			m_LabelName.TopColor	= font_color;
			m_LabelName.BottomColor	= font_color;
			m_LabelValue.TopColor	= base_color;
			m_LabelValue.BottomColor= base_color;
		}

	}


	/// <summary>
	/// ポイント系のステータス1個分
	/// </summary>
	[Serializable]
	public class PointStatus
	{
		[SerializeField]	private GameObject		m_Parent;
		[SerializeField]	private UILabelGradation	m_LabelName;
		[SerializeField]	private UISprite		m_SpriteBg;
		[SerializeField]	private UISprite		m_SpriteGage;
		[SerializeField]	private UISprite[]		m_SpriteNowVal;
		[SerializeField]	private UILabelGradation	m_LabelMaxVal;
		[SerializeField]	private UISprite		m_SpriteSlash;


		/// <summary>
		/// Full gauge width, copied from the gauge's inspector-set x scale in Setup. Until Setup
		/// runs it stays 0, which gives a zero-width gauge that still has alpha 1.
		/// </summary>
		private float m_def_gage_size = 0;
		
		/// <summary>
		/// Call this once before SetStatus. Calling it again after a SetStatus would capture the
		/// already shrunk scale as the full width.
		/// </summary>
		public void Setup()
		{
			m_def_gage_size = m_SpriteGage.transform.localScale.x;
		}

		// ポイントステータス用ステータスセット処理
		public void SetStatus(uint _now_val, uint _next_val)
		{
			// The next value goes to the text label and the current value to the digit sprites.
			MenuMyCharaUtility.SetGageRate(m_SpriteGage, _now_val, _next_val, m_def_gage_size);

			m_LabelMaxVal.text = _next_val.ToString();
			SetSpriteNum(_now_val);
		}
	
		// 値を個別の数値のスプライトにセットする
		private void SetSpriteNum(uint _val)
		{
			// Values above 9999 are shown as 9999, because only four digit sprites exist.
			// m_SpriteNowVal needs at least four entries.
			int val = Mathf.Min((int)_val, 9999);

			// Only the last digit of the argument is kept. Dividing by 10, 100 or 1000 before the
			// call therefore picks out the tens, hundreds or thousands digit.
			Func<int, string> get_num_str = (x) => "max_" + x % 10;

	        // 1桁
	        if (val < 10) {
	            // Index 3 always holds the leading digit, and lower indices take the following
	            // digits; unused slots are hidden by alpha. For 472: [3] shows 4, [2] shows 7, [1]
	            // shows 2, and [0] is hidden.
	            m_SpriteNowVal[3].alpha = 1.0f;
	            m_SpriteNowVal[2].alpha = 0.0f;
	            m_SpriteNowVal[1].alpha = 0.0f;
	            m_SpriteNowVal[0].alpha = 0.0f;
				
	            m_SpriteNowVal[3].spriteName = get_num_str(val);
	        }
	
	        // 2桁
	        else if (val < 100) {
	            m_SpriteNowVal[3].alpha = 1.0f;
	            m_SpriteNowVal[2].alpha = 1.0f;
	            m_SpriteNowVal[1].alpha = 0.0f;
	            m_SpriteNowVal[0].alpha = 0.0f;
				
				m_SpriteNowVal[3].spriteName = get_num_str(val/10);
	            m_SpriteNowVal[2].spriteName = get_num_str(val);
	        }
	
	        // 3桁
	        else if (val < 1000) {
	            m_SpriteNowVal[3].alpha = 1.0f;
	            m_SpriteNowVal[2].alpha = 1.0f;
	            m_SpriteNowVal[1].alpha = 1.0f;
	            m_SpriteNowVal[0].alpha = 0.0f;
				
	            m_SpriteNowVal[3].spriteName = get_num_str(val/100);
	            m_SpriteNowVal[2].spriteName = get_num_str(val/10);
	            m_SpriteNowVal[1].spriteName = get_num_str(val);
	        }
	      	
			// 4桁
	        else {
	            m_SpriteNowVal[3].alpha = 1.0f;
	            m_SpriteNowVal[2].alpha = 1.0f;
	            m_SpriteNowVal[1].alpha = 1.0f;
	            m_SpriteNowVal[0].alpha = 1.0f;
				
	            m_SpriteNowVal[3].spriteName = get_num_str(val/1000);
	            m_SpriteNowVal[2].spriteName = get_num_str(val/100);
	            m_SpriteNowVal[1].spriteName = get_num_str(val/10);
	            m_SpriteNowVal[0].spriteName = get_num_str(val);
	        }
		}
	}


	/// <summary>
	/// レベル型ステータス1個分
	/// </summary>
	[Serializable]
	public class LevelGageStatus
	{
		[SerializeField]	private GameObject			m_Parent;
		[SerializeField]	private UISprite			m_SpriteIcon;
		[SerializeField]	private UISprite			m_SpriteIconBg;
		[SerializeField]	private UILabelGradation	m_LabelName;
		[SerializeField]	private UILabelGradation	m_LabelLevel;
		[SerializeField]	private UILabelGradation	m_LabelLevelVal;
		[SerializeField]	private UISprite			m_SpriteGage;
		[SerializeField]	private UISprite			m_SpriteBg;
		[SerializeField]	private UISprite			m_SpriteCurrent;
		
		
		/// <summary>
		/// Plays the same role as in PointStatus: the full gauge width, read by Setup.
		/// </summary>
		private float m_def_gage_size = 0;
		
		public void Setup()
		{
			m_def_gage_size = m_SpriteGage.transform.localScale.x;
		}
		
		// ポイント系のステータスセット処理(レベル値だけバージョン)
		public void SetStatus(uint _lv, uint _now_val, uint _next_val)
		{
			// Updates only the level number and gauge, leaving the icon and name as they are.
			// Every widget here is optional and is skipped when unassigned.
			if (m_LabelLevelVal != null) {
				m_LabelLevelVal.text = _lv.ToString();
			}
			
			MenuMyCharaUtility.SetGageRate(m_SpriteGage, _now_val, _next_val, m_def_gage_size);
		}
		
		// ポイント系のステータスセット処理
		public void SetStatus(string _icon_sprite, string _name, uint _lv, uint _now_val, uint _next_val)
		{
			// Full refresh of the icon sprite name, name text, level number and gauge. Each widget
			// is skipped if it is unassigned.
			if (m_SpriteIcon != null) {
				m_SpriteIcon.spriteName = _icon_sprite;
			}

			if (m_LabelName != null) {
				m_LabelName.text = _name;
			}

			if (m_LabelLevelVal != null) {
				m_LabelLevelVal.text = _lv.ToString();
			}

			MenuMyCharaUtility.SetGageRate(m_SpriteGage, _now_val, _next_val, m_def_gage_size);
		}

		// UI非アクティブ
		public void SetDisable(bool _is_disable, bool _is_unknown = false)
		{
			// A disabled row hides the icon background, gauge and level texts, and dims the
			// background to half alpha. The icon turns opaque white for an unknown entry, and
			// otherwise becomes a half-transparent black silhouette. Re-enabling restores these
			// widgets except the gauge, whose alpha is set by the next SetStatus through
			// SetGageRate.
			if (_is_disable) {
				if (m_SpriteIconBg != null) {
					m_SpriteIconBg.alpha = 0.0f;
				}
				
				if (m_SpriteIcon != null) {
					if (_is_unknown) {
						// ？？？は白
						m_SpriteIcon.color = new Color32(255, 255, 255, 255);
					}
					else {
						// 黒塗りつぶし
						m_SpriteIcon.color = new Color32(0, 0, 0, 128);
					}
				}
				
				if (m_SpriteGage != null) {
					m_SpriteGage.alpha = 0.0f;
				}
				
				if (m_SpriteBg != null) {
					m_SpriteBg.alpha = 0.5f;
				}
				
				if (m_LabelLevel != null) {
					m_LabelLevel.alpha = 0.0f;
				}
				
				if (m_LabelLevelVal != null) {
					m_LabelLevelVal.alpha = 0.0f;
				}
			}
			else {
				if (m_SpriteIconBg != null) {
					m_SpriteIconBg.alpha = 1.0f;
				}
				
				if (m_SpriteIcon != null) {
					m_SpriteIcon.color = new Color32(255, 255, 255, 255);
				}
				
				if (m_SpriteBg != null) {
					m_SpriteBg.alpha = 1.0f;
				}
				
				if (m_LabelLevel != null) {
					m_LabelLevel.alpha = 1.0f;
				}
				
				if (m_LabelLevelVal != null) {
					m_LabelLevelVal.alpha = 1.0f;
				}
			}
		}

		/// <summary>
		/// Toggles only the icon background, gauge and level texts; the icon, name and background
		/// keep their state. Showing sets the gauge alpha to 1 even if SetGageRate had hidden it
		/// for a zero rate.
		/// </summary>
		public void SetHideStatus(bool _is_hide)
		{
			float alpha = _is_hide ? 0.0f : 1.0f;
			
			if (m_SpriteIconBg != null) {
				m_SpriteIconBg.alpha = alpha;
			}
			
			if (m_SpriteGage != null) {
				m_SpriteGage.alpha = alpha;
			}
			
			if (m_LabelLevel != null) {
				m_LabelLevel.alpha = alpha;
			}
			
			if (m_LabelLevelVal != null) {
				m_LabelLevelVal.alpha = alpha;
			}
		}

		// 初期表示ジョブ転職カーソルON/OFF
		public void SetCurrent(bool _is_cur)
		{
			if (m_SpriteCurrent != null) {
				m_SpriteCurrent.alpha = _is_cur ? 1.0f : 0.0f;
			}
		}

	}


	/// <summary>
	/// 装備枠
	/// </summary>
	[Serializable]
	public class EquipStatus
	{
		[SerializeField] private GameObject m_Parent;						// 装備枠ルート
		[SerializeField] private UILabelGradation m_LabelName;				// アイテム名
		[SerializeField] private UILabelGradation m_LabelType;				// アイテムタイプ名
		[SerializeField] private UISprite m_SpriteTypeIcon;					// アイテムカテゴリアイコン
		[SerializeField] private MenuCommonIcon m_CommonIcon;				// アイテムアイコン
		[SerializeField] private UISprite m_SpriteCategoryIcon;				// スロット種類マーク
		[SerializeField] private UISprite m_SpriteCategoryRareIcon;			// カテゴリ別レアリティ用スプライト
		[SerializeField] private Effect[] m_EffectList;						// 装備効果文章群
		[SerializeField] private UISprite[] m_EffectIconList;				// 装備効果アイコン
		
		/// <summary>
		/// Set by UpdateStatus when an equipped item's icon is loaded, and cleared by Destroy.
		/// </summary>
		[HideInInspector]private TexUICtx m_ctx;							// 装備アイコン用テクスチャコンテキスト
		/// <summary>
		/// Destroy does not clear this reference, so the unequipped branch hides the sprite by
		/// alpha.
		/// </summary>
		[HideInInspector]private UISprite m_cap_spr;						// 装備アイコン用テクスチャスプライト
		
		/// <summary>
		/// 装備スロットごとの装備効果単体
		/// </summary>
		[Serializable]
		public class Effect
		{
			[SerializeField] public GameObject m_Parent;
			[SerializeField] public UISprite m_SpriteIcon;
			[SerializeField] public UILabelGradation m_LabelEffect;
		}


		public void Setup()
		{

		}

		/// <summary>
		/// テクスチャリソースの解放
		/// </summary>
		public void Destroy()
		{
			// m_ctx is nulled after unloading, so a second call does nothing.
			if (m_ctx != null) {
				TextureUIHelper.UnloadRequestTexture(m_ctx);
				m_ctx = null;
			}
		}

		/// <summary>
		/// 装備情報の更新
		/// </summary>
		/// <param name="_equip_parts">装備スロットの種類</param>
		/// <param name="_equip_status">装備情報のセーブデータ</param>
		public void UpdateStatus(GDDCharaStatus.EQUIUP_PARTS _equip_parts, GDDCharaStatus.EquipItemStatus _equip_status, GameDataCommon.JOB _job)
		{
			// Unloads the previous item's texture before another one is requested.
			Destroy();

			GDSItemConfig.EquipInfo equip_info = null;
			
			// 装備を装着している場合先に装備ベースIDを取得しておく
			if (_equip_status != null) {
				// The lookup takes the job as well as the item id. If it finds nothing, the slot
				// is drawn as unequipped even though _equip_status is set.
				equip_info = GameDataManager.ItemConfig.SearchEquip(_equip_status.item_id, _job);
			}
			

			if (equip_info != null) {
				// 装備アイテム名
				m_LabelName.text = MenuUtil.GetMenuItemName(equip_info, _equip_status.item_lv, false, 1);
				MenuUtil.SetupMenuItemLabel(m_LabelName, equip_info, _equip_status.item_lv, false, 1);
				
				// 装備アイコン
				string icon_path = "Menu/Icon/itm" + equip_info.GetIconID().ToString("d9") + ".png";
				m_ctx = TextureUIHelper.LoadRequestTexture(icon_path);
				// The texture sprite is created under m_CommonIcon's object and given that icon's
				// initial size and color.
				m_cap_spr = TextureUIHelper.CreateRequestNGUIObject(m_ctx, m_CommonIcon.gameObject, ShaderBank.Find("Unlit/Transparent Colored", false), false);
				m_cap_spr.transform.localScale = m_CommonIcon.InitSize;
				m_cap_spr.color = m_CommonIcon.InitColor;

				// 装備カテゴリ名
				if (equip_info.GetTransBaseID() != 0) {
					// A nonzero trans base ID takes the category text and icon from that base
					// item. If that lookup fails, both keep their previous content but are still
					// made visible below.
					GDSItemConfig.BaseInfo itm = GameDataManager.ItemConfig.SearchAll(equip_info.GetTransBaseID());
					if (itm != null) {
						m_LabelType.text = MenuUtil.GetCategoryText(itm.item_ctgy, itm.item_type);
						m_SpriteTypeIcon.spriteName = MenuUtil.GetCategoryIconSpriteName(itm.item_ctgy, itm.item_type);
					}
				}
				else {
					m_LabelType.text = MenuUtil.GetCategoryText(equip_info.item_ctgy, equip_info.item_type);
					m_SpriteTypeIcon.spriteName = MenuUtil.GetCategoryIconSpriteName(equip_info.item_ctgy, equip_info.item_type);
				}
				m_LabelType.alpha = 1.0f;
				m_SpriteTypeIcon.alpha = 1.0f;

				// 装備カテゴリ別プレート
				string cate_rare_str = MenuUtil.GetItemPlateString(equip_info);
				// An empty plate string hides the plate. Otherwise MakePixelPerfect resizes the
				// plate to the new sprite's native size.
				if (string.IsNullOrEmpty(cate_rare_str)) {
					m_SpriteCategoryRareIcon.alpha = 0.0f;
				}
				else {
					m_SpriteCategoryRareIcon.spriteName = cate_rare_str;
					m_SpriteCategoryRareIcon.alpha = 1.0f;
					m_SpriteCategoryRareIcon.MakePixelPerfect();
				}

				// 装備スロットアイコン
				m_SpriteCategoryIcon.alpha = 0.0f;

				// 装備効果系アイコンを一旦すべて非アクティブ
				for (int i = 0; i < m_EffectIconList.Length; ++i) {
					// All effect icons and texts are reset first, so rows left over from a
					// previous item with more skills do not stay visible.
					if (m_EffectIconList[i] != null) {
						Common.Utility.SetActive(m_EffectIconList[i], false);
					}
				}
				
				// 装備効果単体
				for (int i = 0; i < m_EffectList.Length; ++i) {
					m_EffectList[i].m_SpriteIcon.alpha = 0.0f;
					m_EffectList[i].m_LabelEffect.alpha = 0.0f;
				}
				
				// 装備効果文章群がある場合はセット
				if (_equip_status.eskill_list != null) {
					// Skill i fills m_EffectList[i] without a bound check, so m_EffectList must be
					// at least as long as eskill_list; the icon list is bound-checked. A non-null
					// skill with empty text still activates its icon but leaves its text row
					// hidden.
					for (int i = 0; i < _equip_status.eskill_list.Length; ++i) {
						GDSItemConfig.EquipSkill eskill = _equip_status.eskill_list[i];
						
						if (!eskill.IsNull) {
							string equip_text = eskill.GetText("[282828]");
							if (!string.IsNullOrEmpty(equip_text)) {
								m_EffectList[i].m_SpriteIcon.alpha = 1.0f;
								m_EffectList[i].m_LabelEffect.alpha = 1.0f;
								m_EffectList[i].m_LabelEffect.BottomColor = Color.white;
								m_EffectList[i].m_LabelEffect.TopColor = Color.white;
								m_EffectList[i].m_LabelEffect.text = equip_text;
							}
							
							// 装備効果系アイコン
							if (m_EffectIconList.Length > i && m_EffectIconList[i] != null) {
								Common.Utility.SetActive(m_EffectIconList[i], true);
							}
						}
					}
				}
			}
			else {
				// 装備解除中状態
				
				// 装備アイテム名なし
				m_LabelName.text = GameDataManager.SystemText.SearchTextString("mysta_cmn_none");
				m_LabelName.color = Color.white;
				
				// 装備アイテムカテゴリアイコン
				m_SpriteTypeIcon.alpha = 0.0f;
				
				// 装備アイテムカテゴリ名
				m_LabelType.alpha = 0.0f;
				
				// 装備アイコン
				if (m_cap_spr != null) {
					// The sprite object outlives Destroy, so it is hidden here rather than
					// removed.
					m_cap_spr.alpha = 0.0f;
				}
				
				// 装備効果系アイコンを一旦すべて非アクティブ
				for (int i = 0; i < m_EffectIconList.Length; ++i) {
					if (m_EffectIconList[i] != null) {
						Common.Utility.SetActive(m_EffectIconList[i], false);
					}
				}
				
				m_CommonIcon.UnloadIcon();

				// 装備スロットアイコン
				m_SpriteCategoryIcon.spriteName = MenuUtil.GetEquipCategorySpriteName(_equip_parts);
				// With no item equipped, the slot shows the mark for _equip_parts, tinted black.
				m_SpriteCategoryIcon.color = new Color32(0, 0, 0, 255);

				// 装備カテゴリ別アイテムレアリティプレート
				m_SpriteCategoryRareIcon.alpha = 0.0f;

				// 装備効果単体
				for (int i = 0; i < m_EffectList.Length; ++i) {
					m_EffectList[i].m_SpriteIcon.alpha = 0.0f;
					m_EffectList[i].m_LabelEffect.alpha = 0.0f;
				}
			}
		}
	}



	/// <summary>
	/// 装備効果一覧単体
	/// </summary>
	[Serializable]
	public class EquipSetEffect
	{	
		[SerializeField] private GameObject m_Parent;				// 全体を包括する親オブジェクト
		[SerializeField] private UILabelGradation m_LabelName;		// セット装備効果ラベル
		[SerializeField] private Effect[] m_EffectList;				// セット装備効果文章群
		[SerializeField] private GameObject[] m_HideList;			// 条件により切り替える非アクティブ系オブジェクト群

		/// <summary>
		/// セット効果1文章単体
		/// </summary>
		[Serializable]
		public class Effect
		{
			[SerializeField] public GameObject m_Parent;
			[SerializeField] public UISprite m_SpriteIcon;
			[SerializeField] public UILabelGradation m_LabelEffect;
		}

		/// <summary>
		/// ステータスの更新
		/// </summary>
		public void UpdateStatus(GDSItemConfig.SetEffect _set_eff)
		{
			if (m_LabelName != null) {
				m_LabelName.text = GameDataManager.SystemText.SearchTextString("mysta_set_eff");
			}
			
			// A null _set_eff hides every row. Otherwise row i is shown only while i is below the
			// set's skill count, and skills beyond m_EffectList's length are not shown.
			for (int i = 0; i < m_EffectList.Length; ++i) {
				if (_set_eff != null && i < _set_eff.GetEquipSkillNum()) {
					Common.Utility.SetActive(m_EffectList[i].m_Parent, true);
					m_EffectList[i].m_LabelEffect.text = _set_eff.GetEquipSkill(i).GetText("[FFFFFF]");
				}
				else {
					Common.Utility.SetActive(m_EffectList[i].m_Parent, false);
				}
			}

			// Every object in m_HideList is deactivated on each call, whatever the set effect is.
			foreach (GameObject hide in m_HideList) {
				Common.Utility.SetActive(hide, false);
			}
		}
	}
}
