/*
 * A yes/no dialog, driven as a coroutine, whose buttons react only while it is waiting. Awake
 * caches every child collider and disables them. Show stores the PARAM, fills the labels, plays
 * intro animation 0, enables the colliders and waits until a button handler sets m_Result (OK = 0,
 * CANCEL = 1) and moves the status off LOOP. It then invokes OnEndCallback. Hide plays animation 1
 * and deactivates the object. Subclasses can supply quantities and prices through the virtual
 * PARAM members, ResultNum and OnActive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuSelect : MonoBehaviour
{
	public const int OK = 0;
	public const int CANCEL = 1;

	public enum MODE
	{
		NORMAL,		//通常、数値指定なし
		SHOP_BUY,	//ショップで購入
		SHOP_SELL,	//ショップで売却
	}

	public enum STATUS
	{
		/// <summary>
		/// LOOP while Show or ReStart is waiting for a button press.
		/// </summary>
		LOOP,	//ループ
		NONE,
	}
	
		[SerializeField] public int	m_Result;
		[SerializeField]public PARAM				m_Param;
		[SerializeField]public UIPanel			m_Window;
		[SerializeField]public UILabel			m_TitleLabel;
		[SerializeField]public UILabel			m_YesLabel;
		[SerializeField]public UILabel			m_NoLabel;
		[SerializeField]public MenuCommonButton	m_YesButton;

		public int Result { get { return m_Result; } }

        /// <summary>
        /// Always 0 here; only an override can return an entered quantity.
        /// </summary>
        public virtual int ResultNum { get { return 0; } }

		[SerializeField]public STATUS m_Status = STATUS.NONE;
		public System.Action OnEndCallback { get; set; }

		/// <summary>
		/// Every value-returning member returns 0 here, so numeric or shop data has to come from a
		/// subclass.
		/// </summary>
		public class PARAM
		{
			public MODE				m_Mode;
			public string			m_TitleText = string.Empty;
			public string			m_YesText = string.Empty;
			public string			m_NoText = string.Empty;
			public bool				m_YesLightDown;
			
			public virtual int		Min { get { return 0; } }
			public virtual int		Max { get { return 0; } }
			public virtual int		InitNum { get { return 0; } }
			public virtual int		IncValue { get { return 0; } }
			public virtual uint		ItemId { get { return 0; } }
			public virtual uint		ItemNum { get { return 0; } }
			public virtual int		Price { get { return 0; } }
			public virtual int		Money { get { return 0; } }
			public virtual int Need { get { return 0; } set{} }
			public virtual int Stock { get { return 0; } set{}}
		}

		/// <summary>
		/// Filled only once, in Awake, so colliders added to children later are never toggled.
		/// </summary>
		List<Collider> m_list_collider = new List<Collider>();

		void Awake()
		{
			foreach( var col in this.GetComponentsInChildren<Collider>() )
			{
				m_list_collider.Add( col );
			}

			// The dialog cannot be pressed until Show finishes its intro animation.
			this.SetEnableUI( false );
		}

		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {

		}

	//ボタンを押す
	//////////////////////////////////////
	public void OnYesButtonClick()
	{
		// Ignores presses outside the waiting loop, so a second press cannot overwrite the first
		// result.
		if ( m_Status != STATUS.LOOP ) return;
		m_Result = 0;
		m_Status = STATUS.NONE;
		SetEnableUI( false );
	}

	public void OnNoButtonClick()
	{
		if ( m_Status != STATUS.LOOP ) return;
		m_Result = 1;
		m_Status = STATUS.NONE;
		SetEnableUI( false );
	}

	//開始
	public IEnumerator Show( PARAM _param )
	{
		m_Param = _param;
		m_Status = STATUS.LOOP;

		this.gameObject.SetActive( true );
		if ( m_YesButton != null )
		{
			MenuUtil.SetLightDown( m_YesButton.gameObject, _param.m_YesLightDown );
		}
		// Colliders stay off during the intro animation, so nothing can be pressed mid-tween.
		SetEnableUI( false );

		//----当たり判定接続用のカメラを有効にする
		UICamera camera = this.gameObject.GetComponentInChildren<UICamera>();
		if ( camera != null && camera.enabled == false ) camera.enabled = true;

		// The hook runs before the labels are filled, so a subclass's label writes are
		// overwritten.
		OnActive();

		m_TitleLabel.text = _param.m_TitleText;
		m_YesLabel  .text = _param.m_YesText;
		m_NoLabel   .text = _param.m_NoText;

		bool is_end = false;
		var canm = m_Window.gameObject.GetComponent<MenuCommonAnimation>();
		if ( canm )
		{
			canm.StopTween();
			canm.PlayListIndex = 0;	//----出て来るアニメ
			// The completion callback flips a local flag that the loop below polls once per frame.
			// Without a MenuCommonAnimation, this wait is skipped.
			canm.OnCompeteFunc = () => { is_end = true; };
			canm.RunTween();
			while( !is_end ) yield return null;
		}
		
		SetEnableUI( true );
		
		while( m_Status == STATUS.LOOP ) yield return null;

		//----OKかNOを選んだ後。コールバックがあれば、コールバックを呼ぶ
		if ( this.OnEndCallback != null )
		{
			// Runs before Hide, so the window is still visible when the callback fires.
			this.OnEndCallback();
		}
	}

    //再開始
    //途中からウィンドウを描画する用
    public IEnumerator ReStart()
    {
        // Reuses the previous PARAM, labels and animation state and does not invoke OnEndCallback.
        m_Status = STATUS.LOOP;

        this.gameObject.SetActive(true);

        SetEnableUI(true);

        while (m_Status == STATUS.LOOP) yield return null;
    }

	//終了
	public IEnumerator Hide()
	{
		bool is_end = false;
		var canm = m_Window.gameObject.GetComponent<MenuCommonAnimation>();
		if ( canm )
		{
			canm.PlayListIndex = 1;	//----消えるアニメ
			canm.OnCompeteFunc = () => { is_end = true; };
			canm.RunTween();
			while( !is_end ) yield return null;
		}
		
		this.gameObject.SetActive( false );
	}

	public virtual void OnActive() { }

	//コライダーを一括で取られるようにしておく
	void SetEnableUI( bool _enable )
	{
		foreach( var col in m_list_collider )
		{
			col.enabled = _enable;
		}
	}
	
}
