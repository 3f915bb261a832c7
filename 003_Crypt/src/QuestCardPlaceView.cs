/*
 * Shows the places a quest points to, one at a time, as an image with a marker and a name label,
 * and lets the player cycle through them with left and right arrows. Setup must succeed first: it
 * turns the quest's destination IDs into the m_placeview_inf list that every later call indexes.
 * SetImage loads the current place's texture and fades the panels in; each arrow click loads the
 * next place into the hidden image slot, then slides and fades the two slots past each other and
 * swaps which one is current. HideImage fades everything out and deactivates the object. All
 * coroutines run through m_coroutiner, which only advances when Update ticks it once per frame.
 */
using UnityEngine;
using System.Collections;

public class QuestCardPlaceView : MonoBehaviour 
{
	/// <summary>
	/// Fadein_Prorogue and Fadeout_Prorogue index this array at 0, 1 and 2, so it needs at least
	/// three entries: 1 and 2 are alpha-tweened, and 0 is switched on only after the fade-in ends.
	/// </summary>
	[SerializeField] private UIPanel[] m_panel;
	[SerializeField] private ImegeObject m_image_object_primary;
	[SerializeField] private ImegeObject m_image_object_secondary;
	[SerializeField] private UILabel m_label_place;
	[SerializeField] private UISprite m_mark_object;
	[SerializeField] private GameObject m_button_parent;
	[SerializeField] private MenuCommonButton m_LeftArrow;
	[SerializeField] private MenuCommonButton m_RightArrow;
	/// <summary>
	/// Each click handler clears this, and only the end of __SetImage sets it back to true, so a
	/// new load cannot start while one is pending. After OnButtonClick it stays false until
	/// SetImage runs again.
	/// </summary>
	private bool enabe_click = true;

	//---------------------------------------------------------------

	private const string RES_PLACE_IMG_PATH = "Menu/Quest/Img/";

	/// <summary>
	/// One entry per distinct destination ID that produced a valid image and mark; stays null until
	/// Setup finds at least one.
	/// </summary>
	private CardPlaceViewInf[] m_placeview_inf = null;
	private int view_place_max;
	private int view_index;
	private bool slide_button = false;
	/// <summary>
	/// Index into m_placeview_inf that wraps at both ends; Setup resets it to 0.
	/// </summary>
	private int m_place_idx = 0;
	/// <summary>
	/// Which of the two image slots is on screen; ChangePlace flips it after each slide.
	/// </summary>
	private ObjectType m_cur_obj_type = ObjectType.Primary;
    private Coroutiner m_coroutiner = new Coroutiner();

	private ImegeObject CurImageObj { get { return m_cur_obj_type == ObjectType.Primary ? m_image_object_primary : m_image_object_secondary; } }
	private ImegeObject NextImageObj { get { return m_cur_obj_type == ObjectType.Primary ? m_image_object_secondary : m_image_object_primary; } }

	private class CardPlaceViewInf
	{
		public uint id = 0;
		public CardPlaceViewInfElement[] element = null;
		public string place_name = string.Empty;
		public string img_path = string.Empty;
	}

	private class CardPlaceViewInfElement
	{
		public PlaceMarkType mark_type = PlaceMarkType.Arrow;
		public Vector2 mark_position = Vector2.zero;
		public Vector2 mark_size = Vector2.zero;
	}

	/// <summary>
	/// In the code shown, SetImage invokes OnStartPre, HideImage invokes OnEndPst when its fade-out
	/// completes, and End invokes OnEndPre.
	/// </summary>
	public System.Action OnStartPre { get; set; }
	public System.Action OnStartPst { get; set; }
	public System.Action OnEndPre { get; set; }
	public System.Action OnEndPst { get; set; }

	//---------------------------------------------------------------

	private void Awake()
	{
		// Everything starts hidden so that nothing shows until SetImage fades it in.
		SetActivePanel(false);
		if (m_button_parent) m_button_parent.SetActive(false);
	}

