/*
 * Shows an NPC character icon with an optional name plate, drop shadow, timestamp and emotion
 * effects, using one of the layout entries in m_Objects. CreateCharaIcon picks entry 1 for the
 * Normal type and entry 0 for any other type, activates only that entry, and defers the build
 * through m_coroutiner while the texture context is still loading. After the texture request,
 * PostCreateCharaIcon applies scale, shadow and name-plate placement, recentres the widgets by
 * half of AllSize and sets IsCreatedCharaIcon. SetupName, SetupDate and the emotion methods act on
 * the entry chosen by the last CreateCharaIcon call, which is entry 0 before any call.
 */
using System;
using UnityEngine;

public class MenuCommonNPC : MonoBehaviour {   
	#region enum
	public enum EMOTION
	{
		NONE,
		NORMAL,
		SURPRISED,
		SWEAT,
	}
	#endregion

	#region インナークラス
	/// <summary>
	/// Widgets for one layout entry. The code treats the parent of m_SprNameBG as the plate root
	/// that AllSize checks, and the parent of m_LabelName as the group that SetupName shows or
	/// hides.
	/// </summary>
	[Serializable]
	private class ObjectSet
	{
		public UISprite m_SprChara;
		public UISprite m_SprNameBG;
		public UILabel m_LabelName;
		public UILabel m_TimeStamp;
		public Transform m_TransCenter;
		public Transform m_TransWidgets;
	}
	#endregion

	#region SerializeField
	[SerializeField]
	private ObjectSet[] m_Objects = null;
	#endregion

	#region private変数
	private UISprite m_spr_name_bg_shadow;
	private UISprite m_spr_chara_shadow;
	private bool m_enable_chara_shadow;
	private MenuCommonTalkNPC.Type m_cur_type;
	/// <summary>
	/// Index into m_Objects, set by CreateCharaIcon from m_cur_type.
	/// </summary>
	private int m_cur_idx;
	/// <summary>
	/// Zero means no scale was given. __CreateCharaIcon then passes true as its pixel-perfect flag,
	/// so PostCreateCharaIcon leaves the sprite's localScale untouched.
	/// </summary>
	private Vector3 m_chara_scale = Vector3.zero;
	/// <summary>
	/// Holds a deferred icon build. Only Update advances it, so the build waits while this
	/// component is disabled or inactive.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	private EMOTION m_emotion = EMOTION.NORMAL;
	#endregion

	#region プロパティ
	// キャラサイズ
	public Vector3 SprCharaScale
	{
		set
		{
			this.m_chara_scale = value;
			
			// Reapplies the scale, shadow and layout to the current entry once the icon exists.
			if(this.IsCreatedCharaIcon)
				this.PostCreateCharaIcon(this.EnableCharaShadow, false);
		}
		get { return this.m_chara_scale; }
	}
	
	// キャラ影表示有無
	public bool EnableCharaShadow
	{
		set
		{
			// The shadow may not exist yet. The flag is still stored so that CreateShadowIcon can
			// use it later.
			if(this.m_spr_chara_shadow != null)
				this.m_spr_chara_shadow.gameObject.SetActive(value);
			
			this.m_enable_chara_shadow = value;
		}
		get { return this.m_enable_chara_shadow; }
	}
	
	// キャラ影Offset
	public Vector3 CharaShadowOffset { set; get; }


	// キャラクターアイコンサイズ
	public Vector2 IconSize
	{
		// Uses the sprite's localScale as its size, and drops z in the conversion to Vector2.
		get { return this.m_Objects[this.m_cur_idx].m_SprChara.transform.localScale; }
	}

	// 作成フラグ
	public bool IsCreatedCharaIcon { get; private set; }

	// NPC名表示枠サイズ取得
	public Vector2 NamePlateSize
	{
		get { return this.m_Objects[this.m_cur_idx].m_SprNameBG.transform.localScale; }
	}

