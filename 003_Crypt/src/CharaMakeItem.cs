/*
 * Builds and restyles one selectable tile in a character-creation menu. CreateButton must run
 * first: it makes the button, its window sprite, box collider and hidden check icon, and wires the
 * click target. One Create* method then fills the tile with an icon, a text label, a two-digit
 * number, a colour swatch or a plus badge. Passing _is_check moves the icon to the tile origin and
 * leaves out the label, number placement and badge. SetCurrentActive and IsDisable later change
 * its look, and OnDestroy releases textures requested by the icon builders.
 */
using System;
using UnityEngine;
using Ray = UnityEngine.Ray;
using Random = UnityEngine.Random;

/// <summary>
///  キャラメイク選択項目
/// </summary>
public class CharaMakeItem : MonoBehaviour
{
 // ================ const 変数 ================

 public static readonly Vector3 NormalWindowSize  = new Vector3(180.0f, 108.0f, 1.0f);
 /// <summary>
 /// Window scales are in local units and the window sprite has a top-left pivot, so the tile spans
 /// x 0..180 or 0..134 and y 0..-108.
 /// </summary>
 public static readonly Vector3 SmallWindowSize   = new Vector3( 134.0f, 108.0f, 1.0f );
 /// <summary>
 /// Icon offsets are added to the window centre, except IconOffset3, which is used alone as the
 /// icon position in check mode.
 /// </summary>
 public static readonly Vector3 IconOffset     = new Vector3(-2.0f, 2.0f, 0.0f);
 public static readonly Vector3 IconOffset2    = new Vector3(-2.0f, 10.0f, 0.0f);
 public static readonly Vector3 IconOffset3    = new Vector3(0.0f, 0.0f, -1.0f);
 /// <summary>
 /// Tens and ones digit sprites sit 22 units apart: NoOffset and NoOffset2 on a normal tile,
 /// NoOffset3 and NoOffset4 in check mode.
 /// </summary>
 public static readonly Vector3 NoOffset       = new Vector3(126.0f, -70.0f, -2.0f);
 public static readonly Vector3 NoOffset2      = new Vector3(148.0f, -70.0f, -2.0f);
 public static readonly Vector3 NoOffset3      = new Vector3(14.0f, -14.0f, -2.0f);
 public static readonly Vector3 NoOffset4      = new Vector3(36.0f, -14.0f, -2.0f);
 /// <summary>
 /// Plus badge positions near the top-right edge: PlusOffset for the 180-wide window, PlusOffset2
 /// for the 134-wide one.
 /// </summary>
 public static readonly Vector3 PlusOffset     = new Vector3(147.0f, -5.0f, -2.0f);
 public static readonly Vector3 PlusOffset2    = new Vector3(101.0f,  -5.0f, -2.0f);

 // ================ プロパティ変数 ================

 public UIAtlas CharaMakeAtlas { get; set; }
 /// <summary>
 /// Atlases and font are read by every Create* method and must be set before they run, or the
 /// sprites and labels get null sources.
 /// </summary>
 public UIAtlas CharaMakePartsAtlas { get; set; }
 public UIAtlas CharaMakeWinAtlas { get; set; }

 public UIFont CharaMakeFont { get; set; }

 public UIImageButton ImageButton { get { return (m_image_button); } }

 public MenuCommonButton CommonButton { get { return (m_common_button); } }

 /// <summary>
 /// Set only by CreateButton, so it stays null until then; the resize in CreateColorParts and
 /// CreateMove is skipped while it is null.
 /// </summary>
 public UISprite WindowSprite { get; private set; }

 public UISprite CheckSprite { get { return (m_check_sprite); } }

 public UISprite IconSprite { get; private set; }

 public uint Id { get; set; }

 /// <summary>
 /// Set by CreateHair, CreateFace, CreateFaceParts and CreateRide; non-null marks a tile whose icon
 /// came from a texture request.
 /// </summary>
 public TexUICtx MergeCtx { get; private set; }

