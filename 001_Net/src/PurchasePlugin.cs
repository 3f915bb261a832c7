/*
 * Wraps purchase calls as calls to static methods of the Android Java class
 * com.unityplugin.PurchasePlugin. A new AndroidJavaClass handle is built on every call instead of
 * being held. The void wrappers only invoke a Java static method. The bool wrappers return that
 * method's bool result, or false if the handle is null.
 */
using UnityEngine;

public class PurchasePlugin : MonoBehaviour {
	//  インスタンスの初期化
	public static void Setup()
	{
		// Areate Java Class
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unityplugin.PurchasePlugin");
		if(javaClass != null)
		{
			javaClass.CallStatic("Setup");
		}
	}
	//  インスタンスの破棄
	public static void Cleanup()
	{
		// Areate Java Class
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unityplugin.PurchasePlugin");
		if(javaClass != null)
		{
			javaClass.CallStatic("Cleanup");
		}
	}
	
	public static bool CanPurchase()
	{
		return true;
	}
	
		
	//  在庫消化
	public static void ConsumeItems()
	{
		// Areate Java Class
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unityplugin.PurchasePlugin");
		if(javaClass != null)
		{
			javaClass.CallStatic("ConsumeItems");
		}
	}
	
	
	//  商品一覧と在庫の問い合わせ
	public static bool RequestProducts(string _product_id)
	{
		Debug.Log("+++ PurchasePlugin.RequestProducts");
		
		Debug.Log("+++ PurchasePlugin.RequestProducts  UNITY_ANDROID");
		// Areate Java Class
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unityplugin.PurchasePlugin");
		if(javaClass != null)
		{
			Debug.Log("+++ PurchasePlugin.RequestProducts  CallStatic");
			// The Java method called here is RequestProduct, in the singular, and it receives the
			// product id string unchanged.
			return javaClass.CallStatic<bool>("RequestProduct", _product_id);
		}
		Debug.Log("+++ PurchasePlugin.RequestProducts  Failure END");
		return false;
	}
	
	//  アイテム購入要請
	public static bool RequestPayment(uint _product_index)
	{
		return false;
	}		
	
	
	//  アイテム購入要請
	public static bool RequestPayment(string _product_id)
	{
		// Areate Java Class
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unityplugin.PurchasePlugin");
		if(javaClass != null)
		{
			return javaClass.CallStatic<bool>("RequestPayment", _product_id);
		}
		return false;
	}
	
	//  在庫消化要請
	public static bool RequestConsumeInventory()
	{
		// Areate Java Class
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unityplugin.PurchasePlugin");
		if(javaClass != null)
		{
			// No arguments are passed, and the result is whatever the Java side reports.
			return javaClass.CallStatic<bool>("RequestConsumeInventory");
		}
		return false;
	}
}
