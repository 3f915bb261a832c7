/*
 * Builds NGUI menu widgets at runtime by adding components to given GameObjects and creating
 * configured child objects. CreateChild is the shared base: it parents a new object under another
 * with zero local position, identity rotation and unit scale, and the button, plate and background
 * builders use it. Sprite buttons size both their Background child and their trigger collider from
 * the atlas sprite's outer rect, so the hit area matches the art. The text helpers scale the
 * object by the font size and can add a black label at 0.7 alpha, one depth lower, as a sibling
 * linked to the main label through SyncTransform.
 */
using UnityEngine;


//
// メニューで使われるレイアウトパーツを生成・管理する
//
public class MenuLayoutParts
{
	//
	// シンプルなボタン作成
	//
	static private void CreateButton( GameObject _game_object, int _layer, UIAtlas _atlas, string _sprite_off, string _sprite_on, int _depth, AudioClip _audio_clip, GameObject _event_object, bool _is_shadow )
	{
		// The lookup runs first; if the off sprite is not in the atlas, the method returns before
		// adding any component.
		UIAtlas.Sprite rSpriteOff = _atlas.GetSprite( _sprite_off );
		
		if( rSpriteOff == null ) return;

		BoxCollider rBoxCol = _game_object.AddComponent<BoxCollider>();
		UIImageButton rImageBtn = _game_object.AddComponent<UIImageButton>();
		UIButtonSound rBtnSound = _game_object.AddComponent<UIButtonSound>();// ボタンSE
		MenuCommonButton rCommonBtn = _game_object.AddComponent<MenuCommonButton>();// 共通ボタンコンポーネント

		var rGO = CreateChild( "Background", _game_object, _layer );
		
		if( rGO == null ) return;

		// In this NGUI setup a sprite's drawn size comes from its object scale: a sprite with an
		// outer rect of 120 by 48 gets a scale of (120, 48, 1). The collider below uses the same
		// numbers.
		rGO.transform.localScale = new Vector3( rSpriteOff.outer.width, rSpriteOff.outer.height, 1.0f );
		
		UISprite rSprite = rGO.AddComponent<UISprite>();
		rSprite.atlas = _atlas;
		rSprite.spriteName = _sprite_off;
		rSprite.depth = _depth;
		// Flags the sprite so NGUI rebuilds it with the atlas, name and depth set above.
		rSprite.MarkAsChanged();
		
		rBoxCol.isTrigger = true;
		rBoxCol.size = new Vector2( rSpriteOff.outer.width, rSpriteOff.outer.height );

		rImageBtn.target = rSprite;
		// Only the pressed state swaps to _sprite_on; normal, hover and disabled all show the off
		// sprite.
		rImageBtn.normalSprite = _sprite_off;
		rImageBtn.hoverSprite = _sprite_off;
		rImageBtn.pressedSprite = _sprite_on;
		rImageBtn.disabledSprite = _sprite_off;
	
		rBtnSound.audioClip = _audio_clip;
		rBtnSound.trigger = UIButtonSound.Trigger.OnClick;

		rCommonBtn.Object = _event_object;
		// With a shadow, MenuCommonButton gets a push offset of (0, 5) and the Background sprite
		// as ShadowBase; without one it gets a zero offset and no ShadowBase.
		rCommonBtn.PushOffset = _is_shadow ? new Vector2(0.0f, 5.0f) : Vector2.zero;
		rCommonBtn.IsControlLock = false;
		rCommonBtn.ShadowBase = _is_shadow ? rSprite : null;
	}
	//
	// シンプルなボタン作成(SEの再生がクリック以外)
	//
	static private void CreateButton( GameObject _game_object, int _layer, UIAtlas _atlas, string _sprite_off, string _sprite_on, int _depth, int _sound_id, GameObject _event_object, bool _is_shadow )
	{
		// Builds the same button as the clip overload, except that the click sound comes from
		// MenuCommonButtonSound through an integer sound id instead of a UIButtonSound clip.
		UIAtlas.Sprite rSpriteOff = _atlas.GetSprite( _sprite_off );
		
		if( rSpriteOff == null ) return;

		BoxCollider rBoxCol = _game_object.AddComponent<BoxCollider>();
		UIImageButton rImageBtn = _game_object.AddComponent<UIImageButton>();
		MenuCommonButton rCommonBtn = _game_object.AddComponent<MenuCommonButton>();// 共通ボタンコンポーネント
		MenuCommonButtonSound rBtnSound = _game_object.AddComponent<MenuCommonButtonSound>();// ボタンSE

		var rGO = CreateChild( "Background", _game_object, _layer );
		
		if( rGO == null ) return;

		rGO.transform.localScale = new Vector3( rSpriteOff.outer.width, rSpriteOff.outer.height, 1.0f );
		
		UISprite rSprite = rGO.AddComponent<UISprite>();
		rSprite.atlas = _atlas;
		rSprite.spriteName = _sprite_off;
		rSprite.depth = _depth;
		rSprite.MarkAsChanged();
		
		rBoxCol.isTrigger = true;
		rBoxCol.size = new Vector2( rSpriteOff.outer.width, rSpriteOff.outer.height );

		rImageBtn.target = rSprite;
		rImageBtn.normalSprite = _sprite_off;
		rImageBtn.hoverSprite = _sprite_off;
		rImageBtn.pressedSprite = _sprite_on;
		rImageBtn.disabledSprite = _sprite_off;
	
		rBtnSound.SoundIDOnClick = _sound_id;

		rCommonBtn.Object = _event_object;
		rCommonBtn.PushOffset = _is_shadow ? new Vector2(0.0f, 5.0f) : Vector2.zero;
		rCommonBtn.IsControlLock = false;
		rCommonBtn.ShadowBase = _is_shadow ? rSprite : null;
	}
	//
	// シンプルなボタン作成(SE指定)
	//
	static public void CreateButton( GameObject _game_object, int _layer, UIAtlas _atlas, string _sprite_off, string _sprite_on, int _depth, AudioClip _audio_clip, GameObject _event_object )
	{
		// The public clip overload always passes false, so its buttons get no push offset and no
		// ShadowBase.
		CreateButton( _game_object, _layer, _atlas, _sprite_off, _sprite_on, _depth, _audio_clip, _event_object, false );
	}
	//
	// シンプルなボタン作成(SE指定)
	//
	static public void CreateButton( GameObject _game_object, int _layer, UIAtlas _atlas, string _sprite_off, string _sprite_on, int _depth, int _sound_id, GameObject _event_object )
	{
		// Same as the clip wrapper. In this class the sound-id path has no shadowed public
		// variant.
		CreateButton( _game_object, _layer, _atlas, _sprite_off, _sprite_on, _depth, _sound_id, _event_object, false );
	}
	//
	// スプライトなしのボタン作成
	//
	static public void CreateButton( GameObject _game_object, Vector2 _size, AudioClip _audio_clip, GameObject _event_object )
	{
		// Gives only a trigger collider of the given size, a click sound and MenuCommonButton.
		// With no UIImageButton or child sprite, nothing changes on press, and ShadowBase is left
		// unset.
		BoxCollider rBoxCol = _game_object.AddComponent<BoxCollider>();
		UIButtonSound rBtnSound = _game_object.AddComponent<UIButtonSound>();// ボタンSE
		MenuCommonButton rCommonBtn = _game_object.AddComponent<MenuCommonButton>();// 共通ボタンコンポーネント

		rBoxCol.isTrigger = true;
		rBoxCol.size = _size;

		rBtnSound.audioClip = _audio_clip;
		rBtnSound.trigger = UIButtonSound.Trigger.OnClick;

		rCommonBtn.Object = _event_object;
		rCommonBtn.PushOffset = Vector2.zero;
		rCommonBtn.IsControlLock = false;
	}
	//
	// シンプルなボタン作成(影付き)
	//
	static public void CreateButtonWithShadow( GameObject _game_object, int _layer, UIAtlas _atlas, string _sprite_off, string _sprite_on, int _depth, AudioClip _audio_clip, GameObject _event_object )
	{
		// Routes to the clip overload with the shadow flag set to true.
		CreateButton( _game_object, _layer, _atlas, _sprite_off, _sprite_on, _depth, _audio_clip, _event_object, true );
	}