	/**
	 * パネル表示設定.
	 */
	void SetActivePanel(bool _value)
	{
		if (m_panel == null) return;
		foreach(var panel in m_panel)
		{
			panel.gameObject.SetActive(_value);
		}
	}

	private void Update()
	{
        m_coroutiner.MoveNext();
	}

	private void OnButtonLeftClick()
	{
		if (!enabe_click) return;
		enabe_click = false;
		// Wraps to the last place: with 3 places at index 0, the index becomes 2. The image loads
		// into the hidden slot, and the slide starts only after the load completes.
		m_place_idx--;
		if (m_place_idx < 0) m_place_idx = m_placeview_inf.Length - 1;
        CoroutineTask task = new CoroutineTask(__SetImage(m_place_idx, NextImageObj));
        task = task.OnComplete(x => ChangePlace(-1));
        m_coroutiner.Start(task);
	}

	private void OnButtonRightClick()
	{
		if (!enabe_click) return;
		enabe_click = false;
		// Wraps to the first place: with 3 places at index 2, the index becomes 0.
		m_place_idx++;
		if (m_place_idx >= m_placeview_inf.Length) m_place_idx = 0;
        CoroutineTask task = new CoroutineTask(__SetImage(m_place_idx, NextImageObj));
        task = task.OnComplete(x => ChangePlace(1));
        m_coroutiner.Start(task);
	}

	/**
	 * 画像座標処理切り替え.
	 */
	private void ChangePlace(int _move)
	{
		// Hidden for the slide and shown again by next_tween.onFinished once the new image is
		// centred.
		m_mark_object.gameObject.SetActive(false);
		CurImageObj.m_place_texture.alpha = 1.0f;
		m_coroutiner.Start(Common.Enumerator.WidgetFade<UITexture>(CurImageObj.m_place_texture.gameObject, 0.0f, 0.2f, 0.0f));
		TweenPosition tween = TweenPosition.Begin(CurImageObj.m_parnent.gameObject,
		                                  0.3f, new Vector3(_move * Common.UI.ScreenHalf.x, 0, 0));
		// from is set after Begin so that the slide always restarts at the centre; Reset then
		// rewinds the tween before it is enabled.
		tween.from = Vector3.zero;
		tween.delay = 0.0f;
		tween.method = UITweener.Method.EaseOut;
		tween.Reset();
		tween.enabled = true;
		NextImageObj.m_place_texture.alpha = 0.0f;
		m_coroutiner.Start(Common.Enumerator.WidgetFade<UITexture>(NextImageObj.m_place_texture.gameObject, 1.0f, 0.3f, 0.15f));
		TweenPosition next_tween = TweenPosition.Begin(NextImageObj.m_parnent.gameObject,
		                                 0.3f, Vector3.zero);
		// The next image enters from the side opposite the exit: with _move = 1 it starts at
		// -ScreenHalf.x and ends at 0.
		next_tween.from = new Vector3(-_move * Common.UI.ScreenHalf.x, 0, 0);
		next_tween.delay = 0.15f;
		next_tween.method = UITweener.Method.EaseOut;
		next_tween.Reset();
		next_tween.enabled = true;
		// The lambda reads m_place_idx when the tween finishes, not when it is created.
		next_tween.onFinished = x => SetMark(m_place_idx);

		// Primary (0) + 1 % 2 gives Secondary (1), and 1 + 1 % 2 gives 0. The lines above used Cur
		// and Next before this swap, so afterwards CurImageObj is the slot that just slid in.
		m_cur_obj_type = (ObjectType)(((int)m_cur_obj_type + 1) % (int)ObjectType.Num);
	}

	private void OnButtonClick(GameObject _obj)
	{
		if (!enabe_click) return;
		enabe_click = false;
		HideImage();
	}

