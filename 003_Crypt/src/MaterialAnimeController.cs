/*
 * Finds every renderer material under the object whose name starts with an ObjectData's material
 * name and pairs them as targets. Play sets the frame range and applies at once. After that,
 * either UpdateFrame steps by frames or UpdatePlaySync maps a 0..1 progress onto the range. Both
 * end in Apply, which evaluates each animation at the current frame and writes colour or the UV
 * set's _ST vector.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MaterialAnime をオブジェクトのマテリアルに再生する.
/// The materials are found by name under the object when the controller is made (IsEnable is false
/// when none matches). UpdateFrame moves the play position on by frames and writes the animated
/// values; it returns false once a non-repeating play has passed its end.
/// </summary>
public class MaterialAnimeController
{
	/// <summary>
	/// One material paired with the animation data that drives it.
	/// </summary>
	private class Target
	{
		public Material					m_material;
		public MaterialAnime.ObjectData	m_data;
	}

	private MaterialAnime	m_anime;
	private List<Target>	m_targets = new List<Target>();
	private float			m_frame = 0.0f;
	private float			m_start_frame = 0.0f;
	private float			m_end_frame = 0.0f;

	public MaterialAnime MaterialAnime { get { return m_anime; } }
	public bool IsEnable { get { return m_targets.Count > 0; } }
	public bool IsRepeat { get; set; }
	public bool IsPlaying { get; private set; }

	public MaterialAnimeController( GameObject _object, MaterialAnime _anime )
	{
		m_anime = _anime;
		if( _object == null || _anime == null || _anime.ObjectList == null )
		{
			return;
		}
		// Includes inactive children, so hidden parts are animated too.
		foreach( Renderer r in _object.GetComponentsInChildren<Renderer>( true ) )
		{
			// sharedMaterials are the shared assets, so the written values reach every renderer
			// using the same material.
			foreach( Material mat in r.sharedMaterials )
			{
				if( mat == null )
				{
					continue;
				}
				foreach( MaterialAnime.ObjectData data in _anime.ObjectList )
				{
					// An empty object name matches every renderer.
					bool obj_match = string.IsNullOrEmpty( data.m_object_name ) || r.gameObject.name == data.m_object_name;
					// Prefix match: data for "body" also matches "body (Instance)" or "body_2". A
					// material matching several ObjectData entries gets one target for each.
					if( obj_match && mat.name.StartsWith( data.m_material_name ) )
					{
						Target t = new Target();
						t.m_material = mat;
						t.m_data = data;
						m_targets.Add( t );
					}
				}
			}
		}
	}

	/// <summary>
	/// _start_frame から再生 (0以下なら先頭). _end_frame が 0以下ならデータの最後まで.
	/// </summary>
	public void Play( float _start_frame, float _end_frame = -1.0f )
	{
		m_start_frame = Mathf.Max( 0.0f, _start_frame );
		// The default end is the latest key across all objects, not just this controller's
		// targets.
		m_end_frame = ( _end_frame > 0.0f ) ? _end_frame : m_anime.GetLastFrame();
		m_frame = m_start_frame;
		IsPlaying = true;
		// Applied at once so the start frame shows before the first UpdateFrame.
		Apply();
	}

	public void Stop()
	{
		IsPlaying = false;
	}

	/// <summary>
	/// 次の再生を先頭の状態から始める.
	/// </summary>
	public void Reset()
	{
		m_frame = m_start_frame;
		Apply();
	}

	/// <summary>
	/// _add_frame 進める. 終わったら false.
	/// </summary>
	public bool UpdateFrame( float _add_frame )
	{
		// A stopped controller neither moves nor writes values.
		if( !IsPlaying )
		{
			return false;
		}
		m_frame += _add_frame;
		if( m_frame > m_end_frame )
		{
			float len = m_end_frame - m_start_frame;
			if( IsRepeat && len > 0.0f )
			{
				// Wraps inside the range: with start 10, end 30 (length 20) and frame 35, the
				// frame becomes 10 + 25 % 20 = 15.
				m_frame = m_start_frame + ( m_frame - m_start_frame ) % len;
			}
			else
			{
				// A range of zero length always stops here even when IsRepeat is set.
				m_frame = m_end_frame;
				Apply();
				IsPlaying = false;
				return false;
			}
		}
		Apply();
		return true;
	}

	/// <summary>
	/// モーションの進み具合 (0..1) に合わせる.
	/// </summary>
	public void UpdatePlaySync( float _normalized_time )
	{
		// With IsRepeat, 1.25 wraps to 0.25; otherwise it is held at 1. IsPlaying is not checked,
		// so this also works on a stopped controller.
		float rate = IsRepeat ? Mathf.Repeat( _normalized_time, 1.0f ) : Mathf.Clamp01( _normalized_time );
		m_frame = Mathf.Lerp( m_start_frame, m_end_frame, rate );
		Apply();
	}

	private void Apply()
	{
		foreach( Target t in m_targets )
		{
			foreach( MaterialAnime.AnimeData anime in t.m_data.m_anime_data_list )
			{
				float[] v = anime.Evaluate( m_frame );
				// For example, m_proj_idx 0 gives "_UV0_ST".
				string st = "_UV" + anime.m_proj_idx + "_ST";
				Vector4 uv = t.m_material.GetVector( st );
				// Colour and UV are read again for each animation, so several animations on one
				// material add their channels without overwriting each other.
				Color col = t.m_material.color;
				switch( anime.m_type )
				{
				case MaterialAnime.AnimeType.Alpha:		col.a = v[0]; t.m_material.color = col; break;
				case MaterialAnime.AnimeType.Color:		col.r = v[0]; col.g = v[1]; col.b = v[2]; t.m_material.color = col; break;
				// In the _ST vector the switch writes scale to x and y and offset to z and w.
				case MaterialAnime.AnimeType.TexUVOfs:	uv.z = v[0]; uv.w = v[1]; t.m_material.SetVector( st, uv ); break;
				case MaterialAnime.AnimeType.TexUOfs:	uv.z = v[0]; t.m_material.SetVector( st, uv ); break;
				case MaterialAnime.AnimeType.TexVOfs:	uv.w = v[0]; t.m_material.SetVector( st, uv ); break;
				case MaterialAnime.AnimeType.TexUVScl:	uv.x = v[0]; uv.y = v[1]; t.m_material.SetVector( st, uv ); break;
				case MaterialAnime.AnimeType.TexUScl:	uv.x = v[0]; t.m_material.SetVector( st, uv ); break;
				case MaterialAnime.AnimeType.TexVScl:	uv.y = v[0]; t.m_material.SetVector( st, uv ); break;
				}
			}
		}
	}
}
