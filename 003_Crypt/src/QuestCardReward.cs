/*
 * Shows one quest reward, money or an item, as a label plus an icon whose texture is requested
 * from a TextureMergeSystem. Setup fills the label and starts the texture request. Update polls
 * that request each frame, builds the icon once it is usable, and hides the icon while the reward
 * is secret. OpenSecret swaps the secret label for the real one and then reveals the icon. Clicks
 * on item rewards either show a secret notice or pass the item ID to the owning card.
 */
using System;
using UnityEngine;

// コネクト済み/クエスト成功画面時の報酬アイテム表示UI
public class QuestCardReward : MonoBehaviour
{
	
	[SerializeField] private Transform m_TransIcon;
	[SerializeField] private UILabelGradation m_Label;
	[SerializeField] private UILabelGradation m_LabelSecret;

	/// <summary>
	/// Pending texture request; Update clears it after building the icon, so the icon is created
	/// only once.
	/// </summary>
	TexMergeCtx m_ctx = null;
	UISprite m_icon = null;
	GDSQuestConfig.REWARD_TYPE m_type = GDSQuestConfig.REWARD_TYPE.MONEY;
	bool m_is_secret = false;
	uint m_id = 0;
	QuestCard m_card = null;
	TextureMergeSystem m_merge_sys = null;

	public bool IsSecret { get { return m_is_secret; } }
	public uint ItemID { get { return m_id; } }

	public void Setup(GDSQuestConfig.Reward _reward, QuestCard _card, TextureMergeSystem _merge_sys, bool _secret = false )
	{
		if(_reward == null)
			return;
		m_merge_sys = _merge_sys;

		// Registers the reward value as the replacement for the <RWD_VAL> tag in this label's
		// text.
		UILabelReplaceTag repl = m_Label.gameObject.AddComponent< UILabelReplaceTag >();
		repl.AddReplace( "<RWD_VAL>", _reward.val.ToString() );
		
		if(_reward.type == GDSQuestConfig.REWARD_TYPE.MONEY)
		{
			if(m_merge_sys != null)
				m_ctx = m_merge_sys.LoadRequestTexture("Menu/Icon/itm999999997.png");

			m_Label.text = GameDataManager.SystemText.SearchTextString("quest_card_reward_money");
		}
		else if(_reward.type == GDSQuestConfig.REWARD_TYPE.ITEM)
		{
			GDSItemConfig.BaseInfo itemConf = GameDataManager.ItemConfig.SearchAll( _reward.item_id );
			// An unknown item ID returns here, leaving the type, ID, card and secret flag unset,
			// so later clicks are ignored.
			if( itemConf == null )
				return;

			if(m_merge_sys != null)
			{
				GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll( _reward.item_id );
				if(item != null)
				{	
					// The icon ID is zero-padded to nine digits, so icon ID 1234 gives
					// "Menu/Icon/itm000001234.png".
					m_ctx = m_merge_sys.LoadRequestTexture("Menu/Icon/itm"+item.GetIconID().ToString("d9")+".png");
				}
			}

			m_Label.text = GameDataManager.SystemText.SearchTextString("quest_card_reward_item");
			m_id = _reward.item_id;
		}

		if(_secret)
		{
			m_Label.gameObject.SetActive( false );
			m_LabelSecret.gameObject.SetActive( true );
		}
		m_is_secret = _secret;
		m_type = _reward.type;
		m_card = _card;
	}

	public void SetupRandom(GDSQuestConfig.Reward _reward, QuestCard _card, TextureMergeSystem _merge_sys)
	{
		Setup(_reward,_card,_merge_sys,true);
	}

	public void OpenSecret()
	{
		// Non-secret rewards return at once.
		if(!m_is_secret)
			return;

		if(m_LabelSecret != null)
		{
			TweenAlpha ta1 = TweenAlpha.Begin( m_LabelSecret.gameObject, 0.3f, 0.0f );
			ta1.from = 1.0f;
			// The real label fades in only after the secret label has fully faded out, 0.3 s each.
			ta1.onFinished = ((x) =>{
				
				m_Label.gameObject.SetActive( true );
				m_Label.alpha = 0.0f;
				TweenAlpha ta = TweenAlpha.Begin( m_Label.gameObject, 0.3f, 1.0f );
				ta.from = 0.0f;
				ta.Reset();
				if(m_icon != null)
				{
					m_icon.gameObject.SetActive( true );
					// Pivot changes from the TopLeft set in Update to Center before the expand
					// animation is attached.
					m_icon.pivot = UIWidget.Pivot.Center; 
					MenuCommonAnimation ma = m_icon.gameObject.AddComponent<MenuCommonAnimation>();
					if( ma != null )
					{
						ma.PlayList = new MenuCommonAnimation.AnimationType[1] { MenuCommonAnimation.AnimationType.ExpandInOver };
						ma.PlayListIndex = 0;
						ma.RefreshTween();
						// The reward stops counting as secret only when the icon pop-in finishes;
						// if no icon exists yet, the flag clears at once so Update shows the icon when it loads.
						ma.OnCompeteFunc = ()=>{
							m_is_secret = false;
						};
					}
				}
				else
				{
					m_is_secret = false;
				}
			} );
			ta1.Reset();
		}
	}

	void OnButtonClick()
	{
		// Money rewards, and rewards set up without a card, ignore clicks.
		if( m_card == null || m_type != GDSQuestConfig.REWARD_TYPE.ITEM )
			return;

		SoundManager.Play(SND_TYP.SND_TYP_SE,MenuUtil.SOUND_ID_OK,1.0f,0,0);
		if( m_is_secret )
		{
			string text_str = GameDataManager.SystemText.SearchTextString("quest_card_secret_reward_touch");
			MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common,text_str,null);
		}
		else
		{
			// DontRequireReceiver avoids an error if the card has no OnItemIconClick handler.
			m_card.SendMessage("OnItemIconClick",m_id,SendMessageOptions.DontRequireReceiver);
		}
	}

	void Update()
	{
		if( m_ctx != null && m_ctx.status == TextureMergeSystem.Status.Usable && m_merge_sys != null )
		{
			m_icon = m_merge_sys.CreateRequestNGUIObject( m_ctx, "ItemIcon", m_TransIcon.gameObject, Vector3.zero, null, true );
			if(m_icon != null)
			{
				m_icon.pivot = UIWidget.Pivot.TopLeft; 
				m_icon.transform.localPosition = Vector3.zero;
			}
			m_ctx = null;
			// An icon that loads while the reward is secret stays hidden until OpenSecret
			// activates it.
			if(m_is_secret && m_icon != null)
				m_icon.gameObject.SetActive(false);
		}
	}
}
