/*
 * Plays named presets from a MaterialAnimeResourcePreset on the MaterialAnimePlayer components
 * under this object. A preset expands into (player type, motion name) pairs, and each pair is
 * played on every collected player of that type. Rebuild first attaches or reconfigures players on
 * child skinned meshes when the resource has eyebrow, eye or mouth override resources. It then
 * collects all players and sets a flag, and the next Update/LateUpdate pass re-collects them and
 * replays the current preset. m_Resource must be assigned, serialized or through SetResource,
 * before Rebuild or Start runs.
 */
using System;
using UnityEngine;

// プリセット情報を元にMaterialAnimePlayer群を管理するクラス
public class MaterialAnimePlayerPreset : MonoBehaviour
{
    [SerializeField]
    private MaterialAnimeResourcePreset m_Resource;

    // 起動時にプレイするプリセット名
    public string PlayPresetOnAwake
    {
        get{ return (m_PlayPresetOnAwake); }
        set{ m_PlayPresetOnAwake = value; }
    }
    [SerializeField]
    private string m_PlayPresetOnAwake;    // プレイする初期プリセット名

    /// <summary>
    /// The preset replayed after a rebuild. PlayPreset sets it only when the name is found, and
    /// Start and Reset return it to the on-awake name.
    /// </summary>
    private string m_playing_preset;
    /// <summary>
    /// Filled by Rebuild, Update and LateUpdate. PlayMaterialAnime and SetOffsetUV read its Length
    /// directly, so a rebuild must have happened before they are called.
    /// </summary>
    private MaterialAnimePlayer[] m_players;    // 管理用

    /// <summary>
    /// Set at the end of Rebuild and cleared only at the end of LateUpdate.
    /// </summary>
    private bool m_rebuild_play_preset = false; // 再構築時にプレイするフラグ

    //--------------------------------------------------
    // リソース設定
    public void SetResource(MaterialAnimeResourcePreset _resource)
    {
        m_Resource = _resource;
    }


    // プリセット名からモーションを探してプレイ
    public void PlayPreset(string _preset_name, bool _on_awake_mtn_save=false)
    {
        // An unknown name plays nothing and leaves m_playing_preset as it was.
        MaterialAnimeResourcePreset.PRESET_INFO preset_info = m_Resource.SearchPreset(_preset_name);
        if(preset_info != null)
        {
            m_playing_preset = _preset_name;
            
            // A preset whose motion_infos is null counts as zero motions.
            for(int i=0, max=(preset_info.motion_infos != null ? preset_info.motion_infos.Length : 0);i<max;i++)
            {
                PlayMaterialAnime(preset_info.motion_infos[i].motion_name, preset_info.motion_infos[i].player_type, _on_awake_mtn_save);
            }
        }
    }

    // プレイヤー指定でマテリアルアニメを再生
    public void PlayMaterialAnime(string _motion_name, MaterialAnimePlayer.PlayerType _type, bool _on_awake_mtn_save=false)
    {
        // No search stops at the first match: two players of the same type both receive the
        // motion.
        for(int i=0, max=m_players.Length;i<max;i++)
        {
            if (m_players[i] != null)
            {
                if (_type == m_players[i].player_type)
                {
                    if(_on_awake_mtn_save)
                    {
                        m_players[i].PlayMotionOnAwake = _motion_name;       // 起動時を再現用にセーブ
                    }

                    m_players[i].Play(_motion_name);
                }
            }
        }
    }


    // 再生中モーションをリセットします。
    // すべてのモーションは再生停止します。
    public void Reset()
    {
        if(m_players == null)
        {
            return;
        }

        for(int i=0, max=m_players.Length;i<max;i++)
        {
            if (m_players[i] != null)
            {
                m_players[i].Reset();
            }
        }

        // The preset is not cleared but returned to the on-awake name, so the next rebuild replays
        // that one.
        m_playing_preset = m_PlayPresetOnAwake;
    }

