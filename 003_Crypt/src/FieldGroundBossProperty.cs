/*
 * Holds the scene references and tuning values for the ground-boss screen, which are set in the
 * Unity inspector, and hands them to a FieldGroundBoss component that it attaches at startup. The
 * fields cover cameras and transform pairs, UI root objects, NGUI panels, labels, buttons and item
 * templates. When Awake runs, it adds FieldGroundBoss to the same GameObject and stores itself in
 * that component's Property. It then disables itself. After that it acts only as a data holder
 * that FieldGroundBoss can read through Property.
 */
using UnityEngine;

public class FieldGroundBossProperty : MonoBehaviour
{

	[SerializeField]public Camera						CharaCamera = null;
	/// <summary>
	/// Camera reference/position transforms come in three sets: this unsuffixed pair, a Base1 pair
	/// and a Base2 pair.
	/// </summary>
	[SerializeField]public Transform					CharaCameraRef = null;
	[SerializeField]public Transform					CharaCameraPos = null;
	[SerializeField]public Transform					CharaCameraRefBase1 = null;
	[SerializeField]public Transform					CharaCameraPosBase1 = null;
	[SerializeField]public Transform					CharaCameraRefBase2 = null;
	[SerializeField]public Transform					CharaCameraPosBase2 = null;
	/// <summary>
	/// Renderer for the plane that the character image is drawn on; ShadowShader and ShadowColor
	/// are the related shadow settings.
	/// </summary>
	[SerializeField]public MeshRenderer 				CharaPlane = null;
	[SerializeField]public Shader						ShadowShader = null;
	[SerializeField]public Camera						BlurCamera = null;

	[SerializeField]public GameObject BackRoot;
	[SerializeField]public GameObject CharaRoot;
	[SerializeField]public GameObject FrontRoot;
	[SerializeField]public GameObject CommonRoot;
	[SerializeField]public GameObject CommonBackRoot;
	[SerializeField]public GameObject TopBackRoot;
	[SerializeField]public GameObject TopFrontRoot;
	[SerializeField]public GameObject TopLabelRoot;
	[SerializeField]public GameObject ItemListRoot;
	[SerializeField]public GameObject EditDeckRoot;
	[SerializeField]public GameObject MemberSelectRoot;
	[SerializeField]public GameObject StartCheckRoot;
	/// <summary>
	/// NGUI panels for each screen section; the Root objects above group the matching GameObjects.
	/// </summary>
	[SerializeField]public UIPanel PanelCommon;
	[SerializeField]public UIPanel PanelCommonBack;
	[SerializeField]public UIPanel PanelCommonBack2;
	[SerializeField]public UIPanel PanelTopBack;
	[SerializeField]public UIPanel PanelTopLabel;
	[SerializeField]public UIPanel PanelTopFront;
	[SerializeField]public UIPanel PanelDeckBack;
	[SerializeField]public UIPanel PanelDeckFront;
	[SerializeField]public UIPanel PanelMemberBack;
	[SerializeField]public UIPanel PanelMemberCenter;
	[SerializeField]public UIPanel PanelMemberDrag;
	[SerializeField]public UIPanel PanelMemberFront;
	[SerializeField]public UIPanel PanelStartCheck;
	
	[SerializeField]public GameObject CommonBackButton = null;
	[SerializeField]public GameObject CommonYN01Button = null;
	[SerializeField]public GameObject CommonYN02Button = null;
	[SerializeField]public UILabelGradation				LabelTopCharaName = null;
	[SerializeField]public UILabelGradation				LabelTopCharaLv = null;
	[SerializeField]public UILabelGradation				LabelTopButtonBattleDeck = null;
	[SerializeField]public UILabelGradation				LabelTopButtonBattleMember = null;
	[SerializeField]public UILabelGradation				LabelTopButtonBattleStart = null;
	[SerializeField]public MenuCommonButton				ButtonTopBattleDeck = null;
	[SerializeField]public MenuCommonButton				ButtonTopBattleMember = null;
	[SerializeField]public MenuCommonButton				ButtonTopBattleStart = null;
	[SerializeField]public MenuCommonButton				ButtonTopBossHelp = null;
	[SerializeField]public UITexture				TextureTopBossHelp = null;
	[SerializeField]public UITexture				TextureTopBossHelpShadow = null;
	[SerializeField]public UILabelGradation 			LabelMemberFriendList = null;
	[SerializeField]public UILabelGradation			LabelCommonN02Button = null;
	[SerializeField]public GameObject	 				MemberStack = null;
	[SerializeField]public GameObject	 				MemberPlayerNull = null;
	[SerializeField]public UILabelGradation				LabelMemberTitle = null;
	[SerializeField]public UILabelGradation				LabelMemberInfo = null;
	[SerializeField]public UILabelGradation				LabelMemberNum = null;
	[SerializeField]public UILabelGradation				LabelMemberMax = null;
	[SerializeField]public UITexture					TextureEditDeck = null;
	[SerializeField]public MenuCommonButton				ButtonEditDeckOk = null;
	/// <summary>
	/// Row templates typed as nested classes of FieldGroundBoss, the component created in Awake.
	/// </summary>
	[SerializeField]public FieldGroundBoss.EditDeckNode	EditDeckNodeTemplate = null;
	[SerializeField]public MenuCommonConveyor			MemberSelectConveyor = null;
	[SerializeField]public FieldGroundBoss.MemberNode	MemberNodeTemplate = null;
	[SerializeField]public MenuCommonAnimation			CommonAnimeStartCheck = null;
	
	
	/// <summary>
	/// CharaHeightBase1 and CharaHeightBase2 start at the same 11.0 as CharaHeight; any value set
	/// in the inspector replaces these defaults.
	/// </summary>
	[SerializeField]public float						CharaHeight = 11.0f;
	[SerializeField]public float						CharaHeightBase1 = 11.0f;
	[SerializeField]public float						CharaHeightBase2 = 11.0f;
	/// <summary>
	/// White by default, so the shadow is untinted unless the inspector sets a color.
	/// </summary>
	[SerializeField]public Color						ShadowColor = Color.white;

	private void Awake()
	{
		// AddComponent always adds a new instance. A second FieldGroundBossProperty on the same
		// object would therefore create a second FieldGroundBoss, each pointing at its own
		// property holder.
		this.gameObject.AddComponent<FieldGroundBoss>().Property = this;
		// Disabling stops this component's per-frame callbacks. Its serialized fields stay
		// readable through Property.
		this.enabled = false;
	}
}
