/*
 * Runs a material quality picker. Setup reads an item's catalogue entry and the player's stock of
 * the three qualities whose ids differ only in the last digit. It pre-fills how many of each to
 * use and lays the window out for either selection or read-only check mode. Play opens it with a
 * tween and reveals the buttons. Plus/minus clicks arrive by object name in OnButtonClick and keep
 * the chosen total no higher than the needed count, and ButtonUpdate refreshes labels and button
 * states after each change. OK or cancel starts End on the Coroutiner that Update advances;
 * callers then read SelectNum and IsSelected.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 武器、アクセ用クラス
/// (IconManager導入につき、武器アクセで分けない）
/// </summary>
public class MenuMaterialSelectWindow : MonoBehaviour
{
	[SerializeField]
	private UIPanel m_panel;

	[SerializeField]
	private UISprite m_cover;		// 素材持ってないときは全体グレー掛ける

	[SerializeField]
	private UISprite m_item_icon;

	[SerializeField]
	private UISprite m_item_icon_bg;

	[SerializeField]
	private UILabel m_item_name;


	[SerializeField]
	private MenuCommonAnimation m_window;

	[SerializeField]
	private UISprite m_window_spr;

	[SerializeField]
	private UILabel m_window_title;

	[SerializeField]
	private GameObject m_ofs_pos;

	[SerializeField]
	private GameObject m_button_parent;

	[SerializeField]
	private GameObject m_button_ok;

	[SerializeField]
	private GameObject m_button_ng;

	/// <summary>
	/// One entry per quality tier, indexed like m_have_num and m_use_num; Setup and ButtonUpdate
	/// index entries 0 to 2, so the array needs at least three.
	/// </summary>
	[System.Serializable]
	private class QualityObjects
	{
		public TweenColorChild m_parent_tween;
		public UISprite m_quality_icon;
		public UILabel m_use_num;
		public UILabelGradation m_have_num;
		public GameObject m_button_parent;
		public BoxCollider m_button_plus;
		public BoxCollider m_button_minus;
	}

	[SerializeField]
	private QualityObjects[] m_quality_objects;

	/// <summary>
	/// End is started on this object and advanced only by the MoveNext call in Update, so nothing
	/// closes while this component is disabled.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	readonly int QUALITY_NUM = 3;

	/// <summary>
	/// Stock and chosen counts per tier; index i stands for item id base + i + 1, where base is the
	/// target id with its last digit taken off.
	/// </summary>
	private int[] m_have_num;
	private int[] m_use_num;
	/// <summary>
	/// Last decimal digit of the item id; tiers whose number i + 1 is below it stay greyed and are
	/// skipped by ButtonUpdate.
	/// </summary>
	private int m_target_quality;

	private int m_need_sum;
	private int m_use_sum;
	/// <summary>
	/// Set when CheckItemNum rejects the request; after that ButtonUpdate no longer touches the OK
	/// button's colour or collider.
	/// </summary>
	private bool m_not_enough;
	private bool m_is_selected;

	private bool m_is_check_mode;

	public System.Action OnStartPre {get;set;}
	public System.Action OnStartPst {get;set;}
	public System.Action OnEndPre {get;set;}
	public System.Action OnEndPst {get;set;}
	public int[] SelectNum { get { return m_use_num; }}
	public bool IsSelected { get { return m_is_selected; } }
	public bool IsUseGrayCover {
		get {
			// White means the cover is shown and clear means hidden; without a cover assigned this
			// reads false.
			return m_cover ? m_cover.color == Color.white : false;
		}
		set {
			if( m_cover ) {
				m_cover.color = value ? Color.white : Color.clear;
			}
		}
	}

// =========================================

	void Awake()
	{
		// Panel and buttons stay hidden until Setup and Play show them.
		if(m_panel) {
			m_panel.gameObject.SetActive(false);
		}

		if(m_button_parent) {
			m_button_parent.SetActive(false);
		}
	}

// =========================================

	// Use this for initialization
	void Start ()
	{

	}

// =========================================

	// Update is called once per frame
	void Update ()
	{
		m_coroutiner.MoveNext();
	}

// =========================================

	public void Setup( uint _item_id, int _num, bool _is_check_mode )
	{
		// A null selection makes Setup pre-fill the counts itself.
		Setup( _item_id, _num, _is_check_mode, null );

	}

// =========================================

	public void Setup( uint _item_id, int _num, bool _is_check_mode, int[] _use_num )
	{
		GDSItemConfig.BaseInfo item_data = GameDataManager.ItemConfig.SearchAll( _item_id );
		// Unknown ids return before anything is shown or reset.
		if( item_data == null ) return;

		m_panel.gameObject.SetActive(true);
		m_is_check_mode = _is_check_mode;

		// 素材選択ウィンドウではT3~T5の被りアイコンのみを使用するので、
		// ベースとなる一番下のランクのタイプ取得も必要
		
		TexMergeCtx tmctx = null;
		tmctx = IconManager.LoadRequestTextureFromItem( _item_id );
		IconManager.CreateRequestNGUIObject(tmctx, m_item_icon.gameObject, false);

		m_have_num = new int[QUALITY_NUM];

		// Example: id 1232 gives target 2 and base 1230, so stock is read for 1231, 1232 and 1233.
		m_target_quality = (int)_item_id % 10;
		uint base_item_id = (uint)(_item_id - m_target_quality);
		for( int i=0; i<QUALITY_NUM; i++ ) {
			m_have_num[i] = (int)PlayDataManager.InventoryStatus.GetItemNum( base_item_id + (uint)i + 1u );
		}

		m_need_sum = _num;
		m_use_sum = 0;

		m_use_num = new int[3];
		if( _use_num == null ) {
			for( int i=0; i<QUALITY_NUM; i++ ) {
				// Tiers below the target, and every tier in check mode, start at zero; the rest
				// are filled greedily from the lowest eligible tier. Example: id 1232, need 5,
				// stock [4,2,6] gives [0,2,3].
				m_use_num[i] = ( _item_id > base_item_id+i+1 || _is_check_mode ) ? 0 : Mathf.Min( m_have_num[i], m_need_sum-m_use_sum );
				m_use_sum += m_use_num[i];
			}
		}
		else {
			for( int i=0; i<QUALITY_NUM; i++ ) {
				// A given selection is copied as is, so it must have at least three entries; it is
				// not checked against stock or need.
				m_use_num[i] = _use_num[i];
				m_use_sum += m_use_num[i];
			}
		}

		ButtonUpdate();

		for( int i=0; i<QUALITY_NUM; i++ ) {
			// Later ButtonUpdate calls skip tiers below the target, so those stay grey and locked
			// for the life of this setup.
			if( _item_id > base_item_id+i+1 || (m_use_num[i] + m_have_num[i] == 0 && !_is_check_mode) ) {
				m_quality_objects[i].m_parent_tween.color = Color.gray;
				m_quality_objects[i].m_button_plus.enabled = false;
				m_quality_objects[i].m_button_minus.enabled = false;
			}
		}

		MenuUtil.SetupItemPlate( m_item_icon_bg, item_data );
		MenuUtil.SetupMenuItemLabel( m_item_name, item_data );

		string temp = GameDataManager.SystemText.SearchTextString("sys_item_num");
		// The format receives an empty string, the item name and the needed count.
		m_item_name.text = string.Format(temp, string.Empty, m_item_name.text, m_need_sum);

		if( m_window_title ) { 
			if( _is_check_mode ) {
				m_window_title.text = GameDataManager.SystemText.SearchTextString("make_menu_quality_select_title", 1);
			} else {
				m_window_title.text = GameDataManager.SystemText.SearchTextString("make_menu_quality_select_title");
			}
		}

		if( _is_check_mode ) {
			// 画像サイズ調整
			if( m_window_spr ) {
				m_window_spr.transform.localScale = new Vector3( 592, 252, 1 );
				m_window_spr.transform.localPosition = new Vector3( 0, -8, 0 );
			}

			// ウィンドウ位置調整
			if( m_ofs_pos ) {
				m_ofs_pos.transform.localPosition = new Vector3( 0, -100, 0 );
			}

			// ボタン位置調整
			if( m_button_ng ) {
				m_button_ng.SetActive( false );
			}

			if( m_button_ok ) {
				m_button_ok.transform.localPosition = new Vector3( 320, -980, 0 );
			}

			for( int i=0; i<QUALITY_NUM; i++ ) {
				m_quality_objects[i].m_button_parent.SetActive( false );
				m_quality_objects[i].m_use_num.gameObject.SetActive( false );

				m_quality_objects[i].m_have_num.TopColor = Color.white;
				m_quality_objects[i].m_have_num.BottomColor = Color.white;
				m_quality_objects[i].m_quality_icon.transform.localPosition = new Vector3( 29, -12, 0 );
			}
		}
		else {
			m_button_parent.SetActive(true);
			// OK starts disabled unless the pre-filled total already equals the need.
			if( m_use_sum < m_need_sum ) {
				TweenColorChild tw = m_button_ok.GetComponent<TweenColorChild>();
				if( tw ) {
					tw.color = Color.gray;
					
				}
				BoxCollider col = m_button_ok.GetComponent<BoxCollider>();
				if( col ) {
					col.enabled = false;
				}
			}

			// The button parent was just switched on because GetComponentInChildren skips inactive
			// objects by default; it is hidden again below and shown by Play.
			UILabelGradation label = m_button_ok.GetComponentInChildren<UILabelGradation>();

			if( !MenuMake_SubMake.CheckItemNum( _item_id, (uint)_num ) ) {
				m_not_enough = true;
				if( label ) {
					Debug.Log(GameDataManager.SystemText.SearchTextString("make_menu_button_short"));
					label.text = GameDataManager.SystemText.SearchTextString("make_menu_button_short");
					label.TopColor = new Color32(255,50,50,255);
					label.BottomColor = new Color32(255,50,50,255);
					label.color = Color.white;
				}
			}
			else {
				if( label ) {
					label.text = GameDataManager.SystemText.SearchTextString("sys_ok", 1);
				}
			}

			m_button_parent.SetActive(false);
		}
	}

// =========================================

	public void Play()
	{
		// Without m_window nothing happens; the buttons become clickable only when the opening
		// tween (list 0) completes.
		if( m_window ) {
			if( OnStartPre != null ) {
				OnStartPre();
			}
			m_window.PlayListIndex = 0;
			m_window.OnCompeteFunc = () =>
			{
				if( m_button_parent ) {
					m_button_parent.SetActive( true );
				}

				if( OnStartPst != null ) {
					OnStartPst();
				}
			};

			m_window.RunTween();

		}
	}

// =========================================

	private IEnumerator End( bool _is_selected )
	{
		yield return null;
		// Runs a frame after the click that started it.
		m_is_selected = _is_selected;

		if( OnEndPre != null ) {
			OnEndPre();
		}
		if( m_button_parent ) {
			m_button_parent.SetActive(false);
		}

		if( m_window ) {
			m_window.PlayListIndex = 1;
			// The closing tween (list 1) deactivates this object before OnEndPst, so IsSelected
			// and SelectNum are final by then.
			m_window.OnCompeteFunc = () =>
			{
				gameObject.SetActive(false);

				if( OnEndPst != null ) {
					OnEndPst();
				}
			};

			m_window.RunTween();
		}

	}

// =========================================

	void OnButtonClick( GameObject _obj )
	{
		string name = _obj.name;

		if( name=="btn_mat_ok" || name=="btn_mat_can" ) {
			m_coroutiner.Start( End( name=="btn_mat_ok" ? true : false ) );
		}
		else {
			// Other buttons carry a sign letter at index 4 and a 1-based tier number from index 5;
			// "p" adds one, anything else subtracts. The uint cast rejects negative ids and ids of
			// 3 or more.
			int id = int.Parse(name.Substring(5)) - 1;
			if( (uint)id >= QUALITY_NUM ) return;
			int point = name.Substring(4, 1) == "p" ? 1 : -1;
			m_use_num[id] += point;
			m_use_sum += point;

			// Over the need, one unit is taken from the first other tier that has any. Example:
			// need 3, uses [0,2,1], plus on tier 2 gives [0,3,1], then [0,3,0].
			if( m_use_sum > m_need_sum ) {
				for( int i=0; i<QUALITY_NUM; i++ ) {
					if( i == id ) continue;
					if( m_use_num[i] > 0 ) {
						m_use_num[i]--;
						m_use_sum--;
						break;
					}
				}
			}
		}

		ButtonUpdate();

	}

// =========================================

	private void ButtonUpdate()
	{
		for( int i=0; i<QUALITY_NUM; i++ ) {
			m_quality_objects[i].m_use_num.text = m_use_num[i].ToString();
			// Shows stock left after the choice, capped at 99 for the label.
			m_quality_objects[i].m_have_num.text = Mathf.Min(m_have_num[i]-m_use_num[i],99).ToString();


			if( i+1 < m_target_quality ) continue;

			bool is_lack = ( m_use_num[i] == 0 );
			m_quality_objects[i].m_button_minus.enabled = is_lack ? false : true;
			UISprite spr = m_quality_objects[i].m_button_minus.GetComponentInChildren<UISprite>();
			if( spr ) {
				spr.color = is_lack ? Color.gray : Color.white;
			}

			// Plus locks once the tier's whole stock or the full need is chosen from it alone.
			is_lack = ( m_use_num[i] == m_have_num[i] || m_use_num[i] == m_need_sum );
			m_quality_objects[i].m_button_plus.enabled = is_lack ? false : true;
			spr = m_quality_objects[i].m_button_plus.GetComponentInChildren<UISprite>();
			if( spr ) {
				spr.color = is_lack ? Color.gray : Color.white;
			}
		}

		// Only in selection mode with enough material does OK unlock, and only when the total
		// exactly matches the need.
		if( !m_not_enough && !m_is_check_mode ) {
			TweenColorChild tw = m_button_ok.GetComponent<TweenColorChild>();
			if( tw ) {
				tw.color = m_use_sum == m_need_sum ? Color.white : Color.gray;;
			}

			BoxCollider col = m_button_ok.GetComponent<BoxCollider>();
			if( col ) {
				col.enabled = ( m_use_sum == m_need_sum );
			}
		}

	}

}
