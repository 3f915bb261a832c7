// Stand-in for the WebViewObject web view plug-in: keeps its URL, margins and visibility and shows
// nothing; no page is fetched.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	Action<string> m_callback;

	public string url { get; private set; }
	public bool visibility { get; private set; }
	public int marginLeft { get; private set; }
	public int marginTop { get; private set; }
	public int marginRight { get; private set; }
	public int marginBottom { get; private set; }

	public void Init(Action<string> cb) { m_callback = cb; }

	public void LoadURL(string _url) { url = _url; }

	public void SetVisibility(bool v) { visibility = v; }

	public void SetMargins(int left, int top, int right, int bottom)
	{
		marginLeft = left;
		marginTop = top;
		marginRight = right;
		marginBottom = bottom;
	}
}
