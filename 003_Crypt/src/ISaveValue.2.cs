/*
 * Declares the operations a save-data store provides. Values are written and read by string tag,
 * and each Set method has a Get method for the same scalar or array type. Other calls set the base
 * tag, start and end a save, and flush or delete data. Further calls pick a save type and mask,
 * check whether a build failed, and check whether a file exists for a type.
 */
using UnityEngine;

public interface ISaveValue
{
	/// <summary>
	/// Push and Pop take or return no state, so the implementation keeps any base-tag nesting
	/// itself.
	/// </summary>
	void	PushBaseTag( string _base_tag );
	void	PopBaseTag();
	void	ResetBaseTag();

	void	PrepareLoad();

	void	BeginSave( bool _use_pp );
	void	EndSave();
	void	Flush();

	void	DeleteAll();

	void	SetSaveType( SaveData.SaveType _type );
	SaveData.SaveType	GetSaveType();

	void	SetSaveMask( SaveData.SaveMask _mask );
	SaveData.SaveMask	GetSaveMask();

	/// <summary>
	/// Unlike SetSaveMask, this names a save type and turns a mask on or off rather than replacing
	/// it.
	/// </summary>
	void	EditSaveMask( SaveData.SaveType _type, SaveData.SaveMask _mask, bool _enable );
	bool	IsEnableSaveMask( SaveData.SaveType _type, SaveData.SaveMask _mask );

	/// <summary>
	/// The flag chooses whether the cleared state is also saved.
	/// </summary>
	void	Clear( SaveData.SaveType _type, bool _save );

	bool	IsBuildFail();
	void	ResetBuildFail();
	
	//ファイルの有無
	bool	SaveDataFileExist( SaveData.SaveType _type );
	
	void	SetInt( string _tag, int _value );
	void	SetFloat( string _tag, float _value );
	void	SetString( string _tag, string _value );
	
	void	SetBoolArray( string _tag, bool[] _value );
	void	SetSByteArray( string _tag, sbyte[] _value );
	void	SetByteArray( string _tag, byte[] _value );
	void	SetShortArray( string _tag, short[] _value );
	void	SetUShortArray( string _tag, ushort[] _value );
	void	SetIntArray( string _tag, int[] _value );
	void	SetUIntArray( string _tag, uint[] _value );
	void	SetFloatArray( string _tag, float[] _value );
	void	SetStringArray( string _tag, string[] _value );

	int		GetInt( string _tag );
	float	GetFloat( string _tag );
	string	GetString( string _tag );
	
	bool[]	GetBoolArray( string _tag );
	sbyte[]	GetSByteArray( string _tag );
	byte[]	GetByteArray( string _tag );
	short[]	GetShortArray( string _tag );
	ushort[]	GetUShortArray( string _tag );
	int[]	GetIntArray( string _tag );
	uint[]	GetUIntArray( string _tag );
	float[]	GetFloatArray( string _tag );
	string[]	GetStringArray( string _tag );
}
