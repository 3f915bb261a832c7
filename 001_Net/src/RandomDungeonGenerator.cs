/*
 * Builds a random dungeon as a chain of rectangular parts inside a region: starting near an edge,
 * it alternates rooms and passages and ends with a boss part, and each new part must open back
 * toward the previous exit, stay inside the region and avoid earlier parts. Generate resets the
 * static working state through Initialize, then loops: CreateCandidateList asks VirtualPlacePart
 * to pre-test each matching part, GetUniquePart picks one, PlacePart fixes its rectangle through
 * GetRectPos and GetExitPoint, and HISTORY entries allow backtracking while Retry spends a bounded
 * budget. Afterwards ids are renumbered, room-to-room paths are derived and the layout is centred.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// All members are static and share the fields declared further down, so one Generate call works on
/// that state from Initialize until it returns.
/// </summary>
public class RandomDungeonGenerator
{
    #region 定義
    /// <summary>
    /// Distance an entry point is pushed along the travel direction before a part is placed;
    /// PlacePart and VirtualPlacePart apply it the same way, so the pre-test and the real placement
    /// compute the same rectangle.
    /// </summary>
    readonly static int HV_PASS_OFFSET = 5;

    // ダンジョンの領域サイズ
    readonly static int DEFAULT_REGION_W = 640;
    /// <summary>
    /// Used by Initialize in place of a zero width or height; a zero width also makes the layout
    /// endless horizontally, and a zero height vertically.
    /// </summary>
    readonly static int DEFAULT_REGION_H = 576;

    // リトライ回数
    readonly static int DEFAULT_RETRY_MAX = 100;

    // 方向フラグ
    readonly static ushort[] DIR_BIT_FLG_ARRAY = { 0, 2, 4, 8, 16, 32, 64, 128, 256 };
    /// <summary>
    /// Per-direction masks for passages whose openings fall in CROSS_DIR_FLG, indexed by DIR value
    /// like DIR_BIT_FLG_ARRAY; they are ANDed with or ORed into the single-direction bits of
    /// DIR_BIT_FLG_ARRAY, whose index 0 is zero so DIR.NONE matches no mask.
    /// </summary>
    readonly static ushort[] CHECK_DIR_BIT_FLG_ARRAY = { 0, 22, 14, 44, 82, 296, 208, 448, 416 };

    /// <summary>
    /// Only used as a gate in PlacePart and VirtualPlacePart: when the travel direction's bit is in
    /// this mask, the U, R, D and L tests that follow shift the entry point.
    /// </summary>
    readonly static ushort HV_DIR_FLG = 180;
    /// <summary>
    /// Initialize keeps, for each PASS part, the direction indices whose bits fall in this mask, in
    /// m_check_dir_bit_idx.
    /// </summary>
    readonly static ushort CROSS_DIR_FLG = 330;
    #endregion
    #region ログ
    /// <summary>
    /// Cleared by each Initialize; GetLog hands back its current value.
    /// </summary>
    static string m_log = string.Empty;
    public static string GetLog()
    {
        return m_log;
    }
    #endregion
    #region 公開用
    /// <summary>
    /// 入力
    /// </summary>
    public struct INPUT
    {
        /// <summary>
        /// 使用できるパーツ
        /// </summary>
        public List<IN_PART> m_part;
        /// <summary>
        /// 領域の幅
        /// </summary>
        public int m_region_width;
        /// <summary>
        /// 領域の高さ
        /// </summary>
        public int m_region_height;
        /// <summary>
        /// 部屋数
        /// </summary>
        public int m_room_count;
        /// <summary>
        /// 乱数シード
        /// </summary>
        public int m_random_seed;
        /// <summary>
        /// 生成リトライ回数
        /// </summary>
        public int m_retry_max;
    }
    /// <summary>
    /// パーツ情報
    /// </summary>
    public struct IN_PART
    {
        /// <summary>
        /// Id
        /// </summary>
        public string m_id;
        /// <summary>
        /// 幅
        /// </summary>
        public int m_width;
        /// <summary>
        /// 高さ
        /// </summary>
        public int m_height;
        /// <summary>
        /// 出入口情報
        /// </summary>
        public ushort m_dir_bit;
        /// <summary>
        /// カテゴリー
        /// </summary>
        public PART_CATEGORY m_cateogry;
    }
    /// <summary>
    /// 出力
    /// </summary>
    public struct OUTPUT
    {
        /// <summary>
        /// パーツ配置情報
        /// </summary>
        public OUT_PART[] m_out_part;
        /// <summary>
        /// 部屋接続情報
        /// </summary>
        public OUT_PATH[] m_out_path;
        /// <summary>
        /// 領域左座標
        /// </summary>
        public float m_pos_l;
        /// <summary>
        /// 領域上座標
        /// </summary>
        public float m_pos_t;
        /// <summary>
        /// 領域右座標
        /// </summary>
        public float m_pos_r;
        /// <summary>
        /// 領域下座標
        /// </summary>
        public float m_pos_b;
        /// <summary>
        ///　無限生成方向
        /// </summary>
        public DIR m_infinite_dir;
        /// <summary>
        ///　かかった時間
        /// </summary>
        public TimeSpan m_elapsed_time;
        /// <summary>
        ///　生成成功フラグ
        /// </summary>
        public bool m_is_success;
        /// <summary>
        ///　リトライ回数
        /// </summary>
        public int m_retry_count;
    }
    /// <summary>
    /// パーツ配置情報
    /// </summary>
    public struct OUT_PART
    {
        /// <summary>
        /// Id
        /// </summary>
        public string m_id;
        /// <summary>
        /// 入力方向
        /// </summary>
        public DIR m_in_dir;
        /// <summary>
        /// 出力方向
        /// </summary>
        public DIR m_out_dir;
        /// <summary>
        /// 配置位置X座標
        /// </summary>
        public float m_pos_x;
        /// <summary>
        /// 配置位置Y座標
        /// </summary>
        public float m_pos_y;
        /// <summary>
        /// カテゴリー
        /// </summary>
        public PART_CATEGORY m_cateogry;
        /// <summary>
        /// 左右反転フラグ
        /// </summary>
        public bool m_is_mirror;
        /// <summary>
        /// 幅
        /// </summary>
        public int m_width;
        /// <summary>
        /// 高さ
        /// </summary>
        public int m_height;
        /// <summary>
        /// テクスチャ名
        /// </summary>
        public string m_tex_name;
    }
    /// <summary>
    /// 部屋接続情報
    /// </summary>
    public struct OUT_PATH
    {
        /// <summary>
        /// 接続元部屋Id
        /// </summary>
        public string m_from_id;
        /// <summary>
        /// 接続先部屋Id
        /// </summary>
        public string m_to_id;
        /// <summary>
        /// 通路接続先Id
        /// </summary>
        public string m_route_id;
    }
    /// <summary>
    /// 生成
    /// </summary>
    /// <param name="_input">入力</param>
    /// <param name="_output">出力</param>
    /// <returns>処理に成功したか</returns>
    public static bool Generate( INPUT _input, ref OUTPUT _output )
    {
        // Both dimensions zero is the only rejected input and the only false return; any other
        // input returns true, with m_is_success telling whether the chain was completed. A single
        // zero dimension instead selects an endless layout in Initialize.
        if( _input.m_region_width == 0 && _input.m_region_height == 0 )
        {
            return false;
        }

        // Times the whole call, retries included, for m_elapsed_time.
        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Must come first: it reseeds the random generator and rebuilds every static list that the
        // steps below read.
        Initialize( _input );

        Vector2 cur_pos;
        cur_pos.x = -1;
        cur_pos.y = -1;

        DIR cur_dir = DIR.NONE;

        // Every random draw comes from m_rnd, seeded in Initialize, so the same seed and input
        // repeat the same start point, direction and layout.
        CreateInitPos( ref cur_pos );
        CreateInitDir( cur_pos, ref cur_dir );

        List<CANDIDATE> candidate_list = new List<CANDIDATE>();
        CANDIDATE candidate;
        candidate = new CANDIDATE();

        // Rooms alternate with passages, so N rooms need 2N - 1 parts: for 3 rooms, 5 parts at
        // indices 0 to 4, passages at the odd indices and the boss at the last. A room count of
        // zero gives -1 and skips the loop.
        int num = _input.m_room_count + ( _input.m_room_count - 1 );

        while( m_out_part_list.Count < num )
        {
            // The side of the next part that must face the current exit; 9 minus a direction is
            // its opposite, e.g. R (5) gives L (4) and UL (1) gives DR (8).
            DIR cur_dir_rev = (DIR)( DIR.NUM - cur_dir );
            candidate_list.Clear();
            // Each listed candidate has already passed VirtualPlacePart, which fits it at cur_pos
            // and checks that a part after it would also fit.
            CreateCandidateList( cur_pos, cur_dir, cur_dir_rev, num, ref candidate_list );

            if( candidate_list.Count > 0 )
            {
                // In NORMAL layouts this fails when every candidate's id is already placed; Retry
                // then steps back or restarts, and returns false once the retry budget is spent,
                // which ends the loop with a partial chain.
                if( GetUniquePart( ref candidate, candidate_list ) == false )
                {
                    if( Retry( ref cur_pos, ref cur_dir ) == false )
                    {
                        break;
                    }
                }
                else
                {
                    Vector2 out_pos;
                    out_pos.x = -1;
                    out_pos.y = -1;

                    RECT rect = new RECT();
                    rect.m_lt.x = -1;
                    rect.m_lt.y = -1;
                    rect.m_rb.x = -1;
                    rect.m_rb.y = -1;

                    // PlacePart repeats the rectangle test the candidate passed in
                    // VirtualPlacePart and yields the rectangle's top-left corner in rect and the
                    // next entry point in out_pos.
                    if( PlacePart( cur_pos, cur_dir, candidate.m_cur_dir_rev, candidate.m_part, ref out_pos, candidate.m_next_dir, ref rect ) == false )
                    {
                    }
                    else
                    {
                        OUT_PART p;
                        // The input id is kept here because GetUniquePart compares ids during
                        // generation; it is replaced by a sequence number after the loop.
                        p.m_id = candidate.m_part.m_id;
                        p.m_tex_name = candidate.m_part.m_tex_name;
                        p.m_in_dir = candidate.m_cur_dir_rev;
                        p.m_out_dir = candidate.m_next_dir;
                        p.m_pos_x = rect.m_lt.x;
                        p.m_pos_y = rect.m_lt.y;
                        p.m_cateogry = candidate.m_part.m_cateogry;
                        p.m_is_mirror = candidate.m_part.m_is_mirror;
                        p.m_width = candidate.m_part.m_width;
                        p.m_height = candidate.m_part.m_height;
                        m_out_part_list.Add( p );

                        // 履歴

                        HISTORY h = new HISTORY();
                        // History stores the entry point and direction this part was placed from,
                        // not its exit, plus a copy of the candidate list so backtracking can try
                        // a sibling later.
                        h.m_pos = cur_pos;
                        h.m_dir = cur_dir;
                        h.m_part = candidate.m_part;
                        h.m_chk_dir_bit = h.m_part.m_dir_bit;
                        h.m_candidate_list = new List<CANDIDATE>( candidate_list );

                        // m_out_part_list and m_history_list are added to and removed from
                        // together, so entry k of one describes entry k of the other.
                        m_history_list.Add( h );

                        // The exit of the new part becomes the entry point of the next one.
                        cur_dir = candidate.m_next_dir;
                        cur_pos = out_pos;

                        // Endless layouts move everything back once the chain passes the middle of
                        // the region, so the chain can grow past the region size.
                        if( m_dungeon_type != DUNGEON_TYPE.NORMAL )
                        {
                            ScrollDungeon( ref cur_pos );
                        }
                    }
                }
            }
            else
            {
                // Nothing fits here: if there is history to go back to, the most recent part is
                // replaced with another candidate from the list saved when it was placed. The
                // Count > 1 test keeps the first part out of this swap.
                if( m_history_list.Count > 1 )
                {
                    HISTORY h = m_history_list[m_history_list.Count - 1];
                    // This aliases the list held by the history entry, so the Remove below shrinks
                    // the saved alternatives; the Clear at the top of the loop reaches this list
                    // only after that entry has been removed.
                    candidate_list = h.m_candidate_list;

                    if( candidate_list.Count > 0 )
                    {
                        if( GetUniquePart( ref candidate, candidate_list ) == false )
                        {
                            if( Retry( ref cur_pos, ref cur_dir ) == false )
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Rewind to where the replaced part was placed, so the alternative
                            // starts from the same entry point and direction.
                            cur_dir = h.m_dir;
                            cur_pos = h.m_pos;

                            // Remove matches by struct value, dropping the chosen alternative so
                            // it is not offered again if this step is revisited.
                            candidate_list.Remove( candidate );

                            // Drops the part being replaced together with its history entry,
                            // keeping both lists the same length.
                            m_history_list.RemoveAt( m_history_list.Count - 1 );
                            m_out_part_list.RemoveAt( m_out_part_list.Count - 1 );

                            Vector2 out_pos;
                            out_pos.x = -1;
                            out_pos.y = -1;

                            RECT rect = new RECT();
                            rect.m_lt.x = -1;
                            rect.m_lt.y = -1;
                            rect.m_rb.x = -1;
                            rect.m_rb.y = -1;

                            if( PlacePart( cur_pos, cur_dir, candidate.m_cur_dir_rev, candidate.m_part, ref out_pos, candidate.m_next_dir, ref rect ) == false )
                            {
                            }
                            else
                            {
                                OUT_PART p;
                                p.m_id = candidate.m_part.m_id;
                                p.m_tex_name = candidate.m_part.m_tex_name;
                                p.m_in_dir = candidate.m_cur_dir_rev;
                                p.m_out_dir = candidate.m_next_dir;
                                p.m_pos_x = rect.m_lt.x;
                                p.m_pos_y = rect.m_lt.y;
                                p.m_cateogry = candidate.m_part.m_cateogry;
                                p.m_is_mirror = candidate.m_part.m_is_mirror;
                                p.m_width = candidate.m_part.m_width;
                                p.m_height = candidate.m_part.m_height;
                                m_out_part_list.Add( p );

                                // 履歴
                                h = new HISTORY();
                                h.m_pos = cur_pos;
                                h.m_dir = cur_dir;
                                h.m_part = candidate.m_part;
                                h.m_chk_dir_bit = h.m_part.m_dir_bit;
                                // This copy no longer holds the alternative just used.
                                h.m_candidate_list = new List<CANDIDATE>( candidate_list );

                                m_history_list.Add( h );

                                cur_dir = candidate.m_next_dir;
                                cur_pos = out_pos;

                                if( m_dungeon_type != DUNGEON_TYPE.NORMAL )
                                {
                                    ScrollDungeon( ref cur_pos );
                                }
                            }
                        }
                    }
                    else
                    {
                        // The saved alternatives are used up: Retry steps back once more or
                        // restarts, and continue rebuilds the candidates from the restored point.
                        if( Retry( ref cur_pos, ref cur_dir ) == false )
                        {
                            break;
                        }

                        continue;
                    }
                }
                else
                {
                    // With one history entry or none there is nothing to swap, so Retry clears the
                    // chain and draws a new start point.
                    if( Retry( ref cur_pos, ref cur_dir ) == false )
                    {
                        break;
                    }

                    continue;
                }
            }
        }

        // Id名を番号にする
        int cnt = 0;
        // Each part's id becomes its index in placement order ("0", "1", ...), so output ids no
        // longer match input part ids; cnt always equals i.
        for( int i = 0; i < m_out_part_list.Count; i++ )
        {
            OUT_PART p = m_out_part_list[cnt];
            p.m_id = cnt.ToString();

            m_out_part_list[cnt] = p;

            cnt++;
        }

        // Walks parts in order: a ROOM or BOSS closes a path from the previous room or boss, and a
        // PASS between them becomes the route. For 0 room, 1 pass, 2 room, 3 pass, 4 boss this
        // gives 0→2 via 1 and 2→4 via 3; the path opened by the last room is not added.
        List<OUT_PATH> out_path_list = new List<OUT_PATH>();
        OUT_PATH out_path;
        out_path = new OUT_PATH();

        foreach( OUT_PART p in m_out_part_list )
        {
            if( p.m_cateogry == PART_CATEGORY.ROOM || p.m_cateogry == PART_CATEGORY.BOSS )
            {
                if( string.IsNullOrEmpty( out_path.m_from_id ) )
                {
                    out_path.m_from_id = p.m_id;
                }
                else
                {
                    out_path.m_to_id = p.m_id;
                    out_path_list.Add( out_path );

                    out_path = new OUT_PATH();
                    out_path.m_from_id = p.m_id;
                }
            }
            else
            {
                out_path.m_route_id = p.m_id;
            }
        }

        // Success means the retry count stayed below the maximum; Retry never lets the count pass
        // the maximum, so a loop ended by a spent budget leaves it equal and reads as failure.
        bool is_success_gen = ( m_retry_count + 1 <= m_retry_count_max ) ? true : false;

        if( is_success_gen == true )
        {
            // The box starts inverted so the first part sets every edge.
            RECT region = new RECT(int.MaxValue, int.MaxValue, -1, -1);

            foreach( OUT_PART p in m_out_part_list )
            {
                if( p.m_pos_x < region.m_lt.x )
                {
                    region.m_lt.x = p.m_pos_x;
                }

                if( p.m_pos_y < region.m_lt.y )
                {
                    region.m_lt.y = p.m_pos_y;
                }

                if( p.m_pos_x + p.m_width > region.m_rb.x )
                {
                    region.m_rb.x = p.m_pos_x + p.m_width;
                }

                if( p.m_pos_y + p.m_height > region.m_rb.y )
                {
                    region.m_rb.y = p.m_pos_y + p.m_height;
                }
            }

            // The offsets move the centre of the parts' bounding box onto the centre of the
            // region. Example: width 640 and parts spanning x 100 to 300 give half_w 100,
            // layer_half_w 320 and off_x 320 - 200 = 120, so the parts then span 220 to 420. The
            // integer casts truncate, so odd sizes land up to one unit off centre.
            int half_w = (int)( ( region.m_rb.x - region.m_lt.x ) / 2 );
            int half_h = (int)( ( region.m_rb.y - region.m_lt.y ) / 2 );
            int layer_half_w = (int)( m_region_size.x / 2 );
            int layer_half_h = (int)( m_region_size.y / 2 );

            int off_x = (int)( layer_half_w - ( region.m_lt.x + half_w ) );
            int off_y = (int)( layer_half_h - ( region.m_lt.y + half_h ) );

            for( int i = 0; i < m_out_part_list.Count; i++ )
            {
                OUT_PART p = m_out_part_list[i];
                p.m_pos_x += off_x;
                p.m_pos_y += off_y;

                m_out_part_list[i] = p;
            }

            // The reported bounds are the shifted bounding box; on failure the caller's values are
            // left as they were.
            _output.m_pos_l = region.m_lt.x + off_x;
            _output.m_pos_t = region.m_lt.y + off_y;
            _output.m_pos_r = region.m_rb.x + off_x;
            _output.m_pos_b = region.m_rb.y + off_y;
        }

        _output.m_infinite_dir = m_infinite_dir;
        _output.m_is_success = is_success_gen;
        _output.m_retry_count = m_retry_count;

        // Parts and paths are copied out even when generation failed, so a partial chain is still
        // returned.
        _output.m_out_part = new OUT_PART[m_out_part_list.Count];
        int pos = 0;
        foreach( OUT_PART p in m_out_part_list )
        {
            _output.m_out_part[pos] = p;
            pos++;
        }

        _output.m_out_path = new OUT_PATH[out_path_list.Count];
        pos = 0;
        foreach( OUT_PATH p in out_path_list )
        {
            _output.m_out_path[pos] = p;
            pos++;
        }

        sw.Stop();

        _output.m_elapsed_time = sw.Elapsed;

        return true;
    }
    #endregion
    #region API
    #region 初期化
    /// <summary>
    /// Resets every static field that generation reads, so nothing from an earlier call carries
    /// into this one.
    /// </summary>
    private static void Initialize( INPUT _input )
    {
        m_log = string.Empty;
        // A retry max of 0 means DEFAULT_RETRY_MAX.
        m_retry_count_max = ( _input.m_retry_max != 0 ) ? _input.m_retry_max : DEFAULT_RETRY_MAX;

        m_out_part_list = new List<OUT_PART>();
        m_history_list = new List<HISTORY>();
        // Constructing the generator also reseeds the LCG state that all instances share.
        m_rnd = new RDGRandom( _input.m_random_seed );
        m_region_size.x = _input.m_region_width;
        m_region_size.y = _input.m_region_height;
        m_dungeon_type = DUNGEON_TYPE.NORMAL;
        m_infinite_dir = DIR.NONE;

        // A zero width is replaced by the default and marks the layout endless horizontally; a
        // zero height does the same vertically. If both were zero the height test would decide the
        // type, but Generate rejects that input before this runs.
        if( (int)m_region_size.x == 0 )
        {
            m_region_size.x = DEFAULT_REGION_W;
            m_dungeon_type = DUNGEON_TYPE.INFINITE_H;
        }

        if( (int)m_region_size.y == 0 )
        {
            m_region_size.y = DEFAULT_REGION_H;
            m_dungeon_type = DUNGEON_TYPE.INFINITE_V;
        }

        m_retry_count = 0;
        m_failure_count_ext_region = 0;
        m_failure_count_overlapped = 0;

        // Every input part is added twice, once as given and once mirrored left to right, so n
        // inputs give 2n work entries; both copies share the id and texture name.
        m_all_part_list = new List<IN_PART_WORK>();

        List<IN_PART> all_part = _input.m_part;
        foreach( IN_PART ap in all_part )
        {
            IN_PART_WORK p;

            p = new IN_PART_WORK();

            p.m_id = ap.m_id;
            // The texture name is the input id; CreateCandidateList compares it with the part two
            // back, so a part and its mirror count as the same texture.
            p.m_tex_name = ap.m_id;
            p.m_width = ap.m_width;
            p.m_height = ap.m_height;
            p.m_dir_bit = ap.m_dir_bit;
            p.m_cateogry = ap.m_cateogry;
            p.m_is_mirror = false;

            // 横通路なら斜めフラグを保存
            if( ap.m_cateogry == PART_CATEGORY.PASS )
            {
                // Records the direction indices of this passage's openings that lie in
                // CROSS_DIR_FLG; the array has two slots and stays null when there are none, which
                // later code uses to tell ordinary parts from cross passages.
                int cnt = 0;
                for( int i = 1; i < 9; i++ )
                {
                    if( ( p.m_dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 &&
                        ( p.m_dir_bit & DIR_BIT_FLG_ARRAY[i] & CROSS_DIR_FLG ) > 0 )
                    {
                        if( p.m_check_dir_bit_idx == null )
                        {
                            p.m_check_dir_bit_idx = new int[2];
                        }
                        p.m_check_dir_bit_idx[cnt] = i;
                        cnt++;
                    }
                }
            }

            m_all_part_list.Add( p );

            p = new IN_PART_WORK();

            p.m_id = ap.m_id;
            p.m_tex_name = ap.m_id;
            p.m_width = ap.m_width;
            p.m_height = ap.m_height;
            // The mirrored copy swaps left and right openings through GetFlipXDirBit, and its
            // cross indices are computed afresh from the mirrored bits.
            p.m_dir_bit = GetFlipXDirBit( ap.m_dir_bit );
            p.m_cateogry = ap.m_cateogry;
            p.m_is_mirror = true;

            // 横通路なら斜めフラグを保存
            if( ap.m_cateogry == PART_CATEGORY.PASS )
            {
                int cnt = 0;
                for( int i = 1; i < 9; i++ )
                {
                    if( ( p.m_dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 &&
                        ( p.m_dir_bit & DIR_BIT_FLG_ARRAY[i] & CROSS_DIR_FLG ) > 0 )
                    {
                        if( p.m_check_dir_bit_idx == null )
                        {
                            p.m_check_dir_bit_idx = new int[2];
                        }
                        p.m_check_dir_bit_idx[cnt] = i;
                        cnt++;
                    }
                }
            }

            m_all_part_list.Add( p );
        }

        // Lookup tables indexed by DIR value: entry d holds the parts of each category that have
        // an opening in direction d, and slot 0 is left null for DIR.NONE.
        m_room_list = new List<List<IN_PART_WORK>>();
        m_pass_list = new List<List<IN_PART_WORK>>();
        m_boss_list = new List<List<IN_PART_WORK>>();

        m_room_list.Add( null );
        m_pass_list.Add( null );
        m_boss_list.Add( null );

        for( int i = 1; i < 9; i++ )
        {
            m_room_list.Add( m_all_part_list.FindAll( x => ( x.m_dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 && x.m_cateogry == PART_CATEGORY.ROOM ) );
            m_pass_list.Add( m_all_part_list.FindAll( x => ( x.m_dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 && x.m_cateogry == PART_CATEGORY.PASS ) );
            m_boss_list.Add( m_all_part_list.FindAll( x => ( x.m_dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 && x.m_cateogry == PART_CATEGORY.BOSS ) );
        }
    }
    #endregion
    #region 列挙型
    // 入出力方向
    public enum DIR
    {
        /// <summary>
        /// Values 1 to 8 are the eight neighbours in reading order, so NUM minus a value gives the
        /// opposite direction; NONE marks no direction, as returned by a failed VirtualPlacePart.
        /// </summary>
        NONE = 0,

        UL = 1,
        U,
        UR,
        L,
        R,
        DL,
        D,
        DR,

        /// <summary>
        /// Equals 9 and serves as the base of the reversal NUM - d.
        /// </summary>
        NUM,
    }
    // 無限生成方向
    enum DUNGEON_TYPE
    {
        /// <summary>
        /// NORMAL keeps the layout inside a fixed region; the INFINITE types shift it along one
        /// axis as it grows, with m_infinite_dir giving the way it grows.
        /// </summary>
        NORMAL = 0,
        INFINITE_V,
        INFINITE_H,
    }
    // パーツカテゴリー
    public enum PART_CATEGORY
    {
        NONE = 0,
        /// <summary>
        /// CreateCandidateList picks ROOM parts for even chain positions, PASS parts for odd ones
        /// and a BOSS part for the last.
        /// </summary>
        ROOM,
        PASS,
        BOSS,
    }
    #endregion
    #region 構造体
    // 乱数
    class LCG
    {
        /// <summary>
        /// Static, so every LCG instance shares one state and each construction reseeds it.
        /// </summary>
        static uint m_seed = 1;
        public LCG( int _seed )
        {
            m_seed = (uint)_seed;
        }

        public uint Next()
        {
            // Linear congruential step with 32-bit unsigned wraparound; the result is bits 16 to
            // 30 of the new state, a value from 0 to 32767.
            m_seed = ( m_seed * 214013 + 2531011 );
            return ( m_seed >> 16 ) & 0x7FFF;
        }

        public int Next( int _max )
        {
            int min = 0;
            return Next( min, _max );
        }

        public int Next( int _min, int _max )
        {
            if( _min == _max )
            {
                return _min;
            }

            // Returns a value from _min up to but not including _max, drawn from Next() >> 1 (0 to
            // 16383). Next(3) gives 0, 1 or 2; when _min equals _max it returns _min without
            // consuming a number.
            return (int)( ( Next() >> 1 ) % (uint)( _max - _min ) ) + _min;
        }
    }

    class RandomComparer_Candidate: IComparer<CANDIDATE>
    {
        public int Compare( CANDIDATE _x, CANDIDATE _y )
        {
            // Ignores both arguments and returns -1, 0 or 1 from the shared m_rnd, so each
            // comparison consumes a random number.
            return m_rnd.Next( 3 ) - 1;
        }
    }

    class RandomComparer_Int: IComparer<int>
    {
        public int Compare( int _x, int _y ) 
        {
            return m_rnd.Next( 3 ) - 1;
        }
    }

    // 座標+大きさ
    struct RECT
    {
        /// <summary>
        /// Top-left corner; y grows downward, as GetRectPos puts parts entered upward at smaller y.
        /// </summary>
        public Vector2 m_lt;
        /// <summary>
        /// Bottom-right corner, treated as exclusive by the overlap test in CheckExistPart.
        /// </summary>
        public Vector2 m_rb;

        public RECT( float _l, float _t, float _r, float _b )
        {
            m_lt.x = _l;
            m_lt.y = _t;
            m_rb.x = _r;
            m_rb.y = _b;
        }
    }

    /// <summary>
    /// Wraps LCG and counts calls, which GetCalledCount reports.
    /// </summary>
    class RDGRandom
    {
        private LCG m_lcg_rnd;
        private int m_seed;
        private int m_called_count;

        public RDGRandom( int _seed )
        {
            m_seed = _seed;
            m_lcg_rnd = new LCG( m_seed );
            m_called_count = 0;
        }

        public int Next( int _max )
        {
            m_called_count++;
            return m_lcg_rnd.Next( _max );
        }

        public int Next( int _min, int _max )
        {
            m_called_count++;
            return m_lcg_rnd.Next( _min, _max );
        }

        public int GetCalledCount()
        {
            return m_called_count;
        }
    }

    // 候補
    struct CANDIDATE
    {
        /// <summary>
        /// A part with the entry side it would use and the exit VirtualPlacePart chose for it; two
        /// candidates are equal only when all of these match.
        /// </summary>
        public IN_PART_WORK m_part;
        public DIR m_cur_dir_rev;
        public DIR m_next_dir;
    }

    struct CANDIDATE_SUB
    {
        /// <summary>
        /// One usable exit of a test-placed part and the point on its rectangle where that exit
        /// lies, as gathered in VirtualPlacePart.
        /// </summary>
        public DIR m_dir;
        public Vector2 m_pos;
    }

    // 生成履歴
    struct HISTORY
    {
        /// <summary>
        /// The entry point the part was placed from, not its exit.
        /// </summary>
        public Vector2 m_pos;
        public DIR m_dir;
        public IN_PART_WORK m_part;
        public ushort m_chk_dir_bit;
        /// <summary>
        /// Copy of the candidates open at this step; the backtracking branch of Generate draws
        /// alternatives from it.
        /// </summary>
        public List<CANDIDATE> m_candidate_list;
    }
    // 生成用パーツ情報
    public struct IN_PART_WORK
    {
        /// <summary>
        /// The same for a part and its mirrored copy.
        /// </summary>
        public string m_id;
        public int m_width;
        public int m_height;
        /// <summary>
        /// Openings as direction bits from DIR_BIT_FLG_ARRAY.
        /// </summary>
        public ushort m_dir_bit;
        public PART_CATEGORY m_cateogry;
        public bool m_is_mirror;
        /// <summary>
        /// Null for parts that are not cross passages; otherwise direction indices into
        /// CHECK_DIR_BIT_FLG_ARRAY.
        /// </summary>
        public int[] m_check_dir_bit_idx;
        public string m_tex_name;
    }
    #endregion
    #region ランダム
    /// <summary>
    /// Reseeded by Initialize; every random choice, including the shuffles in GetUniquePart, draws
    /// from it, so the order of calls fixes the layout for a given seed.
    /// </summary>
    static RDGRandom m_rnd;
    /// <summary>
    /// Width and height of the working region; GetRectPos accepts coordinates from 0 up to but not
    /// including these values.
    /// </summary>
    static Vector2 m_region_size;
    static List<IN_PART_WORK> m_all_part_list;
    static List<List<IN_PART_WORK>> m_room_list;
    static List<List<IN_PART_WORK>> m_pass_list;
    static List<List<IN_PART_WORK>> m_boss_list;
    #endregion
    #region 出力用
    /// <summary>
    /// Placed parts in order; a part's index gives its place in the room and passage alternation.
    /// </summary>
    static List<OUT_PART> m_out_part_list;
    static List<HISTORY> m_history_list;

    static DUNGEON_TYPE m_dungeon_type;
    /// <summary>
    /// DIR.NONE for NORMAL; otherwise set by CreateInitDir from the start point and read by
    /// ScrollDungeon and VirtualPlacePart.
    /// </summary>
    static DIR m_infinite_dir;
    #endregion
    #region リトライ用：エラー生成用
    /// <summary>
    /// Counts the Retry calls that went through; m_retry_count_max caps it.
    /// </summary>
    static int m_retry_count;
    static int m_retry_count_max;
    /// <summary>
    /// GetRectPos rejections counted by reason, one for leaving the region and one for overlapping
    /// a placed part; Initialize resets both.
    /// </summary>
    static int m_failure_count_ext_region;
    static int m_failure_count_overlapped;
    #endregion
    #region 生成位置と向きを算出
    /// <summary>
    /// The start point lies in a band one tenth of the region deep along an edge: near the top or,
    /// on a coin flip, the bottom for NORMAL and vertical layouts, and near the left or right for
    /// horizontal ones. Example: height 576 gives y from 0 to 56, or 520 to 576 after the flip.
    /// </summary>
    static void CreateInitPos( ref Vector2 _pos )
    {
        // 初回配置位置
        if( m_dungeon_type == DUNGEON_TYPE.NORMAL || m_dungeon_type == DUNGEON_TYPE.INFINITE_V )
        {
            _pos.x = m_rnd.Next( 0, (int)m_region_size.x );
            _pos.y = m_rnd.Next( 0, (int)( m_region_size.y / 10 ) );

            // Y座標
            if( m_rnd.Next( 2 ) == 1 )
            {
                _pos.y = m_region_size.y - _pos.y;
            }
        }
        if( m_dungeon_type == DUNGEON_TYPE.INFINITE_H )
        {
            _pos.x = m_rnd.Next( 0, (int)( m_region_size.x / 10 ) );
            _pos.y = m_rnd.Next( 0, (int)m_region_size.y );

            // X座標
            if( m_rnd.Next( 2 ) == 1 )
            {
                _pos.x = m_region_size.x - _pos.x;
            }
        }
    }

    /// <summary>
    /// Picks a first exit that points into the region. NORMAL splits the region into three columns
    /// and two rows and offers two directions per cell; the endless types offer the five directions
    /// that do not point toward the nearer edge and record the growth direction.
    /// </summary>
    static void CreateInitDir( Vector2 _pos, ref DIR _dir )
    {
        if( m_dungeon_type == DUNGEON_TYPE.NORMAL )
        {
            DIR[,] dir_list = new DIR[,] { { DIR.DR, DIR.R }, { DIR.DL, DIR.DR }, { DIR.L, DIR.DL },
                                           { DIR.UR, DIR.R }, { DIR.UL, DIR.UR }, { DIR.L, DIR.UL } };

            int line_w1 = (int)( m_region_size.x / 3 );
            int line_h1 = (int)( m_region_size.y / 2 );
            int line_w2 = line_w1 * 2;

            int get_dir = -1;
            // Example: 640 x 576 and start (100, 20) give line_w1 213 and line_h1 288, so cell 0
            // and a first exit of DR or R.
            if( _pos.y < line_h1 )
            {
                if( _pos.x < line_w1 )
                {
                    get_dir = 0;
                }
                else
                    if( _pos.x < line_w2 )
                {
                    get_dir = 1;
                }
                else
                {
                    get_dir = 2;
                }
            }
            else
            {
                if( _pos.x < line_w1 )
                {
                    get_dir = 3;
                }
                else
                    if( _pos.x < line_w2 )
                {
                    get_dir = 4;
                }
                else
                {
                    get_dir = 5;
                }
            }

            _dir = dir_list[get_dir, m_rnd.Next( 2 )];
        }

        if( m_dungeon_type == DUNGEON_TYPE.INFINITE_V )
        {
            DIR[,] dir_list = new DIR[,] { { DIR.L, DIR.DL, DIR.D, DIR.DR, DIR.R }, { DIR.L, DIR.UL, DIR.U, DIR.UR, DIR.R } };
            int line_h = (int)( m_region_size.y / 2 );

            int get_dir = -1;
            if( _pos.y < line_h )
            {
                get_dir = 0;
                // Starting in the top half means the chain grows downward.
                m_infinite_dir = DIR.D;
            }
            else
            {
                get_dir = 1;
                m_infinite_dir = DIR.U;
            }

            _dir = dir_list[get_dir, m_rnd.Next( 5 )];
        }

        if( m_dungeon_type == DUNGEON_TYPE.INFINITE_H )
        {
            DIR[,] dir_list = new DIR[,] { { DIR.U, DIR.UR, DIR.R, DIR.DR, DIR.D }, { DIR.U, DIR.UL, DIR.L, DIR.DL, DIR.D } };
            int line_w = (int)( m_region_size.x / 2 );

            int get_dir = -1;
            if( _pos.x < line_w )
            {
                get_dir = 0;
                m_infinite_dir = DIR.R;
            }
            else
            {
                get_dir = 1;
                m_infinite_dir = DIR.L;
            }

            _dir = dir_list[get_dir, m_rnd.Next( 5 )];
        }
    }
    #endregion
    #region 配置する
    /// <summary>
    /// Real placement: the same offset and GetRectPos test as VirtualPlacePart, which also resolves
    /// the rectangle point the next part starts from.
    /// </summary>
    static bool PlacePart( Vector2 _in_pos, DIR _in_dir, DIR _in_dir_rev, IN_PART_WORK _part, ref Vector2 _out_pos, DIR _out_dir, ref RECT _out_rect )
    {
        Vector2 part_size;
        part_size.x = _part.m_width;
        part_size.y = _part.m_height;

        // Shift the entry point by HV_PASS_OFFSET along the travel direction: up lowers y, right
        // raises x, down raises y, left lowers x.
        if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & HV_DIR_FLG ) > 0 )
        {
            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[2] ) > 0 )
            {
                _in_pos.y -= HV_PASS_OFFSET;
            }

            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[5] ) > 0 )
            {
                _in_pos.x += HV_PASS_OFFSET;
            }

            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[7] ) > 0 )
            {
                _in_pos.y += HV_PASS_OFFSET;
            }

            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[4] ) > 0 )
            {
                _in_pos.x -= HV_PASS_OFFSET;
            }
        }

        RECT out_rect = new RECT();
        out_rect.m_lt.x = -1;
        out_rect.m_lt.y = -1;
        out_rect.m_rb.x = -1;
        out_rect.m_rb.y = -1;

        if( GetRectPos( DIR_BIT_FLG_ARRAY[(int)_in_dir],
                        DIR_BIT_FLG_ARRAY[(int)_in_dir_rev],
                        _in_pos,
                        part_size,
                        ref out_rect ) == false )
        {
            return false;
        }

        // For a cross passage, when the chosen exit's bit lies in one of its masks, the exit point
        // is taken at that mask's own direction index instead of at _out_dir; a later match
        // replaces an earlier one.
        DIR next_pos = _out_dir;
        if( _part.m_check_dir_bit_idx != null )
        {
            for( int i = 0; i < 2; i++ )
            {
                if( ( CHECK_DIR_BIT_FLG_ARRAY[_part.m_check_dir_bit_idx[i]] & DIR_BIT_FLG_ARRAY[(int)_out_dir] ) > 0 )
                {
                    next_pos = (DIR)( _part.m_check_dir_bit_idx[i] );
                }
            }
        }

        // GetExitPoint maps the direction to a corner or edge midpoint of the rectangle.
        GetExitPoint( next_pos, out_rect, ref _out_pos );

        // Only the top-left corner is passed back; the caller rebuilds the extent from the part's
        // size.
        _out_rect.m_lt.x = out_rect.m_lt.x;
        _out_rect.m_lt.y = out_rect.m_lt.y;

        return true;
    }
    #endregion
    #region 仮想的に配置する
    /// <summary>
    /// Test-places a part without recording it and returns the exit to continue from, or DIR.NONE
    /// when the part does not fit, has no usable exit, exits next to an earlier entry point, or
    /// leaves no room for the part after it.
    /// </summary>
    static DIR VirtualPlacePart( DIR _in_dir, DIR _in_dir_rev, Vector2 _in_pos, IN_PART_WORK _part )
    {
        DIR next_dir = DIR.NONE;

        Vector2 part_size = new Vector2( _part.m_width, _part.m_height );

        if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & HV_DIR_FLG ) > 0 )
        {
            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[2] ) > 0 )
            {
                _in_pos.y -= HV_PASS_OFFSET;
            }

            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[5] ) > 0 )
            {
                _in_pos.x += HV_PASS_OFFSET;
            }

            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[7] ) > 0 )
            {
                _in_pos.y += HV_PASS_OFFSET;
            }

            if( ( DIR_BIT_FLG_ARRAY[(int)_in_dir] & DIR_BIT_FLG_ARRAY[4] ) > 0 )
            {
                _in_pos.x -= HV_PASS_OFFSET;
            }
        }

        RECT out_rect = new RECT( -1, -1, -1, -1 );

        if( GetRectPos( DIR_BIT_FLG_ARRAY[(int)_in_dir], 
                        DIR_BIT_FLG_ARRAY[(int)_in_dir_rev], 
                        _in_pos, 
                        part_size, 
                        ref out_rect ) == false )
        {
            return next_dir;
        }

        // 候補選択
        ushort dir_bit = _part.m_dir_bit;
        // For cross passages the exit point is the rectangle point in the direction opposite the
        // travel direction, used for every exit; it stays (-1, -1) for ordinary parts so each exit
        // gets its own point.
        Vector2 chk_dir_pos = new Vector2( -1, -1 );

        ushort overwrite_dir_flg = 0;

        // Masks of cross indices other than the travel direction widen the set of exits, while the
        // mask whose index equals the travel direction is excluded.
        if( _part.m_check_dir_bit_idx != null )
        {
            for( int i = 0; i < 2; i++ )
            {
                if( _part.m_check_dir_bit_idx[i] != (int)_in_dir )
                {
                    dir_bit |= CHECK_DIR_BIT_FLG_ARRAY[_part.m_check_dir_bit_idx[i]];
                }
                else
                {
                    overwrite_dir_flg |= CHECK_DIR_BIT_FLG_ARRAY[_part.m_check_dir_bit_idx[i]];
                }
            }

            DIR check_dir_pos = (DIR)( DIR.NUM - _in_dir );
            GetExitPoint( check_dir_pos, out_rect, ref chk_dir_pos );
        }

        // Endless layouts also drop the exits in the mask of the direction opposite the growth
        // direction, keeping the chain from turning back.
        if( m_dungeon_type != DUNGEON_TYPE.NORMAL )
        {
            overwrite_dir_flg |= CHECK_DIR_BIT_FLG_ARRAY[( DIR.NUM - m_infinite_dir )];
        }

        List<CANDIDATE_SUB> cand_list = new List<CANDIDATE_SUB>();
        CANDIDATE_SUB sub_cand;
        sub_cand = new CANDIDATE_SUB();

        for( int check_dir = 1; check_dir < 9; check_dir++ )
        {
            if( ( overwrite_dir_flg & DIR_BIT_FLG_ARRAY[check_dir] ) > 0 )
            {
                continue;
            }

            if( ( dir_bit & DIR_BIT_FLG_ARRAY[check_dir] ) > 0 )
            {
                Vector2 out_dir_pos = new Vector2( -1, -1 );

                if( chk_dir_pos.x < 0 || chk_dir_pos.y < 0 )
                {
                    GetExitPoint( (DIR)check_dir, out_rect, ref out_dir_pos );
                }
                else
                {
                    out_dir_pos = chk_dir_pos;
                }

                // Exits that GetExitPoint places at negative coordinates are not offered.
                if( out_dir_pos.x < 0 || out_dir_pos.y < 0 )
                {
                    continue;
                }

                sub_cand.m_dir = (DIR)check_dir;
                sub_cand.m_pos = out_dir_pos;

                cand_list.Add( sub_cand );
            }
        }

        if( cand_list.Count <= 0 )
        {
            return next_dir;
        }

        int next_cand = -1;

        if( next_cand < 0 )
        {
            // One exit is chosen at random and only that one is tested further; if it fails, other
            // exits of the same part are not tried.
            next_cand = m_rnd.Next( cand_list.Count );
        }

        if( next_cand < 0 )
        {
            return next_dir;
        }

        {
            int outpos_x = -1;
            int outpos_y = -1;

            // Rejects the exit if any history entry point lies on one of the eight integer points
            // around it; the exact point itself is not tested.
            for( int y = 0; y < 3; y++ )
            {
                for( int x = 0; x < 3; x++ )
                {
                    if( y == 1 && x == 1 )
                    {
                        continue;
                    }

                    outpos_x = (int)( cand_list[next_cand].m_pos.x + x - 1 );
                    outpos_y = (int)( cand_list[next_cand].m_pos.y + y - 1 );

                    if( m_history_list.Exists( hist => hist.m_pos.x == outpos_x && hist.m_pos.y == outpos_y ) )
                    {
                        return next_dir;
                    }
                }
            }
        }

        // 残りスペースにおけるかチェックしておく
        bool is_success = false;

        List<IN_PART_WORK> check_list = new List<IN_PART_WORK>();

        // The next part must enter through the side opposite the chosen exit.
        DIR test_in_dir_rev = (DIR)( DIR.NUM - cand_list[next_cand].m_dir );

        // After a room a passage must fit, after a passage a room; for a boss or any other
        // category the look-ahead is skipped. One fitting part is enough.
        if( _part.m_cateogry == PART_CATEGORY.ROOM )
        {
            check_list = m_pass_list[(int)test_in_dir_rev];
        }
        else
        if( _part.m_cateogry == PART_CATEGORY.PASS )
        {
            check_list = m_room_list[(int)test_in_dir_rev];
        }
        else
        {
            is_success = true;
        }
        
        foreach( IN_PART_WORK p in check_list )
        {
            Vector2 test_part_size = new Vector2( p.m_width, p.m_height );

            DIR test_in_pos_rev = (DIR)( DIR.NUM - cand_list[next_cand].m_dir );

            // Cross passages are tried with each entry side from any mask containing the exit
            // direction, as CreateCandidateList would offer them.
            if( p.m_check_dir_bit_idx != null )
            {
                for( int i = 0; i < 2 && is_success == false; i++ )
                {
                    if( ( CHECK_DIR_BIT_FLG_ARRAY[p.m_check_dir_bit_idx[i]] & DIR_BIT_FLG_ARRAY[(int)cand_list[next_cand].m_dir] ) > 0 )
                    {
                        for( int j = 1; j < 9 && is_success == false; j++ )
                        {
                            if( ( CHECK_DIR_BIT_FLG_ARRAY[p.m_check_dir_bit_idx[i]] & DIR_BIT_FLG_ARRAY[j] ) > 0 )
                            {
                                test_in_pos_rev = DIR.NUM - j;

                                // GetRectPos also raises the failure counters here, so they
                                // include look-ahead rejections, and it overwrites out_rect, which
                                // is not read again.
                                if( GetRectPos( DIR_BIT_FLG_ARRAY[(int)cand_list[next_cand].m_dir],
                                    DIR_BIT_FLG_ARRAY[(int)test_in_pos_rev],
                                    cand_list[next_cand].m_pos,
                                    test_part_size,
                                    ref out_rect ) == true )
                                {
                                    is_success = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if( GetRectPos( DIR_BIT_FLG_ARRAY[(int)cand_list[next_cand].m_dir],
                                DIR_BIT_FLG_ARRAY[(int)test_in_pos_rev],
                                cand_list[next_cand].m_pos,
                                test_part_size,
                                ref out_rect ) == true )
                {
                    is_success = true;
                    break;
                }
            }
        }

        if( is_success == true )
        {
            // The returned exit is the one that the look-ahead checked.
            next_dir = cand_list[next_cand].m_dir;
        }

        return next_dir;
    }
    #endregion
    #region 四角生成
    /// <summary>
    /// Builds the rectangle of a part of _size entered at _pos, where _in_dir_flg is the travel
    /// direction and _in_dir_rev_flg the side of the part holding the entry, then requires it
    /// inside the region and clear of placed parts. Axes that no branch sets keep the values _rect
    /// came in with.
    /// </summary>
    static bool GetRectPos( ushort _in_dir_flg, ushort _in_dir_rev_flg, Vector2 _pos, Vector2 _size, ref RECT _rect )
    {
        // up
        if( ( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[2] ) > 0 ) )
        {
            // center
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[7] ) > 0 ) )
            {
                // Travelling up with the entry at the bottom centre. Example: pos (100, 200) and
                // size (40, 30) give (80, 170) to (120, 200).
                _rect.m_lt.x = _pos.x - _size.x / 2;
                _rect.m_rb.x = _pos.x + _size.x / 2;
            }
            // right
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[6] ) > 0 ) )
            {
                // Entry at the part's bottom-left corner.
                _rect.m_lt.x = _pos.x;
                _rect.m_rb.x = _pos.x + _size.x;
            }
            // left
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[8] ) > 0 ) )
            {
                _rect.m_lt.x = _pos.x - _size.x;
                _rect.m_rb.x = _pos.x;
            }

            _rect.m_lt.y = _pos.y - _size.y;
            _rect.m_rb.y = _pos.y;
        }

        // ur
        if( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[3] ) > 0 )
        {
            // Diagonal travel ignores the entry side: the part's bottom-left corner sits on _pos.
            _rect.m_lt.x = _pos.x;
            _rect.m_rb.x = _pos.x + _size.x;
            _rect.m_lt.y = _pos.y - _size.y;
            _rect.m_rb.y = _pos.y;
        }
        // right
        if( ( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[5] ) > 0 ) )
        {
            // center
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[4] ) > 0 ) )
            {
                _rect.m_lt.y = _pos.y - _size.y / 2;
                _rect.m_rb.y = _pos.y + _size.y / 2;
            }
            // down
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[1] ) > 0 ) )
            {
                _rect.m_lt.y = _pos.y;
                _rect.m_rb.y = _pos.y + _size.y;
            }
            // up
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[6] ) > 0 ) )
            {
                _rect.m_lt.y = _pos.y - _size.y;
                _rect.m_rb.y = _pos.y;
            }

            _rect.m_lt.x = _pos.x;
            _rect.m_rb.x = _pos.x + _size.x;
        }
        // dr
        if( ( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[8] ) > 0 ) )
        {
            _rect.m_lt.x = _pos.x;
            _rect.m_rb.x = _pos.x + _size.x;
            _rect.m_lt.y = _pos.y;
            _rect.m_rb.y = _pos.y + _size.y;
        }
        // down
        if( ( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[7] ) > 0 ) )
        {
            // center
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[2] ) > 0 ) )
            {
                _rect.m_lt.x = _pos.x - _size.x / 2;
                _rect.m_rb.x = _pos.x + _size.x / 2;
            }
            // right
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[1] ) > 0 ) )
            {
                _rect.m_lt.x = _pos.x;
                _rect.m_rb.x = _pos.x + _size.x;
            }
            // left
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[3] ) > 0 ) )
            {
                _rect.m_lt.x = _pos.x - _size.x;
                _rect.m_rb.x = _pos.x;
            }

            _rect.m_lt.y = _pos.y;
            _rect.m_rb.y = _pos.y + _size.y;
        }
        //dl
        if( ( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[6] ) > 0 ) )
        {
            _rect.m_lt.x = _pos.x - _size.x;
            _rect.m_rb.x = _pos.x;
            _rect.m_lt.y = _pos.y;
            _rect.m_rb.y = _pos.y + _size.y;
        }
        // left
        if( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[4] ) > 0 )
        {
            // center
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[5] ) > 0 ) )
            {
                _rect.m_lt.y = _pos.y - _size.y / 2;
                _rect.m_rb.y = _pos.y + _size.y / 2;
            }
            // down
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[3] ) > 0 ) )
            {
                _rect.m_lt.y = _pos.y;
                _rect.m_rb.y = _pos.y + _size.y;
            }
            // up
            if( ( ( _in_dir_rev_flg & DIR_BIT_FLG_ARRAY[8] ) > 0 ) )
            {
                _rect.m_lt.y = _pos.y - _size.y;
                _rect.m_rb.y = _pos.y;
            }

            _rect.m_lt.x = _pos.x - _size.x;
            _rect.m_rb.x = _pos.x;
        }
        // ul
        if( ( _in_dir_flg & DIR_BIT_FLG_ARRAY[1] ) > 0 )
        {
            _rect.m_lt.x = _pos.x - _size.x;
            _rect.m_rb.x = _pos.x;
            _rect.m_lt.y = _pos.y - _size.y;
            _rect.m_rb.y = _pos.y;
        }

        // Every edge must lie in [0, region size); a rectangle reaching exactly to the far edge is
        // rejected too.
        if( _rect.m_lt.x < 0 || _rect.m_rb.x < 0 ||
            _rect.m_lt.x >= m_region_size.x || _rect.m_rb.x >= m_region_size.x || 
            _rect.m_rb.y < 0 || _rect.m_lt.y < 0 || 
            _rect.m_rb.y >= m_region_size.y || _rect.m_lt.y >= m_region_size.y )
        {
            m_failure_count_ext_region++;
            return false;
        }

        // Overlap is tested only after the bounds check, so each rejection raises exactly one
        // counter.
        if( CheckExistPart( _rect ) == false )
        {
            m_failure_count_overlapped++;
            return false;
        }

        return true;
    }
    #endregion
    #region 入口を指定の場所に出力する
    /// <summary>
    /// Maps a direction to the matching point of the rectangle: corners for diagonals, edge
    /// midpoints for U, D, L and R, and (-1, -1) for DIR.NONE. Example: rect (80, 170)-(120, 200)
    /// and U give (100, 170).
    /// </summary>
    static void GetExitPoint( DIR _out_dir, RECT _rect, ref Vector2 _out_pos )
    {
        float[] offset_x = { -1,
                             _rect.m_lt.x,
                             _rect.m_lt.x + ( _rect.m_rb.x - _rect.m_lt.x ) / 2,
                             _rect.m_rb.x,
                             _rect.m_lt.x,
                             _rect.m_rb.x,
                             _rect.m_lt.x,
                             _rect.m_lt.x + ( _rect.m_rb.x - _rect.m_lt.x ) / 2,
                             _rect.m_rb.x };

        float[] offset_y = { -1,
                             _rect.m_lt.y,
                             _rect.m_lt.y,
                             _rect.m_lt.y,
                             _rect.m_lt.y + ( _rect.m_rb.y - _rect.m_lt.y ) / 2,
                             _rect.m_lt.y + ( _rect.m_rb.y - _rect.m_lt.y ) / 2,
                             _rect.m_rb.y,
                             _rect.m_rb.y,
                             _rect.m_rb.y };

        _out_pos.x = offset_x[(int)_out_dir];
        _out_pos.y = offset_y[(int)_out_dir];
    }
    #endregion
    #region 次の候補リストを作る
    /// <summary>
    /// Lists every placement VirtualPlacePart accepts at the current point. The category follows
    /// the position in the chain: the last slot takes a boss, odd slots passages and even slots
    /// rooms.
    /// </summary>
    static void CreateCandidateList( Vector2 _cur_pos, DIR _cur_dir, DIR _cur_dir_rev, int _total_count, ref List<CANDIDATE> _candidate_list )
    {
        List<IN_PART_WORK> search_list;

        if( m_out_part_list.Count == _total_count - 1 &&
            m_boss_list.Count > 0 )
        {
            search_list = m_boss_list[(int)_cur_dir_rev];
        }

        else
        if( m_out_part_list.Count % 2 == 1 )
        {
            search_list = m_pass_list[(int)_cur_dir_rev];
        }
        else
        {
            search_list = m_room_list[(int)_cur_dir_rev];
        }

        CANDIDATE can;
        can = new CANDIDATE();

        foreach( IN_PART_WORK t in search_list )
        {
            // A part is skipped when its texture matches the part two back, the previous one of
            // the same category, so it does not share a texture with it; mirrored copies share the
            // texture.
            if( m_out_part_list.Count > 1 )
            {
                if( t.m_tex_name == m_out_part_list[m_out_part_list.Count - 2].m_tex_name )
                {
                    continue;
                }
            }

            can.m_part = t;

            // A cross passage is offered once per entry side in any of its masks that contains the
            // required side, each with its own VirtualPlacePart result.
            if( t.m_check_dir_bit_idx != null )
            {
                for( int i = 0; i < 2; i++ )
                {
                    if( ( CHECK_DIR_BIT_FLG_ARRAY[t.m_check_dir_bit_idx[i]] & DIR_BIT_FLG_ARRAY[(int)_cur_dir_rev] ) > 0 )
                    {
                        for( int j = 1; j < 9; j++ )
                        {
                            if( ( CHECK_DIR_BIT_FLG_ARRAY[t.m_check_dir_bit_idx[i]] & DIR_BIT_FLG_ARRAY[j] ) > 0 )
                            {
                                can.m_cur_dir_rev = DIR.NUM - j;
                                // Each call draws random numbers, so the order of parts and
                                // directions here shapes the whole random sequence.
                                can.m_next_dir = VirtualPlacePart( _cur_dir, can.m_cur_dir_rev, _cur_pos, t );

                                if( can.m_next_dir != DIR.NONE )
                                {
                                    _candidate_list.Add( can );
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                can.m_cur_dir_rev = _cur_dir_rev;
                can.m_next_dir = VirtualPlacePart( _cur_dir, can.m_cur_dir_rev, _cur_pos, t );

                if( can.m_next_dir != DIR.NONE )
                {
                    _candidate_list.Add( can );
                }
            }
        }
    }
    #endregion
    #region リトライ
    /// <summary>
    /// Spends one unit of the retry budget to step back: with two or more parts it drops the last
    /// part and resumes from the entry point and direction stored in the history entry that is now
    /// last; otherwise it clears everything and draws a new start. Returns false, changing nothing,
    /// once the budget is spent.
    /// </summary>
    static bool Retry( ref Vector2 _cur_pos, ref DIR _cur_dir )
    {
        // Example: with a max of 100, the 100th retry is allowed and the 101st is refused.
        if( m_retry_count + 1 > m_retry_count_max )
        {
            return false;
        }

        m_retry_count++;

        if( m_out_part_list.Count > 1 )
        {
            m_out_part_list.RemoveAt( m_out_part_list.Count - 1 );
            m_history_list.RemoveAt( m_history_list.Count - 1 );

            _cur_pos.x = m_history_list[m_history_list.Count - 1].m_pos.x;
            _cur_pos.y = m_history_list[m_history_list.Count - 1].m_pos.y;

            _cur_dir = m_history_list[m_history_list.Count - 1].m_dir;
        }
        else
        {
            m_out_part_list.Clear();
            m_history_list.Clear();

            CreateInitPos( ref _cur_pos );
            CreateInitDir( _cur_pos, ref _cur_dir );
        }

        return true;
    }
    #endregion
    #region ダンジョンループ用スクロール
    /// <summary>
    /// Keeps an endless layout in the region by moving the current point, every placed part and
    /// every history point back by half the region once the point crosses the middle plus one unit
    /// in the growth direction. Example: height 576, growth D and y 300 move everything up by 288,
    /// leaving y 12. History moves too, so the spacing test in VirtualPlacePart still lines up.
    /// </summary>
    static void ScrollDungeon( ref Vector2 _cur_pos )
    {
        if( m_infinite_dir == DIR.D )
        {
            if( _cur_pos.y > m_region_size.y / 2 + 1 )
            {
                _cur_pos.y -= m_region_size.y / 2;

                for( int i = 0; i < m_out_part_list.Count; i++ )
                {
                    OUT_PART p = m_out_part_list[i];
                    p.m_pos_y -= m_region_size.y / 2;

                    m_out_part_list[i] = p;
                }

                for( int i = 0; i < m_history_list.Count; i++ )
                {
                    HISTORY h = m_history_list[i];
                    h.m_pos.y -= m_region_size.y / 2;

                    m_history_list[i] = h;
                }
            }
        }
        if( m_infinite_dir == DIR.U )
        {
            if( _cur_pos.y < m_region_size.y / 2 + 1 )
            {
                _cur_pos.y += m_region_size.y / 2;

                for( int i = 0; i < m_out_part_list.Count; i++ )
                {
                    OUT_PART p = m_out_part_list[i];
                    p.m_pos_y += m_region_size.y / 2;

                    m_out_part_list[i] = p;
                }

                for( int i = 0; i < m_history_list.Count; i++ )
                {
                    HISTORY h = m_history_list[i];
                    h.m_pos.y += m_region_size.y / 2;

                    m_history_list[i] = h;
                }
            }
        }
        if( m_infinite_dir == DIR.R )
        {
            if( _cur_pos.x > m_region_size.x / 2 + 1 )
            {
                _cur_pos.x -= m_region_size.x / 2;

                for( int i = 0; i < m_out_part_list.Count; i++ )
                {
                    OUT_PART p = m_out_part_list[i];
                    p.m_pos_x -= m_region_size.x / 2;

                    m_out_part_list[i] = p;
                }

                for( int i = 0; i < m_history_list.Count; i++ )
                {
                    HISTORY h = m_history_list[i];
                    h.m_pos.x -= m_region_size.x / 2;

                    m_history_list[i] = h;
                }
            }
        }
        if( m_infinite_dir == DIR.L )
        {
            if( _cur_pos.x < m_region_size.x / 2 + 1 )
            {
                _cur_pos.x += m_region_size.x / 2;

                for( int i = 0; i < m_out_part_list.Count; i++ )
                {
                    OUT_PART p = m_out_part_list[i];
                    p.m_pos_x += m_region_size.x / 2;

                    m_out_part_list[i] = p;
                }

                for( int i = 0; i < m_history_list.Count; i++ )
                {
                    HISTORY h = m_history_list[i];
                    h.m_pos.x += m_region_size.x / 2;

                    m_history_list[i] = h;
                }
            }
        }
    }
    #endregion
    #region すでに判定範囲に存在するか
    /// <summary>
    /// A new rectangle is refused if it strictly overlaps any placed part; rectangles that only
    /// share an edge pass. Example: x from 0 to 10 and from 10 to 20 do not overlap because 10 &lt;
    /// 10 is false.
    /// </summary>
    static bool CheckExistPart(RECT _rect)
    {
        foreach( OUT_PART l in m_out_part_list )
        {
            RECT test_rect = new RECT( l.m_pos_x, l.m_pos_y,
                                      l.m_pos_x + l.m_width, l.m_pos_y + l.m_height );

            if( _rect.m_lt.x < test_rect.m_rb.x && 
                test_rect.m_lt.x < _rect.m_rb.x && 
                _rect.m_lt.y < test_rect.m_rb.y && 
                test_rect.m_lt.y < _rect.m_rb.y )
            {
                return false;
            }
        }

        return true;
    }
    #endregion
    #region フラグ反転
    /// <summary>
    /// Maps each set direction bit to the opposite direction's bit (index 9 - i), e.g. L to R and
    /// UL to DR.
    /// </summary>
    static ushort GetReverseDirBit( ushort _dir_bit )
    {
        ushort out_dir_bit = 0;

        for( int i = 1; i < 9; i++ )
        {
            if( ( _dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 )
            {
                out_dir_bit |= DIR_BIT_FLG_ARRAY[9 - i];
            }
        }

        return out_dir_bit;
    }

    /// <summary>
    /// Mirrors openings left to right: UL and UR, L and R, DL and DR swap, while U and D stay.
    /// Example: openings L and D become R and D.
    /// </summary>
    static ushort GetFlipXDirBit( ushort _dir_bit )
    {
        int[] convert = { 0, 3, 2, 1, 5, 4, 8, 7, 6 };
        ushort out_dir_bit = 0;

        for( int i = 1; i < 9; i++ )
        {
            if( ( _dir_bit & DIR_BIT_FLG_ARRAY[i] ) > 0 )
            {
                out_dir_bit |= DIR_BIT_FLG_ARRAY[convert[i]];
            }
        }

        return out_dir_bit;
    }
    #endregion
    #region 一部屋配置ならそれのみから、ループ用に生成するなら未使用のみから、候補部屋をランダムで
    /// <summary>
    /// Shuffles a copy of the candidates with a Fisher-Yates pass on m_rnd, leaving the caller's
    /// list order untouched. Endless layouts take the first entry; NORMAL layouts take the first
    /// whose part id is not yet placed, so a part and its mirrored copy appear at most once per
    /// dungeon, and fail when none is left.
    /// </summary>
    static bool GetUniquePart( ref CANDIDATE _candidate, List<CANDIDATE> _candidate_list )
    {
        if( _candidate_list.Count == 0 )
        {
            return false;
        }

        List<CANDIDATE> sorted_list = new List<CANDIDATE>( _candidate_list );
        for( int i = sorted_list.Count - 1; i > 0; i-- )
        {
            int j = m_rnd.Next( i + 1 );
            CANDIDATE tmp = sorted_list[i];
            sorted_list[i] = sorted_list[j];
            sorted_list[j] = tmp;
        }

        CANDIDATE candidate_tmp = sorted_list[0];

        // ステージ生成なら関係なし
        if( m_dungeon_type != DUNGEON_TYPE.NORMAL )
        {
            _candidate = candidate_tmp;
            return true;
        }

        // The loop tests the first shuffled entry again, then drops used entries from the front
        // until an unused id appears.
        if( m_out_part_list.Exists( x => x.m_id == candidate_tmp.m_part.m_id ) == true )
        {
            while( sorted_list.Count > 0 )
            {
                candidate_tmp = sorted_list[0];

                if( m_out_part_list.Exists( x => x.m_id == candidate_tmp.m_part.m_id ) == false )
                {
                    _candidate = candidate_tmp;
                    return true;
                }

                sorted_list.RemoveAt( 0 );
            }

            return false;
        }

        _candidate = candidate_tmp;
        return true;
    }
    #endregion
    #endregion
}
