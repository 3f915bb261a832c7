/*
 * Unity test harness for the Crypt wrappers. Setup hands the UTF-8 bytes of KEY and IV to
 * Crypt.Cryptor.Setup. ConformityTest then ANDs three checks: cArray element access and copying
 * for each wrapper type, repeated reads of one cstring, and one write-read round trip per wrapper
 * through the ICType interface. Its overall verdict goes into m_gui_str, which OnGUI draws each
 * frame. Test_Speed separately times a plain class, a wrapper-backed class and an empty-accessor
 * class, and stores per-round averages in time_avarage_ms.
 */
using UnityEngine;
using System;
using System.Text;

public class CryptTest : MonoBehaviour
{
	// テスト用の型と暗号化オブジェクト
	public const string KEY = "REPLACE_WITH_32_BYTE_KEY_0000000";
	public const string IV  = "REPLACE_WITH_32_BYTE_IV_00000000";
	/// <summary>
	/// Every test array must have at least this many elements, because the fill, reset and compare
	/// loops index 0 to ARY_NUM-1 without checking lengths. It also sizes the three timing slots.
	/// </summary>
	private const int ARY_NUM = 3;
	private string m_gui_str;
	public float[] time_avarage_ms = new float[ARY_NUM];

	/// <summary>デバッグ簡易GUI</summary>
	void OnGUI()
	{
		if( m_gui_str != null ) {
			GUI.Label( new Rect( 0, 0, 1024, 768 ), m_gui_str );	
		}
	}

	/// <summary>対象の暗号化</summary>
	public void Setup() {
		byte[] key = Encoding.UTF8.GetBytes( KEY );
		byte[] iv = Encoding.UTF8.GetBytes( IV );
		Crypt.Cryptor.Setup( key, iv );
	}

