/**
 *  
 *  @file IconManager.cs
 *  @brief アイコン管理クラス
 *  @date 2013/10/28  新規作成
 */

using UnityEngine;



/**
 *  @class IconManager
 *  @brief アイコン管理クラス
 */
public class IconManager : MonoBehaviour
{
	//==============================================================================
	// メンバ変数宣言
	//==============================================================================
	public GameObject				m_LoadingSprite;					///< ローディングスプライト

	/// <summary>
	/// Set only by the first Awake to run; every static call below goes through this instance.
	/// </summary>
	private static IconManager		m_inst = null;						///< インスタンスオブジェクト
	/// <summary>
	/// Stays null until the first IconManager wakes; before that every static call returns null or
	/// does nothing.
	/// </summary>
	private static TextureMergeSystem	m_merge = null;						///< 結合システム


	//==============================================================================
	// staticメソッドの実装
	//==============================================================================
	/**
	 * @brief		画像のリクエストを行う
	 * @param[in]	_path : 画像のパス
	 * @return		リクエスト情報オブジェクトのポインタ
	 */
	public static TexMergeCtx LoadRequestTexture( string _path )
	{
		// Returns null, not an error, when no IconManager exists yet, so callers must null-check
		// the request.
		if( m_merge != null ) {
			return m_merge.LoadRequestTexture( _path );
		}
		return null;
	}

	/**
	 * @brief		DLアバター画像のダウンロード＋リクエストを行う
	 * @param[in]	_user_id : ユーザーID
	 * @return		リクエスト情報オブジェクトのポインタ
	 */
	public static TexMergeCtx DownloadCharaImageRequest( string _user_id )
	{
		if( m_merge != null ) {
			return m_merge.DownloadCharaImageRequest( _user_id );
		}
		return null;
	}

	/**
	 * @brief		アイテムのIDから画像のリクエストを行う
	 * @param[in]	_item_id : アイテムのID
	 * @return		リクエスト情報オブジェクトのポインタ
	 */
	public static TexMergeCtx LoadRequestTextureFromItem( uint _item_id )
	{
		// An ID with no matching item yields a null info, which the overload below turns into a
		// null request.
		return LoadRequestTextureFromItem( GameDataManager.ItemConfig.SearchAll( _item_id ) );
	}

	/**
	 * @brief		アイテムの情報から画像のリクエストを行う
	 * @param[in]	_item_info : アイテムの情報
	 * @return		リクエスト情報オブジェクトのポインタ
	 */
	public static TexMergeCtx LoadRequestTextureFromItem( GDSItemConfig.BaseInfo _item_info )
	{
		// The icon ID is zero-padded to nine digits, so icon 42 maps to
		// "Menu/Icon/itm000000042.png".
		return ( _item_info != null ? LoadRequestTexture( "Menu/Icon/itm" + _item_info.GetIconID().ToString("d9") + ".png" ) : null );
	}

	/**
	 * @brief		キャラメイクパーツのIDから画像のリクエストを行う
	 * @param[in]	_parts_id : キャラメイクパーツのID
	 * @return		リクエスト情報オブジェクトのポインタ
	 */
	public static TexMergeCtx LoadRequestTextureFromCharaMakeParts( uint _parts_id )
	{
		return LoadRequestTextureFromCharaMakeParts( GameDataManager.CharaMake.SearchParts(_parts_id) );
	}

	/**
	 * @brief		キャラメイクパーツの情報から画像のリクエストを行う
	 * @param[in]	_parts_info : キャラメイクパーツの情報
	 * @return		リクエスト情報オブジェクトのポインタ
	 */
	public static TexMergeCtx LoadRequestTextureFromCharaMakeParts( GDSCharaMake.PartsInfo _parts_info )
	{
		// The path is built from the part's IconName as is, so it must match the unload path below
		// exactly.
		return ( _parts_info != null ? LoadRequestTexture("Menu/CharaMakeIcon/" + _parts_info.IconName + ".png") : null );
	}



	/**
	 * @brief		登録されている画像のアンロード
	 */
	public static void UnloadRequestTextureAll()
	{
		if( m_merge != null ) {
			m_merge.UnloadRequestTextureAll();
		}
	}