 /// <summary>
 /// Disabling tints the window to 50% grey and enabling restores full white, while alpha stays 1.
 /// Before CreateButton only the flag changes.
 /// </summary>
 public bool IsDisable
 {
  set
  {
   m_is_disable = value;
   float color = (m_is_disable == true) ? 0.5f : 1.0f;
   if (WindowSprite != null)
   {
    WindowSprite.color = new Color( color, color, color, 1.0f );
   }
  }

  get { return m_is_disable; }
 }

 // ================ メンバ変数 ================

 private UIImageButton      m_image_button;   // UIボタン
 private MenuCommonButton   m_common_button;  // メニュー共通ボタン
 private UISprite           m_check_sprite;   // チェックアイコン

 /// <summary>
 /// Writing this public field directly changes the flag without the tint that the IsDisable setter
 /// applies.
 /// </summary>
 public bool                m_is_disable = false;

 /// <summary>
 ///  起動時処理
 /// </summary>
 private void Awake()
 {
 }

 /// <summary>
 /// 削除処理
 /// </summary>
 private void OnDestroy()
 {
  // Only tiles built with a requested texture release one, and the release is keyed on Id, not on
  // MergeCtx, so Id must already be set.
  if ( MergeCtx != null )
  {
   TextureUIHelper.UnloadRequestTextureFromCharaMakeParts( Id );
  }
 }

 /// <summary>
 ///  ボタン作成
 /// </summary>
 public void CreateButton( string _method, GameObject _reciever )
 {
  // ボタン
  MenuLayoutParts.CreateButton( gameObject, gameObject.layer, CharaMakeWinAtlas, "cm_sel_off", "cm_sel_on", 0, null, gameObject );
  // These components are looked up right after CreateButton adds them; the first UISprite child is
  // taken as the window.
  m_image_button = gameObject.GetComponent<UIImageButton>();
  WindowSprite   = gameObject.GetComponentInChildren<UISprite>();
  // A sliced sprite with a top-left pivot grows right and down from the tile origin as localScale
  // changes, and z 5 puts it behind the children placed at negative z.
  WindowSprite.type = UISprite.Type.Sliced;
  WindowSprite.pivot = UIWidget.Pivot.TopLeft;
  WindowSprite.transform.localPosition = new Vector3( 0.0f, 0.0f, 5.0f );
  WindowSprite.transform.localScale    = NormalWindowSize;

  BoxCollider collider = gameObject.GetComponent<BoxCollider>();
  // The collider has to cover the sprite's top-left-pivoted area: for 180 by 108 the centre is
  // (90, -54, 0) and the size is (180, 108, 1).
  collider.center = new Vector3( WindowSprite.transform.localScale.x * 0.5f, WindowSprite.transform.localScale.y * -0.5f, 0.0f );
  collider.size   = WindowSprite.transform.localScale;

  // 共通ボタン
  m_common_button = gameObject.GetComponent<MenuCommonButton>();
  // The click is routed to _method on _reciever; CreateMove later overwrites these names.
  m_common_button.MethodName = _method;
  m_common_button.Object     = _reciever;

  // チェックアイコン
  GameObject object_check = MenuLayoutParts.CreateChild( "Check", gameObject, gameObject.layer );

  object_check.transform.localPosition = new Vector3( -1.0f, 0.0f );
  m_check_sprite = MenuLayoutParts.CreateSprite( object_check, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "quest_check", 1 );
  // The check icon is made hidden; only SetCurrentActive shows or hides it.
  m_check_sprite.enabled = false;

  // Lets a drag that starts on the tile also move the NGUI scroll panel that holds it.
  gameObject.AddComponent<UIDragPanelContents>();
 }

