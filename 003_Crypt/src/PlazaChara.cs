/*
 * Drives one character on a plaza menu: it shows the character's icon, its quest balloons and an
 * optional facility button, and works out which quest and talk the character currently offers.
 * Setup creates the talk NPC from a prefab and requests its icon texture; Update shows the NPC
 * once that texture becomes usable, and it also drives the coroutine runner and switches the
 * collider on or off. SetQuest stores the story and other quest, picks the one that takes priority
 * (read by Quest and TalkID) and refreshes the top and bottom balloons. A balloon change either
 * swaps the sprite at once or, when given an effect prefab, runs a shrink, swap and grow animation
 * with a particle effect. Every coroutine started here moves forward only when Update calls
 * m_coroutiner.MoveNext.
 */
using UnityEngine;
using System;
using System.Collections;

public class PlazaChara : MonoBehaviour
{
	public enum Type {
		Normal = 0,
		Exchange = 1,
	}
	
	/// <summary>
	/// The numeric value of each member indexes sm_balloon_info, so the order matters. A bottom
	/// balloon is its top type plus 4: Quest (3) becomes Quest2 (7), QuestProgressing (4) becomes 8
	/// and QuestComplete (5) becomes 9. None (12) has no entry in the table.
	/// </summary>
	public enum BalloonType
	{
		Story,
		StoryProgressing,
		StoryComplete,
		
		Quest,
		QuestProgressing,
		QuestComplete,
		
		Transport,

		//ここから下にお知らせ系が入るように下二つ以外に追加してはいけない
		Quest2,
		QuestProgressing2,
		QuestComplete2,

		Transport2,

		Exchange,
		None,
	}

	enum BalloonPosition
	{
		Top,
		Bottom,
	}

	struct BalloonInfo
	{
		public BalloonInfo(string _spr_name) {
			sprite_name = _spr_name;
		}

		public string sprite_name;
	}

	/// <summary>
	/// Twelve entries that line up with BalloonType from Story (0) to Exchange (11). Reordering
	/// either this table or the enum changes which sprite every balloon shows.
	/// </summary>
	private static BalloonInfo[] sm_balloon_info = new BalloonInfo[] {
		new BalloonInfo("talk_story"),
		new BalloonInfo("talk_story_now"),
		new BalloonInfo("talk_story_end"),

		new BalloonInfo("talk_quest"),
		new BalloonInfo("talk_quest_now"),
		new BalloonInfo("talk_quest_end"),
		new BalloonInfo("talk_quest_send"),

		new BalloonInfo("talk_quest2"),
		new BalloonInfo("talk_quest_now2"),
		new BalloonInfo("talk_quest_end2"),
		new BalloonInfo("talk_quest_send"),

		new BalloonInfo("talk_exchange"),
	};

	/// <summary>
	/// Special talk IDs fill the range 10000 to 10006. SetupInstitution chooses the facility icon
	/// and label from them.
	/// </summary>
	public enum SpecialTalkID
	{
		BaseID = 10000,
		Turtle = 10001,
		Reward = 10002,
		FortuneStart = 10003,
		FortunePlaying = 10004,
		FortuneEnd = 10005,
		Term = 10006,
	}
	
	/// <summary>
	/// Both ends are inclusive, so BaseID (10000) and Term (10006) also count as spot talk IDs.
	/// </summary>
	public static bool IsSpotTalkID( uint _talk_id ) {
		return _talk_id >= (uint)SpecialTalkID.BaseID && _talk_id <= (uint)SpecialTalkID.Term;
	}
	[SerializeField] private Transform m_TransNPC;
	[SerializeField]private UISprite m_SpriteBalloonTop;
	[SerializeField]private UISprite m_SpriteBalloonBottom;
	[SerializeField]private MenuCommonButton m_InstitutionButton;
	[SerializeField]private GameObject m_Institution;
	[SerializeField]private UISprite m_InstitutionSprite;
	[SerializeField]private UILabelGradation m_InstitutionName;
	[SerializeField]
	private MenuCommonTalkNPC m_PrefabCommonTalkNPC;
	[SerializeField]
	private UISprite  m_SprCharaBG;

