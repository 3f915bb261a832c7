/*
 * Splits the text of the template label m_Label into one child object per character and plays each
 * character's tweens in turn as a repeating idle animation. CreateText builds the children, each
 * with its own copy of the position tween, an optional shadow and an optional alpha tween, and
 * then hides the template. RunAnime walks m_child_list, so CreateText must run before Play; Start
 * does both when IsAutoPlay is set. Alpha and Color act on the widgets collected at the end of
 * CreateText. When a non-looping run finishes, OnAnimeEnd is invoked.
 */
using UnityEngine;
using System.Collections;
using System;
using Common;

public class MenuIdleText : MonoBehaviour
{
	private GameObject[] m_child_list;
	private UIWidget[] m_widget_list;
	
	[SerializeField] private bool m_IsAutoPlay = true;
	private bool m_is_playing;
	public System.Action OnAnimeEnd { get;set; }
	public bool IsAutoPlay
	{
		get { return m_IsAutoPlay; }
		set { m_IsAutoPlay = value; }
	}

	[SerializeField] private UILabelGradation m_Label;
	public UILabelGradation Label
	{
		get { return m_Label; }
		set { m_Label = value; }
	}

	[SerializeField] private bool m_IsUseShadow;
	public bool IsUseShadow
	{
		get { return m_IsUseShadow; }
		set { m_IsUseShadow = value; }
	}

	[SerializeField] private Vector2 m_ShadowOffset = Vector2.zero;
	public Vector2 ShadowOffset
	{
		get { return m_ShadowOffset; }
		set { m_ShadowOffset = value; }
	}
	
	[SerializeField] private TweenPosition m_TweenPosition;
	public TweenPosition TweenPosition
	{
		get { return m_TweenPosition; }
		set { m_TweenPosition = value; }
	}
	
	[SerializeField] private TweenAlphaChild m_TweenAlphaChild;
	
	[SerializeField] private bool m_IsLoop = true;
	public bool IsLoop
	{
		get { return m_IsLoop; }
		set { m_IsLoop = value; }
	}

	[SerializeField] private float m_LoopWaitTime;
	public float LoopWaitTime
	{
		get { return m_LoopWaitTime; }
		set { m_LoopWaitTime = value; }
	}

	[SerializeField] private float m_DelayTime;
	public float DelayTime
	{
		get { return m_DelayTime; }
		set { m_DelayTime = value; }
	}

	/// <summary>
	/// The getter reads only the first collected widget, while the setter applies the value to
	/// every one and does nothing before CreateText has run.
	/// </summary>
	public float Alpha
	{
		get { return m_widget_list[0].alpha; }
		set
		{
			// 未着色で..
			if(m_widget_list == null)
			{
				return;
			}
			
			foreach(var obj in m_widget_list)
			{
				obj.alpha = value;
			}
		}
	}
	
	public Color Color
	{
		get { return m_widget_list[0].color; }
		set
		{
			// 未着色で..
			if(m_widget_list == null)
			{
				return;
			}
			
			foreach(var obj in m_widget_list)
			{
				obj.color = value;
			}
		}
	}

	void Start()
	{
		if (IsAutoPlay)
		{
			CreateText();
			Play();
		}
	}

	public bool IsPlaying
	{
		get
		{
			return m_is_playing;
		}
	}

	public void Play()
	{
		// Stopping first keeps only one RunAnime coroutine running, so calling Play again restarts
		// the sequence from the beginning.
		StopAllCoroutines();
		StartCoroutine(RunAnime());
		m_is_playing = true;
	}
	
	public void Stop()
	{
		StopAllCoroutines();
		m_is_playing = false;
	}
	
	void OnEnable()
	{
		// Unity halts coroutines when the object is deactivated, but m_is_playing stays true, so
		// re-enabling restarts the animation from its reset state.
		if(m_is_playing)
		{
			Play();
		}
	}
	
