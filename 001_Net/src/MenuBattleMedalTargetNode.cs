/*
 * Manages a medal slot drawn as three child parts, bottom, top and frame, whose visibility follows
 * hide flags. CreateSpriteInitial must run before Update or any change method, since they all
 * dereference the three parts. Change methods briefly activate all parts so their components can
 * be found, modify the chosen part, and then restore each part from its hide flag. Update
 * reapplies the flags and the Position property every frame.
 */
using UnityEngine;

public class MenuBattleMedalTargetNode : MonoBehaviour 
{
	/// <summary>
	/// Parts are stacked from this depth: bottom gets 5, top 6 and frame 7, so the frame draws over
	/// the others.
	/// </summary>
	public static int SPRITE_BASE_DEPTH	= 5;	//	デプス

	private GameObject m_SpriteFrame;
	private GameObject m_SpriteBottom;
	private GameObject m_SpriteTop;

	/// <summary>
	/// The flags default to false, so all parts show until a hide call.
	/// </summary>
	private bool		m_HideFrame;		//	枠
	private bool		m_HideBottom;		//	表
	private bool		m_HideTop;			//	裏

	/// <summary>
	/// 枠
	/// </summary>
	public GameObject SpriteFrame { get { return m_SpriteFrame; } }

	/// <summary>
	/// 表
	/// </summary>
	public GameObject SpriteBottom { get { return m_SpriteBottom; } }

	/// <summary>
	/// 裏
	/// </summary>
	public GameObject SpriteTop { get { return m_SpriteTop; } }

	/// <summary>
	/// ベースサイズ
	/// </summary>
	public float		BaseScale = 1.0f;					//	スケール

	public Vector2 Position { get; set; }

	private void Awake()
	{
		Position = Vector2.zero;
	}

	private void Update()
	{
		// Position overrides the local position every frame with z forced to 0, so moving the
		// transform directly has no lasting effect.
		transform.localPosition = new Vector3( Position.x, Position.y, 0 );

		//	枠
		if( m_SpriteFrame.activeSelf && m_HideFrame ){
			m_SpriteFrame.SetActive( false );
		}
		if( ! m_SpriteFrame.activeSelf && ! m_HideFrame ){
			m_SpriteFrame.SetActive( true );
		}

		//	表
		if( m_SpriteBottom.activeSelf && m_HideBottom ){
			m_SpriteBottom.SetActive( false );
		}
		if( ! m_SpriteBottom.activeSelf && ! m_HideBottom ){
			m_SpriteBottom.SetActive( true );
		}

		//	裏
		if( m_SpriteTop.activeSelf && m_HideTop ){
			m_SpriteTop.SetActive( false );
		}
		if( ! m_SpriteTop.activeSelf && ! m_HideTop ){
			m_SpriteTop.SetActive( true );
		}
	}

	//	メッシュを一時的にアクティブにする
	public void ActiveTemporary()
	{
		// GetComponentsInChildren skips inactive objects by default, so parts are activated before
		// lookups and reset afterwards from the hide flags.
		m_SpriteFrame.SetActive( true );
		m_SpriteBottom.SetActive( true );
		m_SpriteTop.SetActive( true );
	}

	//	一時的にアクティブにしたメッシュを元に戻す
	public void ResetActiveTemporary()
	{
		// Applies the same rule as Update immediately, so the temporary activation is undone
		// within the call.
		if( m_SpriteFrame.activeSelf && m_HideFrame ){
			m_SpriteFrame.SetActive( false );
		}
		if( ! m_SpriteFrame.activeSelf && ! m_HideFrame ){
			m_SpriteFrame.SetActive( true );
		}

		//	表
		if( m_SpriteBottom.activeSelf && m_HideBottom ){
			m_SpriteBottom.SetActive( false );
		}
		if( ! m_SpriteBottom.activeSelf && ! m_HideBottom ){
			m_SpriteBottom.SetActive( true );
		}

		//	裏
		if( m_SpriteTop.activeSelf && m_HideTop ){
			m_SpriteTop.SetActive( false );
		}
		if( ! m_SpriteTop.activeSelf && ! m_HideTop ){
			m_SpriteTop.SetActive( true );
		}
	}

	//	スプライトの生成
	public void CreateSpriteInitial()
	{
		//	必要なインスタンスの生成
		for( int i = 0; i < 3; ++i ){
			GameObject new_go = new GameObject();
			new_go.layer = gameObject.layer;
			Transform new_trans = new_go.transform;	//	トランスフォーム
			new_trans.parent = transform;
			new_trans.localPosition = Vector3.zero;
			new_trans.localScale = Vector3.one;
			UISprite sprite = Common.Utility.AddComponentNoDuplication<UISprite>( new_go );
			sprite.enabled = true;	//	一旦明示的にアクティブに
			sprite.depth = SPRITE_BASE_DEPTH + i;
			// The loop index selects role and depth: 0 is bottom, 1 is top and anything else is
			// frame; names get _btm, _top or _frm appended to this object's name.
			switch( i ){
			case 0:
				new_go.name = gameObject.name + "_btm";
				m_SpriteBottom = new_go;
				break;
			case 1:
				new_go.name = gameObject.name + "_top";
				m_SpriteTop = new_go;
				break;
			default:
				new_go.name = gameObject.name + "_frm";
				m_SpriteFrame = new_go;
				break;
			}
		}
	}

