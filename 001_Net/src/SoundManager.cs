/*
 * Static sound manager that keeps ref-counted ADX cue-sheet sets, the list of live sounds,
 * per-category volumes and one current BGM, with a MonoBehaviour singleton whose Update ticks
 * sounds, removes ended ones and starts pending BGM. The Play overloads resolve a cue by ID or
 * name, either in a given set or by scanning every loaded set, and then __PlayADX, __Play and
 * __PlayInternal build a GameObject with a CriAtomSource, register the sound and make it the BGM
 * when its type is BGM. A BGM can be reserved to start once no BGM is playing, interrupted and
 * resumed later, or pushed and popped on a layer stack that records each BGM's status per layer.
 * When Awake finds no Pro license, loading and playing return null and unloading reports success
 * without acting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// サウンド(ADX)
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Inspector references whose game objects Awake activates, only on the first instance; each
    /// may be left null.
    /// </summary>
    public CriWareInitializer m_CriWareInitializer;
    public CriWareErrorHandler m_CriWareErrorHandler;
    public CriAtom m_CriAromAcf;

    // SoundManagerインスタンス
    static List<SoundSetLoader> m_LoaderResvAwake = new List<SoundSetLoader>();
    /// <summary>
    /// Set by the first Awake and cleared by that instance's OnDestroy; loaders queued before it is
    /// set are run in Awake.
    /// </summary>
    static SoundManager m_inst = null;

    // 管理しているSoundSet素材
    static ArrayList m_SoundSetList = new ArrayList();
    // 管理しているSoundのリスト
    static List<SoundDataForManager> m_SoundDataList = new List<SoundDataForManager>();

    // 管理している音量CATEGORY情報
    static List<SoundCategory> m_CategoryList = new List<SoundCategory>(); // 音量CATEGORY情報クラス

    // スリープ処理の時にフェード時間
    static float[] m_sleep_category_volume = null;
    /// <summary>
    /// Read by callers through GetSleepFadeInitTime; nothing in this class changes it.
    /// </summary>
    static float m_sleep_fade_init_time = 0.5f;

    // BGM
    static SoundData m_BGM = null;

    /// <summary>
    /// Name and ID are mutually exclusive: each ReserveBGM overload clears the other. A null name
    /// and an ID of -1 mean nothing is reserved.
    /// </summary>
    static string m_ReserveBGM_Name = null;
    static int m_ReserveBGM_ID = -1;
    static float m_ReserveBGM_FadeInTime = 0.0f;

    /// <summary>
    /// Resumed by Update with m_InterruptResumeFadeIn once the current BGM is no longer playing.
    /// </summary>
    static SoundData m_BeInterruptedBGM = null;
    static float m_InterruptResumeFadeIn = 0.0f;

    // 音管理レイヤー
    static bool m_is_unity_pro = false;
    /// <summary>
    /// Records the BGM status at each PushBGM so that PopBGM can restore it and Update can keep
    /// ended sounds that a lower layer still refers to.
    /// </summary>
    static SoundLayer m_SoundLayer = new SoundLayer();

    // プッシュ/ポップ演出中のBGM
    static SoundData m_PushingBGM = null;
    /// <summary>
    /// Set only when a push or pop uses a positive fade time; Update clears each one once its fade
    /// has finished.
    /// </summary>
    static SoundData m_PopingBGM = null;


    /// <summary>
    /// SoundSet素材のロード
    /// </summary>
    static public SoundSet LoadSoundSet(string _name)
    {
        // m_is_unity_pro is set only in Awake, so a call made before Awake also returns null.
        if (!m_is_unity_pro)
        {
            return null;
        }

        // チェック
        if (string.IsNullOrEmpty(_name))
        {
            Debug.LogError("[Sound] LoadSoundSet Name is Empty.");
            return null;
        }

        // すでにRefCountが＋１の状態
        SoundSet ret = SearchSoundSet(_name);
        // A set that is already loaded is shared, so every successful load must be matched by one
        // UnloadSoundSet call.
        if (ret != null)
        {
            ret.RefCound += 1;
            return ret;
        }

        SoundSetForManager res = null;

        // ADX
        res = new SoundSetADX();

        // On failure, the new set is not added to the list and null is returned.
        if (res.LoadSoundSet(_name))
        {
            // Resource登録
            res.RefCound = 1;
            m_SoundSetList.Add(res);
            return res;
        }

        return null;
    }

    /// <summary>
    /// SoundSet素材のアンロード(SoundSetインスタンスから参照)
    /// </summary>
    static public bool UnloadSoundSet(SoundSet _sndset)
    {
        if (!m_is_unity_pro)
        {
            return true;
        }

        // Matches by reference. Example: a set loaded twice has RefCound 2; the first unload
        // leaves 1 and returns true, and the second reaches 0, stops its sounds, releases the cue
        // sheet and removes the set. RemoveAt inside the loop is followed straight by return, so
        // the cached count is never read again.
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            SoundSetForManager sndset = m_SoundSetList[i] as SoundSetForManager;
            if (sndset != null)
            {
                if (sndset == _sndset)
                {
                    int ref_cnt = sndset.RefCound;

                    ref_cnt--;
                    sndset.RefCound = ref_cnt;

                    if (ref_cnt == 0)
                    {
                        __UnloadSoundSet(sndset);
                        m_SoundSetList.RemoveAt(i);
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// SoundSet素材のアンロード(SoundSetの名前から参照)
    /// </summary>
    static public bool UnloadSoundSet(string _name)
    {
        if (!m_is_unity_pro)
        {
            return true;
        }

        // Same as the reference overload, but the first set whose name matches is the one counted
        // down. Returns false when no name matches.
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            SoundSetForManager sndset = m_SoundSetList[i] as SoundSetForManager;
            if (sndset != null)
            {
                if (sndset.GetSoundSetName() == _name)
                {
                    int ref_cnt = sndset.RefCound;

                    ref_cnt--;
                    sndset.RefCound = ref_cnt;

                    if (ref_cnt == 0)
                    {
                        __UnloadSoundSet(sndset);
                        m_SoundSetList.RemoveAt(i);
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// SoundSet素材検索(名前検索)
    /// </summary>
    static public SoundSet SearchSoundSet(string _name)
    {
        // リスト検索
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            // Returns the first listed set with that name. Sets are added only by LoadSoundSet,
            // which reuses a set that is already listed under the name.
            SoundSet res = m_SoundSetList[i] as SoundSet;
            if (res.GetSoundSetName() == _name)
            {
                return res;
            }
        }

        return null;
    }

    /// <summary>
    /// サウンドを検索して取得する(名前指定)
    /// </summary>
    static public SoundData SearchSoundData(string _name)
    {
        // リスト検索
        for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
        {
            // Linear scan; the first of several live sounds with the same name is returned.
            SoundDataForManager nowsnd = m_SoundDataList[i];
            if (nowsnd.GetSoundName() == _name)
            {
                return nowsnd;
            }
        }

        return null;
    }

    /// <summary>
    /// サウンドを検索して取得する(ID指定)
    /// </summary>
    static public SoundData SearchSoundData(int _id)
    {
        // リスト検索
        for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
        {
            SoundDataForManager nowsnd = m_SoundDataList[i];
            if (nowsnd.GetSoundID() == _id)
            {
                return nowsnd;
            }
        }

        return null;
    }

    /// <summary>
    /// ManagerでManageしているSoundを全て停止
    /// </summary>
    static public void StopAll(float _fade_time = 0.0f)
    {
        for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
        {
            // Only starts each stop. The sounds stay in the list until Update sees them ended, and
            // longer if a lower layer still records them.
            m_SoundDataList[i].Stop(_fade_time);
        }
    }

    /// <summary>
    /// ManagerでManageしているSoundが即時停止しているか
    /// </summary>
    static public bool IsStopAll()
    {
        // Stays false until Update has removed every ended sound, including after StopAll. Sounds
        // kept because a lower layer records them also keep it false.
        return m_SoundDataList.Count == 0;
    }

    /// <summary>
    /// Playコマンド
    /// </summary>
    static public SoundData Play(SND_TYP _typ, SoundSet _sndset, int _id, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f)
    {
        SoundData ret = null;

        // Any direct BGM Play cancels a pending reserved BGM, including the calls Update makes to play
        // the reservation itself.
        if (_typ == SND_TYP.SND_TYP_BGM)
        {
            m_ReserveBGM_Name = null;
            m_ReserveBGM_ID = -1;
            m_ReserveBGM_FadeInTime = 0.0f;
        }

        // Only ADX sets can play; any other set, or null, gives null. The BGM reservation has
        // still been cleared at this point.
        SoundSetADX sndset = _sndset as SoundSetADX;
        if (sndset != null)
        {
            ret = __PlayADX(sndset, _typ, _id, null, _ini_vol, _fade_in, _pause_fade);
        }

        return ret;
    }

    /// <summary>
    /// Playコマンド
    /// </summary>
    static public SoundData Play(SND_TYP _typ, SoundSet _sndset, string _name, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f)
    {
        SoundData ret = null;

        // Clears any reserved BGM, as the ID overload does.
        if (_typ == SND_TYP.SND_TYP_BGM)
        {
            m_ReserveBGM_Name = null;
            m_ReserveBGM_ID = -1;
            m_ReserveBGM_FadeInTime = 0.0f;
        }

        SoundSetADX sndset = _sndset as SoundSetADX;
        if (sndset != null)
        {
            // -1 as the ID makes __PlayADX match by name only.
            ret = __PlayADX(sndset, _typ, -1, _name, _ini_vol, _fade_in, _pause_fade);
        }

        return ret;
    }

    /// <summary>
    /// Playコマンド(SoundSet指定無し IDが一致してたら再生する)
    /// </summary>
    static public SoundData Play(SND_TYP _typ, int _id, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f)
    {
        // ID 0 is rejected before any set is scanned.
        if (_id == 0)
        {
            return null;
        }

        // とりあえずManageしているSoundSetを総当り
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            SoundSet snd = m_SoundSetList[i] as SoundSet;
            SoundData ret = Play(_typ, snd, _id, _ini_vol, _fade_in, _pause_fade);

            if (ret != null)
            {
                return ret;
            }
        }

        Debug.LogWarning("[Sound] SoundManager Play -> Not Found Cue ID = " + _id);
        return null;
    }

    /// <summary>
    /// Playコマンド(SoundSet指定無し 名前が一致してたら再生する)
    /// </summary>
    static public SoundData Play(SND_TYP _typ, string _name, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f)
    {
        // とりあえずManageしているSoundSetを総当り
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            SoundSet snd = m_SoundSetList[i] as SoundSet;
            SoundData ret = Play(_typ, snd, _name, _ini_vol, _fade_in, _pause_fade);

            if (ret != null)
            {
                return ret;
            }
        }

        Debug.LogWarning("[Sound] SoundManager Play -> Not Found Cue Name = " + _name);
        return null;
    }

    /// <summary>
    /// SoundSetで設定したCATEGORY番号に対しVolumeを設定
    /// </summary>
    static public void SetMasterVolume(SND_CATEGORY _category, float _vol)
    {
        // The volume is stored locally, creating the category entry if needed, so GetMasterVolume
        // and the sleep snapshot can read it.
        SoundCategory category = __SearchCategory((int)_category);
        if (category != null)
        {
            category.volume = _vol;
        }
        else
        {
            SoundCategory new_category = __AddCategory((int)_category);
            new_category.volume = _vol;
        }

        // ADXの原作者アドバイスで開発用にCategoryのINDEXとVolume情報を持っていてリスナーで操作する時は、ADXのAPI最後に使った物を使うと良い
        if (0 <= (int)_category)
        {
            CriAtom.SetCategoryVolume((int)_category, _vol);
        }
    }

    /// <summary>
    /// SoundSetで設定したCATEGORY番号に対しVolumeを取得
    /// </summary>
    static public float GetMasterVolume(SND_CATEGORY _category)
    {
        SoundCategory category = __SearchCategory((int)_category);
        if (category != null)
        {
            return category.volume;
        }

        // A category that was never set reports 1.0, the same default the SoundCategory
        // constructor uses.
        return 1.0f;
    }

    /// <summary>
    /// SoundCategory情報追加
    /// </summary>
    static SoundCategory __AddCategory(int _category_id)
    {
        // すでに存在する場合は終了
        SoundCategory category = __SearchCategory(_category_id);
        if (category != null)
        {
            return category;
        }

        // Reached only when no entry exists, so each category ID appears at most once in the list.
        SoundCategory snd_category = new SoundCategory(_category_id);
        m_CategoryList.Add(snd_category);

        return snd_category;
    }

    /// <summary>
    /// SoundCategory情報のVolume情報取得
    /// </summary>
    static SoundCategory __SearchCategory(int _category_id)
    {
        for (int i = 0; i < m_CategoryList.Count; ++i )
        {
            if (m_CategoryList[i].category_id == _category_id)
            {
                return m_CategoryList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// 再生中のBGM情報取得(フェードアウト中でも返す 又はポーズ中１つ前のBGM情報も返す)
    /// </summary>
    static public SoundData GetBGM()
    {
        // Update clears this once the BGM has ended, so it can be null while a BGM is still being
        // kept by a lower layer.
        return m_BGM;
    }

    /// <summary>
    /// BGMリザーブ(BGM再生している間の次のBGMをリザーブする)
    /// </summary>
    static public void ReserveBGM(string _name, float _fade_in = 0.0f)
    {
        // Update plays the reservation once no BGM is playing. Any direct BGM Play clears it
        // first.
        m_ReserveBGM_Name = _name;
        m_ReserveBGM_ID = -1;
        m_ReserveBGM_FadeInTime = _fade_in;
    }

    /// <summary>
    /// BGMリザーブ(BGM再生している間の次のBGMをリザーブする)
    /// </summary>
    static public void ReserveBGM(int _id, float _fade_in = 0.0f)
    {
        m_ReserveBGM_Name = null;
        m_ReserveBGM_ID = _id;
        m_ReserveBGM_FadeInTime = _fade_in;
    }

    /// <summary>
    /// BGM停止コマンド
    /// </summary>
    static public void StopBGM(float _time = 0.0f)
    {
        // Each BGM control call does nothing when there is no current BGM.
        if (m_BGM != null)
        {
            m_BGM.Stop(_time);
        }
    }

    /// <summary>
    /// BGMポーズコマンド
    /// </summary>
    static public void PauseBGM(bool _enable, float _time = 0.0f)
    {
        if (m_BGM != null)
        {
            m_BGM.Pause(_enable, _time);
        }
    }

    /// <summary>
    /// BGMのボリュームにフェードする
    /// </summary>
    static public void FadeVolumeBGM(float _trg, float _time)
    {
        if (m_BGM != null)
        {
            m_BGM.FadeVolume(_trg, _time);
        }
    }

    /// <summary>
    /// BGMのボリュームフェード中か
    /// </summary>
    static public bool IsFadingVolumeBGM()
    {
        if (m_BGM != null)
        {
            return m_BGM.IsFading();
        }
        return false;
    }

    /// <summary>
    /// 全音声のフェード停止演出が再生中のものを演出完了させて即時停止させる
    /// </summary>
    static public void FadingEndAllImmediate()
    {
        // Each fading sound is moved to the end of its fade and ticked, so a fade-out stop or
        // auto-close takes effect now instead of on a later frame.
        for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
        {
            SoundDataForManager nowsnd = m_SoundDataList[i];
            if (nowsnd.IsFading())
            {
                nowsnd.FadeVolumeEndImmediate();
                nowsnd.Update();
            }
        }

        // A reserved BGM started by the following Update then begins at full volume with no
        // fade-in.
        m_ReserveBGM_FadeInTime = 0.0f;

        if (m_inst != null)
        {
            // Runs the manager's per-frame step immediately, which removes the sounds that have
            // just ended and starts any resumed or reserved BGM.
            m_inst.Update();
        }
    }

    /// <summary>
    /// BGM割り込みコマンド
    /// </summary>
    static public SoundData InterruptBGM(string _name, float _resume_fade_in = 0.0f)
    {
        // The current BGM is paused and remembered. __Play leaves a paused BGM running, so the
        // interrupting BGM does not stop it. Once the new one is no longer playing, Update resumes
        // the old one with _resume_fade_in.
        __InterruptBGM(_resume_fade_in);
        return Play(SND_TYP.SND_TYP_BGM, _name, 1.0f, 0.0f, (0.0f));
    }

    /// <summary>
    /// BGM割り込みコマンド
    /// </summary>
    static public SoundData InterruptBGM(int _id, float _resume_fade_in = 0.0f)
    {
        // ID variant; an ID of 0 makes Play return null, but the current BGM has still been
        // paused.
        __InterruptBGM(_resume_fade_in);
        return Play(SND_TYP.SND_TYP_BGM, _id, 1.0f, 0.0f, (0.0f));
    }

    /// <summary>
    /// BGM割り込みコマンド
    /// </summary>
    static void __InterruptBGM(float _resume_fade_in)
    {
        // With no current BGM nothing is remembered, and the interrupting BGM simply plays.
        if (m_BGM != null)
        {
            m_BGM.Pause(true);
            m_BeInterruptedBGM = m_BGM;
            m_InterruptResumeFadeIn = _resume_fade_in;
        }
    }

    /// <summary>
    /// BGMスプッシュコマンド
    /// </summary>
    static public void PushBGM(float _fade_out_time = 0.0f)
    {
        // フェード中にもう一度命令した場合は即時に演出完了しておく
        if (IsPushing() || IsPoping())
        {
            // Finishes the previous push or pop at once, so the layer snapshot below records final
            // states rather than states in mid-fade.
            FadingEndAllImmediate();
            m_PushingBGM = null;
            m_PopingBGM = null;
        }

        // Stores the status of every listed BGM under the current layer index, then moves up one
        // layer.
        m_SoundLayer.Push(m_SoundDataList);

        PauseBGM(true, _fade_out_time);

        // Tracked only when fading, so that IsPushing can report the fade until it finishes.
        if (0.0f < _fade_out_time)
        {
            m_PushingBGM = GetBGM();
        }
    }

    /// <summary>
    /// プッシュ演出中か
    /// </summary>
    static public bool IsPushing()
    {
        // A BGM that is held but has finished fading counts as not pushing.
        return (m_PushingBGM != null) && m_PushingBGM.IsFading();
    }

    /// <summary>
    /// BGMポップコマンド
    /// </summary>
    static public void PopBGM(float _fade_out_time = 0.0f, float _fade_in_time = 0.0f)
    {
        // フェード中にもう一度命令した場合は即時に演出完了しておく
        if (IsPushing() || IsPoping())
        {
            FadingEndAllImmediate();
            m_PushingBGM = null;
            m_PopingBGM = null;
        }

        // １つ前のレイヤー以外のBGMを止める
        if (1 <= m_SoundLayer.GetNowLayerIndex())
        {
            for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
            {
                SoundData snd = m_SoundDataList[i];
                if (snd.type == SND_TYP.SND_TYP_BGM)
                {
                    int layer_idx = m_SoundLayer.GetNowLayerIndex();
                    // Looks up the status this BGM had in the layer below; a BGM not recorded
                    // there is treated as Stop.
                    SoundLayer.SndStatus status = m_SoundLayer.GetLayerStatus(layer_idx - 1, snd);
                    // A BGM that is playing now is paused or stopped to match the layer below; one
                    // recorded there as Playing is left alone.
                    if (snd.IsPlaying())
                    {
                        // 再生中になっている為、上で解除を命令してBGMを消さない処理はないので止めておく
                        if (status == SoundLayer.SndStatus.Pause)
                        {
                            snd.Pause(true, _fade_out_time);
                            if (0.0f < _fade_out_time)
                            {
                                m_PopingBGM = snd;
                            }
                        }
                        else if (status == SoundLayer.SndStatus.Stop)
                        {
                            snd.Stop(_fade_out_time);
                            if (0.0f < _fade_out_time)
                            {
                                m_PopingBGM = snd;
                            }
                        }
                    }
                    else
                    {
                        if (status == SoundLayer.SndStatus.Playing)
                        {
                            // Example: A was recorded as Playing at layer 0 and paused by PushBGM.
                            // Popping from layer 1 finds it not playing, so Play by its ID lets
                            // __PlayInternal resume the paused A instead of creating a new sound.
                            // With a fade-out, it is reserved instead and starts in Update once
                            // the outgoing BGM has stopped playing.
                            if (0.0f < _fade_out_time)
                            {
                                ReserveBGM(snd.GetSoundID(), _fade_in_time);
                            }
                            else
                            {
                                Play(SND_TYP.SND_TYP_BGM, snd.GetSoundID(), 1.0f, _fade_in_time);
                            }
                        }
                        else if (status == SoundLayer.SndStatus.Stop)
                        {
                            // A sound that is not playing and is recorded as Pause in the layer
                            // below is left unchanged.
                            snd.Stop(_fade_out_time);
                            if (0.0f < _fade_out_time)
                            {
                                m_PopingBGM = snd;
                            }
                        }
                    }
                }
            }

            // Drops the snapshots of the layer below (and any above) and lowers the layer index,
            // after all the statuses have been read.
            m_SoundLayer.Pop();
        }
    }

    /// <summary>
    /// ポップ演出中か
    /// </summary>
    static public bool IsPoping()
    {
        // Same rule as IsPushing, for the BGM faded out by PopBGM.
        return (m_PopingBGM != null) && m_PopingBGM.IsFading();
    }

    //-----------------------------------------------------------

    /// <summary>
    /// 今のレイヤー番号取得
    /// </summary>
    static public int GetNowLayerIndex()
    {
        return m_SoundLayer.GetNowLayerIndex();
    }

    /// <summary>
    /// レイヤー内にサウンドが存在するか
    /// </summary>
    static public bool IsExistInLowerLayer(int _index, SoundData _snd_data)
    {
        // True if the sound is recorded at layer _index or any lower layer.
        return m_SoundLayer.IsExistInLowerLayer(_index, _snd_data);
    }

    // サウンドシーン制御クラス専用

    /// <summary>
    /// Awake済か
    /// </summary>
    static public bool IsAwaked()
    {
        return m_inst != null;
    }

    /// <summary>
    /// SoundSetLoaderのSoundSetLoadコマンドをAwake後にされたら実行しておくリザーブ作成
    /// </summary>
    static public void ResvSoundSetLoaderAwake(SoundSetLoader _loader)
    {
        // After Awake the call does nothing, so the caller must load directly.
        if (!IsAwaked())
        {
            m_LoaderResvAwake.Add(_loader);
        }
    }

    /// <summary>
    /// スリープ復帰時に戻す為にダッキング値を取得しておく
    /// </summary>
    static public void InitSleepSoundVolume()
    {
        // Snapshots volumes in category-list order. GetSleepSoundVolume indexes by that position,
        // not by category ID, and works only after this has run.
        m_sleep_category_volume = new float[m_CategoryList.Count];
        for (int i = 0; i < m_CategoryList.Count; ++i)
        {
            m_sleep_category_volume[i] = m_CategoryList[i].volume;
        }
    }

    /// <summary>
    /// スリープ復帰時に戻す為に取得しておいたダッキング値取得
    /// </summary>
    static public float GetSleepSoundVolume(int _idx)
    {
        return m_sleep_category_volume[_idx];
    }

    /// <summary>
    /// スリープ時に音を消す時のフェード時間取得
    /// </summary>
    static public float GetSleepFadeInitTime()
    {
        return m_sleep_fade_init_time;
    }

    //============================

    /// <summary>
    /// MonoBehaviourのイベント関数
    /// </summary>
    void Awake()
    {
        // A later instance removes only its own component, and its OnDestroy leaves the static
        // state alone because m_inst is not this.
        if (m_inst)
        {
            Destroy(this);
            return;
        }

        m_inst = this;
        // This flag gates LoadSoundSet, UnloadSoundSet and __PlayADX.
        m_is_unity_pro = UnityEngine.Application.HasProLicense();

        // Keeps the manager and its static state alive across scene loads.
        DontDestroyOnLoad(gameObject);

		if (m_CriWareInitializer != null) {
			m_CriWareInitializer.gameObject.SetActive(true);
		}
		if (m_CriWareErrorHandler != null) {
			m_CriWareErrorHandler.gameObject.SetActive(true);
		}
        if (m_CriAromAcf != null) {
            m_CriAromAcf.gameObject.SetActive(true);
        }

        // Runs the loads queued by ResvSoundSetLoaderAwake, now that the Pro flag is set, and then
        // empties the queue.
        for (int i = 0; i < m_LoaderResvAwake.Count; ++i)
        {
            m_LoaderResvAwake[i].TrySoundSetLoad();
        }

        m_LoaderResvAwake.Clear();
    }

    /// <summary>
    /// MonoBehaviourのイベント関数
    /// </summary>
    void OnDestroy()
    {
        // Only the active singleton resets the shared state, and it replaces the lists with new
        // ones instead of clearing them.
        if (m_inst == this)
        {
            SoundSetLoader.ClearOnceList();

            m_LoaderResvAwake = new List<SoundSetLoader>();
            m_inst = null;

            m_SoundSetList = new ArrayList();
            m_SoundDataList = new List<SoundDataForManager>();

            m_CategoryList = new List<SoundCategory>();

            m_BGM = null;

            m_ReserveBGM_Name = null;
            m_ReserveBGM_ID = -1;
            m_ReserveBGM_FadeInTime = 0.0f;

            m_BeInterruptedBGM = null;
            m_InterruptResumeFadeIn = 0.0f;

            m_is_unity_pro = false;
        }
    }

    /// <summary>
    /// MonoBehaviourのイベント関数
    /// </summary>
    void Update()
    {
        // The count is taken before ticking, so the removal pass below covers only the sounds
        // ticked this frame.
        int snd_num = m_SoundDataList.Count;
        for (int i = 0; i < snd_num; ++i)
        {
            m_SoundDataList[i].Update();
        }

        // 終了したサウンドを破棄(下位レイヤーで記憶している物は残す)
        for (int i = snd_num - 1; 0 <= i; --i)
        {
            SoundDataForManager nowsnd = m_SoundDataList[i];
            if (nowsnd.IsEnd())
            {
                // The BGM reference is dropped even when the sound object itself is kept.
                if (nowsnd == m_BGM)
                {
                    m_BGM = null;
                }

                // At layer 0 the index passed is -1, and every snapshot has a layer index of 0 or
                // more, so ended sounds are always destroyed there. At higher layers, a sound
                // recorded by a lower layer stays listed so that PopBGM can find it.
                if (!m_SoundLayer.IsExistInLowerLayer(m_SoundLayer.GetNowLayerIndex() - 1, nowsnd))
                {
                    nowsnd.OnDestroy();
                    m_SoundDataList.RemoveAt(i);
                }
            }
        }

        // プッシュ/ポップ演出終了
        if ((m_PushingBGM != null) && !m_PushingBGM.IsFading())
        {
            m_PushingBGM = null;
        }
        if ((m_PopingBGM != null) && !m_PopingBGM.IsFading())
        {
            m_PopingBGM = null;
        }

        // BGMが鳴っていなければ割り込み復帰・リザーブ再生
        if ((m_BGM == null) || !m_BGM.IsPlaying())
        {
            if (m_BeInterruptedBGM != null)
            {
                m_BeInterruptedBGM.Pause(false, m_InterruptResumeFadeIn);
                m_BGM = m_BeInterruptedBGM;
                m_BeInterruptedBGM = null;
            }

            if (m_ReserveBGM_Name != null)
            {
                // Play clears the reservation before it searches, so a name that no loaded set
                // contains is dropped after one attempt.
                Play(SND_TYP.SND_TYP_BGM, m_ReserveBGM_Name, 1.0f, m_ReserveBGM_FadeInTime);
                m_ReserveBGM_Name = null;
            }

            if (m_ReserveBGM_ID != -1)
            {
                // Plays from whichever loaded set first contains the ID.
                Play(SND_TYP.SND_TYP_BGM, m_ReserveBGM_ID, 1.0f, m_ReserveBGM_FadeInTime);
                m_ReserveBGM_ID = -1;
            }
        }
    }

    /// <summary>
    /// SoundSet素材の解放(使用中のサウンドは停止する)
    /// </summary>
    static public void __UnloadSoundSet(SoundSetForManager _sndset)
    {
        // Stops every sound from the set without a fade, then releases the cue sheet. The ref
        // count and the set list are not touched, which SleepObject relies on so that ResumeObject
        // can reload the same set objects.
        for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
        {
            if (m_SoundDataList[i].sound_set == _sndset)
            {
                m_SoundDataList[i].Stop(0.0f);
            }
        }

        _sndset.OnDestroy();
    }

    /// <summary>
    /// ADXのCueをIDか名前で探して再生
    /// </summary>
    static SoundData __PlayADX(SoundSetADX _sndset, SND_TYP _typ, int _id, string _name, float _vol, float _fade_in, float _pause_fade)
    {
        if (!m_is_unity_pro)
        {
            return null;
        }

        // Cues are resolved through the ACB registered under the set's cue-sheet name; without it,
        // a warning is logged and null is returned.
        CriAtomExAcb acb = CriAtom.GetAcb(_sndset.GetCueSheetName());
        if (acb != null)
        {
            CriAtomEx.CueInfo[] cue_list = acb.GetCueInfoList();
            for (int i = 0; i < cue_list.Length; ++i)
            {
                // Matches the ID unless it is -1, or the name unless it is empty, and the first
                // cue in list order wins. Example: name overloads pass -1, so only names are
                // compared.
                if ((_id != -1 && cue_list[i].id == _id) || (!string.IsNullOrEmpty(_name) && cue_list[i].name == _name))
                {
                    AUDIO_CTX_INTERNAL_ADX ctx = new AUDIO_CTX_INTERNAL_ADX(cue_list[i].id, cue_list[i].name);
                    return __Play(_sndset, _typ, ctx, _vol, _fade_in, _pause_fade);
                }
            }
        }
        else
        {
            Debug.LogWarning("[Sound] SoundManager __PlayADX -> Not Found Cue Sheet = " + _sndset.GetCueSheetName());
        }

        return null;
    }

    /// <summary>
    /// 再生用オブジェクトを作成して再生
    /// </summary>
    static SoundData __Play(SoundSet _sndset, SND_TYP _typ, AUDIO_CTX_INTERNAL _ctx, float _vol, float _fade_in, float _pause_fade)
    {
        // BGMは１つだけ
        if (_typ == SND_TYP.SND_TYP_BGM && m_BGM != null && !m_BGM.IsPause())
        {
            m_BGM.Stop(0.0f);
        }

        // Each sound gets its own root GameObject named after the cue, with a CriAtomSource set to
        // the cue sheet and cue.
        GameObject obj = new GameObject();
        obj.name = "Sound_" + _ctx.GetName();
        obj.transform.parent = null;
        obj.transform.position = Vector3.zero;

        SoundSetADX sndset = _sndset as SoundSetADX;
        CriAtomSource source = obj.AddComponent<CriAtomSource>();
        source.cueSheet = sndset.GetCueSheetName();
        source.cueName = _ctx.GetName();

        SoundDataADX snd_data = new SoundDataADX(_typ, sndset, _ctx);
        snd_data.Setup(source, _vol);

        SoundDataForManager ret = null;
        // A false result means a paused copy of the same BGM was resumed instead. The new object
        // is then destroyed, and the resumed sound is returned.
        if (__PlayInternal(_typ, snd_data, out ret, _vol, _pause_fade))
        {
            source.volume = _vol;
            source.Start();
            CriAtomExPlayback playback = source.Play();
            snd_data.SetPlayback(ref playback);

            // With a fade-in, the sound starts at volume 0 and fades up to _vol over _fade_in.
            if (0.0f < _fade_in)
            {
                source.volume = 0.0f;
                ret.SetVolume(0.0f);
                ret.FadeVolume(_vol, _fade_in);
            }
        }
        else
        {
            Destroy(source);
            Destroy(obj);
        }

        return ret;
    }

    /// <summary>
    /// 管理リストへ登録(ポーズ中の同じBGMがあればそれを再開する)
    /// </summary>
    static bool __PlayInternal(SND_TYP _typ, SoundDataForManager _snd_dat, out SoundDataForManager _out_dat, float _vol, float _pause_fade)
    {
        SoundDataForManager ret = _snd_dat;
        bool is_new = true;

        // Only BGM is matched against existing sounds; every other type always adds a new entry.
        if (_typ == SND_TYP.SND_TYP_BGM)
        {
            SoundDataForManager same = __SearchSameSoundData(_snd_dat);
            if (same != null && same.IsPause())
            {
                // Resumes the paused copy at _vol with _pause_fade.
                same.Pause(false, _pause_fade, _vol);
                is_new = false;
                ret = same;
            }
        }

        if (is_new)
        {
            m_SoundDataList.Add(_snd_dat);
        }

        _out_dat = ret;

        // The result, new or resumed, becomes the current BGM.
        if (_typ == SND_TYP.SND_TYP_BGM)
        {
            m_BGM = _out_dat;
        }

        return is_new;
    }

    /// <summary>
    /// 同じ素材のサウンドを検索
    /// </summary>
    static SoundDataForManager __SearchSameSoundData(SoundDataForManager _snd_dat)
    {
        // Runs before the new sound is added, so it can only return an older entry, the first
        // whose source matches.
        for (int i = 0, ie = m_SoundDataList.Count; i < ie; ++i)
        {
            if (m_SoundDataList[i].IsSameSource(_snd_dat))
            {
                return m_SoundDataList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// スリープ時にBGM・共通SE以外のSoundSet素材を解放
    /// </summary>
    static public void SleepObject()
    {
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            SoundSetForManager sndset = m_SoundSetList[i] as SoundSetForManager;
            string name = sndset.GetSoundSetName();
            // Sets whose names contain any of these substrings stay loaded. The others release
            // their cue sheets but stay listed with unchanged ref counts.
            if (name.IndexOf("BGM") < 0 && name.IndexOf("se_ev") < 0 && name.IndexOf("SE_COMMON") < 0)
            {
                Debug.Log("UnloadSoundSet(" + name + ")");
                __UnloadSoundSet(sndset);
            }
        }
    }

    /// <summary>
    /// スリープ復帰時にSoundSet素材を再ロード
    /// </summary>
    static public void ResumeObject()
    {
        for (int i = 0, ie = m_SoundSetList.Count; i < ie; ++i)
        {
            SoundSetForManager sndset = m_SoundSetList[i] as SoundSetForManager;
            string name = sndset.GetSoundSetName();
            // Reloads every listed set. Sets that were kept return early, because
            // SoundSetADX.LoadSoundSet returns true when a sheet of that name is still loaded.
            bool ret = sndset.LoadSoundSet(name);
            Debug.Log("LoadSoundSet(" + name + ") ret=" + ret);
        }
    }

    /// <summary>
    /// 音量レート情報
    /// </summary>
    class SoundCategory
    {
        public int category_id; // CRIで管理しているVolumeのCategoryナンバー
        public float volume; // 音量
        /// <summary>
        /// New categories start at full volume.
        /// </summary>
        public SoundCategory(int _category_id)
        {
            category_id = _category_id; volume = 1.0f;
        }
    }

    //-----------------------------------------------------------
    // 音レイヤー管理クラス

    class SoundLayer
    {
        public enum SndStatus
        {
            Stop,
            Playing,
            Pause,
        };

        /// <summary>
        /// One snapshot of one BGM, tagged with the layer index it had when PushBGM ran.
        /// </summary>
        class LAYERDATA
        {
            public int layer_idx;
            public SndStatus status;
            public SoundData snd_data;

            public LAYERDATA(int _idx, SndStatus _status, SoundData _snd_data)
            {
                layer_idx = _idx;
                status = _status;
                snd_data = _snd_data;
            }
        };

        public SoundLayer()
        {
            m_layer_idx = 0;
            m_stack_list = new List<LAYERDATA>();
        }

        /// <summary>
        /// Returns false only when a list is null, and then the layer index is not raised.
        /// </summary>
        public bool Push(List<SoundDataForManager> _snd_list)
        {
            if ((_snd_list == null) || (m_stack_list == null))
            {
                return false;
            }

            // 再生中の物だけPUSH
            for (int i = 0, ie = _snd_list.Count; i < ie; ++i)
            {
                SoundData snd = _snd_list[i];

                // BGMだけPUSH
                if (snd.type == SND_TYP.SND_TYP_BGM)
                {
                    SndStatus status = SndStatus.Stop;
                    // Playing takes precedence over Pause; a BGM that is neither is recorded as
                    // Stop.
                    if (snd.IsPlaying())
                    {
                        status = SndStatus.Playing;
                    }
                    else if (snd.IsPause())
                    {
                        status = SndStatus.Pause;
                    }

                    LAYERDATA st = new LAYERDATA(GetNowLayerIndex(), status, snd);
                    m_stack_list.Add(st);
                }
            }

            ++m_layer_idx;
            return true;
        }

        public bool Pop()
        {
            if (m_layer_idx <= 0)
            {
                return false;
            }

            for (int i = m_stack_list.Count - 1; 0 <= i; --i)
            {
                // Example: at layer 2, entries tagged 1 or higher are removed and those tagged 0
                // are kept; the index then becomes 1.
                if ((m_stack_list[i].layer_idx >= (GetNowLayerIndex() - 1)))
                {
                    m_stack_list.RemoveAt(i);
                }
            }

            --m_layer_idx;
            return true;
        }

        public int GetNowLayerIndex()
        {
            return m_layer_idx;
        }

        public SndStatus GetLayerStatus(int _index, SoundData _snd_data)
        {
            // 新しい物から調べる
            for (int i = m_stack_list.Count - 1; 0 <= i; --i)
            {
                LAYERDATA item = m_stack_list[i];
                // Only exact layer matches count, and the newest one wins. An unrecorded sound
                // reports Stop.
                if (item.layer_idx == _index)
                {
                    if (_snd_data.IsSameSource(item.snd_data))
                    {
                        return item.status;
                    }
                }
            }

            return SndStatus.Stop;
        }

        public bool IsExistInLowerLayer(int _index, SoundData _snd_data)
        {
            // 新しい物から調べる
            for (int i = m_stack_list.Count - 1; 0 <= i; --i)
            {
                LAYERDATA item = m_stack_list[i];
                // Unlike GetLayerStatus, any layer at or below _index counts.
                if (item.layer_idx <= _index)
                {
                    if (_snd_data.IsSameSource(item.snd_data))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Number of pushes that have not yet been popped.
        /// </summary>
        int m_layer_idx;
        List<LAYERDATA> m_stack_list; // 今のレイヤーより１つ前のデータを記載(必要最低限だけ記憶していて不要な物は削除してShift)
    }
}
