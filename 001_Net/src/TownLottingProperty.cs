/*
 * Inspector-filled references for the lottery effect. They cover the result window, effect camera,
 * menu root, telop groups for normal and dungeon cases, exit target transforms, light intensity
 * and animation clip names. EffectTelopInfo bundles the widgets, components and group object for
 * one telop, and Telop exposes its telop widget.
 */
using UnityEngine;

/// <summary>
/// 抽選演出のプロパティ
/// </summary>
public class TownLottingProperty : ComponentProperty {

	#region Inspector
	[SerializeField] public GameObject WindowResult;
	[SerializeField] public GameObject effectcamera;
	[SerializeField] public GameObject menu_root;
	[SerializeField] public EffectTelopInfo[]						TelopInfo;
	[SerializeField] public EffectTelopInfo[]						DungeonTelopInfo;

	[SerializeField]
	public Transform[] exit_transforms;			// ターゲットポイント配列

	[SerializeField] public float DirectionalLightIntensity = 0.83f;
	/// <summary>
	/// The clip names are plain strings with defaults, and any Inspector value replaces them.
	/// </summary>
	[SerializeField] public string standAnimationName = "std100";
	[SerializeField] public string throwAnimationName = "acc120";
	[SerializeField] public string walkAnimationName = "wlk100";
	#endregion

	#region インスペクタ用クラス群
	[System.Serializable]
	public class EffectTelopInfo
	{
		public UIWidget		m_telop_spr;
		public Component	m_telop_com;
		public UIWidget		m_number_spr;
		public Component	m_number_com;
		public GameObject	m_group_obj;
		public Component	m_group_com;

		public UIWidget Telop {
			get { return m_telop_spr; }
		}
	}
	#endregion
}
