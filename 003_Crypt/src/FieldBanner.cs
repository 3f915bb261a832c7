/*
 * Shows a scrolling banner strip on the field screen and answers taps by opening a web view, the
 * fairy shop or another map spot. Start loads the enabled banner settings and their textures,
 * instantiates the ScrollBanner prefab under this object, and hands it elements pairing each
 * setting with its texture. It hides the object instead when there are no banners or
 * libgss.Network.instance.isRelease is false. ClickBanner checks menu state and pending field
 * events, then starts the coroutine for the banner's type. ShowWebview and ShowFairyShop each
 * disable one fixed set of menu masks, wait for their screen's close callback, then re-enable that
 * same set.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// フィールドで表示するバナー用スクリプト
/// </summary>
public class FieldBanner : MonoBehaviour
{
	#region メンバ変数

	//! バナー
	private MenuScrollBanner m_banner = null;
	//! バナー設定リスト
	private GDSBannerConfig.Banner[] m_banner_list = null;

	// バナーが構築中であればtrue
	private bool m_is_init = false;

	// Webview
	private MenuWebViewScript m_web_view;
	// フィールドスクリプト
	private FieldScript m_field_script;

	/// <summary>
	/// Start overwrites this with the FieldScript found in the scene, and ClickBanner starts its
	/// coroutines through it.
	/// </summary>
	public FieldScript Script { get { return m_field_script; } set { m_field_script = value; } }
	/// <summary>
	/// True until Start finishes building; it stays true if Start hid the object early.
	/// </summary>
	public bool IsBuilding { get { return !m_is_init; } }
	#endregion

	#region MonoBehavior

	void Awake ()
	{
	}

	void OnDestroy()
	{
	}

	/// <summary>
	/// 起動処理
	/// </summary>
	/// <returns>コルーチン</returns>
	IEnumerator Start ()
	{
		// バナーリストをロード
		m_banner_list = GameDataManager.BannerConfig.GetEnableBannerList();

		// バナーがなかった場合は非表示で処理終了
		if(m_banner_list == null || m_banner_list.Length == 0)
		{
			gameObject.SetActive(false);
			yield break;
		}

		// Banners appear only when libgss.Network.instance.isRelease is true; otherwise the object
		// is hidden, as in the no-banner case.
		if (!libgss.Network.instance.isRelease)
		{
			gameObject.SetActive(false);
			yield break;
		}

		m_field_script = FindObjectOfType<FieldScript>();

		// Textures are loaded synchronously, one per banner, at the same index as their setting so
		// the two can be paired below.
		Texture2D[] texture_list = new Texture2D[m_banner_list.Length];

		// バナーのテクスチャをロード
		for (int idx = 0; idx < m_banner_list.Length; ++idx)
		{
			GDSBannerConfig.Banner banner = m_banner_list[idx];
			texture_list[idx] = MenuUtil.SyncLoadImageFromUpdate(banner.file_name);
		}

		// バナー生成待ち
		MenuResourceManager.LoadResource("ScrollBanner", 0);
		// Polls once per frame until the prefab resource is loaded.
		while (!MenuResourceManager.IsLoadedResource("ScrollBanner"))
		{
			yield return null;
		}

		// バナーを生成
		m_banner = MenuResourceManager.CreateGameObject<MenuScrollBanner>("ScrollBanner");

		// プレハブを親につける
		Common.Utility.ResetTransform(m_banner.transform, transform);

		// 可変長引数を生成
		MenuScrollBanner.Element[] elems = new MenuScrollBanner.Element[m_banner_list.Length];

		// Each element pairs a banner setting with the texture at the same index.
		for (int idx = 0; idx < m_banner_list.Length; ++idx)
		{
			elems[idx] = new MenuScrollBanner.Element();
			elems[idx].texture				= texture_list[idx];
			elems[idx].banner				= m_banner_list[idx];
		}

		// 生成した画像を設定
		m_banner.Setup(elems);
		// The strip accepts scroll control only while the FieldMain menu is in the Show state.
		m_banner.CtrlCheckCallback = () => { return MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMain) == MenuStateCtrl.MenuState.Show; };
		m_banner.ClickCallback = ClickBanner;

		// 生成完了
		m_is_init = true;
	}

	#endregion


	#region イベントコールバック

	/// <summary>
	/// バナークリック時処理
	/// </summary>
	/// <param name="_idx">要素番号</param>
	/// <param name="_elem">クリックした要素の情報</param>
	/// <param name="_obj">収束先配置情報</param>
	private void ClickBanner(int _idx, MenuScrollBanner.Element _elem, GameObject _obj)
	{
		// fieldmain以外ではクリック出来なくしておく
		if(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMenuSubBanner) != MenuStateCtrl.MenuState.Show)
		{
			return;
		}

		// フィールドイベントが存在した場合はクリック出来なくしておく
		if(FieldEvent.IsExistStackEvent() == true)
		{
			return;
		}

		// Types other than these four are ignored. Each case runs through the field script's
		// Coroutine host rather than this component. A coroutine hosted here would stop when
		// ShowWebview deactivates this object's root.
		switch(_elem.banner.type)
		{
		case GDSBannerConfig.Type.Webview:
			// URLがテスト用の場合はtestURLを使う
			string url = _elem.banner.url;
			// The test URL replaces the normal one only when GameManager.IsHTTPPFPublic() is false
			// and a test URL is set.
			if(!GameManager.IsHTTPPFPublic() && !string.IsNullOrEmpty(_elem.banner.test_url))
			{
				url = _elem.banner.test_url;
			}
			m_field_script.Coroutine.StartCoroutine(ShowWebview((MenuWebViewScript.Type)_elem.banner.web_type, url, string.Empty));
			break;

		case GDSBannerConfig.Type.WebviewWithInvitationCode:
			// URLがテスト用の場合はtestURLを使う
			string url2 = _elem.banner.url;
			if(!GameManager.IsHTTPPFPublic() && !string.IsNullOrEmpty(_elem.banner.test_url))
			{
				url2 = _elem.banner.test_url;
			}
			// Same URL choice as above, with the player's invitation code passed as the GET query.
			m_field_script.Coroutine.StartCoroutine(ShowWebview((MenuWebViewScript.Type)_elem.banner.web_type, url2, "invitation_code=" + PlayDataManager.PlayerData.InvitationCode));
			break;

		case GDSBannerConfig.Type.FairyShop:
			m_field_script.Coroutine.StartCoroutine(ShowFairyShop());
			break;

		case GDSBannerConfig.Type.SceneChange:
			// SceneChange hands the banner's map_id to the field script's EnterSpot.
			m_field_script.Coroutine.StartCoroutine(m_field_script.EnterSpot(_elem.banner.map_id));
			break;
		}
	}

	/// <summary>
	/// Runs a web view modally. It hides the listed menus, loads and instantiates the WebView
	/// prefab, and deactivates this object's whole root hierarchy while the view is open, undoing
	/// both after the close callback.
	/// </summary>
	private IEnumerator ShowWebview(MenuWebViewScript.Type _type, string _url, string _query)
	{
		// ウィンドウを隠す
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain |
										MenuStateCtrl.MenuMask.SubMenuMyChara |
										MenuStateCtrl.MenuMask.SubMenuProp |
										MenuStateCtrl.MenuMask.SubMenuMake |
										MenuStateCtrl.MenuMask.SubMenuMyHome |
										MenuStateCtrl.MenuMask.SubMenuBack |
										MenuStateCtrl.MenuMask.SubMenuReturn |
										MenuStateCtrl.MenuMask.SubMenuMakePuzzle |
										MenuStateCtrl.MenuMask.FieldMain |
										MenuStateCtrl.MenuMask.FieldCamp |
										MenuStateCtrl.MenuMask.FieldMenuSubSearch |
										MenuStateCtrl.MenuMask.FieldMenuSubHeal |
										MenuStateCtrl.MenuMask.FieldMenuSubShop |
										MenuStateCtrl.MenuMask.FieldMenuSubTicket |
										MenuStateCtrl.MenuMask.FieldMenuSubBanner);

		// Webのモーダルを作る
		MenuResourceManager.LoadResource("WebView", 0);

		while (!MenuResourceManager.IsLoadedResource("WebView"))
		{
			yield return null;
		}

		// The instance is created before RemoveResource releases the loaded resource.
		m_web_view = MenuResourceManager.CreateGameObject<MenuWebViewScript>("WebView");
		
		// リソースを消しておく
		MenuResourceManager.RemoveResource("WebView");
		
		// 他を消す必要ありそうなので、消す
		GameObject root = this.transform.root.gameObject;
		// Deactivating the root hides this banner and everything under the same root; only the
		// close callback reactivates it.
		root.SetActive(false);
		
		// WebViewが終わるまで領域を開けておく
		bool is_loop = true;

		// The query is set before Open is called; plain Webview banners pass an empty string.
		m_web_view.GETQuery = _query;
		m_web_view.Open(_type, _url, () =>
		{
			// WebViewが終わるまで停止しておく
			root.SetActive(true);
			is_loop = false;
		});

		// Waits frame by frame until Open's callback clears is_loop.
		while (is_loop)
		{
			yield return null;
		}

		// One extra frame passes after the callback before the web view object is destroyed.
		yield return null;
		Object.Destroy(m_web_view.gameObject);
		// Clearing the field leaves room for a later web view. The menu masks restored next are
		// the same set disabled at the start.
		m_web_view = null;

		// メニュー状態を戻す
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain |
											MenuStateCtrl.MenuMask.SubMenuMyChara |
											MenuStateCtrl.MenuMask.SubMenuProp |
											MenuStateCtrl.MenuMask.SubMenuMake |
											MenuStateCtrl.MenuMask.SubMenuMyHome |
											MenuStateCtrl.MenuMask.SubMenuBack |
											MenuStateCtrl.MenuMask.SubMenuReturn |
											MenuStateCtrl.MenuMask.SubMenuMakePuzzle |
											MenuStateCtrl.MenuMask.FieldMain |
											MenuStateCtrl.MenuMask.FieldCamp |
											MenuStateCtrl.MenuMask.FieldMenuSubSearch |
											MenuStateCtrl.MenuMask.FieldMenuSubHeal |
											MenuStateCtrl.MenuMask.FieldMenuSubShop |
											MenuStateCtrl.MenuMask.FieldMenuSubTicket |
											MenuStateCtrl.MenuMask.FieldMenuSubBanner);

		yield break;
	}

	/// <summary>
	/// Follows ShowWebview's pattern without hiding the root. It hides the listed menus, runs the
	/// fairy shop menu under this object's root, waits for its close callback, then restores the
	/// same masks.
	/// </summary>
	private IEnumerator ShowFairyShop()
	{
		// ウィンドウを隠す
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain |
										MenuStateCtrl.MenuMask.SubMenuMyChara |
										MenuStateCtrl.MenuMask.SubMenuProp |
										MenuStateCtrl.MenuMask.SubMenuMake |
										MenuStateCtrl.MenuMask.SubMenuMyHome |
										MenuStateCtrl.MenuMask.SubMenuBack |
										MenuStateCtrl.MenuMask.SubMenuReturn |
										MenuStateCtrl.MenuMask.SubMenuMakePuzzle |
										MenuStateCtrl.MenuMask.FieldMain |
										MenuStateCtrl.MenuMask.FieldCamp |
										MenuStateCtrl.MenuMask.FieldMenuSubSearch |
										MenuStateCtrl.MenuMask.FieldMenuSubHeal |
										MenuStateCtrl.MenuMask.FieldMenuSubShop |
										MenuStateCtrl.MenuMask.FieldMenuSubTicket |
										MenuStateCtrl.MenuMask.FieldMenuSubBanner);
		bool is_loop = true;

		// The close callback is the only thing that ends the wait below.
		MenuBug.RunMainMenu(this.transform.root, MenuBug.Menu.FairyShop, () =>
			{
				is_loop = false;
			});

		while (is_loop)
		{
			yield return null;
		}

		// ウィンドウを戻す
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain |
											MenuStateCtrl.MenuMask.SubMenuMyChara |
											MenuStateCtrl.MenuMask.SubMenuProp |
											MenuStateCtrl.MenuMask.SubMenuMake |
											MenuStateCtrl.MenuMask.SubMenuMyHome |
											MenuStateCtrl.MenuMask.SubMenuBack |
											MenuStateCtrl.MenuMask.SubMenuReturn |
											MenuStateCtrl.MenuMask.SubMenuMakePuzzle |
											MenuStateCtrl.MenuMask.FieldMain |
											MenuStateCtrl.MenuMask.FieldCamp |
											MenuStateCtrl.MenuMask.FieldMenuSubSearch |
											MenuStateCtrl.MenuMask.FieldMenuSubHeal |
											MenuStateCtrl.MenuMask.FieldMenuSubShop |
											MenuStateCtrl.MenuMask.FieldMenuSubTicket |
											MenuStateCtrl.MenuMask.FieldMenuSubBanner);

		yield break;
	}

	#endregion
}
