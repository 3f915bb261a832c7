/*
 * Inspector-filled references for the town plaza screen. Objects groups the scene pieces: camera,
 * panels, labels, arrows, background, buttons and parents. Params holds the character area and
 * timing values. The plaza character prefab and an atlas sit alongside them.
 */
using UnityEngine;

/// <summary>
/// TownPlazaのプロパティ
/// </summary>
public class TownPlazaProperty : ComponentProperty
{
	#region メンバー変数
	[SerializeField]
	public Objects m_Objects;
	[SerializeField]
	public Params m_Params;

	[SerializeField] public GameObject	m_PrefabPlazaChara;
	[SerializeField] public UIAtlas		m_TestAtlasChara;
	#endregion	// メンバー変数

	#region インスペクタ用クラス群
	[System.Serializable]
	public class Objects
	{
		public UICamera				m_Camera;
		public GameObject			m_MenuTown;
		public MonoBehaviour		m_TownBanner;
		public UIFont				m_FontSkip;
		public UIPanel				m_PanelOneTalk;
		public UIPanel				m_PanelBack;
		public MonoBehaviour		m_MenuDrag;
		public Transform			m_CharaNull;
		public GameObject			m_BannerNull;
		public UILabelGradation		m_LabelPlazaName;
		public GameObject			m_ThanksNull;
		public UILabelGradation		m_LabelFameRank;
		public UISprite				m_SprFameBar;
		public MonoBehaviour		m_SideArrow;
		public TweenAlphaChild		m_LeftArrow;
		public TweenAlphaChild		m_RightArrow;
		public UITexture			m_UITexBackground;
		public GameObject			m_ShuffleButton;
		public GameObject			m_ToInstitutionButton;
		public Transform			m_OneTalkParent;
		public UISprite				m_BlackBack;
		/// <summary>
		/// Starts at -1 unless the Inspector or other code assigns a value.
		/// </summary>
		public int					m_HdlTexBackGround = -1;
	}

	[System.Serializable]
	public class Params
	{
		public Transform	TransCharaArea;
		/// <summary>
		/// Default values that any Inspector setting replaces: a (320, 0) background translation
		/// and timings of 0.5, 0.2 and 3.0.
		/// </summary>
		public Vector2		TranslateBG = new Vector2( 320.0f, 0.0f );
		public float		NpcCreateSec = 0.5f;
		public float		NpcDeleteSec = 0.2f;
		public float		MinShuffleWait = 3.0f;
	}
	#endregion
}
