/*
 * Shows a reward sequence: a money window fades in the pocket total, each die with its spot
 * number, the matching-spot and route bonuses, and the money gained, then counts the pocket total
 * up and hands off to an item window that lists what was received. ViewGotMoneyWindow starts two
 * coroutines together. WaitSkip watches for a tap and, when one comes, zeroes the timings in the
 * working copy of MoneyWindowData that the display coroutine reads between steps. The item window
 * can also be opened on its own, by item ids or by ready-made text. It clears IsEnd while shown
 * and sets it again after the next icon finishes, or at once when nothing is listed. The next icon
 * resource is loaded in Start, waited on before use and released in OnDestroy.
 */
using System.Collections;
using Common;
using UnityEngine;

public class MenuGet : MonoBehaviour
{
    /// <summary>
    /// Inspector-set objects and timings for the money window; a working copy is taken for each
    /// showing, so Skip can zero the timings without touching the serialized values.
    /// </summary>
    [System.Serializable]
    public class MoneyWindowData
    {
        public GameObject MoneyWindowObject;
        public GameObject Window;
        public GameObject DiceBonus;
        public GameObject GoldRouteBonus;

        public GameObject DiceGot;
        public GameObject PocketMoney;
        public UILabelGradation LabelPocketMoneyNum;

        /// <summary>
        /// The display loop walks Dices and reads the spot array at each index, so the caller must
        /// pass at least as many spots as there are dice.
        /// </summary>
        public GameObject[] Dices = new GameObject[ 3 ];

        public UILabel[] LabelSpot = new UILabel[ 3 ];

        /// <summary>
        /// Formatted with a spot value to get a sprite name; for example, spot 4 gives "dice_4m"
        /// with the default format.
        /// </summary>
        public string SpriteNameFormat = "dice_{0}m";

        public UISprite[] DiceIcons = new UISprite[ 3 ];
        public UISprite[] BonusIcons = new UISprite[ 2 ];


        public float ColumnHeight = 67.0f;

        /// <summary>
        /// Timings below are in seconds; StartFadeinRate is a fraction of DiceFadeinSec that
        /// becomes the pause between staggered dice.
        /// </summary>
        public float WindowFadeinWaitSec = 0.3f;
        public float WindowFadeinSec = 0.2f;

        public float DiceFadeinSec = 0.3f;
        public float StartFadeinRate = 0.5f;


        public float GotFadeinWaitSec = 0.3f;

        public float CountupWaitSec = 0.3f;
        public float CountupSec = 1.0f;

        public float FinishWaitSec = 0.3f;


        /// <summary>
        /// Copies references and timings from the serialized data; arrays are assigned by
        /// reference, so the copy shares them with the source, and MoneyWindowObject, LabelSpot and
        /// ColumnHeight are not copied.
        /// </summary>
        public void Copy( MoneyWindowData _source )
        {
            Window = _source.Window;
            Dices = _source.Dices;
            DiceBonus = _source.DiceBonus;
            GoldRouteBonus = _source.GoldRouteBonus;

            DiceGot = _source.DiceGot;
            PocketMoney = _source.PocketMoney;

            LabelPocketMoneyNum = _source.LabelPocketMoneyNum;

            SpriteNameFormat = _source.SpriteNameFormat;

            DiceIcons = _source.DiceIcons;
            BonusIcons = _source.BonusIcons;

            WindowFadeinWaitSec = _source.WindowFadeinWaitSec;
            WindowFadeinSec = _source.WindowFadeinSec;


            DiceFadeinSec = _source.DiceFadeinSec;
            StartFadeinRate = _source.StartFadeinRate;

            GotFadeinWaitSec = _source.GotFadeinWaitSec;

            CountupWaitSec = _source.CountupWaitSec;
            CountupSec = _source.CountupSec;

            FinishWaitSec = _source.FinishWaitSec;
        }

        /// <summary>
        /// Zeroes every wait and fade so any later WaitSec on these values returns at once; it only
        /// affects the object it is called on, which here is the working copy.
        /// </summary>
        public void Skip( )
        {
            WindowFadeinWaitSec = 0;
            WindowFadeinSec = 0.0f;

            DiceFadeinSec = 0.0f
            ;
            StartFadeinRate = 0.0f;

            GotFadeinWaitSec = 0.0f;
            CountupWaitSec = 0;
            CountupSec = 0.0f;

            FinishWaitSec = 0.0f;
        }
    }