 /// <summary>
 ///  性別作成
 /// </summary>
 public void CreateSex( string _sprite_name, string _text_id, bool _is_check = false )
 {
  // NormalWindowSize * 0.5 gives (90, 54) once cast to Vector2; negating y gives the window centre
  // (90, -54).
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  GameObject object_icon = MenuLayoutParts.CreateChild( "Icon", gameObject, gameObject.layer );

  IconSprite = MenuLayoutParts.CreateSprite( object_icon, CharaMakePartsAtlas, UIWidget.Pivot.Center, _sprite_name, 1 );
  // The normal icon lands at (90, -54, -1) + (-2, 2, 0) = (88, -52, -1). In check mode it sits at
  // (0, 0, -1) and no label is made.
  if ( !_is_check )
  {
   object_icon.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;
  }
  else
  {
   object_icon.transform.localPosition = IconOffset3;
  }

  if (!_is_check)
  {
    // テキスト
    GameObject object_text = MenuLayoutParts.CreateChild("Text", gameObject, gameObject.layer);
    UILabelGradation text = object_text.AddComponent<UILabelGradation>();
    text.pivot = UIWidget.Pivot.Bottom;
    text.font = CharaMakeFont;
    // The label text is looked up by id in the system text table, not taken from the caller.
    text.text = GameDataManager.SystemText.SearchTextString(_text_id);
    text.color = new Color32(28, 28, 28, 255);
    // With a bottom pivot, x 88 centres the label on the 180-wide tile and y -103 keeps its
    // baseline 5 units above the bottom edge.
    object_text.transform.localPosition = new Vector3(88.0f, -103.0f, -10.0f);
    object_text.transform.localScale = new Vector3(23.0f, 23.0f, 1.0f);
  }
 }

 /// <summary>
 ///  体形状作成
 /// </summary>
 public void CreateBody( string _sprite_name, string _text_id, int _sub_id, bool _is_check = false )
 {
  // Same layout as CreateSex, but the icon sits higher, at (88, -44, -1), and the label lookup
  // also takes _sub_id.
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  GameObject object_icon = MenuLayoutParts.CreateChild( "Icon", gameObject, gameObject.layer );

  IconSprite = MenuLayoutParts.CreateSprite( object_icon, CharaMakePartsAtlas, UIWidget.Pivot.Center, _sprite_name, 1 );
  if ( !_is_check )
  {
   object_icon.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset2;
  }
  else
  {
   object_icon.transform.localPosition = IconOffset3;
  }

  if (!_is_check)
  {
    // テキスト
    GameObject object_text = MenuLayoutParts.CreateChild("Text", gameObject, gameObject.layer);
    UILabelGradation text = object_text.AddComponent<UILabelGradation>();
    text.pivot = UIWidget.Pivot.Bottom;
    text.font = CharaMakeFont;
    text.text = GameDataManager.SystemText.SearchTextString(_text_id, _sub_id);
    text.color = new Color32(28, 28, 28, 255);
    object_text.transform.localPosition = new Vector3( 88.0f, -103.0f, -10.0f );
    object_text.transform.localScale    = new Vector3(23.0f, 23.0f, 1.0f);
  }
 }

 /// <summary>
 ///  髪型作成
 /// </summary>
 public void CreateHair( GDSCharaMake.PartsInfo _parts, int _no, bool _is_check = false )
 {
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  MergeCtx = TextureUIHelper.LoadRequestTextureFromCharaMakeParts( _parts );
  // The icon comes from a texture request for _parts rather than from an atlas, which is why
  // OnDestroy must release it.
  IconSprite = TextureUIHelper.CreateRequestNGUIObject( MergeCtx, "Icon", gameObject, Vector3.zero, null, true );
  if ( !_is_check )
  {
   IconSprite.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;
  }
  else
  {
   IconSprite.transform.localPosition = IconOffset3;
  }
  IconSprite.gameObject.layer = gameObject.layer;

  // 10
  GameObject object_01 = MenuLayoutParts.CreateChild( "10", gameObject, gameObject.layer );
  // The number is drawn as two sprites, tens then ones. _no = 7 gives "cm_0" and "cm_7"; 42 gives
  // "cm_4" and "cm_2".
  MenuLayoutParts.CreateSprite( object_01, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "cm_" + (_no / 10).ToString("d1"), 3 );
  if ( !_is_check )
  {
   object_01.transform.localPosition = NoOffset;
  }
  else
  {
   object_01.transform.localPosition = NoOffset3;
  }

  // 01
  GameObject object_02 = MenuLayoutParts.CreateChild( "01", gameObject, gameObject.layer );
  MenuLayoutParts.CreateSprite( object_02, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "cm_" + (_no % 10).ToString("d1"), 3 );
  if ( !_is_check )
  {
   object_02.transform.localPosition = NoOffset2;
  }
  else
  {
   object_02.transform.localPosition = NoOffset4;
  }

  // The plus badge appears only when the part carries a nonzero item id and the tile is not in
  // check mode.
  if (_parts.m_item_id != 0 && !_is_check)
  {
    // Plus
    GameObject object_plus = MenuLayoutParts.CreateChild("Plus", gameObject, gameObject.layer);
    MenuLayoutParts.CreateSprite(object_plus, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "ico_plus_itm", 3);
    object_plus.transform.localPosition = PlusOffset;
  }
 }

