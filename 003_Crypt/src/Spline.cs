/*
 * Turns a list of control points into a denser curve that passes through each of them, using
 * uniform Catmull-Rom segments. Interpolate spreads evenly spaced parameters over 0..1.
 * CalcInterpolatedPoint turns each parameter into a segment index and a 0..1 fraction and picks
 * four neighbouring points, repeating the first or last point at the ends. CalcCatmullRom then
 * evaluates the cubic. The Vector2 overloads repeat the Vector3 ones line for line.
 */
using UnityEngine;

public class Spline {
	/**
	 * <summary>Vector3形の点配列から、補完して間を埋めたPointリストを作成する</summary>
	 */
	public static Vector3[] Interpolate( Vector3[] _points, int _div_num ) {
		if( _points == null || _points.Length < 2 || _div_num <= 0 ) {
			return _points;
		}

		// Example: 4 points with _div_num 3 give (4-1)*3+1 = 10 samples. Arrays with fewer than
		// 2 points are returned as they are above.
		int calc_num = (_points.Length - 1) * _div_num + 1;
		Vector3[] ans = new Vector3[calc_num];
		int idx_max = _points.Length-1;
		for( int i=0, i_max=calc_num-1; i<=i_max; i++ ) {
			// At least two input points, so i_max is never 0 here.
			float rat = (float)i/(float)i_max;
			ans[i] = CalcInterpolatedPoint( _points, rat, idx_max );
		}

		return ans;
	}

	/**
	 * <summary>０～１の割合から、Catmull-Romで補間した座標を求める</summary>
	 */
	private static Vector3 CalcInterpolatedPoint( Vector3[] _points, float _rat, int _idx_max ) {
		// Example with 4 points (_idx_max 3): _rat 0.5 gives 1.5, so idx_now is 1, the local
		// fraction is 0.5 and the neighbours are points 0 to 3. _rat 1 gives 3, which the Min caps
		// to 2 with local 1, so the last sample is exactly the last point instead of an index past
		// the end.
		int calc_num_max = _idx_max;
		// 割合にどこの区間か(idx_now+(区間内割合))を計算し
		int idx_now = Mathf.Min( (int)(_rat*_idx_max), calc_num_max-1 );
		// idx_before, idx_now, idx_next, idx_next2に切り分けて、
		int idx_before = Mathf.Clamp( idx_now-1, 0, calc_num_max );
		// In the first segment idx_before clamps to 0, and in the last idx_next2 clamps to
		// _idx_max, duplicating the end point.
		int idx_next = Mathf.Clamp( idx_now+1, 0, calc_num_max );
		int idx_next2 = Mathf.Clamp( idx_now+2, 0, calc_num_max );
		// 区間内だけに正規化しCatmullでの座標を求める
		float rat_local = _rat*_idx_max - (int)idx_now;

		return CalcCatmullRom( rat_local, _points[idx_before], _points[idx_now], _points[idx_next], _points[idx_next2] );
	}

	/**
	 * <summary>Catmull-Rom曲線上の、_rate地点の座標を求める</summary>
	 */
	private static Vector3 CalcCatmullRom( float _rate, Vector3 _Point0, Vector3 _Point1, Vector3 _Point2, Vector3 _Point3 ) {

		// At _rate 0 the weights are 0,1,0,0 and at 1 they are 0,0,1,0. Each segment therefore
		// starts at _Point1 and ends at _Point2, and adjacent segments meet.
		float t2 = _rate * _rate;
		float t1 = 0.5f * _rate;
		float t3 = 1.5f * t2 * _rate;
		float t4 = t1 * t2;

		return (-t4 + t2 - t1) * _Point0 + (t3 - 2.5f * t2 + 1.0f) * _Point1 + (-t3 + 2.0f * t2 + t1) * _Point2 + (t4 - t1 * _rate) * _Point3;
	}

	
	/**
	 * <summary>Vector2形の点配列から、補完して間を埋めたPointリストを作成する</summary>
	 */
	public static Vector2[] Interpolate( Vector2[] _points, int _div_num ) {
		// Same as the Vector3 overload; null, fewer than 2 points or non-positive _div_num returns
		// the input array itself, not a copy.
		if( _points == null || _points.Length < 2 || _div_num <= 0 ) {
			return _points;
		}

		int calc_num = (_points.Length - 1) * _div_num + 1;
		Vector2[] ans = new Vector2[calc_num];
		int idx_max = _points.Length-1;
		for( int i=0, i_max=calc_num-1; i<=i_max; i++ ) {
			float rat = (float)i/(float)i_max;
			ans[i] = CalcInterpolatedPoint( _points, rat, idx_max );
		}

		return ans;
	}

	/**
	 * <summary>０～１の割合から、Catmull-Romで補間した座標を求める</summary>
	 */
	private static Vector2 CalcInterpolatedPoint( Vector2[] _points, float _rat, int _idx_max ) {
		// After float division, a parameter meant for a segment boundary may land just below it,
		// such as 1.9999 instead of 2. It then falls in the earlier segment with a local fraction
		// near 1, which gives nearly the same point.
		int calc_num_max = _idx_max;
		// 割合にどこの区間か(idx_now+(区間内割合))を計算し
		int idx_now = Mathf.Min( (int)(_rat*_idx_max), calc_num_max-1 );
		// idx_before, idx_now, idx_next, idx_next2に切り分けて、
		int idx_before = Mathf.Clamp( idx_now-1, 0, calc_num_max );
		int idx_next = Mathf.Clamp( idx_now+1, 0, calc_num_max );
		int idx_next2 = Mathf.Clamp( idx_now+2, 0, calc_num_max );
		// 区間内だけに正規化しCatmullでの座標を求める
		float rat_local = _rat*_idx_max - (int)idx_now;

		return CalcCatmullRom( rat_local, _points[idx_before], _points[idx_now], _points[idx_next], _points[idx_next2] );
	}

	/**
	 * <summary>Catmull-Rom曲線上の、_rate地点の座標を求める</summary>
	 */
	private static Vector2 CalcCatmullRom( float _rate, Vector2 _Point0, Vector2 _Point1, Vector2 _Point2, Vector2 _Point3 ) {

		float t2 = _rate * _rate;
		float t1 = 0.5f * _rate;
		float t3 = 1.5f * t2 * _rate;
		float t4 = t1 * t2;

		return (-t4 + t2 - t1) * _Point0 + (t3 - 2.5f * t2 + 1.0f) * _Point1 + (-t3 + 2.0f * t2 + t1) * _Point2 + (t4 - t1 * _rate) * _Point3;
	}
}
