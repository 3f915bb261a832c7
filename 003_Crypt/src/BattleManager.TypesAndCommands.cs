/*
 * Defines the data carried through a battle, from setup to the end-of-battle flow: queued events,
 * drop and reward records, per-command run state and encounter setup values whose numbers sit
 * behind Crypt wrapper objects and are only reached through Value. Player commands come in through
 * RunPlayerCommand, which picks the acting character, applies side effects such as MP cost and
 * status events, builds a target id and queues the result with AddEventCommand. Enemy, auto-heal
 * and time-limit commands take shorter paths. After the fight, coroutines handle the end request,
 * the escape fallback in ErrorProc, quest phase updates from kill counts and an optional SNS
 * share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
	public class EVENT
	{
		public byte type;

		public byte charaId;

		public byte targetId;

		public uint param0;

		public uint param1;

		public bool force;
	}

	/// <summary>
	/// Counts kills per level for one kind of character. UpdateQuestPhase reads it through
	/// m_huntCntList, keyed by character data id.
	/// </summary>
	private class HuntEnemyData
	{
		private Dictionary<ushort, byte> m_hunt_list;

		public Dictionary<ushort, byte> HuntDataList => m_hunt_list;

		public HuntEnemyData()
		{
			m_hunt_list = new Dictionary<ushort, byte>();
		}

		/// <summary>
		/// The first kill at a level stores 1 and each later kill at that level adds 1, so three
		/// kills at level 12 leave {12: 3}.
		/// </summary>
		public void Add(ushort _lv)
		{
			if (m_hunt_list.ContainsKey(_lv))
			{
				m_hunt_list[_lv]++;
			}
			else
			{
				m_hunt_list.Add(_lv, 1);
			}
		}
	}

	public struct ItemInfo
	{
		public uint item_id;

		public uint item_num;

		public int medama_lv;

		/// <summary>
		/// An id of 0 marks an empty slot. A default ItemInfo therefore reports IsNull as true.
		/// </summary>
		public bool IsNull => item_id == 0;

		public ItemInfo(uint _id, uint _num = 1u, int _medama_lv = 0)
		{
			item_id = _id;
			item_num = _num;
			medama_lv = _medama_lv;
		}
	}

	public class DropItem
	{
		public ItemInfo item_s_rare = new ItemInfo(30100091u, 1u);

		public ItemInfo item_rare = new ItemInfo(30100091u, 1u);

		public ItemInfo item_normal = new ItemInfo(30100091u, 1u);

		/// <summary>
		/// Builds a new array on every read, in the fixed order s-rare, rare, normal. Each element
		/// is a struct copy, so writing into the array leaves the three fields unchanged.
		/// </summary>
		public ItemInfo[] ItemArray => new ItemInfo[3]
		{
			item_s_rare,
			item_rare,
			item_normal
		};
	}

	public class QuestDropItem
	{
		public string quest_title;

		public uint[] drop_item_id_array;

		public QuestDropItem(string _title, uint[] _item_array)
		{
			quest_title = _title;
			drop_item_id_array = _item_array;
		}
	}

	public class BonusDropItem
	{
		public ItemInfo[] RankClearBonus;

		public ItemInfo[] CourceClearBonus;
	}

	public class GrandBossItem
	{
		/// <summary>
		/// This nested ItemInfo hides the outer BattleManager.ItemInfo inside GrandBossItem. It has
		/// no medama_lv and no IsNull.
		/// </summary>
		public struct ItemInfo
		{
			public uint item_id;

			public uint item_num;
		}

		public string monster_name;

		public ItemInfo[] item_info;

		public int drop_money;

		public GrandBossItem(string _name, ItemInfo[] _item_array, int _money)
		{
			monster_name = _name;
			item_info = _item_array;
			drop_money = _money;
		}
	}

	public class RunCmdInfo
	{
		public struct Target
		{
			public BattleChara trgChara;

			public BattleEffect effHitObj;

			public uint hitCount;

			public uint dmgHitCount;

			public int nowTotalDamage;

			public int totalDamage;

			public bool subTarget;
		}

		public uint hdl;

		public BattleChara btlChara;

		public GDSBtlCmd.Data cmdData;

		public uint hdlAction;

		public bool callInvokeEffect;

		public bool retryInvokeEffect;

		public bool cancelCommand;

		public byte targetId;

		public GameObject[] effHitObj;

		public GameObject[] effStartObj;

		public uint hitNum;

		public uint chargeCount;

		public uint absorbHp;

		public uint absorbMp;

		public uint reflectDamage;

		public bool isAddAtkFever;

		public Target[] target;

		/// <summary>
		/// Reports false rather than throwing when the command has no effect data, so callers only
		/// need cmdData itself to be set.
		/// </summary>
		public bool IsEffectHit
		{
			get
			{
				if (cmdData.effectBtlCmd == null)
				{
					return false;
				}
				return cmdData.effectBtlCmd.hasHit;
			}
		}

		/// <summary>
		/// Returns the first slot whose character has the given id and skips empty slots. For
		/// example, with targets [null, id 3, id 5], asking for 5 gives 2 and asking for 7 gives
		/// -1. The target array itself must already be assigned.
		/// </summary>
		public int SearchTargetIndex(byte _charaId)
		{
			for (int i = 0; i < target.Length; i++)
			{
				if (target[i].trgChara != null && target[i].trgChara.charaId == _charaId)
				{
					return i;
				}
			}
			return -1;
		}
	}

	public class SetupParam
	{
		/// <summary>
		/// Each value lives in a Crypt.cint and is only reached through Value, which is why plain
		/// auto-properties are not used here or in the other ENC_ classes.
		/// </summary>
		public class ENC_ENEMY_INFO
		{
			private Crypt.cint c_enemy_param_id = new Crypt.cint();

			private Crypt.cint c_lv = new Crypt.cint();

			public int enemy_param_id
			{
				get
				{
					return c_enemy_param_id.Value;
				}
				set
				{
					c_enemy_param_id.Value = value;
				}
			}

			public int lv
			{
				get
				{
					return c_lv.Value;
				}
				set
				{
					c_lv.Value = value;
				}
			}
		}

		public class ENC_DROP_ITEM_INFO
		{
			private Crypt.cint c_lot_set_no = new Crypt.cint();

			private Crypt.cint c_kind = new Crypt.cint();

			public int lot_set_no
			{
				get
				{
					return c_lot_set_no.Value;
				}
				set
				{
					c_lot_set_no.Value = value;
				}
			}

			public int kind
			{
				get
				{
					return c_kind.Value;
				}
				set
				{
					c_kind.Value = value;
				}
			}
		}

		public class ENC_TUDURA_ITEM_INFO
		{
			public Crypt.cint c_item_id = new Crypt.cint();

			public Crypt.cint c_num = new Crypt.cint();

			public int item_id
			{
				get
				{
					return c_item_id.Value;
				}
				set
				{
					c_item_id.Value = value;
				}
			}

			public int num
			{
				get
				{
					return c_num.Value;
				}
				set
				{
					c_num.Value = value;
				}
			}

			/// <summary>
			/// Converts the signed stored values to an uint-based ItemInfo on every read, so a
			/// change to item_id or num shows up in the next read.
			/// </summary>
			public ItemInfo item_info => new ItemInfo((uint)item_id, (uint)num);
		}

		public class ENC_BOOST_MULTI_INFO
		{
			public Crypt.cint c_exp = new Crypt.cint();

			public Crypt.cint c_gold = new Crypt.cint();

			public Crypt.cint c_item = new Crypt.cint();

			public int exp
			{
				get
				{
					return c_exp.Value;
				}
				set
				{
					c_exp.Value = value;
				}
			}

			public int gold
			{
				get
				{
					return c_gold.Value;
				}
				set
				{
					c_gold.Value = value;
				}
			}

			public int item
			{
				get
				{
					return c_item.Value;
				}
				set
				{
					c_item.Value = value;
				}
			}
		}

		/// <summary>
		/// A struct, so assigning encount_roulette copies both RouletteInfo values. The Crypt
		/// arrays inside are still shared by reference.
		/// </summary>
		public struct ENC_ROULETTE_INFO
		{
			public struct RouletteInfo
			{
				public Crypt.cArray<Crypt.cint, int> c_pattern;

				public Crypt.cArray<Crypt.cint, int>[] c_drop_fever;

				public Crypt.cArray<Crypt.cint, int> pattern
				{
					get
					{
						return c_pattern;
					}
					set
					{
						c_pattern = value;
					}
				}

				public Crypt.cArray<Crypt.cint, int>[] drop_fever
				{
					get
					{
						return c_drop_fever;
					}
					set
					{
						c_drop_fever = value;
					}
				}
			}

			public RouletteInfo normal;

			public RouletteInfo cookie;
		}

		public class ENC_GRANDBOSS_DROP
		{
			public struct DropItem
			{
				/// <summary>
				/// Both fields are null in a default DropItem. SetGrandBossDropItem fills them
				/// before the entry is stored.
				/// </summary>
				public Crypt.cuint c_item_id;

				public Crypt.cuint c_num;
			}

			private Crypt.cuint c_money = new Crypt.cuint();

			public DropItem[] item;

			public uint money
			{
				get
				{
					return c_money.Value;
				}
				set
				{
					c_money.Value = value;
				}
			}
		}

		public bool need_encount_in_event;

		public bool disable_boss_event;

		public bool is_show_boss_name;

		public bool is_event_battle;

		public Action dlg_start;

		public ENC_ENEMY_INFO[] encount_enemys;

		public ENC_ROULETTE_INFO encount_roulette;

		public ENC_GRANDBOSS_DROP encount_grandboss_drop;

		public BonusDropItem encount_bonus_drop;

		/// <summary>
		/// Starts at 0, so BtlType and EnemyType read as the enum member with value 0 until they
		/// are set.
		/// </summary>
		private Crypt.cbyte c_btl_type = new Crypt.cbyte(0);

		private Crypt.cbyte c_enemy_type = new Crypt.cbyte(0);

		private Crypt.cuint c_btl_attr = new Crypt.cuint(0);

		private Crypt.culong c_encount_id = new Crypt.culong();

		private Crypt.cint c_item_idx = new Crypt.cint();

		public ENC_DROP_ITEM_INFO srare_item_info = new ENC_DROP_ITEM_INFO();

		public ENC_DROP_ITEM_INFO rare_item_info = new ENC_DROP_ITEM_INFO();

		public ENC_DROP_ITEM_INFO normal_item_info = new ENC_DROP_ITEM_INFO();

		public ENC_TUDURA_ITEM_INFO tudura_info = new ENC_TUDURA_ITEM_INFO();

		public ENC_BOOST_MULTI_INFO encount_boost = new ENC_BOOST_MULTI_INFO();

		public byte btl_type
		{
			get
			{
				return c_btl_type.Value;
			}
			set
			{
				c_btl_type.Value = value;
			}
		}

		public byte enemy_type
		{
			get
			{
				return c_enemy_type.Value;
			}
			set
			{
				c_enemy_type.Value = value;
			}
		}

		public uint btl_attr
		{
			get
			{
				return c_btl_attr.Value;
			}
			set
			{
				c_btl_attr.Value = value;
			}
		}

		public ulong encount_id
		{
			get
			{
				return c_encount_id.Value;
			}
			set
			{
				c_encount_id.Value = value;
			}
		}

		public int item_idx
		{
			get
			{
				return c_item_idx.Value;
			}
			set
			{
				c_item_idx.Value = value;
			}
		}

		/// <summary>
		/// Stored as a byte, so the enum passes through int on the way out and is cut to a byte on
		/// the way in.
		/// </summary>
		public BTL_TYPE BtlType
		{
			get
			{
				return (BTL_TYPE)(int)btl_type;
			}
			set
			{
				btl_type = (byte)value;
			}
		}

		public ENEMY_TYPE EnemyType
		{
			get
			{
				return (ENEMY_TYPE)(int)enemy_type;
			}
			set
			{
				enemy_type = (byte)value;
			}
		}

		/// <summary>
		/// encount_id must be set before SetGrandBossDropItem runs, because that method chooses its
		/// path from the encounter type. This overload keeps whatever encount_enemys already holds
		/// for the boss lookup.
		/// </summary>
		public void SetEncountInfo(ulong _enc_id, bool _enable_quest = false)
		{
			encount_id = _enc_id;
			SetGrandBossDropItem();
		}

		/// <summary>
		/// Assigns the enemy list before the drop lookup, so a grand boss drop table is looked up
		/// by the first enemy's param id.
		/// </summary>
		public void SetEncountInfo(ulong _enc_id, ENC_ENEMY_INFO[] _enc_enemys, bool _enable_quest = false)
		{
			encount_id = _enc_id;
			encount_enemys = _enc_enemys;
			SetGrandBossDropItem();
		}

		/// <summary>
		/// Stores the caller's object itself, so later changes made through that reference also
		/// apply to this setup.
		/// </summary>
		public void SetBoostInfo(ENC_BOOST_MULTI_INFO _enc_boost)
		{
			encount_boost = _enc_boost;
		}

		/// <summary>
		/// Does nothing for non-grand-boss encounters and leaves any earlier encount_grandboss_drop
		/// in place. If encount_enemys is not null it needs at least one entry. A null list makes
		/// the lookup use param id 0.
		/// </summary>
		public void SetGrandBossDropItem()
		{
			GDSEncountConfig.TYPE encountType = GDSEncountConfig.GetEncountType(encount_id);
			if (encountType == GDSEncountConfig.TYPE.GRAND_BOSS)
			{
				GDSGrandBossConfig.GrandBossDropListItem[] dropList = GameDataManager.GrandBossConfig.SearchDropListItem((uint)((encount_enemys != null) ? encount_enemys[0].enemy_param_id : 0));
				List<ENC_GRANDBOSS_DROP.DropItem> itemList = new List<ENC_GRANDBOSS_DROP.DropItem>();
				uint money = 0u;
				// Item rows become separate drop entries, while money rows are summed. Rows of 100
				// and 50 money give 150. Rows of any other drop type are ignored.
				foreach (GDSGrandBossConfig.GrandBossDropListItem grandBossDropListItem in dropList)
				{
					if (grandBossDropListItem.DropType == GDSGrandBossConfig.DropType.Item)
					{
						ENC_GRANDBOSS_DROP.DropItem item = default(ENC_GRANDBOSS_DROP.DropItem);
						item.c_item_id = new Crypt.cuint(grandBossDropListItem.DropItemID);
						item.c_num = new Crypt.cuint(grandBossDropListItem.DropNum);
						itemList.Add(item);
					}
					else if (grandBossDropListItem.DropType == GDSGrandBossConfig.DropType.Money)
					{
						money += grandBossDropListItem.DropNum;
					}
				}
				encount_grandboss_drop = new ENC_GRANDBOSS_DROP();
				// An encounter whose rows are all money ends up with a null item array rather than
				// an empty one.
				encount_grandboss_drop.item = ((itemList.Count <= 0) ? null : itemList.ToArray());
				encount_grandboss_drop.money = money;
			}
		}
	}

	private class CreateCharaData
	{
		public GDSCharaParam.MonsterParam paramInfo;

		public GDSCharaConfig.MonsterBase baseInfo;

		public bool isBoss;

		/// <summary>
		/// Defaults to level 1 so that a record built without an explicit level still has a usable
		/// one.
		/// </summary>
		public byte lv = 1;

		public int exp;

		public int medama_lv;

		public GDSEncountConfig.ItemData[] dropItemList;
	}

	public class CommandData
	{
		public uint commandId;

		public bool force;

		/// <summary>
		/// -1 means no override. 0 or more selects a player slot, and the character id becomes the
		/// index plus one.
		/// </summary>
		public int forcePlayerIndex = -1;

		public int targetIndex = -1;
	}

	/// <summary>
	/// Order matters. The acting character is resolved first, then dead actors are rejected, then
	/// guard-break or steal side effects run, then the id is remapped, MP is paid, the target id is
	/// built, enemy timers are adjusted, and only then is the command queued.
	/// </summary>
	public static void RunPlayerCommand(CommandData _data)
	{
		if (GetActiveCharaNum(false) <= 0)
		{
			return;
		}
		// While the attack-fever task exists, a fever attack only raises its reserved count and is
		// never queued as a normal event.
		if (_data.commandId == DEF_BTL_CMD_DEF.ATTACK_FEVER && m_this.m_btlTaskAttackFever != null)
		{
			m_this.m_btlTaskAttackFever.ReserveAttackCount++;
			return;
		}
		byte charaId = m_this.m_nextCharaId;
		// A forced command acts for the current character instead of the next one. For anything
		// but an item command, it also clears that character's no-act status index first.
		if (_data.force)
		{
			charaId = m_this.m_currentCharaId;
			GDSBtlCmd.Data forceCmdData = GameDataManager.BattleCommand.SearchBtlCmdData(_data.commandId);
			if (forceCmdData != null && forceCmdData.type != GDSBtlCmd.TYPE.ITEM)
			{
				ClearNoActSteffIndex((uint)GetCharaIndex(charaId));
			}
		}
		// A player override wins over both the next and the current character, so index 1 always
		// acts as character id 2.
		if (_data.forcePlayerIndex >= 0)
		{
			charaId = (byte)(_data.forcePlayerIndex + 1);
		}
		BattleCharaData battleData = GetBattleData(charaId);
		if (battleData.isDeath)
		{
			return;
		}
		if (_data.commandId == DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK || _data.commandId == DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK || _data.commandId == DEF_BTL_CMD_DEF.FORTUNE_STEAL)
		{
			if (_data.commandId == DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK || _data.commandId == DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK)
			{
				battleData.isGuardBreaker = true;
			}
			else
			{
				battleData.isStealer = true;
			}
			// Walks the no-act bits from the lowest up and sends one status event for each bit
			// that is set. Masked flags of 0b0110 send events for bits 2 and 4, and the loop stops
			// once both are cleared.
			if ((battleData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT) != 0uL)
			{
				ulong steffFlags = battleData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT;
				ulong steffBit = 1uL;
				while (steffFlags != 0)
				{
					if ((steffFlags & steffBit) != 0uL)
					{
						AddEventStatusEffect(battleData.charaId, false, (BattleCharaDataBase.STEFF)steffBit);
						steffFlags &= ~steffBit;
					}
					steffBit <<= 1;
				}
			}
		}
		byte targetId = 0;
		// Attack commands are rebuilt for the actor's weapon category. The one fixed command id
		// instead gets a random variant: Random.Range(1, 7) gives 1 to 6, so a draw of 3 yields
		// 12000039.
		if (GDSBtlCmd.GetBtlCmdType(_data.commandId) == GDSBtlCmd.TYPE.ATTACK)
		{
			_data.commandId = m_this.ChangeCommandIDForWeapon((uint)battleData.WepCategory, _data.commandId);
		}
		else if (_data.commandId == 12000009)
		{
			_data.commandId = (uint)(12000009 + UnityEngine.Random.Range(1, 7) * 10);
		}
		GDSBtlCmd.Data cmdData = SearchBtlCmdData(_data.commandId);
		// MP is floored at 0 instead of being refused, so a command costing 8 with 5 MP left still
		// runs and leaves 0. The new value goes to both the character data and the status menu.
		if (cmdData != null && cmdData.mpCost > 0)
		{
			int mp = battleData.Mp;
			mp -= (int)cmdData.mpCost;
			if (mp < 0)
			{
				mp = 0;
			}
			battleData.Mp = (ushort)mp;
			int charaIndex = GetCharaIndex(charaId);
			m_this.m_menuPlayerStatus.SetMP(charaIndex, mp);
		}
		if (_data.targetIndex >= 0 && cmdData != null)
		{
			GDSBtlCmd.TARGET mainTarget = GetBtlCmd().GetMainTarget(cmdData);
			switch (mainTarget)
			{
			case GDSBtlCmd.TARGET.ENEMY:
				// Bit 0x10 marks an enemy as the target. For example, targetIndex 2 gives 0x13.
				// For a single ally the id is just index plus one. Any other target kind leaves
				// the id at 0.
				targetId = (byte)(0x10 | (_data.targetIndex + 1));
				break;
			case GDSBtlCmd.TARGET.PARTY:
				targetId = (byte)(_data.targetIndex + 1);
				break;
			}
		}
		// Before the command is queued, every living enemy gets DeltaNextActTime(-1f). This only
		// happens in the real-time mode with the debug turn mode off.
		if (m_this.isEnableUpdateTime && !DebugParamPlugins.IsEnableBattleTurnMode)
		{
			foreach (BattleCharaData battleCharaData in m_this.m_btlData)
			{
				if (battleCharaData != null && IsEnemy(battleCharaData.charaId) && !battleCharaData.isDeath)
				{
					battleCharaData.DeltaNextActTime(-1f);
				}
			}
		}
		AddEventCommand(charaId, _data.commandId, targetId, _data.force);
	}

	/// <summary>
	/// Skips the queue entirely. It loads the effect with no element, shows the skill name and
	/// plays the effect straight away, or the hit when PlayEffectInvoke returns false. No MP is
	/// deducted on this path.
	/// </summary>
	public static void RunPlayerCommandAutoHeal(CommandData _data)
	{
		// GetActiveCharaNum(true) >= 0 does not filter out any count.
		if (GetActiveCharaNum(false) > 0 && GetActiveCharaNum(true) >= 0)
		{
			if (m_this.isEnableUpdateTime && !DebugParamPlugins.IsEnableBattleTurnMode)
			{
				foreach (BattleCharaData battleCharaData in m_this.m_btlData)
				{
					if (battleCharaData != null && IsEnemy(battleCharaData.charaId) && !battleCharaData.isDeath)
					{
						battleCharaData.DeltaNextActTime(-1f);
					}
				}
			}
			GDSBtlCmd.Data data = GameDataManager.BattleCommand.SearchBtlCmdData(_data.commandId);
			m_this.LoadCommandEffect(data, GameDataCommon.ELEMENT.NONE);
			byte attackerCharaID = GetAttackerCharaID();
			byte charaId = GetCharaId(true, (uint)_data.targetIndex);
			BattleChara battleChara = GetBattleChara(attackerCharaID);
			BattleChara targetChara = GetBattleChara(charaId);
			RunCmdInfo rci = m_this.CreateRunCmdInfo(battleChara, charaId, data);
			PlayPopupSkillName(data, 0, false);
			if (!m_this.PlayEffectInvoke(GetBattleChara(attackerCharaID), targetChara, rci))
			{
				m_this.PlayHit(attackerCharaID, charaId, rci);
			}
		}
	}

	/// <summary>
	/// Splits the id into chara type, command type, category and index, then rebuilds it with the
	/// weapon category. When the category already matches the weapon, the id is returned unchanged.
	/// </summary>
	private uint ChangeCommandIDForWeapon(uint _wepCategory, uint _commandId)
	{
		uint result = _commandId;
		uint btlCmdCategory = GDSBtlCmd.GetBtlCmdCategory(_commandId);
		if (btlCmdCategory != _wepCategory)
		{
			uint btlCmdIndex = GDSBtlCmd.GetBtlCmdIndex(_commandId);
			uint charaType = (uint)GDSBtlCmd.GetBtlCmdCharaType(_commandId);
			uint cmdType = (uint)GDSBtlCmd.GetBtlCmdType(_commandId);
			result = GDSBtlCmd.GetBtlCmdId(charaType, cmdType, _wepCategory, btlCmdIndex);
		}
		return result;
	}

	/// <summary>
	/// Locks the command panel once, then runs each command in array order. A dead or inactive
	/// actor only skips its own entry. Nothing happens when no BattleManager instance exists.
	/// </summary>
	public static void RunPlayerCommand(CommandData[] _cmdData)
	{
		if (m_this != null)
		{
			m_this.m_menuBattleIcon.WaitPanelEvent(true);
			foreach (CommandData cmdData in _cmdData)
			{
				RunPlayerCommand(cmdData);
			}
		}
	}

	/// <summary>
	/// The enemy id is used as given unless forcePlayerIndex overrides it. The event always goes
	/// out with target id 0.
	/// </summary>
	public static void RunEnemyCommand(byte _charaId, CommandData _cmdData)
	{
		if (m_this != null)
		{
			m_this.m_menuBattleIcon.WaitPanelEvent(true);
			if (GetActiveCharaNum(false) > 0)
			{
				byte charaId = _charaId;
				if (_cmdData.force)
				{
					charaId = _charaId;
				}
				if (_cmdData.forcePlayerIndex >= 0)
				{
					charaId = (byte)(_cmdData.forcePlayerIndex + 1);
				}
				BattleCharaData battleData = GetBattleData(charaId);
				if (!battleData.isDeath)
				{
					AddEventCommand(charaId, _cmdData.commandId, 0, _cmdData.force);
				}
			}
		}
	}

	/// <summary>
	/// Needs a live instance to host the coroutine. Without one the request is dropped silently.
	/// </summary>
	public static void RequestEnd(DropDiceManager _dice_manager = null, DropDiceManager.PlayType _play_type = DropDiceManager.PlayType.Skip_Tsudura, uint[] _dice_spot = null, Action<bool> _win_call_back = null)
	{
		if (m_this != null)
		{
			m_this.StartCoroutine(RequestBattleEndNetwork(_dice_manager, _play_type, _dice_spot, _win_call_back));
		}
	}

	/// <summary>
	/// 戦闘終了の通信(EndCoroutine)を行う.
	/// </summary>
	public static IEnumerator RequestBattleEndNetwork(DropDiceManager _dice_manager = null, DropDiceManager.PlayType _play_type = DropDiceManager.PlayType.Skip_Tsudura, uint[] _dice_spot = null, Action<bool> _win_call_back = null)
	{
		// Note the argument order: the dice spots go first and the manager third, unlike this
		// method's own parameter list.
		return EndCoroutine(_dice_spot, _play_type, _dice_manager, _win_call_back);
	}

	/// <summary>
	/// Works in three modes. A check-only call uses SearchUpdatePhase. An id of 0 updates all
	/// matching quests. Any other id updates just that quest, and its one result is wrapped in an
	/// array and skipped if null.
	/// </summary>
	private uint[] UpdateQuestPhase(bool _check_only, ref bool _need_request, uint _id = 0u)
	{
		Dictionary<uint, HuntEnemyData> huntCntList = m_this.m_huntCntList;
		List<uint> clearedQuestIds = new List<uint>();
		foreach (uint charaDataId in huntCntList.Keys)
		{
			if (huntCntList[charaDataId].HuntDataList == null)
			{
				continue;
			}
			foreach (ushort lv in huntCntList[charaDataId].HuntDataList.Keys)
			{
				GDSQuestConfig.UpdateData[] updates = null;
				if (_check_only)
				{
					updates = GameDataManager.QuestConfig.SearchUpdatePhase(GDSQuestConfig.PPS_TYPE.HUNT, charaDataId, huntCntList[charaDataId].HuntDataList[lv], GDSEncountConfig.GetEncountLocationID(m_this.m_encountID), GDSEncountConfig.GetEncountLocationLv(m_this.m_encountID), lv);
				}
				else if (_id == 0)
				{
					updates = GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.HUNT, charaDataId, huntCntList[charaDataId].HuntDataList[lv], GDSEncountConfig.GetEncountLocationID(m_this.m_encountID), GDSEncountConfig.GetEncountLocationLv(m_this.m_encountID), lv);
				}
				else
				{
					GDSQuestConfig.UpdateData updateData = GameDataManager.QuestConfig.UpdatePhase(_id, GDSQuestConfig.PPS_TYPE.HUNT, charaDataId, huntCntList[charaDataId].HuntDataList[lv], GDSEncountConfig.GetEncountLocationID(m_this.m_encountID), GDSEncountConfig.GetEncountLocationLv(m_this.m_encountID), lv);
					updates = new GDSQuestConfig.UpdateData[1] { updateData };
				}
				foreach (GDSQuestConfig.UpdateData update in updates)
				{
					if (update != null)
					{
						// This can only set _need_request, never clear it, so the caller's
						// starting value decides the result when no update needs a request.
						_need_request |= update.is_achieve_important_pps;
						// Each cleared quest is listed once, even if several characters or levels
						// clear it.
						if (update.is_clear && !clearedQuestIds.Contains(update.quest.id))
						{
							clearedQuestIds.Add(update.quest.id);
						}
					}
				}
			}
		}
		return clearedQuestIds.ToArray();
	}

	/// <summary>
	/// First asks the server for the progress status. If no enemy group is recorded, the callback
	/// gets true and no escape is sent. Otherwise an escape request is made, and both its success
	/// and failure paths report false.
	/// </summary>
	private static IEnumerator ErrorProc(Action<bool> _callBackFunc)
	{
		Debug.Log("Check ProgressStatus...");
		bool noEnemyGroup = false;
		yield return m_this.StartCoroutine(MenuGameDataUtil.RequestProgressStatusBattleEncounterInfo(delegate(Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name responce)
		{
			if (responce.progress_status.battle_encounter_info.enemy_group == null)
			{
				Debug.Log("No BattleEncounterInfo!! Set Error Proc [false]");
				noEnemyGroup = true;
			}
		}));
		if (noEnemyGroup)
		{
			Debug.Log("return BatteEncoutInfo");
			_callBackFunc(true);
			yield break;
		}
		yield return m_this.StartCoroutine(MenuGameDataUtil.RequestEscapeToNetwork((uint)m_this.m_btlResultInfo.location_id, GetBattleType() == BTL_TYPE.DUNGEON, null, delegate(Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_escape res)
		{
			if (res.is_ok)
			{
				Debug.Log("[Network Info] Escape OK");
				GDDPlayerData playerData = PlayDataManager.PlayerData;
				playerData.BattleResult = BattleResult.ESCAPE;
				// For a dungeon escape, the course goes back to its previous point and the stored
				// encounter seed is restored to this battle's seed.
				if (GetBattleType() == BTL_TYPE.DUNGEON)
				{
					DungeonState currentDungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
					if (currentDungeonState != null)
					{
						currentDungeonState.CurrentCourse.RevertPrevPoint();
					}
					playerData.BattleEncountSeed = m_this.m_battle_encount_seed;
				}
				_callBackFunc(false);
			}
			else
			{
				NetTask.ShowMessageEx(NetTask.ErrMsg.FetalFailure);
				_callBackFunc(false);
			}
		}, GDSEncountConfig.GetEncountType(m_this.m_encountID) >= GDSEncountConfig.TYPE.GRAND_BOSS, m_this.m_saveRetryNum + 1, 0));
	}

	/// <summary>
	/// クエストのフェイズ更新(QuestPhaseUpdateRoutine)を行い、終わったら _end_callback を呼ぶ.
	/// </summary>
	private static IEnumerator RequestUpdateQuest(Action _end_callback)
	{
		// The same callback goes into both fields, so the routine starts with its current and
		// initial callbacks equal.
		return new QuestPhaseUpdateRoutine { m_endCallback = _end_callback, m_initialEndCallback = _end_callback };
	}

	/// <summary>
	/// Picks the first case that applies: grand boss, big boss, den boss, job level up, then s-rare
	/// prize. The matching template's placeholders are filled in. An empty text, or a true
	/// CheckRunOff, skips sharing, but _end_callback is still invoked.
	/// </summary>
	private static IEnumerator RequestSNSShare(bool _is_srare_prize, Action _end_callback)
	{
		if (!MenuShareSNS.CheckRunOff())
		{
			GDSEncountConfig.TYPE type = GDSEncountConfig.GetEncountType(m_this.m_encountID);
			MenuShareSNS.Mode mode = MenuShareSNS.Mode.None;
			string text = string.Empty;
			if (IsGrandBossBattle())
			{
				BattleCharaData battleData = GetBattleData(GetCharaId(true, 0));
				mode = MenuShareSNS.Mode.WinGrandBoss;
				text = MenuShareSNS.GetMessage(mode).Replace("<ENEMY>", battleData.Name);
			}
			else if (type == GDSEncountConfig.TYPE.BIG_BOSS)
			{
				DungeonState curDungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
				if (curDungeonState != null)
				{
					uint curMapID = PlayDataManager.PlayerData.CurMapID;
					// The map id is zero-padded to eight digits, so map 1201 looks up
					// "map_d00001201".
					string dungeon_name = GameDataCommon.SystemText.SearchTextString("map_d" + curMapID.ToString("00000000"));
					if (GDSMapConfig.GetMapType(curMapID) != GDSMapConfig.MAP_TYPE.STORY_HAUNT)
					{
						byte currentRankId = curDungeonState.CurrentRankId;
						mode = MenuShareSNS.Mode.WinRankBoss;
						// An event rank is shown as "E". Any other rank gets "R" plus its id, such
						// as "R3".
						text = MenuShareSNS.GetMessage(mode).Replace("<DUNGEON>", dungeon_name).Replace("<RANK>", GDSDungeonConfig.Rank.IsEvent(currentRankId) ? "E" : ("R" + currentRankId));
					}
					else
					{
						mode = MenuShareSNS.Mode.WinStoryHaunt;
						text = MenuShareSNS.GetMessage(mode).Replace("<DUNGEON>", dungeon_name);
					}
				}
			}
			else if (type == GDSEncountConfig.TYPE.DEN_BOSS)
			{
				uint areaId = PlayDataManager.DungeonStatus.DungeonHaunt.AreaId;
				// The area id is padded to four digits, so area 7 becomes "haunt_a0007". StoneLv
				// minus one is passed as the second argument of the lookup.
				string haunt_name = GameDataManager.SystemText.SearchTextString("haunt_a" + areaId.ToString("d4"), PlayDataManager.PlayerData.StoneLv - 1);
				mode = MenuShareSNS.Mode.WinStoryHaunt;
				text = MenuShareSNS.GetMessage(mode).Replace("<DUNGEON>", haunt_name);
			}
			else if (IsExpLvUp)
			{
				GameDataCommon.JOB curJobID = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
				string text_id = "job_" + ((int)curJobID).ToString("00");
				string job_name = GameDataCommon.SystemText.SearchTextString(text_id);
				mode = MenuShareSNS.Mode.BattleLevelUp;
				text = MenuShareSNS.GetMessage(mode).Replace("<JOB>", job_name).Replace("<LEVEL>", PlayDataManager.PlayerData.PlayerStatus.GetJobLv(curJobID).ToString());
			}
			else if (_is_srare_prize)
			{
				mode = MenuShareSNS.Mode.BattleGetS;
				text = MenuShareSNS.GetMessage(mode);
				// Without a drop list or a matching item entry, the <ITEM> placeholder stays in
				// the text as it is.
				if (m_this.m_dropItemList != null)
				{
					ItemInfo item_s_rare = m_this.m_dropItemList.item_s_rare;
					GDSItemConfig.BaseInfo baseInfo = GameDataManager.ItemConfig.SearchAll(item_s_rare.item_id);
					if (baseInfo != null)
					{
						text = text.Replace("<ITEM>", baseInfo.GetName());
					}
				}
			}
			if (!string.IsNullOrEmpty(text))
			{
				m_this.StartCoroutine(MenuShareSNS.RunShare(m_this, mode, text));
				// Polls once per frame until the share finishes, and only then calls EndShare.
				while (MenuShareSNS.IsRunning())
				{
					yield return null;
				}
				MenuShareSNS.EndShare();
			}
		}
		_end_callback?.Invoke();
	}

	private static void RunTimeLimitCommand(int chara_id)
	{
		// Queues one fixed command for the given character with target 0 and no force. The int id
		// is cut down to a byte.
		AddEventCommand((byte)chara_id, 32001099u, 0, false);
	}

	private static void OnTimeLimitUpdate(int chara_id, float spend_time, float time_limit, float prev_time)
	{
	}
}