 /// <summary>
 ///  プリセット作成
 /// </summary>
 public void CreatePreset( string _text_id )
 {
  // テキスト
  GameObject object_text = MenuLayoutParts.CreateChild( "Text", gameObject, gameObject.layer );
  UILabelGradation text = object_text.AddComponent<UILabelGradation>();
  text.pivot    = UIWidget.Pivot.Bottom;
  text.font     = CharaMakeFont;
  text.text     = GameDataManager.SystemText.SearchTextString( _text_id );
  text.color    = new Color32( 28, 28, 28, 255 );
  // A preset tile has only a label, set larger (30) and higher (-69) than the 23-scale labels at
  // -103 on the other tiles.
  object_text.transform.localPosition = new Vector3( 88.0f, -69.0f, -10.0f );
  object_text.transform.localScale    = new Vector3( 30.0f, 30.0f, 1.0f );
 }

 /// <summary>
 ///  顔型作成
 /// </summary>
 public void CreateFace( GDSCharaMake.PartsInfo _parts, string _text_id, int _sub_id = 0 )
 {
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  MergeCtx = TextureUIHelper.LoadRequestTextureFromCharaMakeParts( _parts );
  // The icon is given a fixed 116 by 80 scale and placed 13 units above the usual icon spot, at
  // (88, -39, -1).
  IconSprite = TextureUIHelper.CreateRequestNGUIObject( MergeCtx, "Icon", gameObject, Vector3.zero, null, false );
  IconSprite.transform.localPosition = new Vector3( half_size.x, -half_size.y + 13.0f, -1.0f ) + IconOffset;
  IconSprite.transform.localScale    = new Vector3( 116.0f, 80.0f, 1.0f );
  IconSprite.gameObject.layer        = gameObject.layer;

  // テキスト
  GameObject object_text = MenuLayoutParts.CreateChild( "Text", gameObject, gameObject.layer );
  UILabelGradation text = object_text.AddComponent<UILabelGradation>();
  text.pivot    = UIWidget.Pivot.Bottom;
  text.font     = CharaMakeFont;
  text.text     = GameDataManager.SystemText.SearchTextString( _text_id, _sub_id );
  text.color    = new Color32( 28, 28, 28, 255 );
  object_text.transform.localPosition = new Vector3( 88.0f, -103.0f, -10.0f );
  object_text.transform.localScale    = new Vector3( 23.0f, 23.0f, 1.0f );
 }

