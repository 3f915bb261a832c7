/// <summary>
/// キャラの部位の定義. 部位の番号は CharaSetupData.partsName の添字で、EditChara.Parts と同じ並び
/// </summary>
public static class CharaMotionDefine
{
	/// <summary>
	/// Each member takes the number of the matching EditChara.Parts member, so a cast ActPart
	/// indexes the same slot; reordering that enum renumbers these members too.
	/// </summary>
	public enum ActPart
	{
		FACE_SKIN	= (int)EditChara.Parts.Face,
		FACE_HAIR	= (int)EditChara.Parts.Hair,
		FACE_MAYU	= (int)EditChara.Parts.Brow,
		FACE_EYE	= (int)EditChara.Parts.Eye,
		FACE_MOUTH	= (int)EditChara.Parts.Mouth,
		HEAD		= (int)EditChara.Parts.Head,
		CHEST		= (int)EditChara.Parts.Body,
		HAND		= (int)EditChara.Parts.Arm,
		WAIST		= (int)EditChara.Parts.Leg,
		LEG			= (int)EditChara.Parts.Foot,
		NUM			= (int)EditChara.Parts.NUM,
	}
}
