/*
 * Shows a web page inside a screen rectangle that is given in UI coordinates, using a
 * WebViewObject component that Awake adds. Setup passes the callback to that component's Init,
 * turns the Size into margins and stores the URL. Open and Close then switch the component's
 * visibility and the IsOpen flag. To get the margins, the rectangle is mapped from the UI
 * reference resolution to the letterboxed area of the real screen, padded by one pixel on each
 * side, and turned into distances from each screen edge. When auto-open is set, Start runs this
 * whole path with the serialized URL and size.
 */
using System;

using UnityEngine;

public class WebView : MonoBehaviour {

	/// <summary>
	/// Only Open and Close change this flag; SetVisibility leaves it as it is.
	/// </summary>
	public bool IsOpen{
		get{return m_is_open;}
	}


	//	ベースサイズ
	[Serializable]
	public class Size{
		public int x = 0;	//	スクリーンの左端からのピクセル数
		public int y = 0;	//	スクリーンの上端からのピクセル数
		public int w = 0;	//	幅
		public int h = 0;	//	高さ
		public Size(){}
		public Size( int _x, int _y, int _w, int _h ){
			this.x = _x;
			this.y = _y;
			this.w = _w;
			this.h = _h;
		}
	}

	//	マージン
	public class Margins{
		public int left = 0;
		public int top = 0;
		public int right = 0;
		public int bottom = 0;
	}


	//	セット用
	public class SetupParam{
		/// <summary>
		/// Passed unchanged to WebViewObject.Init when Setup runs.
		/// </summary>
		public Action<string> callback = null;
		public Size size = null;
		public string url;
		public bool open = false;
	}


	//	公開用
	[SerializeField] bool m_auto_open = false;
	[SerializeField] string m_url;
	[SerializeField] Size m_size;

	//	プライベート
	bool			m_is_open = false;			//	オープンしているか
	/// <summary>
	/// Created in Awake, so it already exists when Start or any later outside call to Setup runs.
	/// </summary>
	WebViewObject	m_WebViewObj = null;		//	WekViewObjectクラスのインスタンス



	//----------------------------------------------------------------
	//	外部入出力
	//----------------------------------------------------------------
	void Awake() {

		//	WebViewObjectをコンポーネント追加
		m_WebViewObj = gameObject.AddComponent<WebViewObject>();

	}

	//	スタート
	void Start() {
		if( m_auto_open ){
			SetupParam prm = new SetupParam();
			prm.size = m_size;
			prm.url = m_url;
			prm.open = true;
			Setup(prm);
		}
	}

	//	お片付け
	void OnDestroy() {

		UnityEngine.Object.Destroy( m_WebViewObj  );

	}


	//----------------------------------------------------------------
	//	セットアップ
	//----------------------------------------------------------------
	public void Setup( SetupParam _prm ){

		// Init runs first on every Setup, before the margins are set or a page is loaded.
		m_WebViewObj.Init( _prm.callback );

		SetSize( _prm.size );
		m_url = _prm.url;
		// When open is false the URL is only stored, and a later Open() with no argument loads it.
		if( _prm.open ){
			Open();
		}

	}


	//----------------------------------------------------------------
	//	オープン
	//----------------------------------------------------------------
	public void Open( string _url = null ){

		// A null argument reloads the stored URL, so reopening after Close loads the page again.
		Load( _url );
		m_WebViewObj.SetVisibility( true );
		m_is_open = true;

	}


	//----------------------------------------------------------------
	//	クローズ
	//----------------------------------------------------------------
	public void Close(){

		m_WebViewObj.SetVisibility( false );
		m_is_open = false;

	}


	//----------------------------------------------------------------
	//	URL読み込み
	//----------------------------------------------------------------
	public void Load( string _url = null ){

		// Null keeps the previous URL, so Load() reloads the current page.
		if( _url != null ){
			m_url = _url;
		}

		m_WebViewObj.LoadURL( m_url );

	}