 /// <summary>
 ///  顔パーツ作成
 /// </summary>
 public void CreateFaceParts( GDSCharaMake.PartsInfo _parts, int _no, bool _is_check = false )
 {
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  MergeCtx = TextureUIHelper.LoadRequestTextureFromCharaMakeParts( _parts );
  IconSprite = TextureUIHelper.CreateRequestNGUIObject( MergeCtx, "Icon", gameObject, Vector3.zero, null, true );
  if ( !_is_check )
  {
   IconSprite.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;
  }
  else
  {
   IconSprite.transform.localPosition = IconOffset3;
  }
  IconSprite.gameObject.layer    = gameObject.layer;

  // A negative _no skips both digit sprites, leaving only the icon and any badge.
  if ( _no >= 0 )
  {
   // 10
   GameObject object_02 = MenuLayoutParts.CreateChild( "10", gameObject, gameObject.layer );
   MenuLayoutParts.CreateSprite( object_02, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "cm_" + (_no / 10).ToString("d1"), 3 );
   if ( !_is_check )
   {
    object_02.transform.localPosition = NoOffset;
   }
   else
   {
    object_02.transform.localPosition = NoOffset3;
   }

   // 01
   GameObject object_01 = MenuLayoutParts.CreateChild( "01", gameObject, gameObject.layer );
   MenuLayoutParts.CreateSprite( object_01, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "cm_" + (_no % 10).ToString("d1"), 3 );
   if ( !_is_check )
   {
    object_01.transform.localPosition = NoOffset2;
   }
   else
   {
    object_01.transform.localPosition = NoOffset4;
   }
  }

  // The badge is left out in check mode, as in CreateHair.
  if ( _parts.m_item_id != 0 && !_is_check )
  {
   // Plus
   GameObject object_plus = MenuLayoutParts.CreateChild( "Plus", gameObject, gameObject.layer );
   MenuLayoutParts.CreateSprite( object_plus, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "ico_plus_itm", 3 );
   object_plus.transform.localPosition = PlusOffset;
  }
 }

 /// <summary>
 ///  色作成
 /// </summary>
 public void CreateColor( GDSCharaMake.ColorInfo.ColorData _color, string[] _sprite_list, string _text_id )
 {
  // With no colour, a centred "cm_none" label at (88, -50) takes the place of the swatch.
  if ( _color.IsColorNone == true )
  {
   // テキスト
   GameObject object_None = MenuLayoutParts.CreateChild( "None", gameObject, gameObject.layer );
   UILabelGradation label = object_None.AddComponent<UILabelGradation>();
   label.pivot    = UIWidget.Pivot.Center;
   label.font     = CharaMakeFont;
   label.text     = GameDataManager.SystemText.SearchTextString( "cm_none" );

   label.color    = new Color32( 28, 28, 28, 255 );
   object_None.transform.localPosition = new Vector3( 88.0f, -50.0f, -10.0f );
   object_None.transform.localScale    = new Vector3( 30.0f, 30.0f, 1.0f );
  }
  else
  {
   // 色背景
   GameObject object_color_bg = MenuLayoutParts.CreateChild( "ColorBg", gameObject, gameObject.layer );
   // The tinted background and its frame share the same top-left position at (24, 0, -1). The
   // frame's sprite order is 2, one above the background's 1.
   object_color_bg.transform.localPosition = new Vector3( 24.0f, 0.0f, -1.0f );
   UISprite color_bg = MenuLayoutParts.CreateSprite( object_color_bg, CharaMakePartsAtlas, UIWidget.Pivot.TopLeft, _sprite_list[0], 1 );
   // The background sprite takes its colour from the data, so _sprite_list[0] is expected to be a
   // tintable shape. _sprite_list needs at least two entries.
   color_bg.color = _color.m_color;

   // 色枠
   GameObject object_color_frame = MenuLayoutParts.CreateChild( "ColorFrame", gameObject, gameObject.layer );
   object_color_frame.transform.localPosition = new Vector3( 24.0f, 0.0f, -1.0f );
   MenuLayoutParts.CreateSprite( object_color_frame, CharaMakePartsAtlas, UIWidget.Pivot.TopLeft, _sprite_list[1], 2 );
  }

  // テキスト
  GameObject object_text = MenuLayoutParts.CreateChild( "Text", gameObject, gameObject.layer );
  UILabelGradation text = object_text.AddComponent<UILabelGradation>();
  text.pivot    = UIWidget.Pivot.Bottom;
  text.font     = CharaMakeFont;
  text.text     = GameDataManager.SystemText.SearchTextString( _text_id );
  text.color    = new Color32( 28, 28, 28, 255 );
  object_text.transform.localPosition = new Vector3( 88.0f, -103.0f, -10.0f );
  object_text.transform.localScale    = new Vector3(23.0f, 23.0f, 1.0f);

  // Unlike CreateColorParts, this badge check ignores any check mode, since this method has no
  // _is_check parameter.
  if ( _color.m_item_id != 0 )
  {
   //　Plus
   GameObject object_plus = MenuLayoutParts.CreateChild( "Plus", gameObject, gameObject.layer );
   MenuLayoutParts.CreateSprite( object_plus, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "ico_plus_itm", 3 );
   object_plus.transform.localPosition = PlusOffset;
  }
 }

