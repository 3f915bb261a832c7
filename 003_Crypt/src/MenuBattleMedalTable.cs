/*
 * Manages the battle screen's grid of touchable command medals: it builds medal objects, lays them
 * out in one or two rows, handles drag, flick and touch input on them, and picks which command
 * each medal shows next. Call InitMedalTable first, then AddMedalInfo for each medal kind, then
 * CreateMedal. m_MedalInfoList is the catalogue of medal kinds, and m_BattleMedalInfoList holds
 * one entry per on-screen slot, with list index equal to slot index. Move callbacks swap entries
 * between slots. Flick, long-touch and double-tap callbacks ask outside delegates whether the
 * command was accepted, and on success RotterlyMedalNext draws a new medal for that slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// バトル画面メダルテーブル.
/// </summary>
public class MenuBattleMedalTable : MonoBehaviour
{
    [SerializeField]
    private UIAtlas m_AtlasBattle;
    [SerializeField]
    private UIFont m_TelopFont;
    [SerializeField]
    private UISprite m_MedalMineSprite;
    [SerializeField]
    private UISprite m_MedalAttentionSprite;
    [SerializeField]
    private GameObject m_AnimeCoolTime;
    
    /// <summary>
    /// One medal kind; is_over_type marks kinds that RotterlyMedalNext shows temporarily while
    /// remembering the slot's previous medal.
    /// </summary>
    public class MedalInfo
    {
        public int medal_no;
        public string parts_name;
        public bool is_over_type;
    }
    
    /// <summary>
    /// バトルメダル情報.
    /// </summary>
    public class BattleMedalInfo
    {
        public MedalInfo info;
        /// <summary>
        /// Medal the slot showed before an over-type medal replaced it; null when nothing is
        /// remembered.
        /// </summary>
        public MedalInfo info_backup;
        public MenuBattleMedal medal;
    }
    
    /// <summary>
    /// Catalogue of medal kinds in the order AddMedalInfo added them; RotterlyMedalNext and
    /// CreateMedal index it by position, not by medal_no.
    /// </summary>
    private List<MedalInfo> m_MedalInfoList;
    /// <summary>
    /// One entry per slot; after a swap the entry at a given index still means the same screen
    /// position.
    /// </summary>
    private List<BattleMedalInfo> m_BattleMedalInfoList;
    private MenuStateCtrl.MenuMask m_DisableCtrlMask;
    /// <summary>
    /// Both values feed GetPosition's layout arithmetic, so changing them moves every medal.
    /// </summary>
    public float MEDAL_SIZE = 116f;        // 1メダルのサイズ
    public float MEDAL_ADJUST_Y = 12f;
    public static int BATTLE_GUI_LAYER = 8;
    public int MedalNum {get;set;}
    /// <summary>
    /// メダル情報を取得します.
    /// </summary>
    /// <returns>メダル情報.</returns>
    public MedalInfo GetMedalInfo(int _index)
    {
        // Returns null before InitMedalTable has run; an index outside the list throws.
        return (m_MedalInfoList != null) ? m_MedalInfoList[_index] : null;
    }
    public BattleMedalInfo GetBattleMedalInfo(int _index)
    {
        return (m_BattleMedalInfoList != null) ? m_BattleMedalInfoList[_index] : null;
    }
    /// <summary>
    /// キーを無効にするマスクの設定.
    /// </summary>
    public MenuStateCtrl.MenuMask DisableCtrlMask
    {
        get{ return m_DisableCtrlMask;}
        set{ m_DisableCtrlMask = value;}
    }
    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
    }
    /// <summary>
    /// 更新処理.
    /// </summary>
    void Update()
    {
        if (m_BattleMedalInfoList == null)
        {
            return;
        }
        // かけら発見状況があれば表示
        for (int i = 0; i < m_BattleMedalInfoList.Count; i++)
        {
            BattleMedalInfo battle_medal_info = m_BattleMedalInfoList[i];
            // Runs every frame, so the telop follows IsSkillMedalAttention and each slot's current
            // parts name without any explicit refresh call.
            if (IsSkillMedalAttention && battle_medal_info.info.parts_name == "cmd_skill")
            {
                battle_medal_info.medal.SetAppearTelop(true);
            }
            else
            {
                battle_medal_info.medal.SetAppearTelop(false);
            }
        }
    }

    public bool IsSkillMedalAttention {get;set;}

    public void InitMedalTable(int _medal_num) {
        // Any existing medals are destroyed before the lists are rebuilt, so the table can be
        // initialised again.
        DestroyMedal();
        MedalNum = _medal_num;
        m_BattleMedalInfoList = new List<BattleMedalInfo>(MedalNum);
        m_MedalInfoList = new List<MedalInfo>();
    }
    public void AddMedalInfo(int _no, string _parts_name, bool _over = false) {
        MedalInfo info = new MedalInfo();
        info.medal_no = _no;
        info.parts_name = _parts_name;
        info.is_over_type = _over;
        m_MedalInfoList.Add(info);
    }

    /// <summary>
    /// メダルを破棄
    /// </summary>
    public void DestroyMedal()
    {
        // After this the slot list is null, and InitMedalTable must run before slots can be used
        // again.
        if (m_BattleMedalInfoList != null)
        {
            for (int i = 0; i < MedalNum; i++) {
                if (m_BattleMedalInfoList[i].medal != null)
                {
                    GameObject.Destroy(m_BattleMedalInfoList[i].medal.gameObject);
                }
            }
            m_BattleMedalInfoList.Clear();
            m_BattleMedalInfoList = null;
        }
    }

    /// <summary>
    /// メダルを生成.
    /// </summary>
    public void CreateMedal() {
        // メダルリストをシャッフルする
        int[] medal_index = new int[] {0,0,0,0,0,3,3,3,1,2};
        // Ten swaps of two random positions; Random.Range with int arguments excludes 10, and a
        // swap of a position with itself leaves the array unchanged.
        for (int i = 0; i < medal_index.Length; i++)
        {
            int rand1 = UnityEngine.Random.Range(0, 10);
            int rand2 = UnityEngine.Random.Range(0, 10);
            int no = medal_index[rand1];
            medal_index[rand1] = medal_index[rand2];
            medal_index[rand2] = no;
        }

        // メダル生成
        for (int i = 0; i < MedalNum; i++)
        {
            int index;
            // With EventSetCommand set, the slot takes a catalogue position from the shuffled
            // array, so MedalNum must not exceed 10 and the catalogue needs at least four entries;
            // otherwise slot i uses catalogue entry i.
            if (EventSetCommand != null)
            {
                index = medal_index[i];
            }
            else
            {
                index = i;
            }
            MedalInfo info = m_MedalInfoList[index];
            GameObject medal_obj = new GameObject();
            medal_obj.name = "medal_" + i.ToString("d");
            medal_obj.layer = BATTLE_GUI_LAYER;
            
            // メダルが表示されているスプライトを
            // MenuBattleGauges内部で取得していますので
            // Prefab化できません.
            Transform medal_tran = medal_obj.transform;
            medal_tran.parent = this.transform;
            // z of -1 places the medal in front of the table itself.
            medal_tran.localPosition = GetPosition(i) + new Vector3(0f, 0f, -1f);
            medal_tran.localScale = Vector3.one;
            
            MenuBattleMedal menu_medal = GameManager.AddComponentNoDuplication<MenuBattleMedal>(medal_obj);
            menu_medal.SetAtlas(m_AtlasBattle);
            menu_medal.SetCurrentParts(info.parts_name);
            menu_medal.SetTelopFont(m_TelopFont);
            menu_medal.SetSprite(m_MedalAttentionSprite);
            menu_medal.CreateMedalSprite();
            menu_medal.SetAppearTelop(false);
            menu_medal.EventMove = EventCallbackMove;
            menu_medal.EventFlick = EventCallbackFlick;
            menu_medal.EventDoubleClick = EventCallbackDoubleClick;
            menu_medal.EventLongTouch = EventCallbackLongTouch;
            // Each new medal starts with a 2-second cool time.
            menu_medal.InitialCoolTime = 2f;
            menu_medal.DisableCtrlMask = DisableCtrlMask;
            menu_medal.AnimeCoolTime = m_AnimeCoolTime;
            
            BoxCollider medal_coli = GameManager.AddComponentNoDuplication<BoxCollider>(medal_obj);
            medal_coli.center = Vector3.zero;
            // The collider matches the medal sprite's size, so the medal's input area covers what
            // is drawn.
            medal_coli.size = menu_medal.GetPartsSize();
            
            BattleMedalInfo battle_medal_info = new BattleMedalInfo();
            battle_medal_info.info = info;
            // A new slot has no remembered medal.
            battle_medal_info.info_backup = null;
            battle_medal_info.medal = menu_medal;
            m_BattleMedalInfoList.Add(battle_medal_info);
        }
    }

    /// <summary>
    /// 現在のメダル表示状況をリセット.
    /// </summary>
    public void ResetMedalPosForChangePanel() {
        for (int i = 0; i < MedalNum; i++)
        {
            if (m_BattleMedalInfoList[i].medal != null)
            {
                m_BattleMedalInfoList[i].medal.ResetDragging();
            }
        }
    }

    private Vector3 GetPosition(int _index) {
        Vector3 ret_pos = new Vector3();
        // With five or fewer medals there is one row, centred by shifting right half a medal per
        // missing slot. For MedalNum 5, x is 88, 204, 320 and so on, and y is -128.
        if (MedalNum <= 5) {
            ret_pos.x = _index * MEDAL_SIZE + 30f + (5-MedalNum+1) * MEDAL_SIZE * 0.5f;
            ret_pos.y = -(MEDAL_ADJUST_Y + MEDAL_SIZE);
        }
        else {
            // Above five, the upper row takes the rounded-up half. For MedalNum 7, half_num is 4:
            // upper x is 146 + 116*i with y -70, and lower slots 4 to 6 have x 204 + 116*(i-4)
            // with y -186. The shorter lower row is therefore offset half a medal to the right.
            int half_num = Mathf.CeilToInt(MedalNum * 0.5f);
            if (_index < half_num) {
                ret_pos.x = _index * MEDAL_SIZE + 30f + (5-half_num+1) * MEDAL_SIZE * 0.5f;
                ret_pos.y = -(MEDAL_ADJUST_Y + MEDAL_SIZE * 0.5f);
            }
            else {
                ret_pos.x = (_index - half_num) * MEDAL_SIZE + 30f + (5-(MedalNum-half_num)+1) * MEDAL_SIZE * 0.5f;
                ret_pos.y = -(MEDAL_SIZE + MEDAL_ADJUST_Y + MEDAL_SIZE * 0.5f);
            }
        }
        return ret_pos;
    }
    
    /// <summary>
    /// 指定したメダルのメダル情報のインデックスを検索する.
    /// </summary>
    public int SearchBattleMedalInfoIndex(MenuBattleMedal _medal)
    {
        // Returns -1 when the medal is not in the first MedalNum slots.
        int ret_index = -1;
        
        for (int i = 0; i < MedalNum; i++)
        {
            BattleMedalInfo info = m_BattleMedalInfoList[i];
            if (info.medal == _medal)
            {
                ret_index = i;
                break;
            }
        }
        return ret_index;
    }

    /// <summary>
    /// 移動イベントのコールバック
    /// </summary>
    private void EventCallbackMove(MenuBattleMedal _medal, MenuBattleMedal.MoveVector _v, bool _is_right)
    {
        BattleMedalInfo cur_info = null;
        int medal_index = SearchBattleMedalInfoIndex(_medal);
        if (medal_index < 0)
        {
            Debug.LogWarning("### 対象のメダル情報が見つかりません！");
            return;
        }
        cur_info = m_BattleMedalInfoList[medal_index];
        for (int i = 0; i < MedalNum; i++)
        {
            BattleMedalInfo info = m_BattleMedalInfoList[i];
            if (info.medal == _medal)
            {
                cur_info = info;
                medal_index = i;
                break;
            }
        }
        
        // For five or fewer medals half_num equals MedalNum, so every slot counts as upper and
        // only Left and Right can act.
        int half_num = (MedalNum > 5) ? Mathf.CeilToInt(MedalNum * 0.5f) : MedalNum;
        bool is_upper = medal_index < half_num;
        // True when the two rows differ in length; for MedalNum 7, 4*2 is not 7.
        bool is_odd_num = !((half_num * 2) == MedalNum);


        if (_v == MenuBattleMedal.MoveVector.Up)
        {
            if (MedalNum > 5 && (!is_upper))
            {
                int dst_index = medal_index - half_num;
                // In an uneven layout each lower medal sits between two upper ones. For MedalNum
                // 7, slot 4 moves up to slot 0, or to slot 1 when _is_right is set.
                if (is_odd_num && _is_right)
                {
                    dst_index++;
                }
                BattleMedalInfo dst_info = m_BattleMedalInfoList[dst_index];
                cur_info.medal.SetNextPos(GetPosition(dst_index));
                dst_info.medal.SetNextPos(GetPosition(medal_index));
                SwapBattleMedalInfo(cur_info, dst_info);
            }
        }
        else if (_v == MenuBattleMedal.MoveVector.Down)
        {
            if (MedalNum > 5 && is_upper)
            {
                int dst_index = medal_index + half_num;
                // The target is clamped into the lower row. For MedalNum 7, slot 3 moving
                // down-right gives 7, which is clamped to 6. Slot 0 moving down-left gives 3,
                // which is clamped to 4.
                if (is_odd_num)
                {
                    if (!_is_right)
                    {
                        dst_index--;
                    }
                    
                    if (dst_index >= MedalNum)
                    {
                        dst_index = MedalNum - 1;
                    }
                    
                    if (dst_index < half_num)
                    {
                        dst_index = half_num;
                    }
                }
                
                BattleMedalInfo dst_info = m_BattleMedalInfoList[dst_index];
                cur_info.medal.SetNextPos(GetPosition(dst_index));
                dst_info.medal.SetNextPos(GetPosition(medal_index));
                SwapBattleMedalInfo(cur_info, dst_info);
            }
        }
        else if (_v == MenuBattleMedal.MoveVector.Left)
        {
            // Left is allowed only when the medal is not already first in its row.
            bool is_move = ((is_upper) ? medal_index : medal_index - half_num) > 0;
            if (is_move)
            {
                int dst_index = medal_index - 1;
                BattleMedalInfo dst_info = m_BattleMedalInfoList[dst_index];
                cur_info.medal.SetNextPos(GetPosition(dst_index));
                dst_info.medal.SetNextPos(GetPosition(medal_index));
                SwapBattleMedalInfo(cur_info, dst_info);
            }
        }
        else if (_v == MenuBattleMedal.MoveVector.Right)
        {
            // Right is allowed only when the medal is not already last in its row: half_num-1 for
            // the upper row and MedalNum-1 for the lower.
            bool is_move = (is_upper) ? (medal_index < (half_num - 1)) : (medal_index < (MedalNum - 1));
            if (is_move)
            {
                int dst_index = medal_index + 1;
                BattleMedalInfo dst_info = m_BattleMedalInfoList[dst_index];
                // Each medal is sent to the other's slot position before the entries are swapped,
                // so each list index keeps matching its screen position.
                cur_info.medal.SetNextPos(GetPosition(dst_index));
                dst_info.medal.SetNextPos(GetPosition(medal_index));
                SwapBattleMedalInfo(cur_info, dst_info);
            }
        }
    }
    
    /// <summary>
    /// Exchanges only info and medal between the two slot entries; each entry keeps its own
    /// info_backup.
    /// </summary>
    private void SwapBattleMedalInfo(BattleMedalInfo _src, BattleMedalInfo _dst)
    {
        BattleMedalInfo tmp_info = new BattleMedalInfo();
        tmp_info.info = _dst.info;
        tmp_info.medal = _dst.medal;
        
        _dst.info = _src.info;
        _dst.medal = _src.medal;
        
        _src.info = tmp_info.info;
        _src.medal = tmp_info.medal;
    }

    /// <summary>
    /// フリックイベントのコールバック.
    /// </summary>
    private bool EventCallbackFlick(MenuBattleMedal _medal, Vector2 _delta)
    {
        BattleMedalInfo cur_info = null;
        int medal_index = SearchBattleMedalInfoIndex(_medal);
        if (medal_index < 0)
        {
            Debug.LogWarning("### 対象のメダル情報が見つかりません！");
            return false;
        }
        cur_info = m_BattleMedalInfoList[medal_index];
        
        int medal_no = cur_info.info.medal_no;
        bool result = false;
        
        // フリックイベント
        if (EventDecideCommand != null)
        {
            // The position passed on is the medal's local position with 256 added to y.
            Vector2 pos = new Vector2(cur_info.medal.transform.localPosition.x, 256f + cur_info.medal.transform.localPosition.y);
            // Returns false without updating the medal when EventDecideCommand is unset or rejects
            // the flick.
            result = EventDecideCommand(_medal, medal_no, pos, _delta);
        }
        
        // コマンド選択成功時に、メダルを更新
        if (result)
        {
            // Only an accepted command redraws this slot's medal.
            RotterlyMedalNext(cur_info);
        }
        else
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// ロングタッチイベントのコールバック.
    /// </summary>
    private bool EventCallbackLongTouch(MenuBattleMedal _medal)
    {
        BattleMedalInfo cur_info = null;
        int medal_index = SearchBattleMedalInfoIndex(_medal);
        if (medal_index < 0)
        {
            Debug.LogWarning("### 対象のメダル情報が見つかりません！");
            return false;
        }
        cur_info = m_BattleMedalInfoList[medal_index];
        
        int medal_no = cur_info.info.medal_no;
        
        bool result = false;
        // Long touch and double tap both go through EventSetSkillCommand and behave the same way.
        if (EventSetSkillCommand != null)
        {
            result = EventSetSkillCommand(_medal, medal_no);
        }
        
        // コマンド選択成功時に、メダルを更新
        if (result)
        {
            RotterlyMedalNext(cur_info);
        }
        else
        {
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// ダブルタップイベントのコールバック.
    /// </summary>
    private bool EventCallbackDoubleClick(MenuBattleMedal _medal)
    {
        BattleMedalInfo cur_info = null;
        int medal_index = SearchBattleMedalInfoIndex(_medal);
        if (medal_index < 0)
        {
            Debug.LogWarning("### 対象のメダル情報が見つかりません！");
            return false;
        }
        cur_info = m_BattleMedalInfoList[medal_index];
        
        int medal_no = cur_info.info.medal_no;
        
        bool result = false;
        
        if (EventSetSkillCommand != null)
        {
            result = EventSetSkillCommand(_medal, medal_no);
        }
        
        // コマンド選択成功時に、メダルを更新
        if (result)
        {
            RotterlyMedalNext(cur_info);
        }
        else
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// 次のメダルを決定
    /// </summary>
    public void RotterlyMedalNext(BattleMedalInfo _medal_info)
    {
        // Default delay for the medal-change effect, used when EventSetCommand is unset; otherwise
        // param.time replaces it.
        float fInterval = 2f;       // ローテーション演出の間隔を設定します.

        int cmnd;
        if (EventSetCommand != null)
        {
            // 現在のコマンドを取得して
            CmndSetParam param = EventSetCommand();
            
            // 抽選を行います.
            // 回復ばかり、オートヒールばかり、集中ばかりは禁止します
            int heal_num = 0;
            int auto_num = 0;
            int conce_num = 0;
            // Counts how many slots currently show medal_no 1, 5 and 2.
            for (int i = 0; i < m_BattleMedalInfoList.Count; i++)
            {
                BattleMedalInfo info = m_BattleMedalInfoList[i];
                if (info.info.medal_no == 1)
                {
                    heal_num++;
                }
                else if (info.info.medal_no == 5)
                {
                    auto_num++;
                }
                else if (info.info.medal_no == 2)
                {
                    conce_num++;
                }
            }
            cmnd = param.cmnd;
            // When the proposed command already has three or more slots, it is replaced. For
            // example, with three slots at medal_no 1 and param.cmnd 1, cmnd becomes 0, or 3 if
            // param.prohibit_cmnd is 0.
            if ((heal_num >= 3 && cmnd == 1) ||
                (auto_num >= 3 && cmnd == 5) ||
                (conce_num >= 3 && cmnd == 2))
            {
                cmnd = 0;
                if (param.prohibit_cmnd == 0)
                {
                    cmnd = 3;
                }
            }
            
            fInterval = param.time;
        }
        else
        {
            // With no EventSetCommand, the slot always gets catalogue entry 0.
            cmnd = 0;
        }

        // cmnd is used as a catalogue position, so it must be below the number of AddMedalInfo
        // calls.
        MedalInfo next_info = m_MedalInfoList[cmnd];
        if (next_info.is_over_type)
        {
            // Only the first over-type draw stores the slot's medal; later over-type draws replace
            // the shown medal but keep that first backup.
            if (_medal_info.info_backup == null)
            {
                _medal_info.info_backup = _medal_info.info;
                fInterval = 0.1f;
            }
            else
            {
                // 2度目のかけら発見以降は、発見状況の変更を行わない.
            }
            _medal_info.info = next_info;
        }
        else
        {
            // A normal draw after an over-type one discards the drawn medal and restores the
            // backup instead. For example, attack, then over-type, then a normal draw returns to
            // attack.
            if (_medal_info.info_backup != null)
            {
                // かけら発見で覚えた行動を行う.
                _medal_info.info = _medal_info.info_backup;
                _medal_info.info_backup = null;
                fInterval = 0.1f;
            }
            else
            {
                _medal_info.info = next_info;
            }
        }
        // The change is applied after the delay in fInterval, which is 0.1 when a backup was
        // stored or restored.
        _medal_info.medal.SetNextParts(_medal_info.info.parts_name, fInterval);
    }

    public Vector2 GetMedalPositionOnFlick(BattleMedalInfo medal_info)
    {
        
        
        // Uses the same position offset that EventCallbackFlick passes to EventDecideCommand.
        return new Vector2(medal_info.medal.transform.localPosition.x, 256f + medal_info.medal.transform.localPosition.y);        
    }
    /// <summary>
    /// 全てのメダルを更新する.
    /// </summary>
    public void MedalAllRefresh(bool _force = false)
    {
        for (int i = 0; i < m_BattleMedalInfoList.Count; i++)
        {
            BattleMedalInfo medal_info = m_BattleMedalInfoList[i];;
            // Without _force, medals in cool time and medals showing "cmd_fairy" are left as they
            // are; with _force, every slot is redrawn.
            if (!medal_info.medal.IsCoolingTime || _force)
            {
                if (!_force && medal_info.info.parts_name == "cmd_fairy")
                {
                    continue;
                }
                RotterlyMedalNext(medal_info);
            }
        }
    }
    
    /// <summary>
    /// 指定したインデックスのメダルを更新する.
    /// </summary>
    /// <param name="_idx">_idx.</param>
    public void MedalChangeRefresh(int _idx)
    {
        RotterlyMedalNext(m_BattleMedalInfoList[_idx]);
    }

    /// <summary>
    /// ランダムに違う部分のメダル（ほぼ妖精）を更新する.
    /// </summary>
    /// <param name="_parts_name">対象から外すメダルのパーツ名.</param>
    public void MedalRandomChangeRefresh(string _parts_name)
    {
        // Collects slots that show neither "cmd_fairy" nor _parts_name.
        List<int> find_list = new List<int>();
        
        for (int i = 0; i < m_BattleMedalInfoList.Count; i++)
        {
            BattleMedalInfo medal_info = m_BattleMedalInfoList[i];
            if (medal_info.info.parts_name == "cmd_fairy" ||
                medal_info.info.parts_name == _parts_name)
            {
                continue;
            }
            find_list.Add(i);
        }
        
        // If no slot qualifies, find_list is empty and the indexer throws; otherwise one candidate
        // is chosen uniformly.
        int rand_idx = find_list[UnityEngine.Random.Range(0, find_list.Count)];
        
        RotterlyMedalNext(m_BattleMedalInfoList[rand_idx]);
    }
    
    /// <summary>
    /// _medal_type_list is read by slot index and holds medal_no values, so it must be at least as
    /// long as the slot list.
    /// </summary>
    public void SetMedalTableAll(int[] _medal_type_list)
    {
        for (int i = 0; i < m_BattleMedalInfoList.Count; i++)
        {
            BattleMedalInfo medal_info = m_BattleMedalInfoList[i];

            MedalInfo set_medal_info = SearchMedalInfo(_medal_type_list[i]);
            if (set_medal_info == null)
            {
                // A number with no matching catalogue entry leaves that slot unchanged, including
                // its backup.
                continue;
            }
            medal_info.info = set_medal_info;
            // Setting the table directly clears any remembered medal.
            medal_info.info_backup = null;

            medal_info.medal.SetNextParts(medal_info.info.parts_name, 0.1f);
        }        
    }

    /// <summary>
    /// 指定したメダルのメダル情報を返します.
    /// </summary>
    public MedalInfo SearchMedalInfo(int _no)
    {
        // Returns the first entry with that medal_no, or null if there is none.
        foreach (MedalInfo info in m_MedalInfoList)
        {
            if (info.medal_no == _no)
            {
                return info;
            }
        }
        return null;
    }

    public void ResetMedalTable()
    {
        for (int i = 0; i < m_BattleMedalInfoList.Count; i++)
        {
            BattleMedalInfo medal_info = m_BattleMedalInfoList[i];
            // Re-applies each slot's current medal with no delay.
            medal_info.medal.SetNextParts(medal_info.info.parts_name, 0f);
        }        
    }
    
    /// <summary>
    /// Arguments are the medal, its medal_no, its shifted position and the flick delta; returning
    /// true accepts the command.
    /// </summary>
    public System.Func<MenuBattleMedal, int, Vector2, Vector2, bool> EventDecideCommand;
    public System.Func<MenuBattleMedal, int, bool> EventSetSkillCommand;
    
    /// <summary>
    /// かけら発見状態を返す.
    /// </summary>
    public System.Func<CmndSetParam> EventSetCommand;

    public struct CmndSetParam
    {
        /// <summary>
        /// Catalogue position proposed for the next medal.
        /// </summary>
        public int cmnd;
        /// <summary>
        /// Delay used for the change effect.
        /// </summary>
        public float time;
        /// <summary>
        /// When this is 0, an over-limit command is replaced by 3 instead of 0.
        /// </summary>
        public int prohibit_cmnd;
    }
}
