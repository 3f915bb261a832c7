/*
 * Shows a modal window with a line of text and waits until the player dismisses it. Play loads the
 * prefab, creates an instance, runs Show to the end, then destroys the instance and releases the
 * resource. Show raises the menu layer, optionally plays the entry tween, and waits on a spawned
 * next icon. It then optionally plays the exit tween, lowers the layer and hides the window. The
 * next icon's coroutine is stepped by this component's Update, so the window must stay active
 * while Show waits on it.
 */
using UnityEngine;
using System.Collections;
using System;

public class UnlockWindow : MonoBehaviour
{
	public const string	PREFAB_NAME = "UnlockWindow";

	[SerializeField] private MenuNextIcon	m_NextIcon = null;
	[SerializeField] private GameObject		m_Win = null;
	[SerializeField] private UISprite		m_WinSprite = null;
	[SerializeField] private UILabel		m_TextLabel = null;
	/// <summary>
	/// Stepped once per frame in Update; it runs the next icon's Play coroutine started in Show, so
	/// that coroutine only advances while this component updates.
	/// </summary>
	private Coroutiner	m_coroutiner = new Coroutiner();

	//--------------------------------------------------------------------------------
	// プロパティ
	//--------------------------------------------------------------------------------
	public UILabel WinLabel
	{
		get{ return m_TextLabel; }
	}

	public bool	IsUseFadeIn{ get; set; }

	public bool	IsUseFadeOut{ get; set; }

	public bool	IsAutoDelete{ get; set; }

	//--------------------------------------------------------------------------------
	//　開始時に呼ばれます.
	//--------------------------------------------------------------------------------
	void Awake()
	{
		// Defaults are fade in, fade out and keep the object after Show; ResetParam restores the
		// same values.
		IsUseFadeIn = true;
		IsUseFadeOut = true;
		IsAutoDelete = false;
	}
	
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Start this instance.
	/// </summary>
	//--------------------------------------------------------------------------------
	void Start()
	{
	}
	
	void Update()
	{
		// コルーチン更新.
		m_coroutiner.MoveNext();
	}

	//--------------------------------------------------------------------------------
	/// <summary>
	/// リセット処理.
	/// </summary>
	//--------------------------------------------------------------------------------
	public void ResetParam()
	{
		IsUseFadeIn = true;
		IsUseFadeOut = true;
		IsAutoDelete = false;
	}
	
	//--------------------------------------------------------------------------------
	/// <summary>
	/// 全体処理.
	/// </summary>
	/// <param name="_param">表示パラメータ.</param>
	//--------------------------------------------------------------------------------
	public IEnumerator Show( PARAM _param )
	{
		// アクティブ化する
		gameObject.SetActive(true);
		
		m_TextLabel.text = _param.text;
		
		// Lowered again by DecLayer after the exit tween, so the count stays balanced only when
		// Show runs to its end.
		MenuLayerManager.IncLayer(true);
		
		

		
		
		if (IsUseFadeIn == true)
		{
			bool is_end = false;
			// The callback sets a local flag that the loop below polls each frame; without a
			// MenuCommonAnimation the wait is skipped.
			Action act = delegate{
				is_end = true;
			};
			MenuCommonAnimation canm = m_Win.GetComponent<MenuCommonAnimation>();
			if (canm != null)
			{
				canm.PlayListIndex = 0;	// 入ってくる演出
				canm.OnCompeteFunc = act;
				canm.RunTween();
				while(is_end == false)
				{
					yield return null;
				}
			}
		}
		

		bool is_next_end = false;
		Action next_act = delegate{
			is_next_end = true;
		};
		// The icon goes under the window's parent rather than the window itself, and is placed
		// from the window's position and its sprite's scale.
		MenuNextIcon next = Instantiate( m_NextIcon ) as MenuNextIcon;
		next.transform.parent = transform.parent;
		next.SetPositionFromPosSize( m_Win.transform.localPosition, m_WinSprite.transform.localScale );	// ウインドウにあったものにする
		m_coroutiner.Start( next.Play( next_act ));
		MenuLayerManager.SetTagInHierarchy( next.gameObject );
		
		// This wait ends only when next.Play invokes next_act.
		while(is_next_end == false)
		{
			yield return null;
		}
		
		
		
		
		if (IsUseFadeOut == true)
		{
			bool is_end = false;
			Action act = delegate{
				is_end = true;
			};
			MenuCommonAnimation canm = m_Win.GetComponent<MenuCommonAnimation>();
			if (canm != null)
			{
				canm.PlayListIndex = 1;	// 出ていく演出
				canm.OnCompeteFunc = act;
				canm.RunTween();
				while(is_end == false)
				{
					yield return null;
				}
			}
		}
		
		MenuLayerManager.DecLayer();
		
		
		
		
		// Play destroys the object itself after Show returns, whatever IsAutoDelete is set to.
		gameObject.SetActive(false);
		if (IsAutoDelete == true)
		{
			Destroy (gameObject);
		}
	}

	public static IEnumerator Play( PARAM _param )
	{
		MenuResourceManager.LoadResource( PREFAB_NAME );
		// Polled once per frame, with no timeout.
		while( MenuResourceManager.IsLoadedResource( PREFAB_NAME ) == false )
		{
			yield return null;
		}
		
		GameObject obj = MenuResourceManager.CreateGameObject( PREFAB_NAME );
		if (obj != null)
		{
			UnlockWindow	unlockWindow = obj.GetComponent<UnlockWindow>();
			if (unlockWindow != null)
			{
				yield return unlockWindow.StartCoroutine( unlockWindow.Show( _param ));
			}
			// The instance is destroyed even when it has no UnlockWindow, and the resource is
			// removed even when creation returned null.
			Destroy( obj );
		}
		
		MenuResourceManager.RemoveResource( PREFAB_NAME );
		
		yield break;
	}


	//--------------------------------------------------------------------------------
	/// <summary>
	/// アンロックウインドウパラメータ
	/// </summary>
	//--------------------------------------------------------------------------------
	public class PARAM
	{
		public string		text = string.Empty;
	}
}
