/*
 * Holds the network-side session and settings state: account key, player id, server-config hosts,
 * asset-update flags, in-app charge bookkeeping and SNS tokens. Most of it sits in Crypt wrapper
 * fields that public properties expose through .Value. Persistence goes through the static
 * SaveData API under the "[Nsys]" base tag. Save and Load handle the general fields, while the
 * charge and sync-flag methods write smaller subsets through SaveBase and read them through
 * LoadBase, so each key must be spelled the same on both sides. Reset methods return groups of
 * fields to their constructor values, and static helpers run the title-continue server sync and
 * build update_field payloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class GDDNetworkSystemData
{
	/// <summary>
	/// Capacity given to every charge cArray when it is built, both in the constructor and when
	/// Reset replaces the five product arrays; after LoadCharge the length depends on CopyFrom in
	/// Resize mode.
	/// </summary>
	public const int CHARGE_INFO_MAX = 20;

	/// <summary>
	/// Starts every wrapped field at empty, false or zero, with two exceptions. c_is_release starts
	/// true, and c_sns_daily_off holds DateTime.MinValue.Ticks, which is zero, so snsDailyOffCheck
	/// reads false until it is set. bgAssetId and bgAssetList are not assigned here and keep 0 and
	/// null.
	/// </summary>
	public GDDNetworkSystemData()
	{
		this.c_gdkey = new Crypt.cstring(string.Empty);
		this.c_playerId = new Crypt.cstring(string.Empty);
		this.c_linked = new Crypt.cbool(false);
		this.downloadVersion = string.Empty;
		this.c_save_reserve = new Crypt.cbool(false);
		this.c_save_complete = new Crypt.cbool(false);
		this.c_sync_force = new Crypt.cbool(false);
		this.c_updated_asset_rebattle = new Crypt.cbool(false);
		this.c_updated_asset_equipment = new Crypt.cbool(false);
		this.c_updated_asset_quest = new Crypt.cbool(false);
		this.c_change_gdkey = new Crypt.cbool(false);
		this.c_chage_status = new Crypt.cbool(false);
		this.bgDownloadVersion = string.Empty;
		this.c_is_release = new Crypt.cbool(true);
		this.c_config_version = new Crypt.cstring(string.Empty);
		this.c_conf_http_host = new Crypt.cstring(string.Empty);
		this.c_conf_https_host = new Crypt.cstring(string.Empty);
		this.c_conf_pf_auth_host = new Crypt.cstring(string.Empty);
		this.c_conf_pf_api_host = new Crypt.cstring(string.Empty);
		this.c_conf_asset_host = new Crypt.cstring(string.Empty);
		this.c_conf_config_server = new Crypt.cstring(string.Empty);
		this.c_from_prorogue = new Crypt.cbool(false);
		this.c_chrg_dl_ver = new Crypt.cstring(string.Empty);
		this.ca_chrg_pdt_id = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_itm_cd = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_itm_key = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_itm_amnt = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_bns_amnt = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.c_chrg_task_cd = new Crypt.cstring(string.Empty);
		this.c_chrg_task_sn = new Crypt.cushort(0);
		this.c_chrg_receipt = new Crypt.cstring(string.Empty);
		this.c_chrg_sgntr = new Crypt.cstring(string.Empty);
		this.c_chrg_reserve = new Crypt.cbool(false);
		this.c_chrg_rsv_id = new Crypt.cstring(string.Empty);
		this.c_chrg_rsv_price = new Crypt.cuint(0U);
		this.c_chrg_trg_num = new Crypt.cuint(0U);
		this.ca_chrg_task_cd = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_receipt = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_sngtr = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_rsv_id = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_rsv_price = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.c_chrg_status_up = new Crypt.cbool(false);
		this.c_sns_show_off = new Crypt.cbool(false);
		this.c_sns_daily_off = new Crypt.clong(DateTime.MinValue.Ticks);
		this.c_sns_twitter_token = new Crypt.cstring(string.Empty);
		this.c_sns_twitter_secret = new Crypt.cstring(string.Empty);
		this.c_sns_facebook_token = new Crypt.cstring(string.Empty);
		this.c_sns_facebook_secret = new Crypt.cstring(string.Empty);
		this.c_sv_gamedata_sync_flg = new Crypt.cuint(0U);
	}

	/// <summary>
	/// Fills httpServers with a single entry. version_split_hyphen is never assigned, so it stays
	/// false. adjust_server_time starts at zero.
	/// </summary>
	static GDDNetworkSystemData()
	{
		GDDNetworkSystemData.HTTP_SERVER_CONFIG[] servers = new GDDNetworkSystemData.HTTP_SERVER_CONFIG[1];
		GDDNetworkSystemData.HTTP_SERVER_CONFIG config = new GDDNetworkSystemData.HTTP_SERVER_CONFIG();
		config.name = "本番";
		config.config_server = "http://api.game-server.example/";
		config.version = "1.3.7";
		config.need_ssl_login = true;
		config.use_pub_key = true;
		config.need_version_check = true;
		servers[0] = config;
		GDDNetworkSystemData.httpServers = servers;
		GDDNetworkSystemData.adjust_server_time = 0L;
	}

	public string gdkey
	{
		get
		{
			return this.c_gdkey.Value;
		}
		set
		{
			this.c_gdkey.Value = value;
		}
	}

	public string playerId
	{
		get
		{
			return this.c_playerId.Value;
		}
		set
		{
			this.c_playerId.Value = value;
		}
	}

	public bool linked
	{
		get
		{
			return this.c_linked.Value;
		}
		set
		{
			this.c_linked.Value = value;
		}
	}

	public bool isRelease
	{
		get
		{
			return this.c_is_release.Value;
		}
		set
		{
			this.c_is_release.Value = value;
		}
	}

	public bool saveReserve
	{
		get
		{
			return this.c_save_reserve.Value;
		}
		set
		{
			// Lowering the reservation from true to false is the only path that raises
			// c_save_complete. Setting true, or setting false when it is already false, leaves
			// that flag alone. Load and CheckAndSave both pass through this setter. ResetGssInfo
			// writes the field directly, so it never raises the completion flag.
			if (this.c_save_reserve.Value && !value)
			{
				this.c_save_complete.Value = true;
			}
			this.c_save_reserve.Value = value;
		}
	}

	public bool saveComplete
	{
		get
		{
			return this.c_save_complete.Value;
		}
		set
		{
			// The assigned value is not read: every assignment stores false, so assigning true
			// also clears the flag. Only the saveReserve setter can make it true.
			this.c_save_complete.Value = false;
		}
	}

	public bool changeStatus
	{
		get
		{
			return this.c_chage_status.Value;
		}
		set
		{
			this.c_chage_status.Value = value;
		}
	}

	public bool syncForce
	{
		get
		{
			return this.c_sync_force.Value;
		}
		set
		{
			this.c_sync_force.Value = value;
		}
	}

	public bool updatedAssetReBattle
	{
		get
		{
			return this.c_updated_asset_rebattle.Value;
		}
		set
		{
			this.c_updated_asset_rebattle.Value = value;
		}
	}

	public bool updatedAssetEquipment
	{
		get
		{
			return this.c_updated_asset_equipment.Value;
		}
		set
		{
			this.c_updated_asset_equipment.Value = value;
		}
	}

	public bool updatedAssetQuest
	{
		get
		{
			return this.c_updated_asset_quest.Value;
		}
		set
		{
			this.c_updated_asset_quest.Value = value;
		}
	}

	public bool isChangeGDKey
	{
		get
		{
			return this.c_change_gdkey.Value;
		}
		set
		{
			this.c_change_gdkey.Value = value;
		}
	}

	public string configVersion
	{
		get
		{
			return this.c_config_version.Value;
		}
		set
		{
			this.c_config_version.Value = value;
		}
	}

	public string configHttpHost
	{
		get
		{
			return this.c_conf_http_host.Value;
		}
		set
		{
			this.c_conf_http_host.Value = value;
		}
	}

	public string confHttpsHost
	{
		get
		{
			return this.c_conf_https_host.Value;
		}
		set
		{
			this.c_conf_https_host.Value = value;
		}
	}

	public string confPfAuthHost
	{
		get
		{
			return this.c_conf_pf_auth_host.Value;
		}
		set
		{
			this.c_conf_pf_auth_host.Value = value;
		}
	}

	public string confPfApiHost
	{
		get
		{
			return this.c_conf_pf_api_host.Value;
		}
		set
		{
			this.c_conf_pf_api_host.Value = value;
		}
	}

	public string confAssetHost
	{
		get
		{
			return this.c_conf_asset_host.Value;
		}
		set
		{
			this.c_conf_asset_host.Value = value;
		}
	}

	public string confConfigServerURL
	{
		get
		{
			return this.c_conf_config_server.Value;
		}
		set
		{
			this.c_conf_config_server.Value = value;
		}
	}

	public bool fromProrogue
	{
		get
		{
			return this.c_from_prorogue.Value;
		}
		set
		{
			this.c_from_prorogue.Value = value;
		}
	}

	public string chrgDlVer
	{
		get
		{
			return this.c_chrg_dl_ver.Value;
		}
		set
		{
			this.c_chrg_dl_ver.Value = value;
		}
	}

	/// <summary>
	/// The getter hands out the live cArray, so callers change it in place. The setter swaps the
	/// instance that SaveChargeProductInfo will write; the other cArray properties below behave the
	/// same way.
	/// </summary>
	public Crypt.cArray<Crypt.cstring, string> chrgProductID
	{
		get
		{
			return this.ca_chrg_pdt_id;
		}
		set
		{
			this.ca_chrg_pdt_id = value;
		}
	}

	public Crypt.cArray<Crypt.cuint, uint> chrgItemCD
	{
		get
		{
			return this.ca_chrg_itm_cd;
		}
		set
		{
			this.ca_chrg_itm_cd = value;
		}
	}

	public Crypt.cArray<Crypt.cstring, string> chrgItemKey
	{
		get
		{
			return this.ca_chrg_itm_key;
		}
		set
		{
			this.ca_chrg_itm_key = value;
		}
	}

	public Crypt.cArray<Crypt.cuint, uint> chrgItemAmount
	{
		get
		{
			return this.ca_chrg_itm_amnt;
		}
		set
		{
			this.ca_chrg_itm_amnt = value;
		}
	}

	public Crypt.cArray<Crypt.cuint, uint> chrgBonusAmount
	{
		get
		{
			return this.ca_chrg_bns_amnt;
		}
		set
		{
			this.ca_chrg_bns_amnt = value;
		}
	}

	public string chrgTaskCD
	{
		get
		{
			return this.c_chrg_task_cd.Value;
		}
		set
		{
			this.c_chrg_task_cd.Value = value;
		}
	}

	public ushort chrgTaskSerialNumber
	{
		get
		{
			return this.c_chrg_task_sn.Value;
		}
		set
		{
			this.c_chrg_task_sn.Value = value;
		}
	}

	public string chrgReceipt
	{
		get
		{
			return this.c_chrg_receipt.Value;
		}
		set
		{
			this.c_chrg_receipt.Value = value;
		}
	}

	public string chrgSignature
	{
		get
		{
			return this.c_chrg_sgntr.Value;
		}
		set
		{
			this.c_chrg_sgntr.Value = value;
		}
	}

	public bool chrgReserve
	{
		get
		{
			return this.c_chrg_reserve.Value;
		}
		set
		{
			this.c_chrg_reserve.Value = value;
		}
	}

	public string chrgReserveID
	{
		get
		{
			return this.c_chrg_rsv_id.Value;
		}
		set
		{
			this.c_chrg_rsv_id.Value = value;
		}
	}

	public uint chrgReservePrice
	{
		get
		{
			return this.c_chrg_rsv_price.Value;
		}
		set
		{
			this.c_chrg_rsv_price.Value = value;
		}
	}

	public uint chrgTargetNum
	{
		get
		{
			return this.c_chrg_trg_num.Value;
		}
		set
		{
			this.c_chrg_trg_num.Value = value;
		}
	}

	public Crypt.cArray<Crypt.cstring, string> chrgTaskCDArray
	{
		get
		{
			return this.ca_chrg_task_cd;
		}
		set
		{
			this.ca_chrg_task_cd = value;
		}
	}

	public Crypt.cArray<Crypt.cstring, string> chrgReceiptArray
	{
		get
		{
			return this.ca_chrg_receipt;
		}
		set
		{
			this.ca_chrg_receipt = value;
		}
	}

	public Crypt.cArray<Crypt.cstring, string> chrgSignatureArray
	{
		get
		{
			return this.ca_chrg_sngtr;
		}
		set
		{
			this.ca_chrg_sngtr = value;
		}
	}

	public Crypt.cArray<Crypt.cstring, string> chrgReserverProductIDArray
	{
		get
		{
			return this.ca_chrg_rsv_id;
		}
		set
		{
			this.ca_chrg_rsv_id = value;
		}
	}

	public Crypt.cArray<Crypt.cuint, uint> chrgReserveProductPriceArray
	{
		get
		{
			return this.ca_chrg_rsv_price;
		}
		set
		{
			this.ca_chrg_rsv_price = value;
		}
	}

	public bool chrgStatusUp
	{
		get
		{
			return this.c_chrg_status_up.Value;
		}
		set
		{
			this.c_chrg_status_up.Value = value;
		}
	}

	public bool snsShowOff
	{
		get
		{
			return this.c_sns_show_off.Value;
		}
		set
		{
			this.c_sns_show_off.Value = value;
		}
	}

	public long snsDailyOff
	{
		get
		{
			return this.c_sns_daily_off.Value;
		}
		set
		{
			this.c_sns_daily_off.Value = value;
		}
	}

	public bool snsDailyOffCheck
	{
		get
		{
			DateTime dateTime = new DateTime(this.c_sns_daily_off.Value);
			// Zero is what both the constructor and the false setter store, because
			// DateTime.MinValue.Ticks is 0. It therefore means no opt-out is recorded, and the
			// getter returns false before any date boundary is computed.
			if (dateTime.Ticks == 0L)
			{
				return false;
			}
			// The stored time is compared with a boundary taken from one day before the current
			// time. The result depends on Common.Utility.ToNextLoginTime with argument 4.
			DateTime t = Common.Utility.ToNextLoginTime(DateTime.Now.AddDays(-1.0), 4);
			return dateTime >= t;
		}
		set
		{
			// True stamps the current local time in ticks. False stores zero, which the getter
			// treats as unset.
			if (value)
			{
				this.c_sns_daily_off.Value = DateTime.Now.Ticks;
			}
			else
			{
				this.c_sns_daily_off.Value = DateTime.MinValue.Ticks;
			}
		}
	}

	public string snsTwitterAccessToken
	{
		get
		{
			return this.c_sns_twitter_token.Value;
		}
		set
		{
			this.c_sns_twitter_token.Value = value;
		}
	}

	public string snsTwitterAccessSecret
	{
		get
		{
			return this.c_sns_twitter_secret.Value;
		}
		set
		{
			this.c_sns_twitter_secret.Value = value;
		}
	}

	public string snsFacebookAccessToken
	{
		get
		{
			return this.c_sns_facebook_token.Value;
		}
		set
		{
			this.c_sns_facebook_token.Value = value;
		}
	}

	public string snsFacebookAccessSecret
	{
		get
		{
			return this.c_sns_facebook_secret.Value;
		}
		set
		{
			this.c_sns_facebook_secret.Value = value;
		}
	}

	/// <summary>
	/// Both token and secret must be non-empty; if either one is null or empty, the result is not
	/// authorized.
	/// </summary>
	public bool snsIsTwitterAuthorized()
	{
		return !string.IsNullOrEmpty(this.snsTwitterAccessToken) && !string.IsNullOrEmpty(this.snsTwitterAccessSecret);
	}

	public bool snsIsFacebookAuthorized()
	{
		return !string.IsNullOrEmpty(this.snsFacebookAccessToken) && !string.IsNullOrEmpty(this.snsFacebookAccessSecret);
	}

	/// <summary>
	/// Clears through the properties, so snsIsTwitterAuthorized returns false afterwards;
	/// snsResetFacebook does the same for the other pair.
	/// </summary>
	public void snsResetTwitter()
	{
		this.snsTwitterAccessToken = string.Empty;
		this.snsTwitterAccessSecret = string.Empty;
	}

	public void snsResetFacebook()
	{
		this.snsFacebookAccessToken = string.Empty;
		this.snsFacebookAccessSecret = string.Empty;
	}

	public uint svGamedataSync
	{
		get
		{
			return this.c_sv_gamedata_sync_flg.Value;
		}
		set
		{
			this.c_sv_gamedata_sync_flg.Value = value;
		}
	}

	/// <summary>
	/// Restores the values the constructor gives the server-config group, including isRelease back
	/// to true.
	/// </summary>
	public void ResetConfigServerInfo()
	{
		this.c_is_release.Value = true;
		this.c_config_version.Value = string.Empty;
		this.c_conf_http_host.Value = string.Empty;
		this.c_conf_https_host.Value = string.Empty;
		this.c_conf_pf_auth_host.Value = string.Empty;
		this.c_conf_pf_api_host.Value = string.Empty;
		this.c_conf_asset_host.Value = string.Empty;
		this.c_conf_config_server.Value = string.Empty;
	}

	/// <summary>
	/// Clears account identity and asset-download state. c_save_reserve is written directly rather
	/// than through saveReserve, so a pending reservation is dropped without raising
	/// c_save_complete.
	/// </summary>
	public void ResetGssInfo()
	{
		this.c_gdkey.Value = string.Empty;
		this.c_playerId.Value = string.Empty;
		this.c_linked.Value = false;
		this.downloadVersion = string.Empty;
		this.bgDownloadVersion = string.Empty;
		this.bgAssetId = 0;
		this.c_save_reserve.Value = false;
		this.bgAssetList = null;
	}

	public void ResetSvGamedataSyncType()
	{
		this.c_sv_gamedata_sync_flg.Value = 0U;
	}

	/// <summary>
	/// Runs the three group resets first, then clears the sync, asset and charge fields. It leaves
	/// these untouched: updatedAssetQuest, isChangeGDKey, changeStatus, saveComplete, every SNS
	/// field, and the five charge status arrays (task codes, receipts, signatures, reserve ids and
	/// prices).
	/// </summary>
	public void Reset()
	{
		this.ResetConfigServerInfo();
		this.ResetGssInfo();
		this.ResetSvGamedataSyncType();
		this.c_sync_force.Value = false;
		this.c_updated_asset_rebattle.Value = false;
		this.c_updated_asset_equipment.Value = false;
		this.c_from_prorogue.Value = false;
		this.c_chrg_dl_ver.Value = string.Empty;
		// The five product arrays are replaced with new instances rather than cleared, so a
		// reference obtained earlier through chrgProductID or its siblings still points at the old
		// array.
		this.ca_chrg_pdt_id = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_itm_cd = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_itm_key = new Crypt.cArray<Crypt.cstring, string>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_itm_amnt = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.ca_chrg_bns_amnt = new Crypt.cArray<Crypt.cuint, uint>(GDDNetworkSystemData.CHARGE_INFO_MAX);
		this.c_chrg_task_cd.Value = string.Empty;
		this.c_chrg_task_sn.Value = 0;
		this.c_chrg_receipt.Value = string.Empty;
		this.c_chrg_sgntr.Value = string.Empty;
		this.c_chrg_reserve.Value = false;
		this.c_chrg_rsv_id.Value = string.Empty;
		this.c_chrg_rsv_price.Value = 0U;
		this.c_chrg_trg_num.Value = 0U;
		this.c_chrg_status_up.Value = false;
	}

	/// <summary>
	/// Wraps a save callback in the network save context. Type and mask are set and the "[Nsys]"
	/// tag pushed before BeginSave, so the callback's SaveValue calls land under that tag. Every
	/// charge and sync-flag save goes through here, and Save repeats the same steps inline.
	/// </summary>
	private void SaveBase(Action _save, bool _need_flush = true)
	{
		SaveData.SetSaveType(SaveData.SaveType.Network);
		SaveData.SetSaveMask(SaveData.SaveMask.Network);
		SaveData.PushBaseTag("[Nsys]");
		// Saving is forced on for the duration of the write, and the earlier state is restored
		// afterwards. A caller that had saving disabled finds it disabled again.
		bool wasSaveEnabled = SaveData.IsEnableSave();
		SaveData.EnableSave();
		SaveData.BeginSave(false);
		_save();
		// Each save method here passes true for _need_flush, except SaveSvSyncGameDataFlag, which
		// forwards its caller's choice.
		SaveData.EndSave(_need_flush);
		SaveData.PopBaseTag();
		if (!wasSaveEnabled)
		{
			SaveData.DisableSave();
		}
		SaveData.ResetSaveMask();
		SaveData.ResetSaveType();
	}

	/// <summary>
	/// Read counterpart of SaveBase. It sets the type and pushes the same "[Nsys]" tag so keys
	/// resolve to the same entries, but it sets no save mask and does not touch the enable state.
	/// </summary>
	private void LoadBase(Action _load)
	{
		SaveData.SetSaveType(SaveData.SaveType.Network);
		SaveData.PushBaseTag("[Nsys]");
		_load();
		SaveData.PopBaseTag();
		SaveData.ResetSaveType();
	}

	/// <summary>
	/// Writes only when the reservation changes, so repeated calls with the same value do nothing.
	/// When the value drops from true to false, the setter also raises saveComplete before Save
	/// runs, but Save writes [SavRsrv] and not the completion flag.
	/// </summary>
	public void CheckAndSave(bool _reserveSave)
	{
		if (this.saveReserve != _reserveSave)
		{
			this.saveReserve = _reserveSave;
			this.Save();
		}
	}

	/// <summary>
	/// Writes the general fields as one batch; charge data is written by the SaveCharge methods,
	/// not here. saveComplete, changeStatus, isChangeGDKey, bgDownloadVersion and bgAssetList are
	/// not written, so Load cannot restore them.
	/// </summary>
	public void Save()
	{
		SaveData.SetSaveType(SaveData.SaveType.Network);
		SaveData.SetSaveMask(SaveData.SaveMask.Network);
		SaveData.PushBaseTag("[Nsys]");
		bool wasSaveEnabled = SaveData.IsEnableSave();
		SaveData.EnableSave();
		SaveData.BeginSave(false);
		SaveData.SaveValueString("[gdkey]", this.gdkey);
		SaveData.SaveValueString("[playerId]", this.playerId);
		SaveData.SaveValueBool("[linked]", this.linked);
		SaveData.SaveValueString("[downver]", this.downloadVersion);
		SaveData.SaveValueBool("[SavRsrv]", this.saveReserve);
		SaveData.SaveValueBool("[SyncForce]", this.syncForce);
		SaveData.SaveValueBool("[IsRelease]", this.isRelease);
		SaveData.SaveValueBool("[updateAssetsBtl]", this.updatedAssetReBattle);
		SaveData.SaveValueBool("[updateAssetsEq]", this.updatedAssetEquipment);
		SaveData.SaveValueBool("[updateAssetsQst]", this.updatedAssetQuest);
		SaveData.SaveValueInt("[bgId]", this.bgAssetId);
		SaveData.SaveValueString("[cnfVer]", this.configVersion);
		SaveData.SaveValueString("[cnfHost]", this.configHttpHost);
		SaveData.SaveValueString("[cnfSsl]", this.confHttpsHost);
		SaveData.SaveValueString("[cnfAuth]", this.confPfAuthHost);
		SaveData.SaveValueString("[cnfApi]", this.confPfApiHost);
		SaveData.SaveValueString("[cnfAstHost]", this.confAssetHost);
		SaveData.SaveValueString("[cnfSrv]", this.confConfigServerURL);
		SaveData.SaveValueBool("[snsShow]", this.snsShowOff);
		// The long tick count is stored as two ints. For example, ticks 0x1_8000_0000 give a high
		// half of 1 and a low half of (int)0x80000000, which is -2147483648; Load reverses this.
		SaveData.SaveValueInt("[snsDaily][H]", (int)(this.snsDailyOff >> 32));
		SaveData.SaveValueInt("[snsDaily][L]", (int)this.snsDailyOff);
		SaveData.SaveValueString("[snsTwTkn]", this.snsTwitterAccessToken);
		SaveData.SaveValueString("[snsTwScrt]", this.snsTwitterAccessSecret);
		SaveData.SaveValueString("[snsFbTkn]", this.snsFacebookAccessToken);
		SaveData.SaveValueString("[snsFbScrt]", this.snsFacebookAccessSecret);
		SaveData.SaveValueBool("[FromProrogue]", this.fromProrogue);
		SaveData.SaveValueUInt("[svGamedataSync]", this.svGamedataSync);
		SaveData.PopBaseTag();
		SaveData.EndSave(true);
		if (!wasSaveEnabled)
		{
			SaveData.DisableSave();
		}
		SaveData.ResetSaveMask();
		SaveData.ResetSaveType();
	}

	/// <summary>
	/// Reads the same keys Save writes, each through its property setter, and does not read
	/// _version. Because saveReserve goes through its setter, loading false while the in-memory
	/// flag is true raises saveComplete.
	/// </summary>
	public void Load(string _version)
	{
		SaveData.SetSaveType(SaveData.SaveType.Network);
		SaveData.PushBaseTag("[Nsys]");
		this.gdkey = SaveData.LoadValueString("[gdkey]");
		this.playerId = SaveData.LoadValueString("[playerId]");
		this.linked = SaveData.LoadValueBool("[linked]");
		this.downloadVersion = SaveData.LoadValueString("[downver]");
		this.saveReserve = SaveData.LoadValueBool("[SavRsrv]");
		this.syncForce = SaveData.LoadValueBool("[SyncForce]");
		this.isRelease = SaveData.LoadValueBool("[IsRelease]");
		this.updatedAssetReBattle = SaveData.LoadValueBool("[updateAssetsBtl]");
		this.updatedAssetEquipment = SaveData.LoadValueBool("[updateAssetsEq]");
		this.updatedAssetQuest = SaveData.LoadValueBool("[updateAssetsQst]");
		this.bgAssetId = SaveData.LoadValueInt("[bgId]");
		this.configVersion = SaveData.LoadValueString("[cnfVer]");
		this.configHttpHost = SaveData.LoadValueString("[cnfHost]");
		this.confHttpsHost = SaveData.LoadValueString("[cnfSsl]");
		this.confPfAuthHost = SaveData.LoadValueString("[cnfAuth]");
		this.confPfApiHost = SaveData.LoadValueString("[cnfApi]");
		this.confAssetHost = SaveData.LoadValueString("[cnfAstHost]");
		this.confConfigServerURL = SaveData.LoadValueString("[cnfSrv]");
		this.snsShowOff = SaveData.LoadValueBool("[snsShow]");
		long dailyHigh = SaveData.LoadValueInt("[snsDaily][H]");
		// The low half is cast through uint so its sign bit is not spread across the top 32 bits.
		// Continuing the Save example, -2147483648 becomes 2147483648, and (1 << 32) | 2147483648
		// gives back 0x1_8000_0000. Without the cast the low value would sign-extend to
		// 0xFFFFFFFF80000000, and the OR would yield that instead.
		long dailyLow = (uint)SaveData.LoadValueInt("[snsDaily][L]");
		long dailyTicks = dailyHigh << 32 | dailyLow;
		// A tick count outside the DateTime range would make new DateTime in snsDailyOffCheck
		// throw. Such a value is skipped, and snsDailyOff keeps whatever it held before Load.
		if (dailyTicks >= DateTime.MinValue.Ticks && dailyTicks <= DateTime.MaxValue.Ticks)
		{
			this.snsDailyOff = dailyTicks;
		}
		this.snsTwitterAccessToken = SaveData.LoadValueString("[snsTwTkn]");
		this.snsTwitterAccessSecret = SaveData.LoadValueString("[snsTwScrt]");
		this.snsFacebookAccessToken = SaveData.LoadValueString("[snsFbTkn]");
		this.snsFacebookAccessSecret = SaveData.LoadValueString("[snsFbScrt]");
		this.fromProrogue = SaveData.LoadValueBool("[FromProrogue]");
		this.svGamedataSync = SaveData.LoadValueUInt("[svGamedataSync]");
		SaveData.PopBaseTag();
		SaveData.ResetSaveType();
	}

	/// <summary>
	/// Writes the charge product catalogue, converting each cArray with an explicit cast to a plain
	/// array for the SaveValue array calls. LoadCharge reads these same keys.
	/// </summary>
	public void SaveChargeProductInfo()
	{
		this.SaveBase(delegate
		{
			SaveData.SaveValueString("[chrgDlVer]", this.chrgDlVer);
			SaveData.SaveValueStringArray("[chrgPdtId]", (string[])this.chrgProductID);
			SaveData.SaveValueUIntArray("[chrgItmCd]", (uint[])this.chrgItemCD);
			SaveData.SaveValueStringArray("[chrgItmKey]", (string[])this.chrgItemKey);
			SaveData.SaveValueUIntArray("[chrgItmAmnt]", (uint[])this.chrgItemAmount);
			SaveData.SaveValueUIntArray("[chrgBnsAmnt]", (uint[])this.chrgBonusAmount);
		}, true);
	}

	/// <summary>
	/// Writes the reservation flag, the task serial, the five status arrays, and the single task
	/// code, reserve id and price. [chrgTskCD], [chrgTskSN], [chrgRsv], [chrgRsvId] and
	/// [chrgRsvPrc] are also written by SaveChargeTaskCD or __SaveChargeReserve, so whichever ran
	/// last decides the stored value.
	/// </summary>
	public void SaveChargeStatus()
	{
		this.SaveBase(delegate
		{
			SaveData.SaveValueBool("[chrgRsv]", this.chrgReserve);
			SaveData.SaveValueUShort("[chrgTskSN]", this.chrgTaskSerialNumber);
			SaveData.SaveValueStringArray("[chrgTskCDAry]", (string[])this.chrgTaskCDArray);
			SaveData.SaveValueStringArray("[chrgRcptAry]", (string[])this.chrgReceiptArray);
			SaveData.SaveValueStringArray("[chrgSngtrAry]", (string[])this.chrgSignatureArray);
			SaveData.SaveValueStringArray("[chrgRevIdAry]", (string[])this.chrgReserverProductIDArray);
			SaveData.SaveValueUIntArray("[chrgRevPrcAry]", (uint[])this.chrgReserveProductPriceArray);
			SaveData.SaveValueString("[chrgTskCD]", this.chrgTaskCD);
			SaveData.SaveValueString("[chrgRsvId]", this.chrgReserveID);
			SaveData.SaveValueUInt("[chrgRsvPrc]", this.chrgReservePrice);
		}, true);
	}

	/// <summary>
	/// Persists only the task code and its serial; both keys are shared with SaveChargeStatus.
	/// </summary>
	public void SaveChargeTaskCD()
	{
		this.SaveBase(delegate
		{
			SaveData.SaveValueString("[chrgTskCD]", this.chrgTaskCD);
			SaveData.SaveValueUShort("[chrgTskSN]", this.chrgTaskSerialNumber);
		}, true);
	}

	/// <summary>
	/// Persists only the current receipt under [chrgRcpt], which __SaveChargeReserve overwrites
	/// with an empty string.
	/// </summary>
	public void SaveChargeReceipt()
	{
		this.SaveBase(delegate
		{
			SaveData.SaveValueString("[chrgRcpt]", this.chrgReceipt);
		}, true);
	}

	public void SaveChargeSignature()
	{
		this.SaveBase(delegate
		{
			SaveData.SaveValueString("[chrgSgntr]", this.chrgSignature);
		}, true);
	}

	/// <summary>
	/// Overload without a product: clears the reserve id and passes 0 for both price and target
	/// number.
	/// </summary>
	public void SaveChargeReserve(bool _reserve)
	{
		this.chrgReserveID = string.Empty;
		this.__SaveChargeReserve(_reserve, 0U, 0U);
	}

	public void SaveChargeReserve(bool _reserve, string _id, uint _price, uint _trg = 0U)
	{
		this.chrgReserveID = _id;
		this.__SaveChargeReserve(_reserve, _price, _trg);
	}

	/// <summary>
	/// Updates the in-memory reservation fields first, then persists them in one SaveBase pass. The
	/// receipt is cleared on every call. The task code is cleared only when _reserve is false, so a
	/// new reservation keeps the current code. For example, SaveChargeReserve(false) stores reserve
	/// false, an empty id, price 0, target 0, an empty receipt and an empty task code.
	/// </summary>
	private void __SaveChargeReserve(bool _reserve, uint _price = 0U, uint _trg = 0U)
	{
		this.chrgReserve = _reserve;
		this.chrgReservePrice = _price;
		this.chrgReceipt = string.Empty;
		this.chrgTargetNum = _trg;
		if (!_reserve)
		{
			this.chrgTaskCD = string.Empty;
		}
		this.SaveBase(delegate
		{
			SaveData.SaveValueString("[chrgTskCD]", this.chrgTaskCD);
			SaveData.SaveValueBool("[chrgRsv]", this.chrgReserve);
			SaveData.SaveValueString("[chrgRsvId]", this.chrgReserveID);
			SaveData.SaveValueUInt("[chrgRsvPrc]", this.chrgReservePrice);
			SaveData.SaveValueString("[chrgRcpt]", this.chrgReceipt);
			SaveData.SaveValueUInt("[chrgTrgNum]", this.chrgTargetNum);
		}, true);
	}

	/// <summary>
	/// Sets and persists the single status-up flag; LoadCharge reads it back from [chrgStatusUp].
	/// </summary>
	public void SaveChargeStatusUp(bool _flg)
	{
		this.chrgStatusUp = _flg;
		this.SaveBase(delegate
		{
			SaveData.SaveValueBool("[chrgStatusUp]", this.chrgStatusUp);
		}, true);
	}

	/// <summary>
	/// Reads every charge key written by the SaveCharge methods. The arrays keep their existing
	/// cArray instances and receive the loaded contents through CopyFrom in Resize mode. Scalar
	/// fields go through their property setters.
	/// </summary>
	public void LoadCharge()
	{
		this.LoadBase(delegate
		{
			this.chrgDlVer = SaveData.LoadValueString("[chrgDlVer]");
			this.chrgProductID.CopyFrom(SaveData.LoadValueStringArray("[chrgPdtId]"), Crypt.CArrayCopyMode.Resize);
			this.chrgItemCD.CopyFrom(SaveData.LoadValueUIntArray("[chrgItmCd]"), Crypt.CArrayCopyMode.Resize);
			this.chrgItemKey.CopyFrom(SaveData.LoadValueStringArray("[chrgItmKey]"), Crypt.CArrayCopyMode.Resize);
			this.chrgItemAmount.CopyFrom(SaveData.LoadValueUIntArray("[chrgItmAmnt]"), Crypt.CArrayCopyMode.Resize);
			this.chrgBonusAmount.CopyFrom(SaveData.LoadValueUIntArray("[chrgBnsAmnt]"), Crypt.CArrayCopyMode.Resize);
			this.chrgTaskCD = SaveData.LoadValueString("[chrgTskCD]");
			this.chrgTaskSerialNumber = SaveData.LoadValueUShort("[chrgTskSN]");
			this.chrgReceipt = SaveData.LoadValueString("[chrgRcpt]");
			this.chrgSignature = SaveData.LoadValueString("[chrgSgntr]");
			this.chrgReserve = SaveData.LoadValueBool("[chrgRsv]");
			this.chrgReserveID = SaveData.LoadValueString("[chrgRsvId]");
			this.chrgReservePrice = SaveData.LoadValueUInt("[chrgRsvPrc]");
			this.chrgTargetNum = SaveData.LoadValueUInt("[chrgTrgNum]");
			this.chrgStatusUp = SaveData.LoadValueBool("[chrgStatusUp]");
			this.chrgTaskCDArray.CopyFrom(SaveData.LoadValueStringArray("[chrgTskCDAry]"), Crypt.CArrayCopyMode.Resize);
			this.chrgReceiptArray.CopyFrom(SaveData.LoadValueStringArray("[chrgRcptAry]"), Crypt.CArrayCopyMode.Resize);
			this.chrgSignatureArray.CopyFrom(SaveData.LoadValueStringArray("[chrgSngtrAry]"), Crypt.CArrayCopyMode.Resize);
			this.chrgReserverProductIDArray.CopyFrom(SaveData.LoadValueStringArray("[chrgRevIdAry]"), Crypt.CArrayCopyMode.Resize);
			this.chrgReserveProductPriceArray.CopyFrom(SaveData.LoadValueUIntArray("[chrgRevPrcAry]"), Crypt.CArrayCopyMode.Resize);
		});
	}

	/// <summary>
	/// Reads back only the sync flag, leaving every other field as it is.
	/// </summary>
	public void LoadSvSyncGameDataFlag()
	{
		this.LoadBase(delegate
		{
			this.svGamedataSync = SaveData.LoadValueUInt("[svGamedataSync]");
		});
	}

	/// <summary>
	/// Writes [SavRsrv] and [svGamedataSync], the same keys Save uses for these two values, so a
	/// later Load picks up whichever writer ran last.
	/// </summary>
	public void SaveSvSyncGameDataFlag(bool _need_flush = true)
	{
		this.SaveBase(delegate
		{
			SaveData.SaveValueBool("[SavRsrv]", this.saveReserve);
			SaveData.SaveValueUInt("[svGamedataSync]", this.svGamedataSync);
		}, _need_flush);
	}

	/// <summary>
	/// Coroutine that queues several server requests on one ActionTask, each paired with the
	/// callback that consumes its response. It then steps the task until MoveNext returns false.
	/// The battle-encounter progress request is queued a second time only when the current map is a
	/// dungeon, and that copy routes its response to SyncOnContinueTitle_BattleEncounterInfo.
	/// </summary>
	public static IEnumerator SyncOnContinueTitle()
	{
		Net.ActionTask task = new Net.ActionTask();
		{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
			req.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.battle_encounter_info;
			task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(req), new Action<Net.ActionResult, object>(NetTaskData.UpdateProgressStatus_TurtleRace), null);
		}
		task.Add(Net.ActionApi.RankingStored_rank(), new Action<Net.ActionResult, object>(NetTaskData.UpdateRanking), null);
		{
			Net.TownStoredAction.RequestParam_rewards_list rewardsReq = new Net.TownStoredAction.RequestParam_rewards_list();
			task.Add(Net.ActionApi.TownStored_rewards_list(rewardsReq), new Action<Net.ActionResult, object>(NetTaskData.UpdateRewardsList), null);
		}
		task.Add(Net.ActionApi.RankingStored_boost_target(), new Action<Net.ActionResult, object>(NetTaskData.UpdateRankingTarget), null);
		// A map id with no MapBase yields null and is treated like a non-dungeon map, so the
		// second request is not added.
		GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase(PlayDataManager.PlayerData.CurMapID);
		if (map != null && map.is_dungeon)
		{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
			req.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.battle_encounter_info;
			task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(req), new Action<Net.ActionResult, object>(GDDNetworkSystemData.SyncOnContinueTitle_BattleEncounterInfo), null);
		}
		// Each yield hands control back to the coroutine driver; the flag updates below run only
		// after MoveNext reports the task finished.
		while (task.MoveNext())
		{
			yield return null;
		}
		// changeStatus is raised here. The following saveComplete assignment goes through its
		// setter, which stores false whatever value is assigned.
		PlayDataManager.NetworkSystemData.changeStatus = true;
		PlayDataManager.NetworkSystemData.saveComplete = true;
		yield break;
	}

	/// <summary>
	/// Response callback for the dungeon request. A null result or a response that is not ok leaves
	/// every flag untouched. A response whose encounter has no enemy group marks
	/// updatedAssetReBattle.
	/// </summary>
	public static void SyncOnContinueTitle_BattleEncounterInfo(Net.ActionResult _result, object _obj)
	{
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);
		if (res.progress_status.battle_encounter_info.enemy_group == null)
		{
			PlayDataManager.NetworkSystemData.updatedAssetReBattle = true;
		}
	}

	/// <summary>
	/// Builds sixteen update_field entries from the current player status, in the order of the
	/// calls below. Each name is a prefix plus a short key, so "battle_job_status.base_status." +
	/// "str" gives "battle_job_status.base_status.str". Six base stats go under base_status and ten
	/// derived values under status.
	/// </summary>
	public static Net.CommonAction.RequestParam_common_update_field.Datas[] CreateJSONDataCharaParamForWeb()
	{
		List<Net.CommonAction.RequestParam_common_update_field.Datas> datas = new List<Net.CommonAction.RequestParam_common_update_field.Datas>();
		GDDCharaStatus playerStatus = PlayDataManager.PlayerData.PlayerStatus;
		string basePrefix = "battle_job_status.base_status.";
		string statusPrefix = "battle_job_status.status.";
		GDDNetworkSystemData.SetClientContextData(ref datas, basePrefix + "str", playerStatus.GetStr(true, false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, basePrefix + "mnd", playerStatus.GetMnd(true, false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, basePrefix + "def", playerStatus.GetDef(true, false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, basePrefix + "dex", playerStatus.GetDex(true, false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, basePrefix + "qui", playerStatus.GetQui(true, false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, basePrefix + "agi", playerStatus.GetAgi(true, false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "hp", playerStatus.MaxHp);
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "mp", playerStatus.MaxMp);
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "cp", playerStatus.MaxCp);
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "gp", playerStatus.MaxGp);
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "attack", playerStatus.CalcBtlRsltAtk(false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "defence", playerStatus.CalcBtlRsltDef(false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "cwave", playerStatus.CalcBtlRsltMag(false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "action", playerStatus.CalcBtlRsltAgi(false, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "production", playerStatus.GetCre(true, false, false));
		GDDNetworkSystemData.SetClientContextData(ref datas, statusPrefix + "picking", playerStatus.GetGat(true, false, false));
		return datas.ToArray();
	}

	/// <summary>
	/// Appends one entry that pairs a field name with an int value.
	/// </summary>
	private static void SetClientContextData(ref List<Net.CommonAction.RequestParam_common_update_field.Datas> _datas, string _field_name, int _num)
	{
		Net.CommonAction.RequestParam_common_update_field.Datas data = new Net.CommonAction.RequestParam_common_update_field.Datas();
		data.update_field = _field_name;
		data.value = _num;
		_datas.Add(data);
	}

	/// <summary>
	/// Reads from PlayDataManager.NetworkSystemData rather than from an instance. It sends all four
	/// token fields even when they are empty, as they are right after snsResetTwitter or
	/// snsResetFacebook.
	/// </summary>
	public static Net.CommonAction.RequestParam_common_update_field.Datas[] CreateJSONDataSNSToken()
	{
		List<Net.CommonAction.RequestParam_common_update_field.Datas> datas = new List<Net.CommonAction.RequestParam_common_update_field.Datas>();
		GDDNetworkSystemData networkSystemData = PlayDataManager.NetworkSystemData;
		datas.Add(new Net.CommonAction.RequestParam_common_update_field.Datas
		{
			update_field = "client_context.sns.tw_token",
			value = networkSystemData.snsTwitterAccessToken
		});
		datas.Add(new Net.CommonAction.RequestParam_common_update_field.Datas
		{
			update_field = "client_context.sns.tw_secret",
			value = networkSystemData.snsTwitterAccessSecret
		});
		datas.Add(new Net.CommonAction.RequestParam_common_update_field.Datas
		{
			update_field = "client_context.sns.fb_token",
			value = networkSystemData.snsFacebookAccessToken
		});
		datas.Add(new Net.CommonAction.RequestParam_common_update_field.Datas
		{
			update_field = "client_context.sns.fb_secret",
			value = networkSystemData.snsFacebookAccessSecret
		});
		return datas.ToArray();
	}

	/// <summary>
	/// Persisted under [gdkey] by Save and cleared by ResetGssInfo.
	/// </summary>
	private Crypt.cstring c_gdkey;

	private Crypt.cstring c_playerId;

	private Crypt.cbool c_linked;

	/// <summary>
	/// Plain string rather than a Crypt wrapper; saved under [downver] and cleared by ResetGssInfo.
	/// </summary>
	public string downloadVersion;

	private Crypt.cbool c_save_reserve;

	private Crypt.cbool c_save_complete;

	private Crypt.cbool c_sync_force;

	private Crypt.cbool c_updated_asset_rebattle;

	private Crypt.cbool c_updated_asset_equipment;

	private Crypt.cbool c_updated_asset_quest;

	private Crypt.cbool c_change_gdkey;

	/// <summary>
	/// Backs changeStatus; neither Save nor Reset touches it.
	/// </summary>
	private Crypt.cbool c_chage_status;

	/// <summary>
	/// Not written by Save or Load; only the constructor and ResetGssInfo assign it.
	/// </summary>
	public string bgDownloadVersion;

	/// <summary>
	/// Persisted under [bgId]; the constructor leaves it at 0 and ResetGssInfo sets it back to 0.
	/// </summary>
	public int bgAssetId;

	/// <summary>
	/// Not persisted; starts null, and ResetGssInfo sets it back to null.
	/// </summary>
	public List<Net.AssetManagementAction.AssetInfo> bgAssetList;

	private Crypt.cbool c_is_release;

	private Crypt.cstring c_config_version;

	private Crypt.cstring c_conf_http_host;

	private Crypt.cstring c_conf_https_host;

	private Crypt.cstring c_conf_pf_auth_host;

	private Crypt.cstring c_conf_pf_api_host;

	private Crypt.cstring c_conf_asset_host;

	private Crypt.cstring c_conf_config_server;

	private Crypt.cbool c_from_prorogue;

	private Crypt.cstring c_chrg_dl_ver;

	/// <summary>
	/// The five product arrays from here on are written by SaveChargeProductInfo and replaced with
	/// fresh instances by Reset.
	/// </summary>
	private Crypt.cArray<Crypt.cstring, string> ca_chrg_pdt_id;

	private Crypt.cArray<Crypt.cuint, uint> ca_chrg_itm_cd;

	private Crypt.cArray<Crypt.cstring, string> ca_chrg_itm_key;

	private Crypt.cArray<Crypt.cuint, uint> ca_chrg_itm_amnt;

	private Crypt.cArray<Crypt.cuint, uint> ca_chrg_bns_amnt;

	private Crypt.cstring c_chrg_task_cd;

	private Crypt.cushort c_chrg_task_sn;

	private Crypt.cstring c_chrg_receipt;

	private Crypt.cstring c_chrg_sgntr;

	private Crypt.cbool c_chrg_reserve;

	private Crypt.cstring c_chrg_rsv_id;

	private Crypt.cuint c_chrg_rsv_price;

	private Crypt.cuint c_chrg_trg_num;

	/// <summary>
	/// The five status arrays from here on are saved by SaveChargeStatus and loaded by LoadCharge,
	/// but Reset keeps them as they are.
	/// </summary>
	private Crypt.cArray<Crypt.cstring, string> ca_chrg_task_cd;

	private Crypt.cArray<Crypt.cstring, string> ca_chrg_receipt;

	private Crypt.cArray<Crypt.cstring, string> ca_chrg_sngtr;

	private Crypt.cArray<Crypt.cstring, string> ca_chrg_rsv_id;

	private Crypt.cArray<Crypt.cuint, uint> ca_chrg_rsv_price;

	private Crypt.cbool c_chrg_status_up;

	private Crypt.cbool c_sns_show_off;

	/// <summary>
	/// Holds DateTime ticks. Zero means no opt-out is recorded, and Save splits the value into two
	/// ints.
	/// </summary>
	private Crypt.clong c_sns_daily_off;

	private Crypt.cstring c_sns_twitter_token;

	private Crypt.cstring c_sns_twitter_secret;

	private Crypt.cstring c_sns_facebook_token;

	private Crypt.cstring c_sns_facebook_secret;

	private Crypt.cuint c_sv_gamedata_sync_flg;

	/// <summary>
	/// Set by the static constructor to a one-entry array.
	/// </summary>
	public static GDDNetworkSystemData.HTTP_SERVER_CONFIG[] httpServers;

	/// <summary>
	/// Assigned only in the static constructor, where it is zero.
	/// </summary>
	public static long adjust_server_time;

	/// <summary>
	/// Per-server connection settings; the static constructor fills every field except
	/// version_split_hyphen.
	/// </summary>
	public struct HTTP_SERVER_CONFIG
	{
		public string name;

		public string config_server;

		public bool version_split_hyphen;

		public string version;

		public bool need_ssl_login;

		public bool use_pub_key;

		public bool need_version_check;
	}
}