    /**
     * 現在の場所にマークを置く.
     */
    private void SetMark(int _idx)
    {
        // Only the first element is read; Setup always builds exactly one.
        CardPlaceViewInfElement element = m_placeview_inf[_idx].element[0];
        if (element == null) return;
        m_mark_object.gameObject.SetActive(true);
        // TopLeft is the default pivot, and the Circle branch overrides it to Center so the pulse
        // scales around the middle.
        m_mark_object.pivot = UIWidget.Pivot.TopLeft;
        m_mark_object.transform.localPosition = element.mark_position;
        m_mark_object.transform.localScale = element.mark_size;
        if (element.mark_type == PlaceMarkType.Arrow)
        {
            TweenPosition tween = m_mark_object.GetComponent<TweenPosition>();
            tween.from = element.mark_position;
            // The arrow bobs upward by 20 units, for example from (100, 50) to (100, 70). The
            // scale tween is turned off so the two animations do not mix.
            tween.to = element.mark_position + new Vector2(00.0f, 20.0f);
            tween.Reset();
            tween.enabled = true;
            m_mark_object.spriteName = "point_arw";
            m_mark_object.GetComponent<TweenScale>().enabled = false;
        }
        else if (element.mark_type == PlaceMarkType.Circle)
        {
            m_mark_object.pivot = UIWidget.Pivot.Center;
            TweenScale tween = m_mark_object.GetComponent<TweenScale>();
            tween.from = element.mark_size;
            // The circle pulses to 110 % of its size, for example from (64, 64) to (70.4, 70.4).
            tween.to = Vector2.Scale(element.mark_size, new Vector2(1.1f, 1.1f));
            tween.Reset();
            tween.enabled = true;
            m_mark_object.spriteName = "area";
            m_mark_object.GetComponent<TweenPosition>().enabled = false;
        }
    }