	private GDSQuestConfig.QuestWithPriority m_story_quest;
	private GDSQuestConfig.QuestWithPriority m_other_quest;
	/// <summary>
	/// Derived from the two quests above by ChosePriorityQuest on each SetQuest. Quest and TalkID
	/// read it.
	/// </summary>
	private GDSQuestConfig.QuestBase m_priority_quest;

	private TexUICtx m_ctx;
	private MenuCommonTalkNPC m_npc;
	private MenuDragEvent m_drag_evt;
	
	/// <summary>
	/// Multiplies the 96x66 base size to give the balloon's pulse target. With 1.1 the pulse goes
	/// from (96,66,1) to (105.6,72.6,1.1). m_ScaleBalloonAnimComp replaces it for the QuestComplete
	/// types.
	/// </summary>
	[SerializeField] private float m_ScaleBalloonAnim = 1.1f;
	[SerializeField] private float m_ScaleBalloonAnimComp = 1.3f;

	/// <summary>
	/// Holds the balloon type last applied to each slot. ChangeBalloon skips work when the type is
	/// the same, and IsNoQuestBalloon reads both slots.
	/// </summary>
	private BalloonType m_balloon_type_top = BalloonType.None;
	private BalloonType m_balloon_type_bottom = BalloonType.None;

	private Coroutiner m_coroutiner = new Coroutiner();

	public MenuCommonTalkNPC MenuNPC {
		get {
			return m_npc;
		}
	}

	public GDSNPCConfig.Npc NPC { get; private set; }
	public GDSQuestConfig.QuestBase Quest{
		get{
			return m_priority_quest;
		}
	}
	private Type m_type = Type.Normal;
	public Type CharaType
	{
		get { return m_type; }
		set { m_type = value; }
	}

	public MenuCommonButton InstitutionButton
	{
		get { return m_InstitutionButton; }
	}
	public UILabelGradation InstitutionName
	{
		get { return m_InstitutionName; }
	}
	
	public bool HaveOrderRight { get; set; }
	public uint CharaID { get; private set; }
	/// <summary>
	/// Returns 0 when there is no priority quest, when that quest is in the RANDOM category, or
	/// when either the player status or this character's NPC entry is missing. Otherwise it looks
	/// up the current talk by quest id, phase number and NPC type.
	/// </summary>
	public uint TalkID
	{
		get
		{
			var quest = m_priority_quest;
			uint ret = 0;
			if(quest != null && quest.category != GDSQuestConfig.CATEGORY.RANDOM)
			{
				var status = PlayDataManager.QuestStatus.GetBaseStatus( quest.id );
				var npc = quest.SearchNpc( CharaID );

				if( status != null && npc != null )
				{
					GDSQuestTalk.TalkInfo talk = GameDataManager.QuestTalk.SelectCurrentTalk(quest.id, status.PhaseNo, npc.type);

					ret = talk.talk_id;				
				}
			}

			return ret;
		}
	}

	public bool EnableTouch { get; set; }

	/// <summary>
	/// 進行中クエストを持っているのかどうか
	/// </summary>
	public bool IsProgressing {
		get {
			// True when either quest has a priority whose numeric value is 5 or lower.
			return (m_story_quest != null && (int)m_story_quest.priority <= 5)
			    || (m_other_quest != null && (int)m_other_quest.priority <= 5);
		}
	}

	/// <summary>
	/// 何の特典で出てきたか
	/// </summary>
	public int AppearType { get; set; }

	void Awake() {
		// Touch starts enabled. Update turns this flag into the collider state.
		EnableTouch = true;
	}
	void Start () {
		// May be null. Update then decides collision from EnableTouch alone.
		m_drag_evt = GetComponent<MenuDragEvent>();
	}

	void OnDestroy()
	{
		if (m_ctx != null) {
			// Releases the icon texture request held by this character.
			TextureUIHelper.UnloadRequestTexture(m_ctx);
		}
	}

