/*
 * Plays a short in or out transition on this object's local position. PlayIn and PlayOut build an
 * enumerator for the caller to run and call the optional callback when it ends. VisibleInOut jumps
 * the object far to the side or back to the origin. Every other type slides between the origin and
 * an offset derived from MoveDelta and the horizontal direction.
 */
using UnityEngine;
using System;
using System.Collections;
using Common;

public class MyCharaMenuAnime : MonoBehaviour
{
	[Serializable]
	public enum AnimeType
	{
		None,
		HorizonSlide,		// Lerp移動型
		TopInOut,			// 上下方向イン、アウト
		BottomInOut,		// 下上方向イン、アウト
		VisibleInOut,		// 見えた状態を切り替えるだけ
	};
	
	[Serializable]
	public enum HorizonDir
	{
		Unkown = 0,
		Right = 1,
		Left = -1,
	};

	private const float ANIME_TIME = 0.25f;			// アニメーション時間

	[SerializeField]
	AnimeType m_AnimeType;

	[SerializeField]
	HorizonDir m_HorizonDir;

	[SerializeField]
	string m_Tag = string.Empty;

	[SerializeField]
	Vector2 m_MoveDelta = Vector2.zero;

	public string Tag {
		get { return this.m_Tag; }
		set { this.m_Tag = value; }
	}

	public HorizonDir Dir {
		get { return this.m_HorizonDir; }
		set { this.m_HorizonDir = value; }
	}

	public Vector2 MoveDelta {
		get { return this.m_MoveDelta; }
		set { this.m_MoveDelta = value; }
	}

	public IEnumerator PlayIn( Action _dlg = null )
	{
		if( this.m_AnimeType == AnimeType.VisibleInOut ) {
			return this.VisibleIn( _dlg );
		}
		// Every type other than VisibleInOut, including None, uses the sliding path.
		return this.PlayMoveIn( _dlg );
	}

	public IEnumerator PlayOut( Action _dlg = null )
	{
		if( this.m_AnimeType == AnimeType.VisibleInOut ) {
			return this.VisibleOut( _dlg );
		}
		return this.PlayMoveOut( _dlg );
	}

	/// <summary>
	/// 非表示処理
	/// </summary>
	private IEnumerator VisibleOut( Action _dlg = null )
	{
		// These methods contain no yield, so this jump happens at the call, before the returned
		// enumerator is run; the callback comes ANIME_TIME later.
		this.transform.localPosition = new Vector3( 10000.0f, 0.0f, 0.0f );
		return Enumerator.DelayCall(
			() =>
			{
				if( _dlg != null ) {
					_dlg();
				}
			},
			ANIME_TIME );
	}

	/// <summary>
	/// 表示処理
	/// </summary>
	private IEnumerator VisibleIn( Action _dlg = null )
	{
		// The object stays where it is until the delay ends and then returns to the origin.
		return Enumerator.DelayCall(
			() => {
				this.transform.localPosition = Vector3.zero;
				if ( _dlg != null ) {
					_dlg();
				}
			},
			ANIME_TIME );
	}

	/// <summary>
	/// 移動アウト処理
	/// </summary>
	private IEnumerator PlayMoveOut( Action _dlg = null )
	{
		Vector3 from_pos = Vector3.zero;
		// The offset is MoveDelta with x multiplied by the direction and y negated. MoveDelta
		// (400, 300) with Left gives (-400, -300), and with Unkown it gives (0, -300).
		Vector3 to_pos = Vector2.Scale( this.m_MoveDelta, new Vector2 ( (int)this.m_HorizonDir, -1.0f ) );
		
		this.transform.localPosition = from_pos;
		
		return Enumerator.TimeAnimation(
			( object p, float r ) =>
			{
				this.transform.localPosition = Common.Math.LerpDec( from_pos, to_pos, r );
			},
			null,
			ANIME_TIME,
			0.0f,
			( object p ) => {
				if ( _dlg != null ) {
					_dlg();
				}
			}
		);
	}

	/// <summary>
	/// 移動イン処理
	/// </summary>
	private IEnumerator PlayMoveIn( Action _dlg = null )
	{
		Vector3 from_pos = Vector2.Scale( this.m_MoveDelta, new Vector2 ( (int)this.m_HorizonDir, -1.0f ) );
		Vector3 to_pos = Vector3.zero;
		
		// The start position is set at the call, so the object sits at the offset even before the
		// enumerator is first stepped.
		this.transform.localPosition = from_pos;
		
		return Enumerator.TimeAnimation(
			( object p, float r ) => {
				this.transform.localPosition = Common.Math.LerpDec( from_pos, to_pos, r );
			},
			null,
			ANIME_TIME,
			0.0f,
			( object p ) => {
				if ( _dlg != null ) {
					_dlg();
				}
			}
		);
	}
}
