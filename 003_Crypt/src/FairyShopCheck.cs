/*
 * Displays the player's fairy coin balances. The total is capped at 999999, while the charge,
 * premium and free counts are each clamped to their own maximum. The free count is shown with a
 * "/max" suffix and a colour flag, and both free labels shift left as the maximum gains digits.
 * Begin shows the panel, refreshes it and plays its open animation. PlayEnd plays the close
 * animation, then hides the panel.
 */
using UnityEngine;
using System.Collections;

public class FairyShopCheck : MonoBehaviour
{
	#region [SerializeField]
	[SerializeField]
	private UILabel																		m_TotalCoinNumLabel = null;
	[SerializeField]
	private UILabel																		m_ChargeCoinNumLabel = null;
	[SerializeField]
	private UILabel																		m_PremiumCoinNumLabel = null;
	[SerializeField]
	private UILabel																		m_FreeCoinNumLabel = null;
	[SerializeField]
	private UILabel																		m_FreeCoinMaxNumLabel = null;
    [SerializeField]
    private UIPanel                                                                     m_AnimationRoot = null;
	#endregion

	/// <summary>
	/// False until the first open animation finishes; after that Begin refreshes the animation
	/// instead of playing it from the start.
	/// </summary>
	private bool																		m_bPlayAnimation = false;

	/// <summary>
	/// Base X positions of the two free-coin labels, used as they are when the maximum has at most
	/// three digits.
	/// </summary>
	private float	m_FreeCoinNumLabelX				= 466.0f;
	private float	m_FreeCoinMaxNumLabelX			= 470.0f;

	#region [Unity][standard function]
	void Start()
	{
		UpdateCheckInfo();
	}
	#endregion

	#region [public function]
	#region [check info]
	public	void	UpdateCheckInfo()
	{
		int					num = PlayDataManager.PlayerData.FairyCoinNum;
		// Caps the displayed total, so 1234567 coins shows as 999999.
		num	= ( num > 999999 ) ? 999999 : num;
		m_TotalCoinNumLabel.text	= ( num ).ToString();

		int					charge_num = PlayDataManager.PlayerData.FairyCoinInfo.charge;
		charge_num	= ( charge_num > PlayDataManager.PlayerData.FairyCoinInfo.charge_max ) ? PlayDataManager.PlayerData.FairyCoinInfo.charge_max : charge_num;
		m_ChargeCoinNumLabel.text	= ( charge_num ).ToString();

		int					premium_num = PlayDataManager.PlayerData.FairyCoinInfo.premium;
		premium_num	= ( premium_num > PlayDataManager.PlayerData.FairyCoinInfo.premium_max ) ? PlayDataManager.PlayerData.FairyCoinInfo.premium_max : premium_num;
		m_PremiumCoinNumLabel.text	= ( premium_num ).ToString();

		int					free_num = PlayDataManager.PlayerData.FairyCoinInfo.free;
		free_num	= ( free_num > PlayDataManager.PlayerData.FairyCoinInfo.free_max ) ? PlayDataManager.PlayerData.FairyCoinInfo.free_max : free_num;
		m_FreeCoinNumLabel.text	= ( free_num ).ToString();
        // The colour flag compares the unclamped free count with the maximum, so it is set at or
        // above the limit.
        MenuUtil.SetNumFontColor(m_FreeCoinNumLabel, ( PlayDataManager.PlayerData.FairyCoinInfo.free >= PlayDataManager.PlayerData.FairyCoinInfo.free_max ) );

		m_FreeCoinMaxNumLabel.text	= "/" + ( PlayDataManager.PlayerData.FairyCoinInfo.free_max ).ToString();

		// 数値が増えた場合必要な制御
		int					label_max_len = PlayDataManager.PlayerData.FairyCoinInfo.free_max.ToString().Length;
		float				offset_x = 0.0f;
		// Each digit beyond three moves the labels 17 units left: a maximum of 10000 has five
		// digits, giving offset -34 and X positions 432 and 436.
		if( label_max_len > 3 )
		{
			offset_x = (( label_max_len - 3 ) * -17.0f);
		}
		m_FreeCoinNumLabel.transform.localPosition		= new Vector3( ( m_FreeCoinNumLabelX + offset_x ), m_FreeCoinNumLabel.transform.localPosition.y, m_FreeCoinNumLabel.transform.localPosition.z );
		m_FreeCoinMaxNumLabel.transform.localPosition	= new Vector3( ( m_FreeCoinMaxNumLabelX + offset_x ), m_FreeCoinMaxNumLabel.transform.localPosition.y, m_FreeCoinMaxNumLabel.transform.localPosition.z );

	}
	#endregion

	#region [play]
	public	void	Begin()
	{
		// The object is activated before the refresh so its coroutine can run.
		this.gameObject.SetActive( true );

		UpdateCheckInfo();

		StartCoroutine( PlayBegin() );
	}

	private	IEnumerator	PlayBegin()
	{
		if( m_bPlayAnimation )
		{
			yield return StartCoroutine( MenuUtil.RefleshCommonAnimation( m_AnimationRoot.gameObject, 0 ) );
		}
		else
		{
			yield return StartCoroutine( MenuUtil.PlayCommonAnimation( m_AnimationRoot.gameObject, 0 ) );
		}

		// Set only after the animation completes, so a Begin call made during the first play still
		// uses PlayCommonAnimation.
		m_bPlayAnimation = true;
	}

	public	bool	IsPlayAnimation()
	{
		// Asks whether the common animation on the panel root is still running.
		return( MenuUtil.IsPlayCommonAnimation( m_AnimationRoot.gameObject ) );
	}

	public	IEnumerator	PlayEnd()
	{
		yield return StartCoroutine( MenuUtil.PlayCommonAnimation( m_AnimationRoot.gameObject, 1 ) );
		// The panel alpha is reset to 1 after the close animation and before the object is
		// deactivated.
		m_AnimationRoot.alpha	= 1.0f;
		this.gameObject.SetActive( false );
	}
	#endregion
	#endregion
}