	/// <summary>
	/// A null NPC returns before anything is set up. The MISAKI_CHARA_ID character gets a fixed
	/// icon path, position and collider box, and its background is hidden. Any character whose
	/// gender is NONE also loses the background. SetQuest is then called with no effect, so the
	/// balloons change without animation.
	/// </summary>
	public void Setup( GDSNPCConfig.Npc _npc, UIFont _font, UIAtlas _chr_atlas, GDSQuestConfig.QuestWithPriority _story_quest, GDSQuestConfig.QuestWithPriority _other_quest) {
		if (_npc == null) {
			return;
		}
		NPC = _npc;
		CharaID = _npc.chara_id;		
		CreateNPC( NPC.GetName(), _font);
		if (CharaID == MenuUtil.MISAKI_CHARA_ID)
		{
			LoadCharaIcon("Menu/CharaIcon/npc10010002.png");
			m_TransNPC.localPosition = new Vector3(-82, 142.5f, 0);
			m_SprCharaBG.gameObject.SetActive(false);

			this.gameObject.GetComponent<BoxCollider>().center = new Vector3(0, 0, -1);
			this.gameObject.GetComponent<BoxCollider>().size = new Vector3(256, 411, 0);

			
		}
		else
		{
			LoadCharaIcon( NPC.GetSpritePath(GDSCharaConfig.CHARA_FACE.PLACE));
		}

		GDSCharaConfig.CharaBase _Charabase = GameDataManager.CharaConfig.SearchCharaBase( _npc.chara_id );
		if ( _Charabase != null && _Charabase.gender == GameDataCommon.GENDER.NONE )
		{
			m_SprCharaBG.gameObject.SetActive(false);
		}

		SetQuest(_story_quest, _other_quest, null);
	}

	/// <summary>
	/// Sets up only the name and icon. CharaID stays 0, no quest is stored and no balloon is
	/// updated.
	/// </summary>
	public void Setup(string _icon_name, string _name, UIFont _font)
	{
		CreateNPC(_name, _font);
		LoadCharaIcon("Menu/CharaIcon/"+_icon_name+".png");
	}

