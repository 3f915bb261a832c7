/*
 * Builds and filters the quick (reservation) list of story-quest objectives. Setup walks each
 * story quest's phases and merges two sources: the user-defined QuickInfo entries for that quest
 * and the phase purposes flagged is_quick. AddPurpose wraps each one in a Purpose, works out its
 * display type and parameter id, and for crafting goals also queues entries for the crafting item
 * and every material. GetEnablePurpose walks that list against saved quest, inventory and player
 * state and returns either the entries counted as complete or those still in progress. It relies
 * on each quest's entries being adjacent and in phase order, because it keeps per-quest state and
 * quick_id bit flags as it goes.
 */
using System;
using System.Collections.Generic;



// -------------------------------------------------
// クエスト予約情報
// -------------------------------------------------
public class GDSQuestQuickInfo : GDSBase
{
	// -------------------------------------------------
	// struct
	// -------------------------------------------------

	public enum PPS_TYPE
	{
		NONE,
		DUNGEON,
		TOWN,
		SHOP,
		FIELD,
		PRODUCT,
		NUM,
	}


	/// <summary>
	/// One quick-list entry: a quest purpose paired with its owning quest, its phase, and a derived
	/// display type and parameter id. map_id, quest_id and chara_id read straight through to quest
	/// and quest_purpose, so both must be set before those properties are used.
	/// </summary>
	public class Purpose
	{
		public PPS_TYPE							pps_type;

		public GDSQuestConfig.QuestBase			quest;
		public GDSQuestConfig.Purpose			quest_purpose;


		/// <summary>
		/// param_id, phase_id and purpose_index are held in Crypt wrapper types and reached through
		/// the properties below. What param_id means depends on the purpose type, as set in
		/// AddPurpose: an item id, a recipe id, a character id or a rank.
		/// </summary>
		public Crypt.cuint						c_param_id			= new Crypt.cuint(0);
		public Crypt.cushort					c_phase_id			= new Crypt.cushort(0);
		/// <summary>
		/// -1 marks entries that do not come from a phase's own purpose table, such as user-defined
		/// or generated item entries. Phase purposes get their index within the phase.
		/// </summary>
		public Crypt.cint						c_purpose_index		= new Crypt.cint(-1);


		public uint		map_id						{ get { return this.quest_purpose.map_id; } }
		public uint		param_id					{ get { return this.c_param_id.Value; } set { this.c_param_id.Value = value; } }
		public uint		quest_id					{ get { return this.quest.id; } }
		public ushort	phase_id					{ get { return this.c_phase_id.Value; } set { this.c_phase_id.Value = value; } }
		public int		purpose_index				{ get { return this.c_purpose_index.Value; } set { this.c_purpose_index.Value = value; } }
		public uint		chara_id					{ get { return this.quest_purpose.chara_id; } }
	}




	// -------------------------------------------------
	// member variable
	// -------------------------------------------------

	List<Purpose>			m_listPurpose;


	// -------------------------------------------------
	// accessor
	// -------------------------------------------------

	public List<Purpose>	ListPurpose			{ get { return m_listPurpose; } }




	// -------------------------------------------------
	// member function
	// -------------------------------------------------

	public static PPS_TYPE GetTypeFromMapID(uint _map_id)
	{
		// TOWN stays TOWN, DUNGEON and STORY_HAUNT both become DUNGEON, and every other map type
		// falls back to FIELD.
		GDSMapConfig.MAP_TYPE	map_type = GDSMapConfig.GetMapType(_map_id);

		PPS_TYPE	type = PPS_TYPE.FIELD;
		switch(map_type){
		case GDSMapConfig.MAP_TYPE.TOWN:		type = PPS_TYPE.TOWN;		break;
		case GDSMapConfig.MAP_TYPE.DUNGEON:
		case GDSMapConfig.MAP_TYPE.STORY_HAUNT:	type = PPS_TYPE.DUNGEON;	break;
		}

		return type;
	}