	/// <summary>
	/// 枠のスプライトを変更する
	/// </summary>
	/// <param name="_atlas">スプライトソース</param>
	/// <param name="_parts_name">パーツ名</param>
	/// <param name="_alpha">透明度</param>
	public void ChangeFrameSprite( UIAtlas _atlas, string _parts_name, float _alpha = 1.0f )
	{
		ChangeSprite(m_SpriteFrame, _atlas, _parts_name, _alpha );
	}

	/// <summary>
	/// 表面のスプライトを変更する
	/// </summary>
	/// <param name="_atlas">スプライトソース</param>
	/// <param name="_parts_name">パーツ名</param>
	/// <param name="_alpha">透明度</param>
	public void ChangeBottomSprite( UIAtlas _atlas, string _parts_name, float _alpha = 1.0f )
	{
		ChangeSprite(m_SpriteBottom, _atlas, _parts_name, _alpha );
	}

	/// <summary>
	/// 裏面のスプライトを変更する
	/// </summary>
	/// <param name="_atlas">スプライトソース</param>
	/// <param name="_parts_name">パーツ名</param>
	/// <param name="_alpha">透明度</param>
	public void ChangeTopSprite( UIAtlas _atlas, string _parts_name, float _alpha = 1.0f )
	{
		ChangeSprite(m_SpriteTop, _atlas, _parts_name, _alpha );
	}

	/// <summary>
	/// スプライトを変更する
	/// </summary>
	/// <param name="_go">部位</param>
	/// <param name="_atlas">スプライトソース</param>
	/// <param name="_parts_name">パーツ名</param>
	private void ChangeSprite( GameObject _go, UIAtlas _atlas, string _parts_name, float _alpha )
	{
		// Every sprite change also offsets the top part to (1,1) and resets its scale, whichever
		// part is the target.
		ActiveTemporary();

		//裏表がおおよそ重ならないようにしていおく（透明近くの部分があると、そこから判定が入るため）
		m_SpriteTop.transform.localPosition = new Vector3(1.0f, 1.0f, m_SpriteTop.transform.localPosition.z);
		m_SpriteTop.transform.localScale    = Vector3.one;
		
		UISprite[] sprites = _go.GetComponentsInChildren<UISprite>();	//	複数ありうるので全件取ると良い
		// Each UISprite under the part is updated; with an atlas each gets a 116 by 116 base size
		// times BaseScale, e.g. BaseScale 0.5 gives 58 by 58, while a null atlas leaves the scale
		// alone.
		foreach( UISprite s in sprites ){
			s.atlas = _atlas;
			s.spriteName = _parts_name;
			s.alpha = _alpha;
			//  画像側が大きくなったので，ベースサイズを修正
			if(_atlas != null) s.transform.localScale = (new Vector3(116, 116, 1) * BaseScale);
		}
		ResetActiveTemporary();
	}

	/// <summary>
	/// 裏面の画像のスケールと位置を変更する
	/// </summary>
	/// <param name="_pos">位置</param>
	/// <param name="_scale">サイズ</param>
	public void ChangeTopPosScale( Vector2 _pos, Vector2 _scale )
	{
		ChangePosScale( m_SpriteTop, _pos, _scale );
	}
	
	/// <summary>
	/// 指定した画像のスケールと位置を変更する
	/// </summary>
	/// <param name="_go">指定画像</param>
	/// <param name="_pos">位置</param>
	/// <param name="_scale">サイズ</param>
	private void ChangePosScale( GameObject _go, Vector2 _pos, Vector2 _scale )
	{
			//	ローカルの変更対象の変数を設定します
			UISprite sprite = _go.GetComponent<UISprite>();
			// There are three outcomes on the top part. With a resolvable atlas sprite, it moves
			// to _pos and scales to 116*BaseScale*_scale (BaseScale 1 and _scale (0.5,0.5) give 58
			// by 58). With no atlas, it shrinks to 0.01. Without a UISprite, the 116 factor is
			// dropped. If the atlas lacks the sprite, nothing changes.
			if( sprite != null ){
				if( sprite.atlas != null ){
					UIAtlas.Sprite at_sprite = sprite.atlas.GetSprite( sprite.spriteName );
					if( at_sprite != null ){
						//	実処理
						m_SpriteTop.transform.localPosition = new Vector3( _pos.x, _pos.y, m_SpriteTop.transform.localPosition.z);
						m_SpriteTop.transform.localScale    = new Vector3( 116 * BaseScale * _scale.x, 116 * BaseScale * _scale.y, 1 );
					}
				} else {
					m_SpriteTop.transform.localScale    = Vector3.one * 0.01f;
				}
			} else{
				//	実処理
				m_SpriteTop.transform.localPosition = new Vector3( _pos.x, _pos.y, m_SpriteTop.transform.localPosition.z);
				m_SpriteTop.transform.localScale    = new Vector3( _scale.x * BaseScale, _scale.y * BaseScale, 1 );
			}
	}
	