	// プレート込みのキャラクターサイズ
	public Vector2 AllSize
	{
		get
		{
			// プレート表示無ければSIZE無し
			if (!this.m_Objects[this.m_cur_idx].m_SprNameBG.gameObject.activeInHierarchy)
			{
				return this.IconSize;
			}

			// The icon heights cancel, so the height is the plate height minus the plate parent's
			// y. For example, with an icon of 100x100, a plate of 140x30 and the parent at y =
			// -100, the result is (140, 30 + 100) = (140, 130).
			return new Vector2(Mathf.Max(this.IconSize.x, this.NamePlateSize.x), this.IconSize.y + this.NamePlateSize.y - this.IconSize.y - this.m_Objects[this.m_cur_idx].m_SprNameBG.transform.parent.localPosition.y);
		}
	}

	// 0008155: #画面/会話 このシーンではNPC名表示枠が表示されないため、キャラ画像との相対的な位置を考慮してTransformを計算
	public Transform TransCenter
	{
		get { return this.m_Objects[this.m_cur_idx].m_TransCenter; }
	}

	public EMOTION Emotion {
		get { return this.m_emotion; }
	}
	#endregion

	#region MonoBehaviourメソッド
	// Use this for initialization
	void Awake()
	{
		// Starts every entry with its name-background parent hidden, so AllSize reports only the
		// icon size until that parent is shown.
		int count = this.m_Objects.Length;
		for(int i = 0; i < count; i++)
		{
			this.m_Objects[i].m_SprNameBG.transform.parent.gameObject.SetActive(false);
		}
    }

    #endregion

    #region メソッド
    /// <summary>
    /// キャラクターアイコン作成
    /// </summary>
    public void CreateCharaIcon(TexMergeCtx _ctx, TextureMergeSystem _tex_merge_sys = null, bool _enable_shadow = false, MenuCommonTalkNPC.Type _type = MenuCommonTalkNPC.Type.ChatL)
    {
        if (_ctx == null)
        {
            return;
        }

        this.m_cur_type = _type;
        // Normal uses entry 1, and every other type uses entry 0.
        this.m_cur_idx = this.m_cur_type != MenuCommonTalkNPC.Type.Normal ? 0 : 1;
        // Runs before the build so that only the chosen entry's TransCenter is active.
        this.TypeSetup();

        // ローディング中であれば完了を待ってから作成
        if (_ctx.status == TextureMergeSystem.Status.Loading)
        {
			this.m_coroutiner.StartChild (
				Common.Enumerator.WaitExecute(() => (_ctx.status != TextureMergeSystem.Status.Loading), () => this.__CreateCharaIcon(_ctx, _tex_merge_sys, _enable_shadow))
			);	
        }
        else
        {
            this.__CreateCharaIcon(_ctx, _tex_merge_sys, _enable_shadow);
        }
    }
    private void __CreateCharaIcon(TexMergeCtx _ctx, TextureMergeSystem _tex_merge_sys = null, bool _enable_shadow = false) {
        // True when no SprCharaScale was set. It is passed as the last argument to the merge
        // request, and in both branches it tells PostCreateCharaIcon to keep the size the request
        // produced.
        bool flag = this.SprCharaScale == Vector3.zero;
        if (_tex_merge_sys != null)
        {
            _tex_merge_sys.CreateRequestNGUIObject(_ctx, this.m_Objects[this.m_cur_idx].m_SprChara.gameObject, null, flag);
        }
        else
        {
            IconManager.CreateRequestNGUIObject(_ctx, this.m_Objects[this.m_cur_idx].m_SprChara.gameObject, false);
        }

        this.PostCreateCharaIcon(_enable_shadow, flag);
    }

    /// <summary>
    /// キャラクターアイコン作成
    /// </summary>
    public void CreateCharaIcon(TexUICtx _ctx, Shader _shader = null, bool _enable_shadow = false, MenuCommonTalkNPC.Type _type = MenuCommonTalkNPC.Type.ChatL)
    {
        if (_ctx == null)
        {
            return;
        }

        this.m_cur_type = _type;
        this.m_cur_idx = this.m_cur_type != MenuCommonTalkNPC.Type.Normal ? 0 : 1;
        this.TypeSetup();

        // ローディング中であれば完了を待ってから作成
        if (_ctx.status == TextureUISystem.Status.Loading)
        {
            this.m_coroutiner.StartChild(
                Common.Enumerator.WaitExecute(() => (_ctx.status != TextureUISystem.Status.Loading), () => this.__CreateCharaIcon(_ctx, _shader, _enable_shadow))
            );

        }
        else
        {
            this.__CreateCharaIcon(_ctx, _shader, _enable_shadow);
        }
    }
    private void __CreateCharaIcon(TexUICtx _ctx, Shader _shader = null, bool _enable_shadow = false) {
        // Same rule as the TexMergeCtx overload: a zero SprCharaScale leaves sizing to the texture
        // request.
        bool flag = this.SprCharaScale == Vector3.zero;
        TextureUIHelper.CreateRequestNGUIObject(_ctx, this.m_Objects[this.m_cur_idx].m_SprChara.gameObject, _shader, flag);
        this.PostCreateCharaIcon(_enable_shadow, flag);
    }