	//
	// アタッチしないGameObjectの作成
	//
	static public GameObject CreateChild( string _name, GameObject _parent, int _layer )
	{
		GameObject rGO = new GameObject( _name );
		
		if( rGO == null ) return null;
		
		rGO.layer = _layer;
		
		// The parent is set first so the local values below are relative to it. Assigning
		// Transform.parent keeps the world position, which is why the local values are reset
		// afterwards.
		rGO.transform.parent = _parent.transform;
		rGO.transform.localPosition = Vector3.zero;
		rGO.transform.localScale = Vector3.one;
		rGO.transform.localRotation = Quaternion.identity;
		
		return rGO;
	}
	
	//
	// スプライト貼り付け
	//
	static public UISprite CreateSprite( GameObject _game_object, UIAtlas _atlas, UIWidget.Pivot _pivot, string _sprite, int _depth )
	{
		UISprite rSprite = _game_object.AddComponent<UISprite>();
		rSprite.atlas = _atlas;
		rSprite.spriteName = _sprite;
		rSprite.depth = _depth;
		rSprite.pivot = _pivot;
		
		// On a miss the error is logged and the sprite is still returned, with the object's scale
		// left unchanged (unit scale if it came from CreateChild).
		var rSpriteAtlas = rSprite.GetAtlasSprite();
		
		if( rSpriteAtlas == null ) {
			Debug.LogError( "Found Sprite Atlas → Atlas[" + _atlas.name + "] Sprite[" + _sprite + "]" );
			return rSprite;
		}
		
		// Same scale-to-size rule as the buttons: the object takes the sprite's outer width and
		// height.
		_game_object.transform.localScale = new Vector3( rSpriteAtlas.outer.width, rSpriteAtlas.outer.height, 1.0f );
		
		return rSprite;
	}
	
