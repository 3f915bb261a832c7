/*
 * Static read-only sound IDs for the battle medal screen: single values for throwing, blocked
 * control, removal, pickup and fever variants, plus two six-entry ID arrays, one for medals
 * dropped in and one for medals thrown.
 */
using UnityEngine;

public class MenuBattleSoundDefine {

	//! メダルを投げる
	public static readonly int THROW_LINE = 30030;
	//! バトルを開始できない
	public static readonly int DISABLE_CONTROL_MEDAL = 20020;
	//! メダル消去(１セット消費時)
	public static readonly int REMOVE_MEDAL = 30045;
	//! メダル回収:トレーに乗ったとき
	public static readonly int MEDAL_PICKUP = 0;
	//! メダルを投げる:フィーバー時
	public static readonly int THROW_LINE_FEVER_MODE = 30031;
	//! メダル投下時にメダルを流す:フィーバー時
	public static readonly int MEDAL_IN_FEVER_MODE = 30041;
	//! メダル投下時にメダルを流す
	public static readonly int MEDAL_IN = 30040;
	
	//! メダル投下時に流すメダルの入ったリスト
	public static readonly int[] MEDAL_IN_LIST
	= new int[]{

		39001,
		39007,
		39005,
		39003,
		39009,
		39001
	};

	//! メダルを投げる際に流すメダルのリスト
	public static readonly int[] MEDAL_THROW_LIST
	= new int[]{

		39000,
		39006,
		39004,
		39002,
		39008,
		39000
	};
	
}
