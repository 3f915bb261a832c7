/*
 * Catmull-Rom interpolation through a polyline, in 3D and identically in 2D. Interpolate samples
 * evenly spaced parameters across the whole curve; CalcInterpolatedPoint turns each parameter into
 * a span index plus a local fraction and picks four neighbouring points, and CalcCatmullRom blends
 * them. Every input point appears in the output at each _div_num-th entry, including both ends.
 */
using UnityEngine;

public class Spline {
	// 3D
	static public Vector3[] Interpolate(Vector3[] _points, int _div_num) {
		// Null input, fewer than two points or a non-positive division count return the given
		// array itself.
		if (_points == null || _points.Length < 2 || _div_num <= 0) return _points;
		
		//分割数を算出し、必要な要素数の配列を生成
		int num = (_points.Length - 1) * _div_num + 1;
		// _div_num samples per span plus the final endpoint: 4 points with _div_num 3 give 3*3+1 =
		// 10 entries.
		Vector3[] array = new Vector3[num];
		
		int idx_max = _points.Length - 1;
		for(int i=0,imax=num-1; i <= imax;  ++i)
		{
			// rat runs from 0 to 1 inclusive in steps of 1/imax.
			float rat = i / (float)imax;
			array[i] = CalcInterpolatedPoint(_points, rat, idx_max);
		}
		return array;
	}
	
	static private Vector3 CalcInterpolatedPoint(Vector3[] _points, float _rat, int _idx_max ) {
		int idx_max = _idx_max;
		// Min keeps rat 1 on the last span with fraction 1 rather than one past it, and clamping
		// repeats the first or last point as outer neighbours. With 4 points, rat 4/9 scales to
		// 1.333, giving span 1, fraction 0.333 and points 0 to 3; rat 1 gives span 2, fraction 1
		// and returns point 3.
		int idx = Mathf.Min((int)(_rat * _idx_max), (idx_max-1));
		int idx0 = Mathf.Clamp((idx-1), 0, idx_max);
		int idx1 = idx;
		int idx2 = Mathf.Clamp((idx+1), 0, idx_max);
		int idx3 = Mathf.Clamp((idx+2), 0, idx_max);
		
		float rate = _rat * _idx_max - idx;
		
		return CalcCatmullRom(rate, _points[idx0], _points[idx1] , _points[idx2] , _points[idx3]);
	}
	
	static private Vector3 CalcCatmullRom(float _rate, Vector3 _Point0, Vector3 _Point1 , Vector3 _Point2 , Vector3 _Point3) {
		// Uniform Catmull-Rom weights for t: P0 -0.5t³+t²-0.5t, P1 1.5t³-2.5t²+1, P2
		// -1.5t³+2t²+0.5t, P3 0.5t³-0.5t². They sum to 1, t=0 returns P1 and t=1 returns P2.
		float dot_rate = _rate * _rate;
		float org_rate = 0.5f * _rate;
		float no2_rate = 1.5f * dot_rate * _rate;
		float mix_rate = org_rate * dot_rate;
		
		return ((_Point0 * ((-mix_rate) + dot_rate - org_rate)) + 
			    (_Point1 * (no2_rate - (2.5f * dot_rate) + 1.0f)) + 
			    (_Point2 * ((-no2_rate) + (2.0f * dot_rate) + org_rate)) + 
			    (_Point3 * (mix_rate - (org_rate * _rate))));
	}
	//---------------------------------------------------

	// 2D
	static public Vector2[] Interpolate(Vector2[] _points, int _div_num) {
		// Same steps as the 3D overload, applied to Vector2.
		if (_points == null || _points.Length < 2 || _div_num <= 0) return _points;
		
		//分割数を算出し、必要な要素数の配列を生成
		int num = (_points.Length - 1) * _div_num + 1;
		Vector2[] array = new Vector2[num];
		
		int idx_max = _points.Length - 1;
		for(int i=0,imax=num-1; i <= imax;  ++i)
		{
			float rat = i / (float)imax;
			array[i] = CalcInterpolatedPoint(_points, rat, idx_max);
		}
		return array;
	}
	
	static private Vector2 CalcInterpolatedPoint(Vector2[] _points, float _rat, int _idx_max ) {
		int idx_max = _idx_max;
		int idx = Mathf.Min((int)(_rat * _idx_max), (idx_max-1));
		int idx0 = Mathf.Clamp((idx-1), 0, idx_max);
		int idx1 = idx;
		int idx2 = Mathf.Clamp((idx+1), 0, idx_max);
		int idx3 = Mathf.Clamp((idx+2), 0, idx_max);
		
		float rate = _rat * _idx_max - idx;
		
		return CalcCatmullRom(rate, _points[idx0], _points[idx1] , _points[idx2] , _points[idx3]);
	}
	
	static private Vector2 CalcCatmullRom(float _rate, Vector2 _Point0, Vector2 _Point1 , Vector2 _Point2 , Vector2 _Point3) {
		float dot_rate = _rate * _rate;
		float org_rate = 0.5f * _rate;
		float no2_rate = 1.5f * dot_rate * _rate;
		float mix_rate = org_rate * dot_rate;
		
		return ((_Point0 * ((-mix_rate) + dot_rate - org_rate)) + 
			    (_Point1 * (no2_rate - (2.5f * dot_rate) + 1.0f)) + 
			    (_Point2 * ((-no2_rate) + (2.0f * dot_rate) + org_rate)) + 
			    (_Point3 * (mix_rate - (org_rate * _rate))));
	}
}