    [SerializeField]
    private Camera m_camera;

    [SerializeField]
    private MoneyWindowData m_moneyWindowData;


    [SerializeField]
    private GameObject m_resultPanel;

    [SerializeField]
    private GameObject m_GetItemWindowParent;

    [SerializeField]
    private GameObject m_GetItemWindow;

    [SerializeField]
    private GameObject m_LabelGotItem;

    [SerializeField]
    private MenuCommonNumber m_popupMoney;

    [SerializeField]
    private float m_enableTouchSec = 0.4f;
    /// <summary>
    /// Set by WaitSkip on the first tap; from then on, spot and gain numbers are shown without
    /// their pop animation.
    /// </summary>
    private bool m_is_skip = false;
    /// <summary>
    /// Backs IsEnd: false while the item window is up, and true once it is dismissed, when there is
    /// nothing to list, or after HideWindow.
    /// </summary>
    private bool m_isFinished = false;

    /// <summary>
    /// Working copy, refreshed from m_moneyWindowData at the start of each money display; WaitSkip
    /// changes this copy.
    /// </summary>
    private MoneyWindowData m_money_window_data = new MoneyWindowData();

    private static string RES_NEXT_ICON = "NextIcon";

    public bool IsEnd { get { return m_isFinished; } }

    public enum Depth
    {
        Normal = 6,
        Talk = 15,
        QuestCard = 16,
        NMQ = 60
    }
    /// <summary>
    /// Reads and writes the camera depth through the Depth enum by casting, so a depth that matches
    /// no member reads back as an unnamed enum value.
    /// </summary>
    public Depth CameraDepth
    {
        get { return ( Depth ) m_camera.depth; }
        set { m_camera.depth = ( float ) value; }
    }

    private void Start()
    {
        // Loading starts here; ViewGotItemWindow_Coroutine waits until the resource reports loaded
        // before creating the icon.
        MenuResourceManager.LoadResource( RES_NEXT_ICON, 0 );
    }

    private void OnDestroy()
    {
        MenuResourceManager.RemoveResource( RES_NEXT_ICON );
    }
    /// <summary>
    /// Starts the skip watcher alongside the dice sequence; both share m_money_window_data, so a
    /// tap during the sequence shortens the waits that follow it.
    /// </summary>
    public void ViewGotMoneyWindow(uint _got_money, uint[] _spots, uint _same_spot, uint _bonus, GDSItemConfig.BaseInfo _item_info, int _now_money)
    {   
        StartCoroutine( WaitSkip( ) );
        StartCoroutine(ViewGotMoneyWindow_Coroutine(_got_money, _spots, _same_spot, _bonus, _item_info, _now_money));
    }

    /// <summary>
    /// Variant without dice: spots are null and _is_play_dice is false, so only the route bonus
    /// (bit 0 of _bonus), the gained amount and the count-up are shown.
    /// </summary>
    public void ViewGotMoneyWindow(uint _got_money, uint _bonus, GDSItemConfig.BaseInfo _item_info, int _now_money)
    {   
        StartCoroutine( WaitSkip( ) );
        StartCoroutine(ViewGotMoneyWindow_Coroutine(_got_money, null, 0, _bonus, _item_info, _now_money, false));
    }

    /// <summary>
    /// Writes an interpolated count to the label each frame until _sec has passed; Mathf.Lerp
    /// clamps the rate, so the last frame shows _trg_num. With _sec of 0 the loop runs once and
    /// shows the target straight away, which is how the starting pocket total gets set.
    /// </summary>
    private System.Collections.IEnumerator AnimCountUILabel( UILabel _label, int _from_num, int _trg_num, float _sec )
    {
        if( !_label ) yield break;

        float time = 0.0f;
        while( time <= _sec )
        {
            time += Time.deltaTime;
            
            float rat = time / _sec;
            int now_num = ( int )Mathf.Lerp( _from_num, _trg_num, rat );
            _label.text = now_num.ToString();
            

            // The count sound plays once for every frame of counting.
            SoundManager.Play( SND_TYP.SE, 30190 );

            yield return null;
        }
    }

