/*
 * Runs the crafting menu. On start it pushes its top submenu and enables the main status menu. It
 * then either jumps straight into the Make submenu for a recipe search or auto-move recipe, or
 * fades in and waits for the top buttons. Submenu objects in m_root call back into it to open the
 * item-selection menu or to launch the crafting puzzle, whose result comes back through
 * OnResumeFromPuzzle to the same submenu. All sequences run as coroutines on one Coroutiner
 * advanced from Update, and m_cur_sub decides which submenu root is hidden, restored and notified.
 * Static helpers compute CP cost and check whether a craft type is unlocked.
 */
using UnityEngine;

/// <summary>
/// メニュー作成.
/// </summary>
public class MenuMake : MainMenuBase
{
    public const int  QUALITY_NUM		= 3;		// クオリティ

    private const string PREFAB_NAME_ITEM		= "MainMenuItem";
    private const string PREFAB_NAME_PUZZLE		= "MainMenuMakePuzzle";
	private const string MENU_NAME_MESSAGE_WINDOW		= "MessageWindow";

    #region enum

    /// <summary>
    /// メニュー番号
    /// </summary>
    public enum MakeSubMenu
    {
        /// <summary>
        /// Values are used directly as indices into m_root and into the common UI's title array, so
        /// their order must match those serialized arrays.
        /// </summary>
        Top = 0,

        Make,		// 加工
        Compo,		// 合成
        Marge,		// 色継承
        
        Num,
    }
	
	#endregion

    #region structure

    /// <summary>
    /// 使用アイテム情報
    /// </summary>
    [System.Serializable]
    public struct UseItemInfo
    {
        public uint m_item_id;					// アイテムID
		public int[] m_material_use_num;		// 素材使用数
        public GDDInventoryStatus.EquipData m_equip_data;  // 使われた時の装備パラメータ
        public string m_srv_id;                 // 装備品ステータスのsrvID
    }

    #endregion

    #region SerializeField

    /// <summary>
    /// Indexed by (int)MakeSubMenu, so element order must follow the enum.
    /// </summary>
    [SerializeField] private MenuMake_SubBase[]		m_root;					// ルート

    [SerializeField] private MenuMake_Common		m_common;				// コモンUI
	
    [SerializeField]
    private ObjTop m_obj_top;

    [SerializeField] private GameObject				m_debug_button;			// デバッグボタン
    #endregion

    /// <summary>
    /// Set to Top in Awake and changed only by ChangeCommon; it picks the submenu root hidden
    /// during item selection, the one notified after the puzzle, and the selection mode built in
    /// CreateItemMenuParam.
    /// </summary>
    private MakeSubMenu	m_cur_sub;					// 現在のサブメニュー
    private UseItemInfo[] m_use_item_info;			// 使用アイテム
    private uint m_target_item_id;					// 作成・継承を行うアイテムID
    private int m_recipe_id;						// 作成時：使用したレシピID (0:レシピ使用無し)
    private int m_consume_cp;						// 消費CP
    private int m_add_bp;                           // 獲得BP

    /// <summary>
    /// Sequences started here advance only when Update calls MoveNext, so they stop progressing
    /// while this component is not updated.
    /// </summary>
    private Coroutiner				m_coroutiner	= new Coroutiner();
    private bool					m_debug_button_is_active;

    /// <summary>
    /// Static, so it outlives this instance; true when the main status menu was off on entry, which
    /// selects fade depth 80 instead of 40 both on entry and in EndMakeMenu.
    /// </summary>
    private static bool s_from_no_mainstatus = false;

    /// <summary>
    /// 作成できるアイテムID
    /// </summary>
    public static readonly uint[]	MAKE_ITEM_ID =
	{
		61300011,
		61300021,
		61300031,
		61300041,	// コンポ
	};
	
