/*
 * Serializable data for named presets, each a list of (player type, motion name) pairs. It also
 * holds optional eyebrow, eye and mouth override resources that MaterialAnimePlayerPreset.Rebuild
 * attaches to child meshes.
 */
using System;
using UnityEngine;

// マテリアルアニメのプリセットリソース
public class MaterialAnimeResourcePreset : MonoBehaviour
{
    [Serializable]
    public class MOTION_INFO
    {
        public MaterialAnimePlayer.PlayerType player_type;  // プレイヤータイプ
        public string motion_name;  // モーション（マテリアルアニメ）名
    }

    [Serializable]
    public class PRESET_INFO
    {
        public string preset_name;
        public MOTION_INFO[] motion_infos;
    }

    public MaterialAnimeResource m_OverWriteEyeResource;        // 目以降に追加するマテリアルアニメ
    public MaterialAnimeResource m_OverWriteEyebrowResource;    // 眉以降に追加するマテリアルアニメ
    public MaterialAnimeResource m_OverWriteMouthResource;      // 口以降に追加するマテリアルアニメ

    /// <summary>
    /// Replaced wholesale by MaterialAnimePresetParser when a parse yields at least one preset.
    /// </summary>
    public PRESET_INFO[] m_PresetInfo = new PRESET_INFO[0];


    public PRESET_INFO SearchPreset(string _preset_name)
    {
        // A linear scan with exact string equality: with duplicate names the first wins, and no
        // match returns null.
        for (int i = 0, max = m_PresetInfo.Length; i < max; i++)
        {
            if (_preset_name == m_PresetInfo[i].preset_name)
            {
                return m_PresetInfo[i];
            }
        }
        return null;
    }

}
