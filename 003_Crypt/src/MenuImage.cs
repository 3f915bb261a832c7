/*
 * Shows a loaded texture as a full-screen image that fades in and out through a State machine.
 * LoadImage starts an AssetLoader request on a Coroutiner that Update advances once per frame,
 * moving from Loading to Ready. FadeIn tweens the texture alpha to 1 and then sets Viewing.
 * FadeOut, called directly or by a click, tweens the alpha to 0, sets End and destroys m_root_go.
 * Clicks work only if EnableCollider was called before FadeIn.
 */
using UnityEngine;
using System.Collections;
using Common;

public class MenuImage : MonoBehaviour
{
	[SerializeField]
	public GameObject m_root_go = null;

	[SerializeField]
	private Camera m_camera = null;

	public enum State
	{
		None = 0,
		Loading,
		Ready,
		Viewing,
		End,
	};

	private enum FadeState
	{
		None = 0,
		FadeIn,
		FinishedFadeIn,
		FadeOut,
		FinishedFadeOut,
	};

	public enum Type
	{
		Fade,
	};

	private State m_state = State.None;
	private FadeState m_fade_state = FadeState.None;
	
	private Coroutiner m_coroutiner;

	private Shader m_shader = null;
	private UITexture m_Texture = null;

	private bool m_enable_collider = false;




	/// <summary>
	/// Reads -1 and ignores writes when no camera is assigned.
	/// </summary>
	public float Depth
	{
		get
		{
			if(m_camera != null)
			{
				return m_camera.depth;
			}
			
			return -1;
		}
		set
		{
			if(m_camera != null)
			{
				m_camera.depth = value;
			}
		}
	}

	public bool IsLoading
	{
		get
		{
			return m_state == State.Loading;
		}
	}

	public bool IsReady
	{
		get
		{
			return m_state == State.Ready;
		}
	}

	public bool IsViewing
	{
		get
		{
			return m_state == State.Viewing;
		}
	}

	public bool IsEnd
	{
		get
		{
			return m_state == State.End;
		}
	}

	public bool IsEnableCollider
	{
		get
		{
			return m_enable_collider;
		}
	}

	private void Awake()
	{
		m_Texture = gameObject.AddComponent<UITexture>();
		m_Texture.alpha = 0;

		m_coroutiner = new Coroutiner();
	}

	private void Start()
	{
		Setup();
	}

	private void Setup()
	{
		m_shader = ShaderBank.Find( "Unlit/Transparent Colored" );
	}
	
	void OnImageClick(GameObject _go)
	{
		// Reached through UIButtonMessage by function name; the collider is disabled first so a
		// second click cannot start another fade-out.
		if(m_state == State.Viewing)
		{
			_go.GetComponent<BoxCollider>().enabled = false;
			FadeOut();
		}
	}
	
	void OnEnable()
	{
	}

	void OnDisable()
	{
	}
	
	void OnDestroy()
	{
	}
	
	public void LoadImage( string _path )
	{
		m_state = State.Loading;
		m_coroutiner.Start( __LoadImage( _path ) );
	}

	public void FadeIn()
	{

		if(IsEnableCollider)
		{
			// The collider added by EnableCollider starts disabled and only becomes clickable
			// here.
			gameObject.GetComponent<BoxCollider>().enabled = true;
		}

		m_fade_state = FadeState.FadeIn;
		Fade(1.0f, 0.3f, (CoroutineTask x) =>
		{
			m_state = State.Viewing;
			m_fade_state = FadeState.FinishedFadeIn;
		});
	}
	
	public void FadeOut( )
	{
		m_fade_state = FadeState.FadeOut;
		Fade( 0.0f, 0.3f, (CoroutineTask x) =>
		{
			m_fade_state = FadeState.FinishedFadeOut;

			m_state = State.End;
			if(IsEnableCollider)
			{
				gameObject.GetComponent<BoxCollider>().enabled = false;
			}
			
			// Destroying the root ends the whole image display, not just this component.
			MonoBehaviour.Destroy(m_root_go);
		} );
	}


	public void EnableCollider()
	{
		m_enable_collider = true;
		
		UIButtonMessage btn_mes = gameObject.AddComponent<UIButtonMessage>();
		btn_mes.target = gameObject;
		btn_mes.functionName = "OnImageClick";
		
		// The collider stays disabled until FadeIn, so clicks before the image is visible are
		// ignored.
		BoxCollider box_col = gameObject.AddComponent<BoxCollider>();
		
		box_col.enabled = false;

	}



	
	private void Fade( float _to, float _sec, System.Action<CoroutineTask> _end_dlg )
	{
		// The fade starts from the current alpha, so a fade that interrupts another continues from
		// the present value and still lasts 0.3 s.
		CoroutineTask task = new CoroutineTask(
			Enumerator.Fade(	(x, y) => { m_Texture.alpha = y; },
		                 		null,
		                  		m_Texture.alpha,
		                   		_to,
		                    	_sec,
		                     	0.0f) );
		if(_end_dlg != null)
		{
			task = task.OnComplete(_end_dlg);
		}
		m_coroutiner.Start(task);
	}
	
	private IEnumerator __LoadImage( string _path )
	{
		int hdl = AssetLoader.LoadRequest(_path);

		// The request is polled once per Update-driven step until the asset is done.
		while(AssetLoader.IsDone(hdl) == false)
		{
			yield return null;
		}

		m_Texture.material = new Material(m_shader);
		m_Texture.mainTexture = AssetLoader.GetAsset<Texture>(hdl);
		
		// The handle is released once the texture has been taken from it.
		AssetLoader.Delete(hdl);



		// The object is scaled to the screen size so the texture covers the whole screen.
		gameObject.transform.localScale = new Vector3(Common.UI.ScreenSize.x, Common.UI.ScreenSize.y, 0);


		m_Texture.alpha = 0;

		m_state = State.Ready;
		yield break;
	}
	
	private void Update()
	{
		if(m_coroutiner != null)
		{
			// All loading and fading advance only here, so they pause while this component is not
			// updating.
			m_coroutiner.MoveNext();
		}
	}
}
