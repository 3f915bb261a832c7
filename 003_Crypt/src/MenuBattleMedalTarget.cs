/*
 * Drives one on-screen battle target marker built from NGUI sprites: a row of medal slots
 * (NodeInfo entries, each owning a MenuBattleMedalTargetNode), an optional line back to a root
 * point, and gauge and caption objects. Callers create the nodes and line once, fill slots with
 * SetMedal, SetSubMedal or SetPurposeMedal, and switch modes with the SetTargetState methods,
 * which set the shared timer fields and mode flags. Each frame Update picks a Player, Enemy or
 * Combo routine by TargetType; it redraws the slots, runs the countdown or count-up timer and
 * fires the time-limit callbacks when the timer runs out. KeepAlive must be raised again every
 * frame, because Update copies it into IsAlive and then clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuBattleMedalTarget : MonoBehaviour
{
    /// <summary>
    /// Delay in seconds before medals and gauges start showing. It is used by the prohibit-attack
    /// mode and by the red-guard multi-purpose mode.
    /// </summary>
    private const float ENABLE_MEDAL_TIME_SPAN = 1.0f;

	public enum TargetTypes
	{
		Player = 0,
		Enemy,
		Combo,
	}

	/// <summary>
	/// Normal covers the plain, fever and both time-limit modes, which are told apart by flags.
	/// MultiPurpose lays every node out side by side as a set of targets to fill.
	/// </summary>
	public enum TargetState
	{
		Normal = 0,
		MultiPurpose,
	}

	/// <summary>
	/// State of one medal slot. A non-empty medal_parts marks the slot as filled. hide_top draws
	/// only a half-transparent bottom sprite; in MultiPurpose it also marks a target that is not
	/// yet matched. over_top draws the _over sprite as a small overlay on the medal.
	/// </summary>
	public class NodeInfo
	{
		public int id;
		public MenuBattleMedalTargetNode node;
		public string medal_parts;
		public UIAtlas medal_atlas;
		public string medal_parts_over;
		public UIAtlas medal_atlas_over;
		public bool hide_top;
		public bool over_top;
		/// <summary>
		/// Frame sprite name still waiting to be applied. The update routines clear it only after
		/// ChangeSpritePartsFrame reports success, so a failed change is retried on later frames.
		/// </summary>
		public string frame_parts;
		public MenuBattleMain.CmndMedal medal_cmnd;
	}

	// ターゲットの位置
	private Vector2 m_TargetPos = new Vector2();
	public Vector2 TargetPos
	{
		get{return this.m_TargetPos;}
		set{this.m_TargetPos = value;}
	}
	
	private TargetTypes m_TargetType = TargetTypes.Player;
	public TargetTypes TargetType
	{
		get{return this.m_TargetType;}
		set{this.m_TargetType = value;}
	}

	// ボスかどうかの確認
	private bool m_IsBoss = false;
	public bool IsBoss
	{
		get{return this.m_IsBoss;}
		set{this.m_IsBoss = value;}
	}
	private bool m_IsFeverMode = false;
	public bool IsFeverMode
	{
		get{return this.m_IsFeverMode;}
		set{this.m_IsFeverMode = value;}
	}


	/// <summary>
	/// Point the target line is drawn toward, in the same local space as TargetPos. UpdateLine
	/// compares the two y values to decide which side of the medal the line leaves from.
	/// </summary>
	private Vector2 m_TargetRootPos = new Vector2();
	public Vector2 TargetRootPos
	{
		get{return this.m_TargetRootPos;}
		set{this.m_TargetRootPos = value;}
	}
	private int m_TargetID = 0;
	public int TargetID
	{
		get{return this.m_TargetID;}
		set{this.m_TargetID = value;}
	}

	/// <summary>
	/// Created in Awake, so CreateTargetNode and every reader must run after Awake. The Normal
	/// update paths read index 0, so at least one node must exist before the first frame.
	/// </summary>
	private List<NodeInfo> m_NodeInfoList = null;
	public NodeInfo[] NodeInfoList
	{
		// ToArray builds a new array, so callers can reorder it without touching the list. The
		// NodeInfo objects inside are still shared with this component.
		get { return this.m_NodeInfoList.ToArray(); }
	}

	private TargetState m_TargetState = TargetState.Normal;
	public TargetState GetTargetState()
	{
		return this.m_TargetState;
	}

	private Vector2 m_OriginalPos = new Vector2();
	/// <summary>
	/// Raised by outside code every frame that the target should stay up. Each update routine
	/// copies it into IsAlive and then clears it, so a frame in which nobody sets it counts as not
	/// alive.
	/// </summary>
	private bool m_KeepAlive = false;
	public bool KeepAlive
	{
		get { return this.m_KeepAlive; }
		set { this.m_KeepAlive = value; }
	}
	public bool IsAlive { get; private set; }

	private UISprite m_TargetLine = null;

	private GameObject m_SpriteGauge = null;
	public GameObject SpriteGauge
	{
		get { return m_SpriteGauge; }
	}
	private GameObject m_SpriteGuageAttack = null;
	private GameObject m_MultiTelop = null;
	private GameObject m_WaitAttackTelop = null;

	public Vector2 GaugeOffset{ get; set; }
	public Vector2 GaugeOffsetAttack{ get; set; }

	/// <summary>
	/// Fade timer for the placed medal. Any value at or below zero means no fade is running;
	/// VanishingNode starts it. While it runs it counts down and doubles as the medal alpha.
	/// </summary>
	private float m_SpriteFadeCount = -1;
	/// <summary>
	/// Full length of the current timed mode in seconds. The gauges scale by it, and the 40%
	/// warning threshold is taken from it.
	/// </summary>
	private float m_PurposeTimeLimit = 0.0f;
	public float PurposeTimeLimit{ get { return this.m_PurposeTimeLimit; } }
	/// <summary>
	/// Time left in the countdown modes. In prohibit-attack mode it holds time already survived
	/// instead, counting up from 0 toward m_PurposeTimeLimit.
	/// </summary>
	private float m_PurposeTimeLimitRemain = 0.0f;
	public float PurposeTimeLimitRemain{ get { return this.m_PurposeTimeLimitRemain; } }
	/// <summary>
	/// Called with TargetID when the MultiPurpose or Combo countdown reaches zero. Returning false
	/// means the expiry was not accepted, so the timer is set to 0.001 and the call repeats on a
	/// later frame.
	/// </summary>
	public System.Func<int,bool> EventTimeLimie = null;
	public System.Func<int,bool> EventTimeLimitAttack = null;
	public System.Func<int,bool> EventTimeLimitNoAttack = null;
	private bool m_IsTimeLimitAttack = false;
	public bool IsTimeLimitAttack
	{
		get { return m_IsTimeLimitAttack; }
		set { m_IsTimeLimitAttack = value; }
	}
	private bool m_IsShowTimeLimitAttackTelop = false;
	public bool IsShowTimeLimitAttackTelop
	{
		get { return m_IsShowTimeLimitAttackTelop; }
		set { m_IsShowTimeLimitAttackTelop = value; }
	}

	private bool m_IsTimeLimitProhibitAttack = false;
	public bool IsTimeLimitProhibitAttack
	{
		get { return m_IsTimeLimitProhibitAttack; }
		set { m_IsTimeLimitProhibitAttack = value; }
	}

	private string m_TimeLimitAttackCmd = string.Empty;
	public string TimeLimitAtkCmd 
	{
		get { return m_TimeLimitAttackCmd; }
		set { m_TimeLimitAttackCmd = value; }
	}

	/// <summary>
	/// Remaining delay before IsEnableMedalTimeSpan turns true. Only the active branch of
	/// UpdateForEnemyTarget counts it down, so Player and Combo targets never consume it.
	/// </summary>
	private float m_enableMedalTimeSpan = 0.0f;
	public bool IsEnableMedalTimeSpan {
		get
		{
			return( m_enableMedalTimeSpan <= 0.0f );
		}
	}

	/// <summary>
	/// Together with the next two fields this forms a ping-pong counter for the attack gauge color.
	/// m_fRateCntTime moves by deltaTime times m_addRate ±1, and the rate is 4 times the count, so
	/// the direction flips about every 0.25 seconds.
	/// </summary>
	private float m_rateTimeColor = 0.0f;
	private float m_fRateCntTime = 0.0f;
	private float m_addRate = 1.0f;
	
	/// <summary>
	/// When set, the mode timers only advance on frames where it returns true, which lets outside
	/// code pause them. When null they always advance.
	/// </summary>
	public System.Func<bool> CheckCallbackEnableCount = null;

	public System.Action<MenuBattleMedalTargetNode> EventCallbackReset = null;


	/// <summary>
	/// Replaces any previous gauge instance with a fresh copy of the prefab, parented to this
	/// target and hidden. The enemy and combo updates later position it at GaugeOffset and show it.
	/// </summary>
	public void SetGaugeSprite(GameObject _ins)
	{
		if(this.m_SpriteGauge != null)
		{
			DestroyImmediate(this.m_SpriteGauge);
			this.m_SpriteGauge = null;
		}

		this.m_SpriteGauge = Instantiate(_ins) as GameObject;
		this.m_SpriteGauge.transform.parent = this.transform;
		this.m_SpriteGauge.transform.localPosition = Vector3.zero;
		this.m_SpriteGauge.transform.localScale = Vector3.one;
		this.m_SpriteGauge.SetActive(false);
	}

	public void SetAttackGaugeSprite(GameObject _ins)
	{
		if(this.m_SpriteGuageAttack != null)
		{
			DestroyImmediate(this.m_SpriteGuageAttack);
			this.m_SpriteGuageAttack = null;
		}

		this.m_SpriteGuageAttack = Instantiate(_ins) as GameObject;
		this.m_SpriteGuageAttack.transform.parent = this.transform;
		this.m_SpriteGuageAttack.transform.localPosition = Vector3.zero;
		this.m_SpriteGuageAttack.transform.localScale = Vector3.one;
		this.m_SpriteGuageAttack.SetActive(false);
	}
	/// <summary>
	/// Caption is placed 55 units below the target. The MultiPurpose and Combo paths set its colors
	/// and text the first time they activate it.
	/// </summary>
	public void SetMultiTelop(GameObject _ins)
	{
		if(this.m_MultiTelop != null)
		{
			DestroyImmediate(this.m_MultiTelop);
			this.m_MultiTelop = null;
		}

		this.m_MultiTelop = Instantiate(_ins) as GameObject;
		this.m_MultiTelop.transform.parent = this.transform;
		this.m_MultiTelop.transform.localPosition = Vector3.down * 55;
		this.m_MultiTelop.transform.localScale = Vector3.one;
		this.m_MultiTelop.SetActive(false);
	}

	public void SetWaitAttackTelop(GameObject _ins)
	{
		if(this.m_WaitAttackTelop != null)
		{
			DestroyImmediate(this.m_WaitAttackTelop);
			this.m_WaitAttackTelop = null;
		}
		
		this.m_WaitAttackTelop = Instantiate(_ins) as GameObject;
		this.m_WaitAttackTelop.transform.parent = this.transform;
		this.m_WaitAttackTelop.transform.localPosition = Vector3.down * 55;
		this.m_WaitAttackTelop.transform.localScale = Vector3.one;
		this.m_WaitAttackTelop.SetActive(false);
	}

	/// <summary>
	/// Clears every mode flag and stops the warning animation. VanishingNode(true) makes the placed
	/// medal fade over 0.001 seconds, so on the next update the slots are reset.
	/// </summary>
	public void SetTargetStateNormal()
	{
		this.m_TargetState = TargetState.Normal;
		this.IsFeverMode = false;
		this.IsTimeLimitAttack = false;
		this.IsTimeLimitProhibitAttack = false;
		this.SwitchWarningAnimatino(false);
		this.VanishingNode(true);
		m_enableMedalTimeSpan = 0.0f;
	}

	/// <summary>
	/// Unlike the normal setter, this keeps the placed medal. Only the target line disappears,
	/// because UpdateLine returns early while IsFeverMode is set.
	/// </summary>
	public void SetTargetStateFever()
	{
		this.m_TargetState = TargetState.Normal;
		this.IsFeverMode = true;
		this.IsTimeLimitAttack = false;
		this.IsTimeLimitProhibitAttack = false;
		this.SwitchWarningAnimatino(false);
		m_enableMedalTimeSpan = 0.0f;
	}

	/// <summary>
	/// Starts a countdown from _time_limit. _death_trap_flg decides whether the wait-attack caption
	/// is shown, and _cmd_name is written into the attack gauge's label.
	/// </summary>
	public void SetTargetStateTimeLimitAttack(float _time_limit , string _cmd_name , bool _death_trap_flg = false)
	{
		this.m_TargetState = TargetState.Normal;

		this.IsFeverMode = false;
		this.IsTimeLimitAttack = true;
		this.IsTimeLimitProhibitAttack = false;
		this.IsShowTimeLimitAttackTelop = _death_trap_flg;
		this.m_TimeLimitAttackCmd = _cmd_name;
		this.SwitchWarningAnimatino(false);

		this.m_PurposeTimeLimit 
			= this.m_PurposeTimeLimitRemain 
				= _time_limit;

		m_enableMedalTimeSpan = 0.0f;
	}
	
	/// <summary>
	/// Survival mode: the timer starts at 0 and counts up to _time_limit. Gauge and counting wait
	/// ENABLE_MEDAL_TIME_SPAN seconds first, because the enemy update requires
	/// IsEnableMedalTimeSpan for this mode.
	/// </summary>
	public void SetTargetStateTimeLimitProhibitAttack(float _time_limit)
	{
		this.m_TargetState = TargetState.Normal;
		
		this.IsFeverMode = false;
		this.IsTimeLimitAttack = false;
		this.IsTimeLimitProhibitAttack = true;
		this.m_TimeLimitAttackCmd = string.Empty;
		this.SwitchWarningAnimatino(false);
		
		this.m_PurposeTimeLimit 
			= _time_limit;
		
		this.m_PurposeTimeLimitRemain = 0.0f;

		m_enableMedalTimeSpan = ENABLE_MEDAL_TIME_SPAN;
	}

	/// <summary>
	/// Switches to the side-by-side target layout with a countdown. A red guard delays the medals
	/// and gauge by ENABLE_MEDAL_TIME_SPAN.
	/// </summary>
	public void SetTargetStateMultiPurpose(float _time_limit, bool _is_red_guard = false)
	{
		this.m_TargetState = TargetState.MultiPurpose;

		this.IsFeverMode = false;
		this.IsTimeLimitAttack = false;
		this.IsTimeLimitProhibitAttack = false;

		this.m_PurposeTimeLimit = m_PurposeTimeLimitRemain = _time_limit;

		m_enableMedalTimeSpan = _is_red_guard ? ENABLE_MEDAL_TIME_SPAN : 0.0f;
	}

	void Awake()
	{
		this.m_NodeInfoList = new List<NodeInfo>();

		IsAlive = false;
	}

	/// <summary>
	/// Only one routine runs per frame. Each routine ends by copying KeepAlive into IsAlive and
	/// clearing KeepAlive.
	/// </summary>
	void Update()
	{
		if(TargetType == TargetTypes.Player)
		{
			UpdateForPlayerTarget();
		}
		else
		if(TargetType == TargetTypes.Enemy)
		{
			UpdateForEnemyTarget();
		}
		else
		if(TargetType == TargetTypes.Combo)
		{
			UpdateForComboTarget();
		}
	}

	/// <summary>
	/// The player marker ignores TargetState.MultiPurpose: in that state it only resets the alive
	/// flags. It hides everything while the whole battle menu is hidden.
	/// </summary>
	void UpdateForPlayerTarget()
	{
		MenuStateCtrl.MenuState battlemenu_state = MenuStateCtrl.GetMenuState( MenuStateCtrl.MenuMask.BattleMenuAll );
		if(battlemenu_state == MenuStateCtrl.MenuState.Hide)
		{
			foreach( NodeInfo node_info in m_NodeInfoList )
			{
				node_info.node.HideAll();
			}

			UpdateLine(false);
		}
		else
		{
			int num = m_NodeInfoList.Count;
			if(this.m_TargetState == TargetState.Normal)
			{
				this.transform.localPosition = new Vector3( TargetPos.x , TargetPos.y , this.transform.localPosition.z );

				// 置くメダルを選択
				NodeInfo medalinfo = m_NodeInfoList[0];
				bool isHide = false;
				for( int i = 0; i < num; i++ )
				{
					m_NodeInfoList[i].node.HideAll();

					if( isHide || string.IsNullOrEmpty( m_NodeInfoList[i].medal_parts ) )
					{
						isHide = true;
					}
					else
					{
						medalinfo = m_NodeInfoList[i];
					}
				}

				// An empty selected slot hides the marker and its line unless KeepAlive holds it
				// up for this frame.
				bool isVanish = !KeepAlive && string.IsNullOrEmpty(medalinfo.medal_parts);
				if(!isVanish)
				{
					medalinfo.node.ShowFrame();
					medalinfo.node.BaseScale = (this.TargetType == TargetTypes.Player) ? 1.0f : 0.6f;
					

					if( string.IsNullOrEmpty( medalinfo.medal_parts ) || medalinfo.medal_atlas == null )
					{
						// 置かれていないのでまっさら
						medalinfo.node.HideTop();
						medalinfo.node.HideBottom();
					}
					else
					{
						bool isDelete = false;

						float alpha = 1.0f;
						// During a fade the remaining count is the alpha, so a fade started at 1.0
						// fades out linearly over about a second. Once it drops below zero the
						// alpha clamps to 0 and every slot is cleared after drawing.
						if(this.m_SpriteFadeCount > 0.0f)
						{
							this.m_SpriteFadeCount -= Time.deltaTime;
							alpha = this.m_SpriteFadeCount;
							if(alpha < 0.0f)
							{
								alpha = 0.0f;
								isDelete = true;
							}
						}

						// 置かれているので、上
						if( medalinfo.hide_top )
						{
							// トップを表示しないのであれば、下メダルだけ表示（半透明）
							medalinfo.node.ChangeBottomSprite( medalinfo.medal_atlas , medalinfo.medal_parts , 
								0.5f * alpha );
							medalinfo.node.HideTop();
						}
						else
						if(medalinfo.over_top == true)
						{
							// トップを上書き
							medalinfo.node.ChangeBottomSprite( medalinfo.medal_atlas , medalinfo.medal_parts , alpha );
							medalinfo.node.ChangeTopSprite( medalinfo.medal_atlas_over , medalinfo.medal_parts_over , alpha );
							// The overlay offset is scaled relative to the enemy base of 0.6. For
							// the player scale 1.0 that gives about (30, -30) instead of (18,
							// -18).
							medalinfo.node.ChangeTopPosScale( new Vector2( 18.0f , -18.0f ) * ( medalinfo.node.BaseScale / 0.6f ) , new Vector2( 0.5f , 0.5f ) );
							medalinfo.node.ShowBottom();
							medalinfo.node.ShowTop();
						}
						else
						{
							// トップメダルだけ表示
							medalinfo.node.HideBottom();
							medalinfo.node.ChangeTopSprite( medalinfo.medal_atlas , medalinfo.medal_parts , alpha );
							medalinfo.node.ChangeTopPosScale( Vector2.zero , new Vector2( 1.2738f , 1.2738f ) );
							medalinfo.node.ShowTop();
						}

						if(isDelete)
						{
							// Clears all slots. m_SpriteFadeCount is left negative, so the fade
							// does not restart.
							this.ResetMedal();
						}
					}

				}
				
				// ラインだけ表示
				UpdateLine( isVanish == false && this.IsBoss == false );
			}
		}

		// リセット
		IsAlive = KeepAlive;
		KeepAlive = false;
	}

	void UpdateForEnemyTarget()
	{
		MenuStateCtrl.MenuState battlemenu_state = MenuStateCtrl.GetMenuState( MenuStateCtrl.MenuMask.BattleMenuAll );
		// Enemy and combo markers need KeepAlive on the current frame; without it every slot, the
		// line, both gauges and both captions are hidden.
		if((KeepAlive == false) || (battlemenu_state == MenuStateCtrl.MenuState.Hide))
		{
			foreach( NodeInfo node_info in m_NodeInfoList )
			{
				node_info.node.HideAll();
			}
			
			UpdateLine(false);

			if(this.m_SpriteGauge != null)
			{
				if(this.m_SpriteGauge.activeSelf == true)
				{
					this.m_SpriteGauge.SetActive(false);
				}
			}
			if(this.m_SpriteGuageAttack != null)
			{
				if(this.m_SpriteGuageAttack.activeSelf == true)
				{
					this.m_SpriteGuageAttack.SetActive(false);
				}
			}
			if(this.m_MultiTelop != null)
			{
				if(this.m_MultiTelop.activeSelf == true)
				{
					this.m_MultiTelop.SetActive(false);
				}
			}
			if(this.m_WaitAttackTelop != null)
			{
				if(this.m_WaitAttackTelop.activeSelf == true)
				{
					this.m_WaitAttackTelop.SetActive(false);
				}
			}
		}
		else
		{
			// The enable delay only counts down on frames where the marker is active and visible,
			// and it is held at zero.
			m_enableMedalTimeSpan -= Time.deltaTime;
			if( m_enableMedalTimeSpan <= 0.0f )
			{
				m_enableMedalTimeSpan = 0.0f;
			}

		
			int num = m_NodeInfoList.Count;

			if(this.m_TargetState == TargetState.Normal)
			{
				this.transform.localPosition = new Vector3( TargetPos.x , TargetPos.y , this.transform.localPosition.z );
				
				// 置くメダルを選択
				NodeInfo medalinfo = m_NodeInfoList[0];
				bool isHide = false;
				for( int i = 0; i < num; i++ )
				{
					m_NodeInfoList[i].node.HideAll();
					
					if( isHide || string.IsNullOrEmpty( m_NodeInfoList[i].medal_parts ) )
					{
						isHide = true;
					}
					else
					{
						medalinfo = m_NodeInfoList[i];
					}
				}
				
				medalinfo.node.ShowFrame();
				medalinfo.node.BaseScale = (this.TargetType == TargetTypes.Player) ? 1.0f : 0.6f;
				// Resets the slot position, because the MultiPurpose layout spreads slots
				// horizontally.
				medalinfo.node.Position = Vector2.zero;
				
				
				if( string.IsNullOrEmpty( medalinfo.medal_parts ) || medalinfo.medal_atlas == null )
				{
					// 置かれていないのでまっさら
					medalinfo.node.HideTop();
					medalinfo.node.HideBottom();
				}
				else
				{
					bool isDelete = false;

					float alpha = 1.0f;
					if(this.m_SpriteFadeCount > 0.0f)
					{
						this.m_SpriteFadeCount -= Time.deltaTime;
						alpha = this.m_SpriteFadeCount;
						if(alpha < 0.0f)
						{
							alpha = 0.0f;
							isDelete = true;
						}
					}
					
					// 置かれているので、上
					if( medalinfo.hide_top )
					{
						// トップを表示しないのであれば、下メダルだけ表示（半透明）
						medalinfo.node.ChangeBottomSprite( medalinfo.medal_atlas , medalinfo.medal_parts , 0.5f );
						medalinfo.node.HideTop();
					}
					else
					if(medalinfo.over_top == true)
					{
						// 少し小さく書かないと上メダルのサイズが合わない、、
						medalinfo.node.ChangeBottomSprite( medalinfo.medal_atlas , medalinfo.medal_parts , alpha );
						medalinfo.node.ChangeTopSprite( medalinfo.medal_atlas_over , medalinfo.medal_parts_over , alpha );
						medalinfo.node.ChangeTopPosScale( new Vector2( 18.0f , -18.0f ) , new Vector2( 0.5f , 0.5f ) );
						medalinfo.node.ShowBottom();
						medalinfo.node.ShowTop();
					}
					else
					{
						// トップメダルだけ表示
						medalinfo.node.HideBottom();
						medalinfo.node.ChangeTopSprite( medalinfo.medal_atlas , medalinfo.medal_parts , alpha );
						medalinfo.node.ShowTop();
					}
					
					if(isDelete)
					{
						this.ResetMedal();

						// Tells the owner which node was emptied after the fade finished.
						if(this.EventCallbackReset != null)
						{
							this.EventCallbackReset(medalinfo.node);
						}
					}
				}


				// The attack gauge shows for a timed attack at once, and for prohibit-attack only
				// after the enable delay has run out.
				if((this.IsTimeLimitProhibitAttack && this.IsEnableMedalTimeSpan ) || this.IsTimeLimitAttack)
				{
					if (this.m_SpriteGuageAttack != null)
					{
						if (this.m_SpriteGuageAttack.activeSelf == false)
							this.m_SpriteGuageAttack.SetActive(true);

						this.m_SpriteGuageAttack.transform.localPosition = new Vector3(this.GaugeOffsetAttack.x , this.GaugeOffsetAttack.y);

						MenuCommonBar cmnbar = this.m_SpriteGuageAttack.GetComponentInChildren<MenuCommonBar>();
						if(cmnbar != null)
						{
							// The bar takes hundredths: 3.456 s left of 10 s gives SetValue(345,
							// 1000). A negative remainder is shown as 0.
							cmnbar.SetValue( (this.m_PurposeTimeLimitRemain > 0) ? (int)(this.m_PurposeTimeLimitRemain * 100.0f) : 0 , (int)(this.m_PurposeTimeLimit * 100) , false );
							cmnbar.UpdateBar();
							UIFilledSprite sp = cmnbar.GaugeMask.GetComponent<UIFilledSprite>();
							if( sp != null )
							{
								Color red   = new Color( 1.0f , 0.0f , 0.0f );
								Color yellow= new Color( 1.0f , 1.0f , 0.0f );

								sp.color = red * m_rateTimeColor + yellow * ( 1.0f - m_rateTimeColor );

								m_fRateCntTime += Time.deltaTime * m_addRate;

								m_rateTimeColor = 4.0f * m_fRateCntTime;

								if( m_rateTimeColor >= 1.0f || m_rateTimeColor <= 0.0f )
								{
									m_addRate = -m_addRate;

									if( m_fRateCntTime <= 0.0f )
									{
										m_fRateCntTime = 0.0f;
									}
								}

								// The final fill color depends on the mode: red for
								// prohibit-attack, yellow for a timed attack.
								if( IsTimeLimitProhibitAttack )
								{
									sp.color = red;
								}
								else if( IsTimeLimitAttack )
								{
									sp.color = yellow;
								}
							}
						}

						UILabelGradation colored_text = this.m_SpriteGuageAttack.GetComponentInChildren<UILabelGradation>();
						if( colored_text != null )
						{
							if( IsTimeLimitProhibitAttack )
							{
								colored_text.text = string.Empty;
							}
							if( IsTimeLimitAttack )
							{
								colored_text.text = m_TimeLimitAttackCmd;
							}
						}
					}

					bool bEnable = CheckCallbackEnableCount == null ||CheckCallbackEnableCount();
					if( bEnable == true )
					{
						// 攻撃か耐え
						if(this.IsTimeLimitAttack)
						{
							float prev = this.m_PurposeTimeLimitRemain;
							this.m_PurposeTimeLimitRemain -= Time.deltaTime;

							// True only on the frame the timer crosses 40% of the limit. With a 10
							// s limit, going from 4.01 to 3.99 crosses 4.0 and starts the warning
							// animation once.
							bool isWarning = prev >= this.m_PurposeTimeLimit * 0.4f 
								&& this.m_PurposeTimeLimit * 0.4f > this.m_PurposeTimeLimitRemain;
							if(isWarning)
							{
								SwitchWarningAnimatino(true);
							}
							if(this.m_PurposeTimeLimitRemain <= 0)
							{
								if(this.EventTimeLimitAttack != null)
								{
									bool result = this.EventTimeLimitAttack(this.TargetID);
									if(result == false)
									{
										// A refused expiry leaves a tiny remainder, so the timer
										// expires again on the next counted frame and the callback
										// is retried.
										m_PurposeTimeLimitRemain = 0.001f;
									}
								}
							}

							if( m_WaitAttackTelop != null )
							{
								// The caption is configured only when it first becomes active, so
								// the settings are applied once per activation.
								if( m_WaitAttackTelop.activeSelf == false && IsShowTimeLimitAttackTelop )
								{
									m_WaitAttackTelop.SetActive(true);
									
									UILabelGradation telopLbl = m_WaitAttackTelop.GetComponentInChildren<UILabelGradation>();
									telopLbl.TopColor	  = new Color32(245,21,46,255);
									telopLbl.BottomColor  = new Color32(255, 180, 0, 255);
									telopLbl.effectStyle  = UILabelGradation.EffectGradation.Outline;
									telopLbl.effectColor	= new Color32(62,26,7,255);;
									telopLbl.effectDistance = new Vector2(3,3);
									telopLbl.gameObject.transform.localScale = new Vector3( 22.0f , 22.0f );
									telopLbl.gameObject.transform.localPosition = new Vector3(0, -330);
									telopLbl.text = GameDataManager.SystemText.SearchTextString("battle_telop_time_limit_attack");

								}
							}
						}
						else if(this.IsTimeLimitProhibitAttack)
						{
							// Here the remainder means time survived. Reaching m_PurposeTimeLimit
							// fires EventTimeLimitNoAttack.
							this.m_PurposeTimeLimitRemain += Time.deltaTime;
							if(this.m_PurposeTimeLimitRemain >= this.m_PurposeTimeLimit)
							{
								if(this.EventTimeLimitNoAttack != null)
								{
									bool result = this.EventTimeLimitNoAttack(this.TargetID);
									if(result == false)
									{
										// A refused callback keeps the count just under the limit,
										// so the callback fires again on the next counted frame.
										m_PurposeTimeLimitRemain = this.m_PurposeTimeLimit - 0.001f;
									}
								}
							}

							if( m_WaitAttackTelop != null )
							{
								if( m_WaitAttackTelop.activeSelf == false )
								{
									m_WaitAttackTelop.SetActive(true);
									
									UILabelGradation telopLbl = m_WaitAttackTelop.GetComponentInChildren<UILabelGradation>();
									telopLbl.TopColor   = new Color32(245,21,46,255);
									telopLbl.BottomColor  = new Color32(255,180,0,255);
									telopLbl.gameObject.transform.localScale = new Vector3( 30.0f , 30.0f );
									telopLbl.gameObject.transform.localPosition = new Vector3(0, -55);
									telopLbl.text = GameDataManager.SystemText.SearchTextString("battle_telop_prohibit_attack");
										
								}
							}
						}
					}
				}
				else
				{
					if(this.m_SpriteGuageAttack != null)
					{
						if(this.m_SpriteGuageAttack.activeSelf == true)
						{
							this.m_SpriteGuageAttack.SetActive(false);
						}
					}

					if( m_WaitAttackTelop != null )
					{
						if( m_WaitAttackTelop.activeSelf == true )
						{
							m_WaitAttackTelop.SetActive(false);
						}
					}
				}

				if(this.m_SpriteGauge != null)
				{
					if(this.m_SpriteGauge.activeSelf == true)
					{
						this.m_SpriteGauge.SetActive(false);
					}
				}


				if( this.m_MultiTelop != null )
				{
					if(this.m_MultiTelop.activeSelf == true)
					{
						this.m_MultiTelop.SetActive(false);
					}
				}
				
				// ラインだけ表示
				UpdateLine( true && this.IsBoss == false );
			}
			else
			if(m_TargetState == TargetState.MultiPurpose)
			{
				// The slots are drawn only after the enable delay. Before that the nodes keep
				// whatever was last shown.
				this.transform.localPosition = new Vector3( TargetPos.x , TargetPos.y , this.transform.localPosition.z );
				if(IsEnableMedalTimeSpan)
				{

					for( int i = 0; i < num; i++ )
					{
						NodeInfo info = m_NodeInfoList[i];

						info.node.ShowFrame();

						if( string.IsNullOrEmpty( info.frame_parts ) == false )
						{
							if( info.node.ChangeSpritePartsFrame( info.frame_parts ) )
							{
								info.frame_parts = null;
							}
						}


						info.node.BaseScale = (this.TargetType == TargetTypes.Player) ? 1.0f : 0.6f;

						// Centres the row on the target. With num = 3 the x values are -124, 0 and
						// 124, which become -74.4, 0 and 74.4 at scale 0.6.
						info.node.Position = new Vector2( i * 124 - 62 * (num - 1) , 0) * info.node.BaseScale;

						// An unmatched target draws half-transparent; a matched one draws full
						// size on top.
						if( info.hide_top )
						{
							// トップを表示しないのであれば、下メダルだけ表示（半透明）
							info.node.ChangeBottomSprite( info.medal_atlas , info.medal_parts , 0.5f );
							info.node.ShowBottom();
							info.node.HideTop();
						}
						else
						{
							info.node.HideBottom();
							info.node.ChangeTopSprite( info.medal_atlas , info.medal_parts , 1.0f );
							info.node.ShowTop();
						}
					}
				}

				
				if(this.m_SpriteGauge != null)
				{
					if(IsEnableMedalTimeSpan)
					{
						if (this.m_SpriteGauge.activeSelf == false)
							this.m_SpriteGauge.SetActive(true);
						if(this.m_MultiTelop != null)
						{
							if (this.m_MultiTelop.activeSelf == false)
							{
								this.m_MultiTelop.SetActive(true);

								UILabelGradation colored_text = this.m_MultiTelop.GetComponentInChildren<UILabelGradation>();

								colored_text.TopColor = new Color32(143, 0, 0, 255);
								colored_text.BottomColor = new Color32(239, 0, 0, 255);
								colored_text.text = "ガード";
							}
						}
						
						this.m_SpriteGauge.transform.localPosition = new Vector3(this.GaugeOffset.x , this.GaugeOffset.y);
						
						MenuCommonBar cmnbar = this.m_SpriteGauge.GetComponentInChildren<MenuCommonBar>();
						if(cmnbar != null)
						{
							// When the gauge has no bar it falls back to a MenuCommonNumber
							// showing whole seconds.
							cmnbar.SetValue( (this.m_PurposeTimeLimitRemain > 0) ? (int)(this.m_PurposeTimeLimitRemain * 100.0f) : 0 , (int)(this.m_PurposeTimeLimit * 100) , false );
							cmnbar.UpdateBar();
						}
						else
						{
							MenuCommonNumber cmnNumber = this.m_SpriteGauge.GetComponentInChildren<MenuCommonNumber>();
							if(cmnNumber != null)
							{
								// The sound plays each time the displayed whole second changes to
								// a positive value, for example 3.02 to 2.98 shows 3 then 2.
								// Reaching 0 is silent, and negative values are shown as 0.
								int tmp_number = Mathf.FloorToInt(this.m_PurposeTimeLimitRemain);


								// １減るたびに効果音を鳴らすことにした
								if( tmp_number != cmnNumber.Number )
								{
									if( tmp_number > 0 )
									{
										SoundManager.Play(SND_TYP.SE, 30105, 1.0f, 0.0f, 0.0f);
									}
								}
								
								cmnNumber.Number = tmp_number;
								if(cmnNumber.Number<0) { cmnNumber.Number=0; }
								cmnNumber.UpdateNumber();
							}
						}

					
						bool bEnable = this.CheckCallbackEnableCount == null ||this.CheckCallbackEnableCount();
						if(bEnable == true)
						{
							float prev = this.m_PurposeTimeLimitRemain;
							this.m_PurposeTimeLimitRemain -= Time.deltaTime;

							bool isWarning = prev >= this.m_PurposeTimeLimit * 0.4f 
													&& this.m_PurposeTimeLimit * 0.4f > this.m_PurposeTimeLimitRemain;
							if(isWarning)
							{
								SwitchWarningAnimatino(true);
							}
							if(this.m_PurposeTimeLimitRemain <= 0)
							{
								if(this.EventTimeLimie != null)
								{
									bool result = this.EventTimeLimie(this.TargetID);
									if(result == false)
									{
										m_PurposeTimeLimitRemain = 0.001f;
									}
								}
							}
						}
					}
				}

				// The attack gauge belongs to the Normal state, so it is hidden here.
				if(this.m_SpriteGuageAttack != null)
				{
					if(this.m_SpriteGuageAttack.activeSelf == true)
					{
						this.m_SpriteGuageAttack.SetActive(false);
					}
				}
				
				// ラインだけ表示
				UpdateLine( true && this.IsBoss == false );
			}
		}

		// リセット
		IsAlive = KeepAlive;
		KeepAlive = false;
	}

	/// <summary>
	/// Draws every node as a combo slot and counts down the combo time. The marker is hidden when
	/// KeepAlive is false, the battle menu is hidden, or BattleManager reports the boss kill camera
	/// is playing.
	/// </summary>
	void UpdateForComboTarget()
	{
		MenuStateCtrl.MenuState battlemenu_state = MenuStateCtrl.GetMenuState( MenuStateCtrl.MenuMask.BattleMenuAll );
        if ( KeepAlive == false || battlemenu_state == MenuStateCtrl.MenuState.Hide || BattleManager.IsPlayBossKillCamera() )
		{
			foreach( NodeInfo node_info in m_NodeInfoList )
			{
				node_info.node.HideAll();
			}
			
			if(this.m_SpriteGauge != null)
			{
				if(this.m_SpriteGauge.activeSelf == true)
				{
					this.m_SpriteGauge.SetActive(false);
				}
			}
			if(this.m_MultiTelop != null)
			{
				if(this.m_MultiTelop.activeSelf == true)
				{
					this.m_MultiTelop.SetActive(false);
				}
			}
		}
		else
		{

			int num = m_NodeInfoList.Count;

			// Called on every active frame, so the warning tweens are stopped and restarted from
			// list index 0 each frame.
			SwitchWarningAnimatino(true);
			
			for( int i = 0; i < num; i++ )
			{
				NodeInfo info = m_NodeInfoList[i];

				info.node.ShowFrame();
				
				if( string.IsNullOrEmpty( info.frame_parts ) == false )
				{
					if( info.node.ChangeSpritePartsFrame( info.frame_parts ) )
					{
						info.frame_parts = null;
					}
				}

				info.node.BaseScale = (this.TargetType == TargetTypes.Player) ? 1.0f : 0.6f;
				
				info.node.Position = new Vector2( i * 124 - 62 * (num - 1) , 0) * info.node.BaseScale;
				
				// Slots without an atlas show only their frame.
				if( info.medal_atlas != null )
				{
					if( info.hide_top )
					{
						// トップを表示しないのであれば、下メダルだけ表示（半透明）
						info.node.ChangeBottomSprite( info.medal_atlas , info.medal_parts , 0.5f );
						info.node.ShowBottom();
						info.node.HideTop();
					}
					else
					{
						info.node.HideBottom();
						info.node.ChangeTopSprite( info.medal_atlas , info.medal_parts , 1.0f );
						info.node.ShowTop();
					}
				}
			}
			
			
			if(this.m_SpriteGauge != null)
			{
				// Once every slot is matched the gauge is hidden.
				if(this.IsComplete() == false)
				{	
					if (this.m_SpriteGauge.activeSelf == false)
						this.m_SpriteGauge.SetActive(true);
						
					this.m_SpriteGauge.transform.localPosition = new Vector3(this.GaugeOffset.x , this.GaugeOffset.y);
					
					MenuCommonBar cmnbar = this.m_SpriteGauge.GetComponentInChildren<MenuCommonBar>();
					if(cmnbar != null)
					{
						cmnbar.SetValue( (this.m_PurposeTimeLimitRemain > 0) ? (int)(this.m_PurposeTimeLimitRemain * 100.0f) : 0 , (int)(this.m_PurposeTimeLimit * 100) , false );
						cmnbar.UpdateBar();
					}
					else
					{
						MenuCommonNumber cmnNumber = this.m_SpriteGauge.GetComponentInChildren<MenuCommonNumber>();
						if(cmnNumber != null)
						{
							int tmp_number = Mathf.FloorToInt(this.m_PurposeTimeLimitRemain);

							if( tmp_number != cmnNumber.Number )
							{
								if( tmp_number > 0 )
								{
									SoundManager.Play(SND_TYP.SE, 30105, 1.0f, 0.0f, 0.0f);
								}
							}
							cmnNumber.Number = tmp_number;
							if(cmnNumber.Number<0) { cmnNumber.Number=0; }
							cmnNumber.UpdateNumber();
						}
					}
				}
				else
				{
					if(this.m_SpriteGauge.activeSelf == true)
					{
						this.m_SpriteGauge.SetActive(false);
					}
				}
			}		
			

			bool bEnable = this.CheckCallbackEnableCount == null ||this.CheckCallbackEnableCount();
			if(bEnable == true)
			{
				// The combo timer is clamped at 0 before the callback runs. A refused callback
				// sets it to 0.001 so the call repeats.
				this.m_PurposeTimeLimitRemain -= Time.deltaTime;

				if(this.m_PurposeTimeLimitRemain <= 0)
				{
					this.m_PurposeTimeLimitRemain = 0;
					if(this.EventTimeLimie != null)
					{
						bool result = this.EventTimeLimie(this.TargetID);
						if(result == false)
						{
							m_PurposeTimeLimitRemain = 0.001f;
						}
					}
				}
			}	
			if(this.m_MultiTelop != null)
			{
				if(this.m_MultiTelop.activeSelf == false)
				{
					this.m_MultiTelop.SetActive(true);
					
					UILabelGradation colored_text = this.m_MultiTelop.GetComponentInChildren<UILabelGradation>();
					
					colored_text.TopColor = new Color32(0, 30, 255, 255);
					colored_text.BottomColor = new Color32(0, 143, 220, 255);
					colored_text.text = "コンボ";
				}
			}
		}

		// リセット
		IsAlive = KeepAlive;
		KeepAlive = false;
	}

	// 警戒アニメーションの更新
	private void SwitchWarningAnimatino(bool _is_start)
	{
		int node_num = this.m_NodeInfoList.Count;
		for(int i=0 ; i<node_num ; ++i)
		{
			NodeInfo info = this.m_NodeInfoList[i];

			MenuCommonAnimation[] anims = info.node.GetComponentsInChildren<MenuCommonAnimation>();
			if(anims != null)
			{
				for(int j=0;j<anims.Length;j++)
				{
					if(anims[j].IsRunning == true)
					{
						anims[j].StopTween();
					}
					
					anims[j].InitializeParam();
					
					if(_is_start == true)
					{
						anims[j].PlayListIndex = 0;
						anims[j].RunTween();
					}
					else
					{
						anims[j].PlayListIndex = 1;
						anims[j].RunTween();
					}
				}
			}
		}
	}

	/// <summary>
	/// Appends _num hidden nodes named after this object with _nd and the loop index, on the same
	/// layer. The loop index is also stored as the NodeInfo id.
	/// </summary>
	public void CreateTargetNode(int _num)
	{
		for( int i = 0; i < _num; ++i )
		{
			GameObject nodeobj = new GameObject();
			nodeobj.name = this.gameObject.name + "_nd" + i;
			nodeobj.layer = this.gameObject.layer;
			
			Transform nodetr = nodeobj.transform;
			nodetr.parent = transform;
			nodetr.localPosition = Vector3.zero;
			nodetr.localScale = Vector3.one;
			
			MenuBattleMedalTargetNode node = GameManager.AddComponentNoDuplication<MenuBattleMedalTargetNode>(nodeobj);
			node.CreateSpriteInitial();
			node.HideAll();

			NodeInfo info = new NodeInfo();
			info.id = i;
			info.node = node;

			this.m_NodeInfoList.Add( info );
		}	
	}
	
	/// <summary>
	/// The line sprite is created at 0.01 scale with a top-left pivot. UpdateLine later sets its
	/// real length, thickness and angle.
	/// </summary>
	public void CraeteTargetLine( UIAtlas _atlas , string _parts_name )
	{
		GameObject nodeobj = new GameObject();
		nodeobj.name = this.gameObject.name + "_line";
		nodeobj.layer = this.gameObject.layer;
		
		Transform nodetr = nodeobj.transform;
		nodetr.parent = transform;
		nodetr.localPosition = Vector3.zero;
		nodetr.localScale = Vector3.one * 0.01f;
		
		this.m_TargetLine = GameManager.AddComponentNoDuplication<UISprite>(nodeobj);
		this.m_TargetLine.atlas = _atlas;
		this.m_TargetLine.spriteName = _parts_name;
		this.m_TargetLine.pivot = UIWidget.Pivot.TopLeft;
		this.m_TargetLine.type = UISprite.Type.Sliced;
		this.m_TargetLine.depth = -10;
	}
	
	/// <summary>
	/// Does nothing until CraeteTargetLine has run.
	/// </summary>
	private void UpdateLine( bool _is_show )
	{
		if(this.m_TargetLine == null)
		{
			return;
		}
		
		// 処理はここまで
		if(_is_show == false || this.IsFeverMode == true)
		{
			this.m_TargetLine.enabled = false;
			return ;
		}
		
		if(this.m_TargetLine.enabled == false)
		{
			this.m_TargetLine.enabled = true;
		}

		// The line starts 64 units (38.4 for non-player scale 0.6) below the marker, or above it
		// when the root lies higher. Its x scale is the length from that point to the root, its y
		// scale is a 3-unit thickness, and it is rotated to point along that vector.
		float yoffset = 64.0f * ((this.TargetType == TargetTypes.Player) ? 1.0f : 0.6f);
		if(this.TargetRootPos.y > this.TargetPos.y)
		{
			yoffset = -yoffset;
		}
		
		Transform tr = this.m_TargetLine.transform;
		tr.localPosition = new Vector3(0 , -yoffset , 10);
		Vector2 line = new Vector2( TargetRootPos.x - TargetPos.x , -yoffset + TargetPos.y - TargetRootPos.y );

		tr.localScale = new Vector3( line.magnitude , 3.0f);
		tr.transform.localEulerAngles = Vector3.zero;
		tr.RotateAroundLocal( new Vector3(0,0,1) , -Mathf.Atan2( line.y , line.x ) );
	}

	/// <summary>
	/// Indexes the list directly, so an index outside the created nodes throws.
	/// </summary>
	public MenuBattleMedalTargetNode GetTargetNode(int _idx)
	{
		return this.m_NodeInfoList[_idx].node;
	}

	public MenuBattleMain.CmndMedal GetTargetInfoMedal(int _idx)
	{
		return this.m_NodeInfoList[_idx].medal_cmnd;
	}

	/// <summary>
	/// Returns the index of the first empty slot, or -1 when all slots are filled or none exist.
	/// </summary>
	public int GetNonPartNode()
	{
		for(int i=0 ; i<m_NodeInfoList.Count ; ++i)
		{
			NodeInfo info = m_NodeInfoList[i];
			if( string.IsNullOrEmpty( info.medal_parts ) )
			{
				return i;
			}
		}
		return -1;
	}
	
	// 何個ノードを作ってあるか
	public int GetTargetNodeNum()
	{
		return m_NodeInfoList.Count;
	}

	// 計算用の最初のポジションを計算しておく。
	public void SetPos( Vector2 _pos )
	{
		this.m_OriginalPos = _pos;
	}
	
	/// <summary>
	/// Normal state: fills the first empty slot. While a fade is running, the condition already
	/// matches slot 0, so the new medal overwrites slot 0 and the fade stops. MultiPurpose: the
	/// first empty slot becomes an unmatched target with hide_top set; combo slots are shown at
	/// once.
	/// </summary>
	public void SetMedal( UIAtlas _atlas , string _parts_name , MenuBattleMain.CmndMedal _cmnd = MenuBattleMain.CmndMedal.Attack )
	{
		if(this.m_TargetState == TargetState.Normal)
		{
			int num = m_NodeInfoList.Count;

			for(int i = 0; i < num; i++)
			{
				NodeInfo info = m_NodeInfoList[i];
				if(string.IsNullOrEmpty( info.medal_parts ) || this.m_SpriteFadeCount > 0.0f)
				{
					this.m_SpriteFadeCount = 0.0f;
					info.medal_atlas = _atlas;
					info.medal_parts = _parts_name;
					info.hide_top = false;
					info.over_top = false;
					info.medal_cmnd = _cmnd;
					break;
				}
			}
		}
		else
		if(this.m_TargetState == TargetState.MultiPurpose)
		{
			int num = m_NodeInfoList.Count;
			
			for(int i = 0; i < num; i++)
			{
				NodeInfo info = m_NodeInfoList[i];
				if(string.IsNullOrEmpty( info.medal_parts ))
				{
						info.medal_atlas = _atlas;
						info.medal_parts = _parts_name;
						info.hide_top = true;
						info.over_top = false;
						info.medal_cmnd = _cmnd;
						
						if(this.TargetType == TargetTypes.Combo){ info.hide_top = false; }

						break;
				}
			}
		}
	}

	public void SetFrameSpriteParts(int _index , string _parts_name)
	{
		NodeInfo info = m_NodeInfoList[_index];
		info.frame_parts = _parts_name;
	}
	
	/// <summary>
	/// Marks the first unmatched target whose part name equals _parts_name as matched, and returns
	/// its index. Returns -1 when nothing matches or the state is Normal.
	/// </summary>
	public int SetPurposeMedal( string _parts_name )
	{
		if(this.m_TargetState == TargetState.Normal)
		{
			return -1;
		}

		int num = m_NodeInfoList.Count;

		int idx = -1;
		for( int i = 0; i < num; i++ )
		{
			NodeInfo info = m_NodeInfoList[i];
			
			// 順に格納していく感じで
			if( info.hide_top && string.Compare( info.medal_parts , _parts_name ) == 0 )
			{
				info.hide_top = false;
				idx = i;
				break;
			}
		}
		return idx;
	}

	/// <summary>
	/// Performs the same search as SetPurposeMedal but changes nothing.
	/// </summary>
	public bool CheckPurposeMedal(string _parts_name)
	{
		if(this.m_TargetState == TargetState.Normal)
		{
			return false;
		}

		int num = m_NodeInfoList.Count;
		for( int i = 0; i < num; i++ )
		{
			NodeInfo info = m_NodeInfoList[i];
			
			// 順に格納していく感じで
			if( info.hide_top && string.Compare( info.medal_parts , _parts_name ) == 0 )
			{
				return true;
			}
		}
		return false;
	}

	// コンボ用（目標項目を全て出す）
	public int SetupCombo()
	{
		if(this.m_TargetState == TargetState.Normal)
		{
			return -1;
		}

		int num = m_NodeInfoList.Count;
		
		int idx = -1;
		for( int i = 0; i < num; i++ )
		{
			NodeInfo info = m_NodeInfoList[i];
				
			info.hide_top = true;
		}
		return idx;
	}

	/// <summary>
	/// Returns -1 until every slot is matched. A Fairy command anywhere returns 0x10000. Otherwise
	/// the count of each command index is packed into its own 4-bit field; counts {2, 1, 0, 0} give
	/// 2 + (1 &lt;&lt; 4) = 18.
	/// </summary>
	public int GetSetMedalIdForCombo()
	{
		if(IsComplete() == false)
		{
			return -1;
		}
		int num = m_NodeInfoList.Count;
		
		int result = 0;
		int[] counter = new int[4];
		for(int i = 0; i < num; i++)
		{
			NodeInfo info = m_NodeInfoList[i];
			if(info.medal_cmnd == MenuBattleMain.CmndMedal.Fairy)
			{
				return 0x10000;
			}
			counter[(int)info.medal_cmnd] ++;
		}
		for(int i=0;i<4;i++)
		{
			result += counter[i] << ((4 * i) % 32);
		}
		
		return result;
	}

	public NodeInfo GetNodeByIndex( int _index )
	{
		return m_NodeInfoList[_index];
	}

	/// <summary>
	/// True when no slot has hide_top set, which includes a target with no nodes.
	/// </summary>
	public bool IsComplete()
	{
		int num = m_NodeInfoList.Count;
		for(int i = 0; i < num; i++)
		{
			NodeInfo info = m_NodeInfoList[i];
			if(info.hide_top)
			{
				return false;
			}
		}
		return true;
	}

	public int GetSuccessNum()
	{
		int num = m_NodeInfoList.Count;
		int point = 0;
		for(int i = 0; i < num; i++)
		{
			NodeInfo info = m_NodeInfoList[i];
			if(info.hide_top == false)
			{
				++point;
			}
		}
		
		return point;
	}

	/// <summary>
	/// Element i is true when slot i is matched or shown normally.
	/// </summary>
	public bool[] GetSuccessPurpose()
	{
		int num = m_NodeInfoList.Count;
		bool[] result = new bool[num];
		for(int i = 0; i < num; i++)
		{
			NodeInfo info = m_NodeInfoList[i];
			result[i] = (info.hide_top == false);
		}
		
		return result;
	}

	public bool IsPurposeTimeup()
	{
		return this.m_PurposeTimeLimitRemain <= 0;
	}
	
	// オーバーレイを変えて表示
	public void SetSubMedal(UIAtlas _atlas , string _parts_name)
	{
		if(this.m_TargetState == TargetState.Normal)
		{
			int num = m_NodeInfoList.Count;
			NodeInfo medal_info = m_NodeInfoList[0];
			for(int i = 0; i < num; i++)
			{
				NodeInfo info = m_NodeInfoList[i];
				if(string.IsNullOrEmpty( info.medal_parts ))
				{
					break;
				}

				medal_info = info;
			}

			if(medal_info != null)
			{
				medal_info.medal_atlas_over = _atlas;
				medal_info.medal_parts_over = _parts_name;
				
				medal_info.hide_top = false;
				medal_info.over_top = true;
			}
		}
	}
	
	// 最後のみを取り消す
	public void CancelLastSetMedal()
	{
		if(this.m_TargetState == TargetState.Normal)
		{
			int num = m_NodeInfoList.Count;
			NodeInfo medal_info = null;
			for(int i = 0; i < num; i++)
			{
				NodeInfo info = m_NodeInfoList[i];
				if(string.IsNullOrEmpty( info.medal_parts ))
				{
					break;
				}
				
				medal_info = info;
			}
			
			if(medal_info != null)
			{
				medal_info.hide_top = false;
				medal_info.over_top = false;
				medal_info.medal_atlas = null;
				medal_info.medal_parts = null;
				medal_info.medal_atlas_over = null;
				medal_info.medal_parts_over = null;

				if(this.EventCallbackReset != null)
				{
					this.EventCallbackReset(medal_info.node);
				}
			}
		}
	}

	/// <summary>
	/// 1.0 gives a fade of about one second. 0.001 clears the slots on the next Normal update with
	/// almost no visible fade.
	/// </summary>
	public void VanishingNode(bool _no_anime = false)
	{
		this.m_SpriteFadeCount = _no_anime ? 0.001f : 1.0f;
	}
	
	/// <summary>
	/// Empties every slot, including any pending frame parts. Timers and mode flags are left as
	/// they are.
	/// </summary>
	public void ResetMedal()
	{
		foreach(NodeInfo info in m_NodeInfoList)
		{
			info.hide_top = false;
			info.over_top = false;
			info.medal_atlas = null;
			info.medal_parts = null;
			info.medal_atlas_over = null;
			info.medal_parts_over = null;

			info.frame_parts = null;
		}
	}

	public void SwitchShowAttention(bool _is_show)
	{
		// Nodes are activated temporarily because GetComponentsInChildren skips inactive objects
		// by default, and are restored afterwards.
		this.ActiveAllNodeTemporary();

		MenuBattleTrgSquare[] tarcircle = this.GetComponentsInChildren<MenuBattleTrgSquare>();
		if(tarcircle == null)
		{
			return ;
		}
		
		foreach(MenuBattleTrgSquare info in tarcircle)
		{
			if(_is_show == true)
			{
				info.StartAnime();
			}
			else
			{
				info.StopAnime();
			}
		}


		this.ResetActiveAllNodeTemporary();
	}

	public void ResetShowAttention()
	{
		this.ActiveAllNodeTemporary();

		MenuBattleTrgSquare[] tarcircle = this.GetComponentsInChildren<MenuBattleTrgSquare>();
		if( tarcircle == null )
		{
			return ;
		}
		
		foreach(MenuBattleTrgSquare info in tarcircle)
		{
			info.Reset();
		}

		this.ResetActiveAllNodeTemporary();
	}

	public void ActiveAllNodeTemporary()
	{
		foreach(NodeInfo info in this.m_NodeInfoList)
		{
			info.node.ActiveTemporary();
		}
	}

	public void ResetActiveAllNodeTemporary()
	{
		foreach(NodeInfo info in this.m_NodeInfoList)
		{
			info.node.ResetActiveTemporary();
		}
	}

	/// <summary>
	/// Restores both timer values directly, without changing the mode. Call it after the matching
	/// SetTargetState method, which would otherwise overwrite the values.
	/// </summary>
	public void SetResumeData( float _time_limit , float _time_limit_remine )
	{
		this.m_PurposeTimeLimit = _time_limit;
		this.m_PurposeTimeLimitRemain = _time_limit_remine;
	}
}