	/// <summary>
	/// 枠のパーツをアタッチで割って変更する
	/// </summary>
	/// <param name="_ins">アタッチしたい3Dパーツモデル</param>
	public void SetSpriteSetFrame( GameObject _ins )
	{
		SetSpriteSet(m_SpriteFrame, _ins );
	}
	
	/// <summary>
	/// アタッチで割って変更する
	/// </summary>
	/// <param name="_go">部位</param>
	/// <param name="_ins">アタッチしたい3Dパーツモデル</param>
	private void SetSpriteSet( GameObject _go, GameObject _ins )
	{
		ActiveTemporary();
		
		//	汎用設定
		_go.transform.localPosition = new Vector3( 1.0f, 0.0f, _go.transform.localPosition.z );
		_go.transform.localScale = Vector3.one;

		//	パーツの削除を行います
		Transform[] transes = _go.GetComponentsInChildren<Transform>();	//	子のトランスフォームを取得
		// GetComponentsInChildren includes the part itself, so the parent test picks direct
		// children; the break removes at most one per call.
		foreach( Transform t in transes ){
			if( t.parent == _go.transform ){
				DestroyImmediate( t.gameObject );
				break;
			}
		}
		transes = null;

		// The part's own UISprite is destroyed as well, leaving the instantiated copy of _ins as
		// its content.
		UISprite sprite = _go.GetComponent<UISprite>();
		if( sprite != null ){
			DestroyImmediate( sprite );
			sprite = null;
		}

		//	新たなパーツの生成を行います
		GameObject new_go = (GameObject)Instantiate( _ins );
		//	汎用設定
		new_go.SetActive( true );
		// The copy is parented with zero offset and unit scale, so it sits at the part's (1,0)
		// position.
		new_go.transform.parent = _go.transform;
		new_go.transform.localPosition = Vector3.zero;
		new_go.transform.localScale = Vector3.one;
		
		ResetActiveTemporary();
	}

	/// <summary>
	/// 枠の形状を変更する
	/// </summary>
	/// <param name="_parts_name">パーツ名</param>
	public bool ChangeSpritePartsFrame( string _parts_name )
	{
		return ChangeSpriteParts( m_SpriteFrame, _parts_name );
	}
	
	/// <summary>
	/// スプライト形状を変更する
	/// </summary>
	/// <param name="_go">部位</param>
	/// <param name="_parts_name">パーツ名</param>
	private bool ChangeSpriteParts( GameObject _go, string _parts_name )
	{
		// Returns false without changes while the frame part is inactive, e.g. when hidden by its
		// flag.
		if( ! m_SpriteFrame.activeSelf ){
			return false;
		}

		ActiveTemporary();
		
		//  対象画像が取ってこれなかったら、次のフレームで調べる
		//  本当はまずいのだが、シーン切り替えの関係上必要な連絡だと思われる
		UISprite[] sprites = _go.GetComponentsInChildren<UISprite>();	//	複数ありうるので全件取ると良い
		if ( sprites == null ) return true;

		//変更の適応
		foreach( UISprite s in sprites ){
			// Only the sprite name changes; atlas, alpha and scale stay as they were.
			s.spriteName = _parts_name;
		}
		ResetActiveTemporary();

		return true;
	}

	/// <summary>
	/// 全て隠す
	/// </summary>
	public void	HideAll()
	{
		// Hide and show calls only set flags; the parts change on the next Update or reset.
		m_HideFrame = true;
		m_HideBottom = true;
		m_HideTop = true;
	}

	/// <summary>
	/// 枠を表示にする
	/// </summary>
	public void ShowFrame()
	{
		m_HideFrame = false;
	}

	/// <summary>
	/// 表を表示にする
	/// </summary>
	public void ShowBottom()
	{
		m_HideBottom = false;
	}

	/// <summary>
	/// 裏を表示にする
	/// </summary>
	public void ShowTop()
	{
		m_HideTop = false;
	}

	/// <summary>
	/// 枠を非表示にする
	/// </summary>
	public void HideFrame()
	{
		m_HideFrame = true;
	}

	/// <summary>
	/// 表を非表示にする
	/// </summary>
	public void HideBottom()
	{
		m_HideBottom = true;
	}

	/// <summary>
	/// 裏を非表示にする
	/// </summary>
	public void HideTop()
	{
		m_HideTop = true;
	}

	/// <summary>
	/// 枠が非表示状態ならtrue
	/// </summary>
	public bool		IsHideFrame()
	{
		return m_HideFrame;
	}

	/// <summary>
	/// 表が非表示状態ならtrue
	/// </summary>
	public bool		IsHideBottom()
	{
		return m_HideBottom;
	}

	/// <summary>
	/// 裏が非表示状態ならtrue
	/// </summary>
	public bool		IsHideTop()
	{
		return m_HideTop;
	}
}
