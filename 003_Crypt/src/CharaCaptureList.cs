/*
 * Keeps one CharaCapture per player ID, plus captures prepared ahead of time for event NPCs.
 * CreateCapture finds or creates the holder and adds a reference, and DeleteCapture releases one.
 * Clear destroys the prepared captures and force-deletes every holder. AddPreCapChara runs as a
 * coroutine that fills PreCapList, which CharaCapture searches when it has no party slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharaCaptureList
{
	private List<CharaCapture> m_list = new List<CharaCapture>();
	private List<CharaCapInfo> m_eve_npc_list = new List<CharaCapInfo>();

	public CharaCaptureList()
	{
	}

	public List<CharaCapture> CapList { get{ return m_list;} }
	public List<CharaCapInfo> PreCapList { get{ return m_eve_npc_list;} }

	//周囲PCのキャプチャー作成
	public IEnumerator AddPreCapChara(GDDCharaStatus[] _chara_list, System.Action _end_dlg = null)
	{
		//トレードや会話のために予め生成しておくキャラの分ループ
		foreach(GDDCharaStatus status in _chara_list)
		{
			//パーティのキャラか調べる
			int party_idx = -1;
			// Party members and any character that is not an event NPC are skipped. Each remaining
			// one is loaded, hidden, captured and has its model destroyed, one at a time across
			// frames, and _end_dlg runs after the last.
			for(int idx = 0; idx < PlayDataManager.PlayerData.PartyNum; ++idx)
			{
				if(PlayDataManager.PlayerData.PartyStatus[idx].PlayerID == status.PlayerID)
				{
					party_idx = idx;
					break;
				}
			}
			if(party_idx >= 0)
			{
				//パーティキャラならスキップ
				continue;
			}

			if(status.PartyCharaType != GDDCharaStatus.PARTY_CHARA_TYPE.EVENT_NPC)
			{
				//イベントNPC以外はスキップ
				continue;
			}

			bool is_load = false;
			//キャラ生成
			EditChara edit_chara = CharaMakeUtility.CreateChara(status.PlayerID, status, ()=> {is_load = true;}, CharaMakeUtility.LoadMode.CharaMake);
			// Hiding and capturing wait for the load callback, so the model is complete before it
			// is captured.
			while(!is_load)
			{
				yield return null;
			}
			edit_chara.gameObject.SetActive(false);

			//キャプチャー
			EasyCapCtx cap_ctx = CharaManager.CaptureChara(edit_chara.gameObject, true, true);
			// The source object is destroyed only after the capture has left Prepare, which keeps
			// the capture intact.
			while (cap_ctx.status == EasyCapture.Status.Prepare)
			{
				yield return null;
			}
			GameObject.Destroy(edit_chara.gameObject);

			//リストに追加
			m_eve_npc_list.Add(new CharaCapInfo(){m_player_id = status.PlayerID, m_cap_ctx = cap_ctx});
		}

		if(_end_dlg != null)
		{
			_end_dlg();
		}
	}

	public CharaCapture Find(string _player_id)
	{
		return m_list.Find((x) => { return x.PlayerID == _player_id; });
	}

	public void Clear()
	{
		foreach (CharaCapInfo info in m_eve_npc_list)
		{
			if(info != null)
			{
				if (info.m_cap_ctx != null)
				{
					info.m_cap_ctx.Destroy();
				}
			}
		}
		m_eve_npc_list.Clear();

		// Iterates over a copy because each DeleteCapture call removes its holder from m_list.
		foreach(CharaCapture cap in m_list.ToArray())
		{
			cap.DeleteCapture(true);
		}
		m_list.Clear();
	}

	/// <summary>
	/// _party_idx is used only when the holder is new; an existing holder just gains a reference.
	/// </summary>
	public CharaCapture CreateCapture(string _player_id, int _party_idx = -1)
	{
		CharaCapture cap = this.Find(_player_id);

		if(cap != null)
		{
			cap.CreateCapture();
		}
		else
		{
			cap = new CharaCapture(_player_id, _party_idx, this);
			cap.CreateCapture();

			m_list.Add(cap);
		}

		return cap;
	}

	public void DeleteCapture(string _player_id, bool _is_fource_delete = false)
	{
		CharaCapture cap = this.Find(_player_id);
		if(cap != null)
		{
			cap.DeleteCapture(_is_fource_delete);
		}
	}
}
