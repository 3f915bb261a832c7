/*
 * Runs the preparation menu for a boss fight split into eight phases. After Play, InitMenu loads
 * friends and the previously saved members over the network, rebuilds the last lineup and shows
 * the boss model. The player then picks nine battle members, the player included, and gives each
 * phase two of them besides the player. A stack-based state machine moves between the top, item
 * list, member select, deck edit, help page and start check screens, and edits go to temporary
 * copies until a confirm button commits them. Network work is queued as NetType values and run one
 * at a time from Update, and RunBattleCoroutine finally saves the deck, prepares the battle on the
 * server and sets Result to Battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JOB = GameDataCommon.JOB;

/// <summary>
/// Unity component whose Update steps its own coroutine runner, then the network queue, the boss
/// model and the current screen. Callers start it with Play and then poll IsPlaying and Result.
/// </summary>
public class FieldGroundBoss : MonoBehaviour {

	/// <summary>
	/// Holder of every panel, label, button, template and camera this menu drives. It must be
	/// assigned before Start, which clones the deck row template from it.
	/// </summary>
	public FieldGroundBossProperty Property { set { main = value; } get { return main; } }

	/// <summary>
	/// Idle clip that UpdateChara restarts on the boss model whenever it stops, provided the clip
	/// exists.
	/// </summary>
	private const string CHARA_MOT_STAND = "std100";
	/// <summary>
	/// Stamina cost of the fight. It is written into the start button label, checked in RunBattle
	/// and deducted only after the server accepts BattlePrepare.
	/// </summary>
	private const int DELTA_STAMINA = 30;
	/// <summary>
	/// Total battle members, player included. AddMember, the automatic picker and RunBattle all use
	/// nine as the limit.
	/// </summary>
	private const int BATTLE_MEMBER_MAX = 9;

	/// <summary>
	/// Number of phases. Both PhaseList instances, the deck rows and the server deck array are
	/// sized from it.
	/// </summary>
	private const int PHASE_MAX = 8;
	/// <summary>
	/// Used two ways: as the number of non-player slots in a phase, so a full phase holds three
	/// with the player, and as the most phases one member may join. Eight non-player members used
	/// twice each fill the sixteen slots exactly, so a full deck counts 8 × 3 = 24 phase entries.
	/// </summary>
	private const int BATTLE_COUNT_MAX = 2;
	private const int PHASE_COUNT_MAX = 3;
	/// <summary>
	/// Seconds for each panel alpha tween when a screen enters or leaves.
	/// </summary>
	private const float FADE_TIME = 0.15f;


	/// <summary>
	/// Selects what the member screen lists. Friend and Npc edit the overall battle members, and
	/// Phase edits one phase of the deck.
	/// </summary>
	public enum MemberSelectMode
	{
		Phase,
		Friend,
		Npc,
	}

	/// <summary>
	/// Outcome the caller reads through Result. It is set to Battle only when RunBattleCoroutine
	/// reaches its end.
	/// </summary>
	public enum MenuResult {
		Cansel,
		Battle,
	}

	/// <summary>
	/// Encounter description handed to Play.
	/// </summary>
	public class Param {
		/// <summary>
		/// Boss code sent as boss_id in the BattlePrepare request.
		/// </summary>
		public uint m_boss_cd;
		/// <summary>
		/// Encounter ID, used for the item list lookup and for the location ID in
		/// RunBattleCoroutine.
		/// </summary>
		public ulong m_enc_id;
		/// <summary>
		/// Monster parameter ID; it resolves the boss model, the phase config and the encounter
		/// data.
		/// </summary>
		public uint m_param_id;
		public byte m_lv;
		/// <summary>
		/// Friends met in this encounter. InitMenu adds any that are not already listed to the
		/// non-friend menu list.
		/// </summary>
		public GDDCharaStatus[] m_friend_status_list;
		/// <summary>
		/// Object ID passed on to RequestEncountInfo.
		/// </summary>
		public uint m_obj_id;
	}

	/// <summary>
	/// Kinds of network work that are queued in m_net_task and run one at a time by UpdateNetwork.
	/// </summary>
	public enum NetType {
		None,
		GetMember,
		GetCharaStatus,
		BattlePrepare,
		RegistEncounter,
	}

	/// <summary>
	/// Display data for one selectable character. m_status holds the full status; when built from
	/// friend info it stays null until a GetCharaStatus reply fills it.
	/// </summary>
	public class CharaInfo {
		public string m_player_id;
		public string m_name;
		public JOB m_job;
		public int m_level;
		public string m_bar_message;
		public GDDCharaStatus m_status;

		/// <summary>
		/// Keeps the status and copies its display fields, so IsExistStatus is true from the start.
		/// </summary>
		public CharaInfo(GDDCharaStatus _chara_starus)
		{
			m_status = _chara_starus;
			SetByCharaStatus(_chara_starus);
		}

		/// <summary>
		/// Copies only the summary fields. m_status stays null until OnReciveCharaStatus attaches
		/// one.
		/// </summary>
		public CharaInfo(Net.ApiCommonData.FriendInfo _friend_info)
		{
			SetByFriendInfo(_friend_info);
		}

		public void SetByCharaStatus(GDDCharaStatus _chara_starus)
		{
			m_player_id = _chara_starus.PlayerID;
			m_name = _chara_starus.Name;
			m_job = _chara_starus.CurJobID;
			m_level = _chara_starus.CurJobLv;
			m_bar_message = _chara_starus.BarMessage;
		}

		public void SetByFriendInfo(Net.ApiCommonData.FriendInfo _friend_info)
		{
			m_player_id = _friend_info.player_id;
			m_name = _friend_info.name;
			m_job = (JOB)_friend_info.job;
			m_level = _friend_info.level;
			m_bar_message = _friend_info.bar_message;
		}

		/// <summary>
		/// True once a full status is attached, which IsCheckBest needs in order to read the skill
		/// and ability slots.
		/// </summary>
		public bool IsExistStatus { get { return m_status != null; } }

	}

	/// <summary>
	/// One phase of the deck: its members plus a per-player count that every Add raises and every
	/// Remove lowers, with the key dropped once it reaches zero.
	/// </summary>
	public class PhaseInfo
	{
		/// <summary>
		/// One-based phase number, matching the config data_list index plus one.
		/// </summary>
		int m_phase_no;
		MemberList m_member_list = new MemberList();
		/// <summary>
		/// Counts keyed by player ID. GetBattleCount reads them and returns 0 for IDs that are
		/// absent.
		/// </summary>
		Dictionary<string,int> m_battle_count_table = new Dictionary<string,int>();

		public PhaseInfo(int _phase_no)
		{
			m_phase_no = _phase_no;
		}

		public MemberInfo Find(string _player_id)
		{
			return m_member_list.Find(_player_id);
		}

		public MemberInfo[] ToArray()
		{
			return m_member_list.ToArray();
		}

		/// <summary>
		/// Raises this phase's count for the player, then stores the member through MemberList.Add,
		/// which also takes a capture reference.
		/// </summary>
		public void Add(MemberInfo _member_info)
		{
			if(m_battle_count_table.ContainsKey(_member_info.PlayerID))
			{
				m_battle_count_table[_member_info.PlayerID]++;
			}
			else
			{
				m_battle_count_table.Add(_member_info.PlayerID,1);
			}
			m_member_list.Add(_member_info);
		}

		/// <summary>
		/// Raises the count for each item, then appends them all through MemberList.AddRange, which
		/// takes one capture reference per non-null item.
		/// </summary>
		public void AddRange(IEnumerable<MemberInfo> _collection)
		{
			foreach(var item in _collection)
			{
				if(m_battle_count_table.ContainsKey(item.PlayerID))
				{
					m_battle_count_table[item.PlayerID]++;
				}
				else
				{
					m_battle_count_table.Add(item.PlayerID,1);
				}
			}
			m_member_list.AddRange(_collection);
		}

		/// <summary>
		/// Lowers the count and deletes the key at zero, so GetBattleCount falls back to 0. Returns
		/// whether the member list held the member.
		/// </summary>
		public bool Remove(MemberInfo _member_info)
		{
			if(m_battle_count_table.ContainsKey(_member_info.PlayerID))
			{
				m_battle_count_table[_member_info.PlayerID]--;
				if(m_battle_count_table[_member_info.PlayerID] <= 0)
				{
					m_battle_count_table.Remove(_member_info.PlayerID);
				}
			}
			return m_member_list.Remove(_member_info);
		}

		/// <summary>
		/// Empties counts and members. MemberList.Clear releases one capture reference per member.
		/// </summary>
		public void Clear()
		{
			m_battle_count_table.Clear();
			m_member_list.Clear();
		}

		public int PhaseNo { get{ return m_phase_no; } }

		public int GetBattleCount(string _player_id)
		{
			if(m_battle_count_table.ContainsKey(_player_id))
			{
				return m_battle_count_table[_player_id];
			}
			return 0;
		}

		/// <summary>
		/// Zero-based position in stored order. An index outside 0..MemberNum-1 throws, as the List
		/// indexer does.
		/// </summary>
		public MemberInfo GetMember(int _idx)
		{
			return m_member_list[_idx];
		}

		public int MemberNum { get { return m_member_list.Count; } }
	}

	/// <summary>
	/// Wraps a CharaInfo for list membership. The same instance can sit in the battle list and in
	/// several phases, and each list holding it counts one reference.
	/// </summary>
	public class MemberInfo
	{
		CharaInfo m_chara_info = null;
		/// <summary>
		/// Number of lists currently holding this member. DecBattleCount never takes it below zero.
		/// </summary>
		int m_ref_count = 0;

		public MemberInfo(CharaInfo _chara_info)
		{
			m_chara_info = _chara_info;
			m_ref_count = 0;
		}

		/// <summary>
		/// Called by MemberList on insert. Each reference also asks the shared capture list for a
		/// face capture, keyed by player ID and party slot.
		/// </summary>
		public void IncBattleCount()
		{
			m_ref_count++;
			m_capture_list.CreateCapture(m_chara_info.m_player_id,GetPartyIndex(m_chara_info.m_player_id));
		}

		/// <summary>
		/// Releases one capture only while references remain, so calls made after the count reaches
		/// zero do nothing.
		/// </summary>
		public void DecBattleCount()
		{
			if(m_ref_count > 0)
			{
				m_ref_count--;
				m_capture_list.DeleteCapture(m_chara_info.m_player_id);
			}
		}

		public CharaInfo Chara { get { return m_chara_info; } }
		public string PlayerID { get { return Chara.m_player_id; } }
		/// <summary>
		/// Compares against the logged-in player's ID, so the player's own entry is recognised in
		/// any list.
		/// </summary>
		public bool IsPlayer { get { return ( m_chara_info != null && m_chara_info.m_player_id == PlayDataManager.PlayerData.PlayerStatus.PlayerID ); } }

	}

	/// <summary>
	/// Serialized references for one member slot in a deck row: job sprite, its background, and the
	/// parent the face icon is created under.
	/// </summary>
	[System.Serializable]
	public class CharaJobInfo
	{
		[SerializeField]
		public GameObject Parent;
		[SerializeField]
		public UISprite SpriteJob;
		[SerializeField]
		public UISprite SpriteJobBg;
		[SerializeField]
		public GameObject FaceParent;
		/// <summary>
		/// Created at runtime by UpdatePhaseList and replaced when the slot's player changes.
		/// </summary>
		[HideInInspector]
		public UIWidget FaceIcon = null;
	}

	/// <summary>
	/// Serialized references for one deck row. Start clones one row per phase from the template.
	/// </summary>
	[System.Serializable]
	public class EditDeckNode
	{
		[SerializeField]
		public GameObject Parent;
		[SerializeField]
		public UILabelGradation LabelPhase;
		[SerializeField]
		public UILabelGradation LabelPhaseNo;
		[SerializeField]
		public UILabelGradation LabelAction;
		[SerializeField]
		public GameObject ButtonParent;
		[SerializeField]
		public MenuCommonButton ButtonSelect;
		[SerializeField]
		public MenuCommonButton ButtonSelect2;
		[SerializeField]
		public CharaJobInfo[] CharaJobInfoList;
		[SerializeField]
		public UISprite SpriteBest;

		/// <summary>
		/// Instantiates the template object, then rebinds each field by searching the copy for a
		/// child with the same name as the template's object. Job slot children are searched under
		/// each slot's own parent.
		/// </summary>
		public static EditDeckNode Clone(EditDeckNode _from) {

			var item = new EditDeckNode();

			item.Parent = Object.Instantiate(_from.Parent) as GameObject;
			// Gives the copy the template's transform and then activates it.
			Common.Utility.ResetTransform(item.Parent.transform,_from.Parent.transform);
			item.Parent.SetActive(true);
			item.LabelPhase = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelPhase.name,item.Parent,true);
			item.LabelPhaseNo = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelPhaseNo.name,item.Parent,true);
			item.LabelAction = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelAction.name,item.Parent,true);
			item.ButtonParent = Common.Utility.FindChildren(_from.ButtonParent.name,item.Parent,true);
			item.ButtonSelect = Common.Utility.FindComponentChildren<MenuCommonButton>(_from.ButtonSelect.name,item.Parent,true);
			item.ButtonSelect2 = Common.Utility.FindComponentChildren<MenuCommonButton>(_from.ButtonSelect2.name,item.Parent,true);
			item.CharaJobInfoList = new CharaJobInfo[_from.CharaJobInfoList.Length];
			for(int i = 0;i < item.CharaJobInfoList.Length;i++) {
				item.CharaJobInfoList[i] = new CharaJobInfo();
				item.CharaJobInfoList[i].Parent = Common.Utility.FindChildren(_from.CharaJobInfoList[i].Parent.name,item.Parent,true);
				item.CharaJobInfoList[i].SpriteJob = Common.Utility.FindComponentChildren<UISprite>(_from.CharaJobInfoList[i].SpriteJob.name,item.CharaJobInfoList[i].Parent,true);
				item.CharaJobInfoList[i].SpriteJobBg = Common.Utility.FindComponentChildren<UISprite>(_from.CharaJobInfoList[i].SpriteJobBg.name,item.CharaJobInfoList[i].Parent,true);
				item.CharaJobInfoList[i].FaceParent = Common.Utility.FindChildren(_from.CharaJobInfoList[i].FaceParent.name,item.CharaJobInfoList[i].Parent,true);
			}
			item.SpriteBest = Common.Utility.FindComponentChildren<UISprite>(_from.SpriteBest.name,item.Parent,true);

			return item;
		}
	}

	/// <summary>
	/// Serialized references for one row of the member list. Rows are cloned for the conveyor, and
	/// one more is cloned for the player's own row.
	/// </summary>
	[System.Serializable]
	public class MemberNode
	{
		[SerializeField]
		public GameObject Parent;
		[SerializeField]
		public UILabelGradation LabelName;
		[SerializeField]
		public UILabelGradation LabelParty;
		[SerializeField]
		public UILabelGradation LabelLevel;
		[SerializeField]
		public UILabelGradation LabelJob;
		[SerializeField]
		public UILabelGradation LabelMessage;
		[SerializeField]
		public UISprite SpriteJob;
		[SerializeField]
		public MenuCommonButton ButtonStatus;
		[SerializeField]
		public MenuCommonButton ButtonApply;
		[SerializeField]
		public MenuCommonButton ButtonCansel;
		[SerializeField]
		public UILabelGradation LabelBlock;
		[SerializeField]
		public GameObject IconParent;
		[SerializeField]
		public UISprite SpriteFriend;
		/// <summary>
		/// Check marks; only the first is turned on when a member is selected.
		/// </summary>
		[SerializeField]
		public UISprite[] SpriteCheckList;
		[SerializeField]
		public GameObject BestParent;
		[SerializeField]
		public GameObject PhaseParent;
		/// <summary>
		/// Badges showing which phases a member is in. UpdateBattleInOutButton fills up to
		/// BATTLE_COUNT_MAX of them.
		/// </summary>
		[SerializeField]
		public GameObject[] PhaseNumParentList;
		[SerializeField]
		public UILabelGradation[] LabelPhaseNumList;


		/// <summary>
		/// Same clone-and-rebind approach as EditDeckNode.Clone. The phase badge children are
		/// searched under the cloned PhaseParent.
		/// </summary>
		public static MemberNode Clone(MemberNode _from) {

			var item = new MemberNode();

			item.Parent = Object.Instantiate(_from.Parent) as GameObject;
			Common.Utility.ResetTransform(item.Parent.transform,_from.Parent.transform);
			item.Parent.SetActive(true);
			item.LabelName = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelName.name,item.Parent,true);
			item.LabelParty = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelParty.name,item.Parent,true);
			item.LabelLevel = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelLevel.name,item.Parent,true);
			item.LabelJob = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelJob.name,item.Parent,true);
			item.LabelMessage = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelMessage.name,item.Parent,true);
			item.SpriteJob = Common.Utility.FindComponentChildren<UISprite>(_from.SpriteJob.name,item.Parent,true);
			item.ButtonStatus = Common.Utility.FindComponentChildren<MenuCommonButton>(_from.ButtonStatus.name,item.Parent,true);
			item.ButtonApply = Common.Utility.FindComponentChildren<MenuCommonButton>(_from.ButtonApply.name,item.Parent,true);
			item.ButtonCansel = Common.Utility.FindComponentChildren<MenuCommonButton>(_from.ButtonCansel.name,item.Parent,true);
			item.LabelBlock = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelBlock.name,item.Parent,true);
			item.IconParent = Common.Utility.FindChildren(_from.IconParent.name,item.Parent,true);
			item.SpriteFriend = Common.Utility.FindComponentChildren<UISprite>(_from.SpriteFriend.name,item.Parent,true);
			item.SpriteCheckList = new UISprite[_from.SpriteCheckList.Length];
			for(int i = 0;i < item.SpriteCheckList.Length;i++) {
				item.SpriteCheckList[i] = Common.Utility.FindComponentChildren<UISprite>(_from.SpriteCheckList[i].name,item.Parent,true);
			}
			item.BestParent = Common.Utility.FindChildren(_from.BestParent.name,item.Parent,true);
			item.PhaseParent = Common.Utility.FindChildren(_from.PhaseParent.name,item.Parent,true);
			item.PhaseNumParentList = new GameObject[_from.PhaseNumParentList.Length];
			for(int i = 0;i < item.PhaseNumParentList.Length;i++) {
				item.PhaseNumParentList[i] = Common.Utility.FindChildren(_from.PhaseNumParentList[i].name,item.PhaseParent,true);
			}
			item.LabelPhaseNumList = new UILabelGradation[_from.LabelPhaseNumList.Length];
			for(int i = 0;i < item.LabelPhaseNumList.Length;i++) {
				item.LabelPhaseNumList[i] = Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelPhaseNumList[i].name,item.PhaseParent,true);
			}

			return item;
		}
	}

	/// <summary>
	/// List that ties insertion and removal to the members' reference counts and capture requests.
	/// The new methods hide those of List, so they run only when called through a MemberList-typed
	/// reference.
	/// </summary>
	public class MemberList : List<MemberInfo>
	{
		public MemberInfo Find(string _player_id)
		{
			// Matches by player ID, skipping null entries, and returns null when nobody matches.
			return Find((x)=>{ return ( x != null && x.PlayerID == _player_id ); });
		}

		/// <summary>
		/// Returns -1 when the ID is absent, as List.FindIndex does.
		/// </summary>
		public int FindIndex(string _player_id)
		{
			return FindIndex((x)=>{ return ( x != null && x.PlayerID == _player_id ); });
		}

		/// <summary>
		/// Returns the first entry whose IsPlayer is true, or null.
		/// </summary>
		public MemberInfo FindPlayer()
		{
			foreach(var item in this)
			{
				if(item.IsPlayer)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Ignores null and any player ID already listed; otherwise it takes a reference before
		/// storing the member.
		/// </summary>
		public new void Add(MemberInfo _info)
		{
			if(_info == null) return;
			if(Find(_info.PlayerID) == null)
			{
				_info.IncBattleCount();
				base.Add(_info);
			}
		}

		/// <summary>
		/// Takes a reference for each non-null item, then appends every item without checking for
		/// IDs already present.
		/// </summary>
		public new void AddRange(IEnumerable<MemberInfo> _collection)
		{
			foreach(var item in _collection)
			{
				if(item != null)
				{
					item.IncBattleCount();
				}
			}
			base.AddRange(_collection);
		}

		/// <summary>
		/// Looks up by ID but removes the given instance. Returns false, without touching counts,
		/// when the ID is not listed.
		/// </summary>
		public new bool Remove(MemberInfo _info)
		{
			if(Find(_info.PlayerID) != null)
			{
				_info.DecBattleCount();
				return base.Remove(_info);
			}
			return false;
		}

		/// <summary>
		/// Releases one reference per member before emptying the list.
		/// </summary>
		public new void Clear()
		{
			foreach(var item in this)
			{
				item.DecBattleCount();
			}
			base.Clear();
		}
	}

	/// <summary>
	/// Fixed set of phases numbered from one. Find works by phase number, not by position.
	/// </summary>
	public class PhaseList : List<PhaseInfo>
	{
		/// <summary>
		/// Example: a count of 8 creates phases 1 through 8 in order, so index i holds phase i+1.
		/// </summary>
		public PhaseList(int _phase_num) : base(_phase_num)
		{
			for(int i = 0;i < _phase_num;i++)
			{
				Add(new PhaseInfo(i+1));
			}
		}

		public PhaseInfo Find(int _phase_no)
		{
			return Find((x)=>{ return ( x != null && x.PhaseNo == _phase_no ); });
		}
		/// <summary>
		/// Add, AddRange and Remove by number do nothing, or return false, when the phase number is
		/// not in the list.
		/// </summary>
		public void Add(int _phase_no,MemberInfo _member_info)
		{
			var info = Find(_phase_no);
			if(info == null) return;
			info.Add(_member_info);
		}

		public void AddRange(int _phase_no,IEnumerable<MemberInfo> _collection)
		{
			var info = Find(_phase_no);
			if(info == null) return;
			info.AddRange(_collection);
		}

		public bool Remove(int _phase_no,MemberInfo _member_info)
		{
			var info = Find(_phase_no);
			if(info == null) return false;
			return info.Remove(_member_info);
		}

		/// <summary>
		/// Empties every phase but keeps the PhaseInfo entries, so lookups by phase number still
		/// succeed afterwards.
		/// </summary>
		public new void Clear()
		{
			foreach(var item in this)
			{
				item.Clear();
			}
		}

		/// <summary>
		/// Sum of members across all phases, players included. A result of 24 means each of the
		/// eight phases holds three.
		/// </summary>
		public int GetMemberCount()
		{
			int num = 0;
			foreach(var item in this)
			{
				num += item.MemberNum;
			}
			return num;
		}
	}

	/// <summary>
	/// Pairs one conveyor row with the character it shows. m_node is null while the row is scrolled
	/// out of view.
	/// </summary>
	public class MemberNodeInfo
	{
		public MemberNode m_node = null;
		public CharaInfo m_chara_info = null;

		public string PlayerID { get {
			return ( m_chara_info != null ) ? m_chara_info.m_player_id : null;
		} }
	}

	/// <summary>
	/// A cloned deck row and the one-based phase it displays.
	/// </summary>
	public class EditDeckInfo
	{
		public EditDeckNode m_node = null;
		public int m_phase_no;
	}

	public enum AutoType {
		Friend,
		Npc,
		BattleMember,
	}

	public enum State {
		None,
		Top,
		ItemList,
		EditDeck,
		MemberSelect,
		Webview,
		StartCheck,
	}

	private FieldGroundBossProperty main;
	/// <summary>
	/// Runs every coroutine of this menu. It is stepped once per frame in Update.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	/// <summary>
	/// Set at the end of InitMenu; button clicks are ignored until then.
	/// </summary>
	private bool m_is_init = false;
	private Param m_param;
	private GameObject m_chara_light;

	private State m_state = State.None;
	/// <summary>
	/// Screen left by the last change. Init handlers read it to tell which screen they were entered
	/// from.
	/// </summary>
	private State m_prev_state = State.None;
	/// <summary>
	/// Target screen while a change is running, read by end handlers to decide what to hide. It is
	/// None outside a change.
	/// </summary>
	private State m_next_state = State.None;
	private GameChara m_chara = null;
	private bool m_is_chara_loading = false;
	private bool m_is_playing = false;
	private bool m_is_show = false;
	private bool m_is_animating = false;
	/// <summary>
	/// True while ChangeState runs; it blocks clicks and per-screen updates.
	/// </summary>
	private bool m_is_moving_state = false;
	/// <summary>
	/// Set once the deck is filled, either from saved data or by the automatic pass in InitTop.
	/// </summary>
	private bool m_is_deck_init = false;
	/// <summary>
	/// Friends and NPCs returned by get_friends. They mark friend rows and decide the member type
	/// sent in BattlePrepare.
	/// </summary>
	private List<CharaInfo> m_friend_chara_list = new List<CharaInfo>();
	private List<CharaInfo> m_other_chara_list = new List<CharaInfo>();
	/// <summary>
	/// Members saved from the last setup, from battle_members. m_prev_member_seq_list holds
	/// per-phase indexes into this list.
	/// </summary>
	private List<CharaInfo> m_prev_member_list = new List<CharaInfo>();
	private List<int[]> m_prev_member_seq_list = new List<int[]>();
	/// <summary>
	/// Rows shown in Friend and Npc modes. GetCharaInfo and GetStatus search these two lists, then
	/// the player.
	/// </summary>
	private List<CharaInfo> m_friend_menu_list = new List<CharaInfo>();
	private List<CharaInfo> m_npc_menu_list = new List<CharaInfo>();
	private static Shader m_shader = null;
	/// <summary>
	/// Static so that MemberInfo and the static helpers can reach it. It is created in Awake and
	/// cleared in OnDestroy.
	/// </summary>
	private static CharaCaptureList m_capture_list = null;
	private MenuItemList m_menu_item_list;

	private PhaseList m_phase_list = null;
	private MemberList m_battle_member_list = null;
	/// <summary>
	/// When the member screen was entered from Top, edits go to the temporary copy that btn_y02
	/// commits later; otherwise they go to the real list.
	/// </summary>
	private MemberList BattleMemberList { get { return ( m_prev_state == State.Top ) ? m_temp_member_list : m_battle_member_list; } }
	/// <summary>
	/// The player's own member, added in Setup to the battle list and to every real phase.
	/// </summary>
	private MemberInfo m_player_member_info = null;

	/// <summary>
	/// Scratch copies edited by the member and deck screens, then discarded or committed by the
	/// confirm buttons.
	/// </summary>
	private MemberList m_temp_member_list = null;
	private PhaseList m_temp_phase_list = null;
	/// <summary>
	/// Copy of the phase being edited in Phase mode; btn_y01 writes it back into m_temp_phase_list.
	/// </summary>
	private PhaseInfo m_temp_phase_info = null;

	/// <summary>
	/// Handle of the request currently registered with NetTask.
	/// </summary>
	private int m_net_task_hdl = 0;
	/// <summary>
	/// Error of the current network task. Only the first error from status replies is kept.
	/// </summary>
	private NetErrorCode.ErrorCode m_cur_net_err = NetErrorCode.ErrorCode.is_ok;
	/// <summary>
	/// Pending network work. UpdateNetwork starts the next item only after the previous one has
	/// finished.
	/// </summary>
	private Queue<NetType> m_net_task = new Queue<NetType>();
	private NetType m_cur_net_type = NetType.None;
	private MemberSelectMode m_member_select_mode = MemberSelectMode.Friend;
	private MenuCommonConveyorStock<MemberNode> m_member_node_stock = new MenuCommonConveyorStock<MemberNode>();
	/// <summary>
	/// Rows for the current member mode, indexed by conveyor position.
	/// </summary>
	private MemberNodeInfo[] m_member_node_list = null;
	private readonly Vector3 ICON_SIZE_NORMAL = new Vector3(82,82,1);
	private readonly Vector3 ICON_SIZE_SMALL = new Vector3(50,50,1);
	private Stack<State> m_state_stack = new Stack<State>();

	/// <summary>
	/// Player IDs for the next GetCharaStatus or RegistEncounter task. Those tasks empty the list
	/// once their requests are built.
	/// </summary>
	private List<string> m_request_player_id_list = new List<string>();
	private EditDeckInfo[] m_edit_deck_list = null;
	/// <summary>
	/// Phase whose row button was pressed, taken from the temporary deck.
	/// </summary>
	private PhaseInfo m_sel_phase = null;
	private GDSCharaParam.MonsterParam m_monster_info;

	private MenuResult m_result = MenuResult.Cansel;
	/// <summary>
	/// Set by RunBattle and consumed by EndStartCheck, which then runs the battle flow.
	/// </summary>
	bool m_is_press_start = false;
	Net.BattleEncounterStoredAction.ResponseParam_battle_info m_battle_info = null;

	MenuWebViewScript m_web_view;

	MemberNode m_player_member_node;
	/// <summary>
	/// Per-phase config for this boss. Each data_list entry holds the runes that make a member a
	/// best match for that phase.
	/// </summary>
	private GDSGrandBossConfig.Phase m_phase;

	/// <summary>
	/// BGM that was playing before the menu opened. It is paused on entry, then resumed in
	/// HideCoroutine or stopped when the battle starts.
	/// </summary>
	SoundData m_old_bgm = null;
	SoundData m_bgm = null;
	SoundSet m_bgm_sound_set = null;

	public bool IsPlaying { get { return m_is_playing; } }
	public MenuResult Result { get { return m_result; } }
	public Net.BattleEncounterStoredAction.ResponseParam_battle_info BattleInfo { get { return m_battle_info; } }
	public Camera BlurCamera { get{ return main.BlurCamera; } }
	/// <summary>
	/// Field scene root, hidden while the menu is visible and shown again on hide or when the
	/// battle starts.
	/// </summary>
	public GameObject FieldRoot {get; set;}

	/// <summary>
	/// Creates the shared capture list before any member can be added. Also starts loading the item
	/// list resource that InitItemList waits for and finds the shader used for face widgets.
	/// </summary>
	void Awake()
	{
		m_capture_list = new CharaCaptureList();
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.LOADING);

		MenuResourceManager.LoadResource("ItemList");

		m_shader = Shader.Find("Unlit/Transparent Colored");
	}

	/// <summary>
	/// Clears every list first, so each member releases its capture reference before the capture
	/// list itself is cleared. Then unloads sound, textures and the item list resource, and pops
	/// the banner text pushed in Awake.
	/// </summary>
	void OnDestroy()
	{
		if(m_phase_list != null)
		{
			m_phase_list.Clear();
			m_phase_list = null;
		}
		if(m_temp_phase_list != null)
		{
			m_temp_phase_list.Clear();
			m_temp_phase_list = null;
		}
		if(m_sel_phase != null)
		{
			m_sel_phase.Clear();
			m_sel_phase = null;
		}
		if(m_battle_member_list != null)
		{
			m_battle_member_list.Clear();
			m_battle_member_list = null;
		}
		if(m_temp_member_list != null)
		{
			m_temp_member_list.Clear();
			m_temp_member_list = null;
		}
		if(m_capture_list != null)
		{
			m_capture_list.Clear();
			m_capture_list = null;
		}

		if(m_bgm_sound_set != null)
		{
			SoundManager.UnloadSoundSet(m_bgm_sound_set);
			m_bgm_sound_set = null;
		}

		m_shader = null;
		TextureUIHelper.UnloadRequestTextureAll();

		MenuResourceManager.RemoveResource("ItemList");

		NoticeBanner.PopBaseText();
	}

	// Use this for initialization
	void Start () {

		// Writes the stamina cost into the battle start label.
		var btn_start_text = GameDataManager.SystemText.SearchTextString("fgb_btn_btl_start");
		main.LabelTopButtonBattleStart.text = btn_start_text.Replace("<FGB_STAMINA>",DELTA_STAMINA.ToString());

		// Builds one deck row per phase from the template, stacked 96 units apart downward. Each
		// row is named by its zero-based index in two digits (00 to 07), and btn_select adds one
		// to that name to get the phase number.
		m_edit_deck_list = new EditDeckInfo[PHASE_MAX];
		for(int i = 0 ;i < m_edit_deck_list.Length;i++)
		{
			var phase_no = i + 1;
			var node = EditDeckNode.Clone(main.EditDeckNodeTemplate);
			node.Parent.name = i.ToString("d2");
			node.Parent.transform.parent = main.EditDeckNodeTemplate.Parent.transform.parent;
			node.Parent.transform.localPosition = main.EditDeckNodeTemplate.Parent.transform.localPosition;
			node.Parent.transform.localPosition += new Vector3(0,-96.0f * i);
			// The last phase row puts the phase text and variant 1 of the number text into swapped
			// labels. The other rows fill their phase number into variant 0.
			if(phase_no == PHASE_MAX)
			{
				node.LabelPhase.text = GameDataManager.SystemText.SearchTextString("fgb_deck_phase_no",1);
				node.LabelPhaseNo.text = GameDataManager.SystemText.SearchTextString("fgb_deck_phase");
			}
			else
			{
				node.LabelPhase.text = GameDataManager.SystemText.SearchTextString("fgb_deck_phase");
				node.LabelPhaseNo.text = GameDataManager.SystemText.SearchTextString("fgb_deck_phase_no",0).Replace("<FGB_PHASE_NO>",phase_no.ToString());
			}
			m_edit_deck_list[i] = new EditDeckInfo();
			m_edit_deck_list[i].m_node = node;
			m_edit_deck_list[i].m_phase_no = phase_no;
		}
	}
	
	// Update is called once per frame
	void Update () {

		// Order per frame: coroutines advance first; then a finished network task is handled or
		// the next one started; then the model and camera update; then the current screen updates.
		m_coroutiner.MoveNext();

		UpdateNetwork();
		UpdateChara();
		UpdateState();
	}

	/// <summary>
	/// Routes every button by object name. Clicks are ignored while animating, changing screens,
	/// waiting on the network, or before InitMenu finishes.
	/// </summary>
	void OnButtonClick(GameObject _obj)
	{
		if( m_is_animating || m_is_moving_state || !IsNetworkDone() || !m_is_init ) return;

		Debug.Log("Click => "+_obj.name);

		switch(_obj.name)
		{
			case "BackButton":
				// Back on the top screen closes the menu; on any other screen it returns to the
				// previous screen on the stack.
				if(m_state == State.Top)
				{
					Hide();
				}
				else {
					PopState();
				}
				break;

			case "btn_btl_start":
				PushState(State.StartCheck);
				break;
			case "btn_deck":
				PushState(State.EditDeck);
				break;
			case "btn_member_sel":
				PushState(State.MemberSelect);
				break;
			case "btn_itm_list":
				PushState(State.ItemList);
				break;

			case "btn_all_auto":
				if(m_state == State.EditDeck)
				{
					RunAutoAll(m_temp_phase_list,m_battle_member_list);
				}
				break;

			// Confirms the dialog. In Phase mode it copies the edited phase into the temporary
			// deck; the real deck changes only on btn_deck_ok. On the start check it flags the
			// start, and the pop that follows runs the battle flow.
			case "btn_y01":
				if(m_state == State.MemberSelect)
				{
					if(m_member_select_mode == MemberSelectMode.Phase)
					{
						var phase_info = m_temp_phase_list.Find(m_temp_phase_info.PhaseNo);
						phase_info.Clear();
						phase_info.AddRange(m_temp_phase_info.ToArray());
					}
				}
				else if(m_state == State.StartCheck)
				{
					RunBattle();
				}
				PopState();
				break;

			case "btn_n01":
				PopState();
				break;

			// Commits member edits made from Top: the battle list takes the temporary list's
			// contents, and any member dropped from it is removed from every phase. Example: if
			// the phases held A, B and C and the new list keeps A and C, B leaves every phase it
			// was in.
			case "btn_y02":
				if(m_state == State.MemberSelect && m_member_select_mode != MemberSelectMode.Phase)
				{
					m_battle_member_list.Clear();
					m_battle_member_list.AddRange(m_temp_member_list);
					List<string> id_list = new List<string>();
					foreach(var phase_info in m_phase_list)
					{
						for(int i = 0;i < phase_info.MemberNum;i++)
						{
							var mem_info = phase_info.GetMember(i);
							if( !id_list.Exists(x=>(x == mem_info.PlayerID)) )
							{
								id_list.Add(mem_info.PlayerID);
							}
						}
					}
					foreach(var mem_info in m_battle_member_list)
					{
						if( id_list.Exists(x=>(x == mem_info.PlayerID)) )
						{
							id_list.Remove(mem_info.PlayerID);
						}
					}
					foreach(var phase_info in m_phase_list)
					{
						foreach(var id in id_list)
						{
							var mem_info = phase_info.Find(id);
							if(mem_info != null)
							{
								phase_info.Remove(mem_info);
							}
						}
					}
				}
				PopState();
				break;

			// Switches between the friend and non-friend lists.
			case "btn_n02":
				if(m_state == State.MemberSelect)
				{
					if(m_member_select_mode == MemberSelectMode.Friend)
					{
						ChangeMemberList(MemberSelectMode.Npc);
					}
					else if(m_member_select_mode == MemberSelectMode.Npc)
					{
						ChangeMemberList(MemberSelectMode.Friend);
					}
				}
				break;

			case "btn_auto0":
				if(m_state == State.MemberSelect) 
				{
					if(m_member_select_mode != MemberSelectMode.Phase)
					{
						RunAutoMemberSelect();
					}
					else {
						RunAutoPhaseMemberSelect();
					}
				}
				break;

			// Row buttons sit under a row named by its two-digit index, so the parent name parses
			// to the row's position in m_member_node_list.
			case "btn_apply":
				if(m_state == State.MemberSelect)
				{
					if(m_member_select_mode != MemberSelectMode.Phase)
					{
						AddMember(int.Parse(_obj.transform.parent.name));
					}
					else {
						AddPhaseMember(int.Parse(_obj.transform.parent.name));
					}
				}
				break;

			case "btn_cansel":
				if(m_state == State.MemberSelect)
				{
					if(m_member_select_mode != MemberSelectMode.Phase)
					{
						RemoveMember(int.Parse(_obj.transform.parent.name));
					}
					else {
						RemovePhaseMember(int.Parse(_obj.transform.parent.name));
					}
				}
				break;

			case "btn_status":
				if(m_state == State.MemberSelect)
				{
					// The player's own row is named btn_player in InitMemberSelect and has no
					// index.
					if(_obj.transform.parent.name == "btn_player")
					{
						RunCheckPlayerStatus();
					}
					else {
						RunCheckStatus(int.Parse(_obj.transform.parent.name));
					}
				}
				break;

			// Replaces the real deck with the edited one. Clear keeps the phase entries, so
			// AddRange by number still finds them.
			case "btn_deck_ok":
				m_phase_list.Clear();
				foreach(var item in m_temp_phase_list)
				{
					m_phase_list.AddRange(item.PhaseNo,item.ToArray());
				}
				PopState();
				break;

			case "btn_select":
			case "btn_select2":
				// The button's grandparent is the deck row named by its zero-based index, so
				// adding one gives the phase number.
				m_sel_phase = m_temp_phase_list.Find(int.Parse(_obj.transform.parent.parent.name)+1);
				PushState(State.MemberSelect);
				break;

			case "help_graboss":
				if(m_state == State.Top)
				{
					PushState(State.Webview);
				}
				break;
		}
	}

	//---------------------------------------------------------------------------
	// Public
	//---------------------------------------------------------------------------

	public void Play(Param _param)
	{
		// Entry point: stores the encounter and starts InitMenu on this component's runner.
		// IsPlaying stays true until the menu hides or the battle starts.
		m_is_playing = true;
		m_param = _param;
		m_coroutiner.Start(InitMenu());
	}

	//---------------------------------------------------------------------------
	// Private
	//---------------------------------------------------------------------------

	IEnumerator InitMenu()
	{
		// Setup runs first so that the lists, the player member and the state stack exist before
		// any network reply arrives.
		Setup();

		var monster_info = GameDataManager.CharaParam.SearchMonsterParam(m_param.m_param_id);
		var chara_info = GameDataManager.CharaConfig.SearchMonsterBase(monster_info.base_id);

		var monster_icon_path = "Menu/EnemyIcon/"+chara_info.model_data_name+".png";
		var monster_icon_request_id = AssetLoader.LoadRequest(monster_icon_path,null,AssetLoader.COMMON_PRIORITY);
		var help_icon_request_id = AssetLoader.LoadRequest("Menu/Image/Update/help_graboss.png",null,AssetLoader.COMMON_PRIORITY);

		m_bgm_sound_set = SoundManager.LoadSoundSet("BGM6");

		m_friend_menu_list.Clear();
		m_npc_menu_list.Clear();

		// Queues the friend and saved-member fetch. UpdateNetwork sends both requests in one task.
		m_net_task.Enqueue(NetType.GetMember);

		// 元BGM
		int bgm_cd = GameDataManager.SoundData.SearchBGMID("bgm_challenge_graboss");	// BGMID
		m_old_bgm = SoundManager.GetBGM();

		// The old track fades out and the BGM stack is pushed before the boss track starts. If the
		// boss track is already playing, nothing is pushed and m_bgm stays null, so HideCoroutine
		// pops nothing.
		if(m_old_bgm != null && m_old_bgm.GetSoundID() != bgm_cd)	// 違うBGMだったら再生中のBGMを消す
		{
			m_old_bgm.Pause(true,0.5f,0.0f);
			while(m_old_bgm.IsFading())
			{
				yield return null;
			}
			SoundManager.PushBGM(0.0f);
			while(SoundManager.IsPushing())
			{
				yield return null;
			}

			m_bgm = SoundManager.Play(SND_TYP.BGM,m_bgm_sound_set, bgm_cd, 1.0f, 0.0f, 0.0f);
		}

		// Waits for GetMember, so m_friend_chara_list, m_prev_member_list and
		// m_prev_member_seq_list are filled before the menu lists are built.
		while(!IsNetworkDone())
		{
			yield return null;
		}

		while(!AssetLoader.IsDone(monster_icon_request_id))
		{
			yield return null;
		}

		while(!AssetLoader.IsDone(help_icon_request_id))
		{
			yield return null;
		}

		// マイキャラPreキャプチャ追加
		List<GDDCharaStatus> cap_list = new List<GDDCharaStatus>();
		// Saved members arrive with full statuses, so their captures are prepared up front and
		// awaited on the runner.
		foreach(var item in m_prev_member_list)
		{
			cap_list.Add(item.m_status);
		}
		int add_capture_task_id = m_coroutiner.Start(m_capture_list.AddPreCapChara(cap_list.ToArray()));

		while(m_coroutiner.IsExist(add_capture_task_id))
		{
			yield return null;
		}

		// 最近の参戦メンバーより優先してます情報を追加
		foreach(var item in m_friend_chara_list)
		{
			// Menu lists are built in priority order: friends, current party, saved members, then
			// encounter friends. Each step skips IDs already listed, so a character appears only
			// once, in the first list that claims it.
			if(!m_friend_menu_list.Exists((x)=>(x.m_player_id == item.m_player_id)))
			{
				m_friend_menu_list.Add(item);
			}
		}

		// 今使ってるメンバーを追加
		for(int i = 0;i < PlayDataManager.PlayerData.PartyNum;i++)
		{
			// Current party members other than the player go to the non-friend list unless they
			// are already friends.
			var status = PlayDataManager.PlayerData.PartyStatus[i];

			if(!status.IsPlayer &&
				!m_friend_menu_list.Exists((x)=>(x.m_player_id == status.PlayerID)))
			{
				m_npc_menu_list.Add(new CharaInfo(status));
			}
		}

		// 最近の参戦メンバーの今使ってるメンバー以外の
		foreach(var item in m_prev_member_list)
		{
			if(!m_friend_menu_list.Exists((x)=>(x.m_player_id == item.m_player_id)) &&
				!m_npc_menu_list.Exists((x)=>(x.m_player_id == item.m_player_id)))
			{
				m_npc_menu_list.Add(item);
			}
		}

		// エンカウントのフレンドを追加
		var friend_status = m_param.m_friend_status_list;
		for(int i = 0;i < friend_status.Length;i++)
		{
			var status = friend_status[i];
			if(!m_friend_menu_list.Exists((x)=>(x.m_player_id == status.PlayerID)) &&
				!m_npc_menu_list.Exists((x)=>(x.m_player_id == status.PlayerID)))
			{
				m_npc_menu_list.Add(new CharaInfo(status));
			}
		}

		// 前回設定したメンバーを追加
		if(m_prev_member_list.Count > 0)
		{
			// Restores last time's battle members, reusing the menu entries so statuses stay
			// shared. IDs no longer in either menu list are dropped.
			foreach(var item in m_prev_member_list)
			{
				var prev_friend_info = m_friend_menu_list.Find((x)=>(x.m_player_id == item.m_player_id));
				var prev_npc_info = m_npc_menu_list.Find((x)=>(x.m_player_id == item.m_player_id));
				if(prev_friend_info != null)
				{
					m_battle_member_list.Add(new MemberInfo(prev_friend_info));
				}
				else if(prev_npc_info != null)
				{
					m_battle_member_list.Add(new MemberInfo(prev_npc_info));
				}
			}
		}

		// バトルメンバーの並びを設定
		if(m_prev_member_seq_list.Count > 0)
		{
			// Each saved deck entry lists indexes into m_prev_member_list for phase i+1;
			// out-of-range indexes and members that were not restored are skipped. Setup already
			// put the player in every phase, so two restored indexes make a full phase of three.
			for(int i = 0;i < m_prev_member_seq_list.Count;i++)
			{
				var phase = m_phase_list.Find(i+1);
				if(phase == null) continue;
				var indexes = m_prev_member_seq_list[i];
				for(int j = 0;j < indexes.Length;j++)
				{
					var idx = indexes[j];
					if(idx < m_prev_member_list.Count)
					{
						var member_info = m_battle_member_list.Find(m_prev_member_list[idx].m_player_id);
						if(member_info != null)
						{
							phase.Add(member_info);
						}
					}
				}
			}
		}

		// The deck counts as set up only when all eight phases hold three members. Otherwise
		// InitTop fills it automatically once nine members exist.
		bool is_deck_init = true;
		foreach(var phase_info in m_phase_list)
		{
			is_deck_init = is_deck_init && phase_info.MemberNum == BATTLE_COUNT_MAX + 1;
		}
		if(is_deck_init)
		{
			m_is_deck_init = true;
		}
		
		main.TextureEditDeck.mainTexture = AssetLoader.GetAsset<Texture2D>(monster_icon_request_id);
		main.TextureTopBossHelp.mainTexture = AssetLoader.GetAsset<Texture2D>(help_icon_request_id);
		main.TextureTopBossHelpShadow.mainTexture = AssetLoader.GetAsset<Texture2D>(help_icon_request_id);

		AssetLoader.Delete(monster_icon_request_id);
		AssetLoader.Delete(help_icon_request_id);

		// When the network instance is not a release build, the help image and its shadow are
		// hidden.
		if(!libgss.Network.instance.isRelease) {
			main.TextureTopBossHelp.gameObject.SetActive(false);
			main.TextureTopBossHelpShadow.gameObject.SetActive(false);
		}

		UpdateTopText();

		// Half-second pause before the model light and shadow material are set up and the menu
		// fades in.
		float time = 0.5f;
		while(time > 0.0f)
		{
			yield return null;
			time -= Time.deltaTime;
		}

		m_chara_light = Instantiate(CharaManager.GetResMenuLight()) as GameObject;
		Common.Utility.ResetTransform(m_chara_light.transform,main.CharaRoot.transform);

		main.CharaPlane.material = new Material(main.ShadowShader);
		main.CharaPlane.material.SetColor("_ShadowColor", main.ShadowColor);
		
		bool is_wait = true;
		Show(()=>{
			is_wait = false;
		});

		while(is_wait)
		{
			yield return null;
		}

		MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.GRABOSS_PREPARE,0.3f);

		while(MenuTutorial.IsShowingTutorialText())
		{
			yield return null;
		}

		// Clicks are accepted only from this point on.
		m_is_init = true;
	}

	void Setup()
	{
		// Destroys any model left from an earlier Play and recreates every list, so each Play
		// starts from empty data.
		if(m_chara != null) {
			Destroy(m_chara.gameObject);
			m_chara = null;
		}
		m_friend_menu_list = new List<CharaInfo>();
		m_npc_menu_list = new List<CharaInfo>();

		m_prev_member_list = new List<CharaInfo>();
		m_prev_member_seq_list = new List<int[]>();

		m_friend_chara_list = new List<CharaInfo>();
		m_other_chara_list = new List<CharaInfo>();

		TextureUIHelper.SetCacheNum(28);

		m_monster_info = GameDataManager.CharaParam.SearchMonsterParam(m_param.m_param_id);
		var chara_info = GameDataManager.CharaConfig.SearchMonsterBase(m_monster_info.base_id);
		m_phase = GameDataManager.GrandBossConfig.SearchPhase(m_param.m_param_id);

		// Both the real and the temporary deck get all eight phases up front. The player joins the
		// battle list and every real phase, so each real phase starts with one member.
		m_phase_list = new PhaseList(PHASE_MAX);
		m_battle_member_list = new MemberList();
		m_temp_member_list = new MemberList();
		m_temp_phase_list = new PhaseList(PHASE_MAX);

		m_player_member_info = new MemberInfo(new CharaInfo(PlayDataManager.PlayerData.PlayerStatus));
		m_battle_member_list.Add(m_player_member_info);
		for(int i = 0;i < m_phase_list.Count;i++)
		{
			m_phase_list.Add(i+1,m_player_member_info);
		}

		m_is_chara_loading = true;
		// Loads the boss model asynchronously; m_is_chara_loading stays true until the callback
		// places the model under CharaRoot.
		CharaManager.LoadChara(
			chara_info.model_data_name,
			(GameObject obj,bool is_use_ab)=>{ 
			m_chara = obj.GetComponent<GameChara>();
			Common.Utility.ResetTransform(m_chara.transform,main.CharaRoot.transform);
			main.CharaHeight = m_chara.m_charaHeight;
			// For big bosses the model is scaled, and the camera height uses 90% of that scale.
			// Example: a scale of 2 multiplies the height by 1.8.
			if(chara_info.is_big) {
				// 大サイズ
				main.CharaHeight *= m_chara.m_bigMonsterScale * 0.9f;
				m_chara.transform.localScale = Vector3.one * m_chara.m_bigMonsterScale;
			}
			m_is_chara_loading = false;
		});

		main.CommonRoot.SetActive(true);
		main.TopBackRoot.SetActive(true);
		main.TopFrontRoot.SetActive(true);
		main.TopLabelRoot.SetActive(true);

		// Panels start fully transparent; Show fades them in.
		main.PanelTopBack.alpha = 0.0f;
		main.PanelTopLabel.alpha = 0.0f;
		main.PanelTopFront.alpha = 0.0f;

		main.PanelCommonBack.alpha = 0.0f;
		main.PanelCommon.alpha = 0.0f;

		main.CharaCamera.gameObject.SetActive(false);

		main.LabelTopCharaName.text = chara_info.GetName();
		main.LabelTopCharaLv.text = GameDataManager.SystemText.SearchTextString("mysta_cmn_lv")+m_param.m_lv.ToString();

		// Top sits at the bottom of the stack, and PopState falls back to Top when the stack
		// empties.
		m_state = State.Top;
		m_state_stack.Push(State.Top);
	}
	////////////

	void ChangeState(State _state)
	{
		// The flag blocks clicks and screen updates until the coroutine's callback clears it.
		m_is_moving_state = true;
		m_coroutiner.Start(ChangeState(_state,()=>{
			m_is_moving_state = false;
		}));
	}

	void PushState(State _state)
	{
		m_state_stack.Push(_state);
		ChangeState(_state);
	}

	/// <summary>
	/// Pops the current screen and changes to the new top. On an empty stack it falls back to Top.
	/// </summary>
	void PopState()
	{
		if(m_state_stack.Count > 0)
		{
			m_state_stack.Pop();
		}
		if(m_state_stack.Count > 0)
		{
			ChangeState(m_state_stack.Peek());
		}
		else
		{
			ChangeState(State.Top);
		}
	}

	/// <summary>
	/// Sets m_next_state before the old screen's end handler runs, so that handler can keep panels
	/// the next screen shares. Then records the previous and current state before the new screen's
	/// init handler runs, since init reads m_prev_state. Each handler runs on the runner and is
	/// awaited.
	/// </summary>
	IEnumerator ChangeState(State _state,System.Action _dlg)
	{
		m_next_state = _state;
		var enf_end_task = EndState(m_state);
		if(enf_end_task != null)
		{
			var task = m_coroutiner.Start(enf_end_task);
			while(m_coroutiner.IsExist(task))
			{
				yield return null;
			}
		}

		m_prev_state = m_state;
		m_next_state = State.None;
		m_state = _state;

		var init_task = InitState(_state);
		if(init_task != null)
		{
			var task = m_coroutiner.Start(init_task);
			while(m_coroutiner.IsExist(task))
			{
				yield return null;
			}
		}

		if(_dlg != null) _dlg();
	}

	/// <summary>
	/// Returns the init coroutine for a screen, or null for None, in which case nothing is awaited.
	/// </summary>
	IEnumerator InitState(State _state)
	{
		switch(_state)
		{
			case State.Top:
				return InitTop();

			case State.ItemList:
				return InitItemList();

			case State.MemberSelect:
				return InitMemberSelect();

			case State.EditDeck:
				return InitEditDeck();

			case State.StartCheck:
				return InitStartCheck();

			case State.Webview:
				return InitWebview();
		}
		return null;
	}

	IEnumerator EndState(State _state)
	{
		switch(_state)
		{
			case State.Top:
				return EndTop();

			case State.ItemList:
				return EndItemList();

			case State.MemberSelect:
				return EndMemberSelect();

			case State.EditDeck:
				return EndEditDeck();

			case State.StartCheck:
				return EndStartCheck();

			case State.Webview:
				return EndWebview();
		}
		return null;
	}

	/// <summary>
	/// Skipped during a change, so a screen never updates while it is half set up.
	/// </summary>
	void UpdateState()
	{
		if(m_is_moving_state) return;

		switch(m_state)
		{
			case State.Top:
				UpdateTop();
				break;

			case State.ItemList:
				UpdateItemList();
				break;

			case State.MemberSelect:
				UpdateMemberSelect();
				break;

			case State.EditDeck:
				UpdateEditDeck();
				break;

			case State.StartCheck:
				UpdateStartCheck();
				break;
			
			case State.Webview:
				UpdateWebview();
				break;

		}
	}

	/// <summary>
	/// Fades every top and common panel from 0 to 1 over 0.25 s. Only when the fade ends are the
	/// model camera enabled, the field hidden and the callback run.
	/// </summary>
	void Show(System.Action _dlg = null)
	{
		m_is_playing = true;
		m_is_animating = true;

		MenuBoost.PushPreset();

		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p,r)=>{
			float alpha = Mathf.Lerp(0.0f,1.0f,r);
			main.PanelTopBack.alpha = alpha;
			main.PanelTopLabel.alpha = alpha;
			main.PanelTopFront.alpha = alpha;
			main.PanelCommonBack.alpha = alpha;
			main.PanelCommon.alpha = alpha;
		},null,0.25f,0.0f,(p)=>{
			main.CharaCamera.gameObject.SetActive(true);
			Common.Utility.SetActive(FieldRoot,false);
			m_is_animating = false;
			m_is_show = true;
			if(_dlg != null) _dlg();
		}));
	}

	void Hide(System.Action _dlg = null)
	{
		m_is_animating = true;
		m_coroutiner.Start(HideCoroutine(_dlg));
	}

	/// <summary>
	/// Hides the camera, shows the field and pops the boss BGM. Then fades the panels out and
	/// waits, restores the boost preset, waits for the BGM pop to finish and resumes the old BGM.
	/// m_is_playing turns false last, and that is the flag the caller polls.
	/// </summary>
	IEnumerator HideCoroutine(System.Action _dlg = null) {

		main.CharaCamera.gameObject.SetActive(false);
		Common.Utility.SetActive(FieldRoot,true);

		m_is_show = false;

		if(m_bgm != null)
		{
			SoundManager.PopBGM(0.5f,0.0f);
			m_bgm = null;
		}

		int task = m_coroutiner.Start(
			Common.Enumerator.TimeAnimation((p,r)=>{
				float alpha = Mathf.Lerp(1.0f,0.0f,r);
				main.PanelTopBack.alpha = alpha;
				main.PanelTopLabel.alpha = alpha;
				main.PanelTopFront.alpha = alpha;
				main.PanelCommonBack.alpha = alpha;
				main.PanelCommon.alpha = alpha;
			},null,0.25f,0.0f)
		);
		while(m_coroutiner.IsExist(task))
		{
			yield return null;
		}

		MenuBoost.PopPreset();

		while(SoundManager.IsPoping())
		{
			yield return null;
		}

		if(m_old_bgm != null)
		{
			m_old_bgm.Pause(false,0.5f,1.0f);
			m_old_bgm = null;
		}

		m_is_playing = false;
		m_is_animating = false;

		if(_dlg != null) _dlg();

	}

	//////////////

	void UpdateChara()
	{
		// The idle clip restarts whenever it stops, but only if the model, its animation and the
		// clip exist.
		bool is_active =
			m_chara != null &&
			m_chara.animation != null &&
			m_chara.animation[CHARA_MOT_STAND] != null;
		if(is_active && !m_chara.animation.IsPlaying(CHARA_MOT_STAND))
		{
			m_chara.animation.Play(CHARA_MOT_STAND);
		}

		// Camera position and target are blended by CharaHeightBase2 / CharaHeight, and
		// Vector3.Lerp clamps the rate to 0..1. Example: a base of 2 and a height of 4 give 0.5,
		// halfway between the two presets; any model no taller than the base uses preset 2.
		float rate = main.CharaHeightBase2 / main.CharaHeight;
		Vector3 camera_pos = Vector3.Lerp(main.CharaCameraPosBase1.localPosition,main.CharaCameraPosBase2.localPosition,rate);
		Vector3 camera_ref = Vector3.Lerp(main.CharaCameraRefBase1.localPosition,main.CharaCameraRefBase2.localPosition,rate);

		main.CharaCameraPos.localPosition = camera_pos;
		main.CharaCameraRef.localPosition = camera_ref;

		// The camera is on only when the model is ready and the menu is shown. Its active flag is
		// set only when that value changes.
		bool is_show2 = is_active && m_is_show;
		if(main.CharaCamera.gameObject.activeSelf != is_show2)
		{
			main.CharaCamera.gameObject.SetActive(is_show2);
		}

		main.CharaCameraPos.LookAt(main.CharaCameraRef);

	}

	////////////

	IEnumerator InitTop()
	{
		main.CharaRoot.SetActive(true);
		main.TopLabelRoot.SetActive(true);
		main.CommonBackButton.SetActive(true);
		main.TopFrontRoot.SetActive(true);

		MenuBoost.SetVisible(true,true);

		// The first return to Top with nine members and no set-up deck fills every phase
		// automatically, once.
		if(!m_is_deck_init && BattleMemberList.Count >= BATTLE_MEMBER_MAX)
		{
			RunAutoAll(m_phase_list,m_battle_member_list);
			m_is_deck_init = true;
		}

		UpdateTopText();

		// One count per tween; the wait ends after all four onFinished callbacks have fired.
		int wait_cnt = 4;
		TweenAlpha.Begin(main.PanelCommon.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelCommonBack2.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelTopFront.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelTopLabel.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };

		while(wait_cnt > 0)
		{
			yield return null;
		}

		MenuTutorial.MESSAGE_TYPE mess_type = MenuTutorial.MESSAGE_TYPE.NONE;

		// Tutorial text follows progress: a full deck of 24 entries takes precedence over a full
		// member list, and otherwise NONE is passed.
		if(m_phase_list.GetMemberCount() >= PHASE_MAX *(BATTLE_COUNT_MAX+1))
		{
			mess_type = MenuTutorial.MESSAGE_TYPE.GRABOSS_POST_DECK;
		}
		else if(m_battle_member_list.Count >= BATTLE_MEMBER_MAX)
		{
			mess_type = MenuTutorial.MESSAGE_TYPE.GRABOSS_POST_MEMBER;
		}

		MenuTutorial.ShowTutorialText(mess_type,0.3f);

		while(MenuTutorial.IsShowingTutorialText())
		{
			yield return null;
		}
		yield break;
	}

	IEnumerator EndTop()
	{
		// The help page overlays Top, so nothing is faded or hidden.
		if(m_next_state == State.Webview) {
			yield break;
		}

		// Two tweens always run. Two more fade out the back and the labels unless the next screen
		// is the start check or the item list, which keep them, and the count rises to four in
		// that case.
		int wait_cnt = 2;
		TweenAlpha.Begin(main.PanelCommon.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		if(m_next_state != State.StartCheck && m_next_state != State.ItemList)
		{
			TweenAlpha.Begin(main.PanelCommonBack2.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
			TweenAlpha.Begin(main.PanelTopLabel.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
			wait_cnt += 2;
		}
		TweenAlpha.Begin(main.PanelTopFront.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };

		while(wait_cnt > 0)
		{
			yield return null;
		}

		// The model and labels stay up for the start check, which is drawn over the top screen.
		if(m_next_state != State.StartCheck && m_next_state != State.Webview)
		{
			main.CharaRoot.SetActive(false);
			main.TopLabelRoot.SetActive(false);
			MenuBoost.SetVisible(false,true);
		}
		main.CommonBackButton.SetActive(false);
		main.TopFrontRoot.SetActive(false);
	}

	void UpdateTop()
	{

	}

	void UpdateTopText()
	{
		string memNum = string.Empty;
		// Below nine members the count is wrapped in the CL01 tag.
		if(m_battle_member_list.Count < BATTLE_MEMBER_MAX)
		{
			main.LabelTopButtonBattleDeck.text = GameDataManager.SystemText.SearchTextString("fgb_btn_btl_deck",0);
			memNum = "<CL01>" + m_battle_member_list.Count + "</C>";
		}
		else
		{
			memNum = m_battle_member_list.Count.ToString();
		}
		
		// The deck button stays disabled and grey until nine members exist.
		if(m_battle_member_list.Count >= BATTLE_MEMBER_MAX)
		{
			main.ButtonTopBattleDeck.collider.enabled = true;
			main.ButtonTopBattleDeck.ShadowBase.color = Color.white;
			main.LabelTopButtonBattleDeck.color = Color.white;
		}
		else
		{
			main.ButtonTopBattleDeck.collider.enabled = false;
			main.ButtonTopBattleDeck.ShadowBase.color = new Color32(128,128,128,255);
			main.LabelTopButtonBattleDeck.color = new Color32(128,128,128,255);
		}

		// The final deck button text and the battle start button both depend on a full deck of 24
		// phase entries; the start button stays grey until then.
		if(m_phase_list.GetMemberCount() >= PHASE_MAX*(BATTLE_COUNT_MAX+1))
		{
			main.LabelTopButtonBattleDeck.text = GameDataManager.SystemText.SearchTextString("fgb_btn_btl_deck",0);
		}
		else {
			main.LabelTopButtonBattleDeck.text = GameDataManager.SystemText.SearchTextString("fgb_btn_btl_deck",1);
		}

		if(m_phase_list.GetMemberCount() >= PHASE_MAX*(BATTLE_COUNT_MAX+1))
		{
			main.ButtonTopBattleStart.collider.enabled = true;
			main.ButtonTopBattleStart.ShadowBase.color = Color.white;
			main.LabelTopButtonBattleStart.color = Color.white;
		}
		else
		{
			main.ButtonTopBattleStart.collider.enabled = false;
			main.ButtonTopBattleStart.ShadowBase.color = new Color32(128,128,128,255);
			main.LabelTopButtonBattleStart.color = new Color32(128,128,128,255);
		}

		// Fills the current and maximum member counts into the member button text, for example 7
		// and 9.
		var member_text = GameDataManager.SystemText.SearchTextString("fgb_btn_btl_mbr");
		member_text = member_text.Replace("<FGB_BTL_NOW>",memNum);
		member_text = member_text.Replace("<FGB_BTL_MAX>",BATTLE_MEMBER_MAX.ToString());
		main.LabelTopButtonBattleMember.text = member_text;

	}

	////////////

	IEnumerator InitItemList()
	{

		// Hides the common UI and waits for the resource requested in Awake. Then creates the list
		// under ItemListRoot and fills it with this encounter's items; its cancel button pops back
		// to the previous screen.
		main.CommonRoot.SetActive(false);

		main.ItemListRoot.SetActive(true);

		while(!MenuResourceManager.IsLoadedResource("ItemList"))
		{
			yield return null;
		}

		m_menu_item_list = MenuResourceManager.CreateGameObject<MenuItemList>("ItemList");
		Common.Utility.ResetTransform(m_menu_item_list.transform,main.ItemListRoot.transform);

		yield return null;
		var enc_data = GameDataManager.EncountConfig.SearchEncountDataFromEnemy(m_param.m_enc_id,m_param.m_param_id,m_param.m_lv);

		m_menu_item_list.TitleText = GameDataManager.SystemText.SearchTextString("fgb_item_list_title");
		m_menu_item_list.CanselText = GameDataManager.SystemText.SearchTextString("sys_back");
		m_menu_item_list.OnCansel = ()=>{
			PopState();
		};
		m_menu_item_list.Setup(MenuItemList.CollectEnemyItem(enc_data));

		yield return null;
		m_menu_item_list.Show(null);
	}

	IEnumerator EndItemList()
	{

		// Waits for the list's own close animation before destroying it.
		while(m_menu_item_list.IsPlaying)
		{
			yield return null;
		}

		if(m_menu_item_list != null)
		{
			Destroy(m_menu_item_list.gameObject);
			m_menu_item_list = null;
		}
		yield return null;

		main.ItemListRoot.SetActive(false);

		main.CommonRoot.SetActive(true);
	}


	void UpdateItemList()
	{

	}
	////////////

	IEnumerator InitMemberSelect()
	{
		// The player's row reads the battle list entry that Setup adds.
		var player_info = m_battle_member_list.FindPlayer();

		main.MemberSelectRoot.SetActive(true);
		main.MemberPlayerNull.SetActive(true);

		// The player's row is built once and reused. Its name routes its status button to
		// RunCheckPlayerStatus.
		if(m_player_member_node == null)
		{
			m_player_member_node = MemberNode.Clone(main.MemberNodeTemplate);
			Common.Utility.ResetTransform(m_player_member_node.Parent.transform,main.MemberPlayerNull.transform);
			m_player_member_node.Parent.name = "btn_player";
			if(player_info != null)
			{
				var pctex = CreateFaceIcon(player_info.PlayerID,m_player_member_node.IconParent,ICON_SIZE_NORMAL);
				if(pctex != null)
				{
					pctex.transform.localPosition = new Vector3(0,0,-5);
				}
			}
		}

		// From Top the screen edits the overall members in Friend mode; from the deck editor it
		// edits one phase. Entering from any other screen leaves the mode as it was.
		if(m_prev_state == State.Top)
		{
			main.CommonBackButton.SetActive(true);
			main.CommonYN02Button.SetActive(true);
			main.LabelMemberFriendList.gameObject.SetActive(true);
			main.MemberStack.transform.localPosition = new Vector3(24,-276f);
			SetPlayerMemberInfo(m_player_member_node,player_info.Chara,null);
			m_member_select_mode = MemberSelectMode.Friend;
		}
		else if(m_prev_state == State.EditDeck)
		{
			main.CommonYN01Button.SetActive(true);
			main.LabelMemberFriendList.gameObject.SetActive(false);
			main.MemberStack.transform.localPosition = new Vector3(24,-260);
			SetPlayerMemberInfo(m_player_member_node,player_info.Chara,m_sel_phase);
			m_member_select_mode = MemberSelectMode.Phase;
		}

		// Conveyor callbacks bind rows to nodes from the stock as rows scroll in and out of view.
		m_member_node_stock.CallbackFuncCreateItem = CreateStockNode;
		m_member_node_stock.CallbackFuncDeleteItem = DeleteStockNode;
		main.MemberSelectConveyor.CallbackFuncAddObject = AddNodeIcon;
		main.MemberSelectConveyor.CallbackFuncRemoveObject = RemoveNodeIcon;
		main.MemberSelectConveyor.CallbackFuncResetObject = ResetNodeIcon;

		main.PanelMemberBack.alpha = 0.0f;
		main.PanelMemberCenter.alpha = 0.0f;
		main.MemberSelectConveyor.PanelAlpha = 0.0f;
		main.PanelMemberFront.alpha = 0.0f;

		// Each mode works on a copy: Friend copies the battle list into the temporary list, and
		// Phase copies the selected phase. The confirm buttons write these copies back.
		if(m_member_select_mode == MemberSelectMode.Friend)
		{
			m_temp_member_list.Clear();
			m_temp_member_list.AddRange(m_battle_member_list);
		}
		else if(m_member_select_mode == MemberSelectMode.Phase)
		{
			m_temp_phase_info = new PhaseInfo(m_sel_phase.PhaseNo);
			m_temp_phase_info.AddRange(m_sel_phase.ToArray());
		}

		ChangeMemberList(m_member_select_mode);

		// Five fades counted down by their callbacks, one of them the conveyor's own alpha.
		int wait_cnt = 5;
		TweenAlpha.Begin(main.PanelCommon.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelMemberBack.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelMemberCenter.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		ConveyorFade(FADE_TIME,1.0f,()=>{ wait_cnt--; });
		TweenAlpha.Begin(main.PanelMemberFront.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };

		while(wait_cnt > 0)
		{
			yield return null;
		}

		MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.GRABOSS_PRE_MEMBER,0.3f);

		while(MenuTutorial.IsShowingTutorialText())
		{
			yield return null;
		}


	}

	IEnumerator EndMemberSelect()
	{

		int wait_cnt = 5;
		TweenAlpha.Begin(main.PanelCommon.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelMemberBack.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelMemberCenter.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		ConveyorFade(FADE_TIME,0.0f,()=>{ wait_cnt--; });
		TweenAlpha.Begin(main.PanelMemberFront.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };

		while(wait_cnt > 0)
		{
			yield return null;
		}

		// Reset unbinds every row before the temporary copies are cleared, and clearing releases
		// their capture references.
		main.MemberSelectConveyor.Reset();
		
		if(m_member_select_mode == MemberSelectMode.Friend || m_member_select_mode == MemberSelectMode.Npc)
		{
			m_temp_member_list.Clear();
		}
		else if(m_member_select_mode == MemberSelectMode.Phase)
		{
			m_temp_phase_info.Clear();
		}

		yield return null;
		main.MemberSelectRoot.SetActive(false);

		// Hides the buttons that the matching init enabled for this mode.
		if(m_member_select_mode == MemberSelectMode.Friend || m_member_select_mode == MemberSelectMode.Npc)
		{
			main.CommonYN02Button.SetActive(false);
			main.CommonBackButton.SetActive(false);
		}
		else if(m_member_select_mode == MemberSelectMode.Phase)
		{
			main.CommonYN01Button.SetActive(false);
			main.MemberPlayerNull.SetActive(false);
		}
	}

	void UpdateMemberSelect()
	{

	}

	void ChangeMemberList(MemberSelectMode _mode)
	{
		m_member_select_mode = _mode;
		UpdateMemberSelectText();

		main.MemberSelectConveyor.Reset();

		// Friend and Npc modes list the menu entries as they are, in their built order.
		if(_mode == MemberSelectMode.Friend)
		{
			var list = new List<MemberNodeInfo>();
			foreach(var item in m_friend_menu_list)
			{
				list.Add(new MemberNodeInfo(){ m_chara_info = item });
			}
			m_member_node_list = list.ToArray();
		}
		else if(_mode == MemberSelectMode.Npc)
		{
			var list = new List<MemberNodeInfo>();
			foreach(var item in m_npc_menu_list)
			{
				list.Add(new MemberNodeInfo(){ m_chara_info = item });
			}
			m_member_node_list = list.ToArray();
		}
		else if(_mode == MemberSelectMode.Phase)
		{
			var list = new List<MemberNodeInfo>();
			foreach(var item in m_battle_member_list)
			{
				if(item.IsPlayer) {
					continue;
				}
				list.Add(new MemberNodeInfo(){ m_chara_info = item.Chara });
			}
			m_member_node_list = list.ToArray();
		}

		// The scroll bar and scroll button show only when there are more than four rows.
		if(m_member_node_list.Length > 4)
		{
			main.MemberSelectConveyor.m_ScrollBar.gameObject.SetActive(true);
			main.MemberSelectConveyor.m_ScrollButton.gameObject.SetActive(true);
		}
		else {
			main.MemberSelectConveyor.m_ScrollBar.gameObject.SetActive(false);
			main.MemberSelectConveyor.m_ScrollButton.gameObject.SetActive(false);
		}

		main.MemberSelectConveyor.ObjectNum = m_member_node_list.Length;
		main.MemberSelectConveyor.ForceUpdate();
	}

	void UpdateMemberSelectText()
	{
		if(m_member_select_mode == MemberSelectMode.Friend)
		{
			main.LabelMemberInfo.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_title",1);
			main.LabelMemberTitle.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_friend_list");
			main.LabelCommonN02Button.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_btn_adv");
			// Counts come from BattleMemberList, so when entered from Top they show the
			// uncommitted copy.
			main.LabelMemberNum.text = BattleMemberList.Count.ToString();
			main.LabelMemberMax.text = "/"+BATTLE_MEMBER_MAX;
		}
		else if(m_member_select_mode == MemberSelectMode.Npc)
		{
			main.LabelMemberInfo.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_title",2);
			main.LabelMemberTitle.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_btn_adv");
			main.LabelCommonN02Button.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_friend_list");
			main.LabelMemberNum.text = BattleMemberList.Count.ToString();
			main.LabelMemberMax.text = "/"+BATTLE_MEMBER_MAX;
		}
		else if(m_member_select_mode == MemberSelectMode.Phase)
		{
			main.LabelMemberInfo.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_title",0).Replace("<FGB_PHASE_NO>",m_temp_phase_info.PhaseNo.ToString());
			main.LabelMemberTitle.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_friend_list");
			main.LabelMemberNum.text = (m_temp_phase_info.MemberNum - 1).ToString();	// -1はプレイヤー分
			// A phase has two slots besides the player, so BATTLE_COUNT_MAX is shown as the
			// maximum.
			main.LabelMemberMax.text = "/"+BATTLE_COUNT_MAX;

		}
	}


	void ConveyorFade(float _time,float _target,System.Action _dlg)
	{
		// Fades from the conveyor's current alpha, so a fade started mid-way continues from its
		// present value.
		float now_val = main.MemberSelectConveyor.PanelAlpha;
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p,r)=>{
			var val = Mathf.Lerp(now_val,_target,r);
			main.MemberSelectConveyor.PanelAlpha = val;
		},null,_time,0.0f,(p)=>{
			if(_dlg != null) _dlg();
		}));
	}

	void CreateStockNode(int _idx,Transform _parent)
	{
		// Makes a spare row for the stock; the index and parent arguments are not used here.
		var item = MemberNode.Clone(main.MemberNodeTemplate);
		item.ButtonApply.CreateShadow();
		item.ButtonCansel.CreateShadow();
		m_member_node_stock.Add(item);
	}

	void DeleteStockNode(MemberNode _data)
	{
		Destroy(_data.Parent);
	}

	void AddNodeIcon(int _idx,Transform _parent)
	{
		// Out-of-range indexes and rows without a character are ignored.
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		if(m_member_node_list[_idx].m_chara_info == null)
		{
			return;
		}

		var chara = m_member_node_list[_idx].m_chara_info;

		// Takes a capture for the row's face before building the icon; RemoveNodeIcon releases it.
		m_capture_list.CreateCapture(chara.m_player_id,GetPartyIndex(chara.m_player_id));

		var node = m_member_node_stock.Alloc(_idx,_parent);

		if(node != null)
		{
			node.Parent.transform.parent = _parent;
			node.Parent.transform.localPosition = main.MemberNodeTemplate.Parent.transform.localPosition;
			// Naming the row by its index lets the apply, cancel and status buttons find their
			// row.
			node.Parent.name = _idx.ToString("d2");

			UIWidget tex = CreateFaceIcon(chara.m_player_id,node.IconParent,ICON_SIZE_NORMAL);
			if(tex != null)
			{
				tex.transform.localPosition = new Vector3(0,0,-5);
			}

			node.LabelName.text = chara.m_name;
			node.LabelJob.text = GDSCharaParam.GetJobName(chara.m_job);
			node.SpriteJob.spriteName = MenuUtil.GetJobSpriteName(chara.m_job);
			node.LabelLevel.text = chara.m_level.ToString();
			node.LabelMessage.text = chara.m_bar_message;

			Common.Utility.SetActive(node.LabelBlock,false);

			// Party slot 0 is left unlabelled. A slot n of 1 or more uses text variant n-1, so
			// slot 2 shows variant 1. Phase mode hides the label.
			var party_idx = GetPartyIndex(chara.m_player_id);
			if(party_idx > 0 &&
				m_member_select_mode != MemberSelectMode.Phase)
			{
				Common.Utility.SetActive(node.LabelParty,true);

				node.LabelParty.text = GameDataManager.SystemText.SearchTextString("fgb_mbr_friend",party_idx-1);
			}
			else {
				Common.Utility.SetActive(node.LabelParty,false);
				node.LabelParty.text = null;
			}

			// The friend icon shows only for characters returned by get_friends.
			if(m_friend_chara_list.Exists((CharaInfo x)=>{ return (x.m_player_id == chara.m_player_id); }))
			{
				Common.Utility.SetActive(node.SpriteFriend,true);
			}
			else
			{
				Common.Utility.SetActive(node.SpriteFriend,false);
			}

			UpdateBattleInOutButton(node,chara.m_player_id);

			Common.Utility.SetActive(node.Parent,true);
		}

		// Stored even when the stock returned null, so the row records that it has no node.
		m_member_node_list[_idx].m_node = node;
	}

	void RemoveNodeIcon(int _idx,Transform _parent)
	{
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		if(m_member_node_list[_idx].m_chara_info == null)
		{
			return;
		}

		m_capture_list.DeleteCapture(m_member_node_list[_idx].m_chara_info.m_player_id);


		if(m_member_node_list[_idx].m_node != null)
		{
			var item = m_member_node_list[_idx].m_node;

			// Destroys the face widget, so the next row that reuses this node builds a fresh one.
			UIWidget tex = item.IconParent.GetComponentInChildren<UIWidget>();
			if(tex != null)
			{
				Destroy(tex.gameObject);
				Destroy(tex);
			}

			Common.Utility.SetActive(item.Parent,false);

			m_member_node_stock.Free(item);

			m_member_node_list[_idx].m_node = null;
		}
	}

	void ResetNodeIcon(int _num)
	{
		m_member_node_stock.Reset();
	}

	void AddMember(int _idx)
	{
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		// Nine is the cap including the player, and an ID already listed is ignored.
		if(BattleMemberList.Count >= BATTLE_MEMBER_MAX)	// 数制限
		{
			return;
		}

		var member_data = m_member_node_list[_idx].m_chara_info;

		if(BattleMemberList.Find(member_data.m_player_id) == null)
		{
			// Adds a new wrapper around the shared CharaInfo, then refreshes only this row's
			// buttons and the count.
			BattleMemberList.Add(new MemberInfo(member_data));
			UpdateBattleInOutButton(m_member_node_list[_idx].m_node,member_data.m_player_id);
			UpdateMemberSelectText();
		}
	}

	void RemoveMember(int _idx)
	{
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		var member_data = m_member_node_list[_idx].m_chara_info;

		// Looks the member up by ID, so the wrapper stored in the list is the one removed.
		var remove_member_info = BattleMemberList.Find(member_data.m_player_id);
		if(remove_member_info != null)
		{
			BattleMemberList.Remove(remove_member_info);
			UpdateBattleInOutButton(m_member_node_list[_idx].m_node,member_data.m_player_id);
			UpdateMemberSelectText();

		}
	}

	void AddPhaseMember(int _idx)
	{
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		// Three entries including the player fill a phase. Only members already in the battle list
		// can be added, so the phase shares their wrappers.
		if(m_temp_phase_info.MemberNum >= (BATTLE_COUNT_MAX+1))	// 数制限
		{
			return;
		}

		var member_data = m_member_node_list[_idx].m_chara_info;
		var member_info = m_battle_member_list.Find(member_data.m_player_id);

		if(member_info != null)
		{
			m_temp_phase_info.Add(member_info);
			UpdateBattleInOutButton(m_member_node_list[_idx].m_node,member_data.m_player_id);
			UpdateMemberSelectText();
		}
	}

	void RemovePhaseMember(int _idx)
	{
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		var member_data = m_member_node_list[_idx].m_chara_info;

		// Finds the wrapper through the battle list, then removes it from the edited phase copy
		// only.
		var remove_member_info = m_battle_member_list.Find(member_data.m_player_id);
		if(remove_member_info != null)
		{
			m_temp_phase_info.Remove(remove_member_info);
			UpdateBattleInOutButton(m_member_node_list[_idx].m_node,member_data.m_player_id);
			UpdateMemberSelectText();
		}
	}

	void RunAutoMemberSelect()
	{
		// Candidates are friends followed by non-friends. Every current member except the player
		// is removed first, so the pick starts from the player alone.
		List<CharaInfo> friend_npc_list = new List<CharaInfo>();

		if(m_friend_menu_list != null && m_friend_menu_list.Count > 0) {
			friend_npc_list.AddRange(m_friend_menu_list);
		}
		if(m_npc_menu_list != null && m_npc_menu_list.Count > 0) {
			friend_npc_list.AddRange(m_npc_menu_list);
		}

		var player_id = PlayDataManager.PlayerData.PlayerStatus.PlayerID;
		// Iterates a snapshot because the list changes inside the loop.
		var arr = BattleMemberList.ToArray();

		foreach(var item in arr)
		{
			if(item.PlayerID != player_id)
			{
				BattleMemberList.Remove(item);
			}
		}

		LotBattleMember(
			m_phase,
			BattleMemberList,
			friend_npc_list.ToArray()
			);

		// Refreshes buttons only for rows currently bound to a node.
		foreach(var item in friend_npc_list)
		{
			foreach(var node_info in m_member_node_list)
			{
				if(item.m_player_id == node_info.PlayerID)
				{
					if(node_info.m_node != null)
					{
						UpdateBattleInOutButton(node_info.m_node,node_info.PlayerID);
					}
					break;
				}
			}
		}
		UpdateMemberSelectText();
	}

	void RunAutoPhaseMemberSelect()
	{
		// Fills the edited phase copy, using the temporary deck's counts for the other phases.
		LotPhaseMember(m_phase,m_temp_phase_list,m_temp_phase_info,m_battle_member_list);

		foreach(var item in m_battle_member_list)
		{
			foreach(var node_info in m_member_node_list)
			{
				if(node_info.PlayerID == item.PlayerID)
				{
					if(node_info.m_node != null)
					{
						UpdateBattleInOutButton(node_info.m_node,item.PlayerID);
					}
					break;
				}
			}
		}
		UpdateMemberSelectText();
	}

	void RunCheckStatus(int _idx)
	{
		if(_idx < 0 || _idx >= m_member_node_list.Length) return;

		var member_data = m_member_node_list[_idx].m_chara_info;

		m_coroutiner.Start(RunStatusCoroutine(member_data.m_player_id));
	}

	void RunCheckPlayerStatus()
	{
		var chara_info = GetCharaInfo(PlayDataManager.PlayerData.PlayerStatus.PlayerID);
		m_coroutiner.Start(RunStatusCoroutine(chara_info.m_player_id));
	}

	IEnumerator RunStatusCoroutine(string _player_id)
	{
		// Blocks clicks while the status is fetched and while the status menu is open.
		m_is_animating = true;
		var status = GetStatus(_player_id);
		// A missing status is fetched once. The menu opens only if the reply filled it; otherwise
		// the coroutine just ends.
		if(status == null)
		{
			m_request_player_id_list.Add(_player_id);
			m_net_task.Enqueue(NetType.GetCharaStatus);
			while(!IsNetworkDone())
			{
				yield return null;
			}

			var chara_info = GetCharaInfo(_player_id);
			if(chara_info != null) {
				status = chara_info.m_status;
			}
		}

		if(status != null)
		{
			var param = new MenuMyChara.MenuParam();
			param.m_chara_status = status;

			bool is_wait = true;
			// Opens the status screen with this status and waits for its close callback.
			MenuBug.RunMainMenu(transform.root,MenuBug.Menu.StatusCheck,()=>{
				is_wait = false;
			},new object[] { param } );

			while(is_wait)
			{
				yield return null;
			}
		}
		m_is_animating = false;
	}

	// 攻略メンバーボタンの表示を変更
	void UpdateBattleInOutButton(MemberNode _node,string _player_id)
	{
		// Outside Phase mode, a listed member shows cancel and the first check mark, and an
		// unlisted one shows apply and no marks. The best mark shows when the runes of any phase
		// match.
		if(m_member_select_mode != MemberSelectMode.Phase)
		{
			var sel_info = BattleMemberList.Find(_player_id);
			if(sel_info != null)
			{
				Common.Utility.SetActive(_node.ButtonCansel,true);
				Common.Utility.SetActive(_node.ButtonApply,false);
				Common.Utility.SetActive(_node.SpriteCheckList[0],true);
			}
			else
			{
				Common.Utility.SetActive(_node.ButtonCansel,false);
				Common.Utility.SetActive(_node.ButtonApply,true);
				foreach(var item in _node.SpriteCheckList)
				{
					Common.Utility.SetActive(item,false);
				}
			}
			var chara_info = GetCharaInfo(_player_id);

			_node.BestParent.SetActive(IsCheckBestAny(m_phase,chara_info));
			Common.Utility.SetActive(_node.PhaseParent,false);
		}
		else
		{
			var sel_info = m_temp_phase_info.Find(_player_id);
			if(sel_info != null)	// フェーズで選択済み
			{
				Common.Utility.SetActive(_node.SpriteCheckList[0],true);
				Common.Utility.SetActive(_node.ButtonApply,false);
				Common.Utility.SetActive(_node.ButtonCansel,true);
			}
			else
			{
				// Counts the member's entries in the other phases of the temporary deck plus the
				// edited copy. Reaching two shows the block label instead of either button.
				int phase_battle_count = GetPhaseBattleCount(_player_id,m_temp_phase_list,m_temp_phase_info);
				if(phase_battle_count > 0)
				{
					if(phase_battle_count >= BATTLE_COUNT_MAX) // 別フェーズで満杯
					{
						Common.Utility.SetActive(_node.ButtonApply,false);
						Common.Utility.SetActive(_node.ButtonCansel,false);
						Common.Utility.SetActive(_node.LabelBlock,true);
					}
					else
					{
						Common.Utility.SetActive(_node.ButtonApply,true);
						Common.Utility.SetActive(_node.ButtonCansel,false);
						Common.Utility.SetActive(_node.LabelBlock,false);
					}
					foreach(var item in _node.SpriteCheckList)
					{
						Common.Utility.SetActive(item,false);
					}
				}
				else
				{
					Common.Utility.SetActive(_node.ButtonApply,true);
					Common.Utility.SetActive(_node.ButtonCansel,false);
					Common.Utility.SetActive(_node.LabelBlock,false);
					foreach(var item in _node.SpriteCheckList)
					{
						Common.Utility.SetActive(item,false);
					}
				}
			}
			// 相性確認
			var chara_info = GetCharaInfo(_player_id);

			_node.BestParent.SetActive(IsCheckBest(m_phase,chara_info,m_temp_phase_info.PhaseNo));
			Common.Utility.SetActive(_node.PhaseParent,true);
			// Collects, in phase order, the phases that hold this member, reading the edited copy
			// for the current phase. Example: a member in phases 3 and 6 while phase 3 is edited
			// shows badges 3 and 6; the loop below shows at most two.
			var num_list = new List<int>(BATTLE_COUNT_MAX);
			for(int i = 0;i < m_temp_phase_list.Count;i++)
			{
				if(m_temp_phase_list[i].PhaseNo == m_temp_phase_info.PhaseNo)
				{
					if( m_temp_phase_info.Find(_player_id) != null )
					{
						num_list.Add(m_temp_phase_info.PhaseNo);
					}
				}
				else
				{
					if( m_temp_phase_list[i].Find(_player_id) != null )
					{
						num_list.Add(m_temp_phase_list[i].PhaseNo);
					}
				}
			}
			for(int i = 0;i < BATTLE_COUNT_MAX;i++)
			{
				if(i < num_list.Count)
				{
					Common.Utility.SetActive(_node.PhaseNumParentList[i],true);
					_node.LabelPhaseNumList[i].text = num_list[i].ToString();
				}
				else
				{
					Common.Utility.SetActive(_node.PhaseNumParentList[i],false);
				}
			}
			
		}
		
	}

	// 各メンバー選択ノード内の設定
	void SetPlayerMemberInfo(MemberNode _node,CharaInfo _chara_info,PhaseInfo _phase_info)
	{
		// The player's row has no apply or cancel buttons and no phase badges. Its best mark
		// checks the given phase, or any phase when none is given.
		_node.LabelName.text = _chara_info.m_name;
		_node.LabelLevel.text = _chara_info.m_level.ToString();
		_node.LabelJob.text = GDSCharaParam.GetJobName(_chara_info.m_job);
		_node.SpriteJob.spriteName = MenuUtil.GetJobSpriteName(_chara_info.m_job);
		_node.LabelMessage.text = _chara_info.m_bar_message;

		Common.Utility.SetActive(_node.SpriteFriend,false);
		Common.Utility.SetActive(_node.ButtonApply,false);
		Common.Utility.SetActive(_node.ButtonCansel,false);
		Common.Utility.SetActive(_node.PhaseParent,false);
		Common.Utility.SetActive(_node.BestParent,
			( _phase_info != null )? IsCheckBest(m_phase,_chara_info,_phase_info.PhaseNo) : IsCheckBestAny(m_phase,_chara_info)
		);
	}

	////////////

	IEnumerator InitEditDeck()
	{
		main.EditDeckRoot.SetActive(true);
		main.CommonBackButton.SetActive(true);

		main.PanelDeckBack.alpha = 0.0f;
		main.PanelDeckFront.alpha = 0.0f;

		// Coming back from member select keeps the edited temporary deck. Entering from anywhere
		// else copies the real deck and reloads the data.
		if(m_prev_state != State.MemberSelect)
		{
			m_temp_phase_list.Clear();
			foreach(var item in m_phase_list)
			{
				m_temp_phase_list.AddRange(item.PhaseNo,item.ToArray());
			}

			var eventId = m_monster_info.id;

			// Phase names come from the boss config by monster ID, one per row, so the list needs
			// at least eight names.
			var names = GameDataManager.GrandBossConfig.SearchGrandBossPhaseName(eventId);

			for(int i = 0; i < m_edit_deck_list.Length ; ++i)
			{
				m_edit_deck_list[i].m_node.LabelAction.text = names[i];
			}

			// Recreates the captures of all battle members so the deck's small face icons can be
			// built.
			foreach(var item in m_battle_member_list)
			{
				var capture =  m_capture_list.Find(item.PlayerID);
				if(capture != null)
				{
					capture.CreateCapture();
				}
			}

			// キャラIDからステータス再検索
			foreach(var item in m_battle_member_list)
			{
				// Statuses are needed for the rune checks. GetCharaStatus then requests only the
				// IDs whose status is still missing.
				if(!item.IsPlayer)
				{
					m_request_player_id_list.Add(item.PlayerID);
				}
			}

			// ネットタスク追加
			m_net_task.Enqueue(NetType.GetCharaStatus);

			while(!IsNetworkDone())
			{
				yield return null;
			}

			// A network error ends the init here, before UpdatePhaseList and the fade-in.
			if(IsNetworkError()) yield break;
		}

		UpdatePhaseList();

		int wait_cnt = 3;
		TweenAlpha.Begin(main.PanelCommon.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelDeckBack.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelDeckFront.gameObject,FADE_TIME,1.0f).onFinished = (UITweener x)=>{ wait_cnt--; };

		while(wait_cnt > 0)
		{
			yield return null;
		}

		MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.GRABOSS_PRE_DECK,0.3f);

		while(MenuTutorial.IsShowingTutorialText())
		{
			yield return null;
		}

		yield break;
	}

	IEnumerator EndEditDeck()
	{

		int wait_cnt = 3;
		TweenAlpha.Begin(main.PanelCommon.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelDeckBack.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };
		TweenAlpha.Begin(main.PanelDeckFront.gameObject,FADE_TIME,0.0f).onFinished = (UITweener x)=>{ wait_cnt--; };

		while(wait_cnt > 0)
		{
			yield return null;
		}

		// Moving into member select keeps the temporary deck and the captures. Leaving for any
		// other screen discards the edits and releases the captures taken in InitEditDeck.
		if(m_next_state != State.MemberSelect)
		{
			m_temp_phase_list.Clear();
	
			// icon消し
			foreach(var item in m_battle_member_list)
			{
				var capture =  m_capture_list.Find(item.PlayerID);
				if(capture != null)
				{
					capture.DeleteCapture();
				}
			}
			yield return null;
		}

		main.EditDeckRoot.SetActive(false);
		main.CommonBackButton.SetActive(false);
	}

	void UpdateEditDeck()
	{

	}

	void UpdatePhaseList()
	{
		foreach(var lot in m_edit_deck_list)
		{
			var item = lot.m_node;
			var phase_no = lot.m_phase_no;
			// Each row reads its phase from the temporary deck by number.
			var info = m_temp_phase_list.Find(phase_no);

			for(int j = 0;j < item.CharaJobInfoList.Length;j++)
			{
				var jobItem = item.CharaJobInfoList[j];
				// Slot j shows member j of the phase. The icon is rebuilt when the slot widget's
				// name no longer equals the member's player ID.
				if(j < info.MemberNum)
				{
					var info_item = info.GetMember(j);
					
					Common.Utility.SetActive(jobItem.Parent,true);

					if(jobItem.FaceIcon == null)
					{
						jobItem.FaceIcon = CreateFaceIcon(info_item.PlayerID,jobItem.FaceParent,ICON_SIZE_SMALL);
						if(jobItem.FaceIcon != null)
						{
							jobItem.FaceIcon.transform.localPosition = new Vector3(0.0f,0.0f,5.0f);
						}
					}
					else if(jobItem.FaceIcon.name != info_item.PlayerID)
					{
						Object.DestroyImmediate(jobItem.FaceIcon.gameObject);
						jobItem.FaceIcon = CreateFaceIcon(info_item.PlayerID,jobItem.FaceParent,ICON_SIZE_SMALL);
						if(jobItem.FaceIcon != null)
						{
							jobItem.FaceIcon.transform.localPosition = new Vector3(0.0f,0.0f,5.0f);
						}
					}

					Common.Utility.SetActive(jobItem.SpriteJob,true);
					jobItem.SpriteJob.spriteName = MenuUtil.GetJobSpriteName(info_item.Chara.m_job);

					Common.Utility.SetActive(jobItem.SpriteJobBg,true);

				}
				else
				{
					// Empty slots lose their icon and job sprites. Their frames stay visible only
					// when the phase holds someone besides the player.
					if(jobItem.FaceIcon != null)
					{
						Object.DestroyImmediate(jobItem.FaceIcon.gameObject);
						jobItem.FaceIcon = null;
					}
					Common.Utility.SetActive(jobItem.SpriteJob,false);
					Common.Utility.SetActive(jobItem.SpriteJobBg,false);
					if(info.MemberNum > 1)
					{
						Common.Utility.SetActive(jobItem.Parent,true);
					}
					else {
						Common.Utility.SetActive(jobItem.Parent,false);
					}
				}
				// The two select buttons alternate on whether the phase has members other than the
				// player; both lead to the member screen.
				if(info.MemberNum > 1)
				{
					Common.Utility.SetActive(item.ButtonSelect,false);
					Common.Utility.SetActive(item.ButtonSelect2,true);
				}
				else {
					Common.Utility.SetActive(item.ButtonSelect,true);
					Common.Utility.SetActive(item.ButtonSelect2,false);
				}
			}

			Common.Utility.SetActive(item.SpriteBest,false);

			// The best mark shows when any member of the phase, the player included, carries one
			// of the phase's runes.
			for(int i = 0;i < info.MemberNum;i++)
			{
				var member = info.GetMember(i);
				if(IsCheckBest(m_phase,member.Chara,info.PhaseNo))
				{
					Common.Utility.SetActive(item.SpriteBest,true);
					break;
				}
			}
		}

		// The OK button is enabled only at 24 entries, three in each of the eight phases.
		if(m_temp_phase_list.GetMemberCount() >= PHASE_MAX * (BATTLE_COUNT_MAX+1))
		{
			main.ButtonEditDeckOk.collider.enabled = true;
			main.ButtonEditDeckOk.ShadowBase.color = Color.white;
		}
		else
		{
			main.ButtonEditDeckOk.collider.enabled = false;
			main.ButtonEditDeckOk.ShadowBase.color = new Color32(128,128,128,255);
		}
	}

	void RunAutoAll(PhaseList _phase_list,MemberList _member_list)
	{
		// Removes every non-player from every phase, then fills the phases whose config has runes
		// before the rest, so rune matches are placed first. Phase i of the list is paired with
		// data_list entry i.
		foreach(var phase_info in _phase_list)
		{
			List<MemberInfo> rm_list = new List<MemberInfo>();
			for(int i = 0;i < phase_info.MemberNum;i++)
			{
				MemberInfo info = phase_info.GetMember(i);
				if(!info.IsPlayer)
				{
					rm_list.Add(info);
				}
			}
			foreach(var item in rm_list)
			{
				phase_info.Remove(item);
			}
		}
		for(int i = 0;i < m_phase.data_list.Length;i++)
		{
			if(m_phase.data_list[i].rune_list != null)
			{
				LotPhaseMember(m_phase,_phase_list,_phase_list[i],_member_list);
			}
		}
		for(int i = 0;i < m_phase.data_list.Length;i++)
		{
			if(m_phase.data_list[i].rune_list == null)
			{
				LotPhaseMember(m_phase,_phase_list,_phase_list[i],_member_list);
			}
		}
		UpdatePhaseList();
	}

	IEnumerator InitStartCheck()
	{

		// The yes/no button is hidden while animation 0 plays and shown again when it completes.
		main.StartCheckRoot.SetActive(true);
		main.CommonYN01Button.SetActive(false);

		bool is_wait = true;
		main.CommonAnimeStartCheck.PlayListIndex = 0;
		main.CommonAnimeStartCheck.OnCompeteFunc = ()=>{ is_wait = false; };
		main.CommonAnimeStartCheck.RefreshTween();
		while(is_wait)
		{
			yield return null;
		}
		main.CommonYN01Button.SetActive(true);

		main.PanelCommon.alpha = 1.0f;
	}

	IEnumerator EndStartCheck()
	{
		main.CommonYN01Button.SetActive(false);
		
		bool is_wait = true;
		main.CommonAnimeStartCheck.PlayListIndex = 1;
		main.CommonAnimeStartCheck.OnCompeteFunc = ()=>{ is_wait = false; };
		main.CommonAnimeStartCheck.RefreshTween();
		while(is_wait)
		{
			yield return null;
		}

		main.StartCheckRoot.SetActive(false);

		// When the start was confirmed, the whole battle flow runs inside this end handler, so the
		// screen change waits until that flow finishes or stops on an error.
		if(m_is_press_start)
		{
			m_is_press_start = false;
			// ネットの問い合わせして遷移
			int task = m_coroutiner.Start(RunBattleCoroutine());
			while(m_coroutiner.IsExist(task))
			{
				yield return null;
			}
		}
	}

	void UpdateStartCheck()
	{
	
	}

	void RunBattle()
	{
		// Requires eight phases and exactly nine members; otherwise the press does nothing.
		if(m_phase_list.Count != PHASE_MAX) return;
		if(m_battle_member_list.Count != BATTLE_MEMBER_MAX) return;

		// Stamina is only checked here; it is spent later, after BattlePrepare succeeds.
		if(!PlayDataManager.PlayerData.IsUsageStamina(DELTA_STAMINA, false))
		{
			GameManager.ShowErrorMessage(
				GameDataManager.SystemText.SearchTextString("stamina_less_message_into_grand_boss"),
				null
			);
			return;
		}

		m_is_press_start = true;
	}

	IEnumerator RunBattleCoroutine()
	{
		// Refreshes the statuses of every non-player member, since saving the party needs them.
		foreach(var item in m_battle_member_list)
		{
			if(item.IsPlayer) continue;
			m_request_player_id_list.Add(item.PlayerID);
		}

		m_net_task.Enqueue(NetType.GetCharaStatus);

		while(!IsNetworkDone())
		{
			yield return null;
		}

		// Any network error stops the flow here. m_result stays Cansel and IsPlaying stays true.
		if(IsNetworkError()) yield break;

		// クライアント上位でメンバー保存
		PlayDataManager.PlayerData.SetupGrandBossPartyStatus(PHASE_MAX,PHASE_MAX);

		{
			// Non-players fill party slots 0 to 7 in battle list order, with the player skipped.
			int battle_idx = 0;
			for(int i = 0;i < m_battle_member_list.Count;i++)
			{
				if(m_battle_member_list[i].IsPlayer) continue;	// 自分は設定済み
				PlayDataManager.PlayerData.SetGrandBossPartyStatus((uint)battle_idx++,m_battle_member_list[i].Chara.m_status);
			}
		}

		// The table holds positions in the member list, and subtracting one turns them into the
		// party slots filled above, given the player at position 0 where Setup adds it. An empty
		// table slot stays 0 and becomes -1.
		var index2_table = GetPhaseSeqIndexList(m_phase_list,m_battle_member_list);
		for(int i = 0;i < PHASE_MAX;i++)
		{
			PlayDataManager.PlayerData.SetGrandBossPartysPhaseIndex(
				(uint)i,
				(uint)(index2_table[i,0] - 1),
				(uint)(index2_table[i,1] - 1)
			);
		}

		// The server receives the same deck that was just saved locally.
		m_net_task.Enqueue(NetType.BattlePrepare);

		while(!IsNetworkDone())
		{
			yield return null;
		}

		if(IsNetworkError()) yield break;

		// Stamina is deducted only once the server has accepted the prepare call.
		PlayDataManager.PlayerData.UseStamina(DELTA_STAMINA, false);

		// 戦闘情報取得
		{
			// Fetches battle info for this encounter. The info callback stores it for BattleInfo,
			// and the finish callback ends the wait; an error code stops the flow.
			bool is_enc_wait = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;

			uint chapterCd = GDSEncountConfig.GetEncountLocationID(m_param.m_enc_id);

			m_coroutiner.Start(MenuGameDataUtil.RequestEncountInfo(
				(int)chapterCd,
				-1,
				-1,
				(int)m_param.m_obj_id,
				Net.ApiCommonData.EncountEventType.GrandBoss,
				_dlg_info => {
					m_battle_info = _dlg_info;
				},(_is_success,_err_code) => {
					is_enc_wait = false;
					error_code = _err_code;
				},
				false
			));

			while(is_enc_wait)
			{
				yield return null;
			}

			if(error_code != NetErrorCode.ErrorCode.is_ok) {
				yield break;
			}

		}

		// encounter.registの呼び出し
		{
			// Queues one encounter registration for each non-player member. The flow continues
			// without waiting for it, while UpdateNetwork keeps working through the queue.
			foreach(var item in m_battle_member_list)
			{
				if(item.IsPlayer) continue;
				m_request_player_id_list.Add(item.PlayerID);
			}

			m_net_task.Enqueue(NetType.RegistEncounter);
		}

		yield return null;

		// Pops the boss BGM and waits for it, stops the old track outright and shows the field.
		// Only then does IsPlaying turn false, with Result set to Battle.
		if(m_bgm != null)
		{
			SoundManager.PopBGM(0.5f,0.0f);
			while(SoundManager.IsPoping())
			{
				yield return null;
			}
			m_bgm = null;
		}

		if(m_old_bgm != null)
		{
			m_old_bgm.Stop(0.0f);
			m_old_bgm = null;
		}

		Common.Utility.SetActive(FieldRoot,true);

		m_is_playing = false;
		m_result = MenuResult.Battle;

		yield return null;
	}

	IEnumerator InitWebview()
	{
		// Loads the page resource, creates the page and drops the resource reference. Closing the
		// page destroys it and pops back to the previous screen.
		MenuResourceManager.LoadResource("WebView");

		while(!MenuResourceManager.IsLoadedResource("WebView"))
		{
			yield return null;
		}

		m_web_view = MenuResourceManager.CreateGameObject<MenuWebViewScript>("WebView");
		MenuResourceManager.RemoveResource("WebView");

		m_web_view.Open(MenuWebViewScript.Type.Graboss,()=>{
			if(m_web_view != null)
			{
				Destroy(m_web_view.gameObject);
				m_web_view = null;
			}
			PopState();
		});

	}

	IEnumerator EndWebview()
	{
		yield break;
	}

	void UpdateWebview()
	{

	}

	/////////

	//---------------------------------------------------------------------------
	// ネットワーク
	//---------------------------------------------------------------------------

	void UpdateNetwork()
	{
		// Works in two steps. While a task is registered, it waits for completion, reads
		// BattlePrepare's error code, unregisters the task and clears the current type. Otherwise
		// it dequeues the next type, builds its requests and registers them.
		if(m_cur_net_type != NetType.None) {
			if(NetTask.IsDone(m_net_task_hdl)) {
				Net.ActionResult action_result = NetTask.GetResult(m_net_task_hdl);
				switch(m_cur_net_type) {
					case NetType.GetMember:
						break;

					case NetType.GetCharaStatus:
						// Get_player_dataで受け取り
						break;

					case NetType.BattlePrepare:
						var prepare_item = Net.ActionApi.GrandBossStored_battle_prepareResponse(action_result);
						m_cur_net_err = prepare_item.error_code;
						break;

					case NetType.RegistEncounter:
						break;
				}
				NetTask.Unregist(m_net_task_hdl);
				m_cur_net_type = NetType.None;
			}
		}
		else
		{
			if(m_net_task.Count > 0) {
				m_cur_net_type = m_net_task.Dequeue();

				Net.ActionTask task = new Net.ActionTask();
				switch(m_cur_net_type) {
					case NetType.GetMember:
						// Both result lists are cleared before the fetch, so a repeated fetch
						// replaces entries instead of adding more.
						m_friend_chara_list.Clear();
						m_prev_member_list.Clear();

						{
							var prm = new Net.FriendStoredAction.RequestParam_get_friends();
							// NPCs are requested too; OnReciveFriendList adds them to the friend
							// list.
							prm.with_npc = true;
							task.Add(
								Net.ActionApi.FriendStored_get_friends(prm),
								OnReciveFriendList
							);
						}

						{
							var param = new Net.GrandBossStoredAction.RequestParam_battle_members();
							task.Add(
								Net.ActionApi.GrandBossStored_battle_members(param),
								OnReciveBattleMembers
							);
						}

						break;

					case NetType.GetCharaStatus:
						{
							// Sends one get_player_data request per ID that still has no status,
							// each tagged with its ID for the reply handler.
							foreach(var player_id in m_request_player_id_list)
							{
								var status = GetStatus(player_id);
								if(status == null)
								{
									// マイキャラ情報がないので取ってくる
									var param = GetCharaStatusRequest(player_id);

									task.Add(
										Net.ActionApi.GetData_get_player_data(param),
										OnReciveCharaStatus,player_id
										);
								}
							}
							m_request_player_id_list.Clear();
						}

						break;

					case NetType.BattlePrepare:
						{
							var param = new Net.GrandBossStoredAction.RequestParam_battle_prepare();
							param.boss_id = m_param.m_boss_cd;

							// One member entry per saved party status. IDs in the friend list are
							// typed friend, IDs in the current party world_shuffle, and any other
							// ID fellow.
							param.members = new Net.ApiCommonData.GrandBossMemberInfo[PlayDataManager.PlayerData.BtlGrandBossPartyStatus.Length];
							for(int i = 0;i < param.members.Length;i++)
							{
								var status = PlayDataManager.PlayerData.BtlGrandBossPartyStatus[i];
								param.members[i] = new Net.ApiCommonData.GrandBossMemberInfo();
								param.members[i].player_id = status.PlayerID;
								if(m_friend_chara_list.Exists(x=>(x.m_player_id == status.PlayerID)))
								{
									param.members[i].type = Net.ApiCommonData.GrandBossMemberType.friend;
								}
								else if(GetPartyIndex(status.PlayerID) >= 0)
								{
									param.members[i].type = Net.ApiCommonData.GrandBossMemberType.world_shuffle;
								}
								else
								{
									param.members[i].type = Net.ApiCommonData.GrandBossMemberType.fellow;
								}
							}

							// Deck indexes use the same minus-one conversion as the local save.
							param.deck = new Net.GrandBossStoredAction.PhaseMember[PHASE_MAX];
							var index2_table = GetPhaseSeqIndexList(m_phase_list,m_battle_member_list);
							for(int i = 0;i < PHASE_MAX;i++)
							{
								param.deck[i] = new Net.GrandBossStoredAction.PhaseMember();
								param.deck[i].index = new int[]{
									index2_table[i,0] - 1,
									index2_table[i,1] - 1
								};
							}

							task.Add(
								Net.ActionApi.GrandBossStored_battle_prepare(param),
								null
							);

						}
						break;

					case NetType.RegistEncounter:
						{
							foreach(var player_id in m_request_player_id_list)
							{
								var status = GetStatus(player_id);
								if(status != null && (status.PartyCharaType == GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER || status.PartyCharaType == GDDCharaStatus.PARTY_CHARA_TYPE.EVENT_NPC))
								{
									// 自分キャラか事件NPCならリクエストしない
									continue;
								}

								var param =  new Net.FriendStoredAction.RequestParam_encount_to_other();
								param.player_id = player_id;
								task.Add(
									Net.ActionApi.FriendStored_encount_to_other(param),
									null
									);
							}
						}
						m_request_player_id_list.Clear();
						break;
				}
				// A task with no requests, for example when every status is already known, ends at
				// once with no error.
				if(task.TaskListNum > 0) {
					m_cur_net_err = NetErrorCode.ErrorCode.is_ok;
					m_net_task_hdl = NetTask.Regist(task);
				}
				else
				{
					m_cur_net_err = NetErrorCode.ErrorCode.is_ok;
					m_cur_net_type = NetType.None;
				}
			}
		}
	}

	bool IsNetworkDone()
	{
		// Done only when nothing is running and nothing is queued, so a waiter also waits for
		// tasks queued after its own.
		return ( m_cur_net_type == NetType.None ) && ( m_net_task.Count == 0 );
	}

	bool IsNetworkError()
	{
		return ( m_cur_net_err != NetErrorCode.ErrorCode.is_ok );
	}

	void OnReciveCharaStatus(Net.ActionResult _result,object _param)
	{
		var item = Net.ActionApi.GetData_get_player_dataResponse(_result);
		if(item.is_ok && item.error_code == NetErrorCode.ErrorCode.is_ok)
		{
			string player_id = (string)_param;

			// Characters on the General job get no status.
			if(item.game_data.content.job == Net.ApiCommonData.JobType.General)
			{
				return;
			}
			// Equipment is indexed by job minus one. Each equipped ID is replaced by the full item
			// found in the owner's pouch.
			Net.ApiCommonData.EquipmentInfo info = item.game_data.equipment[(int)(item.game_data.content.job-1)];
			if(info.equip_list != null &&
				info.equip_list.Length > 0)
			{
				var num = info.equip_list.Length;
				for(int i = 0;i < num;i++)
				{
					if(!string.IsNullOrEmpty(info.equip_list[i].id))
					{
						info.equip_list[i] = SearchEquip(info.equip_list[i].id,ref item.game_data.common_item);
					}
				}
			}

			var chara_status = new GDDCharaStatus();
			chara_status.SetByNetInfo(
				player_id,
				item.game_data.content,
				info,
				item.game_data.gender,
				item.game_data.avatar_info,
				ref item.game_data.job_status,
				ref item,
				(int)item.game_data.vehicle,
				item.game_data.bar_message,
				true
			);
			// Attaches the status to the matching menu or player entry, where GetStatus then finds
			// it. IDs not found there are dropped.
			CharaInfo chara_info = GetCharaInfo(player_id);
			if(chara_info != null) {
				chara_info.m_status = chara_status;
			}
		}
		else
		{
			// Keeps only the first error of the batch.
			if(m_cur_net_err == NetErrorCode.ErrorCode.is_ok)
			{
				m_cur_net_err = item.error_code;
			}
		}
	}

	void OnReciveFriendList(Net.ActionResult _result,object _param)
	{
		var result = Net.ActionApi.FriendStored_get_friendsResponse(_result);
		
		if(result.is_ok)
		{
			// NPCs are added before friends, each ID once, and entries without an ID are skipped.
			// A failed reply leaves the list empty.
			if(result.npc_info != null)
			{
				foreach(var npc in result.npc_info)
				{
					if(string.IsNullOrEmpty(npc.player_id)) {
						continue;
					}

					GDDCharaStatus status = PlayDataManager.PlayerData.CreateCharaStatus();
					status.SetByNetInfo(npc,true);
					if(!m_friend_chara_list.Exists(x=>(x.m_player_id == npc.player_id))) {
						m_friend_chara_list.Add(new CharaInfo(status));
					}
				}
			}

			if(result.friend_info != null)
			{
				foreach(var info in result.friend_info)
				{
					if(string.IsNullOrEmpty(info.player_id)) {
						continue;
					}

					if(!m_friend_chara_list.Exists(x=>(x.m_player_id==info.player_id))) {
						m_friend_chara_list.Add(new CharaInfo(info));
					}
				}
			}
		}

	}

	void OnReciveBattleMembers(Net.ActionResult _result,object _param)
	{
		var result = Net.ActionApi.GrandBossStored_battle_membersResponse(_result);

		if(result.is_ok)
		{
			if(result.members != null)
			{
				foreach(var info in result.members)
				{
					if(string.IsNullOrEmpty(info.player_id)) {
						continue;
					}

					// Saved members come with full statuses; the deck indexes refer to this list's
					// order.
					GDDCharaStatus status = PlayDataManager.PlayerData.CreateCharaStatus();
					status.SetByNetInfo(info,true);
					m_prev_member_list.Add(new CharaInfo(status));
				}

				if(result.deck != null)
				{
					foreach(var item in result.deck)
					{
						m_prev_member_seq_list.Add(item.index);
					}
				}
			}
		}
	}

	static Net.ApiCommonData.EquipItem SearchEquip(string _srv_id,ref Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name.CommonItemInfo _item_info)
	{
		// Returns the first pouch item with the given server ID, or an empty item when none
		// matches.
		Net.ApiCommonData.EquipItem item;
		item = new Net.ApiCommonData.EquipItem();

		if(_item_info.pouch.equip != null &&
			_item_info.pouch.equip.Length > 0)
		{
			foreach(var eitem in _item_info.pouch.equip)
			{
				if(eitem.id == _srv_id)
				{
					item.equip_cd = eitem.equip_id;
					item.plus = eitem.plus;
					item.effects = eitem.effects;
					item.player = eitem.player;
					break;
				}
			}
		}
		return item;
	}

	Net.GetDataAction.RequestParam_get_player_data GetCharaStatusRequest(string _player_id)
	{
		var prm = new Net.GetDataAction.RequestParam_get_player_data();
		prm.player_id = _player_id;

		// Requests the data groups that OnReciveCharaStatus reads: content, job, avatar, card
		// status, skills and equipment.
		prm.game_data_type_list = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType[] 
		{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.avatar_information,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.card_status,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_skill,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.equipment
		};
		return prm;
	}

	/////////////

	CharaInfo GetCharaInfo(string _player_id)
	{
		// Lookup order is friends, then non-friends, then the player. Anyone else gets null, for
		// example a saved member who is in no menu list.
		CharaInfo chara = null;

		// フレンド
		chara = m_friend_menu_list.Find((x)=>(x.m_player_id == _player_id));
		if(chara != null)
		{
			return chara;
		}

		// フレンド以外
		chara = m_npc_menu_list.Find((x)=>(x.m_player_id == _player_id));
		if(chara != null)
		{
			return chara;
		}

		if(m_player_member_info.PlayerID == _player_id)
		{
			return m_player_member_info.Chara;
		}

		return null;
	}

	GDDCharaStatus GetStatus(string _player_id)
	{
		// Same order as GetCharaInfo, but an entry found without a status is passed over in favour
		// of the next list.
		CharaInfo chara = null;

		// フレンド
		chara = m_friend_menu_list.Find((x)=>(x.m_player_id == _player_id));
		if(chara != null && chara.m_status != null)
		{
			return chara.m_status;
		}

		// フレンド以外
		chara = m_npc_menu_list.Find((x)=>(x.m_player_id == _player_id));
		if(chara != null && chara.m_status != null)
		{
			return chara.m_status;
		}

		if(m_player_member_info.PlayerID == _player_id &&
			m_player_member_info.Chara.m_status != null)
		{
			return m_player_member_info.Chara.m_status;
		}

		return null;
	}




	static bool IsCheckBest(GDSGrandBossConfig.Phase _phase_config,CharaInfo _chara_info,int _phase)
	{
		// Needs a status. Phase numbers are one-based, so phase 3 reads data_list[2]. Returns true
		// when any rune of that phase equals any skill or ability slot value.
		if(_chara_info == null || _chara_info.m_status == null) return false;
		var data = _phase_config.data_list[_phase-1];
		if(data == null || data.rune_list == null) return false;

		foreach(var o1 in data.rune_list) {
			foreach(var o2 in _chara_info.m_status.SkillSlot) {
				if(o1 == o2) {
					return true;
				}
			}
			foreach(var o2 in _chara_info.m_status.AbilitySlot) {
				if(o1 == o2) {
					return true;
				}
			}
		}

		return false;

	}

	bool IsCheckBestAny(GDSGrandBossConfig.Phase _phase_config,CharaInfo _chara_info)
	{
		// True when any phase in the config matches, checked phase by phase through IsCheckBest.
		if(_chara_info == null || _chara_info.m_status == null) return false;

		foreach(var o1 in m_phase.data_list)
		{
			if(IsCheckBest(_phase_config,_chara_info,o1.phase))
			{
				return true;
			}
		}

		return false;
	}

	static int GetPartyIndex(string _player_id)
	{
		// Returns the first party slot holding the ID, or -1.
		for(int i = 0;i < PlayDataManager.PlayerData.PartyNum;i++)
		{
			if(PlayDataManager.PlayerData.PartyStatus[i].PlayerID == _player_id)
			{
				return i;
			}
		}
		return -1;
	}

	static int GetPhaseBattleCount(string _player_id,PhaseList _phase_list,PhaseInfo _cur_phase_info)
	{
		// Adds the count in the edited phase to the counts in every other phase of the list; the
		// list's own phase with the same number is skipped, so the edited copy takes its place.
		// Example: a member in phase 2 of the copy and in phase 5 of the list gives 2.
		int battle_count = _cur_phase_info.GetBattleCount(_player_id);
		foreach(var item in _phase_list)
		{
			if(item.PhaseNo != _cur_phase_info.PhaseNo)
			{
				battle_count += item.GetBattleCount(_player_id);
			}
		}
		return battle_count;
	}


	static UIWidget CreateFaceIcon(string _player_id,GameObject _parent,Vector3 _size)
	{
		// Recreates the capture when nothing references it, then builds a widget of the given
		// size. Returns null when the player has no capture entry.
		var capture_data = m_capture_list.Find(_player_id);
		if(capture_data != null && !capture_data.IsExistRef)
		{
			capture_data.CreateCapture();
		}
		return (capture_data != null) ? capture_data.CreateWidget(_parent,_size,m_shader) : null;
	}

	static void LotBattleMember(GDSGrandBossConfig.Phase _phase_config,MemberList _member_list,CharaInfo[] _chara_list)
	{
		// Fills the member list up to nine from the candidates in two passes: rune matches first,
		// then highest level.
		List<CharaInfo> chara_list = new List<CharaInfo>(_chara_list);

		List<GDSGrandBossConfig.Phase.Data> data_list = new List<GDSGrandBossConfig.Phase.Data>();
		// Each rune of a phase adds that phase twice to the draw list, so a phase with two runes
		// adds four entries; the list is then shuffled.
		foreach(var phase_data in _phase_config.data_list)
		{
			if(phase_data.rune_list != null)
			{
				foreach(var rune in phase_data.rune_list)
				{
					for(int i = 0;i < 2;i++)
					{
						data_list.Add(phase_data);
					}
				}
			}
		}

		data_list = new List<GDSGrandBossConfig.Phase.Data>(Common.Utility.LotShaffleArray(data_list,Random.seed));

		List<CharaInfo> rm_list = new List<CharaInfo>();
		// Candidates matching the runes of any phase, each taken once, sorted by level with the
		// highest first.
		foreach(var phase_data in _phase_config.data_list)
		{
			foreach(var chara_info in chara_list)
			{
				if(IsCheckBest(_phase_config,chara_info,phase_data.phase))
				{
					if(!rm_list.Exists(x=>(x == chara_info)))
					{
						rm_list.Add(chara_info);
					}
				}
			}
		}

		rm_list.Sort((CharaInfo x,CharaInfo y)=>{ return y.m_level - x.m_level; });
		var rm_array = rm_list.ToArray();

		// Each round takes the first shuffled entry that some matching, not yet chosen candidate
		// fits, picks the highest-level such candidate, and removes both from their lists. The
		// loop ends at nine members, when no entries remain or when nothing matches.
		while(_member_list.Count < BATTLE_MEMBER_MAX)
		{
			if(data_list.Count <= 0) break;

			bool is_find = false;
			foreach(var data in data_list)
			{
				bool is_lot_next = false;
				foreach(var info in rm_list)
				{
					if( IsCheckBest(_phase_config,info,data.phase) &&
						_member_list.Find(info.m_player_id) == null )
					{
						data_list.Remove(data);
						rm_list.Remove(info);
						_member_list.Add(new MemberInfo(info));
						is_find = true;
						is_lot_next = true;
						break;
					}
				}
				if(is_lot_next) break;
			}

			if(!is_find) break;

		}

		// Remaining places go to all candidates by level, highest first, skipping those already
		// chosen.
		List<CharaInfo> sort_list = new List<CharaInfo>(_chara_list);
		sort_list.Sort((CharaInfo x,CharaInfo y) => { return y.m_level - x.m_level; });

		foreach(var info in sort_list)
		{
			if(_member_list.Count >= BATTLE_MEMBER_MAX) break;

			if(_member_list.Find(info.m_player_id) == null)
			{
				_member_list.Add(new MemberInfo(info));
			}
		}

	}

	static void LotPhaseMember(GDSGrandBossConfig.Phase _phase_config,PhaseList _phase_list,PhaseInfo _phase_info,MemberList _member_list)
	{
		// Config entry for this phase; a null entry leaves the phase untouched.
		var phase_data = _phase_config.data_list[_phase_info.PhaseNo - 1];
		if(phase_data == null) return;

		// First pass: collects members that match this phase's runes, are not in it, and have zero
		// or one entries elsewhere. It shuffles them and adds until the phase holds three.
		if(_phase_info.MemberNum < (BATTLE_COUNT_MAX+1))
		{
			var tag_list = new List<MemberInfo>();

			for(int i = 0;i < BATTLE_COUNT_MAX;i++)
			{
				var cnd_list = new List<MemberInfo>(_member_list.Count);
				foreach(var item in _member_list)
				{
					// 未取得フェーズが少ない順でソート
					if( GetPhaseBattleCount(item.PlayerID,_phase_list,_phase_info) == i &&
						_phase_info.Find(item.PlayerID) == null &&
						IsCheckBest(_phase_config,item.Chara,_phase_info.PhaseNo) )
					{
						tag_list.Add(item);
					}
				}
			}

			var shaff_list = Common.Utility.LotShaffleArray(tag_list,Random.seed);

			foreach(var item in shaff_list)
			{
				if(_phase_info.MemberNum >= (BATTLE_COUNT_MAX+1)) break;
				_phase_info.Add(item);
			}
		}

		// Second pass: for a count of 0 and then 1, it walks all members in random order and adds
		// those with that count, so members in no other phase are chosen first. Members already in
		// two other phases are never added.
		if(_phase_info.MemberNum < (BATTLE_COUNT_MAX+1))
		{
			for(int i = 0;i < BATTLE_COUNT_MAX;i++)
			{
				var check_table_list = new List<int>(_member_list.Count);
				for(int j = 0;j < _member_list.Count;j++)
				{
					check_table_list.Add(j);
				}

				var shaff_member_list = new List<MemberInfo>(_member_list.Count);
				while(check_table_list.Count > 0)
				{
					// Draws a random remaining index each time, which yields a random order of the
					// whole list.
					var check_idx = check_table_list[Random.Range(0,check_table_list.Count)];
					shaff_member_list.Add(_member_list[check_idx]);
					check_table_list.Remove(check_idx);
				}

				foreach(var item in shaff_member_list)
				{
					if(_phase_info.MemberNum >= (BATTLE_COUNT_MAX+1))
					{
						break;
					}
					if( GetPhaseBattleCount(item.PlayerID,_phase_list,_phase_info) == i &&
						_phase_info.Find(item.PlayerID) == null)
					{
						_phase_info.Add(item);
					}
				}
			}
		}
	}

	static int[,] GetPhaseSeqIndexList(PhaseList _phase_list,MemberList _member_list)
	{
		// One row per phase with two columns: the member-list positions of the phase's first two
		// non-players, in phase order. Columns without a member stay 0.
		var index_table = new int[PHASE_MAX,BATTLE_COUNT_MAX];
		for(int i = 0;i < PHASE_MAX;i++)
		{
			List<int> idx_list = new List<int>();
			foreach(var item in _phase_list[i].ToArray())
			{
				if(item.IsPlayer) continue;
				idx_list.Add(_member_list.FindIndex(item.PlayerID));
			}
			
			if(idx_list.Count > 0)
			{
				index_table[i,0] = idx_list[0];
			}
			if(idx_list.Count > 1)
			{
				index_table[i,1] = idx_list[1];
			}
		}
		return index_table;
	}

}
