/*
 * The first instance makes a 1x1 white texture and assigns it to every child UITexture at depth
 * -1, then destroys it when the object is destroyed. Later instances skip this setup.
 */
using UnityEngine;

public class FadeUIScript : MonoBehaviour
{
	private static FadeUIScript s_Instance = null;


	private void Awake()
	{
		// 子シーン用
		if( s_Instance != null ) { return; }

		s_Instance = this;
		__SetupFadeTexture();
	}

	private void Update()
	{
	}

	private void OnDestroy()
	{
		// Only the instance that ran __SetupFadeTexture owns a texture to destroy.
		if ( m_texture != null )
		{
			Object.Destroy( m_texture );
		}
	}

	/// <summary>
	/// テクスチャの初期化
	/// </summary>
	private void __SetupFadeTexture()
	{
		// A single white pixel, so what shows is each UITexture's own colour and alpha.
		m_texture = new Texture2D( 1, 1 );
		m_texture.SetPixel( 0, 0, Color.white );
		m_texture.Apply();

		// フェード用のテクスチャを全てのUITextureに適用
		UITexture[] uiTextures = GetComponentsInChildren<UITexture>();
		foreach ( UITexture fadeTexture in uiTextures )
		{
			fadeTexture.mainTexture = m_texture;
			fadeTexture.depth = -1;
		}
	}


	//--------------------------------
	// メンバ変数群
	//--------------------------------

	private Texture2D m_texture = null;
}
