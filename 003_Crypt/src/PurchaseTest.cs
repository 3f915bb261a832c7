/*
 * Drives an in-app purchase plugin from a debug panel: Awake creates the product list and sets up
 * the plugin, Start records whether purchasing is possible, and OnGUI offers buttons to request
 * product info and payment. Every call result and each On* callback message is appended to one log
 * string, which OnGUI draws each frame. Product responses are parsed into ID and price pairs.
 */
using UnityEngine;
using System.Collections.Generic;

// 課金API実用サンプル
public class PurchaseTest : MonoBehaviour {
	// プロダクト情報
	public struct ProductInfo
	{
		public string id;
		public int price;
	}

	// 購入サンプル状態
	private enum PurchaseState 
	{
		None = 0,
		Initializing,		// 初期化中
		Initialized,		// 初期化完了
		RequestProduct,		// 商品情報要求
		ResponseProduct,	// 商品情報応答
		RequestPayment,		// 購入要求
		ResponsePayment,	// 購入応答
		Num
	}
	// 商品リスト
	List <ProductInfo> m_productInfo = null;

	private string log = "Start";
	
	/// <summary>
	/// プロダクト情報の要求
	/// </summary>
	/// <param name="_ids">商品ID(conmaつなぎで指定可能)</param>
	public bool RequestProduct( string[] _ids )
	{
		// Each ID gets a leading comma, so {"a","b"} is sent as ",a,b" and an empty array sends an
		// empty string.
		string ids = "";

		for (int i = 0; i < _ids.Length; i++) {
			ids += "," + _ids[i];
		}

		Debug.Log ("@@@ " + ids);
		return PurchasePlugin.RequestProducts (ids) ;
	}

	
	// Use this for initialization
	void Awake () 
	{
		m_productInfo = new List<ProductInfo>();
		PurchasePlugin.Setup();

	}
	
	// Use this for initialization
	void Start () 
	{
		// The CanPurchase result is added to the log once, before the first frame.
		log += " : Limit(" + PurchasePlugin.CanPurchase() + ")";
	}

	void OnGUI () 
	{
		GUI.Label( new Rect( 20, 20, 250, 800 ), log );
		
		if (GUI.Button(new Rect(380, 20, 150, 150), "PRODUCTS") == true)
		{
			// The button sends one fixed product ID and logs the plugin's return value.
			log += "RequestProducts(" + PurchasePlugin.RequestProducts("com.Valdera.wonderflick.ios.fairycoin1" ) + ")"  ;
		}
		if (GUI.Button(new Rect(380, 210, 150, 150), "PURCHASE") == true)
		{
			log += " : RequestPurchase(" + PurchasePlugin.RequestPayment( 0 )+ ")";
		}
	}
	
	// 課金API：初期化の結果を要求
	private void OnInitialized( string _msg )
	{
		log += " : OnInitialized(" + _msg + ")";
	}

	// 課金API：商品情報が要求された事の応答
	private void OnRequestProduct( string _msg )
	{
		log += " : OnRequestProduct(" + _msg + ")";
	}

	// 課金API：商品情報の要求に対する商品情報の通知(※商品数1の場合はOnResponseNoProductも参照)
	private void OnResponseProduct( string _msg )
	{
		log += " : OnRequestPurchase(" + _msg + ")";
		// Expects entries split by ';' and fields by ',', with the ID first and then an integer
		// price: "a,120;b,240" adds two products.
		string[] prams = _msg.Split(';');
		
		foreach( string id in prams )
		{
			string[] strs = id.Split(',');
			Debug.Log("param["+strs.Length+"]  [0]"+strs[0]);
			ProductInfo info = new ProductInfo();
			info.id = strs[0];
			info.price = int.Parse(strs[1]);
			m_productInfo.Add(info);
			log += "[id:" + info.id + " price:" + info.price + "]"  ;
		}
	}

	// 課金API：商品情報が1件の時のみ実行される
	private void OnResponseNoProduct( string _msg )
	{
		log += " : !OnResponseNoProduct!";
	}

	// 課金API：決済が要求された事の応答
	private void OnRequestPurchase( string _msg )
	{
		log += " : OnRequestPurchase(" + _msg + ")";
	}

	// 課金API：購入処理中の通知
	private void OnPaymentPurchasing( string _msg )
	{
		log += " : OnPaymentPurchasing(" + _msg + ")";
	}

	// 課金API：購入過程の成功通知
	private void OnPaymentPurchased( string _msg )
	{
		log += " : OnPaymentPurchased(" + _msg + ")";
	}

	// 課金API：購入に失敗したことの通知
	private void OnPaymentFailed( string _msg )
	{
		log += " : OnPaymentFailed(" + _msg + ")";
	}

	// 課金API：購入が完了し復号処理に成功したら成功の通知
	private void OnPaymentRestored( string _msg )
	{
		log += " : OnPaymentRestored(" + _msg + ")";
	}
	
	/// <summary>
	/// Appends with the same " : " separator that the callbacks use.
	/// </summary>
	private void SetLog( string _log )
	{
		log += " : " + _log;
	}



}
