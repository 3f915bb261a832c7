/*
 * Static helpers for a Unity game with UILabel/UIWidget-based UI. They cover label and pivot
 * layout math, easing and angle interpolation, polyline interpolation, box and circle overlap
 * tests, and coroutine enumerators that advance by Time.deltaTime. Each enumerator waits one frame
 * per `yield return null`, so a coroutine runner must step it once per frame; RunEnumerator
 * instead drains one in a single call. No mutable state is shared; the only fields are readonly
 * screen and angle constants.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Date = System.DateTime;

/// <summary>
/// 共通クラス
/// </summary>
namespace Common
{
	/// <summary>
	/// ユーザーインターフェース用定数
	/// </summary>
	public class UI
	{
		/// <summary>
		/// 座標関連
		/// </summary>
		/// <summary>画面サイズ</summary>
		public static readonly Vector2 ScreenSize = new Vector2(640f, 1136f);	// 高さは16:9
		/// <summary>画面サイズ半分</summary>
		public static readonly Vector2 ScreenHalf = ScreenSize * 0.5f;
		/// <summary>画面中央座標</summary>
		public static readonly Vector2 ScreenCenter = new Vector2(ScreenHalf.x, -ScreenHalf.y);
		/// <summary>画面アスペクト比</summary>
		public static readonly float ScreenAspect = ScreenSize.x / ScreenSize.y;

		// ラベルサイズ計算
		public static Vector2 CalcLabelSize(UILabel _label)
		{
			// フォント取得
			UIFont font = _label.font;
			// サイズ(最大)計算用
			Vector2 size = Vector2.zero;
			// スケーリング取得
			Vector2 scale = _label.transform.localScale;
			// Width of the current line. Each character adds font.size plus horizontalSpacing, a
			// newline resets it, and size.x keeps the widest line. Example: "ab\nc" with size 20
			// and both spacings 2 gives widths 22, 44, then 22, and height 20+22=42. Empty text
			// never enters the loop, so the result stays zero.
			float line_w = 0f;
			// 文字サイズ
			float line_h = font.size;
			// 文字ごとに計算
			foreach(var c in _label.text)
			{
				// 改行を検出
				if(c == '\n')
				{
					// 高さ調整
					line_h += _label.font.size + font.verticalSpacing;
					// 幅初期化
					line_w = 0f;
				}
				else
				{
					// 幅調整
					line_w += _label.font.size + font.horizontalSpacing;
				}
				// 幅調整
				size.x = Mathf.Max(size.x, line_w);
				// 高さを調整
				size.y = line_h;
			}
			// スケール適用計算
			size.x *= scale.x / font.size;
			// Multiplying by scale over font.size converts character units to scaled units. With
			// scale.x equal to font.size, the 44 from above stays 44; with half that scale it
			// becomes 22.
			size.y *= scale.y / font.size;
			return size;
		}

		// ウィジェットのピボット座標を計算
		public static Vector2 CalcPivotPos(UIWidget.Pivot _pivot, Vector2 _pos, Vector2 _size)
		{
			// _pos is a top-left corner with y measured downward. The result flips y and moves to
			// the requested pivot. This default also stands when the pivot matches no case.
			// Example: Center with pos (10,20) and size (100,40) gives (60,-40).
			Vector2 pivot_pos = new Vector2(_pos.x, -_pos.y);
			switch (_pivot)
			{
				case UIWidget.Pivot.TopLeft:
					pivot_pos = new Vector2(_pos.x, -_pos.y);
					break;

				case UIWidget.Pivot.Top:
					pivot_pos = new Vector2(_pos.x + _size.x * 0.5f, -_pos.y);
					break;

				case UIWidget.Pivot.TopRight:
					pivot_pos = new Vector2(_pos.x + _size.x, -_pos.y);
					break;

				case UIWidget.Pivot.Left:
					pivot_pos = new Vector2(_pos.x, -_pos.y - _size.y * 0.5f);
					break;

				case UIWidget.Pivot.Center:
					pivot_pos = new Vector2(_pos.x + _size.x * 0.5f, -_pos.y - _size.y * 0.5f);
					break;

				case UIWidget.Pivot.Right:
					pivot_pos = new Vector2(_pos.x + _size.x, -_pos.y - _size.y * 0.5f);
					break;

				case UIWidget.Pivot.BottomLeft:
					pivot_pos = new Vector2(_pos.x, -_pos.y - _size.y);
					break;

				case UIWidget.Pivot.Bottom:
					pivot_pos = new Vector2(_pos.x + _size.x * 0.5f, -_pos.y - _size.y);
					break;

				case UIWidget.Pivot.BottomRight:
					pivot_pos = new Vector2(_pos.x + _size.x, -_pos.y - _size.y);
					break;
			}
			return pivot_pos;
		}

		// 子供を含めた色変更処理
		// ※　TweenColorスクリプトを使用しているオブジェクトを子供に含めるとおかしなことになるので、TweenColorを削除するなどして使用する
		public static void SetColorChildren(GameObject _obj, Color _color)
		{
			// A null object returns without changing anything.
			if (_obj == null)
			{
				return;
			}
			
			// GetComponentsInChildren includes the object's own widgets. By Unity's default it
			// skips inactive children.
			UIWidget[] anchors = _obj.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget anchor in anchors)
			{
				anchor.color = _color;
			}
		}
	}

	/// <summary>
	/// 数学用定数
	/// </summary>
	public class Math {
		/// <summary>
		/// 角度関連
		/// </summary>
		public static readonly float PI_H = 90.0f * Mathf.Deg2Rad;
		/// <summary>
		/// PI_2 is a full turn (2π radians) and PI_H a quarter turn (π/2).
		/// </summary>
		public static readonly float PI_2 = 360.0f * Mathf.Deg2Rad;

		/// <summary>
		/// アライン(0x10～16進用、0x100～256進用、0x1000～4096進用など)
		/// </summary>
		public static int Align(int _val, int _alg) {
			// _alg is a bit count, not a base. The value is rounded up to a multiple of 2^_alg.
			// Example: Align(17,4) uses mask 15, and (17+15)&~15 gives 32; Align(16,4) stays 16.
			int _mask = (0x1 << _alg) - 1;
			return ((_val + _mask) & ~_mask);
		}

		/// <summary>
		/// 値：制限
		/// </summary>
		public static Type Limit<Type>(Type _val, Type _min, Type _max) 
			where Type : IComparable {
			// The minimum is checked first, so when _min exceeds _max, any value below _min
			// returns _min.
			if (_val.CompareTo(_min) < 0) {
				return _min;
			} else if (_val.CompareTo(_max) > 0) {
				return _max;
			} else {
				return _val;
			}
		}

		/// <summary>
		/// ラープ(イージング：加速)
		/// </summary>
		public static float LerpInc(float _val1, float _val2, float _rate) {
			// Squaring the rate eases in. At rate 0.5 the result is 25% of the way. Mathf.Lerp
			// clamps its t to 0..1 after squaring.
			return Mathf.Lerp(_val1, _val2, _rate * _rate);
		}
		public static Vector2 LerpInc(Vector2 _val1, Vector2 _val2, float _rate) {
			return Vector2.Lerp(_val1, _val2, _rate * _rate);
		}
		public static Vector3 LerpInc(Vector3 _val1, Vector3 _val2, float _rate) {
			return Vector3.Lerp(_val1, _val2, _rate * _rate);
		}
		public static Vector4 LerpInc(Vector4 _val1, Vector4 _val2, float _rate) {
			return Vector4.Lerp(_val1, _val2, _rate * _rate);
		}
		/// <summary>
		/// _pow 2 matches LerpInc, and larger powers start more slowly. At rate 0.5 with _pow 3 the
		/// result is 12.5% of the way.
		/// </summary>
		public static float LerpIncPow(float _val1, float _val2, float _rate, float _pow) {
			return Mathf.Lerp(_val1, _val2, Mathf.Pow(_rate, _pow));
		}
		public static Quaternion SLerpInc(Quaternion _val1, Quaternion _val2, float _rate) {
			return Quaternion.Slerp(_val1, _val2, _rate * _rate);
		}

		/// <summary>
		/// ラープ(イージング：減速)
		/// </summary>
		public static float LerpDec(float _val1, float _val2, float _rate) {
			// Ease-out mirrors the ease-in curve as 1-(1-r)². At rate 0.5 the result is 75% of the
			// way.
			float m_rate = 1.0f - _rate;
			return Mathf.Lerp(_val1, _val2, (1.0f - m_rate * m_rate));
		}
		public static Vector2 LerpDec(Vector2 _val1, Vector2 _val2, float _rate) {
			float m_rate = 1.0f - _rate;
			return Vector2.Lerp(_val1, _val2, (1.0f - m_rate * m_rate));
		}
		public static Vector3 LerpDec(Vector3 _val1, Vector3 _val2, float _rate) {
			float m_rate = 1.0f - _rate;
			return Vector3.Lerp(_val1, _val2, (1.0f - m_rate * m_rate));
		}
		public static Vector4 LerpDec(Vector4 _val1, Vector4 _val2, float _rate) {
			float m_rate = 1.0f - _rate;
			return Vector4.Lerp(_val1, _val2, (1.0f - m_rate * m_rate));
		}
		public static float LerpDecPow(float _val1, float _val2, float _rate, float _pow) {
			// Generalises LerpDec to any exponent. With _pow 3 at rate 0.5, 1-0.125 gives 87.5%.
			float m_rate = 1.0f - _rate;
			return Mathf.Lerp(_val1, _val2, (1.0f - Mathf.Pow(m_rate, _pow)));
		}
		public static Quaternion SLerpDec(Quaternion _val1, Quaternion _val2, float _rate) {
			float m_rate = 1.0f - _rate;
			return Quaternion.Slerp(_val1, _val2, (1.0f - m_rate * m_rate));
		}

		/// <summary>
		/// ラープ(イージング：放物線)
		/// </summary>
		public static float LerpPar(float _val1, float _val2, float _rate) {
			// The weight rises from 0 to 1 at rate 0.5 and falls back to 0 at rate 1, so the value
			// goes out to _val2 and returns to _val1. Rate 0.25 gives weight 0.5.
			float par_rate = 1.0f - Mathf.Abs(_rate - 0.5f) * 2.0f;
			return Mathf.Lerp(_val1, _val2, par_rate);
		}
		public static float LerpParPow(float _val1, float _val2, float _rate, float _pow) {
			// The power is applied to the distance from the midpoint. With _pow 2 at rate 0.25,
			// the weight is 1-0.25=0.75, a rounder arc than LerpPar.
			float par_rate = 1.0f - Mathf.Pow(Mathf.Abs(_rate - 0.5f) * 2.0f, _pow);
			return Mathf.Lerp(_val1, _val2, par_rate);
		}


		/// <summary>
		/// Piecewise quadratic ease-in-out: 2r² up to 0.5 and 1-2(1-r)² above it. Both halves give
		/// 0.5 at r=0.5, so the curve has no jump. Example: 0.25 gives 0.125 and 0.75 gives 0.875.
		/// </summary>
		private static float LerfSftRat(float _rate) {
			float num = 0.0f;
			if (_rate <= 0.5f) {
				num = 2.0f * _rate * _rate;
			} else {
				num = 1.0f - _rate;
				num = 1.0f - 2.0f * num * num;
			}
			return num;
		}

		/// <summary>
		/// ラープ(イージング：Tweenのuiplayaniimationを元に作ったイージング)
		/// </summary>
		public static float LerpSft(float _val1, float _val2, float _rate) {
			// Every LerpSft overload and SLerpSft share LerfSftRat, so changing it changes all of
			// them.
			return Mathf.Lerp(_val1, _val2, LerfSftRat(_rate));
		}
		public static Vector2 LerpSft(Vector2 _val1, Vector2 _val2, float _rate) {
			return Vector2.Lerp(_val1, _val2, LerfSftRat(_rate));
		}
		public static Vector3 LerpSft(Vector3 _val1, Vector3 _val2, float _rate) {
			return Vector3.Lerp(_val1, _val2, LerfSftRat(_rate));
		}
		public static Vector4 LerpSft(Vector4 _val1, Vector4 _val2, float _rate) {
			return Vector4.Lerp(_val1, _val2, LerfSftRat(_rate));
		}
		public static Quaternion SLerpSft(Quaternion _val1, Quaternion _val2, float _rate) {
			return Quaternion.Slerp(_val1, _val2, LerfSftRat(_rate));
		}
		
		/// <summary>
		/// 数学処理
		/// </summary>
		public static Vector2 Ceil(Vector2 _val) {
			return new Vector2(Mathf.Ceil(_val.x), Mathf.Ceil(_val.y));
		}
		public static Vector3 Ceil(Vector3 _val) {
			return new Vector3(Mathf.Ceil(_val.x), Mathf.Ceil(_val.y), Mathf.Ceil(_val.z));
		}
		public static Vector4 Ceil(Vector4 _val) {
			return new Vector4(Mathf.Ceil(_val.x), Mathf.Ceil(_val.y), Mathf.Ceil(_val.z), Mathf.Ceil(_val.w));
		}
		public static Vector2 Floor(Vector2 _val) {
			return new Vector2(Mathf.Floor(_val.x), Mathf.Floor(_val.y));
		}
		public static Vector3 Floor(Vector3 _val) {
			return new Vector3(Mathf.Floor(_val.x), Mathf.Floor(_val.y), Mathf.Floor(_val.z));
		}
		public static Vector4 Floor(Vector4 _val) {
			return new Vector4(Mathf.Floor(_val.x), Mathf.Floor(_val.y), Mathf.Floor(_val.z), Mathf.Floor(_val.w));
		}
		/// <summary>
		/// Mathf.Round sends halves to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		public static Vector2 Round(Vector2 _val) {
			return new Vector2(Mathf.Round(_val.x), Mathf.Round(_val.y));
		}
		public static Vector3 Round(Vector3 _val) {
			return new Vector3(Mathf.Round(_val.x), Mathf.Round(_val.y), Mathf.Round(_val.z));
		}
		public static Vector4 Round(Vector4 _val) {
			return new Vector4(Mathf.Round(_val.x), Mathf.Round(_val.y), Mathf.Round(_val.z), Mathf.Round(_val.w));
		}
		
		/// <summary>
		/// 回転のLerp
		/// </summary>
		public static Vector2 LerpAngle(Vector2 _val1, Vector2 _val2, float _rate) {
			// Each component, in degrees, takes the shortest way around the circle. Example: 350
			// to 10 at rate 0.5 gives 360 rather than 180.
			return new Vector2(
				Mathf.LerpAngle(_val1.x, _val2.x, _rate),
				Mathf.LerpAngle(_val1.y, _val2.y, _rate)
			);
		}
		public static Vector3 LerpAngle(Vector3 _val1, Vector3 _val2, float _rate) {
			return new Vector3(
				Mathf.LerpAngle(_val1.x, _val2.x, _rate),
				Mathf.LerpAngle(_val1.y, _val2.y, _rate),
				Mathf.LerpAngle(_val1.z, _val2.z, _rate)
			);
		}
		public static Vector4 LerpAngle(Vector4 _val1, Vector4 _val2, float _rate) {
			return new Vector4(
				Mathf.LerpAngle(_val1.x, _val2.x, _rate),
				Mathf.LerpAngle(_val1.y, _val2.y, _rate),
				Mathf.LerpAngle(_val1.z, _val2.z, _rate),
				Mathf.LerpAngle(_val1.w, _val2.w, _rate)
			);
		}

		/// <summary>
		/// 配列で管理された座標をスプライン曲線上を動かす
		/// ラープ汎用型。座標に限らず使用できる可能性あり
		/// </summary>
		public static Type LerpArray<Type>(Type[] _ary, Func<Type, Type, float> _len_func, Func<Type, Type, float, Type> _lerp_func, float _rate) {
			// 処理の断念
			if (_ary == null || _ary.Length <= 0 || _len_func == null || _lerp_func == null) {return default(Type);}
			// 長さが1だった場合は常にその値を返し、レートの計算は行わない
			if (_ary.Length == 1) {return _ary[0];}
			// レートが0の場合は計算をスキップ
			if(_rate <= 0.0f) {return _ary[0];}
			// レートが1の場合は計算をスキップ
			if(_rate >= 1.0f) {return _ary[_ary.Length-1];}

			// スプライン曲線全体の長さを取得
			float spline_len = 0.0f;
			// The points form a polyline, so n points give n-1 segments. The total is the sum of
			// _len_func over each consecutive pair.
			for (int i=0; i<_ary.Length-1; i++) {
				spline_len += _len_func(_ary[i], _ary[i+1]);
			}

			// レートに基づき、スプライン曲線上の点を計算
			float trg_len = spline_len * _rate;		// 目標レートに基づく長さ
			// Length already covered by the segments before the current one.
			float clc_len = 0.0f;					// 現状の計算値
			for (int i=0; i<_ary.Length-1; i++) {
				float spline_line_len = _len_func(_ary[i], _ary[i+1]);	// スプラインの小さな線分
				// Picks the first segment whose end reaches the target. Example: on a line, points
				// 0, 3, 10 and rate 0.5 give target 5. The first segment ends at 3, the second at
				// 10, and line_rate (5-3)/7 lands on 5.
				if (clc_len + spline_line_len >= trg_len) {
					float line_rate = (trg_len - clc_len) / spline_line_len;	// その線分内での移動距離の割合
					return _lerp_func(_ary[i], _ary[i+1], line_rate);
				}
				clc_len += spline_line_len;
			}
			// Fallback used when no segment's running total reaches the target length.
			return _ary[_ary.Length-1];
		}
	}

	/// <summary>
	/// 物理演算定数
	/// </summary>
	public class Physics {
		/// <summary>
		/// 当たり判定：四角と四角
		/// </summary>
		public static bool IsIntersectBox(Vector2 _tl1, Vector2 _rb1, Vector2 _tl2, Vector2 _rb2) {
			// Requires each box to have tl ≤ rb on both axes. Shared edges count as touching:
			// (0,0)-(10,10) against (10,5)-(20,15) returns true.
			if (_tl1.x <= _rb2.x && _rb1.x >= _tl2.x
			    && _tl1.y <= _rb2.y && _rb1.y >= _tl2.y) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 当たり判定：円と円
		/// </summary>
		public static bool IsIntersectCircle(Vector2 _pos1, float _rad1, Vector2 _pos2, float _rad2) {
			// 距離を計算
			float dist = Vector2.Distance(_pos1, _pos2);
			// 半径の合計を計算
			float len = _rad1 + _rad2;
			// 距離が半径の合計より小さければ、当たり判定が起きている
			return (dist < len);
		}
	}

	/// <summary>
	/// 列挙子
	/// </summary>
	public class Enumerator {
		/// <summary>
		/// Calls MoveNext until the enumerator ends, all within one call. Yielded values, including
		/// nested enumerators, are discarded rather than run.
		/// </summary>
		public static void RunEnumerator(IEnumerator _itr) {
			while (_itr.MoveNext()) {
				;
			}
		}


		/// <summary>
		/// 任意の処理を行う列挙子(時間置き)
		/// </summary>
		public static IEnumerator TimeAnimation(Action<object, float> _func, object _param, float _time, float _deray = 0.0f, Action<object> _finish = null, Func<object, float, bool> _is_end = null) {
			// 遅延を行う場合
			if (_deray > 0.0f) {
				// Mathf.Min stops time exactly at _deray. Any positive delay takes at least one
				// frame.
				float time = 0.0f;
				while (time < _deray) {
					time = Mathf.Min(time + Time.deltaTime, _deray);
					yield return null;
				}
			}
			// アニメーションを再生するようであれば、行う
			if (_time > 0.0f) {
				float time = 0.0f;
				// The Min clamp makes the last step pass exactly 1.0 to _func unless _is_end stops
				// first. Example: _time 0.5 at 0.2 s per frame passes 0.4, 0.8, then 1.0.
				while (time < _time) {
					time = Mathf.Min(time + Time.deltaTime, _time);
					_func(_param, (time / _time));
					// _is_end ends the animation early, as soon as it answers true.
					if (_is_end != null && _is_end(_param, (time / _time))) {
						// Breaking here still falls through to _finish below.
						break;
					}
					yield return null;
				}
			} else {
				// A zero or negative duration calls _func once with 1.0, without waiting a frame
				// after the delay.
				_func(_param, 1.0f);
			}
			// 最後の処理
			if(_finish != null) {
				// Runs after normal completion or an early stop by _is_end.
				_finish(_param);
			}
		}

		/// <summary>
		/// 任意の処理を1フレームで行わせる
		/// コールバック実行用
		/// </summary>
		public static IEnumerator Call(Action _func) {
			// コールします
			if(_func != null) {
				// The call happens on the first MoveNext, and the enumerator then ends without
				// yielding a frame.
				_func();
			}
			yield break;
		}
		
		/// <summary>
		/// 任意の処理を1フレームで行わせる
		/// コールバック実行用、遅延機能付き
		/// </summary>
		public static IEnumerator DelayCall(Action _func, float _delay) {
			// Counts down without clamping. A zero or negative _delay calls _func at once;
			// otherwise at least one frame passes.
			float time = _delay;
			while(time > 0.0f) {
				// 遅延
				time -= Time.deltaTime;
				yield return null;
			}
			if(_func != null) {
				_func();
			}
		}

		/// <summary>
		/// フェードアニメーションを行うための処理の列挙子
		/// </summary>
		public static IEnumerator Fade(Action<object, float> _func, object _param, float _from, float _to, float _time, float _deray = 0.0f) {
			// 遅延を行う場合
			if (_deray > 0.0f) {
				float time = 0.0f;
				while (time < _deray) {
					time = Mathf.Min(time + Time.deltaTime, _deray);
					yield return null;
				}
			}
			// アニメーションを再生するようであれば、行う
			if (_time > 0.0f) {
				float time = 0.0f;
				while (time < _time) {
					time = Mathf.Min(time + Time.deltaTime, _time);
					// Linear from _from to _to; thanks to the clamp, the last call receives
					// exactly _to.
					float rate = time / _time;
					_func(_param, Mathf.Lerp(_from, _to, rate));
					yield return null;
				}
			} else {
				_func(_param, _to);
			}
		}

		/// <summary>
		/// ウィジェット用フェードアニメーションを行うための処理の列挙子
		/// </summary>
		public static IEnumerator WidgetFade<TValue>(GameObject _obj, float _to, float _fade_time, float _deray = 0.0f, Func<bool> _skipFunc = null)
			where TValue : UIWidget {
			// Unity's bool conversion also treats an already destroyed object as missing.
			if (!_obj) {
				yield break;
			}

			// ウィジェット取得
			var widgets = _obj.GetComponentsInChildren<TValue>();

			// 遅延を行う場合
			if (_deray > 0.0f) {
				float time = 0.0f;
				while (time < _deray) {
					time = Mathf.Min(time + Time.deltaTime, _deray);
					yield return null;
				}
			}
			// アニメーションを再生するようであれば、行う
			if (_fade_time > 0.0f) {
				// アルファを保持
				var base_alphas = new float[widgets.Length];
				// Widgets are gathered before the delay, but their alphas are read after it. Each
				// widget fades from the alpha it had when the delay ended.
				for (int idx=0; idx < widgets.Length; ++idx) {
					base_alphas[idx] = widgets[idx].alpha;
				}
				
				// フェード変更
				float time = 0.0f;
				while (time < _fade_time) {
					time = Mathf.Min(time + Time.deltaTime, _fade_time);
					float rate = time / _fade_time;
					for (int idx=0; idx < widgets.Length; ++idx) {
						// Each widget moves from its own starting alpha to the shared target.
						widgets[idx].alpha = Mathf.Lerp(base_alphas[idx], _to, rate);
					}
					// スキップ
					if (_skipFunc != null) {
						// The skip check runs after this frame's alpha is applied. A true result
						// snaps every widget to _to and ends the fade.
						if (_skipFunc()) {
							// 値を設定して抜ける
							foreach (var widget in widgets) {
								widget.alpha = _to;
							}
							yield break;
						}
					}
					yield return null;
				}
			} else {
				// A zero fade time sets the final alpha right after the delay.
				foreach (var widget in widgets) {
					widget.alpha = _to;
				}
			}
		}

		/// <summary>
		/// フェードで徐々に消化後に削除させる
		/// </summary>
		public static IEnumerator FadeOutDestroy(UnityEngine.Object _obj, Action<object, float> _func, object _param, float _time, float _deray = 0.0f) {
			// 遅延を行う場合
			if (_deray > 0.0f) {
				float time = 0.0f;
				while (time < _deray) {
					time = Mathf.Min(time + Time.deltaTime, _deray);
					yield return null;
				}
			}
			// アニメーションを再生するようであれば、行う
			if (_time > 0.0f) {
				float time = 0.0f;
				while (time < _time) {
					time = Mathf.Min(time + Time.deltaTime, _time);
					float rate = time / _time;
					// Passes a value from 1 down to 0, then destroys _obj after the last call.
					// Unity completes the destruction at the end of the current frame.
					_func(_param, Mathf.Lerp(1.0f, 0.0f, rate));
					yield return null;
				}
			} else {
				_func(_param, 0.0f);
			}
			// 削除
			GameObject.Destroy(_obj);
		}

		/// <summary>
		/// 待機処理用の列挙子
		/// </summary>
		public static IEnumerator Wait(float _sec, Func<bool> _skip_func = null) {
			// Time accumulates without clamping, and a _sec of zero or less ends without yielding.
			// The skip check comes before each yield, so skipping ends without waiting another
			// frame.
			float time = 0.0f;
			while (time < _sec) {
				time += Time.deltaTime;
				if (_skip_func != null) {
					if (_skip_func()) {
						break;
					}
				}
				// 終わるまでやる
				yield return null;
			}
		}

		/// <summary>
		/// 終了条件を満たすまで監視し、満たしたら_exe()を実行する
		/// </summary>
		public static IEnumerator WaitExecute(Func<bool> _finish_cond, Action _exe) {
			// The condition is tested before any yield. If it already holds, _exe runs on the
			// first MoveNext.
			while(!_finish_cond()) {
				yield return null;
			}
			// 終了コール
			_exe();
		}
	}
}
