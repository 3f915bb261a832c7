/*
 * Shows the bank screen's slot counters and title for one of two modes. UpdateBankMode reads the
 * bank's normal and equip categories, UpdateBagMode the player's own, and both toggle the matching
 * background, pass each count with its maximum to a shared formatter and set the title from system
 * text. Clicks are forwarded to OnButtonClickCallback, which BankScript points at the item menu;
 * BankAtlas lends that script the atlas for its title sprites.
 */
using System;
using UnityEngine;

public class BankWindow : MonoBehaviour {

    [SerializeField]
    private UIAtlas m_BankAtlas = null;
    [SerializeField]
    private UILabel m_TitleLabel = null;
    [SerializeField]
    private UILabelGradation m_NormalMaxNumLabel = null;
    [SerializeField]
    private UILabelGradation m_NormalNumLabel = null;
    [SerializeField]
    private UILabelGradation m_EquipMaxNumLabel = null;
    [SerializeField]
    private UILabelGradation m_EquipNumLabel = null;
    [SerializeField]
    private UISprite m_BankModeBackground = null;
    [SerializeField]
    private UISprite m_BagModeBackground = null;

    private static readonly Color NORMAL_NUM_COLOR = Color.black;
    private static readonly Color OVER_NUM_COLOR = Color.red;

    public UIAtlas BankAtlas { get { return m_BankAtlas; } }

    public Action OnButtonClickCallback { get; set; }


	private void Start () {
	}
	
	private void Update () {
	}

    public void OnButtonClick(){
        // If no callback has been assigned yet, a click does nothing.
        if( OnButtonClickCallback != null ) {
            OnButtonClickCallback();
        }
    }

    public void UpdateBankMode(){
        m_BankModeBackground.gameObject.SetActive( true );
        m_BagModeBackground.gameObject.SetActive( false );

        int invMaxNum = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL );
        int equipMaxNum = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP );

        // Bank counts come from the inventory status directly, while the bag mode below uses
        // MenuUtil's stack count helpers instead.
        int invNum = PlayDataManager.InventoryStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL );
        int equipNum = PlayDataManager.InventoryStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP );

        UpdateNormalNum( invNum, invMaxNum );
        UpdateEquipNum( equipNum, equipMaxNum );

        m_TitleLabel.text = GameDataManager.SearchSystemTextString("bank_btn_bank");
    }

    public void UpdateBagMode(){
        m_BankModeBackground.gameObject.SetActive( false );
        m_BagModeBackground.gameObject.SetActive( true );

        int invMaxNum = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.NORMAL );
        int equipMaxNum = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.EQUIP );

        int invNum = MenuUtil.GetNormalStackInvCategoryCount();
        int equipNum = MenuUtil.GetEquipStackInvCategoryCount();

        UpdateNormalNum( invNum, invMaxNum );
        UpdateEquipNum( equipNum, equipMaxNum );

        m_TitleLabel.text = GameDataManager.SearchSystemTextString("bank_btn_bag");
    }

    private void UpdateNormalNum( int _num, int _max_num ){
        // For a count of 35 with a maximum of 40 the labels read "35" and "/40".
        m_NormalMaxNumLabel.text = "/" + _max_num;
        m_NormalNumLabel.text = "" + _num;
        // Reaching the maximum counts as full: 40 of 40 turns both labels red, 39 of 40 leaves
        // them black, and a count of 0 against a maximum of 0 is red.
        if( _num >= _max_num ){
            // Top and bottom gradient colours get the same value, so each label is drawn in one
            // solid colour.
            m_NormalMaxNumLabel.TopColor = OVER_NUM_COLOR;
            m_NormalMaxNumLabel.BottomColor = OVER_NUM_COLOR;
            m_NormalNumLabel.TopColor = OVER_NUM_COLOR;
            m_NormalNumLabel.BottomColor = OVER_NUM_COLOR;
        }else{
            m_NormalMaxNumLabel.TopColor = NORMAL_NUM_COLOR;
            m_NormalMaxNumLabel.BottomColor = NORMAL_NUM_COLOR;
            m_NormalNumLabel.TopColor = NORMAL_NUM_COLOR;
            m_NormalNumLabel.BottomColor = NORMAL_NUM_COLOR;
        }
    }

    /// <summary>
    /// Same layout and red-at-maximum rule as UpdateNormalNum, applied to the equip labels.
    /// </summary>
    private void UpdateEquipNum( int _num, int _max_num ){
        m_EquipMaxNumLabel.text = "/" + _max_num;
        m_EquipNumLabel.text = "" + _num;
        if( _num >= _max_num ){
            m_EquipMaxNumLabel.TopColor = OVER_NUM_COLOR;
            m_EquipMaxNumLabel.BottomColor = OVER_NUM_COLOR;
            m_EquipNumLabel.TopColor = OVER_NUM_COLOR;
            m_EquipNumLabel.BottomColor = OVER_NUM_COLOR;
        }else{
            m_EquipMaxNumLabel.TopColor = NORMAL_NUM_COLOR;
            m_EquipMaxNumLabel.BottomColor = NORMAL_NUM_COLOR;
            m_EquipNumLabel.TopColor = NORMAL_NUM_COLOR;
            m_EquipNumLabel.BottomColor = NORMAL_NUM_COLOR;
        }
    }
}
