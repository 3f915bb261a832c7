/*
 * Plays the in and out animation of one my-character menu panel. PlayIn and PlayOut hand back an
 * IEnumerator for a caller to run. Most types slide the panel between its local origin and an
 * offset. VisibleInOut instead moves the panel far off-screen or back to the origin on a delay of
 * ANIME_TIME. The optional delegate is passed along as the completion callback.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// マイキャラメニュー専用 アニメーション設定
/// 　管理クラスを持たないので
/// </summary>
public class MyCharaMenuAnime : MonoBehaviour
{
	[Serializable]
	public enum AnimeType
	{
		None,
		HorizonSlide,	//左右スライド
		TopInOut,		//画面外、上部にいるもの。
		BottomInOut,	//画面外、下部にいるもの
		VisibleInOut,	//見えない、固定で配置してるものなどが不透明度が変わるもの
	}

	[Serializable]
	public enum HorizonDir
	{
		Invalid = 0,	//なし
		Right  = 1,	//右
		/// <summary>
		/// Used as the x multiplier of the slide offset; Invalid (0) gives no horizontal movement.
		/// </summary>
		Left   = -1,//左
	}

	private const float ANIME_TIME = 0.25F;
	
	[SerializeField] private AnimeType m_AnimeType = AnimeType.None;
	[SerializeField] private HorizonDir m_HorizonDir = HorizonDir.Invalid;					//左右スライド用
	[SerializeField] private string m_Tag = string.Empty;
	[SerializeField] private Vector2 m_MoveDelta = Vector2.zero;

	
	/// <summary>
	/// 名前
	/// </summary>
	public string Tag
	{
		get{ return m_Tag; }
		set{ m_Tag = value; }
	}

	/// <summary>
	/// 左右スライドの向き
	/// </summary>
	public HorizonDir Dir
	{
		get{ return m_HorizonDir; }
		set{ m_HorizonDir = value; }
	}
	
	public Vector2 MoveDelta
	{
		get{ return m_MoveDelta; }
		set{ m_MoveDelta = value; }
	}
	


	/// <summary>
	/// パネルビューをインさせる。コントローラー呼び出しを推奨
	/// </summary>
	public IEnumerator PlayIn( Action _dlg = null )
	{
		// None of these methods is an iterator, so any positioning line before the returned
		// enumerator runs at call time, not when the enumerator is first stepped.
		if( m_AnimeType == AnimeType.VisibleInOut ){
			return VisibleIn( _dlg );
		}
		else{
			return PlayMoveIn( _dlg );
		}
	}
	
	/// <summary>
	/// パネルビューをアウトさせる。コントローラー呼び出しを推奨
	/// </summary>
	public IEnumerator PlayOut( Action _dlg = null )
	{
		if( m_AnimeType == AnimeType.VisibleInOut ){
			return VisibleOut( _dlg );
		}
		else{
			return PlayMoveOut( _dlg );
		}
	}
	
	/// <summary>
	/// 見えなくする
	/// </summary>
	private IEnumerator VisibleOut( Action _dlg = null )
	{
		//画面外に出す
		transform.localPosition = new Vector3( 10000F, 0F, 0F );
		// The panel goes off-screen immediately; only the delegate is deferred through DelayCall
		// with ANIME_TIME.
		return Common.Enumerator.DelayCall( ()=>{
  			if( _dlg != null ){
  				_dlg();
			}
		}, ANIME_TIME );
	}
	
	/// <summary>
	/// 見えるようにする
	/// </summary>
	private IEnumerator VisibleIn( Action _dlg = null )
	{
		return Common.Enumerator.DelayCall( ()=>{
			// Unlike VisibleOut, the move back to the origin happens inside the delayed callback.
			transform.localPosition = Vector3.zero;
  			if( _dlg != null ){
  				_dlg();
			}
		}, ANIME_TIME );
	}
	

	/// <summary>
	/// 動かしてアウトさせるアニメ。
	/// </summary>
	private IEnumerator PlayMoveOut( Action _dlg = null )
	{
		Vector3 from_pos = Vector3.zero;
		// The offset is MoveDelta with x multiplied by the direction and y negated; for example,
		// MoveDelta (640, 100) with Left gives (-640, -100). The Vector2 result converts to a
		// Vector3 with z 0.
		Vector3 to_pos = Vector2.Scale( m_MoveDelta, new Vector2( (int)m_HorizonDir, -1F ) );
		
		//前の位置は0
		transform.localPosition = from_pos;
			
		return Common.Enumerator.TimeAnimation(
			( p, r )=>{
				transform.localPosition = Common.Math.LerpDec( from_pos, to_pos, r );
			},
			null,
			ANIME_TIME,
			0F,
			( p )=>{
 				if( _dlg != null ){
 					_dlg();
				}
			},
			null
		);
	}
	
	/// <summary>
	/// 画面外から移動で入って来る
	/// </summary>
	private IEnumerator PlayMoveIn( Action _dlg = null )
	{
		// Same offset as PlayMoveOut, used here as the start point so the panel slides from it
		// back to the origin.
		Vector3 from_pos = Vector2.Scale( m_MoveDelta, new Vector2( (int)m_HorizonDir, -1F ) );
		Vector3 to_pos = Vector3.zero;
		
		//画面外の開始位置に置く
		transform.localPosition = from_pos;
		//TimeAnimationで一定フレーム間移動してくれるメソッドがあるので、呼び出して使用
		return Common.Enumerator.TimeAnimation(
			( p, r )=>{
					transform.localPosition = Common.Math.LerpDec( from_pos, to_pos, r );
				},
				null,
				ANIME_TIME,
				0F,
				( p )=>{
				if( _dlg != null ){
					_dlg();
				}
			},
			null
			);
	}
}
