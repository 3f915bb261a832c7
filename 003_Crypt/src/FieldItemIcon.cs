/*
 * Draws a billboarded field-map marker whose NGUI sprite shows an item category: treasure, a
 * picking spot, a monster nest or a question mark. Awake finds the "ItemIcon" child, then scales,
 * raises and caches its sprite. SetItemType records the category and picks the sprite name. For
 * picking icons, SetupQuestIcon can add a QuestIcon overlay. Each frame, UpdateIcon applies a
 * static alpha shared by every icon, along with the billboard rotation. UpdateIconAlpha moves that
 * shared alpha toward opaque or transparent, and DeleteIcon tears down the sprite and any effect.
 */
using UnityEngine;

public class FieldItemIcon : MonoBehaviour
{
	/// <summary>
	/// Explicit values: Picking is 1, MonsterNest is 5 and Question is 6, so 2 through 4 are not
	/// used.
	/// </summary>
	public enum ItemType
	{
		None = -1,
		Treasure = 0,
		Picking,
		MonsterNest = 5,
		Question,
	};

	public const string TagFieldItemIcon = "FieldItemIcon";
	/// <summary>
	/// Indexed directly by the picking parameter, so SetItemType expects 0 to 3 for Picking.
	/// </summary>
	public readonly string[] SpriteNamePicking = new string[] {"material_fell", "material_rock", "material_dig", "material_light"};
	/// <summary>
	/// Not indexed by the nest parameter itself; SetItemType maps parameters 101 to 111 onto these
	/// six slots.
	/// </summary>
	public readonly string[] SpriteNameMonsterNest = new string[] {"fld_m001", "fld_m003", "fld_m005", "fld_m002", "fld_m006", "fld_m004"};
	public const string SpriteNameTresuare = "fld_treasure";
	public const string SpriteNameQuestion = "fld_question";

	private ItemType			m_ItemType = ItemType.None;
	private int 				m_category_param;
	private UISprite			m_sprite_item;
	private GameObject			m_item_icon;
	private GameObject			m_pickIconEffect;
	private ParticleSystem		m_particle;
	private QuestIcon			m_quest_icon;

	/// <summary>
	/// Static, so a single fade level is shared by every icon and applied in UpdateIcon.
	/// </summary>
	static private float sm_max_sprite_alpha = 1.0f;

	/// <summary>
	/// Write-only; it caches the first ParticleSystem under the effect so UpdateIcon can fade it
	/// along with the sprite.
	/// </summary>
	public GameObject PickingIconEffect
	{ set{
		m_pickIconEffect = value;
		if(value != null){
			m_particle = value.GetComponentInChildren<ParticleSystem>();
		}
	}}

	private void Awake()
	{
		// The prefab must have a child named "ItemIcon", because FindChild returning null makes
		// this line throw.
		m_item_icon = this.transform.FindChild("ItemIcon").gameObject;
		// Scaling Vector3.one by the vector gives (0.315, 0.315, 1): it shrinks the icon in x and
		// y and leaves depth unchanged.
		m_item_icon.transform.localScale = Vector3.Scale(Vector3.one, new Vector3(0.315f, 0.315f, 1f));
		m_item_icon.transform.localPosition = Vector3.up * 24.5f;
		m_sprite_item = m_item_icon.GetComponentInChildren<UISprite>();
		return;
	}

	public void SetItemType(ItemType _type, int _param)
	{
		// Before Awake or after DeleteIcon the sprite is null, so the call is ignored and the type
		// is not recorded.
		if(m_sprite_item == null){
			return;
		}
		m_ItemType = _type;
		m_category_param = _param;
		switch(_type){
			case ItemType.Treasure:{
				m_sprite_item.spriteName = SpriteNameTresuare;
			}break;
			case ItemType.Picking:{
				m_category_param = _param;
				m_sprite_item.spriteName = SpriteNamePicking[m_category_param];
			}break;
			case ItemType.MonsterNest:{
				m_category_param = _param;
				int param = 0;
				// Example: a parameter of 105 gives slot 4, "fld_m006"; any unlisted value, such
				// as 200, falls back to slot 0, "fld_m001".
				switch(m_category_param){
					case 101: param = 0; break;
					case 102: param = 0; break;
					case 103: param = 1; break;
					case 104: param = 2; break;
					case 105: param = 4; break;
					case 106: param = 2; break;
					case 107: param = 4; break;
					case 108: param = 3; break;
					case 109: param = 4; break;
					case 110: param = 4; break;
					case 111: param = 5; break;
					default: param = 0; break;
				}
				m_sprite_item.spriteName = SpriteNameMonsterNest[param];
			}break;
			case ItemType.Question:{
				m_category_param = _param;
				m_sprite_item.spriteName = SpriteNameQuestion;
			}break;
		}
		// Resizes the sprite to its source size after the name change; the scale set in Awake is
		// applied on top of that.
		m_sprite_item.MakePixelPerfect();
	}

