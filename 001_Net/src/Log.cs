/*
 * Sends categorized log messages through an on/off table per category. The static constructor
 * fills MaskTable, Print checks the table and adds the category name as a prefix, and the PrintX
 * helpers fix the category. Calls go to the plain name Debug, which resolves to the global class
 * declared alongside, so output is dropped even for enabled masks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 種類ごとに表示を切り替えられるログ出力
/// </summary>
public class Log
{
    static Log()
    {
        // ログマスクの初期値
        Dictionary<Mask, bool> _mask_table = new Dictionary<Mask, bool>();
        // Each Mask gets an entry here, with Belravel starting off. A Mask with no entry counts as
        // disabled, and SetEnableMask cannot turn it on.
        _mask_table.Add(Mask.System,   true);
        _mask_table.Add(Mask.GameData, true);
        _mask_table.Add(Mask.Network,  true);
        _mask_table.Add(Mask.Chara,    true);
        _mask_table.Add(Mask.Menu,  	true);
		_mask_table.Add(Mask.Battle,	true);
		_mask_table.Add(Mask.Field,		true);
		_mask_table.Add(Mask.Dungeon,	true);
		_mask_table.Add(Mask.Belravel,		false);
		MaskTable = _mask_table;
	}

    /// <summary>
    /// マスクを有効にするかどうかを管理するテーブル
    /// </summary>
	public static Dictionary<Mask, bool> MaskTable;

    public enum Mask
    {
        System,
        GameData,
        Network,
        Chara,
        Menu,
        Battle,
        Field,
        Dungeon,
        Belravel,
    };

    public enum Level
    {
        Default,
        Warning,
        Error,
    }

    /// <summary>
    /// ログを出力する処理
    /// </summary>
    /// <param name="_mask"></param>
    /// <param name="_level"></param>
    /// <param name="_log"></param>
    public static void Print(Mask _mask, Level _level, string _log) {
        if (IsMaskVisible(_mask))
        {
            // The prefix has no separator: Mask.Network with "connected" becomes
            // "[Network]connected".
            string _mask_header = "[" + _mask.ToString() + "]";

            // A Level outside these three cases prints nothing.
            switch (_level )
            {
                case Level.Default:
                    // Debug here is the global class whose Log, LogWarning and LogError bodies are
                    // empty, because a type in the global namespace takes precedence over one
                    // brought in by using UnityEngine.
                    Debug.Log(_mask_header + _log);
                    break;
                case Level.Warning:
                    Debug.LogWarning(_mask_header + _log);
                    break;
                case Level.Error:
                    Debug.LogError(_mask_header + _log);
                    break;
            }
        }
    }

    /// <summary>
    /// 当該ログマスクが有効になっているかを知らせる
    /// </summary>
    /// <param name="_mask"></param>
    public static bool IsMaskVisible(Mask _mask)
    {
        // A mask missing from the table reports false rather than throwing.
        if (MaskTable.ContainsKey (_mask)) {
			return MaskTable [_mask];
		}
		return false;
	}

    /// <summary>
    /// ログマスクを有効にする
    /// </summary>
    /// <param name="_mask"></param>
    public static void SetEnableMask(params Mask[] _mask)
    {
        foreach (Mask m in _mask)
        {
            // Only existing entries change; unknown masks are skipped, so neither setter ever adds
            // an entry.
            if (MaskTable.ContainsKey(m)) {
                MaskTable[m] = true;
            }
        }
    }
    /// <summary>
    /// ログマスクを無効にする
    /// </summary>
    /// <param name="_mask"></param>
    public static void SetDisableMask(params Mask[] _mask)
    {
        foreach (Mask m in _mask)
        {
            if (MaskTable.ContainsKey(m)) {
                MaskTable[m] = false;
            }
        }
    }
    /// <summary>
    /// 各マスクでログを出力する
    /// </summary>
    /// <param name="_log"></param>
    /// <param name="_level"></param>
	public static void PrintSystem(string _log, Level _level = Level.Default){
		// Each helper fixes the mask and defaults to Level.Default. For example, PrintNetwork("x",
		// Level.Error) goes out as an error under [Network].
		Print(Mask.System, _level, _log);
	}
    public static void PrintGameData(string _log, Level _level = Level.Default)
    {
        Print(Mask.GameData, _level, _log);
    }
    public static void PrintNetwork(string _log, Level _level = Level.Default)
    {
        Print(Mask.Network, _level, _log);
    }
    public static void PrintChara(string _log, Level _level = Level.Default)
    {
        Print(Mask.Chara, _level, _log);
    }
    public static void PrintMenu(string _log, Level _level = Level.Default)
    {
        Print(Mask.Menu, _level, _log);
    }
	public static void PrintBelravel(string _log, Level _level = Level.Default)
	{
		Print(Mask.Belravel, _level, _log);
	}
}
