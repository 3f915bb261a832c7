/*
 * Maps tag strings to replacement text, either fixed strings or functions of a
 * UILabel.ReplaceTagData, and hooks the lookup into UILabel as a callback. A static table shared
 * by all instances is checked before the instance's own table. In Start a component marked common
 * registers itself as the global source; otherwise it attaches to the UILabel on its object and,
 * if enabled, to labels below it. Inspector entries are added to the instance table at the end of
 * Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabelReplaceTag : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Called from Start of the common instance with that instance, before its inspector entries
	/// are added.
	/// </summary>
	public delegate void SetupCommonReplaceTagCallback( UILabelReplaceTag _tag );
	/// <summary> 相互変換 を作るタイプ </summary>
	public class ReplaceData {
		public string strReplace;
		/// <summary>
		/// When set, its result is returned instead of strReplace.
		/// </summary>
		public Func<UILabel.ReplaceTagData, string> func;
	}

	/// <summary>
	/// Chooses in Start between registering as the common callback and attaching to labels on this
	/// object.
	/// </summary>
	[SerializeField]	bool m_isCommon = false;
	[SerializeField]	private InspectorReplaceData[] m_inspectorReplace;

	private Dictionary<string, ReplaceData> m_replaceTag = new Dictionary<string, ReplaceData>();
	private static UILabelReplaceTag s_commonReplaceTag = null;
	/// <summary>
	/// Shared by every instance and searched first, so a tag here hides the same tag in any
	/// instance table.
	/// </summary>
	private static Dictionary<string, ReplaceData> s_replaceTag = new Dictionary<string, ReplaceData>();
	[Serializable]	public class InspectorReplaceData { public string tag; public string str; }

	[SerializeField] bool m_isWithChild = true;
	public bool IsCommon{ get{ return m_isCommon; } set{ m_isCommon=value; } }
	public bool WithChild{ get{ return m_isWithChild; } set{ m_isWithChild=value; } }

	public static SetupCommonReplaceTagCallback setup_common_replace_tag_callback = null;	//!< 共通の RareTag セットアップ後に呼ばれる

	public string CallbackReplaceTag( UILabel.ReplaceTagData _tagData ) {
		ReplaceData _data = null;

		// A tag found in neither table gives null.
		if(s_replaceTag.ContainsKey(_tagData.tag)){
			_data = s_replaceTag[_tagData.tag];
		}else if( m_replaceTag.ContainsKey(_tagData.tag)){
			_data = m_replaceTag[_tagData.tag];
		}
		if( _data == null ) return null;
		if( _data.func != null ) { return _data.func( _tagData ); }
		return _data.strReplace;
	}

	/// <summary> 相互変換 を作る </summary>
	/// <param name="_tag">変換前の文字列</param>
	/// <param name="_str">変換先の文字列</param>
	/// <returns>成功したら true 、失敗したら false</returns>
	public bool AddReplace( String _tag, String _str ) { return __AddReplace( m_replaceTag, _tag, _str ); }
	/// <summary> 相互変換 を作る </summary>
	/// <param name="_tag">変換前の文字列</param>
	/// <param name="_str">変換先の文字列</param>
	/// <returns>成功したら true 、失敗したら false</returns>
	public static bool AddReplaceS( String _tag, String _str ) { return __AddReplace( s_replaceTag, _tag, _str ); }
	/// <summary>
	/// Builds a new entry holding only the string, so re-adding a tag replaces it whole, dropping
	/// any function. Returns false only for a null table; a null tag makes the dictionary throw.
	/// </summary>
	private static bool __AddReplace( Dictionary<String, ReplaceData> _replace_tag, String _tag, String _str ) {
		if( _replace_tag == null ) return false;

		var _replace_data = new ReplaceData(){ strReplace = _str };

		if( _replace_tag.ContainsKey(_tag) ){
			 _replace_tag[_tag] = _replace_data;
		}else{ 
			_replace_tag.Add(_tag, _replace_data );
		}
		return true;
	}

	/// <summary> 相互変換 を作る </summary>
	/// <param name="_tag">変換前の文字列</param>
	/// <param name="_func">変換先の文字列 を計算するための処理</param>
	/// <returns>成功したら true 、失敗したら false</returns>
	public bool AddReplace( String _tag, Func<UILabel.ReplaceTagData, string> _func ) { return __AddReplace( m_replaceTag, _tag, _func ); }
	/// <summary> 相互変換 を作る </summary>
	/// <param name="_tag">変換前の文字列</param>
	/// <param name="_func">変換先の文字列 を計算するための処理</param>
	/// <returns>成功したら true 、失敗したら false</returns>
	public static bool AddReplaceS( String _tag, Func<UILabel.ReplaceTagData, string> _func ) { return __AddReplace( s_replaceTag, _tag, _func ); }
	private static bool __AddReplace( Dictionary<String, ReplaceData> _replace_tag, String _tag, Func<UILabel.ReplaceTagData, string> _func ) {
		if( _replace_tag == null ) return false;

		// Same as the string overload, but the entry holds only the function.
		var _replace_data = new ReplaceData(){ func = _func };

		if( _replace_tag.ContainsKey(_tag) ){
			 _replace_tag[_tag] = _replace_data;
		}else{ 
			_replace_tag.Add(_tag, _replace_data );
		}
		return true;
	}

	/// <summary> 記録を削除 </summary>
	public static void ClearReplaceS() { s_replaceTag.Clear(); }
	/// <summary> 記録を削除 </summary>
	public void ClearReplace() { m_replaceTag.Clear(); }


	private void Start () {
		if( m_isCommon ) {
			s_commonReplaceTag = this;

			if( setup_common_replace_tag_callback != null ) {
				// This runs before the inspector entries below, so an inspector entry with the
				// same tag replaces an instance entry added here.
				setup_common_replace_tag_callback( s_commonReplaceTag );
			}
			UILabel.SetCallbackReplaceCommonTag(CallbackReplaceTag);
		}else{
			var _label = GetComponent<UILabel>();
			if( _label != null ) {
				_label.SetCallbackReplaceTag(CallbackReplaceTag);
			}
			if( m_isWithChild ) {
				// The result also holds the label on this object, which is set again; inactive
				// children are left out.
				var _labels = GetComponentsInChildren<UILabel>();
				for( var i = 0; i < _labels.Length; i++ ) {
					_labels[i].SetCallbackReplaceTag(CallbackReplaceTag);
				}
			}
		}
		// In both modes inspector entries go into this instance's table; lookup happens at replace
		// time, so entries added after the callbacks are registered still apply.
		if( m_inspectorReplace != null ) {
			for( var i = 0; i < m_inspectorReplace.Length; i++ ) {
				AddReplace( m_inspectorReplace[i].tag, m_inspectorReplace[i].str );
			}
		}
	}
}
