/// <summary>
/// Debug save data set with no members beyond those of GDSBase.
/// </summary>
public class GDSDebugSaveData : GDSBase{

}
