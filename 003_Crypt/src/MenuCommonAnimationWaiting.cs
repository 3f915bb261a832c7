/*
 * Counts LimitTime down by the frame time every Update once Start has run. When it drops below
 * zero and OnCompleteFunc names a method, that method is sent as a message to this GameObject and
 * the component disables itself. Disabling runs OnDisable, which destroys the whole GameObject.
 */
using UnityEngine;

public class MenuCommonAnimationWaiting : MonoBehaviour
{
	/// <summary>
	/// アニメーション後に呼ぶメソッド
	/// </summary>
	private string m_OnCompleteFunc = string.Empty;
	public string OnCompleteFunc
	{
		get
		{
			return m_OnCompleteFunc;
		}
		set
		{
			m_OnCompleteFunc = value;
		}
	}

	/// <summary>
	/// 制限時間
	/// </summary>
	private float m_LimitTime;
	public float LimitTime
	{
		get
		{
			return m_LimitTime;
		}
		set
		{
			m_LimitTime = value;
		}
	}

	/// <summary>
	/// Update（）
	/// </summary>
	void Update()
	{
		if(!m_IsStart)
		{
			return;
		}

		LimitTime -= Time.deltaTime;
		// An empty OnCompleteFunc never fires and LimitTime keeps falling. For example, 0.5
		// seconds at 60 fps fires on roughly the 31st frame.
		if (LimitTime < 0.0f  && !string.IsNullOrEmpty(OnCompleteFunc))
		{
			SendMessage(OnCompleteFunc, SendMessageOptions.DontRequireReceiver);
			// The disable triggers OnDisable's Destroy, so the message goes out only once.
			enabled = false;
		}
	}

	/// <summary>
	/// Start（）
	/// </summary>
	void Start()
	{
		m_IsStart = true;
	}

	/// <summary>
	/// OnDisable（）
	/// </summary>
	void OnDisable()
	{
		// This runs on any disable, including deactivating the GameObject.
		Destroy(gameObject);
	}

	// メンバー変数宣言
	private bool	m_IsStart;
}
