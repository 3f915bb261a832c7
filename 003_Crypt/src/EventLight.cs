/*
 * Holds inspector settings for a light in an event: how the light should be aimed, a flag for
 * point-light colour handling, and a point-light colour that other code may overwrite at runtime.
 */
using UnityEngine;

public class EventLight : MonoBehaviour
{
	public enum LightDirType
	{
		Map = 0,
		LightBase,
		LightCut,
		NullAnime,
	};

	public LightDirType	SelectLightDirType
	{
		get { return m_lightDirType; }
	}

	public bool EnablePointLightColorNull
	{
		get { return m_enablePointLightColorNull; }
	}

	/// <summary>Pointでの設定Color値</summary>
	public Color PointLightColor
	{
		get { return m_pointLightColor; }
		set { m_pointLightColor = value; }
	}

	[SerializeField] LightDirType	m_lightDirType;		// ライトをどういう風に向けるか
	[SerializeField] bool			m_enablePointLightColorNull = false;	// ポイントライトにgetcolornull
	[SerializeField] private Color	m_pointLightColor = new Color(1f,1f,1f);	// ポイントライトの色設定
}