	/**
	 * 初期設定.
	 */
	public bool Setup(uint _quest_id)
	{
		// The index is reset before any early return. If Setup returns false, m_placeview_inf
		// keeps whatever it held before.
		m_place_idx = 0;
		uint[] quest_dest = QuestUtil.GetViewDestinationsID(_quest_id, true);
		if (quest_dest == null)
		{
			return false;
		}
		System.Collections.Generic.List<CardPlaceViewInf> inf_list = new System.Collections.Generic.List<CardPlaceViewInf>();
		foreach(uint dest_id in quest_dest)
		{
			// Linear scan for duplicates. Only IDs that produced a valid entry are in inf_list, so
			// a repeated invalid ID is evaluated again.
			bool same_id = false;
			foreach(CardPlaceViewInf inf in inf_list)
			{
				if(inf.id == dest_id)
				{
					same_id = true;
					break;
				}
			}
			if(same_id) continue;
			string name = string.Empty;
			string path = string.Empty;
			CardPlaceViewInfElement[] array_element = null;
			bool valid_inf = false;
			// Map types outside these four cases leave valid_inf false and are skipped.
			GDSMapConfig.MAP_TYPE map_type = GDSMapConfig.GetMapType(dest_id);
			switch(map_type)
			{
			case GDSMapConfig.MAP_TYPE.AREA:
			case GDSMapConfig.MAP_TYPE.STORY_HAUNT:
				GDSMapConfig.AreaBase area_base = null;
				// For STORY_HAUNT, the name comes from the map base and the image and mark come
				// from that map's area. If the map base is missing, area_base stays null and the
				// ID is skipped.
				if(map_type == GDSMapConfig.MAP_TYPE.STORY_HAUNT)
				{
					GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(GDSMapConfig.GetMapBaseID(dest_id));
					if(map_base != null)
					{
						name = map_base.GetName();
						area_base = GameDataManager.MapConfig.SearchAreaBase(map_base.area_id);
					}
				}
				else
				{
					area_base = GameDataManager.MapConfig.SearchAreaBase(dest_id);
				}
				if(area_base != null)
				{
					// Falls back to the area's name when no map-base name was found.
					if(string.IsNullOrEmpty(name))
					{
						name = area_base.GetName();
					}
					GDSMapConfig.DestinationElement destElement = area_base.destInfo != null ? area_base.destInfo.GetElement() : null;
					if(area_base.destInfo != null && destElement != null)
					{
						path = destElement.path;
						// element_num is fixed at 1, so the entry becomes valid whenever a
						// destination element exists.
						int element_num = 1;
						array_element = new CardPlaceViewInfElement[element_num];
						for(int i=0; i<element_num; i++)
						{
							array_element[i] = new CardPlaceViewInfElement();
							// Areas get a pulsing circle; towns and dungeons get a bobbing arrow.
							array_element[i].mark_type = PlaceMarkType.Circle;
							array_element[i].mark_position = destElement.GetPos();
							array_element[i].mark_size = destElement.GetSize();
						}
						if(element_num > 0) valid_inf = true;
					}
				}
				break;
			case GDSMapConfig.MAP_TYPE.TOWN:
			case GDSMapConfig.MAP_TYPE.DUNGEON:
				GDSMapConfig.MapBase mapbase = GameDataManager.MapConfig.SearchMapBase(GDSMapConfig.GetMapBaseID(dest_id));
				if(mapbase != null)
				{
					name = mapbase.GetName();
					GDSMapConfig.DestinationElement map_dest_element = mapbase.destInfo != null ? mapbase.destInfo.GetElement() : null;
					if(mapbase.destInfo != null && map_dest_element != null)
					{
						path = map_dest_element.path;
						int map_element_num = 1;
						array_element = new CardPlaceViewInfElement[map_element_num];
						for(int i=0; i<map_element_num; i++)
						{
							array_element[i] = new CardPlaceViewInfElement();
							array_element[i].mark_type = PlaceMarkType.Arrow;
							array_element[i].mark_position = map_dest_element.GetPos();
							array_element[i].mark_size = map_dest_element.GetSize();
						}
						if(map_element_num > 0) valid_inf = true;
					}
				}
				break;
			}
			if(valid_inf)
			{
				CardPlaceViewInf inf = new CardPlaceViewInf();
				inf.id = dest_id;
				inf.place_name = name;
				inf.img_path = path;
				inf.element = array_element;
				inf_list.Add(inf);
			}
		}
		bool valid_place = inf_list.Count > 0;
		if(valid_place)
		{
			m_placeview_inf = new CardPlaceViewInf[inf_list.Count];
			inf_list.CopyTo(m_placeview_inf);
			inf_list.Clear();
			// Setup only hides the arrows here; nothing in this class shows them again.
			if(m_placeview_inf.Length <= 1)
			{
				m_LeftArrow.gameObject.SetActive(false);
				m_RightArrow.gameObject.SetActive(false);
			}
		}
		return valid_place;
	}

    /**
     * 画像を設定してフェードインする.
     */
    public void SetImage()
    {
        if (m_placeview_inf == null || m_placeview_inf.Length <= 0) return;
		if(OnStartPre != null) OnStartPre();

        // Loads into the visible slot, not the hidden one, because nothing is on screen yet.
        CoroutineTask task = new CoroutineTask(__SetImage(m_place_idx, CurImageObj));
        task = task.ContinuousTask(Fadein_Prorogue());
        m_coroutiner.StartImmediate(task);
    }

    /**
     * 表示画像非表示.
     */
    public void HideImage()
    {
        CoroutineTask task = new CoroutineTask(Fadeout_Prorogue());
        // Deactivating the object stops Update, so m_coroutiner is no longer ticked afterwards.
        task = task.OnComplete(x => 
		{
			gameObject.SetActive(false);
			if(OnEndPst != null) OnEndPst();
		});
        m_coroutiner.StartImmediate(task);
    }

