/*
 * Renders into a temporary RenderTexture shown through this object's UITexture, with one instance
 * kept in a static field. Awake destroys the object when there is no Pro license or the screen is
 * 800 or fewer pixels tall. Otherwise it allocates the texture at 576x1024 and hides the object.
 * While the object is active, Update picks one of two sizes from the graphic setting. SetScale
 * scales the object and resizes the texture in the same proportion.
 */
using UnityEngine;

public class SceneRenderer : MonoBehaviour
{
	public enum ResolusionType
	{
		Res_1024x512 = 0,	// 1024x512
		Res_800x400,		// 800x400
		Res_Num,			// 解像度の数
	}
	
	/// <summary>
	/// Indexed by ResolusionType, so the entry order must follow the enum.
	/// </summary>
	private static readonly Vector2[] ResolutionArray = {
		new Vector2(576, 1024),	// 576x1024
		new Vector2(450, 800),	// 450x800
	};
	
	private static SceneRenderer Instance = null;
	
	/* 変数 */
	private RenderTexture		m_scene_texture;
	private Vector2				m_size;
	private Vector2				m_cur_scale;
	
	private const int WIDTH_HIGH = 576;
	private const int HEIGHT_HIGH = 1024;
	private const int WIDTH_LOW = 450;
	private const int HEIGHT_LOW = 800;
	
	private int		m_width = WIDTH_HIGH;
	private int		m_height = HEIGHT_HIGH;
	
	private ResolusionType	m_res_type = ResolusionType.Res_1024x512;
	public UIRoot m_UIRoot;
	
	/* メソッド */
	// 初期化
	void Awake()
	{
		if(Instance != null)
		{
			return;
		}
		Instance = this;
		
		// レンダーターゲットが使用できないときはシーン表示ワークのみ破棄する
		if(true == !Application.HasProLicense() || false == IsUseRenderTextureSize()){
			Destroy(gameObject);
			return;
		}

		m_size = transform.localScale;
		m_cur_scale = Vector2.one;

		// レンダーテクスチャ生成.
		SetupRenderTexture(WIDTH_HIGH, HEIGHT_HIGH);
		
		// 非アクティブ状態でスタート
		SetUIActive(false);
	}
	
	private void SetupRenderTexture(int _width, int _height)
	{
		if(_width <= 0 || _height <= 0)
		{
			return;
		}
		m_width = _width;
		m_height = _height;
		
		if( m_scene_texture ){
			// The old texture is released before a new one is requested.
			RenderTexture.ReleaseTemporary( m_scene_texture );
		}
		
		// Size is the base multiplied by the current scale, clamped to 1..base and then to the
		// screen. Example: 576x1024 at scale 0.5 gives 288x512.
		int w = Mathf.Clamp((int)(_width * m_cur_scale.x), 1, _width);
		int h = Mathf.Clamp((int)(_height * m_cur_scale.y), 1, _height);

		// スクリーン以上のサイズを要求してはいけない
		w = Mathf.Min(Screen.width, w);
		h = Mathf.Min(Screen.height, h);

		// 使い回しだからやめなさいねこのこ
		m_scene_texture = RenderTexture.GetTemporary(w, h, 8, RenderTextureFormat.Default, RenderTextureReadWrite.Default);

		if(m_scene_texture)
		{
			m_scene_texture.name = "SceneRenderTexture" + w + "x" + h;
		}
		
		UITexture ui_texture = GetComponent<UITexture>();
		if(ui_texture)
		{
			ui_texture.mainTexture = m_scene_texture;
		}
	}
	
	/* 親オブジェクトが非アクティブの時はSceneRendererも非アクティブにしておくので初期化するよ */
	public void Reset()
	{
		SetScale(Vector2.one);
		SetUIActive(false);
	}
	
	/* 表示フラグの設定 */
	public void SetUIActive(bool _actv)
	{
		gameObject.SetActive(_actv);
	}

	/* シーン表示ワークを取得 */
	public RenderTexture GetRenderTexture()
	{
		return m_scene_texture;
	}
	
	public void SetScale(Vector2 _scale)
	{
		Vector2 scale = _scale;
		scale.x *= m_size.x;
		scale.y *= m_size.y;
		transform.localScale = scale;
		
		// The texture is rebuilt only when the scale actually changes.
		if(m_cur_scale != _scale)
		{
			m_cur_scale = _scale;
			
			// リサイズ
			SetupRenderTexture(m_width, m_height);
		}
	}
	
	public static void SetResolutionSize(ResolusionType _type)
	{
		if(Instance == null || _type >= ResolusionType.Res_Num)
		{
			return;
		}
		
		Instance.m_res_type = _type;
		
		Vector2 res = ResolutionArray[(int)_type];
		
		Instance.SetupRenderTexture((int)res.x, (int)res.y);
	}
	
	public Vector2 GetDefaultScale()
	{
		return m_size;
	}
	
	public bool IsUseRenderTextureSize(){
		
		bool ret = false;
		
		if(Screen.height > HEIGHT_LOW){
			// 高解像度表示対応のぽ
			ret = true;
		}
		return ret;
	}
	
	void Update()
	{
		UpdateResolution();
	}
	
	private void UpdateResolution()
	{
		if(gameObject.activeSelf)
		{
			if(IsUseRenderTextureSize()){
				// High or above selects the first size. A new texture is requested only on a
				// change.
				ResolusionType type = ((int)PlayDataManager.GraphicConfig >= (int)GDDSettingData.GraphicConfigType.High) ? ResolusionType.Res_1024x512 : ResolusionType.Res_800x400;
				
				if(m_res_type != type){
					SetResolutionSize(type);
				}
			}
		}
	}
}