 /// <summary>
 ///  色作成
 /// </summary>
 public void CreateColorParts( GDSCharaMake.ColorInfo.ColorData _color, string[] _sprite_list, bool _is_check = false )
 {
  // wondow の大きさを変更 直接 collider に触れないのでここでいろいろとやる
  if ( WindowSprite != null )
  {
   // Shrinks the tile to 134 wide. The collider is resized the same way so clicks match the
   // narrower window.
   WindowSprite.transform.localScale    = SmallWindowSize;

   BoxCollider collider = ImageButton.collider as BoxCollider;
   // Scaling (67, 54, 0.5) by (1, -1, 1) gives the centre (67, -54, 0.5). The size becomes (134,
   // 108, 1).
   collider.center = Vector3.Scale( WindowSprite.transform.localScale * 0.5f, new Vector3( 1.0f, -1.0f, 1.0f ) );
   collider.size   = WindowSprite.transform.localScale;
  }

  // All placement below uses the small window's centre (67, -54), even when WindowSprite was null
  // and the tile was not resized.
  Vector2 half_size = SmallWindowSize * 0.5f;

  // 色作成       
  if ( _color.IsColorNone == true )
  {
   // テキスト
   GameObject object_None = MenuLayoutParts.CreateChild( "None", gameObject, gameObject.layer );
   UILabelGradation label = object_None.AddComponent<UILabelGradation>();
   label.pivot    = UIWidget.Pivot.Center;
   label.font     = CharaMakeFont;
   label.text     = GameDataManager.SystemText.SearchTextString( "cm_none" );

   label.color    = new Color32( 28, 28, 28, 255 );
   if ( !_is_check )
   {
    // The none label is centred on the small tile at (67, -54, -10). In check mode it goes to (0,
    // 0, -11).
    object_None.transform.localPosition = new Vector3( half_size.x, -half_size.y, -10.0f );
   }
   else
   {
    object_None.transform.localPosition = new Vector3( 0.0f, 0.0f, -10.0f ) + IconOffset3;
   }
   object_None.transform.localScale = new Vector3( 30.0f, 30.0f, 1.0f );
  }
  else
  {
   // 色背景
   GameObject object_color_bg = MenuLayoutParts.CreateChild( "ColorBg", gameObject, gameObject.layer );
   UISprite color_bg = MenuLayoutParts.CreateSprite( object_color_bg, CharaMakePartsAtlas, UIWidget.Pivot.Center, _sprite_list[0], 1 );
   if ( !_is_check )
   {
    // The swatch and frame use centre pivots, so both land at (65, -52, -1) on the small tile, or
    // together at IconOffset3 in check mode.
    object_color_bg.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;
   }
   else
   {
    object_color_bg.transform.localPosition = IconOffset3;
   }
   color_bg.color = _color.m_color;

   // 色枠
   GameObject object_color_frame = MenuLayoutParts.CreateChild( "ColorFrame", gameObject, gameObject.layer );
   MenuLayoutParts.CreateSprite( object_color_frame, CharaMakePartsAtlas, UIWidget.Pivot.Center, _sprite_list[1], 2 );
   if ( !_is_check )
   {
    object_color_frame.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;
   }
   else
   {
    object_color_frame.transform.localPosition = IconOffset3;
   }
  }

  if ( _color.m_item_id != 0 && !_is_check )
  {
   // Plus
   GameObject object_plus = MenuLayoutParts.CreateChild( "Plus", gameObject, gameObject.layer );
   MenuLayoutParts.CreateSprite( object_plus, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "ico_plus_itm", 3 );
   // The badge uses PlusOffset2 because PlusOffset would fall outside the 134-wide window.
   object_plus.transform.localPosition = PlusOffset2;
  }
 }

