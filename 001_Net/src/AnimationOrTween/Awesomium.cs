/*
 * Declares shared types that have no behaviour of their own. They are enums for error codes, key
 * input, battle icons, dungeon layout and encounters, sound kinds and tween direction. There are
 * interfaces for reading and writing dungeon, flag and inventory state, and a plain touch record.
 * The rest are crypto and JSON contracts, and delegates for buffer encryption and JSON import and
 * export. Several enums rely on implicit numbering, so inserting or reordering members changes
 * their stored values.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;


	public enum AwesomiumUnityError
	{
		None,
		BadParameters,
		ObjectGone,
		ConnectionGone,
		TimedOut,
		WebViewGone,
		Generic
	}

	/// <summary>
	/// These values are bit flags meant to be ORed together. ControlKey has no initializer and
	/// takes 2 from following ShiftKey = 1, so ShiftKey | ControlKey is 3 and each member keeps its
	/// own bit.
	/// </summary>
	public enum AwesomiumUnityWebKeyModifiers
	{
		ShiftKey = 1,
		ControlKey,
		AltKey = 4,
		MetaKey = 8,
		IsKeypad = 16,
		IsAutoRepeat = 32
	}
	
	public enum AwesomiumUnityWebKeyType
	{
		KeyDown,
		KeyUp,
		Char
	}

public enum BattleIconType
{
	attack,
	heal,
	skill,
	special,
	fairy,
	combo
}
public enum ControlType
{
	Menu,
	/// <summary>
	/// Length is 1, the number of members declared before it.
	/// </summary>
	Length
}

/// <summary>
/// The sbyte backing limits members to -128..127 and keeps each stored value one byte wide.
/// </summary>
public enum DungeonBranches : sbyte
{
	None,
	Begin,
	End,
	Continue
}

public enum DungeonCourseType : sbyte
{
	/// <summary>
	/// With Unkown at -1, Normal, Boss and Gold take the values 0, 1 and 2.
	/// </summary>
	Unkown = -1,
	Normal,
	Boss,
	Gold
}

public enum DungeonEncountType : sbyte
{
	None,
	BattleEncount,
	TrapEncount,
	MineEncount,
	PrincessEncount,
	BossEncount,
	Exit,
	/// <summary>
	/// ALL is 7, one past Exit at 6, so it lies outside the real encounter values 1 through 6.
	/// </summary>
	ALL
}

public enum DungeonNormalRouteType
{
	NAMELESS,
	WONDER,
	DOUBTFUL,
	STRANGE,
	DANGER,
	MYSTERY,
	UNKNOWN,
	SHINEDARK,
	/// <summary>
	/// NUM is 8, the count of the route types declared before it.
	/// </summary>
	NUM
}

public enum DungeonRoomType : sbyte
{
	Normal,
	Boss,
	Route
}

public enum DungeonScroll : sbyte
{
	None,
	Holizontal,
	Vertical
}

[Serializable]
public enum DungeonType : sbyte
{
	Default,
	Haunt,
	StoryHaunt
}
/// <summary>
/// The rank, course and point ids are single bytes, so each is limited to 0..255.
/// </summary>
public interface IGDDDungeonStatus
{
	GameDataCommon.PickingType[] GetEnablePickingType();
	bool IsEnablePicking();

	uint PopupGatherNum { get; set; }

	DungeonState CurrentDungeonState { get; set; }

	uint ContinueDungeonId { get; set; }

	DungeonState.Screen CurrentScreen { get; set; }

	byte CurrentRankId { get; set; }

	byte CurrentCourseId { get; set; }

	byte CurrentPointId { get; set; }

	GameDataCommon.PickingType PopupGatherType { get; set; }
	DungeonHauntClearInfo GetDungeonHauntClearInfo(uint _area_id, byte _stone_lv);
	bool IsProgressingTutorial();
	bool IsProgressingTutorial_1();
	bool IsProgressingTutorial_2();
	bool IsVronTutorial();
}
public interface IGDDFlagStatus
{
	/// <summary>
	/// Flags come as global bit, int and time flags plus local bit flags. Each can be reached by
	/// string id, by a uint CRC key or by index. Bit and int getters return the supplied default,
	/// false or 0 unless given, and the time getters take no default.
	/// </summary>
	bool GetGlobalBitFlag(string _id, bool _def_value = false);
	bool GetGlobalBitFlagByCRC(uint _id_crc, bool _def_value = false);
	bool GetGlobalBitFlagByIndex(int _index, bool _def_value = false);
	void SetGlobalBitFlag(string _id, bool _value);
	void SetGlobalBitFlagByCRC(uint _id_crc, bool _value);
	void SetGlobalBitFlagByIndex(int _index, bool _value);
	int GetGlobalIntFlag(string _id, int _def_value = 0);
	int GetGlobalIntFlagByCRC(uint _id_crc, int _def_value = 0);
	int GetGlobalIntFlagByIndex(int _index, int _def_value = 0);
	void SetGlobalIntFlag(string _id, int _value);
	void SetGlobalIntFlagByCRC(uint _id_crc, int _value);
	void SetGlobalIntFlagByIndex(int _index, int _value);
	DateTime GetGlobalTimeFlag(string _id);
	DateTime GetGlobalTimeFlagByCRC(uint _id_crc);
	DateTime GetGlobalTimeFlagByIndex(int _index);
	void SetGlobalTimeFlag(string _id, DateTime _value);
	void SetGlobalTimeFlagByCRC(uint _id_crc, DateTime _value);
	void SetGlobalTimeFlagByIndex(int _index, DateTime _value);
	bool GetLocalBitFlag(string _id, bool _def_value = false);
	bool GetLocalBitFlagByCRC(uint _id_crc, bool _def_value = false);
	bool GetLocalBitFlagByIndex(int _index, bool _def_value = false);
	void SetLocalBitFlag(string _id, bool _value);
	void SetLocalBitFlagByCRC(uint _id_crc, bool _value);
	void SetLocalBitFlagByIndex(int _index, bool _value);
}
public interface IGDDInventoryStatus
{
	uint GetItemNum(uint _item_id);
}
public struct L5Touch
{
	/// <summary>
	/// Holds the same touch fields as UnityEngine.Touch, but as plain writable fields.
	/// </summary>
	public UnityEngine.Vector2 deltaPosition;
	public float deltaTime;
	public int fingerId;
	public UnityEngine.TouchPhase phase;
	public UnityEngine.Vector2 position;
	public int tapCount;
}
public enum SND_CATEGORY
{
	/// <summary>
	/// BGM is 1 and SE follows as 2, while MOVIE is set to -1 outside that run.
	/// </summary>
	BGM = 1,
	SE,
	MOVIE = -1
}
public enum SND_TYP
{
	SND_TYP_SE,
	SND_TYP_BGM,
	SND_TYP_MOVIE,
	/// <summary>
	/// SND_TYP_NUM is 3, the count of the real types. The aliases after it reuse 0 and 1, so they
	/// do not change that count.
	/// </summary>
	SND_TYP_NUM,
	// 短い名前 (呼び出し側の SND_TYP.SE / SND_TYP.BGM)
	SE = SND_TYP_SE,
	BGM = SND_TYP_BGM,
}
namespace AnimationOrTween
{
	public enum Direction
	{
		/// <summary>
		/// Reverse, Toggle and Forward are -1, 0 and 1.
		/// </summary>
		Reverse = -1,
		Toggle,
		Forward
	}

	public enum DisableCondition
	{
		/// <summary>
		/// DisableAfterReverse, DoNotDisable and DisableAfterForward are -1, 0 and 1, matching the
		/// values of Direction.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable,
		DisableAfterForward
	}

	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay
	}
}
namespace Crypt
{
	public enum CArrayCopyMode
	{
		CheckSize,
		KeepSize,
		Resize,
		/// <summary>
		/// Default is 0, the same value as CheckSize, so the two names compare equal.
		/// </summary>
		Default = 0
	}
	public interface ICType<Type> where Type : IComparable
	{
		Type Value { get; set; }
	}

	public interface ICrypt
	{
		byte[] Encrypt(byte[] _src, byte[] _key, byte[] _iv);

		byte[] Decrypt(byte[] _src, byte[] _key, byte[] _iv);
	}
}
namespace GooglePlayGames.BasicApi
{
	public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
namespace LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}

	/// <summary>
	/// The non-generic forms pass values as object, while the generic forms type them: T for
	/// export, and TJson to TValue for import.
	/// </summary>
	internal delegate void ExporterFunc(object obj, JsonWriter writer);

	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
	internal delegate object ImporterFunc(object input);

	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

	internal struct PropertyMetadata
	{
		public MemberInfo Info;

		public bool IsField;

		public Type Type;
	}
	public delegate IJsonWrapper WrapperFactory();
}
namespace libgss
{
	public interface IHttpClient {
		
		void send(HttpRequest _request);
	}
}
