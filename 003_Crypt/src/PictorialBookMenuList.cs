/*
 * Holds inspector-assigned objects for the pictorial book menus in nested serializable groups and
 * exposes them through read-only properties. It also routes UI callbacks: each private On method
 * maps to one ButtonType and calls a CallEvent overload, which looks up a handler that other code
 * registered through SetCallBackEvent. Click, press and drag handlers live in three separate
 * arrays indexed by the enum value, so one ButtonType can hold one handler of each kind. Empty
 * slots are skipped without any effect.
 */
using System;
using UnityEngine;

// 図鑑メニューリストサンプル
[Serializable]
public class PictorialBookMenuList : MonoBehaviour
{
    // ボタンの種別定義
    public enum ButtonType
    {
        TopNote,                // [トップメニュー] マスターノート押下.

        TopCancel,              // [トップメニュー] キャンセル押下.

        MonsterListView,        // [モンスターリスト] チラ見せ部分押下.

        MonsterListCancel,      // [モンスターリスト] キャンセル部分押下.

        MonsterPageNextPage,    // [モンスターページ] 次ページボタン押下.
        MonsterPagePrevPage,    // [モンスターページ] 前ページボタン押下.
        MonsterPageNextData,    // [モンスターページ] 次データボタン押下.
        MonsterPagePrevData,    // [モンスターページ] 前データボタン押下.
        MonsterPageCancel,      // [モンスターページ] キャンセルボタン押下.

        /// <summary>
        /// Receives both press and drag events, which are stored in separate arrays.
        /// </summary>
        MonsterPageBackTop,     // [モンスターページ] ボタンパネル押下.(上部)
        MonsterPageBackBottom,  // [モンスターページ] ボタンパネル押下.(下部).
        /// <summary>
        /// Only press events are forwarded for the slider.
        /// </summary>
        MonsterSlider,          // [モンスターページ] スライダー押下.

        MonsterListFilter,      // [モンスターリスト] フィルター押下.
        MonsterFilterCancel,    // [フィルターページ] キャンセル押下.
        MonsterFilterFamily,    // [フィルターページ] 家族ボタン押下.
    };

    // 押された時の処理宣言.
    public delegate bool ButtonPress( GameObject _obj, bool _is_press );

    // 押した時の処理宣言.
    public delegate bool ButtonClick( GameObject _obj );

    // スクロールバーの時やドラッグ時の処理宣言.
    public delegate bool ButtonDrag( GameObject _obj, Vector2 _delta );

    /// <summary>
    /// Each group below is filled in the inspector; this class only stores the references and
    /// returns them.
    /// </summary>
    [SerializeField]
    private ScriptParam m_scriptParam;
    [SerializeField]
    private ShareParam m_shareMenu;             // 共有.
    [SerializeField]
    private TopMenuParam m_topMenu;             // トップメニュー.
    [SerializeField]
    private MonsterParam m_monsterMenu;         // モンスターメニュー.
    [SerializeField]
    private MonsterListParam m_monsterList;     // モンスター一覧メニュー.
    [SerializeField]
    private MonsterPageParam m_monsterPage;     // モンスター詳細メニュー.
    [SerializeField]
    private MonsterFilterParam m_monsterFilter; // モンスターフィルターメニュー.

    /// <summary>
    /// Sized by the number of ButtonType values (15), so a cast enum value is a valid index only
    /// while the values run contiguously from 0.
    /// </summary>
    private ButtonClick[] m_click_list = new ButtonClick[Enum.GetValues( typeof( ButtonType ) ).Length];
    private ButtonPress[] m_press_list = new ButtonPress[Enum.GetValues( typeof( ButtonType ) ).Length];
    private ButtonDrag[] m_drag_list = new ButtonDrag[Enum.GetValues( typeof( ButtonType ) ).Length];

