/*
 * Struct wrappers that hold a primitive only in the form returned by Crypt.Cryptor's Encrypt*_Low
 * methods. They pass it back through the matching Decrypt*_Low on every read, so each Value get
 * decodes and each set re-encodes. float and double are stored as fixed-point integers scaled by
 * 1000, and bool as a byte. cArray keeps an array of these structs behind an indexer and copies
 * values to and from plain arrays; CArrayCopyMode decides what happens when the lengths differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Crypt {
	/// <summary>符号付8bitの暗号化</summary>
	public struct csbyte : ICType<sbyte> {
		private sbyte m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public csbyte( sbyte _value ) {
			m_value = Cryptor.EncryptSByte_Low( _value );
		}
		public sbyte Value {
			get { return Cryptor.DecryptSByte_Low( m_value ); }
			set { m_value = Cryptor.EncryptSByte_Low( value ); }
		}
	}

	/// <summary>符号無の8bitの暗号化</summary>
	public struct cbyte : ICType<byte> {
		private byte m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cbyte( byte _value ) {
			m_value = Cryptor.EncryptByte_Low( _value );
		}
		public byte Value {
			get { return Cryptor.DecryptByte_Low( m_value ); }
			set { m_value = Cryptor.EncryptByte_Low( value ); }
		}
	}

	/// <summary>符号付16bitの暗号化</summary>
	public struct cshort : ICType<short> {
		private short m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cshort( short _value ) {
			m_value = Cryptor.EncryptShort_Low( _value );
		}
		public short Value {
			get { return Cryptor.DecryptShort_Low( m_value ); }
			set { m_value = Cryptor.EncryptShort_Low( value ); }
		}
	}
	
	/// <summary>符号無16bitの暗号化</summary>
	public struct cushort : ICType<ushort> {
		private ushort m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cushort( ushort _value ) {
			m_value = Cryptor.EncryptUShort_Low( _value );
		}
		public ushort Value {
			get { return Cryptor.DecryptUShort_Low( m_value ); }
			set { m_value = Cryptor.EncryptUShort_Low( value ); }
		}
	}
	
	/// <summary>符号無32bitの暗号化</summary>
	public struct cuint : ICType<uint> {
		private uint m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cuint( uint _value ) {
			m_value = Cryptor.EncryptUInt_Low( _value );
		}
		public uint Value {
			get { return Cryptor.DecryptUInt_Low( m_value ); }
			set { m_value = Cryptor.EncryptUInt_Low( value ); }
		}
	}

	/// <summary>符号付64bitの暗号化</summary>
	public struct clong : ICType<long> {
		private long m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public clong( long _value ) {
			m_value = Cryptor.EncryptLong_Low( _value );
		}
		public long Value {
			get { return Cryptor.DecryptLong_Low( m_value ); }
			set { m_value = Cryptor.EncryptLong_Low( value ); }
		}
	}

	/// <summary>符号無64bitの暗号化</summary>
	public struct culong : ICType<ulong> {
		private ulong m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public culong( ulong _value ) {
			m_value = Cryptor.EncryptULong_Low( _value );
		}
		public ulong Value {
			get { return Cryptor.DecryptULong_Low( m_value ); }
			set { m_value = Cryptor.EncryptULong_Low( value ); }
		}
	}


	/// <summary>浮動小数32bitの暗号化</summary>
	public struct cfloat : ICType<float> {
		/// <summary>
		/// Values are kept as (int)(value*1000), truncated toward zero: 1.2345f is stored as 1234
		/// and reads back as 1.234. Only magnitudes below about 2,147,483 fit in an int after
		/// scaling.
		/// </summary>
		private const int FLOAT_RATE = 1000;
		private int m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cfloat( float _value ) {
			m_value = Cryptor.EncryptInt_Low( (int)(_value*FLOAT_RATE) );
		}
		public float Value {
			get { return Cryptor.DecryptInt_Low( m_value )/(float)FLOAT_RATE; }
			set { m_value = Cryptor.EncryptInt_Low( (int)(value*FLOAT_RATE) ); }
		}
	}

	/// <summary>浮動小数64bitの暗号化</summary>
	public struct cdouble : ICType<double> {
		/// <summary>
		/// Same fixed-point scheme as cfloat but held in a long, so only three decimal places
		/// survive.
		/// </summary>
		private const int DOUBLE_RATE = 1000;
		private long m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cdouble( double _value ) {
			m_value = Cryptor.EncryptLong_Low( (long)(_value*DOUBLE_RATE) );
		}
		public double Value {
			get { return Cryptor.DecryptLong_Low( m_value )/(double)DOUBLE_RATE; }
			set { m_value = Cryptor.EncryptLong_Low( (long)(value*DOUBLE_RATE) ); }
		}
	}

	/// <summary>論理型の暗号化</summary>
	public struct cbool : ICType<bool> {
		/// <summary>変数構造の関係上internalとして使用する(staticにしたい)</summary>
		internal byte m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cbool( bool _value ) {
			m_value = Cryptor.EncryptByte_Low( _value==true?(byte)1u:(byte)0u );
		}
		public bool Value {
			// Any nonzero decoded byte reads as true; the setter stores 1 or 0.
			get { return Cryptor.DecryptByte_Low( m_value )==0u?false:true; }
			set { m_value = Cryptor.EncryptByte_Low( value==true?(byte)1u:(byte)0u ); }
		}
	}

	/// <summary>文字列の暗号化</summary>
	public struct cstring : ICType<string> {
		private string m_value;
		
		/// <summary>暗号化したデータを記録する</summary>
		public cstring( string _value ) {
			m_value = Cryptor.EncryptString_Low( _value );
		}
		/// <summary>暗号化した文字列を記録するか、記録した暗号化文字列を復号化して返す</summary>
		public string Value {
			get { return Cryptor.DecryptString_Low( m_value ); }
			set { m_value = Cryptor.EncryptString_Low( value ); }
		}
	}


	/// <summary>型別暗号化値に対してのユーティリティクラス</summary>
	public class cArray < CType, VType > where CType : ICType<VType>, new() where VType : IComparable {
		/// <summary>
		/// Elements are structs, so m_cary[i].Value = x changes the array slot in place; copying an
		/// element into a local first would lose the write.
		/// </summary>
		private CType[] m_cary;

		/// <summary>コンストラクタ(配列数指定)</summary>
		/// <param name="_num">配列数</param>
		public cArray( int _num ) {
			m_cary = new CType[_num];
			for( int i=0; i < _num; i ++ ) {
				m_cary[i] = new CType();
				// A new CType() holds a raw zero that was never encoded, so default(VType) is
				// assigned through Value to store it in encoded form.
				m_cary[i].Value = default(VType);
			}
		}
		/// <summary>コンストラクタ(配列から生成)</summary>
		/// <param name="_ary">参照する配列</param>
		public cArray( VType[] _ary ) {
			// 未初期化起動
			if( _ary == null ) {
				UnityEngine.Debug.LogError( "[cArray] _ary is Null!!" );
				// m_cary stays null here. CopyFrom and CopyTo then return false, while Length, the
				// indexers and enumeration throw NullReferenceException.
				return;
			}
			m_cary = new CType[_ary.Length];
			for( int i=0 ; i < _ary.Length ; i ++ ) {
				m_cary[i] = new CType();
				m_cary[i].Value = _ary[i];
			}
		}

		/// <summary>ソース配列状態参照</summary>
		public VType this[int i] {
			get {return m_cary[i].Value;}
			set {m_cary[i].Value = value;}
		}

		public VType this[uint i] {
			get {return m_cary[i].Value;}
			set {m_cary[i].Value = value;}
		}
		
		/// <summary>
		/// Lets foreach iterate over the decoded values, each one decoded as it is yielded.
		/// </summary>
		public IEnumerator< VType > GetEnumerator()
		{
			for (int i = 0; i < Length; ++i) {
				yield return m_cary[i].Value;
			}
		}

		/// <summary>配列サイズ</summary>
		public int Length {
			get { return m_cary.Length; }
		}

		/// <summary>ソース配列の複製</summary>
		/// <param name="_ary">配列ソース</param>
		/// <param name="_mode">配列サイズが異なる場合のモード</param>
		/// <return>配列がコピー出来ない場合はfalseを返す</return>
		public bool CopyFrom( VType[] _ary, CArrayCopyMode _mode = CArrayCopyMode.CheckSize ) {
			if( m_cary == null || _ary == null ) {
				return false;
			}

			// 配列数を合わせる
			int copy_index_num = _ary.Length;		// インデックス内からのコピー数
			if( m_cary.Length != _ary.Length ) {
				switch( _mode ) {
					case CArrayCopyMode.CheckSize:
						return false;					// サイズ確認モードはコピー失敗を返す
					case CArrayCopyMode.KeepSize:
						copy_index_num = (m_cary.Length <= _ary.Length) ? m_cary.Length : _ary.Length;	// どちらか小さい方
						break;
					case CArrayCopyMode.Resize:
						// リサイズして処理する
						m_cary = new CType[copy_index_num];
						for( int i=0 ; i < copy_index_num ; i ++ ) {
							m_cary[i] = new CType();
						}
						break;
				}
			}

			// 一括コピー処理
			for( int i=0 ; i < copy_index_num ; i ++ ) {
				m_cary[i].Value = _ary[i];
			}
			
			// True only when the lengths match after copying. A CheckSize mismatch has already
			// returned false; KeepSize with different lengths returns false after a partial copy;
			// Resize returns true.
			return (m_cary.Length == _ary.Length);
		}

		/// <summary>暗号化配列のコピー</summary>
		/// <param name="_ary">参照する配列</param>
		/// <param name="_mode">配列サイズが異なる場合のモード</param>
		/// <return>配列がコピー出来ない場合はfalseを返す</return>
		public bool CopyTo( VType[] _ary, CArrayCopyMode _mode = CArrayCopyMode.CheckSize ) {
			if( m_cary == null || _ary == null ) {
				return false;
			}
			
			// 配列数を合わせる
			int copy_index_num = m_cary.Length;	// インデックス内からのコピー数
			if( m_cary.Length != _ary.Length ) {
				switch( _mode ) {
					case CArrayCopyMode.CheckSize:
						return false;					// サイズ確認モードはコピー失敗を返す
					case CArrayCopyMode.KeepSize:
						copy_index_num = (_ary.Length <= m_cary.Length) ? _ary.Length : m_cary.Length;	// どちらか小さい方
						break;
					case CArrayCopyMode.Resize:
						// 引数の配列はリサイズできないため、どちらか小さい方までコピーする
						copy_index_num = (_ary.Length <= m_cary.Length) ? _ary.Length : m_cary.Length;
						break;
				}
			}
			
			// 一括コピー処理
			for( int i=0 ; i < copy_index_num ; i ++ ) {
				_ary[i] = m_cary[i].Value;
			}
			
			return (m_cary.Length == _ary.Length);
		}

		// 暗号化配列から配列への暗黙的変換
		public static implicit operator VType[]( cArray<CType,VType> _ary ) {
			// Allocates a new plain array of decoded values on each conversion; a null cArray
			// throws NullReferenceException.
			VType[] ans = new VType[_ary.Length];
			for( int i=0 ; i < _ary.Length ; i ++ ) {
				ans[i] = _ary[i];
			}
			return ans;
		}

	}
}
