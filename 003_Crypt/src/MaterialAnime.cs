using System;
using UnityEngine;

/// <summary>
/// マテリアルアニメのデータ (MaterialAnimeParser が作る).
/// Objects name a material (and optionally the object that carries it); each has animations of
/// one material value (alpha, colour, UV offset or scale of the UV set m_proj_idx) given as key
/// frames. MotionList marks where each named motion starts.
/// </summary>
[Serializable]
public class MaterialAnime
{
	public enum AnimeType
	{
		Alpha,
		Color,
		TexUVOfs,
		TexUOfs,
		TexVOfs,
		TexUVScl,
		TexUScl,
		TexVScl,
	}

	[Serializable]
	public class FrameData
	{
		public float	m_frame;
		public float[]	m_value;
	}

	[Serializable]
	public class AnimeData
	{
		public enum Interp
		{
			None,		// 次のキーまで値を保つ.
			Linear,
		}

		public AnimeType	m_type;
		public Interp		m_interp = Interp.Linear;
		public int			m_proj_idx;
		public int			m_value_num;
		public FrameData[]	m_frame_list = new FrameData[0];

		/// <summary>
		/// _frame での値. キーは並び順のまま.
		/// </summary>
		public float[] Evaluate( float _frame )
		{
			if( m_frame_list.Length == 0 )
			{
				return new float[m_value_num];
			}
			FrameData prev = m_frame_list[0];
			if( _frame <= prev.m_frame )
			{
				return prev.m_value;
			}
			for( int i = 1; i < m_frame_list.Length; i++ )
			{
				FrameData next = m_frame_list[i];
				if( _frame < next.m_frame )
				{
					if( m_interp == Interp.None || next.m_frame <= prev.m_frame )
					{
						return prev.m_value;
					}
					float t = ( _frame - prev.m_frame ) / ( next.m_frame - prev.m_frame );
					float[] val = new float[prev.m_value.Length];
					for( int v = 0; v < val.Length; v++ )
					{
						val[v] = Mathf.Lerp( prev.m_value[v], next.m_value[v], t );
					}
					return val;
				}
				prev = next;
			}
			return prev.m_value;
		}
	}

	[Serializable]
	public class ObjectData
	{
		public string		m_object_name;
		public string		m_material_name;
		public AnimeData[]	m_anime_data_list = new AnimeData[0];
	}

	[Serializable]
	public class MotionData
	{
		public string	m_motion_name;
		public float	m_start_frame;
	}

	public ObjectData[] ObjectList { get; set; }
	public MotionData[] MotionList { get; set; }
	public string MotionName { get; set; }
	public float StepTime { get; set; }

	/// <summary>
	/// モーションの開始フレーム. 無ければ 0.
	/// </summary>
	public float GetStartFrame( string _motion_name )
	{
		if( MotionList != null )
		{
			foreach( MotionData data in MotionList )
			{
				if( data.m_motion_name == _motion_name )
				{
					return data.m_start_frame;
				}
			}
		}
		return 0.0f;
	}

	/// <summary>
	/// 一番後ろのキーフレーム.
	/// </summary>
	public float GetLastFrame()
	{
		float last = 0.0f;
		if( ObjectList != null )
		{
			foreach( ObjectData obj in ObjectList )
			{
				foreach( AnimeData anime in obj.m_anime_data_list )
				{
					foreach( FrameData frame in anime.m_frame_list )
					{
						last = Mathf.Max( last, frame.m_frame );
					}
				}
			}
		}
		return last;
	}
}
