/*
 * Keeps a list of menu resource ids, seeded with three popup ids ahead of the constructor
 * arguments, and loads, removes or checks all of them through MenuResourceManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneState_MenuResLoader {

	//一部画面のメニューデータ
	public List<string> m_res_list = new List<string>();

	public SceneState_MenuResLoader(params string[] _id_list)
	{
		SetupPreset();
		foreach (string id in _id_list)
		{
			m_res_list.Add(id);
		}
	}

	public static SceneState_MenuResLoader ResTitle = new SceneState_MenuResLoader("AgeSetting", "TitleMenu");

	/// <summary>
	/// Appends without checking, so each call adds the three ids again.
	/// </summary>
	public void SetupPreset()
	{
		//ポップアップ系
		m_res_list.Add("YesNoWindow");
		m_res_list.Add("NextIcon");
		m_res_list.Add("TouchWaitWindow");
	}

	public void Add(string _id)
	{
		m_res_list.Add(_id);
	}

	public void Load()
	{
		foreach(string res in m_res_list)
		{
			MenuResourceManager.LoadResource(res);
		}
	}

	public void Unload()
	{
		foreach(string res in m_res_list)
		{
			MenuResourceManager.RemoveResource(res);
		}
	}

	/// <summary>
	/// &amp;= evaluates every resource; the result is true only when all of them report loaded.
	/// </summary>
	public bool IsLoaded
	{
		get
		{
			bool is_ret = true;
			foreach(string res in m_res_list)
			{
				is_ret &= MenuResourceManager.IsLoadedResource(res);
			}
			return is_ret;
		}
	}
}
