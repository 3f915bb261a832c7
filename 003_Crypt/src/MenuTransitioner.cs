/*
 * Plays NGUI tween transitions on several objects at once by cloning template tweens onto them.
 * StartTransition, run as a coroutine, adds a copy of each Pair's template to its target. It
 * blocks UI input until every copy has finished and destroyed itself, then re-enables input and
 * calls the callback. SetupTransition only snaps targets to their starting state. TweenToObject
 * does the per-type work, and CopyTween carries over the timing settings.
 */
using UnityEngine;
using System.Collections;
using System;

//-----------------------------
public class MenuTransitioner
{
	/// <summary>
	/// Template tween, target object and a flag that swaps the template's from/to. The template is
	/// only read, never played.
	/// </summary>
	public class Pair
	{
		public Pair (UITweener _tweener, GameObject _game_object, bool _reverse)
		{
			tweener = _tweener;
			game_object = _game_object;
			reverse = _reverse;
		}
		public UITweener tweener;
		public GameObject game_object;
		public bool reverse;
	}
		
	public static IEnumerator StartTransition(Pair[] _pair_list, bool _is_reverse = false, Action _end_action = null)
	{
		// A null or empty list ends at once, without disabling input or calling _end_action.
		if ( _pair_list == null || _pair_list.Length <= 0 )
		{
			yield break;
		}

		// 入力操作を無効化
		GameManager.DisableUIControl();

		UITweener[] new_tween_list = new UITweener[_pair_list.Length];


		int index = 0;
		foreach (Pair pair in _pair_list )
		{
			// _is_reverse flips each pair's own flag, so a pair marked reverse runs forward when
			// the whole transition is reversed. Null results from inactive or missing targets do
			// not hold up the wait below.
			new_tween_list[index++] = AttachTweenToObject(pair.game_object, pair.tweener, _is_reverse ? !pair.reverse : pair.reverse);	
		}

		bool is_wait = true;
		// Waits until every added tween compares as null. This relies on Unity's null comparison
		// reporting a component as null once onFinished has destroyed it. The loop always yields
		// at least one frame.
		while(is_wait ) 
		{
			is_wait = false;
			foreach( UITweener new_tween in new_tween_list)
			{
				is_wait |= (new_tween != null);
			}	
			yield return null;
		}


		// 入力操作を有効化
		GameManager.EnableUIControl();

		// 終了時コールバック
		if ( _end_action != null )
		{
			_end_action();
		}
	}

	/// <summary>
	/// Passes _is_add false, so only the starting position, alpha or color is applied and no
	/// component is added. Pairs with a null object or tweener are skipped. Unlike
	/// AttachTweenToObject, inactive objects are still updated.
	/// </summary>
	public static void SetupTransition(Pair[] _pair_list, bool _is_reverse = false)
	{
		if ( _pair_list == null || _pair_list.Length <= 0 )
		{
			return;
		}
		
		foreach (Pair pair in _pair_list )
		{
			if ( pair.game_object != null && pair.tweener != null )
			{
				TweenToObject(pair.game_object, pair.tweener, (_is_reverse) ? !pair.reverse : pair.reverse, false);
			}
		}
	}

	public static UITweener AttachTweenToObject(GameObject _object, UITweener _attach_tween, bool _reverse = false)
	{
		// The template must be one of the five types handled in TweenToObject.
		if ( _object == null || _attach_tween == null || !_object.activeInHierarchy )
		{
			return null;
		}

		UITweener new_tween = TweenToObject(_object, _attach_tween, _reverse, true);

		// Timing is copied after from/to have been set. The copy then plays forward and removes
		// itself when finished, so repeated transitions do not pile up components.
		CopyTween(new_tween, _attach_tween);
		new_tween.Play(true);
		new_tween.onFinished = (_tween) => 
		{
			UnityEngine.Object.Destroy(_tween);
			new_tween = null;
		};
		return new_tween;
	}


