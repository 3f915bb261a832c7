/// <summary>
/// MenuItem共通数選択ポップアップ
/// </summary>
public class MenuNumSelect : MenuSelect
{

	//--メンバー----------------------------------
	public class NUM_SELECT_PARAM : MenuSelect.PARAM
	{
		/// <summary>
		/// Defaults come from the field initialisers: Min 1, Max 99, InitNum 1, IncValue 1.
		/// </summary>
		public NUM_SELECT_PARAM (){
		}

		//継承
		public int		m_Min = 1;				// 選択数の最小値
		public int		m_Max = 99;				// 選択数の最大値
		public int		m_InitNum = 1;			// 選択数の初期値
		public int		m_IncValue = 1;			// 増減の値

		public uint		m_ItemId = 0;			// アイテムID
		public uint		m_ItemNum = 1;			// アイテム個数
		public int		m_Price = 0;			// アイテムの1つあたりの値段
		public int		m_Money = 0;			// 現在のお金

		public override int Min					{ get{ return m_Min; } }
		public override int Max					{ get{ return m_Max; } }
		public override int InitNum				{ get{ return m_InitNum; } }
		public override int IncValue			{ get{ return m_IncValue; } }

		public override uint ItemId				{ get{ return m_ItemId; } }
		public override uint ItemNum			{ get{ return m_ItemNum; } }
		public override int Price				{ get{ return m_Price; } }
		public override int Money				{ get{ return m_Money; } }

		/// <summary>
		/// Need and Stock alias Price and Money, so setting Need overwrites m_Price and setting
		/// Stock overwrites m_Money.
		/// </summary>
		public override int Need				{ get{ return m_Price; } set{ this.m_Price = value; } }
		public override int Stock				{ get{ return m_Money; } set{ this.m_Money = value; } }
	}

	[UnityEngine.SerializeField]
	public UILabel				m_NumLabel;
	[UnityEngine.SerializeField]
	public MenuCommonButton		m_Minus10Button;
	[UnityEngine.SerializeField]
	public MenuCommonButton		m_MinusButton;
	[UnityEngine.SerializeField]
	public MenuCommonButton		m_PlusButton;
	[UnityEngine.SerializeField]
	public MenuCommonButton		m_Plus10Button;

	//継承
	public int				m_ResultNum;			// 選択結果の数
	/// <summary>
	/// SetNum keeps this value within Min..Max.
	/// </summary>
	public override int		ResultNum				{ get{ return m_ResultNum; }}


	//--コールバック----------------------------------
	public void OnPlusButtonClick(){
		// Clicks are ignored unless the popup is in LOOP status.
		if( m_Status != STATUS.LOOP )
			return;
		// AddNum computes the new value, then SetNum clamps it again, refreshes the button states
		// and updates the label.
		AddNum( m_Param.IncValue );
		SetNum( m_ResultNum );
	}
	public void OnPlus10ButtonClick(){
		if( m_Status != STATUS.LOOP )
			return;
		// The ten-step buttons always move by 10, whatever IncValue is.
		AddNum( 10 );
		SetNum( m_ResultNum );
	}
	public void OnMinusButtonClick(){
		if( m_Status != STATUS.LOOP )
			return;
		AddNum( -m_Param.IncValue );
		SetNum( m_ResultNum );
	}
	public void OnMinus10ButtonClick(){
		if( m_Status != STATUS.LOOP )
			return;
		AddNum( -10 );
		SetNum( m_ResultNum );
	}



	/// <summary>
	/// 選択数の加減
	/// </summary>
	public void AddNum( int _num )
	{
		// The value wraps only when it is already at a bound: with Min 1 and Max 99, pressing plus
		// at 99 gives 1.
		if( m_ResultNum >= m_Param.Max
		&& _num > 0 )
		{
			m_ResultNum = m_Param.Min;
		}
		else if( m_ResultNum <= m_Param.Min
		&&  _num < 0 )
		{
			// Likewise, pressing minus at 1 wraps to 99.
			m_ResultNum = m_Param.Max;
		}
		else if( m_Param.IncValue > 1 
		&& m_ResultNum >= m_Param.Max
		&& _num < 0 )
		{
			// When stepping down from Max with IncValue above 1, the value snaps to a multiple
			// first: with IncValue 5, 99 becomes 95, even for the minus-10 button, while a Max of
			// 100 becomes 95 through the normal subtraction.
			if( m_ResultNum % m_Param.IncValue != 0 ){
				m_ResultNum = (m_ResultNum / m_Param.IncValue) * m_Param.IncValue;
			}
			else{
				m_ResultNum += _num;
			}
		}
		else
		{
			m_ResultNum += _num;
		}
		
		// Steps that overshoot are clamped and do not wrap: 95 plus 10 gives 99, and the next
		// plus-10 press wraps to 1.
		if( m_ResultNum >= m_Param.Max ){
			m_ResultNum = m_Param.Max;
		}
		if( m_ResultNum <= m_Param.Min ){
			m_ResultNum = m_Param.Min;
		}
	}
	

	/// <summary>
	/// 値を設定
	/// </summary>
	/// <param name="_num">数</param>
	public virtual void SetNum( int _num ){
		// With a Max of 1, or Min equal to Max, only one value is possible, so all four buttons
		// are disabled.
		if( m_Param.Max == 1 || m_Param.Max == m_Param.Min )
		{
			MenuUtil.ButtonAction( m_PlusButton, false );
			MenuUtil.ButtonAction( m_Plus10Button, false );
			MenuUtil.ButtonAction( m_MinusButton, false );
			MenuUtil.ButtonAction( m_Minus10Button, false );
		}
		else
		{
			MenuUtil.ButtonAction( m_PlusButton, true );
			MenuUtil.ButtonAction( m_Plus10Button, true );
			MenuUtil.ButtonAction( m_MinusButton, true );
			MenuUtil.ButtonAction( m_Minus10Button, true );
		}
		// Out-of-range input is clamped before it is stored and shown.
		if( _num >= m_Param.Max ){
			_num = m_Param.Max;
		}
		if( _num <= m_Param.Min ){
			_num = m_Param.Min;
		}
		m_ResultNum = _num;
		m_NumLabel.text = _num.ToString( );
	}


	//--継承関数----------------------------------
	public override void OnActive(){
		// When the popup activates, it shows InitNum clamped to Min..Max.
		SetNum( m_Param.InitNum );
	}

}