    private IEnumerator Fadein_Prorogue()
    {
        m_panel[1].gameObject.SetActive(true);
		TweenAlphaChild twn = TweenAlphaChild.Begin(m_panel[1].gameObject,
                                                 0.3f, 1.0f);
        twn.from = 0.0f;
        twn.Reset();

		m_panel[2].gameObject.SetActive(true);
		TweenAlphaChild twn02 = TweenAlphaChild.Begin(m_panel[2].gameObject,
                                                 0.3f, 1.0f);
        twn02.from = 0.0f;
        twn02.Reset();
		
		// Only the first tween is awaited; both run for 0.3 s.
		while (twn.enabled)
		{
			yield return null;
		}

		m_panel[0].gameObject.SetActive(true);
		m_button_parent.SetActive(true);
		m_mark_object.gameObject.SetActive(true);

        yield break;
    }

    private IEnumerator Fadeout_Prorogue()
    {
        // The buttons and mark vanish at once, so they cannot be used during the fade.
        m_panel[0].gameObject.SetActive(false);
        m_button_parent.SetActive(false);
		m_mark_object.gameObject.SetActive(false);
		
		TweenAlphaChild twn = TweenAlphaChild.Begin(m_panel[1].gameObject,
		                                            0.3f, 0.0f);
        twn.from = 1.0f;
        twn.Reset();

		TweenAlphaChild twn02 = TweenAlphaChild.Begin(m_panel[2].gameObject,
		                                            0.3f, 0.0f);
        twn02.from = 1.0f;
        twn02.Reset();

		while (twn.enabled)
		{
			yield return null;
		}
		yield break;
    }
	
	/**
	 * 場所の画像を読み込んで置く.
	 */
    private IEnumerator __SetImage(int _idx, ImegeObject _img_obj)
    {
        if (m_placeview_inf == null || m_placeview_inf.Length <= 0) yield break;
        // Appends "_comp.png" to the entry's image path, for example img_path "town01" gives
        // "Menu/Quest/Img/town01_comp.png".
        string path = RES_PLACE_IMG_PATH + m_placeview_inf[_idx].img_path + "_comp.png";
        int hndl = AssetLoader.LoadRequest(path, null, 10);
		// Polls once per frame, because m_coroutiner advances this coroutine only from Update.
		while (!AssetLoader.IsDone(hndl))
		{
			yield return null;
		}
		Texture icon_tex = AssetLoader.GetAsset<Texture>(hndl);
		// The handle is deleted once the texture reference has been taken.
		AssetLoader.Delete(hndl);
		_img_obj.m_place_texture.mainTexture = icon_tex;

		// The label and mark switch to the new place as soon as loading ends, before ChangePlace
		// animates the images.
		m_label_place.text = m_placeview_inf[_idx].place_name;

        SetMark(_idx);
		enabe_click = true;

        yield break;
    }

    /// <summary>
    /// Serializable so the two image slots can be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    private class ImegeObject
    {
        public GameObject m_parnent;
        public UITexture m_place_texture;
    }

	public void Play()
	{
	}

    private IEnumerator End()
    {
        // Waits one frame before running the end callback and hiding the buttons.
        yield return null;
		if(OnEndPre != null) OnEndPre();
		if(m_button_parent) m_button_parent.SetActive(false);
        yield break;
    }

	private void LoadTexture()
	{
		if(m_placeview_inf == null || m_placeview_inf.Length <= 0) return;
		foreach(CardPlaceViewInf inf in m_placeview_inf)
		{
			// Builds the same path as __SetImage for every place.
			string path = RES_PLACE_IMG_PATH + inf.img_path + "_comp.png";
			int hndl = AssetLoader.LoadRequest(path, null, 10);
		}
	}

	private enum ObjectType
	{
		Primary = 0,
		Secondary = 1,
		/// <summary>
		/// Num is the slot count used as the modulus in ChangePlace.
		/// </summary>
		Num = 2,
	}
	private enum PlaceMarkType
	{
		Arrow = 0,
		Circle = 1,
	}
}
