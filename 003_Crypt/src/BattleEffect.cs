public partial class BattleEffect : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	protected UnityEngine.GameObject m_resEffectStart;
	protected BattleChara m_btlChara;
	[UnityEngine.SerializeField]
	protected string m_attachNullName;
	protected BattleChara m_targetChara;
	protected GDSBtlCmd.Data m_btlCmdData;
	protected GDSEffectBtlCmd.Effect m_btlEffData;
	[UnityEngine.SerializeField]
	protected UnityEngine.AudioClip m_sePreStart;
	[UnityEngine.SerializeField]
	protected int m_sePreStartId;
	[UnityEngine.SerializeField]
	protected UnityEngine.AudioClip m_seStart;
	[UnityEngine.SerializeField]
	protected int m_seStartId;
	[UnityEngine.SerializeField]
	protected UnityEngine.AudioClip m_seHit;
	[UnityEngine.SerializeField]
	protected int m_seHitId;
	/// <summary>
	/// When true, Update rewrites this object's position, rotation and scale every frame from the
	/// table entry, so the effect follows the actor and target as they move.
	/// </summary>
	[UnityEngine.SerializeField]
	protected bool m_updatePos;
	protected bool m_isHitEffect;
	/// <summary>
	/// Set by CallHit; nothing in this class clears it, so IsHit stays true after the first hit.
	/// </summary>
	protected bool m_bHit;
	/// <summary>
	/// CallHit invokes this with this effect's GameObject and the hit character.
	/// </summary>
	private System.Action<UnityEngine.GameObject, BattleChara> m_callbackHit;
	public bool IsHit { get { return m_bHit; } }
	public BattleChara BtlChara { get { return m_btlChara; } set { m_btlChara = value; } }
	public string AttachNullName { get { return m_attachNullName; } set { m_attachNullName = value; } }
	public BattleChara TargetChara { get { return m_targetChara; } set { m_targetChara = value; } }
	public GDSBtlCmd.Data BtlCmdData { get { return m_btlCmdData; } set { m_btlCmdData = value; } }
	public GDSEffectBtlCmd.Effect BtlEffData { get { return m_btlEffData; } set { m_btlEffData = value; } }
	public UnityEngine.AudioClip SePreStart { get { return m_sePreStart; } }
	public int SePreStartId { get { return m_sePreStartId; } }
	public bool UpdatePos { get { return m_updatePos; } set { m_updatePos = value; } }
	public bool IsHitEffect { get { return m_isHitEffect; } set { m_isHitEffect = value; } }
	public System.Action<UnityEngine.GameObject, BattleChara> CallbackHit { get { return m_callbackHit; } set { m_callbackHit = value; } }
	private void Start()
	{
	}
	/// <summary>
	/// The base version only plays the start sound, and derived classes can override it.
	/// </summary>
	public virtual void Play()
	{
		PlayStartSE();
	}
	protected virtual void Update()
	{
		if (m_updatePos)
		{
			// The current transform is read first, so anything GetEffectSQT leaves alone keeps its
			// present value instead of being reset. This covers a default rotation or scale, and
			// the position when there is no character.
			UnityEngine.Vector3 trans_pos = transform.position;
			UnityEngine.Vector3 trans_scale = transform.localScale;
			UnityEngine.Quaternion trans_rot = transform.rotation;
			GetEffectSQT(ref trans_scale,
				ref trans_rot,
				ref trans_pos,
				m_isHitEffect,
				m_btlEffData,
				m_btlChara,
				new[] { m_targetChara });
			transform.position = trans_pos;
			transform.localScale = trans_scale;
			transform.rotation = trans_rot;
		}
	}
	/// <summary>
	/// Each sound can be a clip played at this object's position, a SoundManager id where 0 means
	/// none, or both. When both are set, both play.
	/// </summary>
	public void PlayStartSE()
	{
		if (m_seStart != null) UnityEngine.AudioSource.PlayClipAtPoint(m_seStart, transform.position);
		if (m_seStartId != 0) SoundManager.Play(SND_TYP.SE, m_seStartId, 1.0f, 0.0f, 0.0f);
	}
	public void PlayHitSE()
	{
		if (m_seHit != null) UnityEngine.AudioSource.PlayClipAtPoint(m_seHit, transform.position);
		if (m_seHitId != 0) SoundManager.Play(SND_TYP.SE, m_seHitId, 1.0f, 0.0f, 0.0f);
	}
	/// <summary>
	/// The target falls back to TargetChara only when there is a callback. The hit sound and the
	/// hit flag happen even without one. The callback runs before m_bHit is set, so on the first
	/// hit it still sees IsHit as false.
	/// </summary>
	protected void CallHit(BattleChara _trg = null)
	{
		if (m_callbackHit != null)
		{
			if (_trg == null) _trg = TargetChara;
			m_callbackHit(gameObject, _trg);
		}
		PlayHitSE();
		m_bHit = true;
	}
	/// <summary>
	/// Works out an effect's scale, rotation and position from its table entry: POS picks the actor
	/// or the first target (feet or centre, the MIN kinds at the smaller of the two heights; DEFAULT
	/// is the actor's feet, or the target's centre for a hit), OFFSET
	/// moves it to the waist or half a body width towards the other side, ROT takes the actor's or the
	/// target's facing and SCALE the actor's, the target's or the smaller scale. A rotation or scale
	/// the entry leaves at its default stays as passed in.
	/// </summary>
	public static void GetEffectSQT(ref UnityEngine.Vector3 _scale, ref UnityEngine.Quaternion _rot, ref UnityEngine.Vector3 _pos, bool _isHit, GDSEffectBtlCmd.Effect _eff, BattleChara _btlChara, BattleChara[] _trgBtlCharaAry)
	{
		// A null entry leaves all three ref values exactly as passed.
		if (_eff == null) return;
		BattleChara trg = null;
		// The first non-null element is the target. An empty array, or one holding only nulls,
		// means no target.
		if (_trgBtlCharaAry != null) foreach (BattleChara t in _trgBtlCharaAry) { if (t != null) { trg = t; break; } }
		// If the entry places the effect on the target but there is none, the actor is used
		// instead.
		BattleChara chara = _eff.IsPlayerPos(_isHit) ? _btlChara : (trg ?? _btlChara);
		// If chara is the actor through that fallback, other is the null target, so the MIN and
		// WIDTH cases below act as if alone.
		BattleChara other = (chara == _btlChara) ? trg : _btlChara;
		if (chara != null)
		{
			UnityEngine.Vector3 pos = chara.transform.position;
			switch (_eff.pos)
			{
			case GDSEffectBtlCmd.POS.P_GROUND: case GDSEffectBtlCmd.POS.T_GROUND: break;
			// For example, a hit on a character 2 tall puts the effect at feet height plus 1.
			case GDSEffectBtlCmd.POS.DEFAULT: if (_isHit) pos.y += chara.charaHeight * 0.5f; break;
			case GDSEffectBtlCmd.POS.P_MIN_CENTER: case GDSEffectBtlCmd.POS.T_MIN_CENTER:
				// For example, with heights 2 and 1.2 the effect sits 0.6 above the chosen
				// character's feet.
				pos.y += ((other != null) ? UnityEngine.Mathf.Min(chara.charaHeight, other.charaHeight) : chara.charaHeight) * 0.5f; break;
			default: pos.y += chara.charaHeight * 0.5f; break;
			}
			// WAIST replaces the height chosen above with the waist bone's height. Without that
			// bone, the POS height stands.
			if (_eff.offset == GDSEffectBtlCmd.OFFSET.WAIST && chara.WaistTransform != null) pos.y = chara.WaistTransform.position.y;
			else if (_eff.offset == GDSEffectBtlCmd.OFFSET.WIDTH && other != null)
			{
				UnityEngine.Vector3 dir = other.transform.position - chara.transform.position;
				// Flattening keeps the shift horizontal. For example, width 1 moves the effect 0.5
				// toward the other character. If both stand at the same spot, the zero direction
				// means no shift.
				dir.y = 0f;
				pos += dir.normalized * chara.charaWidth * 0.5f;
			}
			_pos = pos;
		}
		if (_eff.rot == GDSEffectBtlCmd.ROT.PLAYER && _btlChara != null) _rot = _btlChara.transform.rotation;
		else if (_eff.rot == GDSEffectBtlCmd.ROT.TARGET && trg != null) _rot = trg.transform.rotation;
		switch (_eff.scale)
		{
		case GDSEffectBtlCmd.SCALE.PLAYER: if (_btlChara != null) _scale = _btlChara.transform.localScale; break;
		case GDSEffectBtlCmd.SCALE.TARGET: if (trg != null) _scale = trg.transform.localScale; break;
		case GDSEffectBtlCmd.SCALE.MIN:
			// Only the x scales are compared, and a tie goes to the actor. The whole scale vector
			// of the smaller one is used.
			if (_btlChara != null && trg != null) _scale = (_btlChara.transform.localScale.x <= trg.transform.localScale.x) ? _btlChara.transform.localScale : trg.transform.localScale;
			break;
		}
	}
}