	public void CreateText()
	{
		if(m_Label == null)
		{
			return;
		}
		
		// Stopping before the old children are destroyed keeps a running RunAnime from touching
		// destroyed objects.
		Stop();

		// 文字列設定前に表示する
		m_Label.gameObject.SetActive(true);
		

		
		if(m_child_list != null)
		{
			foreach(var obj in m_child_list)
			{
				// DestroyImmediate is needed rather than Destroy so the old children are already
				// gone when GetComponentsInChildren gathers widgets below.
				DestroyImmediate(obj);
			}
		}
		
		string text = m_Label.text;

		string ruby_text = string.Empty;
		// Only the first '[' is handled: the 8 characters starting there are removed and prefixed
		// to every later character, so "AB[ff0000]CD" becomes "ABCD" with "C" and "D" shown as
		// "[ff0000]C" and "[ff0000]D". Substring throws if fewer than 8 characters remain from the
		// bracket.
		int first_bracket = text.IndexOf('[');
		if(first_bracket >= 0)
		{
			ruby_text = text.Substring(first_bracket, 8);
			string left = text.Substring(0, first_bracket);
			string right = text.Substring(first_bracket+8);
			text = left + right;
		}
		
		Vector2 offset = m_Label.transform.localPosition - transform.localPosition;
		// The stripped text is written back before measuring, so label_size covers only the
		// visible characters.
		m_Label.text = text;
		Vector2 label_size = Common.UI.CalcLabelSize(m_Label);
		
		// Every character, including spaces, gets a child; empty text creates none and the loop
		// never divides by text.Length.
		m_child_list = new GameObject[text.Length];
		for(int i = 0;i < text.Length;++i)
		{
			string char_text = text[i].ToString();
			if(first_bracket>=0 && i >= first_bracket)
			{
				char_text = ruby_text + char_text;
			}
			GameObject go = MenuLayoutParts.CreateChild(i.ToString(), gameObject, m_Label.gameObject.layer);
			m_child_list[i] = go;
			
			// Each character gets its own instance of the tween template, left disabled until
			// RunAnime plays it.
			TweenPosition tw_pos = (TweenPosition)Instantiate(m_TweenPosition);
			tw_pos.transform.parent = go.transform;
			tw_pos.transform.localPosition = Vector3.zero;
			tw_pos.transform.localRotation = Quaternion.identity;
			tw_pos.transform.localScale = Vector3.one;
			tw_pos.enabled = false;
			
			SyncTransform sync_tr = go.AddComponent<SyncTransform>();
			sync_tr.SyncPosition = tw_pos.transform;

			GameObject lbl = MenuLayoutParts.CreateChild(char_text.ToString(), go, go.layer);
			UILabelGradation uiLabelGradation = lbl.AddComponent<UILabelGradation>();
			uiLabelGradation.font = m_Label.font;
			uiLabelGradation.text = char_text.ToString();
			uiLabelGradation.maxLineCount = m_Label.maxLineCount;
			uiLabelGradation.shrinkToFit = m_Label.shrinkToFit;
			uiLabelGradation.password = m_Label.password;
			uiLabelGradation.supportEncoding = m_Label.supportEncoding;
			uiLabelGradation.effectStyle = m_Label.effectStyle;
			uiLabelGradation.effectColor = m_Label.effectColor;
			uiLabelGradation.effectDistance = m_Label.effectDistance;
			uiLabelGradation.ShadowColor = m_Label.ShadowColor;
			uiLabelGradation.effectDistanceShadow = m_Label.effectDistanceShadow;
			uiLabelGradation.TopColor = m_Label.TopColor;
			uiLabelGradation.BottomColor = m_Label.BottomColor;
			
			uiLabelGradation.pivot = m_Label.pivot;
			
			uiLabelGradation.depth = m_Label.depth;
			uiLabelGradation.color = m_Label.color;
			
			
			// 一旦左寄せで配置を求める
			float label_offset = 0;
			switch(m_Label.pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.BottomLeft:
					label_offset = 0;
					break;
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Bottom:
					label_offset = (label_size.x * 0.5f) + ((label_size.x / text.Length) * 0.5f);
					break;
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.BottomRight:
					label_offset = label_size.x + (label_size.x / text.Length);
					break;
			}
			
			// 一旦左寄せで配置を求める
			float x = Mathf.Lerp(0, label_size.x, (float)(i + 1) / text.Length) - label_offset;
			lbl.transform.localPosition = new Vector3(offset.x + x, offset.y, m_Label.transform.localPosition.z);
			lbl.transform.localScale = m_Label.transform.localScale;
			lbl.transform.localRotation = m_Label.transform.localRotation;
			
			if(IsUseShadow)
			{
				GameObject shadow = MenuLayoutParts.CreateChild(char_text.ToString() + "_sdw", go, go.layer);
				UILabel uilabel = shadow.AddComponent<UILabel>();
				uilabel.font = m_Label.font;
				uilabel.text = char_text.ToString();
				uilabel.maxLineCount = m_Label.maxLineCount;
				uilabel.shrinkToFit = m_Label.shrinkToFit;
				uilabel.password = m_Label.password;
				uilabel.supportEncoding = m_Label.supportEncoding;
				uilabel.effectStyle = UILabel.Effect.None;
				uilabel.pivot = m_Label.pivot;
				uilabel.depth = m_Label.depth - 1;
				uilabel.color = new Color32(0,0,0,192);
				
				// The y offset is negated, so a positive ShadowOffset.y moves the shadow down; the
				// shadow is drawn one depth below the character in black at alpha 192.
				shadow.transform.localPosition = lbl.transform.localPosition + new Vector3(m_ShadowOffset.x,-m_ShadowOffset.y);
				shadow.transform.localScale = lbl.transform.localScale;
				shadow.transform.localRotation = lbl.transform.localRotation;
			}
			
			
			if(m_TweenAlphaChild != null)
			{
				// The alpha tween takes its settings from the m_TweenAlphaChild template and stays
				// disabled until RunAnime plays it.
				TweenAlphaChild tw_alp = go.AddComponent<TweenAlphaChild>();
				Utility.CopyField<TweenAlphaChild,TweenAlphaChild>(m_TweenAlphaChild, tw_alp);
				tw_alp.enabled = false;
			}
		}

		m_widget_list = gameObject.GetComponentsInChildren<UIWidget>();

		// The template is hidden so only the per-character labels are visible.
		m_Label.gameObject.SetActive(false);
	}

