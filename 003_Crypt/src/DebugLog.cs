/*
 * Draws a screen-sized scroll view with a half-transparent black background while log_enable is
 * set. Start builds the background texture and sizes the area, and OnGUI refreshes the font sizes
 * from DebugParam every frame.
 */
using UnityEngine;

public class DebugLog : MonoBehaviour  {
	public bool log_enable=true;
	public GUIStyle style = new GUIStyle();
	public GUIStyle text_style = new GUIStyle();
	public GUIStyle shadow_style = new GUIStyle();
	public Rect rect = new Rect(0, 0, 640, 1136);
	Vector2 scrollPosition = new Vector2();
	// Use this for initialization
	void Start () {
		style.normal.background = new Texture2D(1, 1);
		style.normal.background.SetPixel(0, 0, new Color(0.0f, 0.0f, 0.0f, 0.5f));
		style.normal.background.Apply();
		rect = CalcRectSize(rect);
	}	

	 void OnGUI() {
		if( log_enable ){
			text_style.fontSize = DebugParam.DebugLogFontSize;
			shadow_style.fontSize = DebugParam.DebugLogFontSize;
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, style, GUILayout.Width(rect.width), GUILayout.Height(rect.height));
			GUILayout.EndScrollView();
		}
	}
	
	/// <summary>
	/// The input's position and size are both overwritten: position goes to the origin and size to
	/// the current screen, whatever the input was.
	/// </summary>
	Rect CalcRectSize(Rect _fix_rect)
	{
		Rect change_rect = _fix_rect;
		change_rect.x = 0;
		change_rect.y = 0;
		change_rect.width = Screen.width;
		change_rect.height = Screen.height;
		
		return change_rect;
	}
}
