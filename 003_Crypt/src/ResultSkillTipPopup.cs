/*
 * Spawns a popup clone from a template and shows a looked-up message followed by the absolute
 * value of the number. The idle text animation then plays once. When it ends, the clone's children
 * fade to zero alpha over 0.25 seconds and the clone destroys itself, so callers need not clean it
 * up.
 */
using UnityEngine;

public class ResultSkillTipPopup : MonoBehaviour {

	[SerializeField]
	private MenuIdleText m_Idle;
	
	[SerializeField]
	private UILabelGradation m_Text;
	
	public static ResultSkillTipPopup PlayStatusPopup(ResultSkillTipPopup _base, Vector3 _pos, int _val){
		
		ResultSkillTipPopup popup = GameObject.Instantiate(_base) as ResultSkillTipPopup;
		popup.gameObject.SetActive(true);
		
		popup.transform.parent = _base.transform.parent;
		
		popup.transform.localPosition = _pos;
		popup.transform.localScale = Vector3.one;
		
		if(popup.GetComponent<UIPanel>() != null){
			// Drops the clone's own UIPanel if the template carried one.
			GameObject.Destroy(popup.GetComponent<UIPanel>());
		}
		
		// 文字列
		// スキル所持数が増えた
		string message = GameDataManager.SystemText.SearchTextString("battle_result_skill_tip");
		
		popup.m_Text.gameObject.SetActive(true);
		// The sign is dropped, so -3 and 3 both display as the message followed by 3.
		popup.m_Text.text = message + Mathf.Abs(_val).ToString();
		
		popup.m_Idle.Label = popup.m_Text;
		
		// Every widget under the idle text starts at zero alpha.
		foreach(UIWidget w in popup.m_Idle.GetComponentsInChildren<UIWidget>()){
			w.alpha = 0.0f;
		}
		
		popup.m_Idle.IsLoop = false;
		popup.m_Idle.OnAnimeEnd = () => {
			TweenAlphaChild alphaTween = TweenAlphaChild.Begin(popup.gameObject, 0.25f, 0.0f);
			alphaTween.onFinished = delegate(UITweener x){
                GameObject.Destroy(popup.gameObject);
			};
		};
		
		return popup;
	}
}
