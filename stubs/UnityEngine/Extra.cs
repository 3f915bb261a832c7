// Stand-in for the Unity engine (not Unity): immediate-mode GUI, fonts, the keyboard, Graphics, joints, mesh combining and the other small types the scripts use; they keep state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MissingReferenceException : Exception
	{
		public MissingReferenceException() { }
	}

	public class ScriptableObject : Object
	{
	}

	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public sealed class Font : Object
	{
		public Font() { }
		public Material material { get; set; }
		/// <summary>
		/// Does nothing; Unity adds the characters to the font's texture.
		/// </summary>
		public void RequestCharactersInTexture(string characters, int size) { }
	}

	public sealed class Cubemap : Texture
	{
	}

	[Serializable]
	public sealed class GUIStyleState
	{
		public Texture2D background;
	}

	[Serializable]
	public sealed class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public string name = "";
		public GUIStyle() { }
		public static implicit operator GUIStyle(string name) { return new GUIStyle { name = name }; }
	}

	public sealed class GUISkin : ScriptableObject
	{
	}

	public sealed class GUILayoutOption
	{
		internal readonly string m_Kind; internal readonly float m_Value;
		internal GUILayoutOption(string kind, float value) { m_Kind = kind; m_Value = value; }
	}

	// No events reach the GUI: buttons are never pressed, fields return the text they are given.
	public static class GUI
	{
		public static GUISkin skin { get; set; }
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
		public static string TextField(Rect position, string text) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption MaxWidth(float v) { return new GUILayoutOption("MaxWidth", v); }
		public static GUILayoutOption MinHeight(float v) { return new GUILayoutOption("MinHeight", v); }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

	// No on-screen keyboard appears: an opened keyboard stays active with the text it was given until closed.
	public sealed class TouchScreenKeyboard
	{
		private TouchScreenKeyboard(string text) { this.text = text ?? ""; active = true; }
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get { return !active; } }
		public bool wasCanceled { get; private set; }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) { return new TouchScreenKeyboard(text); }
	}

	public static class Graphics
	{
		/// <summary>
		/// Both overloads copy nothing into dest; Unity renders source into it.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}

	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public struct JointSpring { public float spring; }
	public struct JointLimits { public float min; public float max; }

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public sealed class HingeJoint : Joint
	{
		public bool useLimits { get; set; }
		public JointLimits limits { get; set; }
		public bool useSpring { get; set; }
		public JointSpring spring { get; set; }
	}

	public sealed class FixedJoint : Joint { }
}

namespace UnityEngine.SceneManagement
{
	// Kept so that the parts' `using UnityEngine.SceneManagement;` finds the namespace.
	public enum LoadSceneMode { Single = 0, Additive = 1 }
}

namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
	}
}

namespace UnityEngine
{
	public sealed class GUITexture : Behaviour
	{
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}
}

namespace UnityEngine
{
	// No asset bundles are built, so nothing is ever cached.
	public static class Caching
	{
		public static bool CleanCache() { return true; }
	}
}
