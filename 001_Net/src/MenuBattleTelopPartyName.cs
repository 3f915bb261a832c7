/*
 * Builds party-name telops and slides them in. Setup clones a template for each party member,
 * placing entry 0 under this object and the rest under the element parent. Play slides one of
 * those roots from FromPos to the base position captured in Setup, then hides the whole telop. On
 * a later setup the existing entry-0 object is kept, and only the other entries are rebuilt, laid
 * out in a two-row grid instead of a single column.
 */
using System.Collections;
using UnityEngine;

public class MenuBattleTelopPartyName : MonoBehaviour
{
	[SerializeField] GameObject m_ElementParent = null;
	[SerializeField] GameObject m_ElemetTemplate = null;

	[System.Serializable]
	public class Element
	{
		public GameObject m_parent = null;
		public UISprite m_sprite_bg = null;
		public UISprite m_sprite_icon = null;
		public UILabelGradation m_label_name = null;

		public Element(GameObject _elem)
		{
			m_parent = _elem;
			// Looks up the children named "bg", "job_icon" and "name" under the element. Setup
			// then writes the name text and the icon into them.
			m_sprite_bg = Common.Utility.FindComponentChildren<UISprite>("bg", _elem, false);
			m_sprite_icon = Common.Utility.FindComponentChildren<UISprite>("job_icon", _elem, false);
			m_label_name = Common.Utility.FindComponentChildren<UILabelGradation>("name", _elem, false);
		}
	}

	public struct SetupParam
	{
		public string player_name;
		public GameDataCommon.JOB job;
	}

	GameObject m_playerTelopObj = null;
	Vector3 m_fromPos = Vector3.zero;
	Vector3 m_basePos = Vector3.zero;

	float m_delayTime = 0.2f;
	float m_animeTime = 0.2f;
	float m_showTime = 1.0f;

	//--------------------------------------------
	//  パブリック関数
	//--------------------------------------------

	public Vector3 FromPos {
		get { return m_fromPos; }
		set { m_fromPos = value; }
	}
	public Vector3 BasePos {
		get { return m_basePos; }
		set { m_basePos = value; }
	}

	public void Setup(SetupParam[] _param, bool _first_setup)
	{
		m_ElemetTemplate.gameObject.SetActive(true);

		if (_first_setup == true) {
			// The first setup slides the whole object and later ones slide only the element
			// parent, so the base position is read from the root that Play will move.
			m_basePos = gameObject.transform.localPosition;
		} else {
			m_basePos = m_ElementParent.transform.localPosition;
		}

		// 子供削除
		var childList = m_ElementParent.transform.GetComponentsInChildren<Transform>();
		if (childList != null) {
			foreach (var child in childList) {
				if (child && child.transform != m_ElementParent.transform) {
					Destroy(child.gameObject);
				}
			}
		}

		var elementList  = new System.Collections.Generic.List<Element>();
		var paramMax = _param.Length;
		for (int i = 0; i < paramMax; ++i) {
			// スキップ
			if (i == 0
				&& m_playerTelopObj != null) {
				continue;
			}

			var objElement = Instantiate(m_ElemetTemplate) as GameObject;
			objElement.SetActive(true);
			Common.Utility.ResetTransform(objElement.transform, (i >= 1) ? m_ElementParent.transform : gameObject.transform);
			if (objElement.GetComponent<UIPanel>() != null) {
				Destroy(objElement.GetComponent<UIPanel>());
			}
			if (i == 0) {
				m_playerTelopObj = objElement;
			}
			objElement.name = "player" + i.ToString("00");
			var element  = new Element(objElement);
			element.m_label_name.text = _param[i].player_name;
			element.m_sprite_icon.spriteName = GetJobIconName(_param[i].job);

			if (i > 0) {
				int offsetIndex = i - 1;
				if (_first_setup) {
					// On the first setup the other entries stack in a column 56 units apart,
					// starting at the parent's origin.
					element.m_parent.transform.localPosition = new Vector3(0, -56 * (offsetIndex), 0);
				} else {
					// Otherwise entries fill two rows by integer division. With a FromPos x of
					// -300, offsets 0 and 1 go to x 300 at y 0 and -56, and offsets 2 and 3 go to
					// x 0.
					element.m_parent.transform.localPosition = new Vector3(-m_fromPos.x * (1 - (offsetIndex / 2)), -56 * (offsetIndex % 2), 0);
				}
			}
		}

		m_ElemetTemplate.gameObject.SetActive(false);
	}


	public void Play(bool _first_flg)
	{
		gameObject.SetActive(true);
		StartCoroutine(SlideIn_Coroutine(_first_flg ? gameObject : m_ElementParent));
	}


	IEnumerator SlideIn_Coroutine(GameObject _slide_obj)
	{
		// The root snaps to the start position before the delay, so it is not seen at its base
		// position first.
		_slide_obj.transform.localPosition = m_fromPos;

		//	スライド前の待機
		if (m_delayTime > 0.0f) {
			yield return new WaitForSeconds(m_delayTime);
		}

		//	スライド開始
		TweenPosition tp = Common.Utility.AddComponentNoDuplication<TweenPosition>(_slide_obj);
		tp.enabled = true;
		tp.from = m_fromPos;
		tp.to = m_basePos;
		tp.duration = m_animeTime;
		tp.method = UITweener.Method.EaseIn;
		tp.Reset();

		// Waits for slide time plus show time plus slide time again, 1.4 s with the defaults, then
		// hides everything. No slide-out tween runs.
		yield return new WaitForSeconds(m_animeTime + m_showTime + m_animeTime);

		gameObject.SetActive(false);
	}


	//--------------------------------------------
	//  プライベート関数
	//--------------------------------------------
	string GetJobIconName(GameDataCommon.JOB _job)
	{
		string[] jobIconName = {
			"job01_warrior",
			"job02_magician",
			"job03_thief",
			"job04_minstrel"
		};

		// Job values 1 to 4 map to the four icon names. Any other value raises
		// IndexOutOfRangeException.
		return jobIconName[(int)(_job) - 1];
	}
}
