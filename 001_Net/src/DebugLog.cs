/*
 * Draws a half-transparent black scroll area over the whole screen through Unity's immediate-mode
 * GUI while log_enable is set. Start builds the background texture and sizes the area to the
 * screen. Each OnGUI call then applies the static font size, which SetDebugLogFontSize sets for
 * every instance, before drawing.
 */
using UnityEngine;

/// <summary>
///  画面上にログ表示領域を出す
/// </summary>
public class DebugLog : MonoBehaviour
{
    /// <summary>
    /// 表示するログの最大行数
    /// </summary>
	static int m_debug_log_max_length;

    /// <summary>
    /// ログ表示の有効/無効
    /// </summary>
    public bool log_enable = true;

    /// <summary>
    /// 表示範囲の背景スタイル
    /// </summary>
    public GUIStyle style = new GUIStyle();
    /// <summary>
    /// 表示文字のフォント・大きさ
    /// </summary>
    public GUIStyle text_style = new GUIStyle();
    /// <summary>
    /// 影文字のフォント・大きさ
    /// </summary>
    public GUIStyle shadow_style = new GUIStyle();
    /// <summary>
    /// ログ表示範囲
    /// </summary>
    public Rect rect = new Rect(0, 0, 640, 1136);
	
    /// <summary>
    /// スクロール位置
    /// </summary>
    private Vector2 scrollPosition = new Vector2(0,0);

    /// <summary>
    /// Zero keeps Unity's default GUIStyle font size until SetDebugLogFontSize is called.
    /// </summary>
    static int m_debug_log_font_size = 0;
    public static void SetDebugLogFontSize(int _size) {
        m_debug_log_font_size = _size;
    }
    public static void SetDebugLogMaxLength(int _length) {
        m_debug_log_max_length = _length;
    }

    void Start()
    {
        // A 1x1 texture stretched as the background. Apply uploads the half-alpha black pixel;
        // without it, the SetPixel change would not appear.
        style.normal.background = new Texture2D(1, 1);
        style.normal.background.SetPixel(0,0, new Color(0, 0, 0, 0.5f));
        style.normal.background.Apply();

        rect = CalcRectSize(rect);
    }

    void OnGUI()
    {
       if(log_enable){

           text_style.fontSize = m_debug_log_font_size;
           shadow_style.fontSize = m_debug_log_font_size;

           scrollPosition = GUILayout.BeginScrollView(scrollPosition, style, GUILayout.Width(rect.width), GUILayout.Height(rect.height));
           GUILayout.EndScrollView();
       }
    }
	
    /// <summary>
    /// 画面サイズに合わせた表示範囲を返す
    /// </summary>
    private Rect CalcRectSize(Rect _fix_rect ) {
        Rect calc_rect = new Rect(_fix_rect);
        // All four position and size fields of the copy are overwritten, so the result always
        // covers the full screen from the top-left corner, whatever rect the inspector held.
        calc_rect.x = 0.0f;
        calc_rect.y = 0.0f;
        calc_rect.width = Screen.width;
        calc_rect.height = Screen.height;
        return calc_rect;
    }
}
