/*
 * Plays a dungeon result screen. It fades in a dim overlay, reveals each result row in turn, lets
 * a tap jump straight to the final state, shows a next icon and then fades the panel out. Callers
 * fill in values through SetDungeonName, SetNumber, SetSum and SetAssess, which index m_Result by
 * ResultType, and then run Play as a coroutine. Skipping is a shared flag: WatchSkip writes it,
 * and the fade coroutines read it through a lambda.
 */
using System.Collections;
using UnityEngine;

public class DungeonResult : MonoBehaviour {

	/// <summary>
	/// One row of the screen. Any member may be unset, and every use checks it first.
	/// </summary>
	[System.Serializable]
	public class Result {
		public GameObject m_TitleText;
		public GameObject m_UnitText;
		public MenuCommonNumber m_Number;
		public MenuCommonNumber m_SumNum;
		public UISprite m_Assess;
		public UISprite m_Bg;
		public Type m_Type = Type.NUMBER;
	}
	public enum Type {
		NONE,
		TITLE,
		NUMBER,
		ASSESS,
		ITEM,
	}
	
	[SerializeField] public UIPanel m_Panel;
	[SerializeField] public UISprite m_Fade;
	[SerializeField] public Result m_Title;
	/// <summary>
	/// Indexed by ResultType cast to int, so the array order must match the enum order.
	/// </summary>
	[SerializeField] public Result[] m_Result;
	private MenuNextIcon m_NextIcon;
	private bool m_SkipFlag = false;

	public enum ResultType {
		ASSESS,
		CLEAR,
		KILL,
		LOSE,
		EXP,
		GOLD,
		ITEM,
	}

	/// <summary>
	/// Starts hidden and inactive; the object must be activated before Play can run as a coroutine.
	/// </summary>
	void Awake() {
		SetAlpha(0);
		gameObject.SetActive(false);
	}
	
	void Start () {
	}
	
	void Update () {
	}

	public IEnumerator Play() {
		//スキップフラグ
		System.Func<bool> skipFunc = () => {
			return m_SkipFlag;
		};

		// The load starts early and is polled only after the rows finish, overlapping the wait.
		MenuResourceManager.LoadResource("NextIcon");

		//フェードのトゥイーン
		yield return StartCoroutine(
			Common.Enumerator.WidgetFade<UISprite>(m_Fade.gameObject, 0.5f, 0.65f, 0f)
		);
		
		//ResultのコルーチンにReferenceで渡せないので一時的に関数にする
		m_SkipFlag = false;
		// Started by name so the StopCoroutine call with the same name can end it.
		StartCoroutine("WatchSkip");

		//報酬の個数初めに演出やる
		for(int count = 0; count < m_Result.Length; ++count) {
			// Title, unit and background fade in together, then after about 0.3s the assessment
			// and numbers follow. A skip breaks out before the remaining rows start.
			Result result = m_Result[count];
			//演出を並列でやる
			if(result.m_TitleText) {
				StartCoroutine(
					Common.Enumerator.WidgetFade<UILabel>(result.m_TitleText.gameObject, 1f, 0.5f, 0f, skipFunc)
				);
			}
			if(result.m_UnitText) {
				StartCoroutine(
					Common.Enumerator.WidgetFade<UILabel>(result.m_UnitText.gameObject, 1f, 0.5f, 0f, skipFunc)
				);
			}
			if(result.m_Bg) {
				StartCoroutine(
					Common.Enumerator.WidgetFade<UISprite>(result.m_Bg.gameObject, 1f, 0.5f, 0f, skipFunc)
				);
			}
			
			float cur_time = 0f;
			float target_time = 0.3f;
			while(cur_time <= target_time) {
				cur_time += Time.deltaTime;

				if(m_SkipFlag) {
					break;
				}
				yield return null;
			}
			
			if(m_SkipFlag) {
				break;
			}
			
			if(result.m_Assess) {
				StartCoroutine(
					Common.Enumerator.WidgetFade<UISprite>(result.m_Assess.gameObject, 1f, 0.5f, 0f, skipFunc)
				);
			}
			if(result.m_Number) {
				StartCoroutine(
					Common.Enumerator.WidgetFade<UISprite>(result.m_Number.gameObject, 1f, 0.1f, 0f, skipFunc)
				);
				result.m_Number.ExecuteAnimetion();
			}
			if(result.m_SumNum) {
				StartCoroutine(
					Common.Enumerator.WidgetFade<UISprite>(result.m_SumNum.gameObject, 1f, 0.1f, 0f, skipFunc)
				);
				result.m_SumNum.ExecuteAnimetion();
			}
		}
		StopCoroutine("WatchSkip");
		

		// After a skip, it waits one frame, forces every widget to full alpha, and resets the
		// number animations to their final display.
		if(m_SkipFlag) {
			yield return null;
			SetAlpha(1);
			foreach(Result result in m_Result) {
				if(result.m_Number) {
					result.m_Number.ResetAnimation();
					result.m_Number.UpdateNumberIcon(true);
					
				}
				if(result.m_SumNum) {
					result.m_SumNum.ResetAnimation();
					result.m_SumNum.UpdateNumberIcon(true);
				}
			}
		}else {//スキップしてない　なら飛ばす
			// Setting the flag here makes skipFunc report true to any fades still running.
			m_SkipFlag = true;
		}
		
		yield return new WaitForSeconds(0.5f);

		// Blocks until the NextIcon resource requested at the start has loaded.
		while(!MenuResourceManager.IsLoadedResource("NextIcon")) {
			yield return null;
		}

		m_NextIcon = MenuResourceManager.CreateGameObject<MenuNextIcon>("NextIcon");
		MenuResourceManager.RemoveResource("NextIcon");
		yield return StartCoroutine(m_NextIcon.Play(transform.gameObject.transform.parent, new Vector3( 287f, -842f)));

		//リザルトが消える
		yield return StartCoroutine(
			Common.Enumerator.WidgetFade<UIWidget>(m_Panel.gameObject, 0f, 0.5f, 0f)
		);
		yield return new WaitForSeconds(0.1f);
		
		yield break;
	}
	