    // キャラクターアイコン作成：ポストプロセス
    private void PostCreateCharaIcon(bool _enable_shadow, bool _enable_pix_perfect)
    {
        if(!_enable_pix_perfect)
        {
            this.m_Objects[this.m_cur_idx].m_SprChara.transform.localScale = this.SprCharaScale;
        }
        
        // The shadow is created only once per component, from the entry that is current at that
        // time. Later calls only toggle its visibility.
        if(this.m_spr_chara_shadow == null && _enable_shadow)
        {
            this.m_spr_chara_shadow = this.CreateShadowIcon (this.m_Objects[this.m_cur_idx].m_SprChara, this.CharaShadowOffset);
        }
        
        // 影表示有無
        this.EnableCharaShadow = _enable_shadow;
        
        // 名前：位置調整
        if(this.m_cur_type != MenuCommonTalkNPC.Type.Normal)
        {
            // Every type except Normal places the plate under the icon before AllSize is read
            // below.
            this.AdjustNamePlatePos();
        }

        // 会話画面：位置調整
        var offset = 0.5f * this.AllSize;
        // The two transforms move by opposite halves of AllSize. For example, an AllSize of (140,
        // 130) puts TransCenter at (70, -65) and TransWidgets at (-70, 65).
        this.m_Objects[this.m_cur_idx].m_TransCenter.localPosition = new Vector3(offset.x, -offset.y, 0);
        this.m_Objects[this.m_cur_idx].m_TransWidgets.localPosition = new Vector3(-offset.x, offset.y, 0);
        
        // Set only after the full build, so the SprCharaScale setter reapplies layout only to a
        // finished icon.
        this.IsCreatedCharaIcon = true;
    }

    /// <summary>
    /// NPC名表示
    /// </summary>
    public void SetupName(string _name, UIFont _font)
    {
        // This is Unity's object truth test, so an unassigned or destroyed label makes the method
        // return.
        if(!this.m_Objects[this.m_cur_idx].m_LabelName)
        {
            return;
        }
        
        if(string.IsNullOrEmpty(_name))
        {
            // A null or empty name hides the label's parent group.
            this.m_Objects[this.m_cur_idx].m_LabelName.transform.parent.gameObject.SetActive(false);
            return;
        }

		this.m_Objects[this.m_cur_idx].m_LabelName.transform.parent.gameObject.SetActive(true);

		this.m_Objects[this.m_cur_idx].m_LabelName.font = _font;
		//名前の文字をセットする
		this.m_Objects[this.m_cur_idx].m_LabelName.text = _name;

        if(this.m_cur_type != MenuCommonTalkNPC.Type.Normal)
        {
            // ネームプレート
            float size_x = this.m_Objects[this.m_cur_idx].m_LabelName.transform.localScale.x * this.m_Objects[this.m_cur_idx].m_LabelName.relativeSize.x;
            var scale = this.m_Objects[this.m_cur_idx].m_SprNameBG.transform.localScale;
            UIAtlas.Sprite sprite = this.m_Objects[this.m_cur_idx].m_SprNameBG.GetAtlasSprite();
            // Plate width is the label width (scale times relativeSize) plus the sprite's border,
            // which is outer minus inner. For example, a label of 100 with outer 60 and inner 40
            // gives 120.
            scale.x = size_x + sprite.outer.width - sprite.inner.width;
            this.m_Objects[this.m_cur_idx].m_SprNameBG.transform.localScale  = scale;

            // NPC名影表示
            if(this.m_spr_name_bg_shadow == null)
            {
                // The name shadow sits 3 units lower and is created only once.
                this.m_spr_name_bg_shadow = this.CreateShadowIcon(this.m_Objects[this.m_cur_idx].m_SprNameBG, new Vector3(0, -3, 0));
            }

            // 名前位置調整
            this.AdjustNamePlatePos();
        } else  {
            // 文字列制限をオーバーしてみゅーじで表示されないのでここで回避
            if (_name.Length > 4) {
				// Only one break is inserted, after the fourth character. A 7-character name
				// becomes 4 + newline + 3, and a 10-character name becomes 4 + newline + 6.
				String str = _name.Substring(0,4) + "\n" +_name.Substring(4);
                this.m_Objects[this.m_cur_idx].m_LabelName.text = str;
                // 上と同じく文字弾けてたので専用の大きさ調整を追加
                this.m_Objects[this.m_cur_idx].m_SprNameBG.spriteName = "chat_name_bg2";
                // Resizes the plate to the natural size of the newly assigned sprite.
                this.m_Objects[this.m_cur_idx].m_SprNameBG.MakePixelPerfect();
            }
        }
    }
    