    //Coroutine
    private IEnumerator ViewGotMoneyWindow_Coroutine(
        uint _got_money,
        uint[] _spots,
        uint _same_spot,
        uint _bonus,
        GDSItemConfig.BaseInfo _item_info,
        int _poket_money,
        bool _is_play_dice = true)
    {
        // Without window data, nothing is shown and the dungeon total is not updated.
        if (m_moneyWindowData == null)
        {
            yield break;
        }

        // In a dungeon battle the gain is added to the run's money total before any animation, so
        // it counts even when the display is skipped.
        if(BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
        {
            PlayDataManager.DungeonStatus.DungeonResult.TotalMoney += _got_money;
        }

        // Refreshes the working copy, so timings zeroed by a skip in an earlier showing do not
        // carry over.
        m_money_window_data.Copy( m_moneyWindowData );
        MoneyWindowData money_window = m_money_window_data;
        // Sets sprites and places DiceGot before anything fades in; this step reads
        // m_moneyWindowData directly, not the working copy.
        Money_SetupIcon( _spots, _same_spot, _got_money, _is_play_dice);

        yield return StartCoroutine( WaitSec( money_window.WindowFadeinWaitSec ) );

        money_window.PocketMoney.SetActive( true );
        GDDPlayerData PLAYER_DATA = PlayDataManager.PlayerData;
        int pocket_money = _poket_money;
        int uintMaxNum = GDDPlayerData.MONEY_NUM_MAX;

        // The starting total is capped at MONEY_NUM_MAX and written at once through a zero-second
        // count.
        int from = pocket_money;
        if( from > uintMaxNum ) from = uintMaxNum;
        StartCoroutine( AnimCountUILabel( money_window.LabelPocketMoneyNum, from , from, 0.0f ) );

        // Pause between starting one die's fade and showing its number: 0.5 × 0.3 = 0.15 s with
        // the defaults. It is computed once here, so a later skip does not change it.
        float wait_sec = money_window.StartFadeinRate * money_window.DiceFadeinSec;
        yield return StartCoroutine( FadeinWidgets( money_window.PocketMoney, money_window.WindowFadeinSec ) );


        if( _is_play_dice )
        {
            // Each die fades in on its own coroutine and only the short pause is awaited, so the
            // dice fades overlap while their numbers appear one after another.
            for (int i = 0; i < money_window.Dices.Length; ++i)
            {
                StartCoroutine(FadeinWidgets(money_window.Dices[i], money_window.DiceFadeinSec));
                yield return StartCoroutine(WaitSec(wait_sec));
                ViewNumber(money_window.Dices[i].GetComponentInChildren<MenuCommonNumber>(), (int)_spots[i], m_is_skip == false);
            }

            // Matching spots show the dice bonus; when bit 0 of _bonus is also set, its text is
            // swapped for the double-bonus string.
            if (_same_spot > 0)
            {
                if( ( _bonus & 1 ) > 0 )
                {
                    money_window.DiceBonus.SetActive( true );
                    Destroy( money_window.DiceBonus.GetComponentInChildren<MenuTextSetup>() );
                    money_window.DiceBonus.GetComponentInChildren<UILabelGradation>().text = GameDataManager.SystemText.SearchTextString( "dd_result_double_bonus_2" );
                }
                yield return StartCoroutine( FadeinWidgets( money_window.DiceBonus, money_window.DiceFadeinSec ) );
            }

            // Bit 0 of _bonus marks the route bonus; its text is swapped for the second route
            // string only when the spots also matched.
            if( ( _bonus & 1 ) > 0 )
            {
                if (_same_spot > 0)
                {
                    money_window.GoldRouteBonus.SetActive(true);
                    Destroy(money_window.GoldRouteBonus.GetComponentInChildren<MenuTextSetup>());
                    money_window.GoldRouteBonus.GetComponentInChildren<UILabelGradation>().text = GameDataManager.SystemText.SearchTextString("dd_result_gold_route_bonus_2");
                }
                print(money_window.GoldRouteBonus);
                yield return StartCoroutine( FadeinWidgets( money_window.GoldRouteBonus, money_window.DiceFadeinSec ) );
            }
        }
        else if (( _bonus & 1 ) > 0 )
        {
			// Without dice, the route bonus is the only bonus that can be shown.
			print( money_window.GoldRouteBonus );
			yield return StartCoroutine( FadeinWidgets( money_window.GoldRouteBonus, money_window.DiceFadeinSec ) );    
		}

        // DiceGot was placed and hidden in Money_SetupIcon; fading it in reactivates it, and its
        // number appears after the same pause used for each die.
        yield return StartCoroutine( WaitSec( money_window.GotFadeinWaitSec ) );
        StartCoroutine( FadeinWidgets( money_window.DiceGot, money_window.DiceFadeinSec ) );
        yield return StartCoroutine( WaitSec( wait_sec ) );
        ViewNumber( money_window.DiceGot.GetComponentInChildren<MenuCommonNumber>(), ( int ) _got_money, m_is_skip == false );

        yield return StartCoroutine( WaitSec( money_window.CountupWaitSec ) );
        // Example: 900 in pocket plus 250 gained, with a cap of 1000, counts from 900 to 1000. The
        // count lasts a fixed 0.4 s, which Skip does not shorten.
        int to = pocket_money + ( int ) _got_money;
        if( to > uintMaxNum ) to = uintMaxNum;
        yield return StartCoroutine( AnimCountUILabel( money_window.LabelPocketMoneyNum, from, to, 0.4f ) );

        // Hands off to the item window; _item_info must not be null here.
        ViewGotItemWindow(_item_info.item_id);
    }

    /// <summary>
    /// Sets die and bonus sprites and spot labels, then centres DiceGot horizontally from its label
    /// widths; DiceIcons and LabelSpot need an entry for every spot.
    /// </summary>
    private void Money_SetupIcon( uint[] _spots, uint _same_spot, uint _got_money, bool _is_play_dice )
    {
        if( m_moneyWindowData == null ) return;

        MoneyWindowData money_window = m_moneyWindowData;
        if(_is_play_dice)
        {
            string num_text = GameDataManager.SystemText.SearchTextString( "dd_result_dice_spot", 0 );
            for( int i = 0; i < _spots.Length; ++i )
            {
                money_window.DiceIcons[ i ].spriteName = string.Format( money_window.SpriteNameFormat, _spots[ i ] );
                // Each spot label is formatted with the 1-based die index.
                money_window.LabelSpot[ i ].text = string.Format( num_text, i + 1 );
            }

            //同じ目が出てた時
            string same_spot_sprite_name = string.Format( money_window.SpriteNameFormat, _same_spot );
            // Both bonus icons show the matching spot's face.
            for( int i = 0; i < money_window.BonusIcons.Length; ++i )
            {
                money_window.BonusIcons[ i ].spriteName = same_spot_sprite_name;
            }
        }

        if( m_moneyWindowData.DiceGot )
        {
            m_moneyWindowData.DiceGot.SetActive( true );

            // Width is the sum of label scale × relative size, minus the digits the number widget
            // will draw. For example, labels totalling 300 and a 4-digit gain with Size.x 20 and
            // Padding.x 2 give 300 − 88 = 212, so x becomes ScreenHalf.x − 106.
            float total_widgets_x = 0.0f;
            UILabel[] all_labels = m_moneyWindowData.DiceGot.GetComponentsInChildren<UILabel>();
            for( int i = 0; i < all_labels.Length; ++i )
            {
                total_widgets_x += all_labels[i].transform.localScale.x * all_labels[i].relativeSize.x;
            }

            MenuCommonNumber number_widget = m_moneyWindowData.DiceGot.GetComponentInChildren<MenuCommonNumber>();
            if( number_widget )
            {
                number_widget.Number = ( int ) _got_money;
                total_widgets_x -= MenuCommonNumber.GetDigitLength( ( int ) _got_money ) * ( number_widget.Size.x + number_widget.Padding.x );
            }


            Vector3 pos = m_moneyWindowData.DiceGot.transform.localPosition;
            Vector2 screen_half = UI.ScreenHalf;
            pos.x = screen_half.x - ( 0.5f * total_widgets_x );

            m_moneyWindowData.DiceGot.transform.localPosition = pos;

            // Hidden again so it can fade in later; FadeinWidgets reactivates it.
            m_moneyWindowData.DiceGot.SetActive( false );
        }
    }

    /// <summary>
    /// Counts a number widget up to _num over _sec using an added count animation, and waits while
    /// that animation plays.
    /// </summary>
    private IEnumerator ChangeNumber( MenuCommonNumber _number, int _num, float _sec )
    {
        if( !_number ) yield break;

        MenuCommonNumberCountAnime count_anime = _number.gameObject.AddComponent<MenuCommonNumberCountAnime>();
        count_anime.ToNumber = _num;
        count_anime.Dulation = _sec;
        count_anime.SECount = 30190;
        _number.ExecuteAnimetion();

	    while( count_anime.IsNowPlaying )
            yield return null;
    }

    /// <summary>
    /// Shows the final number at once and, when asked, plays the widget's own animation; a missing
    /// widget is ignored.
    /// </summary>
    private void ViewNumber( MenuCommonNumber _number, int _num, bool _is_anim )
    {
        if( !_number ) return;

        _number.Number = _num;
        _number.HideNumber = false;
        _number.UpdateNumberIcon( true );
        if( _is_anim ) _number.ExecuteAnimetion();
    }

    /// <summary>
    /// Activates the object and raises alpha by elapsed time over _fade_sec on its own widget and
    /// all child widgets; the do-while writes alpha for at least one frame even when the fade time
    /// is zero.
    /// </summary>
    private IEnumerator FadeinWidgets( GameObject _game_object, float _fade_sec )
    {
        if( !_game_object ) yield break;

        _game_object.SetActive( true );

        UIWidget my_widget = _game_object.GetComponent<UIWidget>();

        UIWidget[] child_widgets = _game_object.GetComponentsInChildren<UIWidget>();


        // The object's own widget takes the last slot; Array.Copy then fills the leading slots
        // with the child widgets.
        UIWidget[] all_widgets = null;
        if( my_widget )
        {
            all_widgets = new UIWidget[ child_widgets.Length + 1 ];
            all_widgets[ child_widgets.Length ] = my_widget;
        }
        else
        {
            all_widgets = new UIWidget[ child_widgets.Length ];
        }
        System.Array.Copy( child_widgets, all_widgets, child_widgets.Length );

        float time = 0.0f;
        do
        {
            time += Time.deltaTime;
            float alpha = time / _fade_sec;

            for (int i = 0, max = all_widgets.Length; i < max; ++i )
            {
                all_widgets[ i ].alpha = alpha;
            }

            yield return null;
        } while( time < _fade_sec );
    }

    public void ViewGotItemWindow( uint _item_id )
    {
        StartCoroutine(ViewGotItemWindow_Coroutine( new uint[]{ _item_id }, new uint[]{ 1 } , null));
    }

    public void ViewGotItemWindow( uint _item_id, uint _item_num)
    {
        StartCoroutine( ViewGotItemWindow_Coroutine( new uint[] { _item_id }, new uint[] { _item_num }, null ) );
    }

    /// <summary>
    /// Every id counts as 1: the first from the passed array, the rest from the fallback inside the
    /// coroutine.
    /// </summary>
    public void ViewGotItemWindow( uint[] _item_id )
    {
        StartCoroutine( ViewGotItemWindow_Coroutine( _item_id, new uint[] { 1 }, null ) );
    }

    /// <summary>
    /// Shows ready-made text; the id and count arrays stay null and are never read on this path.
    /// </summary>
    public void ViewGotItemWindow( string _text )
    {
        StartCoroutine(ViewGotItemWindow_Coroutine(null, null, _text));
    }


    /// <summary>
    /// With no text, builds one line per known item id, adding the recipe footer for recipe
    /// categories and "&lt;NUM&gt;" plus the count when it is 2 or more, then fills
    /// &lt;ITEM_NAME&gt; through a replace tag. Unknown ids are skipped, and if none is found it
    /// finishes at once. With text, it shows that text instead. Either way the window only grows to
    /// fit, fades in over 0.3 s, and waits for the next icon before hiding the panel and setting
    /// IsEnd.
    /// </summary>
    public IEnumerator ViewGotItemWindow_Coroutine( uint[] _item_id, uint[] _item_num, string _text = null )
    {
        if( string.IsNullOrEmpty( _text ) )
        {
            string item_names = string.Empty;

            int num = _item_id.Length;
            for (int i = 0; i < num; ++i)
            {
                GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _item_id[ i ] );

                if( base_info == null ) continue;

                if( !string.IsNullOrEmpty( item_names ) )
                {
                    item_names += "\n";
                }
                item_names += MenuUtil.GetWindowMenuItemName( base_info, 0, false );
                if( base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_RECOVER || base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_MATERIAL || 
					base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_WEAPON || base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_ARMOR || 
					base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_IMPORTANT || base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_QUEST || 
					base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_FURNITURE )
                {
                    item_names += GameDataManager.SystemText.SearchText("sys_msg_get_recipe_footer").m_text;
                }

                // Entries past the end of _item_num default to a count of 1.
                uint item_num = ( i < _item_num.Length ) ? _item_num[ i ] : 1;
                if( item_num >= 2 )
                {
                    item_names = item_names + "<NUM>" + item_num;
                }
            }
            if (string.IsNullOrEmpty(item_names))
            {
                m_isFinished = true;
                yield break;
            }

            m_isFinished = false;
            m_resultPanel.SetActive(true);
            Vector3 win_scale = MenuUtil.CalcWindowSize(m_LabelGotItem.GetComponent<UILabel>(), m_LabelGotItem.transform.localScale);
            // Vector3.Max keeps the window at least at its current size, so it grows to fit the
            // text but never shrinks.
            m_GetItemWindow.transform.localScale = Vector3.Max(m_GetItemWindow.transform.localScale, win_scale);
            m_GetItemWindowParent.SetActive(true);
            UILabelReplaceTag tag = m_LabelGotItem.gameObject.AddComponent<UILabelReplaceTag>();
            tag.AddReplace("<ITEM_NAME>", item_names);

        }
        else
        {
            m_isFinished = false;
            m_resultPanel.SetActive(true);
            m_GetItemWindowParent.SetActive(true);
            if (m_LabelGotItem.GetComponent<MenuTextSetup>() != null)
            {
                Destroy(m_LabelGotItem.GetComponent<MenuTextSetup>());
            }
            m_LabelGotItem.GetComponent<UILabel>().text = _text;
            Vector3 win_scale = MenuUtil.CalcWindowSize(m_LabelGotItem.GetComponent<UILabel>(), m_LabelGotItem.transform.localScale);
            m_GetItemWindow.transform.localScale = Vector3.Max(m_GetItemWindow.transform.localScale, win_scale);
        }
        UILabel label = m_LabelGotItem.GetComponent<UILabel>();
        if (label != null)
        {
            label.text = label.ReplaceTag(label.text);
            label.text = label.ReplaceTag(label.text);
        }

        TweenAlphaChild twn_alp = TweenAlphaChild.Begin( m_GetItemWindowParent.gameObject, 0.3f, 1.0f );
        twn_alp.from = 0.0f;


        // Without an item window, the panel is hidden right after the fade starts.
        if ( m_GetItemWindow )
        {
            while ( MenuResourceManager.IsLoadedResource( RES_NEXT_ICON ) == false ) yield return null;
            
            // The icon's Play coroutine is awaited, so the panel stays up and IsEnd stays false
            // until it completes.
            MenuNextIcon next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>( RES_NEXT_ICON );
            Vector3 position = m_GetItemWindow.transform.localPosition + m_GetItemWindow.transform.localPosition;

            if ( next_icon )
            {
                yield return StartCoroutine( next_icon.Play( gameObject.transform.parent, position, null ) );
            }
        }
        m_resultPanel.SetActive(false);
        m_isFinished = true;
    }

