/*
 * Static NGUI helpers that convert between screen and widget coordinates, find the nearest
 * ancestor holding a component, and compose transforms up to a panel. The position helpers walk
 * from a GameObject up its parents, summing local positions until they reach a UIAnchor or
 * UIPanel, whose own position is included. The screen-based helpers scale by the UIRoot's pixel
 * size adjustment.
 */
using UnityEngine;

// 座標
public class NGUIUtilPos
{
	public static UnityEngine.Vector2 GetLocalPosOnWidgetFromScreen(string target_go_name, UnityEngine.Vector2 scr_pos)
	{
		// Finds the object with GameObject.Find; if none is found, the walk is skipped and scr_pos
		// comes back unchanged.
		return GetLocalPosOnWidgetFromScreen(GameObject.Find(target_go_name), scr_pos);
	}

	//------------------------------------------------------------------------------
	//	スクリーン座標とウィジェットの位置の差分取る
	//	※UIAnchorがある親で打ち切る。それよりも上では現在位置でやっているので
	//------------------------------------------------------------------------------
	public static UnityEngine.Vector2 GetLocalPosOnWidgetFromScreen(GameObject target_go, UnityEngine.Vector2 scr_pos)
	{
		// The result is scr_pos × adjust minus the summed local positions. With adjust 2, screen
		// (100, 50), and a widget at (10, 0) under an anchored parent at (20, 0), it gives (170,
		// 100).
		UnityEngine.Vector2 ret = scr_pos;
		GameObject trace = target_go;

		float adjust_ration = 1.0f;
		GameObject ui_root_go = NGUIUtilPos.GetUIRootGameObject(target_go);
		if (ui_root_go != null)
		{
			adjust_ration = GetAdjustRation(ui_root_go.GetComponent<UIRoot>());
		}
		for ( ;trace != null; trace = (trace.transform.parent != null) ? trace.transform.parent.gameObject : null)
		{
			ret -= new UnityEngine.Vector2(trace.transform.localPosition.x, trace.transform.localPosition.y) * (1.0f / adjust_ration);

			UIAnchor anchor = trace.GetComponent<UIAnchor>();
			if (anchor != null)
				break;
		}

		ret *= adjust_ration;
		return ret;
	}

	public static UnityEngine.Vector2 GetLocalPosOnWidgetFromAnchor(GameObject target_go)
	{
		UnityEngine.Vector2 ret = Vector2.zero;
		GameObject trace = target_go;

		// With no UIAnchor above, the walk sums positions all the way to the scene root.
		for ( ;trace != null; trace = (trace.transform.parent != null) ? trace.transform.parent.gameObject : null)
		{
			ret -= new UnityEngine.Vector2(trace.transform.localPosition.x, trace.transform.localPosition.y);

			UIAnchor anchor = trace.GetComponent<UIAnchor>();
			if (anchor != null)
				break;
		}

		return ret;
	}

	public static UnityEngine.Vector2 GetLocalPosOnWidgetFromPanel(GameObject target_go)
	{
		UnityEngine.Vector2 ret = Vector2.zero;
		GameObject trace = target_go;

		for ( ;trace != null; trace = (trace.transform.parent != null) ? trace.transform.parent.gameObject : null)
		{
			ret -= new UnityEngine.Vector2(trace.transform.localPosition.x, trace.transform.localPosition.y);

			UIPanel panel = trace.GetComponent<UIPanel>();
			if (panel != null)
				break;
		}

		return ret;
	}

	static public GameObject GetUIRootGameObject(GameObject go)
	{
		if (go == null)
			return null;
		// The search starts at go itself, so a component on go is found before any on its parents.
		for (Transform t = go.transform; t != null; t = t.transform.parent)
		{
			if (t.GetComponent<UIRoot>() != null)
			{
				return t.gameObject;
			}
		}
		return null;
	}

	static public UICamera GetUICamera(GameObject go)
	{
		if (go == null)
			return null;
		for (Transform t = go.transform; t != null; t = t.transform.parent)
		{
			if (t.GetComponent<UICamera>() != null)
			{
				return t.GetComponent<UICamera>();
			}
		}
		return null;
	}

