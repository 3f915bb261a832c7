/*
 * Captures a camera's rendered frames, either by blitting them into a temporary RenderTexture or
 * by reading screen pixels into a Texture2D, and can save each captured frame as a PNG. Begin
 * reuses or adds the component on the camera's object, sets the frame limit and picks the mode,
 * and Start sizes the target to the camera's pixel size. Each OnRenderImage passes the image on,
 * copies it unless paused, counts the copy and turns the component off once a positive limit is
 * reached. CaptureTexture returns whichever target the mode uses.
 */
using UnityEngine;
using System;
using System.IO;

public class CameraCapture : MonoBehaviour
{
	// イニシャライズ
	public static CameraCapture Begin(UnityEngine.Camera _camera, int _capFrame = 1, bool _output_png = false, bool _screen_capture = false)
	{
		var capture = _camera.GetComponent<CameraCapture>();
		
		// Reusing an existing component keeps repeated Begin calls on one camera from stacking
		// several captures.
		if(!capture) {capture = _camera.gameObject.AddComponent<CameraCapture>();}
		
		if(capture)
		{
			capture.m_captureFrame = _capFrame;
			// This resets the capture count and leaves the component disabled when the limit is 0.
			capture.__Initialize(_output_png, _screen_capture);
			if(_output_png)
			{
				System.DateTime dt = System.DateTime.Now;
				// The folder is named from the current local time, so each Begin with PNG output
				// gets its own folder under persistentDataPath.
				string pngDirName =  dt.ToString("yyyyMMddhhmmss");
				capture.m_output_png_path = Application.persistentDataPath + "/" + pngDirName;
				if(System.IO.File.Exists(capture.m_output_png_path) == false)
				{
					// 無いときは作る
					System.IO.Directory.CreateDirectory(capture.m_output_png_path);
				}
			}
		}
		return capture;
	}
	
	// ポーズ
	public void Pause(bool _enable)
	{
		m_pause_capture = _enable;
	}
	
	// レンダーテクスチャー作る
	public RenderTexture CreateRenderTexture (int _width, int _height, int _depthBuffer = 8, RenderTextureFormat _format = RenderTextureFormat.Default, RenderTextureReadWrite _readWrite = RenderTextureReadWrite.Default)
	{
		// Screen-capture mode writes into m_screen_texture instead, so no RenderTexture is made.
		if(m_screen_capture == true)
		{
			return null;
		}
		
		if(m_render_texture)
		{
			// The previous temporary texture is released first so it is not leaked when a new size
			// is requested.
			DeleteTexture();
		}
		
		m_render_texture = RenderTexture.GetTemporary( _width, _height, _depthBuffer, _format, _readWrite);
		m_render_texture.name = "CapturRenderTexture";
		
		return m_render_texture;
	}
	
	// テクスチャー削除
	public void DeleteTexture()
	{
		if (m_render_texture)
		{
			RenderTexture.ReleaseTemporary(m_render_texture);
			m_render_texture = null;
		}
		
		if(m_screen_texture)
		{
			Destroy(m_screen_texture);
			m_screen_texture = null;
		}
	}
	
	// 取得したテクスチャ取得
	public Texture CaptureTexture
	{
		get
		{
			if(m_screen_capture ==  true)
			{
				return this.m_screen_texture;
			}
			else
			{
				return this.m_render_texture;
			}
		}
	}
	
	// 取得フレーム指定
	public int CaptureFrame
	{
		get
		{
			return m_captureFrame;
		}
		set
		{
			m_captureFrame = value;
			// Changing the limit restarts the count; a limit of 0 turns the component off so no
			// more frames are taken.
			m_captureCount = 0;
			
			if(m_captureFrame == 0)
			{
				this.enabled = false;
			}
		}
	}
	
	// 取得したかどうか
	public bool IsCaptured
	{
		get
		{
			// True once at least one frame has been copied since the last reset.
			return m_captureCount > 0;
		}
	}
	
	
	// レンダーテクスチャー
	private RenderTexture	m_render_texture;
	
	// スクリーンテクスチャー
	private Texture2D		m_screen_texture;
	
	// スクリーンテクスチャーを作るか
	private	bool	m_screen_capture;
	
	// 取得間隔数
	private	int		m_captureCount;
	
	// 取得間隔
	[SerializeField]
	private	int 	m_captureFrame	= 1;
	
	// ポーズ
	private bool	m_pause_capture;
	
	// PNG出力するかどうか
	private	bool	m_is_output_png;
	
	// 出力PNGパス
	private	string	m_output_png_path;
	