    public ScriptParam Param { get { return m_scriptParam; } }            // パラメータ.
    public ShareParam ShareMenu { get { return m_shareMenu; } }           // 共有.
    public TopMenuParam TopMenu { get { return m_topMenu; } }             // トップメニュー.
    public MonsterParam MonsterMenu { get { return m_monsterMenu; } }     // モンスターメニュー.
    public MonsterListParam MonsterList { get { return m_monsterList; } } // モンスター一覧メニュー.
    public MonsterPageParam MonsterPage { get { return m_monsterPage; } } // モンスター詳細メニュー.
    public MonsterFilterParam MonsterFilter { get { return m_monsterFilter; } } // モンスターフィルターメニュー.

    // ボタンクリックイベントを登録.
    public void SetCallBackEvent( ButtonType _type, ButtonClick _event )
    {
        // Overwrites any click handler already in this slot; passing null clears it.
        m_click_list[(int)_type] = _event;
    }

    // ボタンを押した時のイベントを登録.
    public void SetCallBackEvent( ButtonType _type, ButtonPress _event )
    {
        // One press handler per type; it is kept apart from click and drag handlers of the same
        // type.
        m_press_list[(int)_type] = _event;
    }

    // ボタンをドラッグした時のイベントを登録.
    public void SetCallBackEvent( ButtonType _type, ButtonDrag _event )
    {
        // One drag handler per type, replaced on each registration.
        m_drag_list[(int)_type] = _event;
    }

