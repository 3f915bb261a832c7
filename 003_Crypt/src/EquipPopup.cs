/*
 * Spawns floating text popups for stat changes. The first PlayStatusPopup fills system-text
 * templates and chooses an up or down style; the second clones the template, sets the text and,
 * once the idle animation ends, fades the clone out over 0.25 s and destroys it.
 */
using UnityEngine;

public class EquipPopup : MonoBehaviour
{
	public enum Type
	{
		ATK = 0,
		DEF = 1,
		MAG = 2,
		AGI = 3,
		CRE = 4,
		GAT = 5,
		NUM = 6,
	}

	// 表示位置. ステータスは STATUS_START_Y から下へ並び (6種まで), セット効果はその下から並ぶ.
	public const float STATUS_START_Y				= -400.0f;
	public const float STATUS_HEIGHT				= 40.0f;
	/// <summary>
	/// -400 - 6*40 = -640, just below the six status rows.
	/// </summary>
	public const float SET_EFF_START_Y				= STATUS_START_Y - (int)Type.NUM * STATUS_HEIGHT;
	public const float SET_EFF_HEIGHT				= 40.0f;
	// セット効果の表示が下りきった時の m_Parent の位置.
	public const float PLAY_SET_EFF_DOWN_START_Y	= 0.0f;

	//------------------------------------------
	[SerializeField] private EquipPopup		m_Template;

	// 表示を動かす親.
	[SerializeField] public GameObject		m_Parent;

	[SerializeField] private MenuIdleText		m_Idle;

	[SerializeField] private UILabelGradation	m_TextR;
	[SerializeField] private UILabelGradation	m_TextG;
	//------------------------------------------
	void Awake()
	{

	}
	
	//------------------------------------------
	public static EquipPopup PlayStatusPopup(EquipPopup _base, Type _type, Vector3 _pos, int _val, int _max_val)
	{
		bool is_up = true;
		// Upgrade form only when the max is positive and above the value. With a value of 12 and a
		// max of 20, the difference is -8, the sign index is 1, MAX_VAL is 20 and DIF_VAL is 8.
		bool is_upgrage = _max_val > 0 && _max_val > _val;
		// Template index 1 is the upgrade form and 0 the plain one; <TYPE> is filled from the
		// status name selected by _type.
		string text = GameDataManager.SystemText.SearchTextString("equ_menu_popup_val", is_upgrage ? 1 : 0);	text = text.Replace("<TYPE>", GameDataManager.SystemText.SearchTextString("equ_menu_popup_status", (int)_type));
		if(is_upgrage){
 			is_up = true;
			int dif = _val - _max_val;
			text = text.Replace("<SIGN>"	, GameDataManager.SystemText.SearchTextString("equ_menu_popup_sign", dif >= 0 ? 0 : 1));
			text = text.Replace("<MAX_VAL>"	, Mathf.Abs(_max_val).ToString());
			text = text.Replace("<DIF_VAL>"	, Mathf.Abs(dif).ToString());
		}else if(_val >= 0.0f){
			is_up = true;
			text = text.Replace("<SIGN>"	, GameDataManager.SystemText.SearchTextString("equ_menu_popup_sign", 0));
			text = text.Replace("<VAL>"		, Mathf.Abs(_val).ToString());
		}else{
			is_up = false;
			text = text.Replace("<SIGN>"	, GameDataManager.SystemText.SearchTextString("equ_menu_popup_sign", 1));
			text = text.Replace("<VAL>"		, Mathf.Abs(_val).ToString());
		}

		return PlayStatusPopup(_base, is_up, text, _pos);
	}

	//------------------------------------------
	public static EquipPopup PlayStatusPopup(EquipPopup _base, bool _is_up, string _text, Vector3 _pos)
	{
		EquipPopup popup = GameObject.Instantiate(_base) as EquipPopup;
		popup.gameObject.SetActive(true);

		popup.transform.parent = _base.transform.parent;
		popup.transform.localPosition = _pos;
		popup.transform.localScale = Vector3.one;
		// The clone's own UIPanel is removed, so only the template keeps one.
		if(popup.GetComponent<UIPanel>() != null){
			GameObject.Destroy(popup.GetComponent<UIPanel>());
		}

		if(_is_up){
			popup.m_Idle.Label = popup.m_TextG;
		}else{
			popup.m_Idle.Label = popup.m_TextR;
		}
		// Both labels are hidden, and then only the chosen one is shown.
		popup.m_TextG.gameObject.SetActive(false);
		popup.m_TextR.gameObject.SetActive(false);

		popup.m_Idle.Label.gameObject.SetActive(true);
		popup.m_Idle.Label.text = _text;
		// アルファを0に.
		foreach(UIWidget widget in popup.m_Idle.GetComponentsInChildren<UIWidget>()){
			widget.alpha = 0.0f;
		}

		// Single run; its end callback starts a 0.25 s fade to zero and destroys the popup when
		// the fade finishes.
		popup.m_Idle.IsLoop = false;
		popup.m_Idle.OnAnimeEnd = () =>
		{
			TweenAlphaChild tween = TweenAlphaChild.Begin(popup.gameObject, 0.25f, 0.0f);
			tween.onFinished = (UITweener _gm) =>
			{
				GameObject.Destroy(popup.gameObject);
				return;
			};
		};

		return popup;
	}
}
