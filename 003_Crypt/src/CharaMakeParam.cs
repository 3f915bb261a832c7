/// <summary>
/// Holds the appearance data, equipment ids, job, helm visibility and index for one character,
/// filled in directly or copied from a character status.
/// </summary>
public class CharaMakeParam
{
	public CharaMakeParam()
	{
	}

	/// <summary>
	/// Only five fields are taken from the status, so is_mot_btl keeps its default of true.
	/// </summary>
	public static CharaMakeParam CreateByCharaStatus(GDDCharaStatus _status, int _chara_idx = -1)
	{
		return new CharaMakeParam
		{
			make_data = _status.CharaMake,
			equip_slot = _status.EquipIdList,
			job = _status.CurJobID,
			is_helm_hide = _status.IsHelmHide,
			chara_idx = _chara_idx
		};
	}

	public uint[] equip_slot;

	public bool is_helm_hide;

	public CharaMakeData make_data = CharaMakeData.DummyData;

	public GameDataCommon.JOB job = GameDataCommon.JOB.SOLDIER;

	public int chara_idx = -1;

	public bool is_mot_btl = true;
}