	/// <summary>
	/// Types are matched exactly, so a subclass of a handled type yields null. The reverse flag
	/// swaps from/to, and the object is placed at the tween's start state. For example, a
	/// TweenPosition from (0,0,0) to (100,0,0), reversed, runs 100→0 and sets localPosition to
	/// (100,0,0) at once.
	/// </summary>
	protected static UITweener TweenToObject(GameObject _object, UITweener _attach_tween, bool _reverse,  bool _is_add )
	{
		UITweener new_tween = null;

		if ( _attach_tween.GetType() == typeof(TweenPosition))
		{
			// 座標アニメーション

			// コンポーネントを加えるか、転送先をnullにするかを指定する
			new_tween = (_is_add) ? _object.AddComponent<TweenPosition>() : null;

			// 以下転送処理
			TweenPosition to_tween = (TweenPosition)new_tween;
			TweenPosition from_tween = (TweenPosition)_attach_tween;
			if ( to_tween != null ) 
			{
				if ( !_reverse ) 
				{
					to_tween.from = from_tween.from;
					to_tween.to = from_tween.to;
				}
				else
				{
					to_tween.from = from_tween.to;
					to_tween.to = from_tween.from;
				}
			}

			// 初期表示位置を終了位置にセット
			_object.transform.localPosition = (!_reverse) ? from_tween.from : from_tween.to;
		}
		else if ( _attach_tween.GetType() == typeof(TweenAlpha))
		{
			// アルファアニメーション
			
			// コンポーネントを加えるか、転送先をnullにするかを指定する
			new_tween = (_is_add) ? _object.AddComponent<TweenAlpha>() : null;
			
			// 以下転送処理
			TweenAlpha to_tween = (TweenAlpha)new_tween;
			TweenAlpha from_tween = (TweenAlpha)_attach_tween;
			if ( to_tween != null ) 
			{
				if ( !_reverse ) 
				{
					to_tween.from = from_tween.from;
					to_tween.to = from_tween.to;
				}
				else
				{
					to_tween.from = from_tween.to;
					to_tween.to = from_tween.from;
				}
			}

			// 初期表示アルファを終了状態にセット
			UIWidget[] widget_list = _object.GetComponents<UIWidget>();
            // The plain alpha and color variants touch only widgets on the object itself. The
            // Child variants use GetComponentsInChildren, which also covers descendants.
            if (widget_list != null && 0 < widget_list.Length)
            {
                int widget_list_count = widget_list.Length;
                int widget_index;
                for (widget_index = 0; widget_index < widget_list_count; ++widget_index)
                {
                    widget_list[widget_index].alpha = (!_reverse) ? from_tween.from : from_tween.to;
                }
			}
		}
		else if ( _attach_tween.GetType() == typeof(TweenAlphaChild))
		{
			// アルファアニメーション
			
			// コンポーネントを加えるか、転送先をnullにするかを指定する
			new_tween = (_is_add) ? _object.AddComponent<TweenAlphaChild>() : null;
			
			// 以下転送処理
			TweenAlphaChild to_tween = (TweenAlphaChild)new_tween;
			TweenAlphaChild from_tween = (TweenAlphaChild)_attach_tween;
			if ( to_tween != null ) 
			{
				if ( !_reverse ) 
				{
					to_tween.from = from_tween.from;
					to_tween.to = from_tween.to;
				}
				else
				{
					to_tween.from = from_tween.to;
					to_tween.to = from_tween.from;
				}
			}
			
			// 初期表示アルファを終了状態にセット
			UIWidget[] widget_list = _object.GetComponentsInChildren<UIWidget>();
			if ( widget_list != null && 0 < widget_list.Length )
			{
				foreach (UIWidget widget in widget_list)
				{
					widget.alpha = (!_reverse) ? from_tween.from : from_tween.to;
				}
			}
		}
		else if ( _attach_tween.GetType() == typeof(TweenColor))
		{
			// カラーアニメーション

			// コンポーネントを加えるか、転送先をnullにするかを指定する
			new_tween = (_is_add) ? _object.AddComponent<TweenColor>() : null;
			
			// 以下転送処理
			TweenColor to_tween = (TweenColor)new_tween;
			TweenColor from_tween = (TweenColor)_attach_tween;
			if ( to_tween != null ) 
			{
				if ( !_reverse ) 
				{
					to_tween.from = from_tween.from;
					to_tween.to = from_tween.to;
				}
				else
				{
					to_tween.from = from_tween.to;
					to_tween.to = from_tween.from;
				}
			}

			// 初期表示カラーを終了状態にセット
			UIWidget[] widget_list = _object.GetComponents<UIWidget>();
			if ( widget_list != null && 0 < widget_list.Length )
			{
				foreach (UIWidget widget in widget_list)
				{
					widget.color = (!_reverse) ? from_tween.from : from_tween.to;
				}
			}
		}
		else if ( _attach_tween.GetType() == typeof(TweenColorChild))
		{
			// カラーアニメーション
			
			// コンポーネントを加えるか、転送先をnullにするかを指定する
			new_tween = (_is_add) ? _object.AddComponent<TweenColorChild>() : null;
			
			// 以下転送処理
			TweenColorChild to_tween = (TweenColorChild)new_tween;
			TweenColorChild from_tween = (TweenColorChild)_attach_tween;
			if ( to_tween != null ) 
			{
				if ( !_reverse ) 
				{
					to_tween.from = from_tween.from;
					to_tween.to = from_tween.to;
				}
				else
				{
					to_tween.from = from_tween.to;
					to_tween.to = from_tween.from;
				}
			}
			
			// 初期表示カラーを終了状態にセット
			UIWidget[] widget_list = _object.GetComponentsInChildren<UIWidget>();
			if ( widget_list != null && 0 < widget_list.Length )
			{
				foreach (UIWidget widget in widget_list)
				{
					widget.color = (!_reverse) ? from_tween.from : from_tween.to;
				}
			}
		}

		return new_tween;
	}

	/// <summary>
	/// from/to are set in TweenToObject, and onFinished is assigned by the caller, so neither is
	/// copied here.
	/// </summary>
	protected static void CopyTween(UITweener _to, UITweener _from)
	{
		_to.method = _from.method;
		_to.style = _from.style;						
		_to.animationCurve = _from.animationCurve;		
		_to.ignoreTimeScale = _from.ignoreTimeScale;	
		_to.delay = _from.delay;						
		_to.duration = _from.duration;				
		_to.steeperCurves = _from.steeperCurves;		
		_to.tweenGroup = _from.tweenGroup;	
	}

}
