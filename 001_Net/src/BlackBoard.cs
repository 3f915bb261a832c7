/*
 * A singleton overlay that gives every child UITexture one shared 1x1 white texture, drawn at
 * depth -1, and lets other code show or hide all of them at once through their alpha. The first
 * instance to wake registers itself and starts hidden. Later instances return before registering,
 * so the static Enable and Disable calls act only on the first one.
 */
using UnityEngine;

public class BlackBoard : MonoBehaviour
{
	private Texture2D m_texture;

	private static BlackBoard s_Instance = null;

	// Use this for initialization
	void Awake ()
	{
		if( s_Instance != null )
		{
			return;
		}
		
		s_Instance = this;

		__SetupFadeTexture ();
		SwitchBlackBoardPanel (false);
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	void OnDestroy()
	{
		if (m_texture != null) {
			// The texture is created at runtime rather than loaded as an asset, so it is destroyed
			// here together with this component.
			Destroy(m_texture);
		}
	}

	private void __SetupFadeTexture(){
		m_texture = new Texture2D(1, 1);
		m_texture.SetPixel (0, 0, Color.white);
		m_texture.Apply ();
		
		// 全てのUITextureパネルにテクスチャを貼り付ける
		var _v = GetComponentsInChildren<UITexture> ();
		foreach (var _t in _v) {
			_t.mainTexture = m_texture;
			_t.depth = -1;
		}
	}

	public static void EnableBlackBoardPanel() {
		if (s_Instance != null) {
			s_Instance.SwitchBlackBoardPanel (true);
		}
	}
	
	public static void DisableBlackBoardPanel(){
		if (s_Instance != null) {
			s_Instance.SwitchBlackBoardPanel (false);
		}
	}
	
	private void SwitchBlackBoardPanel(bool _on){
		var _v = GetComponentsInChildren<UITexture> ();
		if (_v != null) {
			foreach (var _t in _v) {
				_t.alpha = _on ? 1.0f : 0.0f;
			}
		}
	}
}