	//
	// 文字列貼り付け
	//
	static public UILabel CreateLabel( GameObject _game_object, UIFont _font, UIWidget.Pivot _pivot, string _text, float _size, int _depth )
	{
		UILabel rLabel = _game_object.AddComponent<UILabel>();
		
		rLabel.font = _font;
		rLabel.text = _text;
		rLabel.depth = _depth;
		rLabel.pivot = _pivot;

		// The font size becomes the object scale on both axes, so a size of 32 gives (32, 32, 1).
		_game_object.transform.localScale = new Vector3( _size, _size, 1.0f );
		
		return rLabel;
	}
	
	//
	// グラデーション付き文字列貼り付け
	//
	static public UILabelGradation CreateGradationText( GameObject _game_object, int _layer, UIFont _font, UIWidget.Pivot _pivot, string _text, float _size, float _dis, Vector2 _offset, int _depth )
	{
		UILabel rShadow = null;
		// Keeps only the main label and discards the shadow reference.
		return CreateGradationText( _game_object, _layer, _font, _pivot, _text, _size, _dis, _offset, _depth, out rShadow );
	}
	
	//
	// グラデーション付き文字列貼り付け
	//
	static public UILabelGradation CreateGradationText( GameObject _game_object, int _layer, UIFont _font, UIWidget.Pivot _pivot, string _text, float _size, float _dis, Vector2 _offset, int _depth, out UILabel _shadow )
	{
		UILabelGradation rLabel = _game_object.AddComponent<UILabelGradation>();

		rLabel.font = _font;
		rLabel.text = _text;
		
		// The gradient's top and bottom colours are fixed and cannot be passed in.
		rLabel.TopColor = (Color)(new Color32( 246, 139, 0, 255 ));
		rLabel.BottomColor = (Color)(new Color32( 188, 62, 0, 255 ));

		rLabel.effectStyle = UILabelGradation.EffectGradation.Outline;
		// _dis is used for both outline axes: 3 gives (3, 3). The two-argument Vector3 has z of 0,
		// which the Vector2 cast drops anyway.
		rLabel.effectDistance = (Vector2)(new Vector3( _dis, _dis ));
		rLabel.effectColor = new Color( 1f, 1f, 1f, 1.0f );

		rLabel.depth = _depth;
		rLabel.pivot = _pivot;

		_game_object.transform.localScale = new Vector3( _size, _size, 1.0f );
		
		// The shadow goes under the label's parent, so _game_object must already have a parent; a
		// root object has a null transform.parent.
		var rShadowObj = CreateChild( _game_object.name + "_shadow", _game_object.transform.parent.gameObject, _layer );
		// _offset is the shadow's position within the shared parent. The main label's transform is
		// handed to SyncTransform as SyncPosition.
		rShadowObj.transform.localPosition = new Vector3( _offset.x, _offset.y, 0.0f );
		rShadowObj.transform.localScale = new Vector3( _size, _size, 1.0f );

		var rSyncTrans = rShadowObj.AddComponent<SyncTransform>();
		if( rSyncTrans != null ) rSyncTrans.SyncPosition = _game_object.transform;

		var rShadowLabel = rShadowObj.AddComponent<UILabel>();
		
		rShadowLabel.font = _font;
		rShadowLabel.text = _text;
		rShadowLabel.color = new Color( 0f, 0f, 0f, 0.7f );
		
		// One depth below the main label, so it draws behind it.
		rShadowLabel.depth = _depth - 1;
		rShadowLabel.pivot = _pivot;

		_shadow = rShadowLabel;
		
		return rLabel;
	}

	//
	// ドロップシャドウ付き文字列貼り付け
	//
	static public void CreateOutlineLabel( GameObject _game_object, int _layer, UIFont _font, UIWidget.Pivot _pivot, string _text, float _size, float _dis, int _depth, bool _is_shadow )
	{
		UILabel rShadow = null;
		// Wrapper that drops the shadow reference.
		CreateOutlineLabel( _game_object, _layer, _font, _pivot, _text, _size, _dis, _depth, _is_shadow, out rShadow  );
	}

