/*
 * Controls the monster-type filter popup of the monster book. Initialize stores the UI objects and
 * builds the tween pairs. Show activates the popup and plays the entry transition, lighting the
 * check mark of the current type, Bye plays the leave transition, and Hide deactivates it.
 * Transitions run as coroutines on a Coroutiner advanced from Update, so they progress only while
 * this object is active. Button position maps to monster type: the button at position n stands for
 * type value n, both for check marks and in GetMonsterType.
 */
using UnityEngine;

/// <summary>
/// モンスター図鑑:モンスターフィルタUIパーツ監視クラス
/// </summary>
public class PictorialBookMonsterFilter : MonoBehaviour
{
	/// <summary>
	/// Tags are matched by exact equality with each tweener's callWhenFinished; a tag with no
	/// matching tweener leaves null in its pairs.
	/// </summary>
	private const string TWEENTAG_FORE = "TAG_BACK";
	private const string TWEENTAG_FORE_HALF = "TAG_BACK_GROUND";
	private const string CHECK_OBJ_NAME = "Check";

	// メンバ変数
	bool		m_is_show;
	Coroutiner	m_coroutiner = new Coroutiner();
	GameObject	m_back_ground;
	GameObject[]	m_buttons;
	GameObject	m_window_root;
	GameObject	m_cancel_button;
	MenuCommonAnimation	m_window_anime;
	MenuTransitioner.Pair[]	m_enter_data;
	MenuTransitioner.Pair[]	m_leave_data;

	/// <summary>
	/// メニュー表示状況チェック用プロパティ
	/// </summary>
	public bool IsShow{ get{ return m_is_show; } }

	/// <summary>
	/// 初期化用パラメータ
	/// </summary>
	public class InitialParam
	{
		public GameObject Root;
		public GameObject[]	FilterButtons;
		public GameObject CancelButton;
		public GameObject BackGround;
		public GameObject WindowRoot;
		public GameObject TweenList;
	}

