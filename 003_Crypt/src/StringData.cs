/*
 * A view of a UTF-8 byte range. It keeps the caller's array along with a start index and a length,
 * and decodes that range only when converted to string; a null buffer converts to null.
 */
using System;
using System.Text;

public struct StringData {
	private byte[] m_buffer;	// 文字列データ
	private int m_index;		// 開始インデックス
	private int m_length;		// 有効文字列長

	// 参照文字列生成
	public StringData(byte[] _bytearray, int _idx, int _len) {
		m_buffer = _bytearray;	// バッファ参照をコピーするだけ！
		m_length = _len;
		m_index = _idx;
	}

	public byte[] Buffer {
		get { return m_buffer; }
	}

	public int Index {
		get { return m_index; }
	}

	public int Length {
		get { return m_length; }
	}

	// naive System.String型への変換作成
	public static implicit operator string( StringData _s ) {
		return (_s.m_buffer != null) ?
			System.Text.Encoding.UTF8.GetString( _s.m_buffer, _s.m_index, _s.m_length ) :
			null;
	}
}