    // 名前位置調整
    private void AdjustNamePlatePos()
    {
		// Places the label's parent at half the icon width and minus the icon height. For example,
		// an icon of 100x120 gives (50, -120, 0).
		Vector3 scale = this.m_Objects[this.m_cur_idx].m_SprChara.transform.localScale;
		scale.x *= 0.5f;
		scale.y *= -1;
		scale.z = 0;
        this.m_Objects[this.m_cur_idx].m_LabelName.transform.parent.localPosition = scale;
    }

    // 影ウィジェット作成
    private UISprite CreateShadowIcon(UISprite _src, Vector3 _offset)
    {
        if(_src == null)
            return null;

        // The shadow is a clone of the source sprite, under the same parent and with the same
        // transform plus the offset.
        var shadow = UnityEngine.Object.Instantiate(_src) as UISprite; 

        // 親・トランスフォーム
        shadow.transform.parent = _src.transform.parent;
        Common.Utility.CopyTransform(_src.transform, shadow.transform);
        shadow.transform.localPosition += _offset;

        // NGUI
        shadow.gameObject.layer = _src.gameObject.layer;
        // One depth lower draws the shadow behind its source, and the colour is black.
        shadow.depth = _src.depth - 1;
        shadow.color = new Color(0,0,0); 

        // ボタンと影に差がなくなるマテリアル用のコンポーネント
        var shadow_mat = shadow.gameObject.AddComponent<MenuCommonButtonShadow>();
        if(shadow_mat != null)
            shadow_mat.ParentSprite = _src;
        
        // Visibility comes from the character-shadow flag at creation time, including for the
        // name-plate shadow. Only m_spr_chara_shadow is toggled by the setter later.
        shadow.gameObject.SetActive(this.EnableCharaShadow);

        return shadow;
    }

    // 日時
    public void SetupDate(DateTime _date)
    {
        UILabel label = this.m_Objects[this.m_cur_idx].m_TimeStamp;
        if(label == null) return;

        // Registers zero-padded values before the text is assigned: four digits for the year and
        // two for the rest. For example, 9:05 gives "09" and "05".
        UILabelReplaceTag tag = label.GetComponent<UILabelReplaceTag>();
        if ( tag != null ) {
            tag.AddReplace("<YEAR>", _date.Year.ToString("d4"));
            tag.AddReplace("<MONTH>", _date.Month.ToString("d2"));
            tag.AddReplace("<DAY>", _date.Day.ToString("d2"));
            tag.AddReplace("<HOUR>", _date.Hour.ToString("d2"));
            tag.AddReplace("<MINUTE>", _date.Minute.ToString("d2"));
        }
        label.text = GameDataManager.SystemText.SearchTextString("friend_chat_timestamp");

        // v0102: 右側表示調整
        if(this.m_cur_type == MenuCommonTalkNPC.Type.ChatR)
        {
            Vector3 pos = label.transform.localPosition;
            // Mirrors x around TransCenter's x, so the new x is 2*center - x. For example, a label
            // at 20 with the centre at 70 moves to 120. The right pivot then aligns the text from
            // its right edge.
            pos.x += (this.m_Objects[this.m_cur_idx].m_TransCenter.transform.localPosition.x - pos.x) * 2;
            
            label.pivot = UIWidget.Pivot.Right;
            label.transform.localPosition = pos;
        }
    }

