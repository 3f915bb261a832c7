/*
 * Keeps one string value, udkey, inside a Crypt.cstring wrapper and writes it to or reads it from
 * save data under the "[Nsys]" base tag with the NetworkSecondary save type. Each save or load
 * sets the global SaveData type, tag and (when saving) mask, does its work, then resets them.
 * Saving also switches saving on for the call and switches it back off afterwards if it was off
 * before.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

/// <summary>
/// ネットワークシステム データ(二次データ)
/// </summary>
public class GDDNetworkSystemDataSecondary {
	private Crypt.cstring c_udkey = new Crypt.cstring(string.Empty);

	public GDDNetworkSystemDataSecondary() {
		return;
	}

	public string udkey {
		get { return c_udkey.Value; }
		set { c_udkey.Value = value; }
	}

	public void ResetUDKey() {
		// Clears the key in memory only; nothing is written until Save is called.
		c_udkey.Value = string.Empty;
	}

	void SaveBase(System.Action _save, bool _need_flush = true) {
		SaveData.SetSaveType(SaveData.SaveType.NetworkSecondary);
		SaveData.SetSaveMask(SaveData.SaveMask.NetworkSecondary);
		SaveData.PushBaseTag("[Nsys]");

		// Remember whether saving was switched on, so the global switch can be put back the way
		// the caller had it once the write is done.
		var prev = SaveData.IsEnableSave();
		SaveData.EnableSave();
		SaveData.BeginSave(false);
		// The callback runs while the NetworkSecondary type and mask and the "[Nsys]" tag are in
		// effect, so any values it writes land under them.
		_save( );
		SaveData.EndSave(_need_flush);

		SaveData.PopBaseTag();
		if (prev == false) {
			SaveData.DisableSave();
		}

		SaveData.ResetSaveMask();
		SaveData.ResetSaveType();
	}

	void LoadBase(System.Action _load) {
		SaveData.SetSaveType(SaveData.SaveType.NetworkSecondary);
		SaveData.PushBaseTag("[Nsys]");
		_load( );
		SaveData.PopBaseTag();
		SaveData.ResetSaveType();
	}

	public void Save() {
		SaveData.SetSaveType(SaveData.SaveType.NetworkSecondary);
		SaveData.SetSaveMask(SaveData.SaveMask.NetworkSecondary);
		SaveData.PushBaseTag("[Nsys]");

		var prev = SaveData.IsEnableSave();
		SaveData.EnableSave();
		SaveData.BeginSave(false);
		// The value goes under "[udkey]" within the "[Nsys]" tag. Here the tag is popped before
		// EndSave(true) flushes.
		SaveData.SaveValueString("[udkey]", this.udkey);
		SaveData.PopBaseTag();
		SaveData.EndSave(true);
		if (prev == false) {
			SaveData.DisableSave();
		}

		SaveData.ResetSaveMask();
		SaveData.ResetSaveType();
	}
	public void Load(string _version) {
		SaveData.SetSaveType(SaveData.SaveType.NetworkSecondary);
		SaveData.PushBaseTag("[Nsys]");

		// The loaded string replaces whatever udkey held before.
		this.udkey = SaveData.LoadValueString("[udkey]");

		SaveData.PopBaseTag();
		SaveData.ResetSaveType();
	}
}
