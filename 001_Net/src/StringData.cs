/*
 * A view of a UTF-8 byte range inside a shared buffer, decoded to a string only when converted.
 */
using System.Text;

public struct StringData
{
	private byte[] m_buffer;
	private int m_index;
	private int m_length;

	public StringData(byte[] _bytearray, int _idx, int _len)
	{
		m_buffer = _bytearray;
		m_length = _len;
		m_index = _idx;
	}

	public byte[] Buffer { get { return m_buffer; } }
	public int Index { get { return m_index; } }
	public int Length { get { return m_length; } }

	public static implicit operator string(StringData _s)
	{
		// A null buffer converts to null; otherwise Index and Length must lie within Buffer, and
		// each conversion decodes again.
		return (_s.m_buffer != null) ? Encoding.UTF8.GetString(_s.m_buffer, _s.m_index, _s.m_length) : null;
	}
}