	static public UIAnchor GetUIAnchor(GameObject go)
	{
		if (go == null)
			return null;
		for (Transform t = go.transform; t != null; t = t.transform.parent)
		{
			if (t.GetComponent<UIAnchor>() != null)
			{
				return t.GetComponent<UIAnchor>();
			}
		}
		return null;
	}

	static public UIPanel GetUIPanel(GameObject go)
	{
		if (go == null)
			return null;
		for (Transform t = go.transform; t != null; t = t.transform.parent)
		{
			if (t.GetComponent<UIPanel>() != null)
			{
				return t.GetComponent<UIPanel>();
			}
		}
		return null;
	}

	//------------------------------------------------------------------------------
	// ローカル座標と中心座標の差を取る
	//------------------------------------------------------------------------------
	public static Vector2 GetRelativeOffsetMenuPos(UIAnchor anchor)
	{
		// Scales the anchor's relative offset by the screen size, e.g. 0.25 on a 1920-wide screen
		// gives 480.
		return new Vector2(Screen.width * anchor.relativeOffset.x, Screen.height * anchor.relativeOffset.y);
	}


	//------------------------------------------------------------------------------
	// どれだけ引き伸ばしたかを計算で求める
	//------------------------------------------------------------------------------
	public static float GetAdjustRation(UIRoot ui_root)
	{
		// Falls back to 1 when there is no UIRoot, so callers can multiply by it unconditionally.
		return (ui_root != null) ? ui_root.GetPixelSizeAdjustment(Screen.height) : 1.0f;
	}

	public static Vector2 GetTouchScreenPosition()
	{
		// Makes the last touch relative to the screen centre, e.g. (960, 540) on a 1920 × 1080
		// screen becomes (0, 0).
		return new Vector2(
			UICamera.lastTouchPosition.x - Screen.width * 0.5f,
			UICamera.lastTouchPosition.y - Screen.height * 0.5f);
	}

	//------------------------------------------------------------------------------
	// 座標変換
	//------------------------------------------------------------------------------
	public static UnityEngine.Vector2 ScreenPosToNGUIPos(UIRoot _root, UnityEngine.Vector2 _pos)
	{
		// 比率取る
		float ratio = Screen.height / Common.UI.ScreenSize.y;

		// 画面横幅の調整値
		float offset_wid = (Screen.width - ratio * Common.UI.ScreenSize.x) * 0.5f;

		// 画面比率
		float adjust_ratio = GetAdjustRation(_root);

		// 座標変換
		Vector2 ret = _pos;
		ret.x -= offset_wid;
		ret.x *= adjust_ratio;

		ret.y *= adjust_ratio;
		ret.y = -(Common.UI.ScreenSize.y - ret.y);

		return ret;

	}

	//------------------------------------------------------------------------------
	// 登録されてるマトリクスをUIパネル直下のマトリクスまでのマトリクスを計算する
	//------------------------------------------------------------------------------
	public static Matrix4x4 CalcMatrixToPanel(GameObject _obj)
	{
		// Multiplies each parent's TRS on the left, so the result maps _obj's local space through
		// every ancestor up to and including the first parent with a UIPanel. A UIPanel on _obj
		// itself does not stop the walk, and with no panel the chain reaches the scene root.
		Matrix4x4 ret_matrix = Matrix4x4.TRS(_obj.transform.localPosition, _obj.transform.localRotation, _obj.transform.localScale);
		Transform trace = _obj.transform.parent;
		while (trace != null)
		{
			ret_matrix = Matrix4x4.TRS(trace.localPosition, trace.localRotation, trace.localScale) * ret_matrix;

			UIPanel panel = trace.GetComponent<UIPanel>();
			if (panel != null)
				break;

			trace = trace.parent;
		}

		return ret_matrix;
	}

	//------------------------------------------------------------------------------
	// 定数値
	//------------------------------------------------------------------------------

	// 縮小サイズ
	static Vector3 s_HideScale = new Vector3(0.01f, 0.01f, 0.01f);

	// 縮小時のサイズ
	public static Vector3 HideScale
	{
		get { return s_HideScale; }
	}

	// 拡大時のサイズ
	public static Vector3 ShowScale
	{
		get { return Vector3.one; }
	}
}
