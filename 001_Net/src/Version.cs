/// <summary>
/// Serves fixed version data as static read-only properties. SystemVersion splits the minor number
/// into two digits and pads the extension to two places, so major 1, minor 37 and extension 3 give
/// "1.3.7_03", and a non-empty s_systemExtStrVersion is then appended. ProductVersion keeps the
/// minor number whole with two digits, giving "1.37". StringRevision removes the 11-character
/// "$Revision: " prefix and the trailing two characters: "$Revision: 7278 $" has length 17, so
/// Substring(11, 4) gives "7278". Revision parses that text, and would throw if the string lost
/// this shape.
/// </summary>
public class Version
{
	// システム名
	private static string s_strSystemName = "Wonder Flick";
	// システムメジャーバージョン
	private static uint   s_systemMajorVersion = 1;
	// システムマイナーバージョン
	private static uint   s_systemMinorVersion = 37;
	// システム拡張バージョン
	private static uint	  s_systemExtVersion   = 3; // これは2桁で表示する
	// システム文字列のバージョン
	private static string s_systemExtStrVersion = "";
	
	// プロダクトのバージョンのプレフィックス
	private static string s_productVersionPrefix = "Ver.";
	// プロダクトのバージョン
	private static string s_productVersion = s_systemMajorVersion.ToString() + "." + s_systemMinorVersion.ToString("00");

	// リビジョン
	private static string s_strRevision = "$Revision: 7278 $";
	
	/// <summary>
	/// システム名を得る
	/// </summary>
	public static string SystemName
	{
		get{ return s_strSystemName; }
	}
	
	/// <summary>
	/// システムのメジャーバージョンを得る
	/// </summary>
	public static uint SystemMajorVersion
	{
		get{ return s_systemMajorVersion; }
	}

	/// <summary>
	/// システムのマイナーバージョンを得る
	/// </summary>
	public static uint SystemMinorVersion
	{
		get{ return s_systemMinorVersion; }
	}

	/// <summary>
	/// システムの拡張バージョンを得る
	/// </summary>
	public static uint SystemExtVersion
	{
		get{ return s_systemExtVersion; }
	}

	/// <summary>
	/// システムのバージョンを得る
	/// </summary>
	public static string SystemVersion
	{
		get{ return SystemMajorVersion.ToString() + "." + (SystemMinorVersion / 10).ToString() + "." + (SystemMinorVersion % 10).ToString() + "_" + SystemExtVersion.ToString("00") + s_systemExtStrVersion; }
	}
	
	/// <summary>
	/// プロダクトのバージョンを得る
	/// </summary>
	public static string ProductVersion
	{
		get{ return s_productVersion; }
	}
	
	/// <summary>
	/// プロダクトのプレフィックスを得る
	/// </summary>
	public static string ProductVersionPrefix
	{
		get{ return s_productVersionPrefix; }
	}

	/// <summary>
	/// リビジョンを得る
	/// </summary>
	public static string StringRevision
	{
		get{ return s_strRevision.Substring(11, s_strRevision.Length - 2 - 11); }
	}

	/// <summary>
	/// リビジョンを得る
	/// </summary>
	public static uint Revision
	{
		get{ return uint.Parse(StringRevision); }
	}
}
