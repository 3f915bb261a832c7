/*
 * Loads a configured list of sound sets through SoundManager and, if UnloadOnDestroy is set,
 * unloads them when destroyed. Awake loads at once only when both SoundManager and the asset
 * loader are awake; otherwise the loader is passed to SoundManager.ResvSoundSetLoaderAwake, and
 * Start loads as a fallback if no load has run yet.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SoundSetLoadInfo
{
	public string fileName = string.Empty;
}

class ONCE_ID
{
	public int id;

	public ONCE_ID(int _id)
	{
		id = _id;
	}
		
}

public class SoundSetLoader : MonoBehaviour
{
	static ArrayList m_OnceList = new ArrayList();

	//	このサウンドセットをロードするか？
	public bool OnlyOnceEnable;
	//	「このサウンドセット」が識別するID
	public int OnlyOnceID;

	//	ロード対象のサウンドセットを列挙したもの
	public SoundSetLoadInfo[] LoadSoundSetInfo = new SoundSetLoadInfo[0];

	//	シーンから切り替わった際に破棄されるか?
	public bool UnloadOnDestroy = true;

	ArrayList m_SoundSetList;

	bool m_Loaded;

	public static void ClearOnceList()
	{
		m_OnceList.Clear();
	}

	//	終了時の処理
	public void OnDestroy()
	{
		// サウンドセットの解放
		if (this.UnloadOnDestroy && this.m_SoundSetList != null)
		{
			for (int i = 0; i < this.m_SoundSetList.Count; i++)
			{
				SoundManager.UnloadSoundSet(this.m_SoundSetList[i] as SoundSet);
			}
		}
	}

	void Awake()
	{
		if (SoundManager.IsAwaked())
		{
			this.TrySoundSetLoad();
		}
		else
		{
			SoundManager.ResvSoundSetLoaderAwake(this);
		}
	}

	public void TrySoundSetLoad()
	{
		if(AssetLoaderPlugin.IsAwaked())
		{
			SoundSetLoading();
		}
	}

	void Start()
	{
		// 初回のロードがあったかどうか？
		if (!this.m_Loaded)
		{
			SoundSetLoading();
		}
	}

	void SoundSetLoading()
	{
		m_Loaded = true;
		// With OnlyOnceEnable, an ID already in the static list skips loading until ClearOnceList
		// runs; m_Loaded is still set so Start does not retry.
		if(OnlyOnceEnable)
		{
			for(int i = 0,cnt = m_OnceList.Count;i<cnt;i++)
			{
				if(OnlyOnceID == (m_OnceList[i] as ONCE_ID).id)
				{
					return;
				}
			}
			m_OnceList.Add(new ONCE_ID(OnlyOnceID));
		}
		// サウンドセットのロード
		this.m_SoundSetList = new ArrayList(this.LoadSoundSetInfo.Length);
		for (int i = 0; i < this.LoadSoundSetInfo.Length; i++)
		{
			this.m_SoundSetList.Add(SoundManager.LoadSoundSet(this.LoadSoundSetInfo[i].fileName));
		}
	}
}
