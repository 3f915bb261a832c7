/*
 * Shows or hides the left and right arrow icons from how far the MenuDrag view can still move to
 * each side, and turns arrow clicks into a one-step move of the drag target. Each arrow is a
 * TweenAlphaChild whose `to` value doubles as its state: 1 means shown, 0.1 means hidden. This
 * lets Update call the show and hide helpers every frame without restarting tweens. FadeOut hides
 * both arrows and blocks Update and clicks until FadeIn.
 */
using UnityEngine;

// 横矢印アイコンを制御するスクリプト
// ドラッグを参照してアイコンの表示を切り替える
[RequireComponent(typeof(UIWidget))]
public class MenuCommonSideArrow : MonoBehaviour
{
	[SerializeField]
	private MenuDrag	m_MenuDrag;			// ドラッグシステム

	// 矢印を表示する残り移動量
	private const float SHOW_RATIO = 0.8f;

	// UI側のCallback関数
	private void OnClickLeft()
	{
		// Left adds +1 and right adds -1 to the scaled target.
		if(m_is_enable){
			Move(1);
		}
	}
	private void OnClickRight()
	{
		if(m_is_enable){
			Move(-1);
		}
	}

	// 移動を命じる
	private void Move(int move)
	{
		if(m_MenuDrag == null || !m_is_enable)	{ return; }
		// The target is scaled, shifted by one step in x, then multiplied by Collision.x. With
		// TargetMove.x -1, Scale.x 1, move -1 and Collision.x 300, SetTarget receives x = -600.
		Vector2 target = Vector2.Scale( m_MenuDrag.TargetMove, m_MenuDrag.Scale );
			target.x = (target.x+move)*m_MenuDrag.Collision.x;
		m_MenuDrag.SetTarget( target.x, target.y );
	}


	// 更新処理
	void Update ()
	{
		if( m_RightArrow == null || m_LeftArrow == null )	{ return; }
		if( m_MenuDrag == null )	{ return; }
		if( !m_is_enable ){ return; }

		float now  = m_MenuDrag.NowMove.x;
		// rMin is the distance left to MinMove.x and lMin the distance back to zero. An arrow
		// shows while at least 0.8 of travel remains: with MinMove.x -3 and now -2.5, the right
		// arrow hides (0.5) and the left shows (2.5).
		float rMin = Mathf.Abs(m_MenuDrag.MinMove.x-now);
		float lMin = Mathf.Abs(now);

		bool isRightShow = false;
		bool isLeftShow = false;

		// When MinMove.x is not negative the travel runs the other way, so the two sides swap.
		if( m_MenuDrag.MinMove.x < 0 ){
			if( rMin >= SHOW_RATIO ){ isRightShow = true; }
			if( lMin >= SHOW_RATIO ){ isLeftShow = true; }
		}
		else{
			if( rMin >= SHOW_RATIO ){ isLeftShow = true; }
			if( lMin >= SHOW_RATIO ){ isRightShow = true; }
		}


		SwitchSideArrow(m_RightArrow, isRightShow);
		SwitchSideArrow(m_LeftArrow,  isLeftShow );
	}


	// フェードアウト
	private bool m_is_enable = true;
	public void FadeOut()
	{
		// Clearing the flag first stops Update from switching the arrows straight back on during
		// the fade.
		m_is_enable = false;
		SideArrowOff(m_LeftArrow);
		SideArrowOff(m_RightArrow);
	}

	public void FadeIn()
	{
		m_is_enable = true;
		SideArrowOn(m_LeftArrow);
		SideArrowOn(m_RightArrow);
	}



	// UITween
	[SerializeField]
	private TweenAlphaChild	m_LeftArrow;
	[SerializeField]
	private TweenAlphaChild	m_RightArrow;

	private static void SideArrowOn( TweenAlphaChild _twn )
	{
		if( !_twn )	{ return; }	// 無効なら抜ける
		if( _twn.to == 1f )	{ return; }	// 表示中なら抜ける

		// Brings the arrow back from the off-screen spot where SideArrowOff parks it.
		_twn.gameObject.transform.localPosition = Vector3.zero;
		_twn.method = UITweener.Method.Linear;
		_twn.style = UITweener.Style.Once;
		_twn.from = _twn.alpha;
		_twn.to = 1f;
		// The fade-in takes longer the more transparent the arrow is: from alpha 0.1 it lasts 0.45
		// s.
		_twn.duration = 0.5f * (1f - _twn.alpha);	// 残りの透明度に応じた時間で表示する
		_twn.Reset();
		_twn.enabled = true;
		// Once fully shown, the child TweenAlpha pulses between 1 and 0.5 every 0.65 s, and any
		// child TweenColor is started.
		_twn.onFinished = (x)=>{

			TweenAlpha twnPatapata = x.GetComponentInChildren<TweenAlpha>();	// 子供に点滅用の羽UIが居るのでそれらにも適用
			if( !twnPatapata )	{ return; }
			twnPatapata.method = UITweener.Method.EaseInOut;
			twnPatapata.style = UITweener.Style.PingPong;
			twnPatapata.from = 1f;
			twnPatapata.to = 0.5f;
			twnPatapata.duration = 0.65f;
			twnPatapata.Reset();
			twnPatapata.enabled = true;

			// 矢印の色変化も開始する
			TweenColor twnArrow = x.GetComponentInChildren<TweenColor>();
			if( twnArrow ){
				twnArrow.enabled = true;
			}
		};		// 表示完了時に、透明アイコンを点滅開始させる
	}
	private static void SideArrowOff( TweenAlphaChild _twn )
	{
		if( !_twn )	{ return; }	// 無効なら抜ける
		if( _twn.to == 0.1f )	{ return; }	// 非表示中なら抜ける

		_twn.method = UITweener.Method.Linear;
		_twn.style = UITweener.Style.Once;
		_twn.from = _twn.alpha;
		_twn.to = 0.1f;
		_twn.duration = 0.1f;
		_twn.Reset();
		_twn.enabled = true;

		_twn.onFinished = (x)=>{
			// After fading out, the arrow is moved to y 4000 and its colour tween is stopped.
			_twn.gameObject.transform.localPosition = new Vector3( 0, 4000, 0 );

			TweenColor twnArrow = _twn.GetComponentInChildren<TweenColor>();	// 矢印の色変化も止める
			if( twnArrow ){
				twnArrow.enabled = false;
			}

		};		// 表示終了時に透明アイコンを退避させる

		// The child pulse is faded to 0.1 with it and its callback cleared. If there is no child
		// tween, only this part is skipped.
		TweenAlpha twnPatapata = _twn.GetComponentInChildren<TweenAlpha>();	// 子供に点滅用の羽UIが居るのでそれらにも適用
			if( !twnPatapata )	{ return; }
		twnPatapata.method = UITweener.Method.Linear;
		twnPatapata.style = UITweener.Style.Once;
		twnPatapata.from = twnPatapata.alpha;
		twnPatapata.to = 0.1f;
		twnPatapata.duration = 0.1f;
		twnPatapata.Reset();
		twnPatapata.enabled = true;
		twnPatapata.onFinished = null;
	}
	private static void SwitchSideArrow( TweenAlphaChild _twn, bool _is_show )
	{
		if(_is_show){
			SideArrowOn( _twn );
		}
		else{
			SideArrowOff( _twn );
		}
	}
}