	// イニシャライズ
	void __Initialize(bool _output_png = false, bool _screen_capture = false)
	{
		m_is_output_png = _output_png;
		m_screen_capture = _screen_capture;
		
		m_captureCount = 0;
		// A negative limit keeps the component enabled with no end, since the stop check in
		// OnRenderImage needs a limit above 0.
		this.enabled = (m_captureFrame != 0) ? true : false;
		if(!this.camera)
		{
			// Without a Camera on this object there is no image to capture, so the component stays
			// off.
			this.enabled = false;
			return;
		}
	}
	
	// リセット
	void Start()
	{
		// Start runs __Initialize again with the stored flags, which also zeroes any count taken
		// before Start.
		__Initialize(m_is_output_png, m_screen_capture);

		// キャプチャ対象のカメラから画面サイズをもらう
		int width = Mathf.RoundToInt(this.camera.pixelWidth);
		int height = Mathf.RoundToInt(this.camera.pixelHeight);
			
		if(m_screen_capture == true)
		{
			if(!m_screen_texture)
			{
				// RGB24 without mipmaps, matching the format used for PNG output.
				m_screen_texture = new Texture2D(width, height, TextureFormat.RGB24, false);
			}
		}
		else
		{
			if(!m_render_texture)
			{
				CreateRenderTexture (width, height);
			}
		}
		
	}
	
	// 削除
	void OnDestroy()
	{
		// Temporary render textures go back to Unity's pool and the screen texture is destroyed,
		// so neither outlives the component.
		if(m_render_texture)
		{
			RenderTexture.ReleaseTemporary(m_render_texture);
		}
		
		if(m_screen_texture)
		{
			Destroy(m_screen_texture);
		}
	}
	
	// 画像が来た
	void OnRenderImage(RenderTexture _source, RenderTexture _destination)
	{
		// レンダーテクスチャーにキャプチャを書き込む
		Graphics.Blit(_source, _destination);
		
		// 取得ポーズしていたら終了
		if(m_pause_capture)
		{
			// The image was already passed to _destination, so pausing only stops copying and
			// never blanks the camera's output.
			return;
		}
		
		if(m_render_texture != null)
		{
			// レンダーテクスチャーにブリットする
			Graphics.Blit(_source, m_render_texture);
		}
		else if(m_screen_texture != null)
		{
			// テクスチャに書き込む
			m_screen_texture.ReadPixels(new Rect(0f, 0f, m_screen_texture.width, m_screen_texture.height), 0, 0);
			// Apply uploads the read pixels so the texture can be sampled and encoded.
			m_screen_texture.Apply();
		}
		else
		{
			// With no target (before Start or after DeleteTexture) the frame is not counted.
			return;
		}
		
		// 取得画像数カウントアップ
		m_captureCount++;
		
		// 指定数になったら自分を殺す
		if(m_captureFrame > 0 && m_captureCount >= m_captureFrame)
		{
			// E.g. with the default limit of 1 the component turns off after the first copied
			// frame; the PNG below is still written for that frame.
			this.enabled = false;
		}
		
		// PNG出力する場合
		if(m_is_output_png)
		{
			if(m_render_texture != null)
			{
				// レンダーテクスチャーからから書き込む
				Texture2D writeTexture;
				writeTexture = new Texture2D(m_render_texture.width, m_render_texture.height, TextureFormat.RGB24, false);
				// ReadPixels reads from RenderTexture.active, so the capture texture is made
				// active and the previous target is restored afterwards.
				RenderTexture tmp = RenderTexture.active;
				RenderTexture.active = m_render_texture;
				writeTexture.ReadPixels(new Rect(0, 0, m_render_texture.width, m_render_texture.height), 0, 0);
				writeTexture.Apply();
				RenderTexture.active = tmp;
				byte[] pngData = writeTexture.EncodeToPNG();
				if(pngData != null) 
				{
					// Files are named by the capture count (1.png, 2.png, ...), so a count reset
					// through CaptureFrame writes over earlier files.
					File.WriteAllBytes(m_output_png_path + "/" + m_captureCount + ".png", pngData);
				}
				// The readback texture is made again for every frame and destroyed here.
				Destroy(writeTexture);
			}
			else if(m_screen_texture != null)
			{
				// テクスチャから書き込む
				byte[] pngData = m_screen_texture.EncodeToPNG();
				if(pngData != null) 
				{
					File.WriteAllBytes(m_output_png_path + "/" + m_captureCount + ".png", pngData);
				}
			}
		}

	}
}
