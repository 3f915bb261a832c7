/*
 * Shows up to two quest balloon sprites as children of this object: a story balloon and one for
 * normal or random quests. The array overload of SetupIcon checks the target IDs against the quest
 * config's story, normal and random target lists, turns the result into IconType flags, and passes
 * them to the flag overload. The flag overload creates each needed balloon the first time, then
 * only toggles it after that. When both balloons exist, Update steps a looping fade coroutine that
 * writes per-sprite alpha offsets, and SetAlpha applies those offsets to the sprites. Type must be
 * set before the first SetupIcon, because it fixes the pivot, sprite names and placement of new
 * balloons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestIcon : MonoBehaviour
{	
	/// <summary>
	/// Bit flags: Story is 1, Other is 2 and Both is 3, so a target can need both balloons at once.
	/// </summary>
	public enum IconType
	{
		None	= 0,
		Story	= 1 << 0,
		Other	= 1 << 1,
		Both 	= Story | Other,
	}
	/// <summary>
	/// Btm builds balloons with a bottom pivot, the "mark_*" sprites and its own offset and scale.
	/// BtmLft builds them with a bottom-left pivot and the "dug_mark_*" sprites, using the values
	/// from Awake.
	/// </summary>
	public enum SpriteType
	{
		BtmLft	= 0,
		Btm,
	}
	//=========================================================================
	// public
	//=========================================================================
	public UISprite QuestIconStory
	{
		get { return m_quest_icon_story; }
		set { m_quest_icon_story = value; }
	}
	public UISprite QuestIconNormal
	{
		get { return m_quest_icon_normal; }
		set { m_quest_icon_normal = value; }
	}
	/// <summary>
	/// Read only when a balloon is created, so changing it later does not move balloons that
	/// already exist.
	/// </summary>
	public Vector3 IconPosOfs
	{
		get;
		set;
	}
	public Vector3 IconScale
	{
		get;
		set;
	}
	public QuestIcon.SpriteType Type
	{
		get { return m_spr_type; }
		set { m_spr_type = value; }
	}
	//=========================================================================
	private void Awake()
	{
		// Defaults used by BtmLft; for Btm, SetupIcon overwrites both values before any balloon is
		// built.
		this.IconPosOfs = new Vector3(23.0f, 21.0f, 0.0f);
        this.IconScale = new Vector3(67.0f, 62.0f, 1.0f);
	}
	//---------------------------------------------------------------------------------------
	/*! @brief バルーン生成処理 */
	public void SetupIcon(uint[] _trg_id, GDSQuestConfig.TYPE _quest_type, int _layer, UIAtlas _atlas, int _depth)
	{
		// Null or empty IDs hide both balloons, but m_trg_id and m_quest_type keep their earlier
		// values, so a later UpdateIcon still rebuilds from the old IDs.
		if( _trg_id == null || _trg_id.Length <= 0 )
		{
			this.SetupIcon(QuestIcon.IconType.None, _layer, _atlas, _depth);
			return;
		}

		m_trg_id = _trg_id;
		m_quest_type = _quest_type;

		uint[]													story_ids	= GameDataManager.QuestConfig.SearchAllTargetIDs(_quest_type, GDSQuestConfig.CATEGORY.STORY); 
		uint[]													normal_ids	= GameDataManager.QuestConfig.SearchAllTargetIDs(_quest_type, GDSQuestConfig.CATEGORY.NORMAL); 
		uint[]													random_ids	= GameDataManager.QuestConfig.SearchAllTargetIDs(_quest_type, GDSQuestConfig.CATEGORY.RANDOM);
		QuestIcon.IconType										icon_type	= QuestIcon.IconType.None;
		
		if (_trg_id != null)
		{
			// A story-list match sets bit 1, and a normal- or random-list match sets bit 2. For
			// example, an ID found in both the story and random lists gives Both (3).
			if (Common.Utility.ContainsArrayElement(story_ids, _trg_id))
			{
				icon_type |= QuestIcon.IconType.Story;
			}
			if (Common.Utility.ContainsArrayElement(normal_ids, _trg_id) || Common.Utility.ContainsArrayElement(random_ids, _trg_id))
			{
				icon_type |= QuestIcon.IconType.Other;
			}
		}

		this.SetupIcon(icon_type, _layer, _atlas, _depth);
	}

	//---------------------------------------------------------------------------------------
	public void SetupIcon(QuestIcon.IconType _icon_type, int _layer, UIAtlas _atlas, int _depth)
	{
		m_layer = _layer;
		m_atlas = _atlas;
		m_depth = _depth;

		// For Btm this is reapplied on every call, always before the balloons below might be
		// created.
		if (m_spr_type == QuestIcon.SpriteType.Btm)
		{
			this.IconPosOfs = new Vector3(34.0f, -80.0f, 0.0f);
			this.IconScale = new Vector3(68.0f, 80.0f, 1.0f);
		}
		
		// If the balloon already exists, it is reactivated and its alpha offset returns to full.
		// Otherwise it is created, and the offset keeps its current value.
		if ((_icon_type & QuestIcon.IconType.Story) != 0)
		{
			if (QuestIconStory != null)
			{
				QuestIconStory.gameObject.SetActive(true);
				m_alpha_ofs_story = 1.0f;
			}
			else
			{
				if (m_spr_type == QuestIcon.SpriteType.Btm)
				{
					QuestIconStory = this.CreateQuestBalloon("sprite_story", _layer, _atlas, "mark_story", _depth);
				}
				else
				{
					QuestIconStory = this.CreateQuestBalloonPicking("sprite_story", _layer, _atlas, "dug_mark_story", _depth);
				}
			}
		}
		else
		{
			// Hiding only deactivates the sprite and keeps the reference, so it is reused instead
			// of rebuilt next time.
			if (QuestIconStory != null)
			{
				QuestIconStory.gameObject.SetActive(false);	
			}
		}
		
		if ((_icon_type & QuestIcon.IconType.Other) != 0)
		{
			if (QuestIconNormal != null)
			{
				QuestIconNormal.gameObject.SetActive(true);
				m_alpha_ofs_normal = 1.0f;
			}
			else
			{
				if (m_spr_type == QuestIcon.SpriteType.Btm)
				{
					QuestIconNormal = this.CreateQuestBalloon("sprite_other", _layer, _atlas, "mark_quest", _depth);
				}
				else
				{
					QuestIconNormal = this.CreateQuestBalloonPicking("sprite_other", _layer, _atlas, "dug_mark_quest", _depth);
				}
			}
		}
		else
		{
			if (QuestIconNormal != null)
			{
				QuestIconNormal.gameObject.SetActive(false);	
			}
		}
		
		// Both references must be set. A new iterator replaces any old one, so each setup restarts
		// the fade cycle from its first phase.
		if (QuestIconStory != null && QuestIconNormal != null)
		{
			m_anm_itr = this.FadeQuestBalloon(QuestIconStory, QuestIconNormal);
		}
		else
		{
			m_anm_itr = null;
		}
	}
	
	//---------------------------------------------------------------------------------------
	public bool UpdateIcon()
	{
		// Returns false until the array overload has stored IDs, the quest type is not NONE and an
		// atlas has been given; otherwise it repeats the whole lookup with the cached layer, atlas
		// and depth.
		if( m_trg_id == null || m_quest_type == GDSQuestConfig.TYPE.NONE || m_atlas == null )
			return false;
		
		SetupIcon(m_trg_id, m_quest_type, m_layer, m_atlas, m_depth);
		return true;
	}

	
	//---------------------------------------------------------------------------------------
	private UISprite CreateQuestBalloonPicking(string _name, int _layer, UIAtlas _atlas, string _spr_name, int _depth)
	{
		GameObject parts = MenuLayoutParts.CreateChild(_name, this.gameObject, _layer);
		
		UISprite resultSprite = null;
		if (parts != null)
		{
			resultSprite = GameManager.AddComponentNoDuplication<UISprite>(parts);
			if (resultSprite == null)
			{
				Object.Destroy(parts);
				return null;
			}
	
			Common.Utility.ResetTransform(parts.transform, this.transform);
			resultSprite.pivot = UIWidget.Pivot.BottomLeft;	
			
			resultSprite.depth = _depth;
			
			resultSprite.transform.localPosition = this.IconPosOfs;
			resultSprite.enabled = true;
			
			resultSprite.atlas = _atlas;
			resultSprite.spriteName = _spr_name;
			
			Vector3 goalScale = this.IconScale;
			TweenScale tween = TweenScale.Begin(resultSprite.gameObject, 1.0f, goalScale * 0.9f);
			tween.from = goalScale;
			tween.method = UITweener.Method.EaseInOut;
			tween.style = UITweener.Style.PingPong;
		}
	
		return resultSprite;
	}

	//---------------------------------------------------------------------------------------
	private UISprite CreateQuestBalloon(string _name, int _layer, UIAtlas _atlas, string _spr_name, int _depth)
	{
		GameObject parts = MenuLayoutParts.CreateChild(_name, this.gameObject, _layer);
		
		UISprite resultSprite = null;
		if (parts != null)
		{
			resultSprite = GameManager.AddComponentNoDuplication<UISprite>(parts);
			if (resultSprite == null)
			{
				Object.Destroy(parts);
				return null;
			}
	
			Common.Utility.ResetTransform(parts.transform, this.transform);
			resultSprite.pivot = UIWidget.Pivot.Bottom;	
			
			resultSprite.depth = _depth;
			
			resultSprite.transform.localPosition = this.IconPosOfs;
			resultSprite.enabled = true;
			
			resultSprite.atlas = _atlas;
			resultSprite.spriteName = _spr_name;
			
			Vector3 goalScale = this.IconScale;
			TweenScale tween = TweenScale.Begin(resultSprite.gameObject, 1.0f, goalScale * 0.9f);
			tween.from = goalScale;
			tween.method = UITweener.Method.EaseInOut;
			tween.style = UITweener.Style.PingPong;
		}
	
		return resultSprite;
	}

	//---------------------------------------------------------------------------------------
	private IEnumerator FadeQuestBalloon(UISprite _spr01, UISprite _spr02)
	{
		if( _spr01 == null || _spr02 == null ) 
			yield break;
		
		IEnumerator itr_fade01 = null;
		IEnumerator itr_fade02 = null;
		
		_spr01.alpha = 0.0f;
		_spr02.alpha = 0.0f;
		m_alpha_ofs_story = 0.0f;
		m_alpha_ofs_normal = 0.0f;
		// The fade-out made at the end of a pass is not run there. The first while of the next
		// pass steps it together with the story fade-in.
		for (;;)
		{
			//----------------------
			// フォーカス付近から現れる(普通	> ストーリー)
			//----------------------
			itr_fade01 = Common.Enumerator.Fade((object x, float y) => { m_alpha_ofs_story = y; }, null, 0.0f, 1.0f, 0.5f);
			// The non-short-circuit | steps both iterators every frame; with || the normal
			// fade-out would stall while the story fade-in still runs. On the first pass
			// itr_fade02 is null.
			while (itr_fade01.MoveNext() | (itr_fade02 != null && itr_fade02.MoveNext()))
			{
				yield return null;
			}

			//----------------------
			// ストーリーが通常に変わる(ストーリー + 普通 > 普通)
			//----------------------
			itr_fade01 = Common.Enumerator.Fade((object x, float y) =>
			{
 									m_alpha_ofs_story = y;				
									m_alpha_ofs_normal = 1.0f - y;
								}, null, 1.0f, 0.0f, 0.5f, 1.5f);
			while (itr_fade01.MoveNext())
			{
				yield return null;
			}	

			//----------------------
			// 1秒
			//----------------------
			itr_fade02 = Common.Enumerator.Wait(1.0f);
			while (itr_fade02.MoveNext())
			{
				yield return null;
			}	
						
			//----------------------
			// 通常が無くなる(普通 > 透明)
			//----------------------
			itr_fade02 = Common.Enumerator.Fade((object x, float y) => { m_alpha_ofs_normal = y; }, null, 1.0f, 0.0f, 0.5f);

			//ループ
		}
	}
	
	//---------------------------------------------------------------------------------------
	public void SetAlpha(float _alpha)
	{
		// Final alpha is the fade offset times the caller's alpha. For example, an offset of 0.5
		// and an _alpha of 0.8 give 0.4. The fade shows on screen only if this is called
		// regularly.
		if( this.QuestIconStory != null ) this.QuestIconStory.alpha = m_alpha_ofs_story * _alpha;
		if( this.QuestIconNormal != null ) this.QuestIconNormal.alpha = m_alpha_ofs_normal * _alpha;
	}
	
	//---------------------------------------------------------------------------------------
	void Update()
	{
		if (m_anm_itr != null)
		{
			// One coroutine step per frame; the result is ignored because the fade never ends on
			// its own.
			m_anm_itr.MoveNext();
		}
	}
			
	//=========================================================================
	// private member variable
	//=========================================================================
	private UISprite m_quest_icon_story		= null;
	private UISprite m_quest_icon_normal  	= null;
	private IEnumerator m_anm_itr 			= null;
	
	private QuestIcon.SpriteType m_spr_type = QuestIcon.SpriteType.BtmLft;

	private uint[]	 m_trg_id 				= null;
	private GDSQuestConfig.TYPE m_quest_type= GDSQuestConfig.TYPE.NONE;
	
	/// <summary>
	/// Offsets start at full, so a lone balloon with no fade running shows at exactly the alpha
	/// passed to SetAlpha.
	/// </summary>
	private float m_alpha_ofs_story			= 1.0f;
	private float m_alpha_ofs_normal		= 1.0f;
	
	/// <summary>
	/// Layer, atlas and depth are kept here so that UpdateIcon can repeat the last setup.
	/// </summary>
	private int m_layer 					= 0;
	private UIAtlas m_atlas 				= null;
	private int	m_depth						= 0;	
}
