/*
 * Holds a serialized list of material animations, each with a loop flag. SearchPlayInfo returns
 * the first entry whose animation's MotionName equals the given name, or null if none does.
 */
using System;
using UnityEngine;

// マテリアルアニメのリソース
public class MaterialAnimeResource : MonoBehaviour {

    [Serializable]
    public class PLAY_INFO
    {
        public MaterialAnime material_anime;    // モーション
        public bool loop = true;                // ループするかどうか
    }

    [SerializeField]
    PLAY_INFO[] m_MaterialAnime = new PLAY_INFO[0];

    // グラフィックモーション名から情報を検索する
    public PLAY_INFO SearchPlayInfo(string _motion_name)
	{
		if(m_MaterialAnime != null)
		{
			for(int i=0;i<m_MaterialAnime.Length;i++)
			{
				if(m_MaterialAnime[i].material_anime.MotionName == _motion_name)
				{
					return m_MaterialAnime[i];
				}
			}
		}

		return null;
	}
}
