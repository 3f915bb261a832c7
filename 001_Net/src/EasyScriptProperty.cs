using UnityEngine;


/// <summary>
/// 超簡易スクリプトプロパティ
/// </summary>
public class EasyScriptProperty : MonoBehaviour
{
	/// <summary>
	/// スクリプトアセットファイル
	/// </summary>
	[SerializeField]
	private TextAsset m_Text;

	/// <summary>
	/// 自動起動
	/// </summary>
	[SerializeField]
	private bool m_IsAutoRun = true;


	/// <summary>
	/// 超簡易スクリプト処理
	/// </summary>
	private EasyScript m_script = new EasyScript();

	/// <summary>
	/// スタート
	/// </summary>
	private void Start()
	{
		// Only Parse fills the function table. Without text, Run finds no main.
		if(m_Text != null) {
			m_script.Parse(m_Text.text, EasyScriptFunc.FUNC_TABLE);
		}

		if(m_IsAutoRun) {
			Run();
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{

	}

	/// <summary>
	/// 実行
	/// </summary>
	public void Run()
	{
		m_script.Run();
	}
}
