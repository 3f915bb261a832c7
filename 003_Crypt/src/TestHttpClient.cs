/*
 * A Unity component that owns one TestHttpClientImpl and lends itself to it in Awake, so the impl
 * can start coroutines on it. Other code gets the impl through GetImplInstance, and should only
 * call its send after Awake has run.
 */
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////
/// テスト用のHttpクライアント
//////////////////////////////////////////////////////////////////////////////
public class TestHttpClient : MonoBehaviour
{
    /// <summary>
    /// Created with the component, so GetImplInstance returns the same impl for the component's
    /// whole lifetime.
    /// </summary>
    private TestHttpClientImpl m_impl = new TestHttpClientImpl();

	///--------------------------------------------------------------------------
	///	生成
	///--------------------------------------------------------------------------
	public TestHttpClient()
	{

	}

	///--------------------------------------------------------------------------
	///	開始
	///--------------------------------------------------------------------------
	void Awake()
	{
	
		///@note TestHttpClientImplクラスへMonoBehaviourを渡しておく
		this.m_impl.SetMonoBehaviour(this);
		
	}

	///--------------------------------------------------------------------------
	/// 実装のインスタンスを取得
	///--------------------------------------------------------------------------
	public TestHttpClientImpl GetImplInstance()
	{
		return this.m_impl;
	}
	
}
