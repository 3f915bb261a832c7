/*
 * Keeps a list of the textures a model uses, with no two sharing a native texture ID, and
 * publishes it as the array m_tex_list. AddTexture sorts the internal list by ID, binary-searches
 * it, and appends and rebuilds the array only when the texture is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// キャラモデルで使用されているテクスチャのリスト
/// </summary>
public class ModelTextureList : MonoBehaviour
{
	/// <summary>
	/// 格納テクスチャリスト。描画順ソートに入力パラメータとして格納する
	/// </summary>
	public Texture[]	m_tex_list;

	/// <summary>
	/// リスト登録用テクスチャリスト。m_tex_listの元になる
	/// </summary>
	private List<Texture>	m_tex_list_internal = new List<Texture>();

	//----------------------------
	public class TexComparer : IComparer<Texture>
	{
		/// <summary>
		/// Orders by GetNativeTextureID. A null x returns -1 even when y is also null, so two nulls
		/// never compare equal.
		/// </summary>
		public int Compare ( Texture x, Texture y ) {
			//----
			if ( x == null ) {
				return -1;
			}
			if ( y == null ) {
				return 1;
			}
			//----
			if ( x.GetNativeTextureID() > y.GetNativeTextureID() ) {
				return 1;
			}
			if ( x.GetNativeTextureID() < y.GetNativeTextureID() ) {
				return -1;
			}
			//----
			return 0;
		}
	};

	/// <summary>
	/// リストにテクスチャを追加する
	/// </summary>
	public void AddTexture ( Texture _tex ) {
		//--------
		m_tex_list_internal.Sort ( new TexComparer() );
		//--------
		int find_idx = m_tex_list_internal.BinarySearch ( _tex, new TexComparer() );
		//--------
		if ( find_idx < 0 ) {
			// The new texture goes on the end, out of order. The Sort at the top of the next call
			// restores order before BinarySearch relies on it.
			m_tex_list_internal.Add ( _tex );
			//----
			m_tex_list = m_tex_list_internal.ToArray();
		}
	}

}