    [System.Serializable]
    public class ObjTop
	{
		public GameObject m_BtnMake = null;
		public GameObject m_BtnCompo = null;
		public GameObject m_BtnMarge = null;
	}
	/// <summary>
    /// レシピ検索時のフラグ.
    /// </summary>
    public bool IsRecipeSearch {
        get;
        set;
    }

    /// <summary>
    /// 検索するアイテムのレシピ ID.
    /// </summary>
    public uint RecipeSearchID {
        get;
        set;
    }
    
    /// <summary>
    /// レシピ検索ホルダー.
    /// </summary>
    /// <value>The recipe search item menu.</value>
    public MenuItemIconLoop RecipeSearchItemMenu {
        get;
        set;
    }

    public void Awake(){
        
        // トップメニューからスタート
        m_cur_sub = MakeSubMenu.Top;
        
    }

    /// <summary>
    /// 起動時処理.
    /// </summary>
    public override void Start()
    {
        m_coroutiner.Start(OnStart());
    }
    
    /// <summary>
    /// 起動時処理(コルーチン).
    /// </summary>
    private System.Collections.IEnumerator OnStart()
    {
        // The banner text pushed here is popped in OnDestroy, keeping pushes and pops paired.
        NoticeBanner.PushBaseText(NoticeBanner.MsgType.INFO_MAKE_START);

        GameManager.DisableUIControl();

        // Popped again in EndMakeMenu.
        MenuEventManager.PushInfo(m_root[(int)MakeSubMenu.Top]);
		
		// Must read the state before EnableMenu changes it.
		s_from_no_mainstatus = !MenuMainStatus.IsEnableMenu();
		MenuMainStatus.EnableMenu();
		
		MenuBoost.SetPreset(MenuBoost.Preset.Make);
		
        // レシピ検索の場合、この処理は行わない.
        if (IsRecipeSearch) {
            // Both jump branches hand the Make root and a recipe ID to SUSPEND_MENU_PRE instead of
            // showing the top menu, and neither re-enables UI control here, unlike the last
            // branch. The recipe search ID takes priority over the player's auto-move recipe ID.
            object[] sys_param = new object[] { m_root[(int)MakeSubMenu.Make] };
            MenuEventManager.ExecEvent(MenuEventManager.EventType.SUSPEND_MENU_PRE, null, null, sys_param, new object[] { (int)MakeSubMenu.Make, RecipeSearchID });
        } else if (PlayDataManager.PlayerData.AutoMoveRecipeID != 0)
        {
            object[] sys_param = new object[] { m_root[(int)MakeSubMenu.Make] };
            MenuEventManager.ExecEvent(MenuEventManager.EventType.SUSPEND_MENU_PRE, null, null, sys_param, new object[] { (int)MakeSubMenu.Make, PlayDataManager.PlayerData.AutoMoveRecipeID });
        }
        else {
            // Fades in only when the screen is faded out, then waits for the Make button's alpha
            // tween to finish before input is re-enabled.
            if(MenuFade.IsFadeOut()) {
				MenuFade.PlayFadeIn(true, (MenuFade.FadeDepth)(s_from_no_mainstatus ? 80 : 40));
				
                while(!MenuFade.IsFadeIn()){ yield return null; }
            }
            
            if(m_obj_top.m_BtnMake)
			{
	            TweenAlphaChild tween_scale = m_obj_top.m_BtnMake.GetComponent<TweenAlphaChild>();
	            if(tween_scale)
	            {
	                while(tween_scale.enabled){ yield return null; }
	            }
			}
            
            GameManager.EnableUIControl();
        }
    }

    /// <summary>
    /// 更新処理.
    /// </summary>
    public override void Update()
    {
        // The base update runs first, then one step of this menu's coroutines.
        base.Update();

        m_coroutiner.MoveNext();
    }
    
    /// <summary>
    /// 破棄.
    /// </summary>
    private void OnDestroy()
    {
        NoticeBanner.PopBaseText();
    }
    