	IEnumerator RunAnime()
	{
		// Before looping, every tween is reset and disabled and each child returns to its local
		// origin.
		foreach(GameObject go in m_child_list)
		{
			foreach(var tw in go.GetComponentsInChildren<UITweener>())
			{
				tw.Reset();
				tw.enabled = false;
			}
			
			go.transform.localPosition = Vector3.zero;
		}
		

		while(true)
		{
			foreach(GameObject go in m_child_list)
			{
				foreach(var tw in go.GetComponentsInChildren<UITweener>())
				{
					tw.Reset();
					tw.Play(true);
				}
				// Each character starts m_DelayTime after the previous one; with 4 characters and
				// 0.1 s delay, the last starts at 0.3 s and the pass ends at 0.4 s.
				yield return new WaitForSeconds(m_DelayTime);
			}
			
			if(m_LoopWaitTime > 0)
			{
				yield return new WaitForSeconds(m_LoopWaitTime);
			}
			else if(m_child_list.Length == 0)
			{
				// With no children and no wait, this yield keeps the loop from spinning forever
				// within a single frame.
				yield return null;
			}
			
			if(!IsLoop)
			{
				break;
			}
		}
		
		// Reached only when IsLoop is false; Stop ends the coroutine without calling it.
		if(OnAnimeEnd != null)
		{
			OnAnimeEnd();
		}
	}
}