	public bool ConformityTest() {
		bool ans = true;

		// &= always evaluates its right side, so every test runs and logs even after one fails.
		ans &= Test_CArray();
		ans &= Test_ManyTimes();
		ans &= Test_AllType();

		if( ans ) {
			m_gui_str = "すべてのテストをクリアしました";
			Debug.Log( m_gui_str );
		}
		else {
			m_gui_str = "テストに失敗しました";
			Debug.LogError( m_gui_str );
		}

		return ans;
	}
	/// <summary>型別暗号化変数の動的配列テスト</summary>
	public bool Test_CArray() {
		bool ans = true;

		ans &= _Test_CArray< Crypt.csbyte, sbyte >( 	new sbyte[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cbyte, byte >( 		new byte[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cshort, short >( 	new short[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cushort, ushort >( 	new ushort[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cint, int >( 		new int[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cuint, uint >( 		new uint[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.clong, long >( 		new long[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.culong, ulong >( 	new ulong[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cfloat, float >( 	new float[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cdouble, double >( 	new double[3]{ 1, 2, 3 } );
		ans &= _Test_CArray< Crypt.cbool, bool >( 		new bool[3]{ true, false, true } );
		ans &= _Test_CArray< Crypt.cstring, string >( 	new string[3]{ "aaa", "bbb", "ccc" } );

		// 暗号化配列の明示的変換テスト
		CArrayInt cint = new CArrayInt();
		int[] src_int = new int[]{ 3, 4, 5 };				// コピー元
		int[] dst_int = new int[ARY_NUM];					// コピー先
		// src_int has ARY_NUM elements, so the CheckSize copy goes ahead.
		cint.m_ary.CopyFrom( src_int, Crypt.CArrayCopyMode.CheckSize );
		// The implicit conversion returns a new array, which replaces the one allocated above.
		dst_int = cint.Ary;
		// This comparison is combined with the results of the type tests above.
		ans &= Compare( cint.m_ary, src_int, dst_int, "[OverloadTest]" );
		
		return ans;
	}

	// 型別テスト
	bool _Test_CArray<CType, VType>( VType[] _src_ary ) where VType : System.IComparable where CType : Crypt.ICType<VType>, new()
	{
		// Reads the first element to log its type, so a null first element throws.
		Debug.Log( string.Format("******** Test Start [{0}] ********",_src_ary[0].GetType() ) );
		bool ans = true;
		
		// ダミー配列などの定義
		CArrayTest<CType,VType> cat = new CArrayTest<CType,VType>();
		VType[] checker = new VType[ARY_NUM];
		for( int i=0 ; i < cat.cary.Length ; i ++ ) {
			// The write encodes through the indexer and the read decodes back, so checker holds
			// round-tripped values.
			cat.cary[ i ] = _src_ary[ i ];
			checker[ i ] = cat.cary[i];
		}
		ans = Compare( cat.cary, _src_ary, checker, "[AccessTest]" );
		// After the reset, a copy that did nothing would leave defaults behind and fail the next
		// compare.
		ResetArray( cat.cary, checker );

		// コピーで一括設定
		cat.cary.CopyFrom( _src_ary, Crypt.CArrayCopyMode.CheckSize );
		cat.cary.CopyTo( checker, Crypt.CArrayCopyMode.CheckSize );
		// Combined with the access-test result, so both tests decide the return value.
		ans &= Compare( cat.cary, _src_ary, checker, "[CopyTest]" );
		ResetArray( cat.cary, checker );

		Debug.Log( string.Format("***********************************************",_src_ary[0].GetType() ) );
		Debug.Log( string.Empty );

		return ans;
	}

	void ResetArray<CType,VType>( Crypt.cArray<CType,VType> _cary, VType[] _dst ) where VType : System.IComparable where CType : Crypt.ICType<VType>, new()
	{
		// リセット
		for( int i=0 ; i < ARY_NUM ; i ++ ) {
			// Writing default goes through Value, so the cleared slots are stored encoded.
			_cary[ i ] = default(VType);
			_dst[ i ] = default(VType);
		}
	}

	bool Compare<CType, VType>( Crypt.cArray<CType,VType> _cary, VType[] _src, VType[] _dst, string _msg = "" ) where VType : System.IComparable where CType : Crypt.ICType<VType>, new()
	{
		// 各要素チェック
		bool ans = true;
		// Each decoded element must equal both the source and the copy; CompareTo returns 0 on
		// equality.
		for( int i=0 ; i < ARY_NUM ; i ++ ) {
			// 復号化した値が元の値・コピー先と一致するかチェック
			if( _cary[i].CompareTo( _src[i] ) == 0 && _cary[i].CompareTo( _dst[i] ) == 0) {
				// ok
			}
			else {
				ans = false;
			}
		}
		if( ans ) {
			Debug.Log( _msg + string.Format( "=>{0}", ans ) );
		}
		else {
			Debug.LogError( _msg + string.Format( "=>{0}", ans ) );
		}
		return ans;
	}

	/**
	 * <summary>10回連続で復号化しても、元の値が得られるかのテスト</summary>
	 */
	public bool Test_ManyTimes() {
		bool ans = true;

		string src_str = "wi009000";
		Crypt.cstring e_str = new Crypt.cstring( src_str );

		string dec_str = null;
		// The getter decodes without writing back, so all ten reads must give the original string.
		for( int i=0 ; i < 10 ; i ++ ) {
			dec_str = e_str.Value;
			
			ans &= src_str == dec_str;
			if( src_str == dec_str ) {
				Debug.Log( string.Format( "{0}回目 : [base]{1}, [get]{2}", i+1, src_str, dec_str ) );
			}
			else {
				Debug.LogError( string.Format( "{0}回目 : [base]{1}, [get]{2}", i+1, src_str, dec_str ) );
			}
		}

		return ans;
	}

	// 一つの型で通しテスト
	public bool Test_AllType()
	{
		bool ans = true;

		// Type is inferred from the first argument. The new struct is boxed into the ICType
		// parameter, so the set and get in Test_Type act on the same boxed copy.
		ans &= Test_Type( (sbyte)-1, new Crypt.csbyte() );
		ans &= Test_Type( (byte)1, new Crypt.cbyte() );
		ans &= Test_Type( (short)-2, new Crypt.cshort() );
		ans &= Test_Type( (ushort)2, new Crypt.cushort() );
		ans &= Test_Type( -3, new Crypt.cint() );
		ans &= Test_Type( (uint)3, new Crypt.cuint() );
		ans &= Test_Type( (long)-4, new Crypt.clong() );
		ans &= Test_Type( (ulong)4, new Crypt.culong() );
		// -5 becomes -5000 in cfloat's fixed-point form and reads back exactly.
		ans &= Test_Type( (float)-5, new Crypt.cfloat() );
		ans &= Test_Type( (double)5, new Crypt.cdouble() );
		ans &= Test_Type( true, new Crypt.cbool() );
		ans &= Test_Type( "テスト文字列", new Crypt.cstring() );

		if( ans ) {
			m_gui_str = "全型一致";
			Debug.Log( m_gui_str );
		}
		else {
			m_gui_str = "不一致の型があります";
			Debug.LogError( m_gui_str );
		}
		return ans;
	}
		
	// 型別テスト
	public static bool Test_Type< Type >( Type _value, Crypt.ICType<Type> _crypt ) where Type : IComparable {
		// Writes through the interface and reads back; CompareTo returning 0 counts as success.
		_crypt.Value = _value;
		Type dec = _crypt.Value;
		bool ans = _value.CompareTo( dec ) == 0 ? true : false;

		string msg = string.Empty;
		msg += "タイプ=" + _value.GetType().ToString();
		msg += "\n";
		msg += "成否=" + ans.ToString();
		msg += "\n";
			msg += "ソース=" + _value;
		msg += "\n";
		msg += "暗号化=" + _crypt.Value.ToString();
		msg += "\n";
		msg += "復号化=" + dec;
		msg += "\n";

		if( ans ) {
			Debug.Log( msg );
		}
		else {
			Debug.LogError( msg );
		}
		return ans;
	}

	// ---------- 速度比較
	public void Test_Speed() {
		int COUNT_MAX1 = 1000;
		int COUNT_MAX2 = 1000;
		PlayerStatus[] status = new PlayerStatus[COUNT_MAX1];
		CryptPlayerStatus[] status_c = new CryptPlayerStatus[COUNT_MAX1];
		CryptPlayerStatus2[] status_c2 = new CryptPlayerStatus2[COUNT_MAX1];

		// コピー元
		string name = "Test";
		int hp = 1;
		float rate = 0.1f;
		float s_time = 0;
		float e_time = 0;
		float[] time_sum = new float[ARY_NUM];
		
		// Each block's reads feed name, hp and rate into the next block. The third class's getters
		// return empty and zero, so from the second round on every block writes "", 0 and 0.
		for( int round=0 ; round < COUNT_MAX2 ; round ++ ) {
		{
			// 素代入
			s_time = Time.realtimeSinceStartup;
			for( int i=0 ; i < COUNT_MAX1 ; i ++ ) {
				status[i] = new PlayerStatus();
				status[i].Name = name;
				status[i].HP = hp;
				status[i].Rate = rate;
				name = status[i].Name;
				hp = status[i].HP;
				rate = status[i].Rate;
			}
			e_time = Time.realtimeSinceStartup;
			// Time.realtimeSinceStartup is in seconds, so each sum is seconds over all rounds.
			time_sum[0] += e_time-s_time;
		}
		{
			// 各型の暗号化値で比較
			s_time = Time.realtimeSinceStartup;
			for( int i=0 ; i < COUNT_MAX1 ; i ++ ) {
				status_c[i] = new CryptPlayerStatus();
				status_c[i].Name = name;
				status_c[i].HP = hp;
				status_c[i].Rate = rate;
				name = status_c[i].Name;
				hp = status_c[i].HP;
				rate = status_c[i].Rate;
			}
			e_time = Time.realtimeSinceStartup;
			time_sum[1] += e_time-s_time;
		}
		{
			// 暗号化データ型代入
			s_time = Time.realtimeSinceStartup;
			for( int i=0 ; i < COUNT_MAX1 ; i ++ ) {
				status_c2[i] = new CryptPlayerStatus2();
				status_c2[i].Name = name;
				status_c2[i].HP = hp;
				status_c2[i].Rate = rate;
				name = status_c2[i].Name;
				hp = status_c2[i].HP;
				rate = status_c2[i].Rate;
			}
			e_time = Time.realtimeSinceStartup;
			time_sum[2] += e_time-s_time;
		}

		}

		// Converts seconds per round to ms; for example, 2.5 s summed over 1000 rounds gives 2.5
		// ms.
		time_avarage_ms[0] = (time_sum[0]/COUNT_MAX2)*1000;
		time_avarage_ms[1] = (time_sum[1]/COUNT_MAX2)*1000;
		time_avarage_ms[2] = (time_sum[2]/COUNT_MAX2)*1000;
		// The ratio column divides by the plain time, so this first line reads 1 and the others
		// show their multiple of it.
		Debug.Log( "暗号化なし   : "+time_avarage_ms[0]+" (ms) : "+(time_avarage_ms[0]/time_avarage_ms[0]) );
		Debug.Log( "暗号型クラス : "+time_avarage_ms[1]+" (ms) : "+(time_avarage_ms[1]/time_avarage_ms[0]) );
		Debug.Log( "byte[]で保持 : "+time_avarage_ms[2]+" (ms) : "+(time_avarage_ms[2]/time_avarage_ms[0]) );
	}

	//////////////////////////////////////////////// テスト用クラス
	public class CArrayTest< CType, VType > where CType : Crypt.ICType<VType>, new() where VType : IComparable {
		/// <summary>
		/// Built with the length constructor, so every slot starts out holding an encoded default.
		/// </summary>
		public Crypt.cArray< CType, VType > cary = new Crypt.cArray< CType, VType >( ARY_NUM );
	}

	public class CArrayInt {
		public Crypt.cArray< Crypt.cint, int > m_ary = new Crypt.cArray< Crypt.cint, int >( ARY_NUM );
		public int[] Ary {
			// Goes through cArray's implicit conversion, so each access allocates and decodes a
			// fresh array.
			get { return (int[])m_ary; }
		}
	}

	public class PlayerStatus {
		private string m_name = "Test";
		private int m_hp = 10;
		private float m_rate = 6.7f;
		
		public string Name {
			get { return m_name; }
			set { m_name = value; }
		}
		public int HP {
			get { return m_hp; }
			set {m_hp = value; }
		}
		public float Rate {
			get { return m_rate; }
			set { m_rate = value; }
		}
		public void Print() {
			string msg = "status\nName : "+Name+"\nHP   : "+HP.ToString()+"\nRate : "+Rate.ToString();
			Debug.Log( msg );
		}
	}

	public class CryptPlayerStatus {
		/// <summary>
		/// Field initializers encode the starting values. The properties change these struct fields
		/// in place, which works because they are fields of a class.
		/// </summary>
		private Crypt.cstring m_name = new Crypt.cstring( "Test" );
		private Crypt.cint m_hp = new Crypt.cint( 10 );
		private Crypt.cfloat m_rate = new Crypt.cfloat( 6.7f );

		public string Name {
			get { return m_name.Value; }
			set { m_name.Value = value; }
		}
		public int HP {
			get { return m_hp.Value; }
			set { m_hp.Value = value; }
		}
		public float Rate {
			get { return m_rate.Value; }
			set { m_rate.Value = value; }
		}
		public void Print() {
			string msg = "status\nName : "+Name+"\nHP   : "+HP.ToString()+"\nRate : "+Rate.ToString();
			Debug.Log( msg );
		}
	}

	public class CryptPlayerStatus2 {
		/// <summary>
		/// Setters discard their value and getters return constants, so the timing for this class
		/// covers only the calls and the allocation.
		/// </summary>
		public string Name {
			get { return string.Empty; }
			set { }
		}
		public int HP {
			get { return 0; }
			set { }
		}
		public float Rate {
			get { return 0; }
			set { }
		}
		public void Print() {
			string msg = "status\nName : "+Name+"\nHP   : "+HP.ToString()+"\nRate : "+Rate.ToString();
			Debug.Log( msg );
		}
	}
}
