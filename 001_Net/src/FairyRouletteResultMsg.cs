using UnityEngine;

/// <summary>
/// フェアリールーレット結果表示
/// </summary>
public class FairyRouletteResultMsg : MonoBehaviour {
	[SerializeField]UILabelGradation m_LabelTitle;	//	タイトルラベル（メッセージラベル兼用）
	[SerializeField]UILabel m_LabelDescription;		//	説明ラベル
	
	/// <summary>
	/// タイトルラベルの色 輪郭
	/// </summary>
	public Color LabelTitleColorOutline{
		get; set;
	}
	/// <summary>
	/// タイトルラベルの色 上端色
	/// </summary>
	public Color LabelTitleColorTop{
		get; set;
	}
	/// <summary>
	/// タイトルラベルの色 下端色
	/// </summary>
	public Color LabelTitleColorBottom{
		get; set;
	}
	
	/// <summary>
	/// タイトルを設定する
	/// </summary>
	/// <param name="_msg">メッセージ</param>
	public void SetTitle(string _msg )
	{
		// Unassigned labels are skipped silently.
		if( m_LabelTitle != null ){
			UILabelGradation label = m_LabelTitle;
			label.text = _msg;
			// Colours come from the properties, so set them before SetTitle; unset they are the
			// default Color.
			label.effectColor = LabelTitleColorOutline;
			label.TopColor = LabelTitleColorTop;
			label.BottomColor = LabelTitleColorBottom;
		}
	}
	
	/// <summary>
	/// 説明を設定する
	/// </summary>
	/// <param name="_msg">メッセージ</param>
	public void SetDescription(string _msg )
	{
		if( m_LabelDescription != null ){
			UILabel label = m_LabelDescription;
			label.text = _msg;
		}
	}
}
