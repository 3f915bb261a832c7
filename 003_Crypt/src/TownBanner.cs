/*
 * Shows a banner that names a town spot and fades it in and out. Show activates the object and
 * looks up the town, spot, map base and map file through GameDataManager. It builds the sprite
 * name from the spot type and the map file's base number, sets the label to the spot's map name,
 * raises the camera depth, and starts the fade-in. Hide starts the fade-out, which deactivates the
 * object only after both tweens stop. Both fades are iterators on one Coroutiner, which Update
 * steps once per frame through MoveNext.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 街名前バナー
/// </summary>
public class TownBanner : MonoBehaviour
{
	/// <summary>
	/// カメラの深度
	/// </summary>
	public enum CameraDepth
	{
		/// <summary>
		/// The values are written directly into the camera's depth, so each member is itself a
		/// depth number.
		/// </summary>
		Normal = 19,
		Center = 60,
	}

	#region SerializeField

	/// <summary>
	/// 街名前バナー
	/// </summary>
	[SerializeField] GameObject m_BannerNull;

	/// <summary>
	/// 街名前背景スプライト
	/// </summary>
	[SerializeField] UISprite m_BannerSprite;

	/// <summary>
	/// 街名前テキスト
	/// </summary>
	[SerializeField] UILabelGradation m_BannerName;

	/// <summary>
	/// 街名前を描画しているカメラ
	/// </summary>
	[SerializeField] Camera m_Camera;

	#endregion


	#region Member

	/// <summary>
	/// 表示フラグ
	/// </summary>
	public bool IsShow { get; set; }

	/// <summary>
	/// 親クラスから設定してもらう
	/// </summary>
	public uint TownID { get; set; }
	public GDSTownConfig.SPOT_TYPE SpotType { get; set; }
	Coroutiner m_coroutiner = new Coroutiner();

	#endregion

	#region Property

	public UIAtlas Atlas { get; set; }
	public CameraDepth Depth
	{
		get
		{
			// The getter rounds the camera's depth; a depth matching no member yields an unnamed
			// enum value.
			return (CameraDepth)Mathf.RoundToInt(m_Camera.depth);
		}
		set
		{
			m_Camera.depth = (int)value;
		}
	}

	public Transform NullTrans { get { return m_BannerNull.transform; } }

	#endregion

	#region MonoBehaviour functions

	void Awake()
	{
		IsShow = false;
	}

	void Update()
	{
		m_coroutiner.MoveNext();
	}

	#endregion

	#region Function
	public void Show()
	{
		gameObject.SetActive(true);

		// Both parts start fully transparent so the fade-in begins from nothing.
		m_BannerSprite.alpha = 0;
		m_BannerName.alpha = 0;

		IsShow = true;

		GDSTownConfig.Town town = GameDataManager.TownConfig.SearchTown(TownID);
		GDSTownConfig.Spot spot = town.SearchSpot(SpotType);
		GDSMapConfig.MapBase mapBase = GameDataManager.MapConfig.SearchMapBase(town.map_id);
		GDSMapConfig.MapFile mapFile = GameDataManager.MapConfig.GetMapFile(mapBase.file_index);

		//街背景アトラスキーを取得
		string baseStr = "t" + mapFile.base_no.ToString("000");
		string spriteName = string.Empty;

		switch (spot.type)
		{
			case GDSTownConfig.SPOT_TYPE.PLAZA:
				spriteName = "bn_plaza_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.UTAGEBAR:
				spriteName = "bn_bar_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.INN:
				spriteName = "bn_inn_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.SHOP:
				spriteName = "bn_shop_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.LOT:
				spriteName = "bn_lot_" + baseStr;
				break;
				
			case GDSTownConfig.SPOT_TYPE.CASTLE:
				spriteName = "bn_castle_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.GALLERY:
				spriteName = "bn_legend_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.TURTLE:
				spriteName = "bn_turtle_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.TRIBUTE:
			case GDSTownConfig.SPOT_TYPE.TRIBUTE_EV:
				spriteName = "bn_tribute_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.ORACLE:
				spriteName = "bn_oracle_" + baseStr;
				break;
			case GDSTownConfig.SPOT_TYPE.MOCO:
				spriteName = "bn_moco_" + baseStr;
				break;

			// Any spot type not listed leaves spriteName empty.
			default:
				break;
		}


		m_BannerSprite.atlas = this.Atlas;
		m_BannerSprite.spriteName = spriteName;
		m_BannerName.text = GameDataManager.MapConfig.GetMapName(spot.map_id);

		// Puts the camera at the banner depth until the fade-out's tween callback restores Normal.
		TrialReset.CameraDepth(TrialReset.Depth.TownBanner);
		
		m_coroutiner.Start(FadeIn());
	}

	public void Hide()
	{
		m_coroutiner.Start(FadeOut());
	}

	IEnumerator FadeIn()
	{
		TweenPosition tween_pos = m_BannerNull.GetComponent<TweenPosition>();
		TweenAlphaChild tween_alpha = m_BannerNull.GetComponent<TweenAlphaChild>();

		tween_pos.Play(true);
		tween_alpha.Play(true);

		// Loops until neither tween component is enabled, yielding one frame at a time.
		while (tween_pos.enabled || tween_alpha.enabled)
		{
			yield return null;
		}
	}

	IEnumerator FadeOut()
	{
		TweenPosition tween_pos = m_BannerNull.GetComponent<TweenPosition>();
		TweenAlphaChild tween_alpha = m_BannerNull.GetComponent<TweenAlphaChild>();


		// The handler clears itself, so a later fade-in that finishes does not reset the depth.
		tween_pos.onFinished = (x) =>
		{
			TrialReset.CameraDepth(TrialReset.Depth.Normal);	// カメラの深度変更はNormalに戻してからです
			x.onFinished = null;
		};

		tween_pos.Play(false);
		tween_alpha.Play(false);

		while (tween_alpha.enabled || tween_pos.enabled)
		{
			yield return null;
		}

		// The object is deactivated and IsShow cleared only here, so IsShow stays true for the
		// whole fade-out.
		gameObject.SetActive(false);
		IsShow = false;
		yield break;
	}

	#endregion
}
