// Stand-in for the NGUI library: NGUITools and NGUIMath, the helper functions the screens call.
using UnityEngine;

public static class NGUITools
{
	/// <summary> Premultiplies the colour by its alpha, for premultiplied-alpha materials. </summary>
	public static Color ApplyPMA (Color c)
	{
		if (c.a != 1f)
		{
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		return c;
	}

	/// <summary> The object's path from the root, "Root/Child/Object". </summary>
	public static string GetHierarchy (GameObject obj)
	{
		if (obj == null) return "";
		string path = obj.name;
		for (Transform t = obj.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	/// <summary> The first enabled camera that draws the layer. </summary>
	public static Camera FindCameraForLayer (int layer)
	{
		int mask = 1 << layer;
		foreach (Camera cam in Object.FindObjectsOfType(typeof(Camera)))
			if (cam.enabled && (cam.cullingMask & mask) != 0) return cam;
		return null;
	}

	public static void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	/// <summary> The first component of type T on the object or on one of its parents. </summary>
	public static T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary> A new child object under the parent, on the parent's layer, with an identity local transform. </summary>
	public static GameObject AddChild (GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary> A new child holding a widget of type T, drawn above the widgets already under the parent. </summary>
	public static T AddWidget<T> (GameObject go) where T : UIWidget
	{
		int depth = 0;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) depth = Mathf.Max(depth, w.depth + 1);
		T widget = AddChild(go).AddComponent<T>();
		widget.depth = depth;
		widget.transform.localScale = new Vector3(100f, 100f, 1f);
		widget.gameObject.name = typeof(T).Name;
		return widget;
	}

	/// <summary> No audio device on this machine: plays nothing and gives no source. </summary>
	public static AudioSource PlaySound (AudioClip clip, float volume, float pitch)
	{
		return null;
	}
}

public static class NGUIMath
{
	/// <summary> Turns a rectangle in 0-1 texture coordinates into pixels of a width x height texture. </summary>
	public static Rect ConvertToPixels (Rect rect, int width, int height, bool round)
	{
		Rect final = rect;
		if (round)
		{
			final.xMin = Mathf.RoundToInt(rect.xMin * width);
			final.xMax = Mathf.RoundToInt(rect.xMax * width);
			final.yMin = Mathf.RoundToInt((1f - rect.yMax) * height);
			final.yMax = Mathf.RoundToInt((1f - rect.yMin) * height);
		}
		else
		{
			final.xMin = rect.xMin * width;
			final.xMax = rect.xMax * width;
			final.yMin = (1f - rect.yMax) * height;
			final.yMax = (1f - rect.yMin) * height;
		}
		return final;
	}

	/// <summary> Turns a rectangle in pixels of a width x height texture into 0-1 texture coordinates. </summary>
	public static Rect ConvertToTexCoords (Rect rect, int width, int height)
	{
		Rect final = rect;
		if (width != 0f && height != 0f)
		{
			final.xMin = rect.xMin / width;
			final.xMax = rect.xMax / width;
			final.yMin = 1f - rect.yMax / height;
			final.yMax = 1f - rect.yMin / height;
		}
		return final;
	}

	/// <summary> Slows the velocity down over deltaTime and gives the distance it moves meanwhile. </summary>
	public static Vector3 SpringDampen (ref Vector3 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		Vector3 offset = Vector3.zero;
		// Dampened in steps of a thousandth of a second, so the result does not depend on the frame rate.
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float factor = 1f - strength * 0.001f;
		for (int i = 0; i < ms; ++i)
		{
			offset += velocity * 0.001f;
			velocity *= factor;
		}
		return offset;
	}

	/// <summary> How far from 'from' towards a target a spring of this strength gets in deltaTime (0-1). </summary>
	public static float SpringLerp (float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float left = 1f;
		float step = Mathf.Clamp01(strength * 0.001f);
		for (int i = 0; i < ms; ++i) left *= 1f - step;
		return 1f - left;
	}

	/// <summary> The bounds of the widgets under 'root', in the local space of 'relativeTo'. </summary>
	public static Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform root)
	{
		UIWidget[] widgets = root.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Bounds b = new Bounds();
		bool first = true;
		Matrix4x4 toLocal = relativeTo.worldToLocalMatrix;
		foreach (UIWidget w in widgets)
		{
			if (!w.enabled) continue;
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			// The widget covers (0,0)-(1,-1) in its own space once moved by its pivot.
			float x0 = offset.x * size.x, y0 = offset.y * size.y;
			float x1 = x0 + size.x, y1 = y0 - size.y;
			Transform wt = w.cachedTransform;
			Vector3[] corners = {
				new Vector3(x0, y0, 0f), new Vector3(x1, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f) };
			foreach (Vector3 c in corners)
			{
				Vector3 p = toLocal.MultiplyPoint3x4(wt.TransformPoint(c));
				if (first) { b = new Bounds(p, Vector3.zero); first = false; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	public static Bounds CalculateRelativeWidgetBounds (Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans);
	}
}
