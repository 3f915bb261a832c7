/*
 * Static helpers for housing scenes. One shared bundle is loaded through WWW and held in a static
 * field; load, remove and the loading check all work on that field. The helpers also create the
 * player character, general characters and a mannequin. Mannequin creation and update both install
 * a custom skeleton-id callback on GDSCharaPartsList just for the build call, then clear it.
 * Afterwards they apply a grey skin colour and hide weapons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Type = GDSCharaPartsList.SkeletonType;

/// <summary>
/// ハウジング用ユーティリティ
/// </summary>
public class HousingUtility
{
	/// <summary>
	/// Only one bundle is held at a time and it is shared by every caller. Loading again releases
	/// the previous one first.
	/// </summary>
	private static WWW s_resHousingResource = null;			//! 宿屋メインリソース

	/// <summary>
	/// 宿屋関連の共通アセットの読み込み
	/// </summary>
	/// <param name="_path">Path.</param>
	public static IEnumerator LoadHousingCommonResource( string _path = "Common/HOUSING_RESOURCE.prefab.unity3d" )
	{
		string main_prefab_path			
			= AssetLoaderPlugin.CreatePathAtInstallAssets( _path );

		if ( !System.IO.File.Exists(main_prefab_path) ) {
			main_prefab_path
				= System.IO.Path.Combine (Application.streamingAssetsPath, _path);
		}

		if ( main_prefab_path.IndexOf( "file://" ) < 0 ) {
		
			main_prefab_path = "file://" + main_prefab_path;
		}

		RemoveHousingCommonResource();

		// The wait ends when the request is done or reports an error, because the loading check
		// excludes error states.
		s_resHousingResource = new WWW( main_prefab_path );
		while ( IsLoadingHousingCommonResource() ) yield return null;

		// Failure is only logged. The handle stays set after an error, so
		// RemoveHousingCommonResource still has to dispose it.
		if ( s_resHousingResource == null ||
			 !string.IsNullOrEmpty( s_resHousingResource.error ) ||
			  s_resHousingResource.assetBundle == null) {
		
			Debug.LogError( "FAILED!!! failed load HOUSING_RESOURCE.prefab.unity3d" );
			if ( s_resHousingResource != null &&
				 !string.IsNullOrEmpty( s_resHousingResource.error ) ) {
			
				Debug.LogError( "  Error[" + s_resHousingResource.error + "]" );
			}
		}

		yield break;
	}

	/// <summary>
	/// 宿屋関連の共通アセットの削除
	/// </summary>
	public static void RemoveHousingCommonResource()
	{
		if ( s_resHousingResource != null )
		{
			if ( s_resHousingResource.assetBundle != null )
			{
				// Unload(false) frees the bundle but keeps objects already loaded from it.
				s_resHousingResource.assetBundle.Unload( false );
			}
			s_resHousingResource.Dispose();
			s_resHousingResource = null;
		}
	}

	/// <summary>
	/// 宿屋関連の共通アセットがロード中かどうか.
	/// </summary>
	public static bool IsLoadingHousingCommonResource()
	{
		// Reports loading only while a request exists, is not done and has no error.
		if( s_resHousingResource != null && !s_resHousingResource.isDone && string.IsNullOrEmpty( s_resHousingResource.error ) )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// プレイヤーキャラを作る（セーブデータから読み取る）
	/// </summary>
	public static EditChara CreatePlayerChara()
	{
		// 既に作成済みならそのインスタンスを返す
		EditChara savedMainChara = CharaManager.GetMainChara(0);
		// Reuses the main character in slot 0 when it already exists.
		if (savedMainChara != null)
			return savedMainChara;

		// メインキャラは基本的にメインリソースのほうでロード
		return CharaMakeUtility.CreateMainChara(0, null, CharaMakeUtility.LoadMode.Default);
	}

	/// <summary>
	/// キャラを作る
	/// </summary>
	public static EditChara CreateChara(string _obj_name, GDDCharaStatus _status, bool _loadModeDefault=false)
	{
		CharaMakeParam charaMake = CharaMakeParam.CreateByCharaStatus(_status);
		charaMake.is_mot_btl = false;	// モーションはバトル用を使わない。

		// The default load mode applies only when _loadModeDefault is true; otherwise the mode is
		// None.
		return CharaMakeUtility.CreateChara(_obj_name, charaMake, null, _loadModeDefault ? CharaMakeUtility.LoadMode.Default : CharaMakeUtility.LoadMode.None);
	}

	/// <summary>
	/// マネキンのキャラステータス生成
	/// </summary>
	public static GDDCharaStatus CreateMannequinStatus( GDSCharaMake.SexType _sex, GDSCharaMake.BodyType _body, GameDataCommon.JOB _job )
	{
		// Sex and body come from the arguments, but the preset is always the first MALE Normal
		// preset. The hair, eye, brow and mouth fields are then overridden.
		GDDCharaStatus g = PlayDataManager.PlayerData.CreateCharaStatus( "マネキン", _job );

		CharaMakeData c = new CharaMakeData();
		c.Reset();
		c.m_sex_type					= (byte)_sex;
		c.m_body_type					= (byte)_body;
		c.SetPreset( GameDataManager.CharaMake.GetPreset( GDSCharaMake.SexType.MALE, GDSCharaMake.BodyType.Normal )[ 0 ] );
		c.HairID						= 12;				// コンビネーションでshortにしているのをキャンセル
		c.EyeID							= 0;
		c.BrowID						= 0;
		c.MouthID							= 0;

		g.CharaMake						= c;
		g.InitStatus( GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC );

		return g;
	}

	/// <summary>
	/// デフォルトParts-Skeleton取得のカスタム実装
	/// マネキン専用
	/// </summary>
	private static uint GetCustomMannequinPartsSkeletonId( GDSCharaPartsList.SkeletonType _type, string _name )
	{
		// Only the name "cf1201" is remapped: both head base and hair map to HEAD_BASE_NORMAL, and
		// face parts map to HEAD_FP_2. Other types keep their value, and any other name returns 0.
		if ( _name == "cf1201" )
		{
			switch ( _type )
			{
				case GDSCharaPartsList.SkeletonType.HEAD_BASE:
				case GDSCharaPartsList.SkeletonType.HEAD_HAIR:
				{
					return (uint)GDSCharaPartsList.SkeletonType.HEAD_BASE_NORMAL;
				}
				case GDSCharaPartsList.SkeletonType.HEAD_FACEPARTS:
				{
					return (uint)GDSCharaPartsList.SkeletonType.HEAD_FP_2;
				}
			}

			return (uint)_type;
		}

		return 0;
	}

	/// <summary>
	/// マネキン用キャラクター生成
	/// </summary>
	/// <param name="_status">Status.</param>
	public static EditChara CreateMannequinChara( string _obj_name, GDDCharaStatus _status )
	{
		// The callback is static and global, so it is cleared right after creation. Later
		// character builds then do not use the mannequin mapping.
		GDSCharaPartsList.FuncGetPartsSkeletonId = GetCustomMannequinPartsSkeletonId;

		// 生成
		EditChara edit_chara = CreateChara(_obj_name, _status);

		GDSCharaPartsList.FuncGetPartsSkeletonId = null;

		// The callback is already cleared before this null return.
		if ( edit_chara == null )
		{
			return null;
		}

		// スキンカラー調整
		edit_chara.SetSkinColor( new Color32( 0xc9, 0xc9, 0xc9, 0 ) );

		// HOUSING_CHARA_MOTIONロード
		CharaManager.LoadCharaMotion(
			edit_chara,
			69,    // /HousingCharaMotion.prefab.unity3d
			false
		);
		
		// 武器の表示コントロール
		CharaManager.ChangeWeaponAttach( edit_chara, false );

		// モーションするための初期化
		edit_chara.m_baseAnimeName = "std010";

		// The base animation name is set after the motion load, for idle playback.
		return edit_chara;
	}
	
	/// <summary>
	/// マネキン用キャラクターを更新
	/// </summary>
	/// <param name="_edit">Edit.</param>
	/// <param name="_status">Status.</param>
	public static void UpdateMannequinChara( EditChara _edit, GDDCharaStatus _status )
	{
		// キャラメイク設定
		CharaMakeParam charaMake = CharaMakeParam.CreateByCharaStatus(_status);
		charaMake.is_mot_btl = false;				// モーションはバトル用を使わない。

		// Uses the same temporary callback install as creation, around the appearance rebuild.
		GDSCharaPartsList.FuncGetPartsSkeletonId = GetCustomMannequinPartsSkeletonId;

		// 見た目更新
		CharaMakeUtility.UpdateMainChara(_edit, charaMake, null, CharaMakeUtility.LoadMode.None);

		GDSCharaPartsList.FuncGetPartsSkeletonId = null;

		// スキンカラー調整
		_edit.SetSkinColor( new Color32( 0xc9, 0xc9, 0xc9, 0 ) );
		// Applies the skin colour just set.
		_edit.UpdateColor();

		// 武器の表示コントロール
		CharaManager.ChangeWeaponAttach( _edit, false );
	}
}