	//----------------------------------------------------------------
	//	表示するかどうか
	//		消す時も予めOpenしておいてから消す。
	//		でないと新しくWebViewが繰り上がって重なる。
	//----------------------------------------------------------------
	public void SetVisibility( bool _show ){
		m_WebViewObj.SetVisibility( _show );
	}


	//----------------------------------------------------------------
	//	サイズ再セット
	//----------------------------------------------------------------
	void SetSize( Size _size ){

		Margins m = CalcMarginsFromBaseSize( _size );
		m_WebViewObj.SetMargins( m.left, m.top, m.right, m.bottom );
		// The unscaled size is kept, so the stored value stays in UI coordinates.
		m_size = _size;

	}


	//----------------------------------------------------------------
	//	ベースサイズから各マージンを計算
	//----------------------------------------------------------------
	Margins CalcMarginsFromBaseSize( Size _base ){

		Size s = CalcScaledSize( _base );
		Margins m = CalcMargins( s );
		return m;

	}


	//----------------------------------------------------------------
	//	各マージンを計算
	//		指定のサイズに画面を下駄履かせする
	//----------------------------------------------------------------
	Margins CalcMargins( Size _size ){

		Margins m = new Margins();

		m.left	= _size.x;
		m.top	= _size.y;
		// Example: with a screen width of 1000, x 100 and w 300, left is 100 and right is 600.
		m.right	= Screen.width	- _size.x - _size.w;
		m.bottom= Screen.height	- _size.y - _size.h;

		return m;

	}


	//----------------------------------------------------------------
	//	入力値をスケーリングして返す
	//----------------------------------------------------------------
	Size CalcScaledSize( Size _base ){

		Vector2 point1 = CalcScaledPoint( new Vector2( _base.x, _base.y ) );
		Vector2 point2 = CalcScaledPoint(  new Vector2( _base.x + _base.w, _base.y + _base.h ) );

		Size ss = new Size();
		ss.x		= (int)Math.Round( point1.x );
		ss.y		= (int)Math.Round( point1.y );
		// Both corners are rounded before the subtraction, so the width spans the rounded edges:
		// from 10.4 to 20.6 the edges become 10 and 21, which gives a width of 11.
		ss.w		= (int)( Math.Round( point2.x ) - Math.Round( point1.x ) );
		ss.h		= (int)( Math.Round( point2.y ) - Math.Round( point1.y ) );

		//	sizeを見た目よりも広げる
		ss.x --;
		ss.y --;
		ss.w += 2;
		ss.h += 2;



		return ss;

	}


	//----------------------------------------------------------------
	//	UI座標の実画面座標を返す
	//----------------------------------------------------------------
	Vector2 CalcScaledPoint( Vector2 _base ){



		// 画面縦横とその比率
		float x = Screen.width;
		float y = Screen.height;
		float r = x / y;

		// UI比率
		float b = Common.UI.ScreenAspect;


		// 表示領域サイズ
		Rect rect = new Rect();
		// A screen wider than the UI aspect uses its full height and centers the area
		// horizontally; otherwise it uses the full width and centers vertically. Example: on a
		// 2000x1000 screen with an aspect of 1.5, the area is 1500x1000 at x 250.
		if( r > b ){	// 横が長い

			rect.height	= y;
			rect.width	= rect.height * b;
			rect.x		= ( x - rect.width ) / 2;
			rect.y		= 0;

		} else {		// 縦が長い

			rect.width	= x;
			rect.height	= rect.width / b;
			rect.x		= 0;
			rect.y		= ( y - rect.height ) / 2;
		}

		// The point is placed in proportion within that area, so in the example a UI x at half of
		// ScreenSize.x lands at 250 + 750 = 1000.
		return new Vector2(
                rect.x + rect.width		* ( _base.x / Common.UI.ScreenSize.x ),
                rect.y + rect.height	* ( _base.y / Common.UI.ScreenSize.y )
			);

	}
}