	/**
	 * @brief		指定されているパスに紐づく画像のアンロード
	 * @param[in]	_path : 画像のパス
	 */
	public static void UnloadRequestTexture( string _path )
	{
		if( m_merge != null ) {
			m_merge.UnloadRequestTexture( _path );
		}
	}

	/**
	 * @brief		指定されているアイテムIDに紐づく画像のアンロード
	 * @param[in]	_item_id : アイテムのID
	 */
	public static void UnloadRequestTexture( uint _item_id )
	{
		// Unloading by ID goes through the same lookup as loading, so an ID that loaded nothing
		// also unloads nothing.
		UnloadRequestTexture( GameDataManager.ItemConfig.SearchAll( _item_id ) );
	}

	/**
	 * @brief		指定されているアイテムの情報に紐づく画像のアンロード
	 * @param[in]	_item_info : アイテムの情報
	 */
	public static void UnloadRequestTexture( GDSItemConfig.BaseInfo _item_info )
	{
		if( ( m_merge != null ) && ( _item_info != null ) ) {
			// This path must be built exactly as in LoadRequestTextureFromItem or the unload will
			// not find the loaded image.
			m_merge.UnloadRequestTexture( "Menu/Icon/itm" + _item_info.GetIconID().ToString("d9") + ".png" );
		}
	}

	/**
	 * @brief		指定されているキャラメイクパーツのIDに紐づく画像のアンロード
	 * @param[in]	_parts_id : キャラメイクパーツのID
	 */
	public static void UnloadRequestTextureFromCharaMakeParts( uint _parts_id )
	{
		UnloadRequestTextureFromCharaMakeParts( GameDataManager.CharaMake.SearchParts(_parts_id) );
	}

	/**
	 * @brief		指定されているキャラメイクパーツの情報に紐づく画像のアンロード
	 * @param[in]	_parts_info : キャラメイクパーツの情報
	 */
	public static void UnloadRequestTextureFromCharaMakeParts( GDSCharaMake.PartsInfo _parts_info )
	{
		if( ( m_merge != null ) && ( _parts_info != null ) ) {
			// This path must match LoadRequestTextureFromCharaMakeParts character for character.
			m_merge.UnloadRequestTexture( "Menu/CharaMakeIcon/" + _parts_info.IconName + ".png" );
		}
	}

	/**
	 * @brief		UIAtlasのシェーダーを変更する
	 * @param[in]	_shader_name : シェーダーの名前
	 */
	public static void	SetUIAtlasShader( string _shader_name )
	{
		if( m_merge != null ) {
			m_merge.SetUIAtlasShader( _shader_name );
		}
	}

	/**
	 * @brief		UIAtlasのシェーダーを変更する
	 * @param[in]	_shader : シェーダー
	 */
	public static void	SetUIAtlasShader( Shader _shader )
	{
		if( m_merge != null ) {
			m_merge.SetUIAtlasShader( _shader );
		}
	}

	/**
	 * @brief		UIAtlasのシェーダーを取得する
	 * @return		シェーダー
	 */
	public static Shader	GetUIAtlasShader()
	{
		if( m_merge != null ) {
			return m_merge.GetUIAtlasShader();
		}
		return null;
	}

	/**
	 * @brief		UIAtlasの描画情報を取得する
	 * @param[in]	_sprite_name : スプライトの名前
	 * @return		UIAtlasの描画情報
	 */
	public static UIAtlas	SearchUIAtlas( string _sprite_name )
	{
		if( m_merge != null ) {
			return m_merge.SearchUIAtlas( _sprite_name );
		}
		return null;
	}

	/**
	 * @brief		UISpriteの作成とサイズの決定
	 * @param[in]	_ctx : 作成するUIの情報
	 * @param[in]	_obj_name : 作成するオブジェクトの名前
	 * @param[in]	_parent : 作成するオブジェクトの親オブジェクト
	 * @param[in]	_pos : 作成したオブジェクトの座標
	 * @param[in]	_enable_pixel_perfect : 画像サイズを正確な値にするかどうか
	 * @return		作成したオブジェクトのポインタ
	 */
	public static UISprite	CreateRequestNGUIObject( TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, bool _enable_pixel_perfect = true )
	{
		if( m_merge != null ) {
			// The trailing null fills a TextureMergeSystem parameter that this wrapper never
			// exposes.
			return m_merge.CreateRequestNGUIObject( _ctx, _obj_name, _parent, _pos, null, _enable_pixel_perfect );
		}
		return null;
	}

