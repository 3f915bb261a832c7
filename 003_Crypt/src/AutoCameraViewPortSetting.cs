/*
 * Centers a camera on an oversized render texture each frame while enable is true, setting its
 * viewport so only the screen-sized middle shows.
 */
using UnityEngine;

public class AutoCameraViewPortSetting : MonoBehaviour {

	private Camera m_Camera;

	public bool enable = true;
	// Use this for initialization
	void Start () 
	{
		m_Camera = GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( enable == true && m_Camera != null )
		{
			float 	width = Screen.width;
			float 	height = Screen.height;

			float 	outerPercentageX = -1;
			float 	outerPercentageY = -1;

			if ( m_Camera.targetTexture != null ) 
			{
				float 	step = 1;

				// Doubles the scale until the texture covers the screen on both axes. For example,
				// a 512x512 texture on a 1024x768 screen stops at width 1024, giving an x margin
				// of 0 and a y margin of 0.125.
				while ( outerPercentageX < 0 || outerPercentageY < 0 ) 
				{
					width = m_Camera.targetTexture.width * step;
					height = m_Camera.targetTexture.height * step;

					outerPercentageX = ( width - Screen.width ) / 2f / width;
					outerPercentageY = ( height - Screen.height ) / 2f / height;

					step *= 2;
				}
			}

			// cameraの配置
			Rect rect = new Rect();
			// Without a texture both margins stay -1, so the rect spans -1 to 2 on each axis.
			rect.xMin = outerPercentageX;
			rect.xMax = 1f - outerPercentageX;

			rect.yMin = outerPercentageY;
			rect.yMax = 1f - outerPercentageY;

			m_Camera.rect = rect;
		}
	}
}
