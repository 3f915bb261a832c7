/// <summary>
/// Debug helpers that set the current HP or MP of each party member in the loaded player data to 1,
/// and do nothing when no player data exists.
/// </summary>
public class MenuDebugUtil {
	// パーティのHPを瀕死に
	public static void SetPartyHpDying() {
		if (PlayDataManager.PlayerData == null) {
			return;
		}
		// Only the first PartyNum entries of PartyStatus are changed.
		for (int i=0; i < PlayDataManager.PlayerData.PartyNum; i++) {
			GDDCharaStatus charaStatus = PlayDataManager.PlayerData.PartyStatus[i];
			charaStatus.NowHp = 1;
		}
	}

	// パーティのMPを瀕死に
	public static void SetPartyMpDying() {
		if (PlayDataManager.PlayerData == null) {
			return;
		}
		for (int i=0; i < PlayDataManager.PlayerData.PartyNum; i++) {
			GDDCharaStatus charaStatus = PlayDataManager.PlayerData.PartyStatus[i];
			charaStatus.NowMp = 1;
		}
	}
}