	//
	// ドロップシャドウ付き文字列貼り付け
	//
	static public void CreateOutlineLabel( GameObject _game_object, int _layer, UIFont _font, UIWidget.Pivot _pivot, string _text, float _size, float _dis, int _depth, bool _is_shadow, out UILabel _shadow )
	{
		UILabelGradation rLabel = _game_object.AddComponent<UILabelGradation>();
		
		rLabel.font = _font;
		rLabel.text = _text;
		
		rLabel.effectStyle = UILabelGradation.EffectGradation.Outline;
		rLabel.effectDistance = (Vector2)(new Vector3( _dis, _dis ));
		// Sets a fixed dark outline colour only; unlike CreateGradationText, no gradient colours
		// are set here.
		rLabel.effectColor = (Color)(new Color32( 70, 54, 58, 255 ));

		rLabel.depth = _depth;
		rLabel.pivot = _pivot;

		_game_object.transform.localScale = new Vector3( _size, _size, 1.0f );
		
		if( _is_shadow ) {

			var rShadowObj = CreateChild( _game_object.name + "_shadow", _game_object.transform.parent.gameObject, _layer );
			// The offset here is fixed at 5 right and 5 down, while the gradient version takes it
			// as a parameter.
			rShadowObj.transform.localPosition = new Vector3( 5.0f, -5.0f, 0.0f );
			rShadowObj.transform.localScale = new Vector3( _size, _size, 1.0f );
		
			var rSyncTrans = rShadowObj.AddComponent<SyncTransform>();
			if( rSyncTrans != null ) rSyncTrans.SyncPosition = _game_object.transform;

			var rShadowLabel = rShadowObj.AddComponent<UILabel>();

			rShadowLabel.font = _font;
			rShadowLabel.text = _text;
			rShadowLabel.color = new Color( 0f, 0f, 0f, 0.7f );
		
			rShadowLabel.depth = _depth - 1;
			rShadowLabel.pivot = _pivot;

			_shadow = rShadowLabel;
		}else{
			// The out parameter must be assigned on every path, so it is null when no shadow was
			// requested.
			_shadow = null;
		}

	}
	
	//
	// 集落の地名板作成
	//
	public class PlaceInfo
	{
		/// <summary>
		/// m_name names the root object, m_pos places it, m_text_pos places the name label inside
		/// it, m_sprite_name picks the plate sprite, and m_place is the shown text.
		/// </summary>
		public string m_name = string.Empty;
		public Vector2 m_pos = Vector2.zero;
		public Vector2 m_text_pos = Vector2.zero;
		public string m_sprite_name = string.Empty;
		public string m_place = string.Empty;
		public PlaceInfo( string _name, float _x, float _y, float _tx, float _ty, string _sprite_name, string _place )
		{
			m_name = _name;
			m_pos = new Vector2( _x, _y );
			m_text_pos = new Vector2( _tx, _ty );
			m_sprite_name = _sprite_name;
			m_place = _place;
		}
	}
	static public GameObject CreatePlacePlate( PlaceInfo _info, int _layer, GameObject _parent, UIAtlas _atlas, UIFont _font )
	{
		// The root sits at m_pos. The plate sprite is at the root's origin with a TopLeft pivot
		// and depth 0.
		var rTitle = CreateChild( _info.m_name, _parent, _layer );
		rTitle.transform.localPosition = (Vector3)(_info.m_pos);

		var rPlate = CreateChild( "Plate", rTitle, _layer );
		CreateSprite( rPlate, _atlas, UIWidget.Pivot.TopLeft, _info.m_sprite_name, 0 );

		var rName = CreateChild( "Name", rTitle, _layer );
		// z of -10 places the name in front of the plate along the z axis.
		rName.transform.localPosition = new Vector3( _info.m_text_pos.x, _info.m_text_pos.y, -10.0f );
		// Size 32 and outline 3, with a shadow; the label has depth 2 and its shadow depth 1, both
		// above the plate's depth of 0.
		CreateOutlineLabel( rName, _layer, _font, UIWidget.Pivot.TopLeft, _info.m_place, 32.0f, 3.0f, 2, true );

		return rTitle;
	}

	//
	// 背景の生成(CENTER)
	//
	static public GameObject CreateBG( string _name, int _layer, GameObject _parent, UIAtlas _atlas, string _sprite_name )
	{
		var rParam = CreateChild( _name, _parent, _layer );

		// The centred pivot at depth 0 puts the background in the middle of its object, scaled to
		// the sprite's size.
		CreateSprite( rParam, _atlas, UIWidget.Pivot.Center, _sprite_name, 0 );

		return rParam;
	}

}