 /// <summary>
 ///  声作成
 /// </summary>
 public void CreateVoice( int _no, bool _is_check = false )
 {
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  GameObject object_icon = MenuLayoutParts.CreateChild( "Icon", gameObject, gameObject.layer );
  // Every voice tile shows the same "voice01" icon; only the two digits from _no tell them apart.
  IconSprite = MenuLayoutParts.CreateSprite( object_icon, CharaMakePartsAtlas, UIWidget.Pivot.Center, "voice01", 1 );
  if ( !_is_check )
  {
   IconSprite.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;
  }
  else
  {
   IconSprite.transform.localPosition = IconOffset3;
  }
  IconSprite.gameObject.layer = gameObject.layer;

  // 10
  GameObject object_01 = MenuLayoutParts.CreateChild( "10", gameObject, gameObject.layer );
  // Same digit rule as CreateHair: _no = 12 gives "cm_1" and "cm_2". There is no plus badge here.
  MenuLayoutParts.CreateSprite( object_01, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "cm_" + ( _no / 10 ).ToString("d1"), 3 );
  if ( !_is_check )
  {
   object_01.transform.localPosition = NoOffset;
  }
  else
  {
   object_01.transform.localPosition = NoOffset3;
  }

  // 01
  GameObject object_02 = MenuLayoutParts.CreateChild( "01", gameObject, gameObject.layer );
  MenuLayoutParts.CreateSprite( object_02, CharaMakeAtlas, UIWidget.Pivot.TopLeft, "cm_" + ( _no % 10 ).ToString( "d1" ), 3 );
  if ( !_is_check )
  {
   object_02.transform.localPosition = NoOffset2;
  }
  else
  {
   object_02.transform.localPosition = NoOffset4;
  }
 }

 /// <summary>
 ///  職業作成
 /// </summary>
 public void CreateJob( string _sprite_name, string _job_name )
 {
  //  アイコン
  GameObject object_icon = MenuLayoutParts.CreateChild("Icon", gameObject, gameObject.layer);
  IconSprite = MenuLayoutParts.CreateSprite(object_icon, CharaMakePartsAtlas, UIWidget.Pivot.TopLeft, _sprite_name, 1);
  // The icon is top-left pivoted at (24, 0, -1), the same spot CreateColor uses for its swatch.
  object_icon.transform.localPosition = new Vector3(24.0f, 0.0f, -1.0f);

  // テキスト
  GameObject object_text = MenuLayoutParts.CreateChild("Text", gameObject, gameObject.layer);
  UILabelGradation text = object_text.AddComponent<UILabelGradation>();
  text.pivot = UIWidget.Pivot.Bottom;
  text.font = CharaMakeFont;
  // The job name is shown as given, with no text table lookup.
  text.text = _job_name;
  text.color = new Color32(28, 28, 28, 255);
  object_text.transform.localPosition = new Vector3(88.0f, -103.0f, -10.0f);
  object_text.transform.localScale = new Vector3(23.0f, 23.0f, 1.0f);
 }

 /// <summary>
 ///  騎獣作成
 /// </summary>
 public void CreateRide( uint _item_id, string _ride_name )
 {
  Vector2 half_size    = NormalWindowSize * 0.5f;

  // アイコン
  MergeCtx = ( _item_id != 0 ) ? TextureUIHelper.LoadRequestTextureFromRideItem( _item_id ) : TextureUIHelper.LoadRequestTexture( "Menu/Icon/itm999999999.png" );
  // An item id of 0 requests the fixed path texture instead of a ride item icon. Either way
  // MergeCtx is set, so OnDestroy will release by Id.
  IconSprite = TextureUIHelper.CreateRequestNGUIObject( MergeCtx, "Icon", gameObject, Vector3.zero, null, false );
  // Places a 78 by 78 icon at (90, -54 + 11, -1) + (-2, 2, 0) = (88, -41, -1).
  IconSprite.transform.localPosition = new Vector3( half_size.x, -half_size.y + 11.0f, -1.0f ) + IconOffset;
  IconSprite.transform.localScale    = new Vector3( 78.0f, 78.0f, 1.0f );
  IconSprite.gameObject.layer        = gameObject.layer;

  // テキスト
  GameObject object_text = MenuLayoutParts.CreateChild("Text", gameObject, gameObject.layer);
  UILabelGradation text = object_text.AddComponent<UILabelGradation>();
  text.pivot = UIWidget.Pivot.Bottom;
  text.font = CharaMakeFont;
  text.text = _ride_name;
  text.color = new Color32(28, 28, 28, 255);
  object_text.transform.localPosition = new Vector3(88.0f, -103.0f, -10.0f);
  object_text.transform.localScale = new Vector3(23.0f, 23.0f, 1.0f);
 }

