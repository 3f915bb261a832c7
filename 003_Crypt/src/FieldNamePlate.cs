/*
 * Draws a screen-space name plate for a field location and keeps it in step with a 3D transform.
 * Awake works out how the field camera's resized view maps onto the UI reference screen size.
 * UpdatePos, called with that camera, projects SyncFromTrans into UI coordinates for SyncToTrans,
 * then keeps a balloon spot icon in line with the balloon config looked up when Id is set.
 * UpdateQuest rebuilds the story and quest markers. GetSpotIconPos lines the story, quest and spot
 * icons up along the window's top-left edge in that order, and the Alpha setter fades every
 * assigned part together.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FieldNamePlate : MonoBehaviour
{
	public GameObject SpriteParent { get; set; }

	private const uint TURTLE_RACE_MAP_ID = 1020100;
	private FieldScript.PointState	m_point_state	= null;

	private IEnumerator m_lock_itr = null;
	private float m_rate_x = 1.0f;
	private float m_offset = 0.0f;
	private GDSBalloonConfig.FieldBalloon m_balloon = null;
	private GDSBalloonConfig.FieldIcon m_cur_icon = null;
	private GDSBalloonConfig.FieldIcon m_last_icon = null;
	/// <summary>
	/// Seconds left before the balloon's best icon is evaluated again; at zero or below, the next
	/// UpdatePos evaluates it.
	/// </summary>
	private float m_cond_recalc_time = 0.0f;
	private string m_id = string.Empty;
	private Color m_color = Color.white;
	/// <summary>
	/// Multiplier used by NamePlateSize, stretching the height by 1.5.
	/// </summary>
	private Vector2 m_name_plate_scale = new Vector2(1.0f, 1.5f);
	private string m_time_base_text = string.Empty;
	/// <summary>
	/// Caps the lock sprite and lock text alpha; the plate alpha is multiplied onto it.
	/// </summary>
	private float m_lock_max_alpha = 1.0f;
	private int m_lock_time = 180;

	private Vector2 m_screen_size = new Vector2();
	
	public string Id
	{
		get { return m_id; }
		// Setting Id also looks up the balloon attached to that place; a null result turns off all
		// spot icon handling in UpdatePos.
		set
		{
			m_id = value;
			// エリアバルーンは建物に付与するので、検索は建物側からになる。
			m_balloon = GameDataManager.BalloonConfig.SearchFieldBalloonFromAttach(value);
		}
	}

	public uint MapId { get; set; }
	public UIAtlas Atlas { get; set; }
	public UIFont Font { get; set; }
	public UILabel Text { get; set; }
	public GameObject Null { get; set; }

	public GameObject Window { get; set; }
	public UISprite WindowSprite { get; set; }
	public UISprite WindowArrow { get; set; }

	public UISprite Icon { get; set; }
	public UISprite ReturnIcon { get; set; }
	public Func<Color> ReturnIconColor { get; set; }

	public UISprite StoryIcon { get; set; }
	public UISprite QuestIcon { get; set; }

	public UISprite SpotIcon { get; set; }	// Balloonのアイコン用だが…
	public UILabel QuestName { get; set; }
	public MenuIdleText QuestIdle { get; set; }
	public UILabel QuestShadow { get; set; }
	public UISprite RecommendStory { get; set; }
	public UISprite RecommendStoryShadow { get; set; }
	public UISprite RecommendOther { get; set; }
	public UISprite RecommendOtherShadow { get; set; }

	public GameObject New { get; set; }
	public UISprite NewSprite { get; set; }
	public UISprite NewArrowSprite { get; set; }
	public ParticleSystem NewEffect { get; set; }

	public GameObject Lock { get; set; }
	public UISprite LockSprite { get; set; }
	public UILabelGradation LockText { get; set; }

	public Transform SyncFromTrans { get; set; }
    public Transform SyncToTrans { get; set; }

	public Vector2 NamePlateSize
	{
		get
		{
			// The sprite's local scale times the window's, then times m_name_plate_scale; a sprite
			// of (200,40) in a window of (1,1) gives (200,60). Both WindowSprite and Window must
			// be assigned.
			Vector2 buff_size_real = Vector2.Scale(WindowSprite.transform.localScale, Window.transform.localScale);
			return Vector2.Scale(buff_size_real, m_name_plate_scale);
		}
	}

	// アルファ値（ネームプレート全体）
	public float Alpha
	{
		get { return m_color.a; }
		set
		{
			m_color.a = value;
			if (Text != null)
			{
				Text.alpha = m_color.a;
			}
			if (WindowSprite != null)
			{
				WindowSprite.alpha = m_color.a;
				// The window collider is switched off once alpha reaches zero, so a fully faded
				// plate stops taking hits; it is only written when the state changes.
				Collider collider = WindowSprite.collider;
				if (collider != null)
				{
					bool is_enable = (m_color.a > 0.0f);
					if (collider.enabled != is_enable)
					{
						collider.enabled = is_enable;
					}
				}
			}
			if (WindowArrow != null)
			{
				WindowArrow.alpha = m_color.a;
			}
			if (Icon != null)
			{
				Icon.alpha = m_color.a;
			}
			if (ReturnIcon != null && ReturnIconColor != null)
			{
				// The callback color is applied first and its alpha is then multiplied by the
				// plate alpha, so both fades combine.
				ReturnIcon.color = ReturnIconColor();
				ReturnIcon.alpha *= m_color.a;
			}
			if (StoryIcon != null)
			{
				StoryIcon.alpha = m_color.a;
			}
			if (QuestIcon != null)
			{
				QuestIcon.alpha = m_color.a;
			}
			if (SpotIcon != null)
			{
				SpotIcon.alpha = m_color.a;
			}
			if (QuestName != null)
			{
				QuestName.alpha = m_color.a;
			}
			if (QuestShadow != null)
			{
				QuestShadow.alpha= m_color.a;
			}
			if (QuestIdle != null)
			{
				QuestIdle.Alpha = m_color.a;
			}
			if (RecommendStory != null)
			{
				RecommendStory.alpha = m_color.a;
			}
			if (RecommendStoryShadow != null)
			{
				RecommendStoryShadow.alpha= m_color.a;
			}
			if (RecommendOther != null)
			{
				RecommendOther.alpha = m_color.a;
			}
			if (RecommendOtherShadow != null)
			{
				RecommendOtherShadow.alpha= m_color.a;
			}
			if (NewSprite != null)
			{
				NewSprite.alpha = m_color.a;
			}
			if (NewArrowSprite != null)
			{
				NewArrowSprite.alpha = m_color.a;
			}
			if (NewEffect != null)
			{
				// The effect's material is reset to white, carrying only the plate alpha.
				NewEffect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, m_color.a);
			}
			if (LockSprite != null)
			{
				LockSprite.alpha = m_lock_max_alpha * m_color.a;
			}
			if (LockText != null)
			{
				LockText.alpha = m_lock_max_alpha * m_color.a;
			}
		}
    }

	void Awake()
	{
		m_screen_size = Common.UI.ScreenSize;

		// フィールド側でカメラをリサイズしているので計算
		float adjust = Screen.height / m_screen_size.y;
		float offset = (Screen.width - adjust * m_screen_size.x) * 0.5f;

		m_offset = offset;
		m_rate_x = Screen.width / (m_screen_size.x * adjust);
	}

	void Start()
	{
		// ActiveBalloon付与しているので、ここでパーティクルの再生を解除する
		if (ReturnIcon != null)
		{
			ReturnIcon.enabled = false;
			ReturnIcon.enabled = true;
		}
	}

	public void UpdatePos(Camera _camera)
    {
		// The screen point loses the side margin and is normalised, and x is stretched by
		// m_rate_x. y becomes -(1-y), so the top is 0 and the bottom is -1, and the result is
		// scaled to the reference size. With the sizes above, pixel (568,320) gives (480,-320).
		Vector2 pos = _camera.WorldToScreenPoint(SyncFromTrans.position);
		pos.x -= m_offset;
		Vector2 buff_pos = new Vector2(pos.x / Screen.width, pos.y / Screen.height);
		buff_pos.x *= m_rate_x;
		buff_pos.y = -(1.0f - buff_pos.y);

        SyncToTrans.localPosition = (Vector3)Vector2.Scale(buff_pos, m_screen_size);

		// バルーン
		if (m_balloon != null)
		{
			// 状態定義が検索より時間がかかるため、毎フレームではない
			if (m_cond_recalc_time <= 0.0f)
			{
				// The recheck interval is random between 1 and 2 seconds.
				m_last_icon = m_balloon.GetBestIcon();
				m_cond_recalc_time = UnityEngine.Random.Range(1.0f, 2.0f);
			}
			else
			{
				m_cond_recalc_time -= Time.deltaTime;
			}

			// 違っていたら作り直し
			if (m_cur_icon != m_last_icon)
			{
				if (SpotIcon != null)
				{
					GameObject.Destroy(SpotIcon.gameObject);
					SpotIcon = null;
				}
				if (m_last_icon != null)
				{
					GameObject obj = MenuLayoutParts.CreateChild("Spot", Null, Null.layer);
					SpotIcon  = SetupIcon(obj, m_last_icon.icon_name, GetSpotIconPos(2));
				}
				m_cur_icon = m_last_icon;
			}
		}

		// サイズ変更用
		if (SpotIcon != null)
		{
			// Recomputed every frame because the window scale or the story and quest icons can
			// change; priority 2 places the spot icon after both.
			Vector3 pos_1 = GetSpotIconPos(2);
			if (!pos_1.Equals(SpotIcon.transform.localPosition))
			{
				SpotIcon.transform.localPosition = pos_1;
			}
		}

        //ハンターズかんばんのα値を設定
		if (ReturnIcon !=null && ReturnIconColor != null)
        {
			// Applies the same alpha combination as the Alpha setter, refreshed every frame.
			ReturnIcon.color = ReturnIconColor();
			ReturnIcon.alpha *= m_color.a;
        }
	}

	// クエストマーカー処理
	public void UpdateQuest(PlayDataManager.QuestDestinationInfo _quest_dest)
	{
		// Old markers are destroyed first. Pass 0 checks story destinations and creates a story
		// marker, and pass 1 checks other destinations and creates a quest marker. The story
		// marker therefore exists before the quest marker is placed at priority 1.
		if (this.QuestIcon != null)
		{
			GameObject.Destroy(this.QuestIcon.gameObject);
			this.QuestIcon = null;
		}

		if (StoryIcon != null)
		{
			GameObject.Destroy(StoryIcon.gameObject);
			StoryIcon = null;
		}

		GDSFieldConfig.Place place = GameDataManager.FieldConfig.SearchPlace(Id);
		uint id_hash = CRC.CRC32(Id);

		for (int i = 0; i < 2; i++)
		{
			uint[] dest_list = _quest_dest.story_dest_array;
			if (i == 1)
			{
				dest_list = _quest_dest.other_dest_array;
			}
			foreach (uint map_id in dest_list)
			{
				// nullの場合(shopなど)はhashとid直接比較
				if ((place != null && place.IsContainMapId(map_id)) || id_hash == map_id)
				{
					GameObject obj = MenuLayoutParts.CreateChild("Quest", Null, Null.layer);
					if (obj == null)
					{
						// A failed child creation ends the whole update, so a later pass gets no
						// marker.
						return;
					}
					string name = (i == 0 ? "mark_story" : "mark_quest");

					UISprite buff = SetupIcon(obj, name, GetSpotIconPos(i));

					if (i == 0)
					{
						StoryIcon = buff;
					}
					else
					{
						QuestIcon = buff;
					}
					break;
				}
			}
		}
	}

	Vector3 GetSpotIconPos(int _priority)
	{
		if (WindowSprite == null)
		{
			return Vector3.zero;
		}

		float offset_x = 0.0f;
		// Icons sit along the window's top edge, starting at its left side. With a window scale of
		// (200,40) and a story icon of width 30, priority 0 is (-100,20) and priority 1 is
		// (-70,20).
		float left_y_half = 0.5f * WindowSprite.transform.localScale.y;
		float left_x_half = WindowSprite.transform.localScale.x * 0.5f;

		// 0は常にそのまま
		if (_priority == 0)
		{
			return new Vector3(-left_x_half + offset_x, left_y_half);
		}

		// 1以上はoffsetをずらす
		if (StoryIcon != null)
		{
			offset_x += StoryIcon.transform.localScale.x;
		}
		if (_priority == 1)
		{
			return new Vector3(-left_x_half + offset_x, left_y_half);
		}

		// クエストも同様
		if (QuestIcon != null)
		{
			offset_x += QuestIcon.transform.localScale.x;
		}
		return new Vector3(-left_x_half + offset_x, left_y_half);
	}

	private UISprite SetupIcon(GameObject _obj, string _sprite_name, Vector3 _pos)
	{
		// The bottom-left pivot puts the icon above its position. The icon starts at the current
		// plate alpha, so it matches a faded plate.
		UISprite buff_sprite = MenuLayoutParts.CreateSprite(_obj, Atlas, UIWidget.Pivot.BottomLeft, _sprite_name, 0);
		MenuCommonObject buff_style = _obj.AddComponent<MenuCommonObject>();
		buff_style.Scale = new Vector3(100, 118, 1.0f);

		buff_style.OffsetPosition = _pos;
		buff_style.OffsetScale = new Vector3(1.0f, 1.0f, 1.0f);
		buff_sprite.alpha = m_color.a;
		return buff_sprite;
	}
}
