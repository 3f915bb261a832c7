/// <summary>
/// プレイヤー作成ループ クラス.
/// </summary>
public class CharaMakeLoopFaceMove : CharaMakeLoop
{
	/// <summary>
	/// Seconds a move button must be held before auto-repeat starts; OnUpdate also caps the
	/// accumulated time at this value.
	/// </summary>
	protected const float REP_BGN_TIME = 0.5f;
	/// <summary>移動種類.</summary>
	protected enum Move
	{
		/// <summary>
		/// Values 0 to 3 follow the order of m_spr_list and m_text_list and the three-digit names
		/// of the created buttons, which OnMoveButtonPress parses back into this enum.
		/// </summary>
		Far = 0,
		Up,
		Down,
		Near,
		None
	}
	protected bool m_is_press;
	protected Move m_move = Move.None;
	protected float m_rep_time;

	/// <summary>
	/// Offset kept in the range -1 to 1: index 0 changes with Near/Far, index 1 with Down/Up; the
	/// loop data stores it scaled to ±32767.
	/// </summary>
	protected float[] m_data = new float[2];

	/// <summary>
	/// ツマミスプライト一覧.
	/// </summary>
	private readonly string[] m_spr_list		= { "pos_far", "pos_up", "pos_down", "pos_near" };

	/// <summary>
	/// ツマミテキスト一覧.
	/// </summary>
	private readonly string[] m_text_list		= { "cm_btn_far", "cm_btn_up", "cm_btn_down", "cm_btn_near" };

	////////////////////////////////////////////////////
	// プロパティ
	////////////////////////////////////////////////////
	protected virtual int TabIdx { get { return m_main.LoopController.GetLoopId(this) - (int)CharaMakeLogic.Loop.FaceMoveEyebrow; } }
	/// <summary>
	/// The tab index is this loop's id minus that of FaceMoveEyebrow, and that tab's m_Param names
	/// the loop whose offset data is edited.
	/// </summary>
	protected virtual CharaMakeLogic.Loop LoopType { get { return (CharaMakeLogic.Loop)m_tab.m_Tabs[this.TabIdx].m_Param; } }

