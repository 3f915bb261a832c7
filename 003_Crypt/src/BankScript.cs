/*
 * Opens the bank screen when another menu calls Run: the caller's root is hidden and Play is
 * driven frame by frame from Update. Play loads and instantiates the bank window and item menu
 * prefabs under this object, wires them together in SetupItemMenu, then waits until the item menu
 * stops reporting busy before destroying both and showing the caller again. IsBusy stays true from
 * Start or Run until Play ends or fails.
 */
using System.Collections;
using UnityEngine;

/**
* 倉庫呼び出しクラス
*/
public class BankScript : MonoBehaviour {

	//==================================
	//定数
	//==================================	
	public const string ITEM_MENU_PREFAB = "MainMenuItem";
	public const string BANK_WINDOW_PREFAB = "BankWindow";
	//==================================
	//private 変数
	//==================================
    [SerializeField]
    private MenuItemScript m_ItemMenu = null;
    [SerializeField]
    private BankWindow m_BankWindow = null;
    [SerializeField]
    private UIAtlas m_BankMenuAtlas = null;
	private Coroutiner m_coroutiner = new Coroutiner();    //リソースローディング用のコルーチン
    public bool m_StartRun = false;
    /// <summary>
    /// Starts true, so anything polling IsBusy sees the screen as busy until Play ends or fails.
    /// </summary>
    public bool m_Busy = true;

	//==================================
	//プロパティ
	//==================================
	public bool IsBusy
	{
		get { return m_Busy; }
		set { m_Busy = value; }
	}
	public MenuItemScript ItemMenu { get { return m_ItemMenu; } }

	//==================================
	//MonoBehaviourメソッド
	//==================================
	private void Start() {
		IsBusy = true;

        // テスト用
		if(m_StartRun)
		{
			Run(null);
		}
	}
	
	private void Update() {
		// Each frame advances the coroutine handed over in Run; Play makes progress only while
		// this component is updating.
		m_coroutiner.MoveNext();

	}
	//==================================
	//publicメソッド
	//==================================
	/**
	 　他のメニューからの呼び出し
	 */
	public void Run(GameObject _root) {
		IsBusy = true;
		m_coroutiner.Start(Play(_root));
	}

	public IEnumerator Play(GameObject _root) {
		if(_root != null)
		{
			_root.SetActive(false);
		}
		yield return null;

		//==============================
		//倉庫画面ロード
		//==============================
		MenuResourceManager.LoadResource(BANK_WINDOW_PREFAB);
		while( !MenuResourceManager.IsLoadedResource(BANK_WINDOW_PREFAB) )
		{
			yield return null;
		}
		// The item menu load is requested only after the bank window has finished loading, so the
		// two loads never overlap.
		MenuResourceManager.LoadResource(ITEM_MENU_PREFAB);
		while( !MenuResourceManager.IsLoadedResource(ITEM_MENU_PREFAB) )
		{
			yield return null;
		}

		//==============================
		//生成後リソースの破棄
		//==============================
		//倉庫画面プレハブ呼び出し
		GameObject bank_window_obj = MenuResourceManager.CreateGameObject(BANK_WINDOW_PREFAB);
		bank_window_obj.transform.parent = (transform);
		m_BankWindow = bank_window_obj.GetComponent<BankWindow>();
		// The loaded resource is released once its instance exists; the instance itself stays
		// under this object.
		MenuResourceManager.RemoveResource(BANK_WINDOW_PREFAB);

		//アトラス取得
		if(m_BankWindow != null)
		{
			m_BankMenuAtlas = m_BankWindow.BankAtlas;
		}
		//アイテムメニュープレハブ呼び出し
		GameObject item_menu_obj = MenuResourceManager.CreateGameObject(ITEM_MENU_PREFAB);
        item_menu_obj.transform.parent = (transform);
		m_ItemMenu = item_menu_obj.GetComponentInChildren<MenuItemScript>();
		MenuResourceManager.RemoveResource(ITEM_MENU_PREFAB);

        // アイテムメニュー or 倉庫メニュー生成に失敗した
        if( (m_ItemMenu == null) || (m_BankWindow == null) )
        {
            // On failure both instances are destroyed, busy is cleared and the caller is shown
            // again in the same frame, with no setup done.
            if(item_menu_obj != null)
                Destroy( item_menu_obj );
            if (bank_window_obj != null)
                Destroy(bank_window_obj);

            IsBusy = false;
            if(_root != null)
                _root.SetActive(true);
            yield break;
        }

		//==============================
		//アイテムメニュー設定
		//==============================
		SetupItemMenu(m_ItemMenu);

		MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.ITEM_BANK);

