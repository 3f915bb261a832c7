/**
 * フレンド管理データ
 */
public class GDSDebugFriendSaveData : GDSBase
{

}