    // 再構築
    public void Rebuild()
    {
        // 自身と子を有効化
        bool ret = gameObject.activeSelf;
        // GetComponentsInChildren without includeInactive skips inactive objects, so the object is
        // activated while players are found and added.
        gameObject.SetActive(true);

        // モーション差し替え
		// 特定オブジェクトに追加する処理（目、眉、口）
		if (m_Resource.m_OverWriteEyeResource != null || m_Resource.m_OverWriteEyebrowResource != null || m_Resource.m_OverWriteMouthResource != null)
		{
            //---------------------------------------------------
			SkinnedMeshRenderer[] array = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();// face

			for (int i = 0, max = array.Length; i < max; i++)
			{
				string name = array[i].gameObject.name;
				// Only objects whose names start with "cf" are considered. The suffix test needs
				// IndexOf > 0, so "_3" must appear after the first character. The branches are
				// checked eyebrow, then eye, then mouth: a name containing both "_3" and "_4"
				// becomes an eyebrow player.
				if ( name.IndexOf("cf") == 0 )
				{
                    if (m_Resource.m_OverWriteEyebrowResource != null && 0 < name.IndexOf("_3"))
					{
						// 元々ついてるコンポーネントを取得、なければ新規のスクリプトをアタッチ
						MaterialAnimePlayer player = array[i].gameObject.GetComponent<MaterialAnimePlayer>();
						if (player == null)
						{
							player = array[i].gameObject.AddComponent<MaterialAnimePlayer>();
						}
						player.player_type = MaterialAnimePlayer.PlayerType.Eyebrow;
						player.SetResource(m_Resource.m_OverWriteEyebrowResource);
						// The player is reset after its resource changes, so it does not keep
						// running a motion from a previous resource.
						player.Reset();
					}
					else if (m_Resource.m_OverWriteEyeResource != null && 0 < name.IndexOf("_4"))
					{
						MaterialAnimePlayer player = array[i].gameObject.GetComponent<MaterialAnimePlayer>();
						if (player == null)
						{
							player = array[i].gameObject.AddComponent<MaterialAnimePlayer>();
						}
						player.player_type = MaterialAnimePlayer.PlayerType.Eye;
						player.SetResource(m_Resource.m_OverWriteEyeResource);
						player.Reset();
					}
					else if (m_Resource.m_OverWriteMouthResource != null && 0 < name.IndexOf("_5"))
					{
						MaterialAnimePlayer player = array[i].gameObject.GetComponent<MaterialAnimePlayer>();
						if (player == null)
						{
							player = array[i].gameObject.AddComponent<MaterialAnimePlayer>();
						}
						player.player_type = MaterialAnimePlayer.PlayerType.Mouth;
						player.SetResource(m_Resource.m_OverWriteMouthResource);
						player.Reset();
					}
				}
			}
			//---------------------------------------------------
		}

        // Picks up both the players just configured and any that were already attached elsewhere
        // in the hierarchy.
        m_players = gameObject.GetComponentsInChildren<MaterialAnimePlayer>();

        // 戻す
        if (!ret)
        {
            // The original inactive state is restored only after the players have been gathered.
            gameObject.SetActive(false);
        }

        // Replay is deferred to Update/LateUpdate rather than done here.
        m_rebuild_play_preset = true;
    }

    //-----------------------------------
    // オフセット設定

    // _type : MaterialAnimePlayer.PlayerType
    public void SetOffsetUV(MaterialAnimePlayer.PlayerType _type, float _u, float _v)
    {
        // Only players collected so far get the offset; players gathered by a later rebuild keep
        // their own values.
        for (int i = 0, max = m_players.Length; i < max; i++)
        {
            if(m_players[i] != null)
            {
                if(_type == m_players[i].player_type)
                {
                    m_players[i].OffsetU0 = _u;
                    m_players[i].OffsetV0 = _v;
                }
            }
        }
    }

    //-----------------------------------
    void Start () {
        m_playing_preset = m_PlayPresetOnAwake;

        // Rebuild runs here only if nothing built the player list before Start.
        if(m_players == null)
        {
            Rebuild();
       }
    }

    void Update () {
        if(m_rebuild_play_preset == true)
        {
            // In the frame after a rebuild, the preset is played here and again in LateUpdate,
            // because the flag is cleared only there.
            m_players = gameObject.GetComponentsInChildren<MaterialAnimePlayer>();

            if (!String.IsNullOrEmpty(m_playing_preset))
            {
                // Passing true stores each motion as the player's on-awake motion.
                PlayPreset(m_playing_preset, true);
            }
        }
	}

    void LateUpdate()
    {
        if(m_rebuild_play_preset == true)
        {
            m_players = gameObject.GetComponentsInChildren<MaterialAnimePlayer>();

            if (!String.IsNullOrEmpty(m_playing_preset))
            {
                PlayPreset(m_playing_preset, true);
            }

            // 後から再構築された場合はプレイしていたモーション名を再度実行するフラグ
            m_rebuild_play_preset = false;
        }
    }

}