        //==============================
		//アイテムメニュー終了
		//==============================
        while(ItemMenu.CheckBusy())
        {
            yield return null;
        }
		// AutoDestroy is set false in SetupItemMenu, so the item menu is destroyed here once it
		// stops reporting busy.
		Destroy(item_menu_obj);

        //倉庫画面の削除
        Destroy( bank_window_obj );

		IsBusy = false;
        yield return null;

		if(_root != null)
		{
			_root.SetActive(true);
		}
    }

    //アイテムメニューのイベント処理登録
    private void SetupItemMenu(MenuItemScript _itemMenu) {
		// Works through the ItemMenu property, which returns m_ItemMenu, the same object Play
		// passes in.
		ItemMenu.SetMode(DefMenuItemScript.Mode.BankPut, true);
		ItemMenu.AutoDestroy = false;
		ItemMenu.BankWindow = m_BankWindow;
		// The bank window is moved under the item menu's PartsPanel with unit scale and zero
		// offset, so it sits at the panel's origin.
		ItemMenu.BankWindow.transform.parent = ItemMenu.PartsPanel.transform;
		ItemMenu.BankWindow.transform.localScale = Vector3.one;
		ItemMenu.BankWindow.transform.localPosition = Vector3.zero;
		//通常表示タイトル
		ItemMenu.TitleNormalSprite.atlas = m_BankMenuAtlas;
		ItemMenu.TitleNormalSprite.spriteName = "title_f_bank00";
		// Only x and y are replaced, keeping the sprite's z; the tidy-mode title below uses a
		// slightly wider size and offset.
		ItemMenu.TitleNormalSprite.transform.localPosition = new Vector3(144, -43, ItemMenu.TitleNormalSprite.transform.localPosition.z);
		ItemMenu.TitleNormalSprite.transform.localScale = new Vector3(332, 48, 1);
		//整理モードタイトル
		ItemMenu.TitleTidySprite.atlas = m_BankMenuAtlas;
		ItemMenu.TitleTidySprite.spriteName = "title_f_bank01";
		ItemMenu.TitleTidySprite.transform.localPosition = new Vector3(155, -43, ItemMenu.TitleTidySprite.transform.localPosition.z);
		ItemMenu.TitleTidySprite.transform.localScale = new Vector3(350, 49, 1);
		//バナー
		ItemMenu.BannerTitleNormalSprite.atlas = m_BankMenuAtlas;
		ItemMenu.BannerTitleNormalSprite.spriteName = "title_f_bank00";
		ItemMenu.BannerTitleNormalSprite.transform.localPosition = new Vector3(144, -43, ItemMenu.BannerTitleNormalSprite.transform.localPosition.z);
		ItemMenu.BannerTitleNormalSprite.transform.localScale = new Vector3(332, 48, 1);
		ItemMenu.BannerTitleTidySprite.atlas = m_BankMenuAtlas;
		ItemMenu.BannerTitleTidySprite.spriteName = "title_f_bank01";
		ItemMenu.BannerTitleTidySprite.transform.localPosition = new Vector3(155, -43, ItemMenu.BannerTitleTidySprite.transform.localPosition.z);
		ItemMenu.BannerTitleTidySprite.transform.localScale = new Vector3(350, 49, 1);

		// Clicking the bank window's button now calls the item menu's OnBankButtonClick through
		// OnButtonClick.
		m_BankWindow.OnButtonClickCallback = ItemMenu.OnBankButtonClick;
    }
}
