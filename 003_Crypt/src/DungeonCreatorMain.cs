/*
 * Builds a random dungeon layout from the parts atlas when a button is pressed and shows it as
 * draggable NGUI sprites. Each button handler stores the seed, retry limit, region size and room
 * count in static fields, then calls CreateRandomDungeon. That method runs Setup to list the atlas
 * sprites, turns each sprite name into a generator part with CreateInputParts, calls
 * RandomDungeonGenerator.Generate and lays out the parts it returns. The seed used is kept so the
 * retry button can rebuild from the same seed with a higher retry limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ダンジョンクリエーター：メイン制御
public class DungeonCreatorMain : MonoBehaviour
{
	private const string	BACK_ROOT_NAME = "BackPanel";		// 背景を貼るルート名
	private const float		SCREEN_W		= 640.0f;			// 表示領域幅
	private const float		SCREEN_H		= 576.0f;			// 表示領域高さ
	private const float		TOP_OFFSET_Y	= 334.0f;			// 上端オフセット
	[SerializeField] private UIAtlas	m_AtlasBanner;			// バナーアトラス

	// スプライト情報(GUIエディタのリスト)
	public class SpriteInfo
	{
		public string	m_name		= string.Empty;	// スプライト名
	}
	/// <summary>
	/// Setup clears and refills this list on every generation, so it matches the atlas sprite list
	/// at that moment, or is empty when no atlas is found.
	/// </summary>
	private static List<SpriteInfo> m_sprite_array = new List<SpriteInfo>();

	// 「北端」を左上とした座標オフセット
	private static Vector2	m_screen_ofs	= new Vector2( 0.0f, TOP_OFFSET_Y );
	/// <summary>
	/// Region size passed to the generator. The buttons set one axis to zero to get vertical-only
	/// or horizontal-only layouts, and that zero axis also picks the drag direction.
	/// </summary>
	private static Vector2	m_screen_size	= new Vector2( SCREEN_W, SCREEN_H );

	private static DungeonCreatorInfo	m_dug_info		= null;		// ダンジョンクリエーターインフォ
	private static int					m_room_num		= 4;		// 部屋数
	private static int					m_dug_no		= 1;		// ダンジョンクリエーターNo
	private static int					m_ret_seed		= 0;		// 前回環境
	/// <summary>
	/// Zero means a new random seed is drawn. A retry sets this to the seed used last time.
	/// </summary>
	private static int					m_ipt_seed		= 0;		// 入力シード
	/// <summary>
	/// Passed to the generator as its retry limit. Each retry press raises it by one; the
	/// new-layout buttons and the retry reset button set it back to zero.
	/// </summary>
	private static int					m_retry_max		= 0;		// リトライの最大数


	void Start()
	{
		if ( m_AtlasBanner != null ) {
			Banner.SetActive( true );
			Banner.Setup( Banner.MenuType.Dungeon, m_AtlasBanner, "dug001", "ダンジョンクリエーター" );
			StartCoroutine( Banner.BannerIn() );
		}

		MenuBug bug = FindObjectOfType( typeof( MenuBug ) ) as MenuBug;
		if ( bug != null ) {
			bug.EnableSetting		= MenuBug.EnableMenu.All;					// すべてON
		}

		// 通知バナー
		NoticeBanner.SwitchActive(true, false, false);

		MenuMainStatus.EnableMenu();
		MenuMainStatus.UpdateMainStatusMenu(true);
	}

	//--------------------------------------------------------------------------
	// ボタンコールバック : 標準(4部屋)
	void OnButtonClick()
	{
		// Clearing the seed makes the next generation draw a new random seed.
		m_ipt_seed		= 0;
		m_retry_max		= 0;

		m_screen_size.x	= SCREEN_W;
		m_screen_size.y	= SCREEN_H;
		m_room_num		= 4;

		CreateRandomDungeon();
	}

	//--------------------------------------------------------------------------
	// ボタンコールバック : 垂直限定(10部屋)
	void OnButtonClick_V()
	{
		m_ipt_seed		= 0;
		m_retry_max		= 0;

		m_screen_size.x	= SCREEN_W;
		// CreateRandomDungeon checks for this zero height and then allows dragging along y only.
		m_screen_size.y	= 0.0f;
		m_room_num		= 10;

		CreateRandomDungeon();
	}
	
	//--------------------------------------------------------------------------
	// ボタンコールバック : 水平限定(10部屋)
	void OnButtonClick_H()
	{
		m_ipt_seed		= 0;
		m_retry_max		= 0;

		// CreateRandomDungeon checks for this zero width and then allows dragging along x only.
		m_screen_size.x	= 0.0f;
		m_screen_size.y	= SCREEN_H;
		m_room_num		= 10;

		CreateRandomDungeon();
	}
	
	//--------------------------------------------------------------------------
	// リトライボタン
	void OnButtonClick_Retry()
	{
		// Reuses the last seed with a retry limit one higher. The limit keeps growing with each
		// press until a new-layout button or the retry reset button clears it.
		m_retry_max++;
		m_ipt_seed = m_ret_seed;
		
		CreateRandomDungeon();
	}

	//--------------------------------------------------------------------------
	// リトライリセットボタン
	void OnButtonClick_RetryReset()
	{
		m_retry_max = 0;
	}

	//--------------------------------------------------------------------------
	// ランダム生成
	private static bool CreateRandomDungeon()
	{
		// セットアップ
		Setup();

		// ダンジョンクリエーターNoの文字列
		string dsc_no_str = m_dug_no.ToString( "d4" );

		// 背景を貼るルートが存在しなければ処理終了
		UIAnchor bg_anchor = m_dug_info.gameObject.GetComponentInChildren<UIAnchor>();
		// Returns false before changing anything if the info object has no UIAnchor child. Setup
		// needs a scene object named DungeonCreatorInfo, because its Find result is used directly.
		if ( bg_anchor == null ) {
			return false;
		}
		// The previous layout root is named after the dungeon number, e.g. m_dug_no 1 gives
		// "0001". It is removed with DestroyImmediate rather than Destroy so that the later
		// GameObject.Find for the same name cannot return the old root.
		Transform old_root_tr = bg_anchor.transform.FindChild( dsc_no_str );
		if ( old_root_tr != null ) {
			DestroyImmediate( old_root_tr.gameObject );
		}

		// マジックナンバーはエディタに要注意
		int layer = LayerMask.NameToLayer( "GUI" );

		// 入力パーツ生成
		List<RandomDungeonGenerator.IN_PART> in_part_list = new List<RandomDungeonGenerator.IN_PART>();
		foreach ( var info in m_sprite_array ) {
			RandomDungeonGenerator.IN_PART tmp_part = new RandomDungeonGenerator.IN_PART();
			// Sprites whose names do not parse as parts are skipped.
			if ( CreateInputParts( info, out tmp_part ) == true ) {
				in_part_list.Add( tmp_part );
			}
		}

		// 入力情報構築
		RandomDungeonGenerator.INPUT input_info = new RandomDungeonGenerator.INPUT();
		input_info.m_part			= in_part_list;
		input_info.m_region_width	= (int)m_screen_size.x;
		input_info.m_region_height	= (int)m_screen_size.y;
		input_info.m_room_count		= m_room_num;
		// The seed drawn here when the input seed is zero is later stored in m_ret_seed, so a
		// retry replays it.
		input_info.m_random_seed	= ( m_ipt_seed == 0 ) ? UnityEngine.Random.Range( int.MinValue, int.MaxValue ) : m_ipt_seed;
		input_info.m_retry_max		= m_retry_max;

		// 現在のランダムシードを保存
		int backup_seed = UnityEngine.Random.seed;

		// ランダムダンジョン生成
		RandomDungeonGenerator.OUTPUT output_info = new RandomDungeonGenerator.OUTPUT();
		// The saved UnityEngine.Random state is restored after this block whether Generate
		// succeeds or not. If Generate fails, no parts are drawn, the old layout is already gone
		// and the method still returns true.
		if ( RandomDungeonGenerator.Generate( input_info, ref output_info ) == true ) {
			// ドラッグパネルルート生成
			GameObject panel_root = MenuLayoutParts.CreateChild( dsc_no_str, bg_anchor.gameObject, layer );

			UIPanel panel = panel_root.AddComponent<UIPanel>();
			if ( panel == null ) {
				return false;
			}

			// ルートのパネルがクリッピングして、親参照でドラッグ処理する形
			GameObject ancestor_root	= GameObject.Find( dsc_no_str );
			UIPanel ansecstor_panel		= ancestor_root.GetComponent<UIPanel>();
			ansecstor_panel.clipping	= UIDrawCall.Clipping.AlphaClip;
			ansecstor_panel.clipRange	= new Vector4( 320.0f, -568.0f, 640.0f, 670.0f );

			UIDraggablePanel dragger	= ancestor_root.AddComponent<UIDraggablePanel>();
			// A zero region dimension marks the unbounded axis: width 0 gives x-only dragging and
			// height 0 gives y-only dragging. If neither is zero, the dragger keeps its default
			// scale.
			if ( m_screen_size.x == 0.0f ) {
				dragger.scale.x		= 1.0f;
				dragger.scale.y		= 0.0f;
			}
			if ( m_screen_size.y == 0.0f ) {
				dragger.scale.y		= 1.0f;
				dragger.scale.x		= 0.0f;
			}

			// スプライトを貼る
			int i = 0;
			foreach ( var out_part in output_info.m_out_part ) {
				// Child objects are named by index with two digits, e.g. "00", "01".
				GameObject tex_obj = MenuLayoutParts.CreateChild( i.ToString( "d2" ), panel_root, layer );
				// The position set below turns the generator's top-left, downward-y coordinates
				// into NGUI's upward y, adds the screen offset, and adds half the local scale to
				// reach the sprite's centre pivot. For example, m_pos_x 100, m_pos_y 50 and a
				// scale of 64 give (132, -416).
				MenuLayoutParts.CreateSprite( tex_obj, m_dug_info.AtlasParts, UIWidget.Pivot.Center, out_part.m_tex_name, 1 );

				// 座標
				tex_obj.transform.localPosition = new Vector3( out_part.m_pos_x + m_screen_ofs.x + tex_obj.transform.localScale.x * 0.5f,
															  -out_part.m_pos_y - m_screen_ofs.y - tex_obj.transform.localScale.y * 0.5f,
															   0.0f );

				// ミラー反転
				if ( out_part.m_is_mirror == true ) {
					// Mirroring happens after positioning, so the half-scale offset above used a
					// positive x. Negating the x scale flips the sprite about its centre.
					tex_obj.transform.localScale = Vector3.Scale( tex_obj.transform.localScale, new Vector3( -1.0f, 1.0f, 1.0f ) );
				}

				// ドラッグパネルコンテンツにする為に、子に当たり判定をつける
				tex_obj.AddComponent<UIDragPanelContents>();

				// コリジョン
				BoxCollider col = tex_obj.AddComponent<BoxCollider>();
				// The box is in local units, so the object's scale, including a mirrored negative
				// x, stretches it.
				col.isTrigger	= true;
				col.center		= new Vector3( 0.5f, 0.5f, 0.0f );
				col.size		= new Vector3( 2.0f, 2.0f, 1.0f );
				
				i++;
			}

			// シード文字列
			m_ret_seed		= input_info.m_random_seed;		// リトライ用に取っておかないとAfterSeedだと同じ値になってしまう。
			// Each status label is looked up by name and skipped if the object is missing or has
			// no UILabel.
			GameObject space_label_obj = GameObject.Find( "RandomSeedLabel" );
			if ( space_label_obj != null ) {
				UILabel space_label = space_label_obj.GetComponent<UILabel>();
				if ( space_label != null ) {
					space_label.text = "Seed [" + m_ret_seed + "]";
				}
			}

			// 経過時間文字列
			GameObject elap_label_obj = GameObject.Find( "ElapsedLabel" );
			if ( elap_label_obj != null ) {
				UILabel elap_label = elap_label_obj.GetComponent<UILabel>();
				if ( elap_label != null ) {
					elap_label.text = "Time " + output_info.m_elapsed_time.TotalMilliseconds + "ms";
				}
			}

			// リザルト文字列
			GameObject rslt_label_obj = GameObject.Find( "ResultLabel" );
			if ( rslt_label_obj != null ) {
				UILabel rslt_label = rslt_label_obj.GetComponent<UILabel>();
				if ( rslt_label != null ) {
					if ( output_info.m_is_success == true ) {
						rslt_label.text = string.Empty;
					}
					else {
						rslt_label.text = "失敗";
					}
				}
			}
			
			GameObject retr_label_obj = GameObject.Find( "RetryLabel" );
			if ( retr_label_obj != null ) {
				UILabel retr_label = retr_label_obj.GetComponent<UILabel>();
				if ( retr_label != null ) {
					retr_label.text = "Retry " + output_info.m_retry_count + " times";
				}
			}
		}

		// ランダムシード復帰
		UnityEngine.Random.seed = backup_seed;
		// Returns true after any Generate call, successful or not. It returns false only when the
		// anchor or the panel is missing.
		return true;
	}

	// パーツ登録情報の作成
	private static bool CreateInputParts( SpriteInfo _info, out RandomDungeonGenerator.IN_PART _parts )
	{
		// _parts is assigned first so that every return path leaves an object. The name must exist
		// in the parts atlas.
		_parts = new RandomDungeonGenerator.IN_PART();
		UIAtlas.Sprite sprite = m_dug_info.AtlasParts.GetSprite( _info.m_name );
		if ( sprite == null ) {
			return false;
		}

		// 登録名称（ファイル名）からパーツ情報を取得
		string[] info_str = _info.m_name.Split( new char[] { '_' } );
		// Names are split on underscores and need at least three fields. The second field's first
		// letter gives the category: r room, p pass, b boss, and any other letter rejects the
		// sprite. The third field lists the passable directions as digits.
		if ( info_str == null ||
			 info_str.Length < 3 )
		{
			return false;
		}

		// 部屋か道かボスか
		RandomDungeonGenerator.PART_CATEGORY cateogry = RandomDungeonGenerator.PART_CATEGORY.NONE;
		switch ( info_str[ 1 ][ 0 ] ) {
			case 'r':	cateogry = RandomDungeonGenerator.PART_CATEGORY.ROOM;	break;
			case 'p':	cateogry = RandomDungeonGenerator.PART_CATEGORY.PASS;	break;
			case 'b':	cateogry = RandomDungeonGenerator.PART_CATEGORY.BOSS;	break;
		}
		if ( cateogry == RandomDungeonGenerator.PART_CATEGORY.NONE ) {
			return false;
		}

		// 通行可能ビット
		int		dir_tmp = 0;
		char	dir_chr;
		string dir_str = info_str[ 2 ];
		for ( int i = 0; i < dir_str.Length; i++ ) {
			dir_chr = dir_str[ i ];
			// Each digit sets its own bit, e.g. a third field of "13" gives (1<<1)|(1<<3) = 10. A
			// non-digit makes int.Parse throw, and the & 31 keeps the shift count between 0 and
			// 31.
			dir_tmp |= ( 1 << ( int.Parse( dir_chr.ToString() ) & 31 ) );
		}

		_parts.m_id			= _info.m_name;
		// The part size comes from the sprite's outer rectangle, truncated to int.
		_parts.m_width		= (int)sprite.outer.width;
		_parts.m_height		= (int)sprite.outer.height;
		_parts.m_cateogry	= cateogry;
		_parts.m_dir_bit	= (ushort)dir_tmp;

		return true;
	}

	//--------------------------------------------------------------------------
	// セットアップ
	private static void Setup()
	{
		// スプライトモジュールの取得
		UIAtlas atlas = null;
		// Looked up again on every generation, so the info object and its atlas are always read
		// fresh.
		m_dug_info = GameObject.Find( "DungeonCreatorInfo" ).GetComponent<DungeonCreatorInfo>();
		if ( m_dug_info != null ) {
			atlas = m_dug_info.AtlasParts;
		}

		m_sprite_array.Clear();
		if ( atlas != null ) {
			foreach ( UIAtlas.Sprite sp in atlas.spriteList ) {
				SpriteInfo work_sprite = new SpriteInfo();
				work_sprite.m_name = sp.name;
				m_sprite_array.Add( work_sprite );
			}
		}
	}
}