	/// <summary>
	/// 開始.
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();
		this.m_rep_time = 0.0f;
		m_tab.SetActiveTab(this.m_tab.m_Tabs[this.TabIdx].Name);
		m_main.SetButtonPrevEnable(true);
		m_main.SetButtonNextEnable(true);
		m_main.SetButtonCanselEnable(true);
		m_main.SetButtonResetEnable(true);
		m_cursor = new MainMenuCommon.Cursor();
		m_cursor.m_Elements = new MainMenuCommon.CursorElement[this.m_spr_list.Length];
		for(int i=0;i<this.m_spr_list.Length;i++){
			UnityEngine.GameObject item = m_main.CreateItemButton(i.ToString("d3"), (uint)i, 0);
			item.transform.localPosition = m_main.GetMovePos(i);
			CharaMakeItem menu = item.GetComponent<CharaMakeItem>();
			menu.CreateMove(this.m_spr_list[i], this.m_text_list[i]);
			MainMenuCommon.CursorElement elm = new MainMenuCommon.CursorElement();
			elm.m_Parent = item;
			elm.m_Collider = item.GetComponent<UnityEngine.BoxCollider>();
			elm.m_ActiveChangeFunc = null;
			m_cursor.m_Elements[i] = elm;
		}
		// Stored ints are turned back into the -1 to 1 range, e.g. 16384 / 32767 gives about 0.5.
		int[] data = m_main.GetLoopObj(this.LoopType) as int[];
		m_data[0] = data[0]/32767.0f;
		m_data[1] = data[1]/32767.0f;
	}

	/// <summary>
	/// 終了.
	/// </summary>
	public override void OnEnd()
	{
		base.OnEnd();
		m_main.SetButtonPrevEnable(false);
		m_main.SetButtonNextEnable(false);
		m_main.SetButtonCanselEnable(false);
		m_main.SetButtonResetEnable(false);
	}
	
	/// <summary>
	/// 更新.
	/// </summary>
	public override void OnUpdate()
	{
		base.OnUpdate();
		if(this.m_is_press){
			// After the first 0.5 s of holding, each repeat moves by deltaTime × 6 and takes 1/15
			// s off the timer, so the next repeat waits until that much time has accumulated
			// again; at 60 fps about every fourth frame moves roughly 0.1.
			this.m_rep_time = UnityEngine.Mathf.Min((this.m_rep_time+UnityEngine.Time.deltaTime), REP_BGN_TIME);
			if(this.m_rep_time >= REP_BGN_TIME){
				this.MoveParts(UnityEngine.Time.deltaTime*30.0f*0.2f);
				this.m_rep_time -= 1.0f/15.0f;
			}
		}
	}
	

	/// <summary>
	/// 移動ボタン押下.
	/// </summary>
	/// <param name="_press">押下情報.</param>
	public override void OnMoveButtonPress(MenuCommonButton.PressInfo _press)
	{
		base.OnMoveButtonPress(_press);
		this.m_is_press = _press.m_is_pressed;
		if(this.m_is_press){
			this.m_rep_time = 0.0f;
			// The pressed button's name, e.g. 003, parses to Near; a press moves once by 1/3
			// straight away and restarts the repeat delay.
			this.m_move = (Move)int.Parse(_press.m_game_object.name);
			this.MoveParts(1.0f/3.0f);
		}
		else{
			this.m_rep_time = 0.0f;
		}
	}

	/// <summary>
	/// リセット.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnResetButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnResetButtonClick(_obj);
		// Reset zeroes both the local offset and the stored loop value, then refreshes the
		// character.
		this.m_data[0] = 0.0f;
		this.m_data[1] = 0.0f;
		m_main.SetLoopObj(this.LoopType, new int[]{0,0});
		this.UpdateChara();
	}

	/// <summary>
	/// 戻る.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnBackButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnBackButtonClick(_obj);
	}

	/// <summary>
	/// 決定.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnOkButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnOkButtonClick(_obj);
	}

	/// <summary>
	/// 顔部品移動処理
	/// </summary>
	/// <param name="_add_val">変位量.</param>
	protected void MoveParts(float _add_val)
	{
		switch(m_move){
		case Move.Near:
			// At a bound the method returns before saving, refreshing or playing the sound, so
			// holding a button at the limit does nothing.
			if(m_data[0] >= 1.0f){
				return;
			}
			m_data[0] = UnityEngine.Mathf.Min(m_data[0]+_add_val, 1.0f);
			break;
		case Move.Far:
			if(m_data[0] <= -1.0f){
				return;
			}
			m_data[0] = UnityEngine.Mathf.Max(m_data[0]-_add_val, -1.0f);
			break;
		case Move.Down:
			if(m_data[1] >= 1.0f){
				return;
			}
			m_data[1] = UnityEngine.Mathf.Min(m_data[1]+_add_val, 1.0f);
			break;
		case Move.Up:
			if(m_data[1] <= -1.0f){
				return;
			}
			m_data[1] = UnityEngine.Mathf.Max(m_data[1]-_add_val, -1.0f);
			break;
		}
		Log.PrintMenu(this.m_data[0]+", "+this.m_data[1]);
		// Offsets are scaled back to ints for storage, e.g. 0.25 × 32767 = 8191.75, which rounds
		// to 8192.
		m_main.SetLoopObj(this.LoopType, new int[]{UnityEngine.Mathf.RoundToInt(this.m_data[0]*32767.0f), UnityEngine.Mathf.RoundToInt(this.m_data[1]*32767.0f)});
		this.UpdateChara();
		SoundUtil.PlaySE("se_cm_parts_move");
	}
}