    // キャラクターアイコン作成 : 厳密にはキャラクター感情再生
    public bool PlayEmotion(EMOTION _emo) {
		// Stored so that StopEmotion knows which effect to stop.
		m_emotion = _emo;

		// The return value is true only for NORMAL.
		bool pre_anm = false;

		switch (_emo) {
		case EMOTION.NORMAL:
			PlayCommonAnimNPC(MenuCommonAnimation.AnimationType.UpDown02);
			pre_anm = true;
			break;
		case EMOTION.SURPRISED:
			PlayCommonAnimNPC(MenuCommonAnimation.AnimationType.UpDown03);
			break;
		case EMOTION.SWEAT:
			PlayAnimAweat();
			break;
		default:
			break;
		}
		
		return pre_anm;
	}
	public void StopEmotion() {
		switch (m_emotion) {
		case EMOTION.NORMAL:
		case EMOTION.SURPRISED:
			StopCommonAnimNPC();
			break;
		case EMOTION.SWEAT:
			// There is nothing to stop here, because the sweat object destroys itself when its
			// fades finish.
			break;
        default:
            break;
		}
	}

	private void PlayCommonAnimNPC( MenuCommonAnimation.AnimationType _anm ) {
		// Reuses any MenuCommonAnimation already on the sprite and restarts it with a one-entry
		// play list.
		MenuCommonAnimation anim = GameManager.AddComponentNoDuplication<MenuCommonAnimation>(m_Objects[m_cur_idx].m_SprChara.gameObject);
		anim.PlayListIndex = 0;
		anim.PlayList = new MenuCommonAnimation.AnimationType[] { _anm };
		anim.RefreshTween();
	}
	private void StopCommonAnimNPC() {
		// Relies on PlayCommonAnimNPC having added the component. It disables the component and
		// restores the sprite to BasePosition.
		MenuCommonAnimation anim = m_Objects[m_cur_idx].m_SprChara.GetComponent<MenuCommonAnimation>();
		anim.enabled = false;
		m_Objects[m_cur_idx].m_SprChara.transform.localPosition = anim.BasePosition;
	}

	private void PlayAnimAweat() {
		GameObject go = new GameObject("sweat");
		// The sweat sprite uses the plate's atlas and draws one depth above the plate.
		UISprite sprite = MenuLayoutParts.CreateSprite(go, m_Objects[m_cur_idx].m_SprNameBG.atlas, UIWidget.Pivot.Top, "emo_sweat", m_Objects[m_cur_idx].m_SprNameBG.depth + 1);
		sprite.transform.parent = m_Objects[m_cur_idx].m_TransWidgets;
		// Starts at the icon's right edge (x = IconSize.x), at z -10.
		sprite.transform.localPosition = new Vector3(IconSize.x, 0f, -10f);

		sprite.MakePixelPerfect();

		// The target is half the icon height lower. For an icon 120 high it falls 60 over 0.5 s,
		// then fades to zero over 0.3 s and is destroyed.
		Vector3 pos = sprite.transform.localPosition - new Vector3(0f, 0.5f * IconSize.y);
		TweenPosition tweener = TweenPosition.Begin(go, 0.5f, pos);
		tweener.from = sprite.transform.localPosition;
		tweener.method = UITweener.Method.EaseInOut;
		tweener.onFinished = delegate(UITweener x) {
			TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.3f, 0f);
			tweenAlpha.from = 1f;
			tweenAlpha.onFinished = delegate(UITweener y) {
					UnityEngine.Object.Destroy(go);
				};
			};
	}

	// キャラクターアイコン作成 : 種類セットアップ
	private void TypeSetup() {
		// Activates only the TransCenter of m_cur_idx and deactivates all the others.
		var count = this.m_Objects.Length;
		for (int i = 0; i < count; ++i)
			this.m_Objects[i].m_TransCenter.gameObject.SetActive(i == this.m_cur_idx);
	}
	#endregion

	// ========================================================================================================
	void Update() {
		// Steps any deferred icon build once per frame.
		this.m_coroutiner.MoveNext ();
	}
}
