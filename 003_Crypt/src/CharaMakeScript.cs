/*
 * Holds the inspector references for the character-making screen. On wake-up it adds a
 * CharaMakeLogic component and hands itself over as that component's Property. It then sends
 * OnAwake to the components on its GameObject and disables itself, keeping no behaviour of its
 * own.
 */
using UnityEngine;
using Crypt;


public class CharaMakeScript : MonoBehaviour {
	// Inspector用.
	[SerializeField] public	MainMenuCommon.TabSet	m_CommonTab	= new MainMenuCommon.TabSet();
	[SerializeField] public	MainMenuCommon.TabSet	m_FaceTab		= new MainMenuCommon.TabSet();
	[SerializeField] public	MainMenuCommon.TabSet	m_ColorTab		= new MainMenuCommon.TabSet();
	[SerializeField] public	MainMenuCommon.TabSet	m_MoveTab		= new MainMenuCommon.TabSet();
	
	[SerializeField] public CharaMakeLogic.Mode			m_MenuMode;
	
	[SerializeField] public UIPanel			 			m_BackPanel;
	[SerializeField] public UIPanel			 			m_CharaMakePanel;
	[SerializeField] public UIPanel			 			m_DragPanel;
	[SerializeField] public UIScrollBar		 			m_DragScrollBar;
	[SerializeField] public BoxCollider		 			m_DragCollision;
	[SerializeField] public UIAtlas			 			m_AtlasCharaMake;
	[SerializeField] public UIAtlas			 			m_AtlasCharaMakeParts;
	[SerializeField] public UIAtlas			 			m_AtlasCharaMakeWin;
	[SerializeField] public UIAtlas			 			m_AtlasCharaMakeJob;
	[SerializeField] public UIFont			 			m_FontRodin;
	
	[SerializeField] public GameObject		 			m_ButtonOk;
	[SerializeField] public GameObject		 			m_ButtonDetail;
	[SerializeField] public GameObject		 			m_ButtonEasy;
	[SerializeField] public GameObject		 			m_ButtonDetailMore;
	[SerializeField] public GameObject		 			m_ButtonPrev;
	[SerializeField] public GameObject		 			m_ButtonNext;
	[SerializeField] public GameObject		 			m_ButtonFinish;
	[SerializeField] public GameObject		 			m_ButtonCansel;
	[SerializeField] public GameObject		 			m_ButtonName;
	[SerializeField] public GameObject		 			m_ButtonReset;
	[SerializeField] public GameObject		 			m_ButtonDetailIn;
	[SerializeField] public GameObject		 			m_ButtonEasyIn;
	[SerializeField] public GameObject		 			m_ButtonCheckYes;
	[SerializeField] public GameObject		 			m_ButtonCheckYes2;
	[SerializeField] public GameObject		 			m_ButtonCheckNo;

	[SerializeField] public UILabelGradation		 	m_SelectNameLabel;
	[SerializeField] public SoftwareKeyboard		 	m_SoftwareKeyboard;
	
	[SerializeField] public UnityEngine.BoxCollider	 	m_FrontCollision;
	[SerializeField] public UIPanel			 			m_NamePanel;
	[SerializeField] public UIPanel			 			m_JobPanel;
	[SerializeField] public GameObject		 			m_JobWin;
	[SerializeField] public MenuSideArrow				m_SideArrow;
	[SerializeField] public UIPanel						m_TabPanel;
	[SerializeField] public UIPanel						m_BackWinPanel;
	
	[SerializeField] public UIPanel						m_MakeCheckEnd1Panel;
	[SerializeField] public UIPanel						m_MakeCheckEnd2Panel;
	[SerializeField] public UIPanel						m_MakeCheckEnd3Panel;
	[SerializeField] public UIPanel						m_MakeCheckWindowPanel;
	[SerializeField] public UIPanel						m_MakeCheckIconPanel;
	[SerializeField] public GameObject[]				m_MakeCheckIconPosList;
	[SerializeField] public GameObject					m_MakeCheckIconNull;
	
	[SerializeField] public UISprite					m_TitleSprite;

	/// <summary>
	/// Starts as an empty array instead of null.
	/// </summary>
	[SerializeField] public GameObject[]				m_PosList			= new GameObject[0];
	[SerializeField] public GameObject					m_ListMenuNull;
	[SerializeField] public GameObject					m_NameMenuNull;
	[SerializeField] public GameObject					m_JobMenuNull;
	[SerializeField] public GameObject					m_CheckMenuNull;

	[SerializeField] public UILabelGradation			m_UseCoinNumLabel;
	[SerializeField] public UILabelGradation			m_UseCoinHaveLabel;
	[SerializeField] public UILabelGradation			m_RemakeTicketNumLabel;

	[SerializeField] public UILabelGradation			m_FinalCheckLabel;
	
	private void Awake() {
		// Unity runs the new component's Awake inside AddComponent, before Property is assigned on
		// this line. So Property is available to that component only from the OnAwake message sent
		// next.
		gameObject.AddComponent<CharaMakeLogic>().Property = this;
		// SendMessage calls OnAwake on every component of this GameObject that defines it.
		// DontRequireReceiver avoids an error when none does.
		SendMessage( "OnAwake", SendMessageOptions.DontRequireReceiver );
		// Disabling stops this component's per-frame callbacks, of which it has none. Its
		// serialized fields stay readable through Property.
		enabled = false;
	}
}