	/// <summary>
	/// Creates a new OBTAIN purpose with two int params (item id, count) and adds it through
	/// AddPurpose under the same quest and phase as _base, with no purpose index and no quick
	/// condition.
	/// </summary>
	private Purpose AddPurposeItem(Purpose _base, uint _item_id, uint _num)
	{
		GDSQuestConfig.Purpose	p = new GDSQuestConfig.Purpose();
		p.type		= GDSQuestConfig.PPS_TYPE.OBTAIN;

		p.SetupParam(2);
		p.SetParamInt(0, (int)_item_id);
		p.SetParamInt(1, (int)_num);

		return AddPurpose(_base.quest, _base.phase_id, p, -1, 0);
	}


	/// <summary>
	/// Wraps one config purpose in a Purpose, appends it to m_listPurpose and returns it. The
	/// display type starts from the purpose's map and is then refined by purpose type. For a
	/// PRODUCT, the side entries are appended before the PRODUCT entry itself, since q is only
	/// added at the end.
	/// </summary>
	private Purpose AddPurpose(GDSQuestConfig.QuestBase _quest, ushort _phase_id, GDSQuestConfig.Purpose _purpose, int _purpose_index, sbyte _quick_cond_id = 0)
	{
		Purpose		q = new Purpose();
		q.quest				= _quest;
		q.phase_id			= _phase_id;
		q.quest_purpose		= _purpose;
		q.purpose_index		= _purpose_index;
		q.pps_type			= GetTypeFromMapID(_purpose.map_id);

		// param setting.
		switch(_purpose.type){
		case GDSQuestConfig.PPS_TYPE.OBTAIN:
			// Obtain goals whose map is a town are shown as shop purchases.
			if(q.pps_type == PPS_TYPE.TOWN){ q.pps_type = PPS_TYPE.SHOP; }
			q.param_id		= _purpose.item_id;
			break;

		case GDSQuestConfig.PPS_TYPE.PRODUCT:
			q.pps_type		= PPS_TYPE.PRODUCT;
			GDSItemConfig			itemcfg  = GameDataManager.ItemConfig;
			uint					recipe_id = GDSItemConfig.GetRecipeID(_purpose.item_id);	// 製品からレシピ取得.
			// A crafting entry's param id is the recipe, not the product item.
			q.param_id		= recipe_id;


			GDSMakeConfig.RecipeInfo	recipe = GameDataManager.MakeConfig.SearchRecipe((int)recipe_id);
			if(recipe != null){
				// 製作アイテム追加.
				PuzzleManager.MakeType		make_type	= recipe.make_condition[0].type;
				// The recipe's first make condition selects the needed item from
				// MenuMake.MAKE_ITEM_ID, which is queued as an obtain goal for one unit.
				uint						make_item_id= MenuMake.MAKE_ITEM_ID[(int)make_type];
				Purpose						p			= AddPurposeItem(q, make_item_id, 1);

				if(p != null){
					// Generated entries are pinned to phase 2 and stay visible up to the crafting
					// goal's own phase through quick_end_phase. For example, a product purpose in
					// phase 5 yields side entries visible from phase 2 to 5. Only shop-type side
					// entries inherit the quick condition.
					p.phase_id		= 2;
					p.quest_purpose.quick_end_phase = _phase_id;
					if(_quick_cond_id != 0){
						if(p.pps_type == PPS_TYPE.SHOP){
							p.quest_purpose.quick_cond_id = _quick_cond_id;
						}
					}
				}

				// 材料アイテム追加.
				for(int i = 0; i < recipe.material_info.Length; i++ ){
					GDSMakeConfig.MaterialInfo	info = recipe.material_info[i];
					p				= AddPurposeItem(q, info.item_id, info.num);

					if(p != null){
						p.phase_id		= 2;
						p.quest_purpose.quick_end_phase = _phase_id;
						if(_quick_cond_id != 0){
							if(p.pps_type == PPS_TYPE.SHOP){
								p.quest_purpose.quick_cond_id = _quick_cond_id;
							}
						}
					}
				}
			}
			break;

		case GDSQuestConfig.PPS_TYPE.REPORT:
			uint			chara_id = _purpose.chara_id;
			// With no explicit character, the quest's REPORTED NPC supplies it, and its id is also
			// written into param slot 1 of the config purpose itself. If that param table is
			// shorter than two, it is regrown with slot 0 preserved.
			if(chara_id == 0){
				// キャラクターIDが無い時は、報告対象から取得.
				GDSQuestConfig.Npc		npc = _quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REPORTED);
				if(npc != null){
					// param not setting always.
					if(_purpose.GetParamNum() < 2){
						int		param_work = _purpose.GetParamInt(0);
						_purpose.SetupParam(2);
						_purpose.SetParamInt(0, param_work);
					}
					_purpose.SetParamInt(1, (int)npc.chara_id);
					chara_id = npc.chara_id;
				}
			}
			q.param_id		= chara_id;
			break;

		default:
			// Every other purpose type stores its rank as the param id.
			q.param_id		= (uint)_purpose.rank;
			break;
		}


