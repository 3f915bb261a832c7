/*
 * Lays out up to four gathering-point buttons for the current dungeon. Setup walks the four
 * picking types in a fixed slot order and checks each against the encounter data. It sets the
 * level label and quest icon for every slot, then shows only the selectable slots, centred
 * according to how many there are. The click handler maps the clicked button's hierarchy name back
 * to a slot and passes that slot's type, entry flag and target level, as cached by Setup, to
 * OnMineButtonClick. Update steps a Coroutiner once per frame.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ダンジョン探索点選択.
/// </summary>
public class DungeonMineSelect : MonoBehaviour
{
	#region 内部クラス.

	/// <summary>
	/// 要素クラス.
	/// </summary>
	[System.Serializable]
	public class Element
	{
		public GameObject	m_Parent;					//!< 親オブジェクト.
		public MenuCommonButton	m_Button;				//!< ボタン.
		public UISprite		m_SpriteIcon;				//!< アイコン.
		public GameObject	m_ObjectQuestIcon;			//!< クエストのアイコン.
		public UILabel		m_LabelName;				//!< アイテム名.
		public UILabel		m_LabelLevel;				//!< 目標レベル.
	}

	#endregion // 内部クラス.
	
	#region 変数宣言.
	
	[SerializeField, Tooltip("要素リスト")]
	private Element[] m_Elements;

	[SerializeField, Tooltip("クエストアイコンアトラス")]
	private UIAtlas m_AtlasQuestIcon = null;

	private QuestIcon.IconType m_quest_type;

	/// <summary>
	/// Both arrays are indexed by slot (0 Mine, 1 Dig, 2 Cut, 3 MagicShine), not by the enum's
	/// integer value.
	/// </summary>
	private bool[] m_enable_enter = new bool[4];		//!< 各捕獲点に入れるかどうか.
	private uint[] m_target_lv = new uint[4];			//!< 各捕獲点の目標レベル.

	#endregion // 変数宣言.

	#region プロパティ.
	
	/// <summary>
	/// ボタンクリックイベント.
	/// </summary>
	public System.Action<PickingManager.PickingType, bool, uint> OnMineButtonClick { get; set; }
	
	#endregion // プロパティ.

	private Coroutiner m_coroutiner = new Coroutiner();

	#region メソッド群.

	
	/// <summary>
	/// 各捕獲点の表示を設定する.
	/// </summary>
	/// <param name="_encount_id_list">捕獲点エンカウントIDリスト</param>
	/// <param name="_pick_lv_list">捕獲点目標レベルリスト</param>
	/// <param name="_quest_type_list">クエストタイプリスト</param>
	public void Setup(ulong[] _encount_id_list, uint[] _pick_lv_list, QuestIcon.IconType[] _quest_type_list)
	{
		// 捕獲タイプとElement情報を格納しておく.
		PickingManager.PickingType[] types = { PickingManager.PickingType.Mine,        PickingManager.PickingType.Dig,        PickingManager.PickingType.Cut,        PickingManager.PickingType.MagicShine };
		// Needs at least four serialized elements, because slot idx pairs types[idx] with
		// m_Elements[idx].
		Element[]                  elements = {              m_Elements[0],              m_Elements[1],              m_Elements[2],              m_Elements[3]               };

		List<Element> enable_elements = new List<Element>();
		for(int idx = 0; idx < types.Length; idx++)
		{
			PickingManager.PickingType type = types[idx];

			// The three incoming lists are indexed by the type's integer value, not by slot, so
			// each must be long enough for every type's value.
			if(IsEnableSelect(type, _encount_id_list[(int)type]) == true)
			{
				enable_elements.Add(elements[idx]);
			}

			// The entry flag is set to true for every slot, whether it is selectable or not. As a
			// result, SetupElement colours every slot white and every click reports true.
			m_enable_enter[idx] = true;
			m_target_lv[idx] = _pick_lv_list[(int)type];

			// 目標レベルのセット.
			SetupElement(idx, m_target_lv[idx], m_enable_enter[idx]);

			// クエストアイコンの表示.
			SetupQuestIcon(idx, _quest_type_list[(int)type]);
		}

		// Every element is hidden first, and only the selectable ones are turned back on below.
		foreach(Element elem in m_Elements)
		{
			Common.Utility.SetActive(elem.m_Parent, false);
		}

		float LARGE_TERM  = 320.0f;	// 項目が1つしかない場合の位置.
		float SMALL_TERM  = 103.0f;	// 項目が最大の場合の位置.
		
		// 項目数に応じて、表示位置を変更.
		int elem_count = enable_elements.Count;
		// One element gives t = 0 and x = 320. Four give t = 1 and x = 103. Two give t = 1/3 and x
		// ≈ 247.7. With zero elements Lerp clamps t to 0, but the placement loop does not run.
		float top = Mathf.Lerp(LARGE_TERM, SMALL_TERM, (elem_count - 1) / 3.0f);

		for(int idx = 0; idx < elem_count; idx++)
		{
			Element elem = enable_elements[idx];
			Common.Utility.SetActive(elem.m_Parent, true);
			// Items are spaced 145 apart on a fixed row at y = -803. With four items they sit at x
			// = 103, 248, 393 and 538.
			elem.m_Parent.transform.localPosition = new Vector3(top + (145.0f * idx), -803);
		}
	}

	/// <summary>
	/// 表示.
	/// </summary>
	public void Show(float _time = 0.25f)
	{
		// 子のコライダーを有効にする.
		BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
		// Colliders are turned on before the fade-in and off in Hide, so the buttons cannot be
		// clicked while the panel is hidden or fading out.
		foreach (BoxCollider collider in colliders)
		{
			collider.enabled = true;
		}

		TweenAlpha.Begin(this.gameObject, _time, 1.0f);
	}
	
	/// <summary>
	/// 非表示.
	/// </summary>
	public void Hide(float _time = 0.25f)
	{
		// 子のコライダーを無効にする.
		BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
		foreach (BoxCollider collider in colliders)
		{
			collider.enabled = false;
		}

		TweenAlpha.Begin(this.gameObject, _time, 0.0f);
	}

	#endregion // メソッド群.

	#region コールバック.
	
	/// <summary>
	/// ボタンクリックコールバック.
	/// </summary>
	/// <param name="_obj">クリックオブジェクト</param>
	private void OnMineSelectClick(GameObject _obj)
	{
		// The handler expects _obj to have at least two ancestors, because the slot is identified
		// by the grandparent's name.
		string name_str = _obj.transform.parent.parent.name;	// ボタン自体が ButtonRolld なので2つ上を取ります.
		if(OnMineButtonClick != null)
		{
			PickingManager.PickingType type = PickingManager.PickingType.None;
			bool is_gp_enough = false;
			uint target_lv    = 0;
			
			switch(name_str)
			{
			case "mine_icon_01":
				type = PickingManager.PickingType.Mine;
				is_gp_enough = m_enable_enter[0];
				target_lv    = m_target_lv[0];
				break;
			case "mine_icon_02":
				type = PickingManager.PickingType.Dig;
				is_gp_enough = m_enable_enter[1];
				target_lv    = m_target_lv[1];
				break;
			case "mine_icon_03":
				type = PickingManager.PickingType.Cut;
				is_gp_enough = m_enable_enter[2];
				target_lv    = m_target_lv[2];
				break;
			case "mine_icon_04":
				type = PickingManager.PickingType.MagicShine;
				is_gp_enough = m_enable_enter[3];
				target_lv    = m_target_lv[3];
				break;
			// An unrecognised name still calls the handler, with None, false and 0.
			default:
				break;
			}
			
			OnMineButtonClick(type, is_gp_enough, target_lv);
		}
	}
	
	#endregion // コールバック.

	/// <summary>
	/// 要素の表示を設定する.
	/// </summary>
	/// <param name="_idx">要素番号</param>
	/// <param name="_target_lv">目標レベル</param>
	/// <param name="_is_gp_enough">GPが足りているかどうか</param>
	private void SetupElement(int _idx, uint _target_lv, bool _is_gp_enough)
	{
		// Writes the level as "Lv" plus the number, for example "Lv5". Both labels turn red only
		// when the entry flag is false.
		Element elem = m_Elements[_idx];
		elem.m_LabelLevel.text = "Lv" + _target_lv;

		Color color = _is_gp_enough ? Color.white : Color.red;
		elem.m_LabelLevel.color = color;
		elem.m_LabelName.color = color;
	}

	#region クエストアイコン表示.

	/// <summary>
	/// SetupQuestIcon
	/// クエストアイコン表示
	/// </summary>
	public void SetupQuestIcon(int _idx, QuestIcon.IconType _quest_type)
	{
		// オブジェクト取得に失敗したのなら無視.
		GameObject icon_obj = m_Elements[_idx].m_ObjectQuestIcon;
		// An element without a quest icon object is skipped without an error.
		if(icon_obj == null)
		{
			return;
		}

		// The icon component comes from GameManager.AddComponentNoDuplication, and a null result
		// also skips the icon setup.
		QuestIcon icon_component = GameManager.AddComponentNoDuplication<QuestIcon>(icon_obj);
		if(icon_component == null)
		{
			return;
		}

		icon_component.IconPosOfs		= Vector3.zero;
		// Uses a fixed 75 × 70 icon size with no offset, drawn on the icon object's own layer.
		icon_component.IconScale		= new Vector3( 75.0f, 70.0f, 1.0f );

		icon_component.SetupIcon(_quest_type, 
								 icon_obj.gameObject.layer,
		                         m_AtlasQuestIcon,
		                         1);
	}

	#endregion // クエストアイコン表示.

	/// <summary>
	/// エンカウントIDが選択できるかどうか
	/// </summary>
	/// <param name="_type">捕獲タイプ</param>
	/// <param name="_encount_id">エンカウントID</param>
	/// <returns></returns>
	public static bool IsEnableSelect(PickingManager.PickingType _type, ulong _encount_id)
	{
		// A slot is selectable only when its picking type is enabled and its encounter table
		// exists, has data, and the first data entry lists at least one drop. Only data_list[0] is
		// checked.
		if(PickingManager.IsEnablePickingType(_type) == false)
		{
			return false;
		}

		GDSEncountConfig.EncountTable encount = GameDataManager.EncountConfig.SearchEncountTable(_encount_id);
		if( encount == null || 
			encount.data_list == null || encount.data_list.Length <= 0 ||
			encount.data_list[0].drop_item_list == null || encount.data_list[0].drop_item_list.Length == 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		// Advances the Coroutiner by one step each frame while this component is active.
		m_coroutiner.MoveNext();
	}
}


/* EOF */
