///////////////////////////////////////////////////////////////////////
///
/// SimpleQuestListItem.cs
/// QuestListに乗せられるアイテム
///
///////////////////////////////////////////////////////////////////////

using UnityEngine;

public class SimpleQuestListItem : MonoBehaviour
{
	//=========================================================================
	// const / enum
	//=========================================================================
	/// <summary>
	/// アイテム種類
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// ストーリー用
		/// </summary>
		Story,
		
		/// <summary>
		/// その他用
		/// </summary>
		Other,
	}
	
	//=========================================================================
	// public
	//=========================================================================
	public GDSQuestConfig.QuestBase Quest
	{
		// The setter writes the main quest directly and skips the story and sub-quest handling in
		// SetQuest.
		get { return m_quest; }
		set { m_quest = value; }
	}
	
	public Type QuestType
	{
		get;
		set;
	}
	
	//=========================================================================
	void Awake()
	{
		// The item cannot be clicked until a redraw with a known show type enables the collider.
		m_collider = base.GetComponentInChildren<BoxCollider>();
		m_collider.enabled = false;
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// Questを設定する
	/// </summary>
	/// <param name="_quest">
	/// 設定するQuest
	/// </param>
	public void SetQuest(GDSQuestConfig.QuestBase _quest)
	{
		// A null quest counts as ID 0, so setting null on an empty item, or the same ID again,
		// does nothing.
		uint proc_id	= (m_quest != null) ? m_quest.id : 0;
		uint next_id	= (_quest != null) ? _quest.id : 0;
		if (proc_id == next_id)
		{
			return;
		}
		
		// On the story item, the quest matching ActiveStoryChild becomes the sub quest and the
		// main quest is kept; any other quest replaces the main and clears the sub. For example,
		// SetQuest(main) then SetQuest(child) leaves both set.
		if (this.QuestType == Type.Story)
		{
			GDDQuestStatus.ActiveStatus child_status = PlayDataManager.QuestStatus.ActiveStoryChild;
			if (child_status != null && _quest != null && child_status.quest_id == _quest.id)
			{
				m_quest_sub = _quest;
			}
			else
			{
				m_quest = _quest;
				m_quest_sub = null;
			}
		}
		else
		{
			m_quest = _quest;
		}
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// QuestのIDを取得する
	/// </summary>
	/// <returns>
	/// QuestのIDが入った配列
	/// </returns>
	public uint[] GetQuestIDArray()
	{
		// The main ID comes first and the sub ID second; a sub quest without a main quest returns
		// null.
		if (m_quest != null && m_quest_sub != null)
		{
			return	new uint[] { m_quest.id, m_quest_sub.id };
		}
		else if (m_quest != null)
		{
			return new uint[] { m_quest.id };
		}
		
		return null;
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 表示を更新する
	/// </summary>
	/// <param name="_is_anm">
	/// アニメーションさせるならtrue
	/// </param>
	/// <param name="_eff_name">
	/// エフェクト名
	/// </param>
	public void UpdateSprite(bool _is_anm, string _eff_name)
	{
		if (_is_anm)
		{
			// The card shrinks to near zero, its content is swapped while it is smallest, and it
			// then bounces back to full size.
			TweenScale tween = TweenScale.Begin(this.gameObject, 0.3f, 0.001f * Vector3.one);
			tween.from = Vector3.one;
			tween.method = UITweener.Method.EaseIn;
			tween.onFinished = (UITweener x) =>
			{
				__UpdateSprite();
				TweenScale tween2 = TweenScale.Begin(this.gameObject, 0.5f, Vector3.one);
				tween2.from = 0.001f * Vector3.one;
				tween2.method = UITweener.Method.BounceIn;
				// エフェクト発生
				GameObject eff = EffectManager.GetResource(_eff_name);
				// With no effect resource the card still regrows, because tween2 has already
				// started.
				if (eff == null)
				{
					return;
				}
				
				GameObject go = GameObject.Instantiate(eff) as GameObject;
				go.transform.parent = this.transform.parent;
				// The effect sits at the card's position, 10 units toward the camera on z, rotated
				// 180° around y, with its z scale forced to 1.
				Vector3 lpos = this.transform.localPosition + new Vector3(0, 0, -10);
				Vector3 lszie = go.transform.localScale;
				lszie.z = 1;
				go.transform.localPosition = lpos;
				go.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
				go.transform.localScale = lszie;
				// DontRequireReceiver avoids an error when the effect has no AutoDelete handler.
				go.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
				Common.Utility.ChangeLayerInChildren(go, this.gameObject.layer);
			};
		}
		else
		{
			__UpdateSprite();
		}
	}
	
	private void __UpdateSprite()
	{
		// まだQuestが割りあたっていない試験中かどうか
		GDSQuestConfig.SHOW_TYPE show_type = GDSQuestConfig.SHOW_TYPE.UNKNOWN;
		// With no quest, the show type stays UNKNOWN and the card draws blank.
		if (m_quest != null)
		{
			show_type = GDSQuestConfig.GetShowType(m_quest.type);
		}
		
		if (show_type == GDSQuestConfig.SHOW_TYPE.UNKNOWN)
		{
			// 未設定に見せる
			m_SprBack.color = new Color(0.5f, 0.5f, 0.5f);
			m_SprCard.spriteName = "qc0_blank";
			m_SprCheck.gameObject.SetActive(false);
			if (m_LabelNum != null)
			{
				m_LabelNum.gameObject.SetActive(false);
			}
			if (m_collider != null)
			{
				m_collider.enabled = false;
			}
		}
		else
		{
			// 設定中に見せる
			m_SprBack.color = new Color(1.0f, 1.0f, 1.0f);
			// The sprite name is built from the show type's value; for example, a value of 2 gives
			// "qc2".
			m_SprCard.spriteName = "qc" + (int)show_type;
			if (m_collider != null)
			{
				m_collider.enabled = true;
			}
			
			bool is_clear = false;
			GDDQuestStatus.ActiveStatus status = PlayDataManager.QuestStatus.SearchActiveStatus(m_quest.id);
			if (status != null)
			{
				// The check mark shows when all current key purposes are cleared. For a story item
				// with a sub quest, the child's clear state also counts, and the number label is
				// shown only in that case.
				if (status.IsClearCurKeyPurposeAll)
				{
					is_clear = true;
				}
			}
			
			if (m_quest.category == GDSQuestConfig.CATEGORY.STORY)
			{
				if (m_quest_sub != null)
				{
					GDDQuestStatus.ActiveStatus child_status = PlayDataManager.QuestStatus.ActiveStoryChild;
					if (child_status != null && child_status.IsClearCurKeyPurposeAll)
					{
						is_clear = true;
					}
					m_LabelNum.gameObject.SetActive(true);
				}
				else
				{
					m_LabelNum.gameObject.SetActive(false);
				}
			}
			
			m_SprCheck.gameObject.SetActive(is_clear);
		}
		
		// Resizes the sprite to the size of the newly chosen sprite.
		m_SprCard.MakePixelPerfect();
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// QuestをIDで比較してセットしてあるか調べる
	/// </summary>
	/// <param name="_quest_id">確認するQuestID</param>
	/// <returns>
	/// セットしてあるならtrue
	/// </returns>
	public bool IsSetQuest(uint _quest_id)
	{
		// Checks only the main quest; a matching sub quest gives false.
		return (m_quest != null) ? m_quest.id == _quest_id : false;
	}
	
	//=========================================================================
	private GDSQuestConfig.QuestBase	m_quest;
	private GDSQuestConfig.QuestBase	m_quest_sub;

	//=========================================================================
	// inspector
	//=========================================================================
	[SerializeField] private UISprite		m_SprBack;
	[SerializeField] private UISprite		m_SprCheck;
	[SerializeField] private UISprite		m_SprCard;
	[SerializeField] private UILabel		m_LabelNum;
	[SerializeField] private MenuCommonButton m_Btn;			// 直接使ってないけどPrefabで設定してるから殺さない用
	
	private BoxCollider m_collider;
}