		// 追加.
		m_listPurpose.Add(q);
		return q;
	}


	// オブジェクトをwork.
	public void Setup(GDSQuestConfig _quest)
	{
		// Starting capacity of three entries per story quest.
		m_listPurpose = new List<Purpose>((int)_quest.StoryQuestNum * 3);


		GDSQuestConfig.Quest[]		array = _quest.QuestList;
		GDSQuestConfig.QuickInfo[]	bbb = _quest.QuickInfoList;

		for(int j = 0; j < array.Length; j++){
			GDSQuestConfig.Quest	info = array[j];


			// ストーリー以外は省く (試練クエストの種類はこのクエスト種別に無い).
			if(GDSQuestConfig.GetCatergory(info.id) != GDSQuestConfig.CATEGORY.STORY){ continue; }


			// ユーザー指定のクイックリスト取得
			int		bgn_idx = 0;
			int		end_idx = 0;
			if(bbb != null){
				for(int i = 0; i < bbb.Length; i++){
					if(bbb[i].quest_id == info.id){
						if(end_idx == 0){ bgn_idx = i; }
						end_idx++;
					} else if(end_idx > 0){
						// 終了.
						break;
					}
				}
				// Turns the run length into an exclusive end. For quest ids [5, 7, 7, 7, 9] and
				// quest 7, bgn_idx is 1 and the count is 3, so end_idx becomes 4. Only the first
				// contiguous run of matching ids is used.
				if(end_idx > 0){ end_idx += bgn_idx; }
			}

			// Holds the quick_id of the most recently added POPULAR purpose. It is passed as the
			// quick condition for later entries, so generated shop items can be gated on that
			// popularity goal.
			sbyte	purpose_quick_id = 0;	// 対象のIDを探すやつ.

			for(int i = 0; i < info.GetPhaseNum(); i++){
				GDSQuestConfig.Phase		phase = info.GetPhase(i);


				// フェイズによる追加分むわーっとやるーる
				for(int ii = bgn_idx; ii < end_idx; ii++){
					// User entries are taken in phase_id order. Those at or below this phase
					// number are inserted ahead of the phase's own purposes, and bgn_idx moves
					// past each so later phases skip it. The first entry for a later phase stops
					// the scan.
					if(bbb[ii].phase_id <= phase.no){
						Purpose p = AddPurpose(info, (ushort)bbb[ii].phase_id, bbb[ii].purpose, -1, purpose_quick_id);
						if(p != null		&&
						   p.quest_purpose.type == GDSQuestConfig.PPS_TYPE.POPULAR){
							purpose_quick_id = p.quest_purpose.quick_id;
						}
						bgn_idx++;
					} else {
						// 終了.
						break;
					}
				}


				// フェイズ内の定義項目.
				for(int q = 0; q < phase.PurposeCnt; q++){
					GDSQuestConfig.Purpose	pps = phase.GetPurpose(q);
					// Only is_quick purposes are listed. q becomes purpose_index so
					// GetEnablePurpose can read that purpose's clear flag.
					if(!pps.is_quick){ continue; }
					Purpose		p = AddPurpose(info, phase.no, pps, q, purpose_quick_id);
					if(p != null		&&
					   p.quest_purpose.type == GDSQuestConfig.PPS_TYPE.POPULAR){
						purpose_quick_id = p.quest_purpose.quick_id;
					}
				}
			}

			// 残ったユーザー定義項目を最後に追加する
			for(int ii = bgn_idx; ii < end_idx; ii++){
				// User entries for phases beyond every phase of the quest are appended here
				// without a quick condition.
				AddPurpose(info, (ushort)bbb[ii].phase_id, bbb[ii].purpose, -1);
				bgn_idx++;
			}
		}
	}


	// 全消去.
	override public void Clear()
	{
		// The list is left null, so Setup must run again before GetEnablePurpose or ListPurpose is
		// used.
		m_listPurpose.Clear();
		m_listPurpose = null;
	}


	// 予約情報から、指定状態にあるものをリストにする.
	public Purpose[] GetEnablePurpose(bool _is_complete)
	{
		GDDQuestStatus	dat = PlayDataManager.QuestStatus;
		GDSItemConfig	iconf = GameDataManager.ItemConfig;
		GDSMakeConfig	mconf = GameDataManager.MakeConfig;
		GDDInventoryStatus	invent = PlayDataManager.InventoryStatus;


		uint			quest_id = 0;
		bool			is_story_clear = false;	// ストーリークリアフラグ
		bool			is_achieved = false;	// 達成フラグ
		uint			quick_id_bit = 0;
		bool			is_parent = false;	// 子は出さない.

		uint			parent_quest_id = (dat.ActiveStoryParent != null) ? dat.ActiveStoryParent.quest_id : 0;

		List<Purpose>	ret = new List<Purpose>(m_listPurpose.Count);
		GDDQuestStatus.ActiveStatus		active_status = null;

		foreach(Purpose p in m_listPurpose){
			uint		tmp_quest_id = p.quest_id;
			// Entries of one quest are consecutive, so the per-quest state (achieved, cleared,
			// parent flag, quick_id bits) is recomputed only when the quest id changes.
			if(quest_id != tmp_quest_id){
				// クイック判定の準備.
				quest_id = tmp_quest_id;
				is_story_clear = false;
				is_achieved = false;
				is_parent = false;
				quick_id_bit = 0;

				// クエスト情報取得
				active_status = dat.SearchActiveStatus(tmp_quest_id);
				GDDQuestStatus.StoryStatus		story_stat = dat.GetStoryStatus(tmp_quest_id);
				if(story_stat != null){
					// 達成判定.
					is_achieved = story_stat.is_achieved;
					if(!is_achieved){		// まだ判定がされていない場合、判定しちゃう.
						// A story not yet marked achieved counts as achieved when every key
						// purpose of its current phase is clear.
						if(active_status != null){ is_achieved = active_status.IsClearCurKeyPurposeAll; }
					}
				}

				// クリアストーリー.
				if(active_status == null){		// activeになっていない=終了している.
					if(story_stat != null && story_stat.is_cleared){
						is_story_clear = true;
					}
				} else if(active_status == dat.ActiveStoryParent){
					// When this quest is the active parent and a child story is also active, this
					// continue skips the first entry, and is_parent skips the quest's remaining
					// entries.
					if(dat.ActiveStoryChild != null){ is_parent = true; continue; }	// 親 + 子がアクティブの場合のみ、子を省く.
				}
			}

			// 子持ちの場合は子供をスルー.
			if(is_parent){ continue; }



			GDSQuestConfig.Purpose	pps = p.quest_purpose;
			GDSQuestConfig.PPS_TYPE	pps_type = pps.type;


			// クリア済みの場合追加したり追加しなかったり.これは固まりで追加するしかない.
			if(is_story_clear || (is_achieved && pps_type != GDSQuestConfig.PPS_TYPE.REPORT)){
				// フェイズクイックでの果てしない表示を防ぐために、クリア状態の場合はクイック設定だけは入れちゃう.
				if(pps.quick_id != 0){
					// quick_id is a bit position in a 32-bit mask; for example, quick_id 3 sets
					// 0x8.
					quick_id_bit |= (uint)(1 << pps.quick_id);
				}

				if(_is_complete){
					ret.Add(p);
				}

				continue;
			}


			// 進行中でなければ抜ける.
			if(active_status == null){ continue; }




			// マップ判定.
			uint		map_id = pps.map_id;
			if(map_id != 0 && pps_type != GDSQuestConfig.PPS_TYPE.REPORT){
				GDSMapConfig.MapBase	map_base = GameDataManager.MapConfig.SearchMapBase(map_id);
				if(map_base != null){
					// Purposes on a known map that is not open are left out of both lists; maps
					// with no MapBase entry pass.
					if(!map_base.IsOpen()){ continue; }
				}
			}


			// 自分自身の達成状態取得.
			if(pps.is_key){
				// A key purpose is done once the quest has moved past its phase, or is in that
				// phase with its own clear flag set. In complete mode, an unfinished key purpose
				// is dropped.
				if(active_status.phase_no > p.phase_id  ||
				   (active_status.phase_no == p.phase_id && active_status.GetPurposeClear(p.purpose_index))){

					// キー指定の定義項目は、同一クエスト内の定義項目をクリアするまで除外する.
					if(pps.quick_id != 0){
						quick_id_bit |= (uint)(1 << pps.quick_id);
					}

					if(_is_complete){
						ret.Add(p);
					}

					continue;

				} else if(_is_complete){
					// 進行済みではないので、 ユーザーが完了状態に指定している情報は無視しちゃう.

					continue;
				}
			}

			bool		is_fin = false;
			// クリア指定では出さない場合の例外
			//	・REPORT   : 報告完了状態(フェイズが進行した事を検知出来ないので報告しかこれ以上進めない)
			//	・クイック終了指定がある場合:終了フェイズまで到達した場合が対象

			uint		purpose_phase = p.phase_id;
			// end_phase widens the window. A phase-2 purpose with quick_end_phase 4 is evaluated
			// while the quest is in phases 2 to 4.
			uint		end_phase = purpose_phase;
			if(pps.quick_end_phase != 0){
				end_phase = pps.quick_end_phase;
			}
			if(pps_type == GDSQuestConfig.PPS_TYPE.REPORT){
				// REPORT entries appear only once the story is achieved, and then only in the
				// in-progress list. In complete mode they fall through to the checks below.
				if(is_achieved){		// 報告状態.
					if(!_is_complete){
						ret.Add(p);
						continue;
					}
				} else {
					continue;
				}
			} else if(end_phase < active_status.phase_no){
				// 表示対象フェイズから既に進行してい場合は、全部表示しない(クイック終了設定対象)
				if(pps.quick_id != 0){
					// Once the quest has passed the window, the purpose counts as complete and
					// sets its bit.
					quick_id_bit |= (uint)(1 << pps.quick_id);
				}

				if(_is_complete){
					ret.Add(p);
				}

				continue;
			}



			// フェイズの絞込み設定あり.
			if(pps.quick_cond_id != 0 && ((quick_id_bit & (uint)(1 << pps.quick_cond_id)) == 0)){
				// The entry stays hidden until an earlier entry of the same quest has set the
				// matching bit in this pass, so list order decides visibility.
				continue;
			}



			// キー指定の場合は、基本的にステータスを見るだけで良い.
			if(pps.is_key && pps.type != GDSQuestConfig.PPS_TYPE.PRODUCT ){
 				// Key non-PRODUCT purposes reaching this point are unfinished ones in in-progress
 				// mode, listed on quest status alone.
 				is_fin = true;
			} else if(purpose_phase <= active_status.phase_no && end_phase >= active_status.phase_no){
				bool		fin_work = false;

				switch(pps.type){
				case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
				case GDSQuestConfig.PPS_TYPE.HUNT:
					// Hunt goals have no check here and stay unfinished.
					break;
				case GDSQuestConfig.PPS_TYPE.OBTAIN:
				case GDSQuestConfig.PPS_TYPE.PRODUCT:{
					uint		item_id = pps.item_id;
					byte		num = 0;
					// Material counts include higher-quality versions of the item. Other items use
					// the plain count, and both are compared against param_val.
					if(GDSItemConfig.GetCategory(item_id) == GDSItemConfig.CATEGORY.MATERIAL){
						num = (byte)PlayDataManager.InventoryStatus.GetMaterialItemNumContainsUpperQuality(item_id);
					} else {
						num = (byte)PlayDataManager.InventoryStatus.GetItemNum(item_id);
					}

					if(num >= pps.param_val){
						fin_work = true;
					}}break;
				case GDSQuestConfig.PPS_TYPE.PARTY:{
					// Finished when the party size reaches param slot 1.
					fin_work = (PlayDataManager.PlayerData.PartyNum >= pps.GetParamInt(1));
					}break;
				case GDSQuestConfig.PPS_TYPE.POPULAR:{
					// Param slot 0 holds a map id. A nonzero map_base_id replaces it before the
					// popularity lookup, and the level is compared with param slot 1.
					uint		param_id = (uint)pps.GetParamInt(0);	// ここの定義はマップIDになっている
					GDSMapConfig.MapBase	map = GameDataManager.MapConfig.SearchMapBase(param_id);
					if(map != null){
						if(map.map_base_id != 0){
							param_id = map.map_base_id;
						}
					}
					GDDPlayerData.Popular	poplar = PlayDataManager.PlayerData.GetPopular(param_id);
					if(poplar != null){
						fin_work = (poplar.lv >= pps.GetParamInt(1));
					}}break;
				case GDSQuestConfig.PPS_TYPE.QUEST_CLEAR:{
					uint		param_id = pps.param_id;
					GDDQuestStatus.StoryStatus	status = dat.GetStoryStatus(param_id);
					if(status != null){
						if(status.is_cleared){
							fin_work = true;
						}
					}}break;

				case GDSQuestConfig.PPS_TYPE.DGN_CLEAR:
					if(PlayDataManager.DungeonStatus.DungeonStateList.ContainsKey(pps.map_id)){
						DungeonState		state = PlayDataManager.DungeonStatus.DungeonStateList[pps.map_id];
						if(state != null){
							// The rank field serves as the stamina key into the dungeon's rank
							// records. The goal is met once that rank has been cleared once.
							int		stamina = pps.rank;
							DungeonState.Rank	rank = state.SearchRank((byte)stamina);
							if(rank != null && rank.IsClearedOnce){
								fin_work = true;
							}
						}
					}
					break;

				case GDSQuestConfig.PPS_TYPE.USE_DAIMASEKI:{
					byte		param_lv = (byte)pps.rank;
					// Rank 0 accepts any stone level; otherwise the player's StoneLv must equal
					// it.
					if(param_lv == 0 || param_lv == PlayDataManager.PlayerData.StoneLv){
						fin_work = true;
					}}
					break;
				}


				// クエストではない場合はフラグ反映しない。
				if(fin_work && pps.quick_id != 0){
					// Only finished purposes set their bit.
					quick_id_bit |= (uint)(1 << pps.quick_id);
				}


				// The entry is kept when its finished state matches the requested mode.
				if(fin_work == _is_complete){
					is_fin = true;

					// 作成でアイテムが足りないのに、クエストの進行状況が変化した場合は完了にしない
					if(!fin_work && pps.type == GDSQuestConfig.PPS_TYPE.PRODUCT){
						uint					recipe_id = GDSItemConfig.GetRecipeID(pps.item_id);
						GDSMakeConfig.RecipeInfo	recipe = mconf.SearchRecipe((int)recipe_id);
						if(recipe != null){
							PuzzleManager.MakeType		make_type	= recipe.make_condition[0].type;
							uint						make_item_id= MenuMake.MAKE_ITEM_ID[(int)make_type];

							// 家具が無い。
							if(invent.GetItemNum(make_item_id) <= 0){
								is_fin = false;
							} else {
								for(int i = 0; i < recipe.material_info.Length; i++){
									GDSMakeConfig.MaterialInfo	info = recipe.material_info[i];
									if(invent.GetItemNum(info.item_id) < info.num){
										is_fin = false;
										break;
									}
								}
							}
						}
					}
				}
			}


			if(is_fin){
				ret.Add(p);
			}
		}

		return ret.ToArray();
	}
}
