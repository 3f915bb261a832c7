/*
 * Offers the same Init, SetMargins, SetVisibility and LoadURL calls as the web view, but draws a
 * GUI box labeled with the URL in the margin-derived rectangle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class WebViewDummy : MonoBehaviour {

	public string m_changed_url = string.Empty;
	public string m_jump_url	= string.Empty;
	public string m_result		= string.Empty;

	private string m_url		= string.Empty;
	bool m_visiblity			= new bool();
	Action<string> m_callback	= null;

	private GameObject m_web_view_object;
	Rect m_rect					= new Rect();
	


	private UIRoot		m_ui_root;

	bool m_is_init				= false;

	public void Init( Action<string> cb = null ){
		m_callback = cb;
	}

	public void SetMargins( int left, int top, int right, int bottom ){

		m_rect.x		= left;
		m_rect.y		= top;
		// This reverses the margin math: on a 1000-wide screen, left 100 and right 600 give a box
		// at x 100 that is 300 wide.
		m_rect.width	= Screen.width	- left		- right;
		m_rect.height	= Screen.height	- top		- bottom;
	}

	public void SetVisibility( bool v ){
		m_visiblity = v;
	}

	public void LoadURL( string url ){

		Debug.Log( "[WebViewDummy] LoadURL : " + url );

		m_url = url;

		// Both public fields copy the last loaded URL so it can be read from outside.
		m_changed_url = m_url;
		m_jump_url = m_url;

	}

	Queue<string> m_message_queue = new Queue<string>();


	bool m_is_callback_now	= false;

	bool m_called_visibility = false;
	bool m_close_flag		= false;


	void OnGUI(){
		// The box is drawn on each GUI event, but only while the component is visible.
		if( m_visiblity ){
			GUI.Box( m_rect, m_url );
		}
	}
}
