/*
 * Concrete audio context that stores the ID and name given at construction and returns them
 * unchanged.
 */
using UnityEngine;

public class AUDIO_CTX_INTERNAL_ADX : AUDIO_CTX_INTERNAL {
	public AUDIO_CTX_INTERNAL_ADX( int _id, string _name ) {
		m_id	= _id;
		m_name	= _name;
	}
	public override string GetName() {
		return m_name;
	}
	public override int GetID() {
		return m_id;
	}

	private string m_name;
	private int	 m_id;
}