	/// <summary>
	/// 初期化処理
	/// </summary>
	/// <param name="_param">UIパーツの初期化用パラメータ</param>
	public void Initialize( InitialParam _param ){
		m_back_ground = _param.BackGround;
		m_buttons = _param.FilterButtons;
		m_window_root = _param.WindowRoot;
		m_cancel_button = _param.CancelButton;
		
		UITweener tween_fore = null;
		UITweener tween_fore_half = null;
		UITweener[] list = _param.TweenList.GetComponents<UITweener>();
		if( list != null ){
			foreach( UITweener tween in list ){
				if( tween.callWhenFinished == TWEENTAG_FORE ){
					tween_fore = tween;
				}else if( tween.callWhenFinished == TWEENTAG_FORE_HALF ){
					tween_fore_half = tween;
				}
			}
		}

		// The background moves with the half tween and the cancel button with the other one;
		// leaving also moves the window root.
		m_enter_data = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( tween_fore_half, m_back_ground, false ),
			new MenuTransitioner.Pair( tween_fore, m_cancel_button, false ),
		};
		m_leave_data = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( tween_fore_half, m_back_ground, false ),
			new MenuTransitioner.Pair( tween_fore, m_cancel_button, false ),
			new MenuTransitioner.Pair( tween_fore, m_window_root, false ),
		};

		// 最初は表示しない
		gameObject.SetActive( false );
		// Starts hidden; Show relies on the buttons and pairs stored here, so it must come after
		// Initialize.
		m_is_show = false;
	}

	/// <summary>
	/// フィルター画面の表示を行う
	/// </summary>
	/// <param name="_type">表示するモンスタータイプ.この時点でカーソルの色を切り替える</param>
	/// <param name="_end_action">表示処理完了後に処理を行いたい場合に使用(ボタン入力等の操作制限したい場合)</param>
	public void Show( GDSCharaConfig.MONSTER_TYPE _type, System.Action _end_action = null ){
		gameObject.SetActive( true );
		m_is_show = true;
		// ボタンのカーソル表示を切り替える
		int index = 0;
		foreach( GameObject obj in m_buttons ){
			Transform check_obj = obj.transform.Find( CHECK_OBJ_NAME );
			if( check_obj != null ){
				// Only the button whose position equals the type value shows its check child; for
				// example, type 2 lights the third button.
				check_obj.gameObject.SetActive( index == (int)_type );
			}
			index ++;
		}
		// トランジション・アニメーションの開始
		MenuTransitioner.SetupTransition( m_enter_data, false );
		// Disabling and re-enabling makes Unity call OnDisable and OnEnable again, so the window
		// animation restarts on every show.
		MenuCommonAnimation anime = m_window_root.GetComponent<MenuCommonAnimation>();
		if( anime != null ){
			anime.enabled = false;
			anime.enabled = true;
		}
		m_coroutiner.Start(
			MenuTransitioner.StartTransition( m_enter_data, false, _end_action )
		);
	}

	/// <summary>
	/// フィルター画面を非表示にするアニメーションを再生する
	/// </summary>
	/// <param name="_end_action">アニメーション再生完了後に処理を行いたい場合に使用(Hideする)</param>
	public void Bye( System.Action _end_action = null ){
		MenuCommonAnimation anime = m_window_root.GetComponent<MenuCommonAnimation>();
		if( anime != null ){
			anime.enabled = false;
		}
		// Bye does not deactivate the object; the close is finished only when Hide is passed as
		// the end action or called later.
		m_coroutiner.Start(
			MenuTransitioner.StartTransition( m_leave_data, true, _end_action )
		);
	}

	/// <summary>
	/// フィルター画面の表示を止める
	/// </summary>
	public void Hide(){
		m_is_show = false;
		// Deactivating the object also stops Update, so a transition still in progress is no
		// longer advanced.
		gameObject.SetActive( false );
	}

	/// <summary>
	/// フィルターのカーソル位置をチェックする
	/// </summary>
	/// <param name="_type">カーソルを表示する場所(タイプ)</param>
	public void Check( GDSCharaConfig.MONSTER_TYPE _type ){
// 選択タイプに合わせて選択されたカーソルに更新
		int index = 0;
		foreach( GameObject obj in m_buttons ){
			Transform check_obj = obj.transform.Find( CHECK_OBJ_NAME );
			if( check_obj != null ){
				check_obj.gameObject.SetActive( index == (int)_type );
			}
			index ++;
		}
	}

	/// <summary>
	/// フィルター画面にあるボタンをクリックした場合に呼ばれるよていの関数
	/// engine上から貼り付けられている
	/// </summary>
	/// <param name="_button_obj">クリックされたボタンオブジェクト</param>
	/// <returns>フィルターに更新するタイプ</returns>
	public GDSCharaConfig.MONSTER_TYPE GetMonsterType( GameObject _button_obj ){
		int index = 0;
		foreach( GameObject obj in m_buttons ){
			if( obj == _button_obj ){
				// The position is cast straight to the enum, so the button order must follow the
				// enum's values.
				return (GDSCharaConfig.MONSTER_TYPE)index;
			}
			index ++;
		}
		// An object that is none of the filter buttons maps to NONE (all types).
		return GDSCharaConfig.MONSTER_TYPE.NONE;
	}

	/// <summary>
	/// フィルター画面にあるボタンをクリックした場合に呼ばれるよていの関数
	/// engine上から貼り付けられている
	/// </summary>
	/// <param name="_button_obj">クリックされたボタンオブジェクト</param>
	/// <returns>ボタンに表示されているファミリー名</returns>
	public string GetMonsterFamilyName( GameObject _button_obj ){
		// クリックレスポンダから情報を取得できなかったので応急処置
		// ※レスポンダーではGetComponentInChildrenが無かったので
		// 　リスト側のスクリプトを作りながら这っていこうとも思ったが
		// 　既存の機能で行いたかったので断念
		UILabel lable = _button_obj.GetComponentInChildren<UILabel>();
		if( lable != null ){
			// Returns the text of the first UILabel found on the button or its children, or an
			// empty string when there is none.
			return lable.text;
		}
		return string.Empty;
	}

	/// <summary>
	/// フレーム更新
	/// </summary>
	private void Update()
	{
		// Advances the running transition by one step each frame.
		m_coroutiner.MoveNext();
	}
}