	/// <summary>
	/// Also refreshes each number's icons. Nothing happens for the title row's numbers, background
	/// or assessment.
	/// </summary>
	public void SetAlpha(float _alpha) {
		//タイトル
		if(m_Title.m_TitleText) {
			SetLabelAlpha(m_Title.m_TitleText.gameObject, _alpha);
		}
		foreach(Result result in m_Result) {
			//タイトル
			if(result.m_TitleText) {
				SetLabelAlpha(result.m_TitleText.gameObject, _alpha);
			}
			//単位
			if(result.m_UnitText) {
				SetLabelAlpha(result.m_UnitText.gameObject, _alpha);
			}
			//数値
			if(result.m_Number) {
				result.m_Number.UpdateNumberIcon(true);
				SetSpriteAlpha(result.m_Number.gameObject, _alpha);
			}
			//合計値
			if(result.m_SumNum) {
				result.m_SumNum.UpdateNumberIcon(true);
				SetSpriteAlpha(result.m_SumNum.gameObject, _alpha);
			}
			//背景画像
			if(result.m_Bg) {
				result.m_Bg.alpha = _alpha;
			}
			//評価
			if(result.m_Assess) {
				result.m_Assess.alpha = _alpha;
			}
		}
	}

	/// <summary>
	/// Ends on the first frame with a tap, or early if the flag is already set elsewhere; either
	/// way the flag ends up true.
	/// </summary>
	private IEnumerator WatchSkip() {
		while(InputTouch.GetTapCount() <= 0) {
			if(m_SkipFlag) {
				break;
			}
			yield return null;
		}
		
		m_SkipFlag = true;
		yield break;
	}
	
	/// <summary>
	/// GetComponentsInChildren includes the object itself, so a label on the root is covered too.
	/// </summary>
	private void SetLabelAlpha(GameObject _obj, float _alpha) {
		if(_obj == null) {
			return ;
		}
		
		UILabel[] labels = _obj.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels) {
			label.alpha = _alpha;
		}
	}
	
	
	private void SetSpriteAlpha(GameObject _obj, float _alpha) {
		if(_obj == null) {
			return ;
		}
		UISprite[] sprites = _obj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites) {
			sprite.alpha = _alpha;
		}
	}
	
	
	/// <summary>
	/// Every label under the title object gets the same text.
	/// </summary>
	public void SetDungeonName(string _name) {
		if(m_Title.m_TitleText == null) {
			return ;
		}
		UILabel[] labels = m_Title.m_TitleText.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels) {
			label.text = _name;
		}
	}
	
	/// <summary>
	/// Types whose index is past the array length are ignored. For example, with only two rows,
	/// KILL (index 2) is dropped.
	/// </summary>
	public void SetNumber(ResultType _type, int _num) {
		int result = (int)_type;
		if(result >= m_Result.Length) {
			return ;
		}
		if(m_Result[result].m_Number == null) {
			return ;
		}
		m_Result[result].m_Number.Number = _num;
		m_Result[result].m_Number.UpdateNumberIcon(true);
	}
	
	public void SetSum(ResultType _type, int _num) {
		int result = (int)_type;
		if(result >= m_Result.Length) {
			return ;
		}
		if(m_Result[result].m_SumNum == null) {
			return ;
		}
		m_Result[result].m_SumNum.Number = _num;
		m_Result[result].m_SumNum.UpdateNumberIcon(true);
	}
	
	/// <summary>
	/// Values 0 to 4 select the s to d sprites. Any other value leaves the sprite unchanged.
	/// MakePixelPerfect then resizes the widget to the new sprite.
	/// </summary>
	public void SetAssess(ResultType _type, int _num) {
		int result = (int)_type;
		if(result >= m_Result.Length) {
			return ;
		}
		if(m_Result[result].m_Assess == null) {
			return ;
		}
		string sprite_name = string.Empty;
		switch(_num) {
			case 0:
				sprite_name = "dug_assess_s";
				break;
			case 1:
				sprite_name = "dug_assess_a";
				break;
			case 2:
				sprite_name = "dug_assess_b";
				break;
			case 3:
				sprite_name = "dug_assess_c";
				break;
			case 4:
				sprite_name = "dug_assess_d";
				break;
			default :
			break;
		}

		if(string.IsNullOrEmpty(sprite_name)) {
			return ;
		}

		m_Result[result].m_Assess.spriteName = sprite_name;

		m_Result[result].m_Assess.MakePixelPerfect();
	}

}
