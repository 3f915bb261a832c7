using UnityEngine;
using Xunit;

// The in-game web view: a WebView component that drives the web view plug-in it adds to its object.
public class WebViewTests
{
	static WebView.SetupParam Param(string _url, WebView.Size _size)
	{
		WebView.SetupParam prm = new WebView.SetupParam();
		prm.url = _url;
		prm.size = _size;
		return prm;
	}

	[Fact]
	public void WebViewOpensOnItsUrlAndCloses()
	{
		EngineLoop.Reset();
		WebView view = new GameObject("WebView").AddComponent<WebView>();
		WebViewObject plugin = view.GetComponent<WebViewObject>();
		view.Setup(Param("http://127.0.0.1/notice", new WebView.Size(0, 0, 640, 1136)));
		Assert.False(view.IsOpen);

		view.Open();
		EngineLoop.Step();
		Assert.True(view.IsOpen);
		Assert.Equal("http://127.0.0.1/notice", plugin.url);
		Assert.True(plugin.visibility);

		view.Close();
		Assert.False(view.IsOpen);
		Assert.False(plugin.visibility);
	}

	[Fact]
	public void LayoutAreaIsLetterboxedIntoTheScreenOnePixelWiderOnEachSide()
	{
		EngineLoop.Reset();
		WebView view = new GameObject("WebView").AddComponent<WebView>();
		WebViewObject plugin = view.GetComponent<WebViewObject>();

		// The 640x1136 layout on the 1280x720 screen: 406 pixels wide, centred, widened by one.
		view.Setup(Param("http://127.0.0.1/", new WebView.Size(0, 0, 640, 1136)));
		Assert.Equal(436, plugin.marginLeft);
		Assert.Equal(436, plugin.marginRight);
		Assert.Equal(-1, plugin.marginTop);
		Assert.Equal(-1, plugin.marginBottom);

		// Edges are rounded to the nearest pixel on both axes: layout row 1 falls at 0.63.
		view.Setup(Param("http://127.0.0.1/", new WebView.Size(0, 1, 640, 1135)));
		Assert.Equal(0, plugin.marginTop);
		Assert.Equal(-1, plugin.marginBottom);
	}
}