	/// <summary>
	/// Creates the NPC from the prefab only once and reuses it on later calls. It stays inactive
	/// until Update sees the icon texture become usable.
	/// </summary>
	void CreateNPC(string _name, UIFont _font)
	{
		if (m_npc == null) {
			m_npc = Instantiate(m_PrefabCommonTalkNPC) as MenuCommonTalkNPC;
		}
		if (m_npc != null) {
			Common.Utility.ResetTransform( m_npc.transform, m_TransNPC );
			m_npc.NPC.EnableCharaShadow = true;
			m_npc.WindowOffset    = new Vector3( 0.0f, 0.0f, -20.0f );
			m_npc.SetupName(_name, _font);
			m_npc.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// キャラアイコンの読み込みを開始
	/// </summary>
	void LoadCharaIcon(string _path) {
		// Drops any earlier request first, so one texture request is held at a time.
		if (m_ctx != null) {
			TextureUIHelper.UnloadRequestTexture(m_ctx);
		}
		m_ctx = TextureUIHelper.LoadRequestTexture(_path);
	}

	/// <summary>
	/// キャラアイコンが読み込まれているかどうか
	/// </summary>
	bool IsLoadedIcon {
		get {
			// The NPC object's active state doubles as the loaded flag, because Update activates
			// it exactly when the texture becomes usable.
			return m_npc != null ? m_npc.gameObject.activeInHierarchy : false;
		}
	}

	/// <summary>
	/// The label key is "spot_npc_" plus the ID padded to five digits, so 10001 gives
	/// "spot_npc_10001". The three fortune IDs share the key "spot_npc_10003" and the oracle icon,
	/// and they also move the button. Any other ID leaves the icon name empty.
	/// </summary>
	public void SetupInstitution(uint _talk_id, UIFont _font, GameObject _reciver, string _method)
	{
		m_InstitutionButton.gameObject.SetActive(true);

		string _name = "spot_npc_" + _talk_id.ToString("d5");
		string _icon = string.Empty;

		switch((SpecialTalkID)_talk_id)
		{
		case SpecialTalkID.Turtle		: _icon = "talk_turtle"; break;
		case SpecialTalkID.Reward		: _icon = "talk_reward"; break;
		case SpecialTalkID.FortuneStart	:
		case SpecialTalkID.FortunePlaying:
		case SpecialTalkID.FortuneEnd	: _icon = "talk_oracle"; m_InstitutionButton.gameObject.transform.localPosition = new Vector3(44,-310,0); _name = "spot_npc_10003"; break;

		default: break;
		}

		m_InstitutionName.text = GameDataManager.SystemText.SearchTextString(_name);
		m_InstitutionName.font = _font;
		m_InstitutionSprite.spriteName = _icon;

		
		m_InstitutionButton.Object = _reciver;
		m_InstitutionButton.MethodName = _method;
	}

	/// <summary>
	/// Turns the collider off first so the button cannot be tapped while it shrinks. It scales down
	/// to 0.0001 rather than 0 and is deactivated when the animation ends. The caller must run the
	/// returned enumerator.
	/// </summary>
	public IEnumerator HideInstitution()
	{
		m_InstitutionButton.collider.enabled = false;
		
		Vector3 _start = m_InstitutionButton.transform.localScale;
		return Common.Enumerator.TimeAnimation(
		(object _o, float _r) => {
				m_InstitutionButton.transform.localScale = Common.Math.LerpSft(_start, Vector3.one * 0.0001f, _r);
		}, null, 0.3f, 0.25f, (object _x) => { m_InstitutionButton.gameObject.SetActive(false); }, null);
	}

	/// <summary>
	/// Grows from whatever scale the button has now, such as 0.0001 after HideInstitution, up to
	/// one. The collider is turned back on only when the animation finishes.
	/// </summary>
	public IEnumerator ShowInstitution()
	{
		m_InstitutionButton.gameObject.SetActive(true);

		Vector3 _start = m_InstitutionButton.transform.localScale;
		return Common.Enumerator.TimeAnimation(
			(object _o, float _r) => {
				m_InstitutionButton.transform.localScale = Common.Math.LerpSft(_start, Vector3.one, _r);
			}, null, 0.3f, 0.25f, (object _x) => { m_InstitutionButton.collider.enabled = true; }, null);
		
	}


	/// <summary>
	/// The priority quest is always updated. When no balloon is showing, the balloons stay hidden
	/// if this character has no order right or has no quests.
	/// </summary>
	public void SetQuest(GDSQuestConfig.QuestWithPriority _story_quest, GDSQuestConfig.QuestWithPriority _other_quest, GameObject _eff ) {
		m_story_quest = _story_quest;
		m_other_quest = _other_quest;
		m_priority_quest = ChosePriorityQuest(m_story_quest, m_other_quest);
		if ( this.IsNoQuestBalloon ) {

			if ( HaveOrderRight == false || ( m_story_quest == null && m_other_quest == null )) {
				return;
			}
		}
		UpdateBalloon(_eff);
	}

	/// <summary>
	/// With only one quest, that quest wins. With both, a quest wins if it alone has an active
	/// status and neither base status is ACHIEVE. Otherwise the lower priority value wins and a tie
	/// goes to the story quest. With neither quest the result is null.
	/// </summary>
	private GDSQuestConfig.QuestBase ChosePriorityQuest( GDSQuestConfig.QuestWithPriority _story_quest, GDSQuestConfig.QuestWithPriority _other_quest ) {
		var priority_quest = default( GDSQuestConfig.QuestBase );

		if ( _story_quest != null && _other_quest == null) {
			priority_quest = _story_quest.quest_base;
		}
		else if ( _story_quest == null && _other_quest != null) {
			priority_quest = _other_quest.quest_base;
		}
		else if ( _story_quest != null && _other_quest != null ) {
			var story_active_status = PlayDataManager.QuestStatus.SearchActiveStatus( _story_quest.quest_base.id );
			var other_active_status = PlayDataManager.QuestStatus.SearchActiveStatus( _other_quest.quest_base.id );
			var story_status = PlayDataManager.QuestStatus.GetBaseStatus( _story_quest.quest_base.id );
			var other_status = PlayDataManager.QuestStatus.GetBaseStatus( _other_quest.quest_base.id );
			
			
			// The XOR is true when exactly one of the two has an active status. For example, an
			// active story and an inactive other quest pick the story quest.
			if ((story_active_status != null) ^ (other_active_status != null) &&
				(story_status.PhaseType != GDDQuestStatus.PHASE.ACHIEVE && other_status.PhaseType != GDDQuestStatus.PHASE.ACHIEVE))
			{
				// どちらかだけがアクティブならそれを返す。
				if (story_active_status != null)
				{
					priority_quest = _story_quest.quest_base;
				}
				else
				{
					priority_quest = _other_quest.quest_base;
				}
			}
			else if (_story_quest.priority <= _other_quest.priority)
			{
				priority_quest = _story_quest.quest_base;
			}
			else
			{
				priority_quest = _other_quest.quest_base;
			}
		}
		else {
			priority_quest = default(GDSQuestConfig.QuestBase);
		}
		
		return priority_quest;
	}

	/// <summary>
	/// The story quest goes to the top balloon and the other quest to the bottom. With no story
	/// quest, the other quest moves to the top and the bottom is set to None.
	/// </summary>
	public void UpdateBalloon(GameObject _eff)
	{
		var main_quest = m_story_quest;
		var sub_quest = m_other_quest;
		if (main_quest == null)
		{
			main_quest = sub_quest;
			sub_quest = null;
		}
		__UpdateBalloon(_eff, m_SpriteBalloonTop, main_quest, BalloonPosition.Top, ref m_balloon_type_top);
		__UpdateBalloon(_eff, m_SpriteBalloonBottom, sub_quest, BalloonPosition.Bottom, ref m_balloon_type_bottom);
	}

	/// <summary>
	/// An Exchange character's top balloon always shows Exchange, whatever its quest. A priority
	/// not listed in the switch leaves the type as None, which hides nothing already shown but is
	/// recorded as the new type.
	/// </summary>
	private void __UpdateBalloon(GameObject _eff, UISprite _spr_bln, GDSQuestConfig.QuestWithPriority _quest, BalloonPosition _bln_pos, ref BalloonType _now_bln_type)
	{
		var _quest_bln_type = BalloonType.None;
		if (CharaType == Type.Exchange && _bln_pos == BalloonPosition.Top){
			_quest_bln_type = BalloonType.Exchange;
		}
		else if (_quest != null)
		{
			switch (_quest.priority)
			{
			case GDSQuestConfig.Priority.STORY_COMPLETE:
				_quest_bln_type = BalloonType.StoryComplete;
				break;
			case GDSQuestConfig.Priority.STORY_ACCEPT:
				_quest_bln_type = BalloonType.StoryProgressing;
				break;
			case GDSQuestConfig.Priority.STORY_UN_ACCEPT:
				_quest_bln_type = BalloonType.Story;
				break;

			case GDSQuestConfig.Priority.EVENT_UN_ACCEPT:
				_quest_bln_type = BalloonType.Quest;
				break;

			case GDSQuestConfig.Priority.NORMAL_COMPLETE:
			case GDSQuestConfig.Priority.RANDOM_COMPLETE:
				_quest_bln_type = BalloonType.QuestComplete;
				break;

			case GDSQuestConfig.Priority.NORMAL_ACCEPT:
			case GDSQuestConfig.Priority.RANDOM_ACCEPT:
				_quest_bln_type = BalloonType.QuestProgressing;
				break;

			case GDSQuestConfig.Priority.NORMAL_UN_ACCEPT:
			case GDSQuestConfig.Priority.RANDOM_UN_ACCEPT:
				_quest_bln_type = BalloonType.Quest;
				break;
			}

			// Topなら通常、Bottomならば２が付く
			if(_bln_pos == BalloonPosition.Bottom && _quest_bln_type != BalloonType.None)
			{
				// Moves to the bottom variant. For example, QuestComplete (5) becomes
				// QuestComplete2 (9).
				_quest_bln_type += 4;
			}
		}
		ChangeBalloon(_eff, _spr_bln, _quest, _bln_pos, _quest_bln_type, ref _now_bln_type);
	}

	void ChangeBalloon( GameObject _eff, UISprite _spr_bln, GDSQuestConfig.QuestWithPriority _quest, BalloonPosition _bln_pos, BalloonType _bln_type, ref BalloonType _now_bln_type ) {
		// Returns when the balloon sprite is missing or the type has not changed. Because of this,
		// repeated SetQuest calls with the same state do nothing.
		if ( _spr_bln == null || _bln_type == _now_bln_type ) {
			return;
		}
		
		var balloon_info = new BalloonInfo(null);
		if ( _bln_type != BalloonType.None )
		{
			balloon_info = sm_balloon_info[(int)_bln_type];
			_spr_bln.gameObject.SetActive(true);
			// When an effect is given, the sprite is not swapped here. AnimChangeBalloon swaps it
			// partway through, once the old balloon has shrunk.
			if ( _eff == null ) {
				_spr_bln.spriteName = balloon_info.sprite_name;
				_spr_bln.MakePixelPerfect();
			}
		}

		// The type is recorded before any animation starts, so a repeated call during the
		// animation returns early.
		_now_bln_type = _bln_type;
		var tween_scale = _spr_bln.GetComponent<TweenScale>();
		var sprite = _spr_bln.atlas.GetSprite(balloon_info.sprite_name);
		if ( tween_scale != null ) {
			if ( sprite != null ) {
				var fscale = m_ScaleBalloonAnim;
				if(_bln_type == BalloonType.QuestComplete || _bln_type == BalloonType.QuestComplete2)
				{
					fscale = m_ScaleBalloonAnimComp;
				}
				// The pulse always runs from the 96x66 base size, whatever scale the balloon has
				// now.
				tween_scale.from = new Vector3(96.0f, 66.0f, 1.0f);
				tween_scale.to = tween_scale.from * fscale;
				
				tween_scale.Reset();
				tween_scale.enabled = true; 
			}
			else {
				// When the atlas returns no sprite, the balloon tweens down to 0.1 over 0.7
				// seconds and returns, so no effect animation runs.
				TweenScale.Begin( tween_scale.gameObject, 0.7f, 0.1f*Vector3.one );
				tween_scale.from = _spr_bln.transform.localScale;
				tween_scale.style = UITweener.Style.Once; 

				tween_scale.Reset();
				tween_scale.enabled = true; 
				return;
			}

		}
		
		// Reached only when there is no TweenScale or the sprite was found.
		if ( _eff != null ) {
			m_coroutiner.Start(AnimChangeBalloon( _eff, sprite, _spr_bln, _bln_pos, _bln_type ));
		}
	}
	
	/// <summary>
	/// The old balloon shrinks to unit scale, the sprite is swapped, and it grows back to 96x66
	/// while the effect plays alongside. The pivot is moved to the corner next to the character so
	/// the scaling happens toward that corner. It is restored after the grow, and the pulse then
	/// restarts as a ping-pong.
	/// </summary>
	private IEnumerator AnimChangeBalloon(GameObject _eff, UIAtlas.Sprite _sprite, UISprite _spr_bln, BalloonPosition _bln_pos, BalloonType _bln_type ) {
		var twn_scale = _spr_bln.GetComponent<TweenScale>();
		if ( twn_scale ) {
			twn_scale.enabled = false;
		}
		
		// 1. 見えなくなる
		var start_scale = _spr_bln.transform.localScale;
		var init_pivot = _spr_bln.pivot;
		if ( _bln_pos == BalloonPosition.Top ) {
			_spr_bln.pivot = UIWidget.Pivot.BottomLeft;
		}
		else {
			_spr_bln.pivot = UIWidget.Pivot.TopLeft;
		}
		// Runs the shrink as a child of the coroutine runner and yields on it before the sprite is
		// swapped.
		yield return m_coroutiner.StartChild(
			Common.Enumerator.TimeAnimation(
				(object _o, float _r) => { _spr_bln.transform.localScale = Common.Math.LerpSft(start_scale, Vector3.one, _r); },
				_spr_bln, 0.3f, 0.0f
		), null );

		// 2. 吹きだしスプライトの読み込み＆表示
		if ( _bln_type == BalloonType.None ) {
			// For None the balloon stays shrunk, and neither the pivot nor the pulse is restored.
			yield break;
		}
		_spr_bln.spriteName = _sprite.name;
		m_coroutiner.Start(PlayBalloonEff( _eff, _sprite, _spr_bln, _bln_pos ));

		// 3. アニメーションで見えるように
		var trg_scale = new Vector3(96.0f, 66.0f, 1.0f);
		yield return m_coroutiner.StartChild(
			Common.Enumerator.TimeAnimation(
				(object _o, float _r) => { _spr_bln.transform.localScale = Common.Math.LerpSft(Vector3.one, trg_scale, _r); },
				_spr_bln, 0.3f, 0.0f
			), null );

		_spr_bln.pivot = init_pivot;
		
		if ( twn_scale ) {
			TweenScale.Begin( twn_scale.gameObject, 0.7f, twn_scale.to );
			twn_scale.style = UITweener.Style.PingPong; 
			twn_scale.enabled = true;
		}
	}

	/// <summary>
	/// Spawns the effect at the balloon's outer corner, half the 96x66 size away: (48,33) for the
	/// top balloon and (48,-33) for the bottom one. It then moves the effect 10 units along
	/// Vector3.back and copies this object's layer to every child.
	/// </summary>
	private IEnumerator PlayBalloonEff( GameObject _eff, UIAtlas.Sprite _sprite, UISprite _spr_bln, BalloonPosition _bln_pos ) {
		var eff_go = Instantiate(_eff) as GameObject;
		if (eff_go == null) {
			yield break;
		}

		Vector3 sign = new Vector3( 1, (_bln_pos == BalloonPosition.Top ? 1 : -1), 1);
		var sprite_scale = new Vector3(96.0f, 66.0f, 1.0f);
		eff_go.transform.parent        = _spr_bln.transform.parent;
		eff_go.transform.localPosition = _spr_bln.transform.localPosition + 0.5f * Vector3.Scale(sign, sprite_scale);

		eff_go.transform.localPosition += 10 * Vector3.back;
		if ( _sprite != null ) {
			// 1.5 × (96,66,1) × 1.1 gives (158.4, 108.9, 1.65).
			eff_go.transform.localScale = 1.5f * sprite_scale * m_ScaleBalloonAnim;
		}

		// レイヤー設定
		var transforms = eff_go.GetComponentsInChildren<Transform>();
		foreach(var trans in transforms){
			if(trans != null){
				trans.gameObject.layer = this.gameObject.layer;
			}
		}
		
		var particle_sys = eff_go.GetComponentInChildren<ParticleSystem>();
		// Emits for one second once emission is on, plays the sound, then stops emission and waits
		// one particle lifetime so the last particles can finish. Without a particle system the
		// effect is destroyed at once.
		if ( particle_sys != null ) {
			particle_sys.emissionRate = 4;
			while ( particle_sys.enableEmission == false ) {
				yield return null;
			}

			SoundManager.Play(SND_TYP.SE, 20091);

			yield return m_coroutiner.StartWaitForSeconds( 1.0f );
			particle_sys.emissionRate = 0;
			yield return m_coroutiner.StartWaitForSeconds(particle_sys.startLifetime);
		}
		
		Destroy(eff_go);
	}

	void Update () {
		// Advances every balloon and effect coroutine. Without this call they never progress.
		m_coroutiner.MoveNext();

		// Polls the icon texture request and builds the icon once it is usable. After that the
		// activated NPC makes IsLoadedIcon true, which stops any repeat.
		if (!IsLoadedIcon && m_ctx != null && m_ctx.status == TextureUISystem.Status.Usable && m_npc != null) {
			m_npc.gameObject.SetActive(true);
			m_npc.NPC.CharaShadowOffset = new Vector3( 6.0f, -6.0f );
			m_npc.CreateCharaIcon(m_ctx);
		}

		bool can_collide = EnableTouch;
		if (m_drag_evt != null) {
			// The collider is off while a drag is moving, so releasing a drag is not taken as a
			// tap.
			can_collide &= !m_drag_evt.Drag.IsMoving;
		}
		// Writes to the collider only when its state actually changes.
		if (collider.enabled != can_collide) {
			collider.enabled = can_collide;
		}
	}

	private bool IsNoQuestBalloon
	{
		get{
			// True only when both slots hold None. SetQuest uses this to decide whether to keep
			// the balloons hidden.
			return m_balloon_type_top == BalloonType.None && m_balloon_type_bottom == BalloonType.None;
		}
	}
}