    /// <summary>
    /// 作成パズル実行
    /// </summary>
    public void OnRunPuzzle(PuzzleManager.MakeType _type, ref UseItemInfo[] _use_info, uint _target_item_id, int _consume_cp, int _recipe_id, int _quality_bonus, int _add_bp)
    {
        // Stored in fields because SeqRunPuzzle reads them after it starts; the item array is
        // handed on to the puzzle as is.
        m_use_item_info = _use_info;
        m_target_item_id = _target_item_id;
        m_recipe_id = _recipe_id;
        m_consume_cp = _consume_cp;
        m_coroutiner.Start(SeqRunPuzzle(_type, _quality_bonus, _add_bp));
    }
    
    /// <summary>
    /// 作成パズル実行処理(コルーチン).
    /// </summary>
    private System.Collections.IEnumerator SeqRunPuzzle(PuzzleManager.MakeType _type, int _quality_bonus, int _add_bp)
    {
        // With no item array the sequence ends before UI control is disabled.
        if(m_use_item_info == null){ yield break; }
        
        GameManager.DisableUIControl();
        
        // Counts only slots with a nonzero item ID; for example IDs {5, 0, 7} give 2 materials.
        int material_num = 0;
        for(int i=0; i<m_use_item_info.Length; ++i)
        {
            if(m_use_item_info[i].m_item_id != 0){ material_num++; }
        }

        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Top);
        while(!MenuFade.IsFadeOut()) { yield return null; }

        NoticeBanner.PushBaseText(NoticeBanner.MsgType.INFO_MAKE_PUZZLE);

        MenuResourceManager.LoadResource(PREFAB_NAME_PUZZLE, 0);
        while(!MenuResourceManager.IsLoadedResource(PREFAB_NAME_PUZZLE)){ yield return null; }
        
        GameObject obj = MenuResourceManager.CreateGameObject(PREFAB_NAME_PUZZLE);
        if(!obj){ yield break; }
        obj.SetActive(true);
        MenuResourceManager.RemoveResource(PREFAB_NAME_PUZZLE);
        
        // The puzzle gets this menu as a back reference, the CP cost, the current submenu and the
        // recipe ID before Setup receives the items and counted materials.
        PuzzleManager pzl = obj.GetComponentInChildren<PuzzleManager>();
        if(pzl)
        {
            pzl.PuzzleMakeType = _type;
            pzl.MenuMake = this;
            pzl.CpConsume = m_consume_cp;
            pzl.CreateMode = m_cur_sub;
            pzl.RecipeID = m_recipe_id;
            pzl.Setup(m_use_item_info, material_num, m_target_item_id, _quality_bonus, _add_bp);
        }
        
        // Hides the whole hierarchy this menu belongs to, and the main status menu, while the
        // puzzle runs; SeqResumeFromPuzzle enables the main status menu again.
        base.gameObject.transform.root.gameObject.SetActive(false);

