/*
 * Plays a timed blur transition over a screen-sized UI texture while a scene loads, then lets the
 * scene manager build the next scene. PlayBlur replaces any EncountBlur on the camera with a fresh
 * one, sets it up for the chosen type and starts the BlurOut coroutine. BlurOut captures the
 * screen once, then renders blended frames until the duration passes, waits for the scene load to
 * finish and clears IsBluring. StopBlur removes the EncountBlur component, and BlurOut calls it
 * itself when auto stop was requested.
 */
using UnityEngine;
using System.Collections;

public class BlurUIScript : MonoBehaviour
{
	public enum BlurType
	{
		EnemyEncount	= 0,
		TresureEncount	= 1,
	}

	[SerializeField] Camera m_Camera;
    [SerializeField] Shader m_BlurShader;
    [SerializeField] UITexture m_RenderTexture;
	[SerializeField] Shader m_ShaderOpaque;
	[SerializeField] Shader m_ShaderTransparent;

	[SerializeField] EncountBlur.TreasureBlurParam m_ParamTreasureBlur;

    EncountBlur m_encount_blur;
	bool	m_is_bluring;
	bool	m_is_start_fade;
	bool	m_is_auto_stop;

	public bool IsStartedBlur { get { return m_is_start_fade; } }
	void Awake()
	{
	}

	IEnumerator BlurOut(float _duration, BlurType _type)
	{
		if( !m_RenderTexture ) yield break;
		
		// Capture
		print( "Blur In" );

        Vector3 screen_size = Vector3.one;
        // Width is height times the camera aspect, so at a height of 640 and an aspect of 1.5 the
        // texture is scaled to 960 by 640.
        screen_size.x = Common.UI.ScreenSize.y * m_Camera.aspect;
        screen_size.y = Common.UI.ScreenSize.y;
        m_RenderTexture.transform.localScale = screen_size;

		if( m_encount_blur != null )
		{
			m_encount_blur.RenderImage( EncountBlur.DrawMode.Capture, m_RenderTexture );
		}
        
		// Blur
		EncountBlur.BlurDelegate	blur_delegate	= null;
		switch( _type )
		{
		case BlurType.EnemyEncount:
			blur_delegate	= m_encount_blur.BlurEnemyEncount;
			m_RenderTexture.shader	= m_ShaderOpaque;

			break;
		case BlurType.TresureEncount:
			blur_delegate	= m_encount_blur.BlurTreasureEncount;
			m_RenderTexture.shader	= m_ShaderTransparent;
			m_encount_blur.TreasureParam = m_ParamTreasureBlur;
			break;
		}
		// Time advances by a fixed 1/30 second per frame rather than by real frame time, so a 0.5
		// second duration takes about 15 frames however fast the game runs.
		float	delta			= 0.033333335f;
		float	blur_time		= 0.0f;
		while( blur_time		< _duration )
		{
			blur_time		+= delta;
			yield return new WaitForEndOfFrame();
			
			blur_delegate( blur_time, blur_time / _duration );
			m_encount_blur.RenderImage( EncountBlur.DrawMode.Blend, m_RenderTexture );
		}	
		// The final state is rendered again at exactly 1.0, so the end of the blur does not depend
		// on how the fixed step rounds against the duration.
		blur_delegate( blur_time, 1.0f );
		m_encount_blur.RenderImage( EncountBlur.DrawMode.Blend, m_RenderTexture );
		print( "Blur Fade End" );

		// Wait tranisiton load
		while( !SceneManager.IsCompleteLoadScene() ) 
		{
			yield return null;
		}
		print( "Load Finish" );
		m_is_bluring	= false;
        
		yield return null;
		yield return null;
		SceneManager.SetAllowCreateScene();

		if( m_is_auto_stop )
		{
			StopBlur();
		}
	}


    public void PlayBlur( Texture _texture,float _duration, BlurType _type, bool _is_auto_stop=true )
    {
        if( m_RenderTexture )
        {
            m_RenderTexture.color	= Color.white;
        }

        if( m_Camera != null )
        {
            // Removing the earlier component first keeps only one EncountBlur from this script on
            // the camera across repeated calls.
            StopBlur();
            m_encount_blur          = m_Camera.gameObject.AddComponent<EncountBlur>();
            m_encount_blur.enabled  = true;
        }

		if( m_encount_blur != null )
		{
			m_encount_blur.Initialize( _type );
			m_encount_blur.BlurShader	= m_BlurShader;
			m_encount_blur.Capture	= _texture;
		}

		m_is_start_fade		= false;
		m_is_bluring		= true;
		m_is_auto_stop		= _is_auto_stop;
		StartCoroutine( BlurOut( _duration, _type ) );
    }
	public void StopBlur()
    {
        if( m_encount_blur != null )
        {
            Object.Destroy( m_encount_blur );
            m_encount_blur  = null;
        }
	}

	public bool	IsBluring			{ get { return m_is_bluring; } }
}
