/*
 * Wraps a WebView with an NGUI background sprite and a box collider that cover the same rectangle.
 * Setup sizes all three from one SetupParam, and Open, Close and SetVisibility switch the view
 * together with its background.
 */
using UnityEngine;

// NOTE: エディター上ではテストできません

public class MenuWebView : MonoBehaviour
{
	[SerializeField] private WebView m_WebView;
	[SerializeField] private UISprite m_BgSprite;
	[SerializeField] private BoxCollider m_Collider;

	//--------------------------------------------------------------------------
	//	Unity
	//--------------------------------------------------------------------------
	private void Awake()
	{
		// WebView
        m_WebView = GameManager.AddComponentNoDuplication<WebView>(this.gameObject);
	}

	public void Setup(WebView.SetupParam _prm)
	{
		m_WebView.Setup(_prm);

        // 背景
        m_BgSprite.transform.localPosition = new Vector3(_prm.size.x, -_prm.size.y);
        m_BgSprite.transform.localScale = new Vector3(_prm.size.w, _prm.size.h);

		// Visibility初期値設定
		m_BgSprite.gameObject.SetActive(_prm.open);

		// WebView用のコライダー設定
		m_Collider.center = new Vector3(_prm.size.x + _prm.size.w / 2.0f, -_prm.size.y - _prm.size.h / 2.0f);
		m_Collider.size = new Vector3(_prm.size.w, _prm.size.h);
		// The collider is active only while the view starts open; Open and Close switch it
		// afterwards.
		m_Collider.enabled = _prm.open;
	}

	public void Open(string _url = null)
	{
		m_WebView.Open(_url);
		m_BgSprite.gameObject.SetActive(true);
		m_Collider.enabled = true;
	}

	public void Close()
	{
		m_WebView.Close();
		m_BgSprite.gameObject.SetActive(false);
		m_Collider.enabled = false;
	}

	public void Load(string _url = null)
	{
		m_WebView.Load(_url);
	}

	/// <summary>
	/// Only the view and the background are toggled here; the collider keeps its current state.
	/// </summary>
	public void SetVisibility(bool _show)
	{
		m_WebView.SetVisibility(_show);
		m_BgSprite.gameObject.SetActive(_show);
	}
}
