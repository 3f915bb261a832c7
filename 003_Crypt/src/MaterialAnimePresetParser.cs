/*
 * Fills a MaterialAnimeResourcePreset's preset table from script text run through
 * ScriptInterpreter, with one WorkParam as the shared state for every tag handler. DATA_BEGIN
 * opens a new preset with a name, and DATA queues (player type, motion name) pairs. DATA_END
 * copies the queued pairs into the most recently opened preset and empties the queue. Only after a
 * successful parse are the collected presets written to the resource, so a failed parse leaves it
 * untouched. PRESET_NAME just records a name in the work state; PRESET_BEGIN and PRESET_END accept
 * their tags with no effect.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MaterialAnimePlayerPresetのリソースを作成するためのパーサ
/// </summary>
public class MaterialAnimePresetParser : MonoBehaviour
{
    /// <summary>
    /// Per-call scratch state: a new instance is made for each Parse, so separate parses share
    /// nothing.
    /// </summary>
    private class WorkParam
    {
        public string m_preset_name;
        public List<MaterialAnimeResourcePreset.PRESET_INFO> m_preset_list = new List<MaterialAnimeResourcePreset.PRESET_INFO>();
        public List<MaterialAnimeResourcePreset.MOTION_INFO> m_motion_list = new List<MaterialAnimeResourcePreset.MOTION_INFO>();

        public void SetResult(MaterialAnimeResourcePreset _resource_preset)
        {
            // With zero parsed presets, the resource keeps its previous m_PresetInfo instead of
            // being emptied.
            if(0 < m_preset_list.Count)
            {
                _resource_preset.m_PresetInfo = new MaterialAnimeResourcePreset.PRESET_INFO[m_preset_list.Count];
                for (int i=0;i<m_preset_list.Count;i++)
                {
                    _resource_preset.m_PresetInfo[i] = m_preset_list[i];
                }
            }
        }
    }

    //--------------------------------------------------
    public static bool Parse(string _anime_text, MaterialAnimeResourcePreset _resource_preset)
    {
        WorkParam work = new WorkParam();
        // work is handed to the interpreter as the state object, and each handler casts its _param
        // back to WorkParam.
        if(!ScriptInterpreter.Parse(_anime_text, work, m_anime_tag_table))
        {
            return false;
        }

        work.SetResult(_resource_preset);

        return true;
    }

    //--------------------------------------------------
    static ScriptInterpreter.Tag[] m_anime_tag_table = new[] 
    {
        new ScriptInterpreter.Tag(PRESET_NAME),
        new ScriptInterpreter.Tag(PRESET_BEGIN),
        new ScriptInterpreter.Tag(PRESET_END),
        new ScriptInterpreter.Tag(DATA_BEGIN),
        new ScriptInterpreter.Tag(DATA_END),
        new ScriptInterpreter.Tag(DATA),
    };
    static ScriptInterpreter.Result PRESET_NAME(object _param, ScriptArg[] _args)
    {
        // A missing argument returns PARAM_ERROR, which makes Parse return false.
        if(_args.Length < 1)
        {
            return ScriptInterpreter.Result.PARAM_ERROR;
        }

        WorkParam work = (WorkParam)_param;

        work.m_preset_name = _args[0].StringValue;

        return ScriptInterpreter.Result.OK;
    }
    static ScriptInterpreter.Result PRESET_BEGIN(object _param, ScriptArg[] _args)
    {
        return ScriptInterpreter.Result.OK;
    }
    static ScriptInterpreter.Result PRESET_END(object _param, ScriptArg[] _args)
    {
        return ScriptInterpreter.Result.OK;
    }
    static ScriptInterpreter.Result DATA_BEGIN(object _param, ScriptArg[] _args)
    {
        if(_args.Length < 1)
        {
            return ScriptInterpreter.Result.PARAM_ERROR;
        }

        // The motion queue is not cleared here: any pairs queued since the last DATA_END go to the
        // preset that the next DATA_END closes.
        WorkParam work = (WorkParam)_param;

        MaterialAnimeResourcePreset.PRESET_INFO preset_info = new MaterialAnimeResourcePreset.PRESET_INFO();
        preset_info.preset_name = _args[0].StringValue;

        work.m_preset_list.Add(preset_info);

        return ScriptInterpreter.Result.OK;
    }
    static ScriptInterpreter.Result DATA_END(object _param, ScriptArg[] _args)
    {
        WorkParam work = (WorkParam)_param;

        // A DATA_END before any DATA_BEGIN has no preset to close and is rejected.
        if (work.m_preset_list.Count == 0)
        {
            return ScriptInterpreter.Result.PARAM_ERROR;
        }

        MaterialAnimeResourcePreset.PRESET_INFO obj = work.m_preset_list[work.m_preset_list.Count- 1];
        // An empty block leaves motion_infos null, which PlayPreset treats as no motions.
        if(0 < work.m_motion_list.Count)
        {
            obj.motion_infos = new MaterialAnimeResourcePreset.MOTION_INFO[work.m_motion_list.Count];
            for(int i=0;i< work.m_motion_list.Count;++i)
            {
                // Fresh MOTION_INFO objects are created, so the presets do not share the queued
                // instances that are cleared below.
                obj.motion_infos[i] = new MaterialAnimeResourcePreset.MOTION_INFO();

				obj.motion_infos[i].player_type = work.m_motion_list[i].player_type;
                obj.motion_infos[i].motion_name = work.m_motion_list[i].motion_name;
            }
        }
        // Emptied so the next block starts with no leftover pairs.
        work.m_motion_list.Clear();

        return ScriptInterpreter.Result.OK;
    }
    static ScriptInterpreter.Result DATA(object _param, ScriptArg[] _args)
    {
        // Two arguments are expected: the player type text first, then the motion name.
        if(_args.Length < 2)
        {
            return ScriptInterpreter.Result.PARAM_ERROR;
        }

        WorkParam work = (WorkParam)_param;
        // A DATA line is rejected until at least one DATA_BEGIN has opened a preset.
        if(work.m_preset_list.Count == 0)
        {
            return ScriptInterpreter.Result.PARAM_ERROR;
        }

        MaterialAnimeResourcePreset.MOTION_INFO motion_info = new MaterialAnimeResourcePreset.MOTION_INFO();
        motion_info.player_type = MaterialAnimePlayer.ConvertPlayerTypeFromString(_args[0].StringValue);
        motion_info.motion_name = _args[1].StringValue;

        work.m_motion_list.Add(motion_info);

        return ScriptInterpreter.Result.OK;
    }
}
