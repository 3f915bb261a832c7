/*
 * Builds the field map's visual pieces: clickable name plates for map points, map and NPC icons,
 * point effects, and the road and route lines. It also pushes each point's visited state to its
 * button. CreateFieldObjectInfo handles one field object by calling CreateMapObjIcon,
 * CreateNPCIcon and CreateNamePlate. It registers each plate in m_name_plate_hash_list under the
 * point name plus "_np", so a point gets at most one plate. Route drawing joins a chain of
 * FieldButtons into one smoothed polyline and builds body and arrow-head Liners with additive
 * blinking copies. AnimDrawingRouteLine then reveals the line while a pen sprite follows it,
 * keeping progress in m_route_anim_rat so a restarted animation resumes where it stopped.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

//============================================================================
// ダークゾーンマップスクリプトクラス
//============================================================================

/// <summary>
/// ダークゾーンマップスクリプトクラス
/// </summary>
public partial class FieldScript : MenuManagerBase
{
	/// <summary>
	/// ネームプレートを作成します。
	/// </summary>
	private GameObject CreateNamePlate( string _point_name, GDSFieldConfig.Place _place, string _text, Vector2 _pos, Vector3 _offset, PlayDataManager.QuestDestinationInfo _quest_dest )
	{
		//オブジェクト作成
		string name = _point_name + "_np";
		// Two objects get the same name: sprite_parent under the name-plate panel holds the
		// visible window, while obj under the map center null carries the position and the
		// FieldNamePlate component. Only obj is returned; sprite_parent is handed to the plate as
		// SpriteParent and SyncToTrans.
		GameObject sprite_parent = MenuLayoutParts.CreateChild( name, m_NamePlatePanel.gameObject, m_NamePlatePanel.gameObject.layer );
		GameObject obj = MenuLayoutParts.CreateChild( name, m_MapCenterNull, m_MapCenterNull.layer );
		if( obj == null ) return null;
		MenuCommonObject common_obj = obj.AddComponent<MenuCommonObject>();
		// The 2D point position gets z = 0 and then adds the shared plate offset and this object's
		// own offset. For example, pos (100, 50), m_NamePlateOffset (0, 20, 0) and _offset (5, 0,
		// 0) give (105, 70, 0).
		common_obj.Position = new Vector3( _pos.x, _pos.y, 0.0f ) + m_NamePlateOffset + _offset;

		//ネームプレートトゥイーン作成
		GameObject tween_obj = MenuLayoutParts.CreateChild( "Tween", obj, obj.layer );
		if( tween_obj == null ) return null;
		// Each plate's Tween child follows the one shared m_NamePlateTween, so all plates move
		// together.
		SyncTransform sync_from_trans = tween_obj.AddComponent<SyncTransform>();
		sync_from_trans.SyncPosition = m_NamePlateTween.transform;// 座標２は複製へ
		
		//窓作成
		GameObject window = MenuLayoutParts.CreateChild( "Window", sprite_parent, sprite_parent.layer );
		if( window == null ) return null;
		// The 0.8 window scale matches the Null object created under sprite_parent near the end.
		window.transform.localScale = new Vector3( 0.8f, 0.8f, 1.0f );


		//エリア「ノーマル」「スペシャル」のネームプレートスプライト
		UISprite window_sprite;
		{
			//スプライトのオブジェクト作成
			GameObject sprite_obj = MenuLayoutParts.CreateChild( "Sprite", window, window.layer );
			if( sprite_obj == null ) return null;
			window_sprite = sprite_obj.AddComponent<UISprite>();
			window_sprite.atlas = m_FieldAtlas;
			// Only a place reporting IsCheckNew gets the "namebg_new" background; a null place
			// always gets the plain one. The same check decides the new-place effect at the end.
			if( _place != null && _place.IsCheckNew() )	window_sprite.spriteName = "namebg_new";
			else										window_sprite.spriteName = "namebg";
			window_sprite.pivot = UIWidget.Pivot.Center;
			window_sprite.depth = 0;
			// Sliced, so the background can be stretched to the label width computed below.
			window_sprite.type = UIBasicSprite.Type.Sliced;
			window_sprite.MakePixelPerfect();
			// The collider size is in the sprite's local units, so after the sprite is rescaled it
			// covers 1.1 times the window width and 1.5 times its height.
			BoxCollider col = sprite_obj.AddComponent<BoxCollider>();
			col.size = new Vector3( 1.1f, 1.5f, 1.0f );
			// Clicks, presses and drags are routed by method name to OnNamePlateClick,
			// OnNamePlatePress and OnNamePlateDrag on this script's game object, gated by the
			// FieldPoint menu mask.
			MenuCommonButton menu_common_button = sprite_obj.AddComponent<MenuCommonButton>();
			menu_common_button.Object = this.gameObject;
			menu_common_button.MethodName = "OnNamePlateClick";
			menu_common_button.PressMethodName = "OnNamePlatePress";
			menu_common_button.DragMethodName = "OnNamePlateDrag";
			menu_common_button.MenuMask = new MenuStateCtrl.MenuMask []
			{
				MenuStateCtrl.MenuMask.FieldPoint,
			};
			menu_common_button.EventType = MenuStatusEvent.EventType.Ctrl;
		}

		//エリア_「ノーマル」「スペシャル」の見切れスプライト
		UISprite arrow_sprite;
		{
			//スプライトのオブジェクト作成
			GameObject arrow_sprite_obj = MenuLayoutParts.CreateChild( "ArrowSprite", window, window.layer );
			if( arrow_sprite_obj == null ) return null;
			arrow_sprite = arrow_sprite_obj.AddComponent<UISprite>();
			arrow_sprite.atlas = m_FieldAtlas;
			arrow_sprite.spriteName = "namebg_direct";
			arrow_sprite.pivot = UIWidget.Pivot.Center;
			arrow_sprite.depth = 1;
			arrow_sprite.type = UIBasicSprite.Type.Simple;
			arrow_sprite.MakePixelPerfect();
			// The arrow sits 30 units below the window center at depth 1, so it draws over the
			// depth-0 background.
			arrow_sprite.transform.localPosition = new Vector3( 0.0f, -30.0f, 0.0f );
		}

		//ネームプレートスクリプト追加
		FieldNamePlate field_name_plate = obj.AddComponent<FieldNamePlate>();

		//エリア「ノーマル」「スペシャル」のネームプレートのテキスト生成
		GameObject name_label_obj = MenuLayoutParts.CreateChild( "Name", window, window.layer );
		if( name_label_obj == null ) return null;
		UILabel name_label = name_label_obj.AddComponent<UILabel>();
		name_label.font = m_NamePlateFont;
		name_label.text = _text;
		name_label.pivot = UIWidget.Pivot.Center;
		name_label.color = Color.black;
		name_label.depth = 0;
		// The label is shifted 23 units right to leave space for the map icon. If no map type is
		// found, x is reset to 0 further down.
		name_label_obj.transform.localPosition = new Vector3( 23.0f, -5.0f, -1.0f );
		// The label is scaled to the font size while it is measured; right after measuring it is
		// set to a fixed 25.
		name_label_obj.transform.localScale = new Vector3( m_NamePlateFont.size, m_NamePlateFont.size, 1.0f );

		//サイズ調整
		Vector2 sprite_size = Common.UI.CalcLabelSize( name_label ) * (float)name_label.font.size / 25.0f;
		name_label_obj.transform.localScale = new Vector3( 25.0f, 25.0f, 1.0f );
		// Width is the text width plus 25 units of padding; height comes from the atlas sprite's
		// outer rect, so every plate has the same height.
		Vector2 window_size = new Vector2( sprite_size.x + 25.0f, window_sprite.GetAtlasSprite().outer.height );
		// With sprite_size.x 160 and an outer height of 40, window_size is (185, 40) and the
		// background is scaled to 185 + 40 * 1.2 = 233 by 40.
		window_sprite.transform.localScale = new Vector3( window_size.x + window_size.y * 1.2f, window_size.y, window_sprite.transform.localScale.z );

		//ネームプレートスクリプトにデータを追加
		field_name_plate.Id = _point_name;
		field_name_plate.SpriteParent = sprite_parent;
		// Without a place, MapId is 0.
		field_name_plate.MapId = (_place != null) ? _place.map_id : 0;
		field_name_plate.Atlas = m_FieldAtlas;
		field_name_plate.Font = m_NamePlateFont;
		field_name_plate.Window = window;
		field_name_plate.WindowSprite = window_sprite;
		field_name_plate.WindowArrow = arrow_sprite;
		field_name_plate.Text = name_label;
		// The tween child that follows the shared tween is the source transform.
		field_name_plate.SyncFromTrans = tween_obj.transform;
		field_name_plate.SyncToTrans = sprite_parent.transform;	// プレート常時移動の親用ヌルはこっち

		//エリア「ノーマル」「スペシャル」
		{
			// Half the background width pins icons near its left edge. With a width of 233, the
			// icon x offset is -116.5 + 2 + 25 = -89.5.
			float center_posision_add_pix = window_sprite.transform.localScale.x * 0.5f;

			//エリア「ノーマル・ダンジョン」ネームプレートマークスプライト作成
			GDSMapConfig.MAP_TYPE map_type = GetMapType( _place );
			// -1 is the sentinel GetMapType returns when there is no place or no resolvable map.
			if( map_type != (GDSMapConfig.MAP_TYPE)(-1) )
			{
				// DUNGEON and STORY_HAUNT both get the "dungeon" icon; every other map type gets
				// "town".
				bool is_dungeon = ( map_type == GDSMapConfig.MAP_TYPE.DUNGEON || map_type == GDSMapConfig.MAP_TYPE.STORY_HAUNT );

				GameObject image_obj = MenuLayoutParts.CreateChild( "Icon", window, window.layer );
				if( image_obj == null ) return null;

				// アトラスにおいた先のスプライト名に直接名前を指定して参照する
				string icon_sprite_name = ( is_dungeon ) ? "dungeon" : "town";
				{
					// Bottom pivot, depth 3, so the icon draws above both the background and the
					// arrow.
					var sprite = MenuLayoutParts.CreateSprite(image_obj, m_FieldAtlas, UIWidget.Pivot.Bottom, icon_sprite_name, 3);
					var icon = image_obj.AddComponent<MenuCommonObject>();
					icon.Scale = new Vector3(50.0f, 50.0f, 1.0f);
					icon.OffsetPosition = new Vector3(-center_posision_add_pix + 2.0f + 25, -23.0f);
					icon.OffsetScale = new Vector3(1.0f, 1.0f, 1.0f);
					field_name_plate.Icon = sprite;
				}


				//「ノーマル」で続けるダンジョンIDがセットされているエリアにのみ、帰還スプライトを作成
				if( _place != null && PlayDataManager.DungeonStatus.ContinueDungeonId != 0 && _place.IsContainMapId( PlayDataManager.DungeonStatus.ContinueDungeonId ) )
				{
					// The return icon appears only when a continue-dungeon id is set (non-zero)
					// and this place contains that map id. It uses the color-add atlas at depth 4,
					// one unit lower and 10 units nearer in z than the map icon, so it overlays
					// it.
					GameObject return_icon_parent = MenuLayoutParts.CreateChild( "Return", window, window.layer );
					var return_sprite = MenuLayoutParts.CreateSprite(return_icon_parent, m_FieldColorAddAtlas, UIWidget.Pivot.Bottom, "icon_return", 4);
					var return_icon = return_icon_parent.AddComponent<MenuCommonObject>();
					return_icon.Scale = new Vector3(50.0f, 50.0f, 1.0f);
					return_icon.OffsetPosition = new Vector3(-center_posision_add_pix + 2.0f + 25, -24.0f, -10.0f);
					return_icon.OffsetScale = new Vector3(1.0f, 1.0f, 1.0f);
					field_name_plate.ReturnIcon = return_sprite;
					// The color is read on each call from m_TweenReturnIcon's local position, with
					// xyz as rgb and alpha fixed at 1. Animating that tween's position animates
					// the icon color.
					field_name_plate.ReturnIconColor = () =>
					{
						Vector3 pos = m_TweenReturnIcon.transform.localPosition;
						return new Color(pos.x, pos.y, pos.z, 1.0f);
					};
				}
			}
			else
			{
				// Without a map type there is no icon, so the label is centered horizontally.
				name_label.transform.localPosition = new Vector3( 0.0f, name_label.transform.localPosition.y, name_label.transform.localPosition.z );
			}
		}

		//各エリアをくっつける
		GameObject null_obj = MenuLayoutParts.CreateChild( "Null", sprite_parent, sprite_parent.layer );
		// Uses the same 0.8 scale as the window and is handed to the plate as Null.
		null_obj.transform.localScale = new Vector3( 0.8f, 0.8f, 1.0f );
		field_name_plate.Null = null_obj;

		//クエスト情報を反映
		if( _quest_dest != null )
		{
			// Quest information is applied only when a destination is given, after all plate
			// references above have been assigned.
			field_name_plate.UpdateQuest( _quest_dest );
		}

		//新しい場所のエフェクト
		if( _place != null && _place.IsCheckNew() )
		{
			// The effect is sized from window_size, which is computed before the window scale.
			CreateNamePlateEffect( window, window_size, field_name_plate );
		}

		// The object is returned, not sprite_parent; callers read FieldNamePlate from it.
		return obj;
	}

	/// <summary>
	/// エリアのマップ種別を取得します
	/// </summary>
	/// <param name="_place">エリア情報</param>
	/// <returns>マップ種別</returns>
	GDSMapConfig.MAP_TYPE GetMapType( GDSFieldConfig.Place _place )
	{
		if( _place == null ) return (GDSMapConfig.MAP_TYPE)( -1 );
		// A direct map_id takes precedence over the ref_map_id list.
		if( _place.map_id != 0 ) return GDSMapConfig.GetMapType( _place.map_id );


		//エリアが格納しているリストから、有効なマップIDを一つ検索・取得
		foreach( uint map_id in _place.ref_map_id )
		{
			// Zero ids are skipped, and the first id with an existing MapBase decides the type.
			// For example, with ref_map_id {0, 15, 20} where only 20 is found, the type of map 20
			// is returned.
			if( map_id == 0 ) continue;
			GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase( map_id );
			if( map != null )	return GDSMapConfig.GetMapType( map_id );
		}
		return (GDSMapConfig.MAP_TYPE)( -1 );
	}

	/// <summary>
	/// ネームプレートのエフェクトを作成
	/// </summary>
	void CreateNamePlateEffect( GameObject _window_object, Vector2 _window_size, FieldNamePlate _name_plate )
	{
		// The effect is created at the origin with zero scale; its real scale is set after
		// parenting.
		var effect = EffectManager.CreateGameObject( EFF_PICK_ITEM_ICON, Vector3.zero, Quaternion.identity, Vector3.zero );
		if( effect != null )
		{
			// Every transform, the root included, is moved to the window's layer so the effect
			// renders with the window.
			Transform[] trans_array = effect.GetComponentsInChildren<Transform>();
			foreach( var trans in trans_array )
			{
				trans.gameObject.layer = _window_object.layer;
			}
			effect.transform.parent = _window_object.transform;
			// A z of -100 places the effect in front of the window.
			effect.transform.localPosition = new Vector3( 0, 0, -100 );
			// window_size converts to a Vector3 with z = 0, so the z scale is 0. For example,
			// (185, 40) gives a scale of (444, 80, 0).
			effect.transform.localScale = Vector3.Scale( _window_size, new Vector3( 2.4f, 2.0f, 1.0f ) );
			// Stores the first ParticleSystem found among the children.
			_name_plate.NewEffect = effect.GetComponentInChildren<ParticleSystem>();
		}
	}

	/// <summary>
	/// 画像オブジェクトを作成します。
	/// </summary>
	private GameObject CreateImageObject<Type>( GameObject _parent_object, string _name, UIAtlas _atlas, string _sprite_name ) where Type : UISprite
	{
		//オブジェクト作成
		GameObject obj = MenuLayoutParts.CreateChild( _name, _parent_object, _parent_object.layer );
		if( obj == null ) return null;
		// The sprite type is a generic UISprite subtype; the method returns the game object, not
		// the component.
		Type obj_sprite = obj.AddComponent<Type>();
		if( obj_sprite == null ) return null;
		obj_sprite.enabled = true;
		obj_sprite.atlas = _atlas;
		obj_sprite.spriteName = _sprite_name;
		obj_sprite.pivot = UIWidget.Pivot.Center;
		obj_sprite.depth = 0;
		obj_sprite.MakePixelPerfect();
		return obj;
	}

	/// <summary>
	/// フィールドオブジェクトを作成します。（マップアイコン、キャラクターモデル、ネームプレート）
	/// </summary>
	private FieldObjectInfo CreateFieldObjectInfo(
		GDSFieldConfig.FieldObject _fo,
		PlayDataManager.QuestDestinationInfo _quest_dest_info,
		ref List<FieldMapIcon> _map_obj_icon_list,
		ref List<FieldNpcIcon> _npc_obj_list )
	{
		// Collects each created piece; any part that is skipped leaves its field unset.
		FieldObjectInfo fo_info = new FieldObjectInfo();
		fo_info.field_obj_cfg = _fo;

		//マップアイコン作成
		string icon_name = _fo.GetIconName();
		if( !String.IsNullOrEmpty( icon_name ) )
		{
			// y is negated when converting map coordinates to icon space; the effect offset below
			// is flipped the same way.
			Vector2 fo_icon_pos = _fo.GetMapIconPos();
			GameObject obj = CreateMapObjIcon(
				m_MapIconNull,
				_fo.id,
				_fo.point_name,
				new Vector3( fo_icon_pos.x, -fo_icon_pos.y ),
				_fo.map_icon_size,
				icon_name
			);
			// The icon's FieldMapIcon is appended to the caller's list, which is passed by ref.
			_map_obj_icon_list.Add( obj.GetComponent<FieldMapIcon>() );
			fo_info.icon_obj = obj;
		}

		//NPCアイコン作成
		string model_name = _fo.GetModelName();
		if( !String.IsNullOrEmpty( model_name ) )
		{
			// The NPC parameter is stored even when the icon is not created.
			fo_info.npc_param = GameDataManager.FieldConfig.SearchNPCParam( _fo.map_model_param_id );
			GameObject obj = CreateNPCIcon( model_name, _fo.point_name, m_MapBackNull.transform, fo_info.npc_param );
			// CreateNPCIcon returns null when "FieldMoveObject" is not loaded; nothing is recorded
			// then.
			if( obj != null )
			{
				FieldNpcIcon npc_icon = obj.GetComponent<FieldNpcIcon>();
				_npc_obj_list.Add( npc_icon );
				fo_info.npc_chara_obj = obj;
			}
		}

		//ネームプレート作成
		if( !String.IsNullOrEmpty( _fo.GetName() ) && !m_name_plate_hash_list.ContainsKey( _fo.point_name + "_np" ) )
		{
			//ネームプレート作成
			GDSFieldConfig.Place field_place = GameDataManager.FieldConfig.SearchPlace( _fo.point_name );
			// A plate is built only when the object has a name and its point has no plate yet, so
			// later field objects on the same point reuse the first one.
			GDSMapPoint.Point point = GameDataManager.MapPoint.SearchPoint( _fo.point_name );
			// A missing map point places the plate at the origin.
			Vector2 pos = ( point != null ) ? point.m_pos : Vector2.zero;
			GameObject obj = CreateNamePlate(
				_fo.point_name,
				field_place,
				_fo.GetName(),
				pos,
				_fo.name_offset,
				_quest_dest_info
			);

			FieldNamePlate np = obj.GetComponent<FieldNamePlate>();
			// np.name is the game object name CreateNamePlate set, point name plus "_np", which is
			// the same key checked above.
			m_name_plate_hash_list.Add( np.name, np );
			fo_info.name_plate_obj = obj;
		}

		//エフェクト生成
		if( !String.IsNullOrEmpty( _fo.effect_id ) && EffectManager.IsLoadedResource( _fo.effect_id ) )
		{
			// Effects are created only when an id is set and its resource is already loaded.
			GameObject obj = EffectManager.CreateGameObject(
				_fo.effect_id,
				Vector3.zero,
				Quaternion.identity,
				Vector3.zero
			);
			if( obj != null )
			{
				// The name combines the effect id, "_fo" and the field object id.
				obj.name = _fo.effect_id + "_fo" + _fo.id;
				// The effect is parented beside m_MovePointNull by sharing its parent.
				obj.transform.parent = m_MovePointNull.transform.parent;
				GDSMapPoint.Point point = GameDataManager.MapPoint.SearchPoint( _fo.point_name );
				if( point != null )
				{
					// The offset y is flipped like the icon position, the effect is turned 180
					// degrees around y, and it is moved to the map icon layer. This happens only
					// when the point exists.
					obj.transform.localPosition = (Vector3)point.m_pos + Vector3.Scale( _fo.effect_offset, new Vector3( 1.0f, -1.0f, 1.0f ) );
					obj.transform.localScale = _fo.effect_scale;
					obj.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 180.0f, 0.0f ) );
					Common.Utility.ChangeLayerInChildrenAll( obj, m_MapIconNull.layer );
				}
				fo_info.eff_obj = obj;
			}
		}

		return fo_info;
	}

	/// <summary>
	/// Npcアイコンを作成します。
	/// </summary>
	private GameObject CreateNPCIcon( string _npc_name, string _point_name, Transform _parent, GDSFieldConfig.FieldNPCParam _param )
	{
		// Returns null when the "FieldMoveObject" resource is not loaded.
		if( !MenuResourceManager.IsLoadedResource( "FieldMoveObject" ) ) return null;

		//フィールドスロットの作成
		FieldMoveCharaModel fmco = MenuResourceManager.CreateGameObject<FieldMoveCharaModel>( "FieldMoveObject" );
		Common.Utility.ChangeParent( fmco.transform, _parent );
		GDSMapPoint.Point point = GameDataManager.MapPoint.SearchPoint( _point_name );
		if( point != null )
		{
			// Position and OffsetPos are both set to the point position, with a uniform scale from
			// the parameter.
			fmco.transform.localPosition = point.m_pos;
			fmco.transform.localScale = new Vector3( _param.model_scale, _param.model_scale, _param.model_scale );
			fmco.OffsetPos = point.m_pos;
			fmco.IsEnableMove = _param.is_enable_model_move;
			fmco.StandAnimeName = _param.model_std_anime_name;
			fmco.MoveAnimeName = _param.model_move_anime_name;
		}

		//アイコンスクリプトを取得
		FieldNpcIcon npc_icon = Common.Utility.AddComponentNoDuplication<FieldNpcIcon>( fmco.gameObject );
		// Falls back to the given point name when no point was found.
		npc_icon.SetupIcon( ( point != null ) ? point.m_name : _point_name, FieldNpcIcon.NPC_TYPE.EVENT_CHARA, fmco );

		//キャラクターモデルを作成
		GameObject obj = LoadNPCCharaModel(
			_npc_name,
			( GameObject _obj ) => { fmco.Setup( _obj ); } );

		// Returns fmco's game object; the model is attached through the callback that passes it to
		// fmco.Setup.
		return npc_icon.gameObject;
	}

	/// <summary>
	/// パス配列から線分を生成
	/// </summary>
	Vector3[] ConvertPointList( Vector3[] _points, int _cut_num )
	{
		if( _points.Length <= 1 )
		{
			// With zero or one point, the input array itself is returned.
			return _points;
		}

		List<Vector3> list_pos = new List<Vector3>();
		list_pos.Add( _points [0]);

		for( int i = 1; i < _points.Length; ++i )
		{
			// Inserts _cut_num points between each pair, for (n - 1) * (_cut_num + 1) + 1 points
			// in total. For example, A and B with _cut_num 2 give A, 1/3, 2/3, B.
			for( int j = 1; j <= _cut_num; ++j )
			{
				Vector3 pos = new Vector3();
				pos = Vector3.Lerp( _points [i - 1], _points [i], ( 1f / ( _cut_num + 1 ) ) * j );
				list_pos.Add( pos );
			}

			list_pos.Add( _points [i]);
		}

		return list_pos.ToArray();
	}

	/// <summary>
	/// 頂点数の指定した配列を生成
	/// </summary>
	Vector3[] ConvertPointList( Vector3[] _points, float _step_len )
	{
		if(_points.Length <= 1) {
			return _points;
		}

		List<Vector3> list_pos = new List<Vector3>();

		//全体の辺の長さを計算
		float all_length = 0f;
		for(int i = 1; i < _points.Length; ++i) {
			// Sums the segment lengths of the whole polyline.
			all_length += Vector3.Distance(_points[i -1], _points[i]);
		}

		//ループ回数算出
		int loop_num = Mathf.FloorToInt(all_length / _step_len);
		float surplus_length = all_length - (_step_len * loop_num);
		// The remainder is spread over the steps. For example, a length of 25 with step 10 gives
		// loop_num 2, surplus 5 and step 12.5: samples at 0 and 12.5, then the final point is
		// appended.
		float step_len = _step_len + surplus_length / loop_num;

		//分割点を取得
		for(int j = 0; j < loop_num; ++j) {
			float len = j * step_len;
			Vector3 pos = Vector3.zero;
			// Each sample is found by its distance along the polyline.
			if(SearchLengthPoint(_points, len, ref pos))
			{
				list_pos.Add( pos );
			}
		}

		//最終点を埋める
		list_pos.Add(_points [_points.Length - 1]);

		return list_pos.ToArray();
	}

	/// <summary>
	/// 線分の長さからその地点の座標を取得
	/// </summary>
	bool SearchLengthPoint( Vector3[] _points, float _length, ref Vector3 _pos )
	{
		float total_length = 0f;
		for(int i = 0; i < _points.Length-1; ++i) {
			float length= Vector3.Distance(_points [i],_points [i + 1]);
			// Picks the first segment whose cumulative end reaches the length. With segments of 10
			// and 10 and a length of 15, the second segment gives in_length 5 and rate 0.5.
			if(_length <= total_length + length) {
				float in_length = _length - total_length;
				float in_rate =  in_length / length;
				_pos = Vector3.Lerp(_points [i],_points [i + 1], in_rate);
				return true;
			}

			total_length += length;
		}

		return true;
	}

	/// <summary>
	/// ポイントを訪問済み（実質未訪問→訪問済みを意味する）にする
	/// </summary>
	/// <param name="_id">訪問させるポイントのID</param>
	/// <param name="_save">データを保存するか</param>
	/// <param name="_need_flush">同期保存かどうか</param>
	void SetPointVisited( string _id, bool _save = true, bool _need_flush = false )
	{
		PointState state = m_point_state_table [_id];
		// A missing state skips the display update, but saving below still runs.
		if ( state != null ) {
			//訪問済にするエリアのステートを更新（ノーマル・訪問済み　へ）
			state.m_is_visit = true;
			UpdatePointState( state );
		}

		// When saving, the current map point becomes _id and a NORMAL save runs, flushed only if
		// _need_flush is set.
		if( _save ) {
			//現在位置を更新
			PlayDataManager.PlayerData.CurMapPoint = _id;

			//各エリアのトレジャーなどの訪問フラグを保存
			PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, _need_flush );
		}
	}

	/// <summary>
	/// ポイントステートの更新
	/// </summary>
	public void UpdatePointStateAll()
	{
		// Re-applies the visited or normal look to every tracked point.
		foreach ( PointState state in m_point_state_table.Values ) {
			UpdatePointState( state );
		}
	}

	/// <summary>
	/// ポイントステートの更新
	/// </summary>
	/// <param name="_state">ポイントステート</param>
	void UpdatePointState( PointState _state )
	{
		FieldButton button = m_button_hash_list [_state.m_id];
		// Points without a button are left untouched.
		if( button == null ) {
			return;
		}
		if( _state.m_is_visit ) {
			//ステートを訪問済み表示へ
			button.SetState( FieldButton.State.Visited );
		} else {
			//ステートを通常表示へ
			button.SetState( FieldButton.State.Normal );
		}
	}

	/// <summary>
	/// Draws every line of m_map_point onto m_RoadObject, with no start point and the plain road
	/// style.
	/// </summary>
	private void CreateLineObject()
	{
		//ラインを作る
		CreateLineObject(
			m_RoadObject,
			m_map_point.Lines.Array,
			null,
			false
		);
	}

	/// <summary>
	/// Converts the line collection with CreateLineArray and then builds the mesh; _is_brite
	/// selects the arrow-body material instead of the road.
	/// </summary>
	private void CreateLineObject( GameObject _obj, GDSMapPoint.Line [] _lines, GDSMapPoint.Point _from, bool _is_brite )
	{
		// FromTo→Points型に、MapPointコレクションを変換する。
		Vector2 [][] points = CreateLineArray( _lines, _from );

		// ライン生成
		__CreateLineObject( _obj, points, _is_brite );
	}

	/// <summary>
	/// ルート線のオブジェクトを生成
	/// </summary>
	GameObject CreateRouteLineObject( FieldButton [] _buttons )
	{
		// The route line sits under m_RouteBody with an identity local transform and the same
		// layer.
		GameObject obj = new GameObject( "Line" );
		obj.transform.parent = m_RouteBody.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;
		obj.layer = m_RouteBody.layer;

		// Sized for one segment per pair of neighbouring buttons, so fewer than two buttons leaves
		// nothing to build; with exactly one the array is empty and the later index of last_points
		// goes below zero.
		Vector2 [][] points_array = new Vector2 [_buttons.Length - 1][];
		// The conversion drops z.
		Converter<Vector3, Vector2> vector3_converter = ( Vector3 x ) => { return x; };
		int arrow_idx_cnt = 0;
		float idx_distance = 0.0f;
		if( points_array != null )
		{
			//矢印になる部分以外のライン生成用座標のリスト生成
			int buttons_length = _buttons.Length - 1;
			for( int i = 0; i < buttons_length; ++i )
			{
				// Each consecutive button pair contributes its path minus the last point, so a
				// shared point is not repeated. For example, paths of 5 and 4 points give 4 + 3 =
				// 7 points.
				Vector3[] points = GetPointList( _buttons [i], _buttons [i + 1] );
				Vector2[] casted_points = Array.ConvertAll( points, vector3_converter );
				Vector2[] clipped_points = new Vector2[ casted_points.Length - 1 ];
				Array.Copy( casted_points, clipped_points, clipped_points.Length );	//最後の座標を除外
				points_array [i] = clipped_points;
				arrow_idx_cnt += clipped_points.Length;
			}
			
			//上部の座標配列生成
			Vector2[] idx_points = new Vector2[ arrow_idx_cnt ];
			int copied_cnt = 0;
			for(int i = 0; i < buttons_length; ++i)
			{
				// Flattens the per-pair arrays, in order, into one polyline.
				Array.Copy( points_array[i], 0, idx_points, copied_cnt, points_array[i].Length );
				copied_cnt += points_array[i].Length;
			}

			//長さ計算
			for( int i = 0, max = arrow_idx_cnt - 1; i < max; ++i )
			{
				// The total polyline length later sets the drawing duration.
				idx_distance += ( idx_points [i + 1] - idx_points [i] ).magnitude;
			}

			//矢印部分の座標配列生成
			Vector3[] last_points = GetPointList( _buttons [ buttons_length - 1 ], _buttons [ buttons_length ] );
			Vector2 end_point = (Vector2)last_points [ last_points.Length - 1 ];
			Vector2 start_point_vec = ( (Vector2)last_points [last_points.Length - 2]- end_point ).normalized;
			Vector2 start_point = end_point + start_point_vec * m_ArrowHeadLength;

			// The body's last point is moved half a head length back from the end, to (90, 0) in
			// that example, so the body ends inside the arrow head.
			idx_points [idx_points.Length - 1] = end_point + ( start_point - end_point ).normalized * ( 0.5f * m_ArrowHeadLength );

			//ラインを複数によって繋がる曲線に補完
			idx_points = Spline.Interpolate( idx_points, 6 );

			//モノ作成
			Liner body_liner = __CreateLineObject( obj, new Vector2 [][]{ idx_points }, true );
			GameObject arrow_head_obj = new GameObject( "Arrow" );
			arrow_head_obj.transform.parent = m_RouteHead.transform;
			arrow_head_obj.transform.localPosition = Vector3.zero;
			arrow_head_obj.transform.localRotation = Quaternion.identity;
			arrow_head_obj.transform.localScale = Vector3.one;
			arrow_head_obj.layer = m_RouteHead.layer;
			//ラインを生成
			Liner head_liner = arrow_head_obj.AddComponent<Liner>();
			// The head is a two-point line from start_point to end_point using the arrow-head
			// alpha texture.
			head_liner.CreateLine( new Vector2[] { start_point, end_point }, m_ArrowHeadTextureAlpha, m_ArrowHeadWidth, m_ArrowShaderAlpha, false, m_ArrowHeadLength );

			//点滅用エフェクト関連生成
			Liner[] add_line = new Liner[] { body_liner,head_liner };
			Liner[] add_blink_line = new Liner[add_line.Length];
			// Layout is originals first, then blink copies: [body, head, body blink, head blink].
			m_road_line_obj = new Liner[add_line.Length + add_blink_line.Length];
			for(int i = 0; i < add_line.Length; ++i)
			{
				if(add_line[i] == null) continue;
				Liner org_line = add_line[i];
				Liner blink_line = add_blink_line[i];
				// Each blink copy is parented to its original and offset 0.1 forward.
				blink_line = UnityEngine.Object.Instantiate(org_line) as Liner;
				blink_line.transform.parent = org_line.transform;
				blink_line.transform.localPosition = 0.1f * Vector3.forward;
				blink_line.transform.localScale = Vector3.one;
				MeshFilter blink_mesh;
				blink_mesh = blink_line.GetComponent<MeshFilter>();
				// The copy shares the original's mesh but gets a new material with the additive
				// shader. Index 0 uses the body texture and index 1 the head texture.
				blink_mesh.mesh = org_line.GetMesh;
				Material[] blink_mat = new Material[1];
				blink_mat[0] = new Material(org_line.materials [0]);
				ShaderBank.MaterialShaderCopy( ref blink_mat[0], m_ArrowShaderAdd);
				if(i == 0) {
					blink_mat [0].SetTexture( "_ColorTex0", m_ArrowBodyTextureAdd);
				} else {
					blink_mat [0].SetTexture( "_ColorTex0", m_ArrowHeadTextureAdd);
				}
				blink_line.materials = blink_mat;
				//点滅させる
				blink_line.StartCoroutine( this.BlinkRoute( blink_line, 1.0f ) );

				m_road_line_obj [i] = org_line;
				m_road_line_obj [add_line.Length + i] = blink_line;
			}

			//描画用のコルーチン開始
			float anim_close_time = idx_distance / GameDataManager.OutSideParam.fld_pen_move_pix_per_sec;
			CoroutineInstance.StartCoroutine( AnimDrawingRouteLine( 
				body_liner, head_liner,
				new Color32( 255, 255, 255, 0 ), new Color32( 255, 255, 255, 255 ),
				anim_close_time ) );
		}

		return obj;
	}

	/// <summary>
	/// ルート線の点滅用コルーチン
	/// </summary>
	IEnumerator BlinkRoute(Liner _liner, float _sec)
	{
		if(!_liner) {
			yield break;
		}
		// A helper object's position ping-pongs from zero to one with ease-in-out over _sec; its
		// xyz is read as rgb each frame while the line keeps its own alpha.
		GameObject blink_go = new GameObject( "BlinkLiner" );
		TweenPosition twn_pos = TweenPosition.Begin( blink_go, _sec, Vector3.one );
		twn_pos.from = Vector3.zero;
		twn_pos.method = UITweener.Method.EaseInOut;
		twn_pos.style = UITweener.Style.PingPong;
		blink_go.transform.parent = _liner.transform.parent;
		Transform blink_trans = blink_go.transform;
		// Runs until either the liner or the helper is destroyed.
		while(_liner && blink_go) {
			Color blink_color = new Color( blink_trans.localPosition.x,
											blink_trans.localPosition.y,
											blink_trans.localPosition.z,
											_liner.color.a );
			_liner.color = blink_color;
			yield return null;
		}
		print( "BLINK END" );
	}

	/// <summary>
	/// ルート線描画演出
	/// </summary>
	IEnumerator AnimDrawingRouteLine(Liner _line, Liner _arrow, Color32 _init_color, Color32 _change_color, float _sec)
	{
		if(!_line || _arrow == null) {
			yield break;
		}
		//演出用カラー初期化
		_line.CreateSharingColorBuffer();
		// Starts transparent and immediately re-colors the part already drawn, up to
		// m_route_anim_rat.
		_line.Vcolor = _init_color;
		_line.ChangeVColor( 0, m_route_anim_rat, _change_color );
		_arrow.Vcolor = _init_color;
		// Drawing waits until camera movement finishes.
		while( m_is_camera_moving ) {
			yield return null;
		}
		Mesh mesh = _line.GetMesh;
		// Only a fresh start plays the pen-appear sound and effect, at the first vertex.
		if(m_route_anim_rat <= 0.0f) {
			SoundUtil.PlaySE( "se_fld_pen_appaer", 1.0f, 0.0f, 0.0f );
			GameObject eff_pen = CreateEffect( EFF_PEN_APPER, m_SpritePen.transform.parent, mesh.vertices [0] );
			if(eff_pen) {
				eff_pen.transform.localScale = 0.5f * eff_pen.transform.localScale;
			}
		}
		if( m_route_anim_rat < 1.0f ) {
			m_SpritePen.gameObject.SetActive(true);
			//線のアニメーションに合わせて鉛筆のスプライト位置を調整
			m_SpritePen.transform.localPosition = mesh.vertices [(int)( m_route_anim_rat * ( mesh.vertices.Length - 1 ) )];
			m_cur_route_pos = m_SpritePen.transform.position;
			m_TweenPenAlpha = TweenPosition.Begin( m_TweenPenAlpha.gameObject, 0.1f, Vector3.right );
			m_TweenPenAlpha.Reset();
			m_TweenPenAlpha.from = Vector3.zero;
			yield return new WaitForSeconds(0.25f);

		}
		_line.AnimChangeColor( _change_color, _change_color, _sec * ( 1.0f - m_route_anim_rat ), m_route_anim_rat, 1.0f, 0.0f );
		SoundData se_pen = SoundUtil.PlaySE( "se_fld_pen_loop", 1.0f, 0.0f, 0.0f );
		// Time resumes from saved progress. For example, with a ratio of 0.4 and _sec 5, time
		// starts at 2, leaving 3 seconds.
		float time = m_route_anim_rat * _sec;
		int max_idx = mesh.vertices.Length - 1;
		while( _line && mesh && time < _sec )
		{
			time += Time.deltaTime;
			m_route_anim_rat = Mathf.Min( time / _sec, 1.0f );
			// Maps progress onto vertex pairs. With max_idx 101 and a ratio of 0.5, 0.5 * 99 + 2 =
			// 51.5 becomes 51, then even 50, and the pen targets the midpoint of vertices 50 and
			// 51.
			int now_idx = (int)( m_route_anim_rat * ( max_idx - 2 ) + 2);
			now_idx -= now_idx % 2;
			//線のアニメーションに合わせて鉛筆のスプライト位置を調整
			Vector3 now_pos = 0.5f * ( mesh.vertices [now_idx] + mesh.vertices [now_idx + 1] ); 
			now_pos.z = m_SpritePen.transform.localPosition.z;
			// A lerp factor of 0.65 per frame smooths the pen's motion.
			m_SpritePen.transform.localPosition = Vector3.Lerp( m_SpritePen.transform.localPosition, now_pos, 0.65f );
			m_cur_route_pos = m_SpritePen.transform.position;

			//必要な分を描画
			_line.ChangeVertexColor( new Color32( 0, 0, 0, 0 ), 0, 1, false );
			_line.ChangeVertexColor( new Color32( 255, 255, 255, 32 ), 2, 3, false );
			_line.ChangeVertexColor( new Color32( 255, 255, 255, 128 ), 4, 5, false );
			yield return null;
		}
		if( _arrow ) {
			//矢印部分の色を修正
			_arrow.AnimChangeColor( _change_color, _change_color, 0.1f, 0.0f, 1.0f, 0.0f );
		}
		// The pen fades out over 0.3 seconds and is hidden when the tween finishes; the looping
		// pen sound is stopped.
		m_TweenPenAlpha = TweenPosition.Begin( m_TweenPenAlpha.gameObject, 0.3f, Vector3.zero );
		m_TweenPenAlpha.Reset();
		m_TweenPenAlpha.onFinished = ( UITweener x ) => { m_SpritePen.gameObject.SetActive(false); };
		if(se_pen != null) {
			se_pen.Stop( 0.0f );
		}
	}

	private Liner __CreateLineObject( GameObject _obj, Vector2 [][] _points, bool _is_bright )
	{
		// Adds a Liner to _obj. The plain style uses the road texture, width and shader; the
		// bright style uses the arrow body. Both use the texture height as the last argument.
		Liner liner = _obj.AddComponent<Liner>();
		//	ライン生成
		if( !_is_bright )
		{
			liner.CreateLine( _points, m_RoadTexture, m_RoadWidth, m_RoadShader, false, m_RoadTexture.height );
		}
		else
		{
			liner.CreateLine( _points, m_ArrowBodyTextureAlpha, m_ArrowBodyWidth, m_ArrowShaderAlpha, false, m_ArrowBodyTextureAlpha.height );
		}
		return liner;
	}
}
