/*
 * Runs battle steps as a static first-in, first-out queue of tasks, each going BEGIN, LOOP, END
 * through the virtual Begin, Loop and End. Update is called per frame and only advances the head
 * task. A later task starts only after the head's End succeeds and the head is unlinked, so
 * several tasks can finish in one call. AddTask appends at the tail and hands out handles.
 * DeleteTaskAll drops queued tasks without calling their End.
 */
using UnityEngine;

public class BattleTask
{
	//--------------------------------------------------------------------
	// Public enums
	//--------------------------------------------------------------------
	public enum TYPE
	{
		NONE = 0,
		START,
		ATTACK,
		MOVE,
		RESULT,
		DICE,
		ESCAPE,
		EVENT,

		DROP_FEVER,		//	ドロップフィーバー

		ATTACK_FEVER,	//	アタックフィーバー
		COMBO,			//	コンボ
		CALLBACK,
	};

	public enum STATE
	{
		NONE = 0,
		BEGIN,
		LOOP,
		END,
	};

	//--------------------------------------------------------------------
	// Public Properties
	//--------------------------------------------------------------------
	public uint handle { get { return m_handle; } }
	public TYPE type { get { return m_type;} }
	public STATE state { get { return m_state; } }
	public BattleChara btlChara { get { return m_btlChara; } }
	/// <summary>
	/// Gives 0 when the character's bool conversion is false, for example when no character is set.
	/// </summary>
	public byte btlCharaId { get { return ((bool)btlChara)?(btlChara.charaId):(byte)0; } }
	public float delayTime { get { return m_delayTime; } set { m_delayTime = value; } }
	public float playTime { get { return m_playTime; } set { m_playTime = value; } }
	public BattleTask taskNext { get { return m_taskNext; } set { m_taskNext = value; } }

	//--------------------------------------------------------------------
	// Public Static Properties
	//--------------------------------------------------------------------
	static private BattleTask m_taskTop = null;
	static public BattleTask taskTop { get { return m_taskTop; } }
	static public uint taskNum { get { return m_taskNum; } }

	//--------------------------------------------------------------------
	// Public Static Method
	//--------------------------------------------------------------------
	static public bool Update()
	{
		// Set once at least one task has been removed in this call. A step that returns false
		// stops the walk, so later tasks wait for a later frame.
		bool updated = false;
		BattleTask task = m_taskTop;
		while( task != null )
		{
			// NONE counts as not started, and new tasks begin in BEGIN. A step that succeeds falls
			// straight through to the next one, so Begin, Loop and End can all run in one frame.
			if( task.m_state <= STATE.BEGIN )
			{
				if( UpdateBegin(task) == false )
				{
					break;
				}
			}
			if( task.m_state == STATE.LOOP )
			{
				if( UpdateLoop(task) == false )
				{
					break;
				}
			}
			if( task.m_state == STATE.END )
			{
				if( UpdateEnd(task) == false )
				{
					break;
				}
				DeleteTaskTop();
				task = m_taskTop;
				updated = true;
			}
		}

		return updated;		
	}

	static public bool UpdateBegin( BattleTask task )
	{
		// Begin runs only on the frame after the delay reaches zero or below. A delay of 0.05 with
		// 0.033 s frames gives 0.017, then -0.016, and Begin runs on the third frame.
		if( task.m_delayTime > 0 )
		{
			task.m_delayTime -= Time.deltaTime;
		}
		else
		{
			// A false Begin leaves the state at BEGIN and is called again next frame, so subclass
			// Begin bodies must tolerate repeats.
			if( task.Begin() )
			{
				task.m_state = STATE.LOOP;
				return true;
			}
		}

		return false;		
	}

	static public bool UpdateLoop( BattleTask task )
	{
		if( task.Loop() )
		{
			task.m_state = STATE.END;
			return true;
		}

		return false;		
	}

	static public bool UpdateEnd( BattleTask task )
	{
		if( task.End() )
		{
			return true;
		}

		return false;		
	}

	static private void DeleteTaskTop()
	{
		m_taskTop = m_taskTop.m_taskNext;
		if( m_taskTop == null )
		{
			m_taskEnd = null;
			m_taskNum = 0;
		}
		else
		{
			m_taskNum--;
		}
	}

	static public uint AddTask( BattleTask _task )
	{
		// Handles start at 1 because the counter is raised before use.
		++m_taskHdlCount;
		_task.m_handle = m_taskHdlCount;
		_task.m_taskNext = null;
		if( m_taskEnd != null )
		{
			m_taskEnd.m_taskNext = _task;
			m_taskEnd = _task;
		}
		else
		{
			m_taskTop = m_taskEnd = _task;
		}
		++m_taskNum;
		return m_taskHdlCount;
	}

	static public void DeleteTaskAll( bool _withRunningTask )
	{
		if( m_taskTop == null )
		{
			;
		}
		else
		if( _withRunningTask ||
			(m_taskTop.state == STATE.BEGIN) )	// まだ始まっていないものも有るので回収
		{
			// The whole queue is dropped when asked, or when the head has not started yet.
			// Otherwise the head, in LOOP or END, is kept alone and every later task is dropped.
			m_taskTop = null;
			m_taskEnd = null;
			m_taskNum = 0;
		}
		else
		{
			m_taskTop.m_taskNext = null;
			m_taskEnd = m_taskTop;
			m_taskNum = 1;
		}
	}

	//--------------------------------------------------------------------
	// Protected Method
	//--------------------------------------------------------------------
	protected BattleTask( TYPE _type )
	{
		m_type = _type;
	}

	protected virtual bool Begin()
	{
		// 継承先でそれぞれ実装するのでチェックの必要無し
		return true;
	}

	protected virtual bool Loop()
	{
		// Finishes when playTime is at or below zero after this frame's decrement. A playTime of 0
		// ends on the first Loop.
		if( m_playTime > 0 )
		{
			m_playTime -= Time.deltaTime;
			if( m_playTime > 0 )
			{
				return false;
			}
		}
		return true;
	}

	protected virtual bool End()
	{
		// 継承先でそれぞれ実装するのでチェックの必要無し
		return true;
	}

	static uint m_taskNum;
	static BattleTask m_taskEnd;
	static uint m_taskHdlCount;

	protected uint m_handle;
	protected TYPE m_type;
	protected STATE m_state = STATE.BEGIN;
	protected BattleChara m_btlChara;
	protected float m_delayTime;
	protected float m_playTime;
	private BattleTask m_taskNext;
};
