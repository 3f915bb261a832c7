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
	[UnityEngine.SerializeField]
	protected bool m_updatePos;
	protected bool m_isHitEffect;
	protected bool m_bHit;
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
	public virtual void Play()
	{
		PlayStartSE();
	}
	protected virtual void Update()
	{
		if (m_updatePos)
		{
			// Start from the current transform so GetEffectSQT can adjust these values by
			// reference; anything it leaves alone stays as it was.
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
	public void PlayStartSE()
	{
		// A clip and a sound id may both be set, in which case both play.
		if (m_seStart != null) UnityEngine.AudioSource.PlayClipAtPoint(m_seStart, transform.position);
		// An id of 0 means no sound-manager sound.
		if (m_seStartId != 0) SoundManager.Play(SND_TYP.SE, m_seStartId, 1.0f, 0.0f, 0.0f);
	}
	public void PlayHitSE()
	{
		if (m_seHit != null) UnityEngine.AudioSource.PlayClipAtPoint(m_seHit, transform.position);
		if (m_seHitId != 0) SoundManager.Play(SND_TYP.SE, m_seHitId, 1.0f, 0.0f, 0.0f);
	}
	protected void CallHit(BattleChara _trg = null)
	{
		// The listener is told only when one is set, but the hit sound still plays and IsHit still
		// becomes true either way.
		if (m_callbackHit != null)
		{
			// With no target passed, the listener gets the current TargetChara, which may itself
			// be null.
			if (_trg == null) _trg = TargetChara;
			m_callbackHit(gameObject, _trg);
		}
		PlayHitSE();
		// Set last, so IsHit reads true only after the listener has run and the hit sound has
		// started.
		m_bHit = true;
	}
}
