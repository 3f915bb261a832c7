// ゲームで使用するスクリプタブルオブジェクトのアタッチに用いる
public class CharaSetupData
{
	public GDSCharaPartsList.SkeletonType skeType;
	public string weaponName;
	public string weaponName2;
	/// <summary>
	/// One name slot for each part, sized by GDSCharaPartsList.PartsNum.
	/// </summary>
	public string[] partsName = new string[GDSCharaPartsList.PartsNum];
}