	public void SetupQuestIcon(uint[] _item_table, UIAtlas _atlas)
	{
		// Call SetItemType first; only picking icons get the quest overlay.
		if(m_ItemType != ItemType.Picking){
			return;
		}
		// The overlay is created once and then reused. It copies the item icon's position and
		// scale so it sits on top of it, and its depth is one above the sprite so it draws in
		// front.
		if(m_quest_icon == null){
			GameObject obj = MenuLayoutParts.CreateChild("quest_icon", gameObject, gameObject.layer);
			obj.transform.localPosition = m_item_icon.transform.localPosition;
			obj.transform.localScale = m_item_icon.transform.localScale;
			m_quest_icon = GameManager.AddComponentNoDuplication<QuestIcon>(obj);
		}
		m_quest_icon.SetupIcon(_item_table, GDSQuestConfig.TYPE.OBTAIN, gameObject.layer, _atlas, m_sprite_item.depth + 1);
	}

	public bool UpdateQuestIcon()
	{
		// Returns false when no overlay was ever created.
		return m_quest_icon != null ? m_quest_icon.UpdateIcon() : false;
	}

	public ItemType GetItemType()
	{
		return m_ItemType;
	}

	public PickingManager.PickingType GetPickingType()
	{
		if(m_ItemType != ItemType.Picking){
			return PickingManager.PickingType.None;
		}
		// The picking parameter is cast straight to PickingManager.PickingType, so the two must
		// share values.
		return (PickingManager.PickingType)m_category_param;
	}

	public int GetTypeParam()
	{
		return m_category_param;
	}

	public bool IsItemType(ItemType _type)
	{
		return m_ItemType == _type;
	}

	/// <summary>
	/// Max mode raises the shared alpha and any other mode lowers it, clamped to 0 to 1. Example:
	/// at 0.8 with a fade of 0.3, Max gives 1.0 and other modes give 0.5.
	/// </summary>
	static public void UpdateIconAlpha(float _add_fade, FieldMapScaller.IconScaleMode _scale_mode)
	{
		if(_scale_mode == FieldMapScaller.IconScaleMode.Max){
			sm_max_sprite_alpha = Mathf.Clamp01(sm_max_sprite_alpha + _add_fade);
		}else{
			sm_max_sprite_alpha = Mathf.Clamp01(sm_max_sprite_alpha - _add_fade);
		}
	}

	public void UpdateIcon( Quaternion _billboard )
	{
		if(m_item_icon != null){
			m_sprite_item.alpha = sm_max_sprite_alpha;
			if(m_quest_icon != null){
				m_quest_icon.SetAlpha(sm_max_sprite_alpha);
			}
			this.transform.rotation = _billboard;
			if(m_particle){
				// Reading renderer.material gives this renderer its own material instance, so
				// tinting it does not affect other icons.
				m_particle.renderer.material.color = new Color(1f, 1f, 1f, sm_max_sprite_alpha);
			}
		}
	}

	public void DeleteIcon()
	{
		if(m_sprite_item == null){
			return;
		}
		// The icon is detached from its parent but not destroyed. DestroyImmediate removes the
		// sprite and effect at once instead of at the end of the frame, and clearing the fields
		// makes a second call return early.
		this.transform.parent = null;
		Object.DestroyImmediate(m_sprite_item.gameObject);
		if(m_pickIconEffect != null){
			Object.DestroyImmediate(m_pickIconEffect);
			m_pickIconEffect = null;
			m_particle = null;
		}
		m_sprite_item = null;
	}

	public void UpdateKiraKiraShader()
	{
		// Uses m_sprite_item without a null check, so this must run before DeleteIcon.
		KirakiraForNGUI kira = m_sprite_item.GetComponent<KirakiraForNGUI>();
		if(kira != null){
			kira.m_enable = true;
			kira.UpdateParameter();
		}
	}
}
