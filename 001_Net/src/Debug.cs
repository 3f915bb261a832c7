/*
 * Stands in for UnityEngine.Debug wherever the plain name Debug resolves to this global class.
 * Every logging method has an empty body, so messages and exceptions passed to it are dropped.
 * DrawLine still forwards to Unity.
 */
using UnityEngine;
using System;
//! Unity標準のDebugクラスを置き換え、ログ出力を行わないようにしたもの
public static class Debug
{
    public static void SaveLog()
    {
    }
    public static void Log(object message)
    {
    }
    public static void Log(object message, UnityEngine.Object context)
    {
    }
    public static void LogWarning(object message)
    {
    }
    public static void LogWarning(object message, UnityEngine.Object context)
    {
    }
    public static void LogError(object message)
    {
    }
    public static void LogError(object message, UnityEngine.Object context)
    {
    }
    public static void LogException(Exception exception)
    {
    }
    public static void LogException(Exception exception, UnityEngine.Object context)
    {
    }
    public static void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        UnityEngine.Debug.DrawLine (start, end, color);
    }
}