 /// <summary>
 ///  ムーブ作成
 /// </summary>
 public void CreateMove( string _sprite_name, string _text_id )
 {
  // wondow の大きさを変更 直接 collider に触れないのでここでいろいろとやる
  if ( WindowSprite != null )
  {
   WindowSprite.transform.localScale    = SmallWindowSize;

   BoxCollider collider = ImageButton.collider as BoxCollider;
   collider.center = Vector3.Scale( WindowSprite.transform.localScale * 0.5f, new Vector3( 1.0f, -1.0f, 1.0f ) );
   collider.size   = WindowSprite.transform.localScale;
  }

  // アイコン
  GameObject object_icon = MenuLayoutParts.CreateChild( "Icon", gameObject, gameObject.layer );
  IconSprite = MenuLayoutParts.CreateSprite( object_icon, CharaMakePartsAtlas, UIWidget.Pivot.TopLeft, _sprite_name, 1 );
  // The icon has a top-left pivot, so its half scale is subtracted to centre it. A 64 by 64 sprite
  // gives (67 - 32, 54 - 32) = (35, 22), then (33, -20, -1) after IconOffset.
  Vector2 half_size = ( SmallWindowSize * 0.5f - IconSprite.transform.localScale * 0.5f );
  object_icon.transform.localPosition = new Vector3( half_size.x, -half_size.y, -1.0f ) + IconOffset;;

  // Clears the click and drag method names set by CreateButton and routes only a press to
  // "OnMoveButtonPress". This needs CreateButton to have run, since CommonButton is not
  // null-checked.
  CommonButton.MethodName     = string.Empty;
  CommonButton.PressMethodName= "OnMoveButtonPress";
  CommonButton.DragMethodName = string.Empty;

  // テキスト
  GameObject object_text = MenuLayoutParts.CreateChild( "Text", gameObject, gameObject.layer );
  UILabelGradation text = object_text.AddComponent<UILabelGradation>();
  text.pivot    = UIWidget.Pivot.Bottom;
  text.font     = CharaMakeFont;
  text.text     = GameDataManager.SystemText.SearchTextString( _text_id );
  text.color    = new Color32( 28, 28, 28, 255 );
  // x 66 centres the label on the 134-wide small window instead of the normal 88.
  object_text.transform.localPosition = new Vector3( 66.0f, -103.0f, -10.0f );
  object_text.transform.localScale    = new Vector3( 23.0f, 23.0f, 1.0f );
 }

 /// <summary>
 ///  現在選択（有効化）設定
 /// </summary>
 public void SetCurrentActive( bool _is_active )
 {
  // Selection swaps both the normal and hover window sprites and shows or hides the check icon. It
  // assumes CreateButton has run, since these members are not null-checked.
  if ( _is_active )
  {
   m_image_button.normalSprite = "cm_sel_on";
   m_image_button.hoverSprite  = "cm_sel_on";
   m_check_sprite.enabled      = true;
  }
  else
  {
   m_image_button.normalSprite = "cm_sel_off";
   m_image_button.hoverSprite  = "cm_sel_off";
   m_check_sprite.enabled      = false;
  }
  // Copies the new normal sprite name onto the button's target sprite so the window shows the new
  // state right away.
  m_image_button.target.spriteName = m_image_button.normalSprite;
 }

}
