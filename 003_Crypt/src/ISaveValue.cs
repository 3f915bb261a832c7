using UnityEngine;

//-----------------------------------------------
// 
// セーブ値のImplに共通するInterface
// 
//-----------------------------------------------
public interface ISaveValue
{
    /// <summary>
    /// Save開始
    /// 
    /// データをストリーム変換に使うとき。
    /// </summary>
    /// <param name="_use_pp"></param>
    void BeginSave(bool _use_pp);

    /// <summary>
    /// Save終了
    /// 
    /// データをストリーム変換に使うとき。
    /// </summary>
    void EndSave();

    /// <summary>
    /// Flush
    /// 
    /// データの実書き込み。
    /// </summary>
    void Flush();

    /// <summary>
    /// ベースタグのを変更
    /// 
    /// 頭に付けるタグ。
    /// </summary>
    /// <param name="_base_tag"></param>
    void PushBaseTag(string _base_tag);

    /// <summary>
    /// ベースタグのを戻す
    /// 
    /// 頭に付けるタグを戻す。
    /// </summary>
    void PopBaseTag();

    /// <summary>
    /// ベースタグのをリセット
    /// 
    /// 頭に付けるタグをリセットする。
    /// </summary>
    void ResetBaseTag();

    /// <summary>
    /// 全部削除
    /// </summary>
    void DeleteAll();

	/// <summary>
	/// ロードの準備
	/// </summary>
	void PrepareLoad();

	//-----------------------------------------------
	// セーブ基本
	//-----------------------------------------------
	/// <summary>
	/// セーブするときの種類を指定
    /// 
    /// Disk_/、Achive_/などを指定。
	/// </summary>
	/// <param name="_type"></param>
	void SetSaveType( SaveData.SaveType _type );

	/// <summary>
	/// セーブするときの種類を取得
	/// </summary>
	/// <returns></returns>
	SaveData.SaveType GetSaveType();

    /// <summary>
    /// セーブマスクをセット
    /// 
    /// セーブマスクを指定
    /// </summary>
    /// <param name="_mask"></param>
    void SetSaveMask(SaveData.SaveMask _mask);

    /// <summary>
    /// セーブマスクを取得
    /// </summary>
    /// <returns></returns>
    SaveData.SaveMask GetSaveMask();

    /// <summary>
    /// 指定タイプのマスクを編集
    /// 
    /// マスクを指定してセーブする。
    /// </summary>
    /// <param name="_type"></param>
    /// <param name="_mask"></param>
    /// <param name="_enable"></param>
    void EditSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask, bool _enable);

    /// <summary>
    /// 指定タイプのマスクが有効かどうか
    /// 
    /// マスクを有効にする。
    /// </summary>
    /// <param name="_type"></param>
    /// <param name="_mask"></param>
    /// <returns></returns>
    bool IsEnableSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask);

    /// <summary>
    /// クリア
    /// 
    /// リセットセーブ。
    /// </summary>
    /// <param name="_type"></param>
    void Clear(SaveData.SaveType _type, bool _save);

    //-----------------------------------------------
    // ビルド関係
    //-----------------------------------------------
    /// <summary>
    /// ビルドに失敗したかどうか
    /// </summary>
    bool IsBuildFail();

    /// <summary>
    /// ビルド失敗フラグをリセット
    /// </summary>
    void ResetBuildFail();

	/// <summary>
	/// セーブファイルの存在確認
	/// </summary>
	/// <param name="_type"></param>
	/// <returns></returns>
	bool SaveDataFileExist(SaveData.SaveType _type);

    //-----------------------------------------------
    // セーブ用
    //-----------------------------------------------
    void SetInt(string _tag, int _value);
    /// <summary>
    /// Each Set* writes under the current base tag plus _tag. A Get* finds the value only under the
    /// same base tag.
    /// </summary>
    void SetFloat(string _tag, float _value);
    void SetString(string _tag, string _value);

    /// <summary>
    /// Array setters store a "[LENGTH]" key plus indexed entries under the tag. The element count
    /// may differ from the number of stored entries when values are packed.
    /// </summary>
    void SetBoolArray(string _tag, bool[] _value);
    void SetSByteArray(string _tag, sbyte[] _value);
    void SetByteArray(string _tag, byte[] _value);
    void SetShortArray(string _tag, short[] _value);
    void SetUShortArray(string _tag, ushort[] _value);
    void SetIntArray(string _tag, int[] _value);
    void SetUIntArray(string _tag, uint[] _value);
    void SetFloatArray(string _tag, float[] _value);
    void SetStringArray(string _tag, string[] _value);

    //-----------------------------------------------
    // ロード用
    //-----------------------------------------------
    int		GetInt(string _tag);
    /// <summary>
    /// The Get* readers return the backend's default (0, empty) for a missing key rather than
    /// failing.
    /// </summary>
    float	GetFloat(string _tag);
    string	GetString(string _tag);

    /// <summary>
    /// Array getters return null when the stored length is zero or absent, so an empty array saved
    /// earlier loads as null.
    /// </summary>
    bool[]	GetBoolArray(string _tag);
    sbyte[]	GetSByteArray(string _tag);
    byte[]	GetByteArray(string _tag);
    short[]	GetShortArray(string _tag);
    ushort[]GetUShortArray(string _tag);
    int[]	GetIntArray(string _tag);
    uint[]	GetUIntArray(string _tag);
    float[]	GetFloatArray(string _tag);
    string[]GetStringArray(string _tag);
}