    /// <summary>
    /// Ends at once: marks IsEnd and deactivates the money window and the money popup, each only if
    /// present.
    /// </summary>
    public void HideWindow()
    {
        m_isFinished = true;

        if( m_moneyWindowData != null && m_moneyWindowData.MoneyWindowObject )
        {
            m_moneyWindowData.MoneyWindowObject.SetActive( false );
        }
        if (m_popupMoney)
        {
            m_popupMoney.gameObject.SetActive(false);
        }
    }

    //タッチ有効になるまでのカウントダウン
    private IEnumerator EnableTouchCountDown(bool _is_touch_wait)
    {
        // Waits m_enableTouchSec of frame time, then either waits for a tap through WaitEnd or
        // finishes at once, depending on _is_touch_wait.
        float count = m_enableTouchSec;

        while(count > 0.0f)
        {
            count -= Time.deltaTime;
            yield return null;
        }
        if(_is_touch_wait)
        {
            StartCoroutine(WaitEnd());
        }
        else
        {
            m_isFinished = true;
        }
    }

    /// <summary>
    /// Waits for _sec of frame time; zero or less ends without entering the loop.
    /// </summary>
    private IEnumerator WaitSec( float _sec )
    {
        float time = 0.0f;
        while( time < _sec )
        {
            time += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Waits for the first tap, then zeroes the working timings and turns off number animations for
    /// the rest of the sequence.
    /// </summary>
    private IEnumerator WaitSkip()
    {
        while( InputTouch.GetTapCount( 0 ) <= 0 ) yield return null;

        m_money_window_data.Skip();
        m_is_skip = true;
    }

    /// <summary>
    /// Waits for a tap, then sets IsEnd.
    /// </summary>
    private IEnumerator WaitEnd()
    {
        while( InputTouch.GetTapCount( 0 ) <= 0 ) yield return null;

        m_isFinished = true;
    }
}