        MenuMainStatus.DisableMenu();
    }

    /// <summary>
    /// 生成パズル終了後の処理.
    /// </summary>
    /// <param name="_result">結果.</param>
    public void OnResumeFromPuzzle(PuzzleManager.Result _result)
    {
        m_coroutiner.Start(SeqResumeFromPuzzle(_result));
    }
    
    /// <summary>
    /// 生成パズル終了後の処理(コルーチン).
    /// </summary>
    /// <param name="_result">結果.</param>
    public System.Collections.IEnumerator SeqResumeFromPuzzle(PuzzleManager.Result _result)
    {
        // Pops the puzzle banner pushed in SeqRunPuzzle, leaving the one from OnStart on top.
        NoticeBanner.PopBaseText();

        MenuMainStatus.EnableMenu();
        
        m_common.UpdateStatus();
        
        // The submenu that launched the puzzle gets the result before the fade-in, and again
        // through OnResumeFromPuzzleEnd once UI control is back.
        m_root[(int)m_cur_sub].ResumeFromPuzzle(_result);
        
        MenuBoost.SetPreset(MenuBoost.Preset.Make);
        MenuBoost.SetVisible(true, true);
		
        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Top);
        while(!MenuFade.IsFadeIn()) { yield return null; }

        // Checked only on success once the product count reaches 20; the sequence waits for the
        // unlock coroutine before enabling UI.
        if(_result == PuzzleManager.Result.Success && PlayDataManager.PlayerData.GetProductMakeNum() >= 20) {
            yield return m_coroutiner.Start(GameManager.UnlockAchievement(GooglePlayUtility.Achievement.SUCESS_CRAFT_20, "achievement_clear_make01"));
        }

        GameManager.EnableUIControl();

        m_root[(int)m_cur_sub].OnResumeFromPuzzleEnd(_result);
    }

    /// <summary>
    /// アイテム選択メニュー呼び出し
    /// </summary>
    public void OnRunItemMenu(uint _item_id, INVENTORY_HANDLE[] _used_handle, System.Action<INVENTORY_HANDLE> _on_end, System.Action _on_fade_out)
    {
        m_coroutiner.Start(SeqRunItemMenu(_item_id, _used_handle, _on_end, _on_fade_out));
    }

    /// <summary>
    /// アイテム選択メニュー呼び出し
    /// </summary>
    public void OnRunItemMenu(INVENTORY_HANDLE[] _used_handle, System.Action<INVENTORY_HANDLE> _on_end, System.Action _on_fade_out)
    {
        // Uses item ID 0 for callers with no base item.
        m_coroutiner.Start(SeqRunItemMenu(0, _used_handle, _on_end, _on_fade_out));
    }

    /// <summary>
    /// アイテム選択メニュー呼び出し(コルーチン)
    /// </summary>
    /// <param name="_item_id">アイテムID.</param>
    /// <param name="_used_handle">使用済みアイテムのハンドル.</param>
    /// <param name="_on_end">終了時.</param>
    /// <param name="_on_fade_out">フェードアウト開始時.</param>
    private System.Collections.IEnumerator SeqRunItemMenu(uint _item_id, INVENTORY_HANDLE[] _used_handle, System.Action<INVENTORY_HANDLE> _on_end, System.Action _on_fade_out)
    {
        GameManager.DisableUIControl();
        
        // After the fade-out the callback runs, then the common UI, the current submenu root and
        // any recipe card or composition object found in the scene are hidden while the item menu
        // is shown, and all of them are reactivated afterwards.
        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
        while(!MenuFade.IsFadeOut()) { yield return null; }
        
        if(_on_fade_out != null)
        {
            _on_fade_out();
        }
        
        m_common.gameObject.SetActive(false);
        m_root[(int)m_cur_sub].gameObject.SetActive(false);
        
        MenuMake_RecipeCard recipe_card = Object.FindObjectOfType(typeof(MenuMake_RecipeCard)) as MenuMake_RecipeCard;
        if(recipe_card){ recipe_card.gameObject.SetActive(false); }
        
        MenuMake_Compo compo = Object.FindObjectOfType(typeof(MenuMake_Compo)) as MenuMake_Compo;
        if(compo){ compo.gameObject.SetActive(false); }
        
        MenuResourceManager.LoadResource(PREFAB_NAME_ITEM, 0);
        while(!MenuResourceManager.IsLoadedResource(PREFAB_NAME_ITEM)){ yield return null; }
        
        GameObject obj = MenuResourceManager.CreateGameObject(PREFAB_NAME_ITEM);
        MenuResourceManager.RemoveResource(PREFAB_NAME_ITEM);
        if(!obj){ yield break; }

        MenuItemScript item_menu = obj.GetComponentInChildren<MenuItemScript>();
        if(item_menu)
        {
            item_menu.SetupSelect(CreateItemMenuParam(_item_id, _used_handle));
            // Waits until the item menu reports it is no longer busy.
            while(item_menu.CheckBusy()){ yield return null; }
        }

        MainMenuItemIcon.SetupShader("Unlit/Transparent Colored");
        
        m_common.gameObject.SetActive(true);
        m_root[(int)m_cur_sub].gameObject.SetActive(true);
        if(recipe_card){ recipe_card.gameObject.SetActive(true);  }
        if(compo){ compo.gameObject.SetActive(true);  }
        
        if(_on_end != null)
        {
            // Receives the handle chosen in the item menu; the item menu object is destroyed only
            // after this call.
            _on_end(item_menu.SelectModeResult.SelectItemHandle);
        }
        
        Object.Destroy(obj);
    }
    
    /// <summary>
    /// アイテム選択メニューの選択パラメータの生成
    /// </summary>
    /// <param name="_item_id">アイテムID.</param>
    /// <param name="_used_handle">使用済みアイテムのハンドル.</param>
    private MenuItemScript.SELECT_MODE_PARAM CreateItemMenuParam(uint _item_id, INVENTORY_HANDLE[] _used_handle)
    {
        MenuItemScript.SELECT_MODE_PARAM param = new MenuItemScript.SELECT_MODE_PARAM();
        param.Reset();
        
        // Make rejects every already used handle and keeps _item_id as base. Marge and Compo pick
        // a base item first when no handle is used yet, otherwise treat the first handle as base
        // for merge or composite. Top returns the Reset defaults.
        switch(m_cur_sub)
        {
        case MakeSubMenu.Make:
            
            param.SelectMode = DefMenuItemScript.SELECT_MODE.RECIPE_MATERIAL_SELECT;
            param.BaseItemId = _item_id;
            
            if(_used_handle != null)
            {
                for(int i=0; i<_used_handle.Length; ++i)
                {
                    param.RejectItemHandleList.Add(_used_handle[i]);
                }
            }
            
            break;
        case MakeSubMenu.Marge:
            
            if(_used_handle == null ||
               _used_handle.Length == 0)
            {
                param.SelectMode = DefMenuItemScript.SELECT_MODE.RECIPE_BASE_SELECT;
            }
            else {
                param.SelectMode = DefMenuItemScript.SELECT_MODE.RECIPE_MERGE;
                param.BaseItemHandle = _used_handle[0];
            }
            
            break;
        case MakeSubMenu.Compo:
            
            if(_used_handle == null ||
               _used_handle.Length == 0)
            {
                param.SelectMode = DefMenuItemScript.SELECT_MODE.RECIPE_BASE_SELECT;
            }
            else {
                param.SelectMode = DefMenuItemScript.SELECT_MODE.RECIPE_COMPOSITE;
                param.BaseItemHandle = _used_handle[0];
            }
            
            break;
        default:
            break;
        }
        
        return param;
    }

    /// <summary>
    /// メニュー変更.
    /// </summary>
    /// <param name="_next">次のメニュータイプ.</param>
    public void ChangeCommon(int _next)
    {
        // The common UI is updated while m_cur_sub still holds the old submenu, because
        // ChangeSubMenu needs it to hide the old title.
        m_common.ChangeSubMenu(m_cur_sub, (MakeSubMenu)_next);
        m_common.UpdateStatus();
        
        // _next is cast without a range check, so it must be a MakeSubMenu below Num to index
        // m_root.
        m_cur_sub = (MakeSubMenu)_next;
    }

    /// <summary>
    /// キャンセルボタンフェードイン.
    /// </summary>
    public void CancelButtonFadeIn()
    {
        m_common.CancelButtonFadeIn();
    }

    /// <summary>
    /// Cancels the button fade out.
    /// </summary>
    public void CancelButtonFadeOut()
    {
        m_common.CancelButtonFadeOut();
    }

    /// <summary>
    /// 作成メニュー終了.
    /// </summary>
    public void EndMakeMenu()
    {
		MenuEventManager.PopInfo();
		
		IconManager.UnloadRequestTextureAll();
        
        // In recipe search the holder menu is told the search ended and this whole hierarchy is
        // destroyed at once; otherwise the submenu ends with the fade depth chosen from
        // s_from_no_mainstatus. The quest phase is updated in both cases.
        if (IsRecipeSearch) {
            RecipeSearchItemMenu.EndRecipeSearch();
            Destroy(transform.root.gameObject);
            
        } else {
            EndSubMenu(true, (MenuFade.FadeDepth)(s_from_no_mainstatus ? 80 : 40));
        }

        GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.PRODUCT);
    }

    /// <summary>
    /// 加工・合成が有効であるか
    /// </summary>
    /// <returns></returns>
    public static bool IsMakeEnable(int _type)
    {
        // _type indexes MAKE_ITEM_ID, so only 0 to 3 are valid; a type counts as unlocked while
        // the inventory holds at least one of its item.
        return PlayDataManager.InventoryStatus.GetItemNum(MAKE_ITEM_ID[_type]) >= 1;
    }

    /// <summary>
    /// 消費CPの計算.
    /// </summary>
    /// <returns>消費CP</returns>
    public static int CalcConsumeCP(MakeSubMenu _menu_type, params int[] _param)
    {
        // For Make, _param[0] is the rank and _param[1] the MakeType whose craft level is
        // subtracted; other menus use only _param[0]. With MaxCp 100, Make rank 12 at level 5
        // costs ceil(100*(5+12-5)/200)=6, rank 10 or less costs 1, and Compo with _param[0]=2
        // costs ceil(100*5/200)=3.
        GDDCharaStatus chara_param = PlayDataManager.PlayerData.PlayerStatus;
            
        float max_cp = chara_param.MaxCp;
        float decrease_cp = 0.0f;
            
        if(_menu_type == MakeSubMenu.Make) {

            int lv = chara_param.GetCreateLv((PuzzleManager.MakeType)_param[1]);
            int rank = _param[0];

            decrease_cp = rank > 10 ? (max_cp * (5.0f + ((float)_param[0] - lv))/ 200.0f) : 1.0f;
            
        }
        else {

            decrease_cp = (max_cp * (_param[0] + 3.0f) / 200.0f);
        }

        // Small or negative costs clamp to 1; rank 11 at level 30 gives -7, which returns 1.
        return (int)Mathf.Max(1.0f, Mathf.Ceil(decrease_cp));		// 小数点以下は切り上げ、CPは最低でも1減らす.
    }

	/// <summary>
	/// Shows a message window holding system text _text_id as a child coroutine of _coroutiner.
	/// Without a cover the window uses its own dark backdrop; with one, the cover appears when the
	/// window fades in and is hidden after it closes. The window object is destroyed at the end.
	/// </summary>
	public static System.Collections.IEnumerator RunMessageWindow(GameObject _cover, Coroutiner _coroutiner, string _text_id)
	{
        MenuResourceManager.LoadResource(MENU_NAME_MESSAGE_WINDOW, 0);
        while(!MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_WINDOW)){ yield return null; }
        
		GameObject msg_win_obj = MenuResourceManager.CreateGameObject(MENU_NAME_MESSAGE_WINDOW);
        MenuResourceManager.RemoveResource(MENU_NAME_MESSAGE_WINDOW);
        
        // Ends without showing anything if the window or its component is missing.
        if(msg_win_obj == null){ yield break; }
        		
		var msg_win = msg_win_obj.GetComponent<MenuMessageWindow>();
		if(msg_win == null){ yield break; }

		msg_win.WinText.text	= GameDataManager.SearchSystemTextString(_text_id);
		msg_win.IsUseBackDark	= _cover == null;
		msg_win.FadeInEvent		= ()=>{
			if(_cover != null) {
				_cover.SetActive(true);
			}
		};

		yield return _coroutiner.StartChild(msg_win.ShowWindow(), null);

        if(_cover != null){ _cover.SetActive(false); }

        Destroy(msg_win_obj);

	}
}
