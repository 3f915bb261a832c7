/*
 * Plays a sprite flip-book by setting the sprite name to prefix plus frame index, with the index
 * taken from elapsed time and the frame rate. In loop mode it repeats frames from LoopStartIndex
 * to LoopEndIndex, holding the end frame for LoopEndWait frames. Once LoopEnd is called, or in
 * non-loop mode, it runs to frame m_Num-1 and fires EventCallbackEndAnime once. Reset rewinds time
 * and re-arms the callback.
 */
using UnityEngine;

/// <summary>
/// カクカクするアニメーション
/// </summary>
public class MenuCommonPatapataAnime : MonoBehaviour
{
	[SerializeField]
	private string m_Prefix;
	[SerializeField]
	private int m_Num;
	[SerializeField]
	private int m_StartIndex;
	[SerializeField]
	private int m_FrameRate = 30; // Anime: frames/sec
	[SerializeField]
	private UISprite m_Sprite;

	// ループさせるかどうか
	[SerializeField]
	private bool m_IsLoop;

	// ここからループ開始
	[SerializeField]
	private int m_LoopStartIndex;

	// ここでループ終了
	[SerializeField]
	private int m_LoopEndIndex;

	// ループ終了時に停止する時間
	[SerializeField]
	private int m_LoopEndWait;

	private float m_TimeCount;

	private bool m_CalledEndAnime;

	private bool m_LoopEnd;

	public System.Action EventCallbackEndAnime;

	void Awake()
	{
		if(m_Sprite != null)
		{
			m_Sprite.spriteName = m_Prefix + m_StartIndex.ToString();
		}
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		float delta = 1f / m_FrameRate;
		// The frame index is elapsed time times the frame rate, rounded down: at 30 fps and 0.1 s
		// it is 3.
		int index = Mathf.FloorToInt(m_TimeCount / delta);

		bool isEndAnime = false;

		if(m_IsLoop && !m_LoopEnd)
		{
			if(index > m_LoopEndIndex)
			{
			     // The wait is counted in frames past the end index. With end 10, wait 5 and start
			     // 2, indexes 11 to 14 keep showing frame 10. At 15, time is pulled back by 13
			     // frames so drawing resumes at frame 2.
			     if(index - m_LoopEndIndex >= m_LoopEndWait)
				 {
			         m_TimeCount -= (delta * (index - m_LoopStartIndex));
			         index = m_LoopStartIndex;
				 }
			     else
			     {
			         index = m_LoopEndIndex;
			     }
			}
		}
		else
		{
		    // After LoopEnd the index keeps counting from the total time so far. It is clamped to
		    // the last frame, which also marks the end.
		    if(index >= m_Num)
		    {
		        index = m_Num - 1;
		        isEndAnime = true;
		    }
		}

		if(m_Sprite != null)
		{
			m_Sprite.spriteName = m_Prefix + index.ToString();
		}

		// The flag keeps the callback to a single call per run even though the last frame is
		// redrawn every Update.
		if(isEndAnime && EventCallbackEndAnime != null && !m_CalledEndAnime)
		{
			EventCallbackEndAnime();
		    m_CalledEndAnime = true;
		}

		// Time advances after drawing, so each Update draws the index for the time before this
		// frame's delta.
		m_TimeCount += Time.deltaTime;
	}

	public void Reset()
	{
		m_TimeCount = 0;
		// Clearing these lets a replay loop again and fire the end callback again.
		m_CalledEndAnime = false;
		m_LoopEnd = false;

		if(m_Sprite != null)
		{
			m_Sprite.spriteName = m_Prefix + m_StartIndex.ToString();
		}
	}

	public void LoopEnd()
	{
		m_LoopEnd = true;
	}
}
