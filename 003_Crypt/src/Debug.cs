/*
 * Offers UnityEngine.Debug's method names under the plain name Debug, but every logging method,
 * SaveLog included, has an empty body, so any message passed to them is discarded.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using UnityEngine;


	public static class Debug
	{		
		public static void SaveLog(){
		}		
	
		public static void Log(object message){
		}
		public static void Log(object message,UnityEngine.Object context ){
		}		
		
		public static void LogWarning(object message){
		}
		public static void LogWarning(object message, UnityEngine.Object context){
		}
		
		public static void LogError(object message){
		}
		public static void LogError(object message, UnityEngine.Object context){
		}		
		public static void LogException(System.Exception exception){
		}
		public static void LogException(Exception exception,  UnityEngine.Object context){
		}		
				
		/// <summary>
		/// This is the one member with an effect: it forwards the line to Unity's own debug
		/// drawing.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color){
			UnityEngine.Debug.DrawLine(start,end,color);
		}
	}