    // コールバック用.
    // [トップメニュー] マスターノート押下.
    private void OnTopNoteClick( GameObject _obj )
    {
        // Each click callback forwards the clicked object unchanged to the handler for its type.
        CallEvent( ButtonType.TopNote, _obj );
    }
    // コールバック用.
    // [トップメニュー] キャンセル押下.
    private void OnTopCancelClick( GameObject _obj )
    {
        CallEvent( ButtonType.TopCancel, _obj );
    }
    // コールバック用.
    // [モンスターリスト] チラ見せ部分押下.
    private void OnMonsterListViewClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterListView, _obj );
    }
    // コールバック用.
    // [モンスターリスト] キャンセル部分押下.
    private void OnMonsterListCancelClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterListCancel, _obj );
    }
    // コールバック用.
    // [モンスターページ] 次ページボタン押下.
    private void OnMonsterPageNextPageClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterPageNextPage, _obj );
    }
    // コールバック用.
    // [モンスターページ] 前ページボタン押下.
    private void OnMonsterPagePrevPageClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterPagePrevPage, _obj );
    }
    // コールバック用.
    // [モンスターページ] 次データボタン押下.
    private void OnMonsterPageNextDataClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterPageNextData, _obj );
    }
    // コールバック用.
    // [モンスターページ] 前データボタン押下.
    private void OnMonsterPagePrevDataClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterPagePrevData, _obj );
    }
    // コールバック用.
    // [モンスターページ] キャンセルボタン押下.
    private void OnMonsterPageCancelClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterPageCancel, _obj );
    }
    // コールバック用.
    // [モンスターページ] ボタンパネル(上)押下.
    private void OnMonsterPageBackTopPress( MenuCommonButton.PressInfo _info )
    {
        // Passes the pressed flag from PressInfo, so one handler receives both the press and the
        // release.
        CallEvent( ButtonType.MonsterPageBackTop, _info.m_game_object, _info.m_is_pressed );
    }
    // コールバック用.
    // [モンスターページ] ボタンパネル(上)ドラッグ.
    private void OnMonsterPageBackTopDrag( MenuCommonButton.DragInfo _info )
    {
        // Same ButtonType as the press above, but the drag overload reads m_drag_list, so the two
        // handlers coexist.
        CallEvent( ButtonType.MonsterPageBackTop, _info.m_game_object, _info.m_delta );
    }
    // コールバック用.
    // [モンスターページ] スライダー押下.
    private void OnMonsterSliderPress( MenuCommonButton.PressInfo _info )
    {
        CallEvent( ButtonType.MonsterSlider, _info.m_game_object, _info.m_is_pressed );
    }
    // コールバック用.
    // [モンスターページ] ボタンパネル(下)押下.
    private void OnMonsterPageBackBottomPress( MenuCommonButton.PressInfo _info )
    {
        CallEvent( ButtonType.MonsterPageBackBottom, _info.m_game_object, _info.m_is_pressed );
    }
    // コールバック用.
    // [モンスターページ] ボタンパネル(下)ドラッグ.
    private void OnMonsterPageBackBottomDrag( MenuCommonButton.DragInfo _info )
    {
        // The lower panel mirrors the upper one, using its own ButtonType for both press and drag.
        CallEvent( ButtonType.MonsterPageBackBottom, _info.m_game_object, _info.m_delta );
    }
    // コールバック用.
    // [モンスターリスト] ボタンパネル(フィルター)押下.
    private void OnMonsterListFilterClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterListFilter, _obj );
    }
    // コールバック用.
    // [モンスターフィルター] キャンセルボタン押下.
    private void OnMonsterFilterCancelClick( GameObject _obj )
    {
        CallEvent( ButtonType.MonsterFilterCancel, _obj );
    }
    // コールバック用.
    // [モンスターフィルター] ボタンパネル(家族)押下.
    private void OnFilterButtonClick( GameObject _obj )
    {
        // Every filter button that calls this maps to MonsterFilterFamily, and the clicked object
        // passed on is the only thing that tells them apart.
        CallEvent( ButtonType.MonsterFilterFamily, _obj );
    }

    // ボタンを押した時のイベント呼び出し.
    private void CallEvent( ButtonType _type, GameObject _obj )
    {
        // ボタンクリックイベントが設定されていたら処理を呼び出す.
        if( m_click_list[(int)_type] != null )
        {
            // The handler's result is written to the debug log and is not used otherwise.
            bool result = m_click_list[(int)_type]( _obj );
            Debug.Log( _type.ToString() + " Click. (Event Result:" + result + ")" );
        }
    }

    // ボタンを押した時のイベント呼び出し.
    private void CallEvent( ButtonType _type, GameObject _obj, bool _is_press )
    {
        // 押す用のボタンイベントが設定されていたら処理を呼び出す.
        if( m_press_list[(int)_type] != null )
        {
            // The press handler's bool result is discarded.
            m_press_list[(int)_type]( _obj, _is_press );
        }
    }

    // ボタンをドラッグした時のイベント呼び出し.
    private void CallEvent( ButtonType _type, GameObject _obj, Vector2 _delta )
    {
        // ドラッグ用ボタンイベントが設定されていたら処理を呼び出す.
        if( m_drag_list[(int)_type] != null )
        {
            // The drag delta is passed through without scaling.
            m_drag_list[(int)_type]( _obj, _delta );
        }
    }

    // スクリプト用パラメータ.
    [Serializable]
    public class ScriptParam
    {
        /// <summary>
        /// Inspector-editable speeds with their defaults; nothing in this class reads them.
        /// </summary>
        public float CameraRotSpeed = 1.0f;
        public float CameraRotSpeedMax = 90.0f;
        public float CameraMoveSpeed = 1.0f;
        public float CameraMoveSpeedMax = 0.1f;
        public float CameraZoomSpeed = 1.0f;
        public float CameraZoomSppedMax = 0.5f;
    }

    // 共有用パラメータ.
    [Serializable]
    public class ShareParam
    {
        public TitleParam TitleMenu;
        public CancelParam CancelMenu;
    }

    [Serializable]
    public class TitleParam
    {
        public enum TextType
        {
            /// <summary>
            /// Each value is an index into TitleList, so the list order must follow these numbers.
            /// </summary>
            Note = 0,
            Monster = 1,
        }
        public GameObject Root;
        public GameObject[] TitleList;

        public void ChangeTitle( TextType _type )
        {
            int index = (int)_type;
            // An index past the list or a null entry leaves every title as it was; otherwise all
            // entries are hidden and only the chosen one is shown, for example Monster shows entry
            // 1.
            if( index < TitleList.Length && TitleList[index] != null )
            {
                foreach( var v in TitleList )
                {
                    v.SetActive( false );
                }
                TitleList[index].SetActive( true );
            }
        }
    }

    [Serializable]
    public class CancelParam
    {
        public enum CancelType
        {
            /// <summary>
            /// Each value is an index into CancelList, in the same way as TitleParam.
            /// </summary>
            Top = 0,
            MonsterList = 1,
            MonsterPage = 2,
        }
        public GameObject Root;
        public GameObject[] CancelList;

        public void ChangeCancel( CancelType _type )
        {
            int index = (int)_type;
            // Uses the same rule as ChangeTitle: no change on a bad index or a null entry;
            // otherwise exactly the chosen entry stays active.
            if( index < CancelList.Length && CancelList[index] != null )
            {
                foreach( var v in CancelList )
                {
                    v.SetActive( false );
                }
                CancelList[index].SetActive( true );
            }
        }
    }

    // トップメニュー用パラメータ.
    [Serializable]
    public class TopMenuParam
    {
        public GameObject Root;
        public GameObject BackGround;
        /// <summary>
        /// Inspector references for the top menu, stored here without any logic of their own.
        /// </summary>
        public GameObject[] NoteButtons;
        public GameObject TweenList;
    }

    // モンスターメニュー用パラメータ.
    [Serializable]
    public class MonsterParam
    {
        /// <summary>
        /// Family holds one object per family, as set in the inspector.
        /// </summary>
        public GameObject[] Family;
        public GameObject TweenList;
        public GameObject BackRoot;
        public GameObject BackGround;
    }

    // モンスターリスト用パラメータ.
    [Serializable]
    public class MonsterListParam
    {
        public GameObject Root;
        public GameObject BackGround;
        public GameObject DragPanel;
        /// <summary>
        /// Holds the list's conveyor and scroll-bar references; ScrollBarWidth and ScrollBarLength
        /// are plain inspector values.
        /// </summary>
        public MenuCommonConveyor Conveyor;
        public GameObject ListItem;
        public UIScrollBar Scroll;
        public GameObject ScrollPanel;
        public float ScrollBarWidth;
        public float ScrollBarLength;
        public GameObject FilterButton;
    }

    // モンスター詳細メニュー用.
    [Serializable]
    public class MonsterPageParam
    {
        public GameObject Root;
        public GameObject BackGround;
        public GameObject DataBackGround;
        public UITweener ButtonBright;
        public GameObject TweenList;
        public GameObject TopData;
        public GameObject BottomData;
        public GameObject BottomDataLamp;
        public GameObject Buttons;
        public GameObject Slider;

        /// <summary>
        /// These fields share names with PictorialBook3DView.InitialParam, but ReferencePoint,
        /// ModelParent and LightParent are GameObjects here, while InitialParam takes Transforms.
        /// </summary>
        public Camera Camera;
        public GameObject ReferencePoint;
        /// <summary>
        /// Names a child path under ReferencePoint, as PictorialBook3DView looks it up with
        /// Transform.Find.
        /// </summary>
        public string CameraPointName;
        public GameObject ModelParent;
        public GameObject LightParent;
        public MeshRenderer Floor;
        /// <summary>
        /// Defaults to white until set in the inspector.
        /// </summary>
        public Color ShadowColor = Color.white;
        public Shader ShadowShader;
        /// <summary>
        /// These are copied into InitialParam by the caller.
        /// </summary>
        public float LargeHeight;
        public float LargeWidth;
        public float InitialCameraAngle;
    }

    // モンスターフィルターメニュー用.
    [Serializable]
    public class MonsterFilterParam
    {
        public GameObject Root;
        /// <summary>
        /// The buttons whose clicks reach OnFilterButtonClick are stored here alongside the window
        /// and cancel objects.
        /// </summary>
        public GameObject[] FilterButtons;
        public GameObject CancelButton;
        public GameObject BackGround;
        public GameObject WindowRoot;
        public GameObject TweenList;
    }

}