	/**
	 * @brief		UISpriteの作成とサイズの決定
	 * @param[in]	_ctx : 作成するUIの情報
	 * @param[in]	_extern_out_obj : 作成したオブジェクト格納先
	 * @param[in]	_enable_pixel_perfect : 画像サイズを正確な値にするかどうか
	 * @return		作成したオブジェクトのポインタ
	 */
	public static UISprite	CreateRequestNGUIObject( TexMergeCtx _ctx, GameObject _extern_out_obj, bool _enable_pixel_perfect = true )
	{
		if( m_merge != null ) {
			return m_merge.CreateRequestNGUIObject( _ctx, _extern_out_obj, null, _enable_pixel_perfect );
		}
		return null;
	}


	/**
	 * @brief		UISpriteの作成とサイズの決定(アトラスをコピーして作成する)
	 * @param[in]	_shader_name : 使用するシェーダー名
	 * @param[in]	_ctx : 作成するUIの情報
	 * @param[in]	_obj_name : 作成するオブジェクトの名前
	 * @param[in]	_parent : 作成するオブジェクトの親オブジェクト
	 * @param[in]	_pos : 作成したオブジェクトの座標
	 * @param[in]	_enable_pixel_perfect : 画像サイズを正確な値にするかどうか
	 * @return		作成したオブジェクトのポインタ
	 */
	public static UISprite	CreateRequestNGUIObjectIndependence( string _shader_name, TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, bool _enable_pixel_perfect = true )
	{
		if( m_merge != null ) {
			// This variant copies the atlas so the given shader does not change sprites that share
			// the common atlas.
			return m_merge.CreateRequestNGUIObjectIndependence(
				_shader_name, _ctx, _obj_name, _parent, _pos, null, _enable_pixel_perfect );
		}
		return null;
	}

	/**
	 * @brief		UISpriteの作成とサイズの決定(アトラスをコピーして作成する)
	 * @param[in]	_shader : 使用するシェーダー
	 * @param[in]	_ctx : 作成するUIの情報
	 * @param[in]	_obj_name : 作成するオブジェクトの名前
	 * @param[in]	_parent : 作成するオブジェクトの親オブジェクト
	 * @param[in]	_pos : 作成したオブジェクトの座標
	 * @param[in]	_enable_pixel_perfect : 画像サイズを正確な値にするかどうか
	 * @return		作成したオブジェクトのポインタ
	 */
	public static UISprite	CreateRequestNGUIObjectIndependence( Shader _shader, TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, bool _enable_pixel_perfect = true )
	{
		if( m_merge != null ) {
			return m_merge.CreateRequestNGUIObjectIndependence(
				_shader, _ctx, _obj_name, _parent, _pos, null, _enable_pixel_perfect );
		}
		return null;
	}

	/**
	 * @brief		現在使用中の作成用構造体のリストを返す
	 * @return		使用中の作成用構造体のリスト
	 */
	public static TexMergeCtx[]	GetUsableMergeCtxList()
	{
		if( m_merge != null ) {
			// Only contexts in the Usable status are listed; returns null, not an empty array,
			// when no manager exists.
			return m_merge.GetMergeCtxList( TextureMergeSystem.Status.Usable );
		}
		return null;
	}


	//==============================================================================
	// 関数定義
	//==============================================================================
	/**
	 * @brief		初期化処理
	 * @details		自身のインスタンスに代入し、シーンが移動しても削除されないように設定
	 */
	void Awake()
	{
		// A second IconManager, for example from reloading a scene that holds one, removes only
		// this component and keeps the first instance.
		if ( m_inst != null ) {
			Destroy( this );
		} else {
			m_inst = this;
			// Persists across scene loads so loaded icons and the merge system outlive a single
			// menu.
			DontDestroyOnLoad( gameObject );

			// The merge system lives on the same persistent object, so it shares this object's
			// lifetime.
			m_merge = gameObject.AddComponent< TextureMergeSystem >();
			// Copied only once here; later changes to m_LoadingSprite do not reach the merge
			// system.
			m_merge.m_LoadingSprite = m_LoadingSprite;
		}
	}
}

//	EOF
