/*
 * Pairs a player id string with an EasyCapCtx value.
 */
using UnityEngine;

public class CharaCapInfo {
	public string		m_player_id = string.Empty;	// カメラのキャラ
	public EasyCapCtx	m_cap_ctx;
}
