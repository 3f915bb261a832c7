/*
 * Drives how a Unity character looks and moves on screen: it merges animation clips from resource
 * prefabs, attaches weapons and keeps their animation in step with the body, eases a rim light,
 * runs a hit shake and flash, and turns head and eye bones toward targets. Most tuning values live
 * on a GameChara component that Awake fetches or adds, so the forwarding properties depend on
 * Awake having run. Awake works out the sound set and extra motion names from the object name, and
 * Start loads them. OnCreatedSkeleton caches the child transforms, binds look-at and sight bones,
 * attaches weapons and applies lighting. Update handles weapon sync, rim light, shake and flash;
 * LateUpdate then layers look-at and eye offsets on top of the pose the animation has just
 * produced.
 */
using System;
using UnityEngine;
using Common;

public class GameCharaLogic : MonoBehaviour
{
	/// <summary>
	/// PlayFaceAnime turns these values into decimal text and uses that text as a preset name, so
	/// Glad plays preset "200".
	/// </summary>
	public enum FaceType {
		Normal = 100,
		Glad = 200,
		Angry = 300,
		Sad = 400,
	}
	GameChara m_param;
	/// <summary>
	/// Reads and writes pass straight through to m_param, so the value is stored on the GameChara
	/// component; the same holds for the other forwarding properties below, except that
	/// m_baseAnimeName alone tolerates a null m_param.
	/// </summary>
	public float m_charaHeight
	{
		get{return m_param.m_charaHeight;}
		set{m_param.m_charaHeight = value;}
	}
	/// <summary>
	/// charaHeight, charaWidth and charaAttackRange are second names for the m_ forwarding
	/// properties, so both names reach the same GameChara field.
	/// </summary>
	public float charaHeight{
		get{return m_charaHeight;}
		set{m_charaHeight = value;}
	}
	public float charaWidth{
		get{return m_charaWidth;}
		set{m_charaWidth = value;}
	}
	public float m_charaWidth
	{
		get{return m_param.m_charaWidth;}
		set{m_param.m_charaWidth = value;}
	}
	public float m_charaAttackRange
	{
		get{return m_param.m_charaAttackRange;}
	}
	public float charaAttackRange{
		get{return m_charaAttackRange;}
	}
	public float m_shakeNowTime
	{
		get{return m_param.m_shakeNowTime;}
		set{m_param.m_shakeNowTime = value;}
	}
	public float m_shakeTime
	{
		get{return m_param.m_shakeTime;}
		set{m_param.m_shakeTime = value;}
	}
	public float m_shakeHeight
	{
		get{return m_param.m_shakeHeight;}
		set{m_param.m_shakeHeight = value;}
	}
	public float m_shakeAmpScale
	{
		get{return m_param.m_shakeAmpScale;}
		set{m_param.m_shakeAmpScale = value;}
	}
	public string m_extAnimeName
	{
		get{return m_param.m_extAnimeName;}
		set{m_param.m_extAnimeName = value;}
	}
	public string m_baseAnimeName
	{
		// When m_param is missing, reads yield an empty string and writes are dropped instead of
		// failing.
		get{return (m_param != null) ? m_param.m_baseAnimeName : string.Empty;}
		set{if(m_param != null) m_param.m_baseAnimeName = value;}
	}
	public float m_bigMonsterScale
	{
		get{return m_param.m_bigMonsterScale;}
		set{m_param.m_bigMonsterScale = value;}
	}
	public float m_bigMonsterFrameRate
	{
		get{return m_param.m_bigMonsterFrameRate;}
		set{m_param.m_bigMonsterFrameRate = value;}
	}
	public string m_soundSetName
	{
		get{return m_param.m_soundSetName;}
		set{m_param.m_soundSetName = value;}
	}

	/// <summary>
	/// Slot 0 is wepObj and slot 1 is wepObj2; the array length of two is the bound UpdateWeapon
	/// checks _idx against.
	/// </summary>
	[SerializeField]
	protected GameObject[] m_wepObj = new GameObject[2];

	protected LightData m_lightData;
	protected SoundSet m_soundSet;

	private CharaManager.WeaponCategory m_wepCategory;
	private bool m_haveShield;

	/// <summary>
	/// Holds the resource prefabs whose clips were merged into this object's Animation, so clips
	/// can be rebuilt or looked up by prefab name.
	/// </summary>
	private GameObject[] m_resAnimeAry;
	public GameObject[] ResAnimeAry
	{
		get {return m_resAnimeAry;}
	}
	private string m_showName;

	/// <summary>
	/// While a rim light is easing, its range pulses between these bounds; SetCustomRimRange
	/// replaces them.
	/// </summary>
	private float m_rimLightRangeMin = 0.15f;
	private float m_rimLightRangeMax = 0.5f;

	/// <summary>
	/// m_rimLightRangeAnimeRate cycles from 0 to 1 and drives the pulse, m_rimLightRate is the
	/// target strength, and m_rimLightNowRate is the eased current strength.
	/// </summary>
	private float m_rimLightRangeAnimeRate;
	private float m_rimLightRate;
	private float m_rimLightNowRate;
	private Color m_rimLightClr = new Color(1,1,1,1);

	protected bool m_isEnableShadow = true;
	protected bool m_isDrawCircleShadow = true;

	protected bool m_isEnableYodare = true;

	private bool m_isBattleMode = true;

	/// <summary>
	/// m_flush counts the frames of the hit flash (1, 2, then 0), and m_flushed keeps the previous
	/// frame's value so that one more frame restores the normal tint.
	/// </summary>
	private byte m_flush;
	private byte m_flushed;

	/// <summary>
	/// m_playWepAnime is the clip playing on the weapon, and m_wepAnimeCheckPrevAnime is the body
	/// clip it was synced from; once that body clip stops, the weapon is synced again.
	/// </summary>
	protected string m_playWepAnime;
	protected string m_wepAnimeCheckPrevAnime;
	protected AnimationState m_playingAnimeState;
	protected SoundData m_playingAnimeSE;

	private Transform[] m_child;

	/// <summary>
	/// m_lookAtNowRot is the head offset relative to the last bone's yaw-free pose, and m_lookAting
	/// stays true while that offset eases back after the target is cleared.
	/// </summary>
	private Transform m_lookAtPos;
	private float m_lookAtMaxRate = 1.0f;
	public GameChara.LookAtInfo[] m_lookAtInfo
	{
		get{return m_param.m_lookAtInfo;}
		set{m_param.m_lookAtInfo = value;}
	}
	[SerializeField]
	private bool m_lookAtEnable = true;
	private Transform[] m_lookAtBone;
	private Transform m_lookAtLastBone;
	private Quaternion m_lookAtNowRot;
	private Quaternion m_lookAtPrevResetRot;
	private float m_lookAtRateSum;
	/// <summary>
	/// Maximum head yaw in degrees; the speed rate is scaled by deltaTime times 30.
	/// </summary>
	private float m_lookAtMaxRot = 90;
	private float m_lookAtSpeedRate = 0.5f;
	private bool m_lookAting;
	private bool m_lookAtNoInterp;
	private bool m_lookAtOnlyInRange;
	private bool m_lookAtPrevTargetting;
	/// <summary>
	/// Counts down in every LateUpdate, and targeting stays off while it is above zero.
	/// </summary>
	private float m_lookAtDisableSec;

	public float LookAtMaxRate
	{
		get{return m_lookAtMaxRate;}
		set{m_lookAtMaxRate = value;}
	}

	public Transform LookAtPos
	{
		get{return m_lookAtPos;}
		set{m_lookAtPos = value;}
	}

	public GameChara.LookAtInfo[] LookAtInfoList
	{
		get{return m_lookAtInfo;}
		set{SetLookAtInfo(value);}
	}

	public bool LookAtEnable
	{
		get{return m_lookAtEnable;}
		set{m_lookAtEnable = value;}
	}

	public bool LookAtNoInterp{
		get{return m_lookAtNoInterp;}
		set{m_lookAtNoInterp = value;}
	}

	public float LookAtMaxRot
	{
		get{return m_lookAtMaxRot;}
		set{m_lookAtMaxRot = value;}
	}
	public bool LookAtOnlyInRange{
		get{return m_lookAtOnlyInRange;}
		set {m_lookAtOnlyInRange = value;}
	}
	public float LookAtSpeedRate{
		get {return m_lookAtSpeedRate;}
		set {m_lookAtSpeedRate = value;}
	}
	public float LookAtDisableSec{
		get{return m_lookAtDisableSec;}
		set {m_lookAtDisableSec = value;}
	}

	private Transform m_sightPos;
	private Transform[] m_sightBone;
	private Transform[] m_sightLastBone;
	private Quaternion[] m_sightNowRot;
	private Quaternion[] m_nowTarget;
	private float m_sightMaxRate = 1.0f;
	[SerializeField]
	private bool m_sightEnable;
	private float m_sightSpeedRate = 0.25f;
	/// <summary>
	/// Eye tuning in degrees, with x for pitch and y for yaw: m_sightMaxRot caps how far an eye
	/// turns from its animated angle, and the play range gives a dead zone with hysteresis, so yaw
	/// starts moving at 15 and keeps moving until the gap drops under 7.
	/// </summary>
	private Vector2 m_sightMaxRot = new Vector2(5, 18);
	private Vector2 m_sightRotPlayMin = new Vector2(0, 7);
	private Vector2 m_sightRotPlayMax = new Vector2(0, 15);
	/// <summary>
	/// One offset per eye, in the order of m_sightInfo: x moves along the parent's right axis, y
	/// raises the target, and z pushes it along the direction from the parent to the target.
	/// </summary>
	private Vector3[] m_sightPosOffset = new Vector3[]{new Vector3(-0.4f, -0.8f, 2), new Vector3(0.4f, -0.8f, 2)};
	private GameChara.LookAtInfo[] m_sightInfo = new GameChara.LookAtInfo[]{new GameChara.LookAtInfo("l_eye", 1),new GameChara.LookAtInfo("r_eye", 1)};
	private bool[] m_sightRotPlayOverX;
	private bool[] m_sightRotPlayOverY;

	public Transform SightPos
	{
		get{return m_sightPos;}
		set{m_sightPos = value;}
	}
	public bool SightEnable
	{
		get {return m_sightEnable;}
		set {m_sightEnable = value;}
	}
	public float SightMaxRate
	{
		get {return m_sightMaxRate;}
		set{m_sightMaxRate = value;}
	}

	private LocusLine[] m_wepLine = new LocusLine[2];

	public GameObject wepObj{
		get{return m_wepObj[0];}
		set{m_wepObj[0] = value;}
	}

	public GameObject wepObj2{
		get{return m_wepObj[1];}
		set{m_wepObj[1] = value;}
	}
	public bool isHaveShield
	{
		get{return m_haveShield;}
		set{m_haveShield = value;}	
	}

	public LocusLine wepLine {
		get{return m_wepLine[0];}
	}
	public LocusLine wepLine2 {
		get{return m_wepLine[1];}
	}

	public CharaManager.WeaponCategory wepCategory {
		get{return m_wepCategory;}
		set{m_wepCategory = value;}
	}

	public string showName{
		get { return m_showName; }
		set { m_showName = value; }
	}

	public bool EnableShadow
	{
		get { return m_isEnableShadow; }
	}

	public bool DrawCircleShadow
	{
		get { return m_isDrawCircleShadow; }
		set { m_isDrawCircleShadow = value; }
	}

	public bool EnableYodare
	{
		get {return m_isEnableYodare;}
		set {m_isEnableYodare = value;}
	}

	public float BigMonsterScale
	{
		get { return m_bigMonsterScale; }
	}

	public float BigMonsterFrameRate
	{
		get { return m_bigMonsterFrameRate; }
		set { m_bigMonsterFrameRate = value; }
	}

	public string ExtAnimeName
	{
		get { return m_extAnimeName; }
		set { m_extAnimeName = value; }
	}

	public SoundSet soundSet
	{
		get { return m_soundSet; }
	}

	public bool IsBattleMode {
		get { return m_isBattleMode; }
		set { m_isBattleMode = value; }
	}

	// コピー
	public void Copy(GameCharaLogic _chara)
	{
		// State goes from this object into _chara, the reverse of what the parameter name
		// suggests; m_param.Copy goes the same way, from this m_param into _chara.m_param.
		if(_chara.m_param == null) return ;
		m_param.Copy(_chara.m_param);
		_chara.m_charaHeight = this.m_charaHeight;
		_chara.m_charaWidth = this.m_charaWidth;
		_chara.m_shakeTime = this.m_shakeTime;
		_chara.m_shakeHeight = this.m_shakeHeight;
		_chara.m_shakeAmpScale = this.m_shakeAmpScale;
		_chara.m_lightData = m_lightData;
		_chara.m_extAnimeName = m_extAnimeName;
		_chara.m_baseAnimeName = m_baseAnimeName;
		// Only non-null slots are written, so a weapon already on _chara survives when this side's
		// slot is empty; the arrays and objects are shared by reference, not duplicated.
		for(int i = 0; i < m_wepObj.Length; i++)
		{
			if(m_wepObj[i] != null) _chara.m_wepObj[i] = this.m_wepObj[i];
		}
		_chara.m_resAnimeAry = m_resAnimeAry;
		_chara.m_showName = m_showName;
		_chara.m_wepCategory = m_wepCategory;
		_chara.m_bigMonsterScale = m_bigMonsterScale;
		_chara.m_bigMonsterFrameRate = m_bigMonsterFrameRate;
		_chara.m_soundSetName = m_soundSetName;
		_chara.m_isBattleMode = m_isBattleMode;
	}
	
	// キャラクタ消去
	public virtual void Clear()
	{
		// Weapon objects are destroyed, and m_child is dropped so that the next SearchChild
		// rescans the hierarchy.
		ClearAnimation();
		ClearAction();
		for(int i = 0; i < m_wepObj.Length; i++)
		{
			if(m_wepObj[i] != null)
			{
				// Destroy takes effect at the end of the frame, so the slot is nulled now to keep
				// later code this frame from using the object.
				Destroy(m_wepObj[i]);
				m_wepObj[i] = null;
			}
		}
		m_child = null;
	}
	
	// アニメーションのクリア.  
	public void ClearAnimation()
	{
		m_resAnimeAry = null;
	}
	
	// 動く以外の効果の全クリア.  
	public virtual void ClearAction()
	{
		m_shakeNowTime = 0;
		// The white tint is restored only while a flash is running or has just ended, which avoids
		// touching every material when nothing is flashing.
		if(m_flush != 0 || m_flushed != 0)
		{
			m_flushed = m_flush = 0;
			UpdateColor(new Color(1,1,1,1));
		}
	}
	
	/// <summary>
	/// Bones are found by name here, so this must run after the model hierarchy exists; lighting is
	/// applied last so it covers the renderers present at that point.
	/// </summary>
	protected virtual void OnCreatedSkeleton()
	{
	    m_child = GetComponentsInChildren<Transform>(true);
		if(m_isEnableYodare)
		{
			foreach(Transform t in m_child)
			{
				// IndexOf returning 0 means the name starts with the text, so every transform
				// whose name begins "atc1" gets an EffectYodare component.
				if(t.name.IndexOf ("atc1") == 0)
				{
					t.gameObject.AddComponent<EffectYodare>();
				}
			}
		}
		SetLookAtInfo(m_lookAtInfo);
		SetSightInfo(m_sightInfo);
		if(wepObj != null || wepObj2 != null)
		{
			CharaManager.ChangeWeaponAttach(this,m_isBattleMode);
		}
		if(m_lightData == null) m_lightData = LightData.GetLightData();
		UpdateLight(m_lightData);
	}
	
	protected virtual void Awake()
	{
		// Both components are fetched or added, so the forwarding properties always have a
		// GameChara to write to.
		m_param = GetComponent<GameChara>();
		if(m_param == null)
		{
			m_param = gameObject.AddComponent<GameChara>();
		}
		CharaMotEvent charaMotEvent = GetComponent<CharaMotEvent>();
		if(charaMotEvent == null){
			charaMotEvent = gameObject.AddComponent<CharaMotEvent>();
		}

		// The sound set name is derived only when none is set, the name is longer than six
		// characters and the table is loaded; "(Clone)" is the suffix Unity gives instantiated
		// copies, and a leading 'e' passes true.
		if(string.IsNullOrEmpty(m_soundSetName) && name.Length > 6 && GameDataManager.CharaSE != null)
		{
			string charaName = this.name.Replace("(Clone)",string.Empty);
			m_soundSetName = GameDataManager.CharaSE.GetCharaSoundSetName(charaName, (this.name[0] == 'e')?true:false);
		}

		if(string.IsNullOrEmpty(m_extAnimeName))
		{
			// An empty result from GetCharaExtMotName means Start loads no extra motion.
			m_extAnimeName = GetCharaExtMotName(name);
		}
	}

	protected virtual void Start ()
	{
		if(!string.IsNullOrEmpty(m_soundSetName))
		{
			// The set loaded here is released in OnDestroy.
			m_soundSet = SoundManager.LoadSoundSet(m_soundSetName);
		}
		// This applies the current global light data and stores it in m_lightData through
		// UpdateLight.
		UpdateLight(LightData.GetLightData());
		if(string.IsNullOrEmpty(m_extAnimeName) == false)
		{
			CharaManager.LoadCharaMotionFromFileName(this, m_extAnimeName + ".prefab", false, null);
		}
		m_shakeNowTime = 0;
	}

	protected virtual void OnDestroy()
	{
		// Releases the weapon objects and the sound set loaded in Start.
		if(wepObj != null)
		{
			Destroy(wepObj);
			wepObj = null;
		}
		if(wepObj2 != null)
		{
			Destroy(wepObj2);
			wepObj2 = null;
		}

		if(m_soundSet != null)
		{
			SoundManager.UnloadSoundSet(m_soundSet);
			m_soundSet = null;
		}
	}

	/// <summary>
	/// A linear search by prefab name where the first match wins; it returns -1 when there is no
	/// array, the name is empty or nothing matches.
	/// </summary>
	public int SearchResAnimeIndex(string _name)
	{
		if(m_resAnimeAry == null || string.IsNullOrEmpty(_name)) return -1;
		int _index = 0;
		foreach(GameObject _re in m_resAnimeAry)
		{
			if(_re.name == _name) return _index;
			_index++;
		}
		return -1;
	}

	public void UpdateAnimation(GameObject[] _resAnime = null)
	{
		// The tracked state and sound are dropped because they belong to the Animation component
		// that is about to be destroyed.
		m_resAnimeAry = _resAnime;
		m_playingAnimeState = null;
		m_playingAnimeSE = null;

		string playAnimeName = null;
		if(animation != null)
		{
			foreach(AnimationState s in animation)
			{
				if(s.enabled)
				{
					playAnimeName = s.name;
					break;
				}
			}
			// DestroyImmediate makes animation read null at once, so AddAnimationBase creates a
			// fresh component in this same call.
			DestroyImmediate(animation);
		}
		if(m_resAnimeAry != null)
		{
			foreach(GameObject _re in m_resAnimeAry)
			{
				AddAnimationBase(_re);
			}
			// The clip that was enabled first is resumed on the new component with no crossfade,
			// from the new state's time.
			if(playAnimeName != null && animation != null)
			{
				PlayAnime(playAnimeName, 0, WrapMode.Default);
			}
		}
	}

	/// <summary>
	/// A null or destroyed object returns false, and a prefab whose name is already listed returns
	/// true without adding its clips again.
	/// </summary>
	public bool AddAnimation(GameObject _resAnime)
	{
		if(!_resAnime)
		{
			return false;
		}
		if(m_resAnimeAry == null)
		{
			m_resAnimeAry = new GameObject[]{_resAnime};
		}
		else
		{
			if(SearchResAnimeIndex(_resAnime.name) >= 0) return true;
			Array.Resize(ref m_resAnimeAry, m_resAnimeAry.Length + 1);
			m_resAnimeAry[m_resAnimeAry.Length - 1] = _resAnime;
		}
		return AddAnimationBase(_resAnime);
	}

	/// <summary>
	/// This rebuilds everything without the named prefab: [A, B, C] minus B becomes [A, C];
	/// removing the last one passes null, which destroys the Animation.
	/// </summary>
	public bool DeleteAnimation(string _name)
	{
		int index = SearchResAnimeIndex(_name);
		if(index < 0)
		{
			return false;
		}
		GameObject[] _move = null;
		if(m_resAnimeAry.Length > 1)
		{
			_move = new GameObject[m_resAnimeAry.Length - 1];
			int i = 0;
			for(int c = 0; c < m_resAnimeAry.Length; c++)
			{
				if(c == index) continue;
				_move[i] = m_resAnimeAry[c];
				i++;
			}
		}
		UpdateAnimation(_move);
		return true;
	}

	/// <summary>
	/// Unlike UpdateAnimation, this does not rebuild or replay anything.
	/// </summary>
	public void DeleteAnimationAll()
	{
		m_resAnimeAry = null;
		
		if(this.animation != null) DestroyImmediate(this.animation);
	}

	// 武器の更新・変更.
	public virtual void UpdateWeapon(GameObject _wepObj, CharaManager.WeaponCategory _category, string _attachNull, uint _idx=0)
	{
		// Any _idx outside the two slots is ignored. The category changes only through slot 0, and
		// a change there destroys both weapons and clears the shield flag.
		if(_idx >= m_wepObj.Length) return ;
		if(_idx == 0 && m_wepCategory != _category)
		{
			for(int i = 0; i < m_wepObj.Length;i++)
			{
				if(m_wepObj[i] != null)
				{
					Destroy(m_wepObj[i]);
					m_wepObj[i] = null;
				}
			}
			m_wepCategory = _category;
			m_haveShield = false;
		}
		else if(m_wepObj[_idx] != null && m_wepObj[_idx] != _wepObj)
		{
			// Otherwise only this slot's old object is destroyed, and only when it differs from
			// the new one.
			Destroy(m_wepObj[_idx]);
		}
		
		// For a shield, the flag follows whether an object was given; for other categories it
		// keeps its value unless it was reset above.
		if(_category == CharaManager.WeaponCategory.Shield)
		{
			m_haveShield = (_wepObj != null);
		}

		m_wepObj[_idx] = _wepObj;

		if(_wepObj != null)
		{		
			// The attach point is found by name; when it isn't found, the weapon keeps its current
			// parent and transform.
			Transform _attachObj = SearchChild(_attachNull);
			if(_attachObj != null)
			{
				_wepObj.transform.parent = _attachObj;
				_wepObj.transform.localPosition = new Vector3(0, 0 ,0);
				_wepObj.transform.localScale = new Vector3(1, 1, 1);
				_wepObj.transform.localEulerAngles = new Vector3(0, 0, 0);
			}
			// Weapon renderers cast shadows to match the character's current shadow setting.
			Renderer[] rs = _wepObj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer r in rs)
			{
				r.castShadows = m_isEnableShadow;
			}
		}
	}

	// 毎フレーム更新.
	protected virtual void Update()
	{
		// 武器アニメ再生.
		if(wepObj != null && wepObj.animation != null && this.animation != null)
		{
			// Once the body clip the weapon copied has stopped, clearing the name makes the weapon
			// sync again this frame.
			if(!string.IsNullOrEmpty(m_wepAnimeCheckPrevAnime) 
			   && !this.animation.IsPlaying(m_wepAnimeCheckPrevAnime))
			{
				m_playWepAnime = null;
			}
			if(string.IsNullOrEmpty(m_playWepAnime))
			{
				bool _playFlag = false;
				string _name = null;
				float _normalizedTime = 0;

				foreach(AnimationState s in this.animation)
				{
					if(s.enabled)
					{
						// CrossFadeQueued makes cloned states with this suffix, so it is stripped
						// to match the clip name on the weapon; a weapon without that clip falls
						// back to "std100".
						m_wepAnimeCheckPrevAnime = s.name.Replace(" - Queued Clone", string.Empty);
						if(wepObj.animation.GetClip(m_wepAnimeCheckPrevAnime) != null)
						{
							_name = m_wepAnimeCheckPrevAnime;
						}
						else
						{
							_name = "std100";
						}
						_playFlag = true;
						_normalizedTime = s.normalizedTime;
						break;
					}
				}
				if(_playFlag)
				{
					wepObj.animation.CrossFade(_name, 0.2f);
					//timeが正確でないので合わせる
					AnimationState ws = wepObj.animation[_name];
					// The weapon's normalized time is copied from the body after the crossfade so
					// both stay in phase.
					if(ws != null)
					{
						ws.normalizedTime = _normalizedTime;
					}
				}
				// When no body state is enabled this stays null, so the weapon tries again next
				// frame.
				m_playWepAnime = _name;
			}
		}
		// Work happens only while the eased strength is still moving toward its target; once they
		// match, the materials keep their last values.
		if(m_rimLightRate != m_rimLightNowRate)
		{
			// リムライティング
			if(m_rimLightRate > 0.0f || m_rimLightNowRate > 0.0f)
			{
				// The strength moves 2 units per second, so going from 0 to 1 takes half a second.
				const float rateDelta = (1.0f/0.5f);
				float dt = Time.deltaTime * rateDelta;
				if(m_rimLightRate > m_rimLightNowRate)
				{
					m_rimLightNowRate += dt;
					if(m_rimLightNowRate > m_rimLightRate)
					{
						m_rimLightNowRate = m_rimLightRate;
					}
				}
				else
				{
					m_rimLightNowRate -= dt;
					if(m_rimLightNowRate < m_rimLightRate)
					{
						m_rimLightNowRate = m_rimLightRate;
					}
				}
				const float rimAnimeRange = 0.75f;
				// The pulse phase advances 0.75 per second and wraps, so one full pulse lasts
				// about 1.33 seconds.
				m_rimLightRangeAnimeRate += Time.deltaTime * rimAnimeRange;
				if(m_rimLightRangeAnimeRate >= 1.0f)
				{
					m_rimLightRangeAnimeRate -= 1.0f;
				}
				UpdateRimColor(m_rimLightNowRate);
			}
		}
		
		// Shake overwrites the local y and sets it back to 0 at the end, so the character's
		// resting local y is taken to be 0.
		if(m_shakeNowTime > 0)//シェイク演出
		{
			Vector3 _localPos = this.transform.localPosition;
			m_shakeNowTime-=Time.deltaTime;
			if(m_shakeNowTime > 0)
			{
				// The rate falls from 1 to 0; with shakeTime 0.5, amp 2 and height 0.1, at 0.375 s
				// left the rate is 0.75 and sin(0.5π) is 1, so y is 0.075.
				float _rate = (m_shakeNowTime/m_shakeTime);
				float hi = Mathf.Sin((1-_rate)*m_shakeAmpScale*Mathf.PI)*_rate*m_shakeHeight;
				_localPos.y = hi;
			}
			else
			{
				m_shakeNowTime=0;
				_localPos.y = 0;
			}
			this.transform.localPosition = _localPos;
		}
		// Trace after Shake sets 1: frames one and two draw the bright tint and step the counter
		// to 2 and then 0; frame three sees only m_flushed set, restores white and clears it.
		if(m_flush != 0 || m_flushed != 0)
		{
			if(m_flush != 0)
			{
				UpdateColor(new Color(5,5,5,1));
			}
			else
			{
				UpdateColor(new Color(1,1,1,1));
			}
			m_flushed = m_flush;
			if(m_flush > 0)
			{
				m_flush++;
				if(m_flush > 2)
				{
					m_flush = 0;
				}
			}
		}
	}

	protected virtual void LateUpdate()
	{
		// Look-at must run first, because UpdateSight reads m_lookAtPrevTargetting, which
		// UpdateLookAt sets.
		UpdateLookAt();
		UpdateSight();
	}

	/// <summary>
	/// Returns null when there is no Animation or no clip of that name; an interp time of 0 plays
	/// at once, and WrapMode.Default leaves the clip's own wrap mode.
	/// </summary>
	public static AnimationState PlayAnime(GameObject _obj, string _animeName, float _interpTime, WrapMode _wrapMode = WrapMode.Default, float _speed = 1.0f, bool _addCue = false)
	{
		Animation _anime = _obj.animation;
		if(!_anime) return null;
		if(_anime.GetClip(_animeName) == null) 
		{
			return null;
		}
		AnimationState state = _anime[_animeName];
		if(_addCue)
		{
			// A queued crossfade returns its cloned state, so the wrap mode and speed below apply
			// to that clone.
			state = _anime.CrossFadeQueued(_animeName, _interpTime);
		}
		else if(_interpTime > 0)
		{
			_anime.CrossFade(_animeName, _interpTime);
		}
		else
		{
			_anime.Play(_animeName);
		}

		if(state != null)
		{
			if(_wrapMode != WrapMode.Default) state.wrapMode = _wrapMode;
			state.speed = _speed;
		}
		return state;
	}

	public virtual AnimationState PlayAnime(string _animeName, float _interpTime, WrapMode _wrapMode = WrapMode.Default, float _speed = 1.0f, bool _addCue = false, bool _withSE = true)
	{
		AnimationState state = PlayAnime(this.gameObject, _animeName, _interpTime, _wrapMode, _speed, _addCue);
		if(state != null)
		{
			// Only a direct play becomes the tracked state; the tracked sound is cleared first so
			// a clip without a sound leaves none tracked.
			if(_addCue == false)
			{
				m_playingAnimeSE = null;
				m_playingAnimeState = state;
			}
			if(_withSE) PlayAnimeSE(_animeName, _speed);
		}
		return state;
	}

	public virtual void StopAnime()
	{
		this.animation.Stop();
		// Every clip is stopped and tracking is cleared; the tracked sound is stopped only when
		// the tracked state is non-null and enabled and a sound exists.
		if(m_playingAnimeState != null && m_playingAnimeState.enabled && m_playingAnimeSE != null)
		{
			m_playingAnimeSE.Stop(0);
			m_playingAnimeSE = null;
		}
		m_playingAnimeState = null;
	}

	public virtual SoundData PlayAnimeSE(string _animeName, float _speed = 1.0f)
	{
		// An id of 0 means no sound, and null is returned.
		int seId = GetAnimeSeId(_animeName);
		if(seId == 0) return null;
		m_playingAnimeSE = SoundManager.Play(SND_TYP.SND_TYP_SE, seId, 1.0f, 0, 0);
		if(m_playingAnimeSE != null) m_playingAnimeSE.SetAISAC(13u, _speed);
		return m_playingAnimeSE;
	}

	public AnimationState GetPlayingAnimeState()
	{
		return m_playingAnimeState;
	}

	public SoundData GetPlayingAnimeSE()
	{
		return m_playingAnimeSE;
	}

	public virtual int GetAnimeSeId(string _animeName)
	{
		// The lookup key is the first six characters of the object name plus "00", for example
		// "abc123(Clone)" gives "abc12300"; a name shorter than six throws from Substring.
		string seName = name.Substring(0,6) + "00";
		return GameDataManager.CharaSE.SearchSeId(seName, _animeName, 0);
	}

	private void UpdateColor(Color _clr)
	{
		Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer m in renderers)
		{
			// Renderer.materials returns this renderer's own material instances, so the tint
			// changes only this character.
			foreach(Material mm in m.materials)
			{
				mm.SetColor("_CharaColor", _clr);
			}
		}
	}

	private void UpdateRimColor(float _rate)
	{
		// The colour is lerped from the light data's rim colour (white when there is none) toward
		// the custom colour by the rate.
		Color baseClr = Color.white;
		if(m_lightData)
		{
			baseClr = m_lightData.RimColor;
		}
		Color rimClr = Color.Lerp(baseClr, m_rimLightClr, _rate);
		// A triangle wave: a phase of 0 or 1 gives 0 and 0.5 gives 1; at 0.25 with bounds 0.15 and
		// 0.5 the range is 0.325.
		float rateInv = 1.0f - Mathf.Abs(m_rimLightRangeAnimeRate*2.0f-1.0f);
		float rimRange = (m_rimLightRangeMax - m_rimLightRangeMin) * rateInv + m_rimLightRangeMin;
		UpdateRimColor(rimClr, rimRange, _rate);
	}
	
	private void UpdateRimColor(Color _clr, float _rimRange, float _rate)
	{
		Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer m in renderers)
		{
			int materialIndex = 0;
			foreach(Material mm in m.materials)
			{
				float rimRange = _rimRange;
				// Below full strength, the range blends from the asset's own _RimRange in
				// sharedMaterials (same index as materials): base 0.1, target 0.325 and rate 0.5
				// give 0.2125.
				if(_rate < 1.0f)
				{
					Material sharedMaterial = m.sharedMaterials[materialIndex];
					if(sharedMaterial.HasProperty("_RimRange"))
					{
						float baseRimRange = sharedMaterial.GetFloat("_RimRange");
						rimRange = (rimRange - baseRimRange) * _rate + baseRimRange;
					}
				}
				mm.SetColor("_RimColor", _clr);
				mm.SetFloat("_RimRange", rimRange);
				materialIndex++;
			}
		}
	}

	/// <summary>
	/// Sets the target that Update eases toward; with _noanime the change applies at once and the
	/// current rate matches the target, so Update does nothing further.
	/// </summary>
	public void SetCustomRimColor(Color _clr, float _rate = 1.0f, bool _noanime = false)
	{
		m_rimLightClr = _clr;
		m_rimLightRate = _rate;
		if(_noanime)
		{
			UpdateRimColor(_rate);
			m_rimLightNowRate = _rate;
		}
	}

	public void SetCustomRimRange(float _minRange, float _maxRange)
	{
		m_rimLightRangeMin = _minRange;
		m_rimLightRangeMax = _maxRange;
	}

	/// <summary>
	/// Returns the first non-null component whose object name matches, or null when none does.
	/// </summary>
	public static Type Search<Type>(Type[] _ary, string _name) where Type : Component
	{
		foreach(Type go in _ary)
		{
			if(go == null)
			{
				continue;
			}
			if(go.name == _name)
			{
				return go;
			}
		}
		return null;
	}

	public Transform SearchChild(string _name)
	{
		// The cache is built on first use and includes inactive children and this transform; on a
		// miss the hierarchy is rescanned once so children added since then are found.
		if(m_child == null) m_child = GetComponentsInChildren<Transform>(true);
		Transform _ret = Search(m_child, _name);
		if(_ret == null)
		{
			m_child = GetComponentsInChildren<Transform>(true);
			_ret = Search(m_child, _name);
		}
		return _ret;
	}

	/// <summary>
	/// Null light data does nothing; otherwise every material instance on all renderers, inactive
	/// ones included, is updated.
	/// </summary>
	public static void UpdateLight(GameObject _obj, LightData _lightData)
	{
		if(_lightData == null)
		{
			return ;
		}
		Renderer[] renderers = _obj.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer m in renderers)
		{
			foreach(Material material in m.materials)
			{
				_lightData.UpdateMaterial(material);
			}
		}
	}

	public virtual void UpdateLight(LightData _lightData)
	{
		if(_lightData == null)
		{
			return ;
		}
		UpdateLight(this.gameObject, _lightData);
		// The data is stored only when it is non-null, so a null call keeps the previous data.
		m_lightData = _lightData;
	}
	
	/// <summary>
	/// Copies a prefab's clips into this object's Animation, which is created when missing.
	/// </summary>
	private bool AddAnimationBase(GameObject _resAnime)
	{
		if(_resAnime == null)
		{
			return false;
		}
		if(animation == null)
		{
			this.gameObject.AddComponent<Animation>();
		}
		Animation _anime = animation;
		
		// A temporary instance under this transform supplies the clips; it is destroyed after they
		// are copied.
		_resAnime = Instantiate(_resAnime) as GameObject;
		_resAnime.transform.parent = transform;
		Animation[] _resAnimations = _resAnime.GetComponents<Animation>();
		foreach(Animation _anim in _resAnimations)
		{
			foreach(AnimationState _state in _anim.animation)
			{
				if(_state.clip != null)
				{
					_anime.AddClip(_state.clip, _state.name);
					// A clip starts playing when it matches the base animation name or is the
					// first clip on the component.
					if(m_baseAnimeName == _state.name || _anime.GetClipCount() == 1)
					{
						_anime.Play(_state.name);
					}
				}
			}
		}
		Destroy(_resAnime);
		
		return true;
	}
	/// <summary>
	/// Restarts the shake at full length and starts the two-frame flash, even when a shake is
	/// already running.
	/// </summary>
	public void Shake()
	{
		m_shakeNowTime = m_shakeTime;
		m_flush = 1;
	}

	public void ChangeEnableShadow(bool _flag)
	{
		ChangeEnableShadow(_flag, false);
	}

	public void ChangeEnableShadow(bool _flag, bool _withReceive)
	{
		// It skips the work when the cast flag already matches, unless receiving shadows is also
		// being set; the one-argument form never changes receiving.
		if(m_isEnableShadow == _flag && _withReceive == false) return;
		UpdateShadow(_flag, _withReceive);
	}

	public void UpdateShadow(bool _flag, bool _withReceive)
	{
		Renderer[] obj = this.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer r in obj)
		{
			r.castShadows = _flag;
			if(_withReceive)
			{
				r.receiveShadows = _flag;
			}
		}
		m_isEnableShadow = _flag;
	}

	public void ChangeEnableDraw(bool _flag)
	{
		Renderer[] obj = this.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer r in obj)
		{
			r.enabled = _flag;
		}
		// The circle shadow flag is set to match the draw flag.
		m_isDrawCircleShadow = _flag;
	}

	/// <summary>
	/// _idx must be 0 or 1, the length of m_wepLine.
	/// </summary>
	public void SetWeaponLocusLine(LocusLine _line,int _idx)
	{
		m_wepLine[_idx] = _line;
	}

	public void ClearWeaponLocusLine()
	{
		m_wepLine[0] = null;
		m_wepLine[1] = null;
	}

	/// <summary>
	/// Drops the stored offset, so the bones show the plain animated pose from the next frame.
	/// </summary>
	public void ResetLookAt() {
		m_lookAting = false;
		m_lookAtNowRot = Quaternion.identity;
	}

	/// <summary>
	/// Bones are resolved by name, and the last entry is the bone that aims; a bone that isn't
	/// found stays null and is skipped, but its rate still counts in the sum.
	/// </summary>
	public void SetLookAtInfo(GameChara.LookAtInfo[] _info)
	{
		this.m_lookAtInfo = _info;
		m_lookAtBone = null;
		m_lookAtLastBone = null;
		m_lookAtRateSum = 0f;
		
		// An empty list leaves m_lookAtLastBone null, which makes UpdateLookAt return at once.
		if(m_lookAtInfo.Length > 0)
		{
			m_lookAtBone = new Transform[m_lookAtInfo.Length];
			for(int i = 0; i < m_lookAtBone.Length;i ++)
			{
				m_lookAtBone[i] = SearchChild(m_lookAtInfo[i].m_bone);
				m_lookAtRateSum += m_lookAtInfo[i].m_rate;
			}
			m_lookAtLastBone = m_lookAtBone[m_lookAtBone.Length-1];
		}
	}

	private void UpdateLookAt()
	{
		// The disable timer counts down even on frames that return early.
		m_lookAtDisableSec = Mathf.Max(m_lookAtDisableSec - Time.deltaTime, 0f);
		if(m_lookAtLastBone == null) {
			m_lookAtNoInterp = false;
			return;
		}
		// There is nothing to do when there is no target and no offset left to ease back.
		if(m_lookAting == false && m_lookAtPos == null) {
			m_lookAtNoInterp = false;
			return;
		}

		// This is a per-frame slerp factor scaled to 30 fps: at 30 fps with speed 0.5 it is 0.5;
		// LookAtNoInterp jumps the whole way.
		float rate = Time.deltaTime * 30.0f * LookAtSpeedRate;
		if(m_lookAtNoInterp) rate = 1f;
		Quaternion nowRot = m_lookAtLastBone.localRotation;
		// The base is the animated pose of the last bone with its local yaw zeroed, and every
		// offset is measured from it.
		Quaternion baseRot = m_lookAtLastBone.localRotation;
		{
			Vector3 e = baseRot.eulerAngles;
			e.y = 0f;
			baseRot = Quaternion.Euler(e);
		}
		Quaternion lookRot = baseRot;

		if(m_lookAtPos != null) {
			m_lookAting = true;
			// LookAt is used only to measure the target rotation; the bone is put back before the
			// offsets are applied.
			m_lookAtLastBone.LookAt(m_lookAtPos);
			lookRot = m_lookAtLastBone.localRotation;
			m_lookAtLastBone.localRotation = baseRot;
		}

		Vector3 lookEuler = lookRot.eulerAngles;
		Vector3 baseEuler = baseRot.eulerAngles;
		float lookYaw = Mathf.DeltaAngle(baseEuler.y, lookEuler.y);
		float lookYawAbs = Mathf.Abs(lookYaw);
		Vector3 nowEuler = m_lookAtNowRot.eulerAngles;
		// Both yaws are moved into -180 to 180 so their signs can be compared.
		if(lookEuler.y > 180f)
			lookEuler.y -= 360f;
		if(nowEuler.y > 180f)
			nowEuler.y -= 360f;
		float nearYaw = Mathf.DeltaAngle(nowEuler.y, lookEuler.y);
		// With base yaw 0, an offset of -80 and a target at 170: nearYaw is -110, the product is
		// negative, so the target becomes -190 and the clamp keeps the head on the side it already
		// faces.
		if(lookYawAbs > 135 && lookEuler.y * nearYaw < 0f) {
			if(lookEuler.y < 0f) {
				lookEuler.y += 360f;
				lookYaw += 360f;
			}
			else {
				lookEuler.y -= 360f;
				lookYaw -= 360f;
			}
			lookRot = Quaternion.Euler(lookEuler);
		}

		bool targetting = LookAtEnable && (m_lookAtDisableSec <= 0f);
		// Beyond LookAtMaxRot, LookAtOnlyInRange turns targeting off; otherwise the yaw is clamped
		// to plus or minus the limit while pitch and roll are kept.
		if(targetting && lookYawAbs > LookAtMaxRot) {
			targetting = !this.LookAtOnlyInRange;
			if(targetting) {
				lookYaw = Mathf.Sign(lookYaw) * LookAtMaxRot;
				lookEuler.y = baseEuler.y + lookYaw;
				lookRot = Quaternion.Euler(lookEuler);
			}
		}

		var lookTarget = baseRot;
		var nowResetTarget = baseRot * m_lookAtNowRot;
		// Without a target, the goal becomes the animated pose, measured against the rotation
		// stored on the last targeting frame.
		if(targetting == false) {
			lookRot = nowRot;
			lookEuler = nowRot.eulerAngles;
			lookYaw = 0;
			lookTarget = m_lookAtPrevResetRot;
		}
		else {
			m_lookAtPrevResetRot = nowResetTarget;
		}
		// For example, prev 20 and next 30 give a lookAngle of 10 and a toLookAngle of 20/30,
		// about 0.67, which feeds the speed below.
		float prevTargetAngle = Quaternion.Angle(lookTarget, nowResetTarget);
		float nextTargetAngle = Quaternion.Angle(lookTarget, lookRot);
		float lookAngle = Mathf.Abs(nextTargetAngle - prevTargetAngle);
		float toLookAngle = 0f;
		if(lookAngle != 0f) toLookAngle = Mathf.Abs(prevTargetAngle) / (prevTargetAngle + lookAngle);

		rate = Common.Math.LerpSft(0.3f * rate, rate, toLookAngle);
		// Slerps from the current offset toward the goal; storing the result relative to the base
		// lets next frame reapply it on a fresh animated pose.
		lookRot = Quaternion.Slerp(nowResetTarget, lookRot, rate);
		m_lookAtNowRot = Quaternion.Inverse(baseRot) * lookRot;

		// Each bone gets its share of the offset: with rates 1 and 3 the first takes 25 percent,
		// scaled by m_lookAtMaxRate and multiplied onto the animated pose.
		for(int i = 0; i < m_lookAtBone.Length;i ++) {
			float rateBone = m_lookAtInfo[i].m_rate/m_lookAtRateSum;
			if(m_lookAtBone[i] != null) m_lookAtBone[i].localRotation *= Quaternion.Slerp(Quaternion.identity, m_lookAtNowRot, rateBone*m_lookAtMaxRate);
		}
		// With no target and the offset within 3 degrees, easing stops, and the next frame returns
		// early without applying the offset.
		bool nearIdentity = (m_lookAtPos == null) && (Quaternion.Angle(m_lookAtNowRot, Quaternion.identity) <= 3f);
		if(nearIdentity == true) m_lookAting = false;
		// UpdateSight lets the eyes follow only when the head targeted this frame.
		m_lookAtPrevTargetting = targetting;
		// LookAtNoInterp lasts one frame only.
		m_lookAtNoInterp = false;
	}

	/// <summary>
	/// Resets the smoothing arrays to identity; the dead-zone flags are left as they are.
	/// </summary>
	public void ResetSight()
	{
		m_sightNowRot = null;
		m_nowTarget = null;

		if(m_sightInfo != null) {
			int len = m_sightInfo.Length;
			m_sightNowRot = new Quaternion[len];
			m_nowTarget = new Quaternion[len];
			for(int i = 0; i < len;i ++) {
				m_sightNowRot[i] = Quaternion.identity;
				m_nowTarget[i] = Quaternion.identity;
			}
		}
	}

	public void SetSightInfo(GameChara.LookAtInfo[] _info)
	{
		this.m_sightInfo = _info;
		m_sightBone = null;

		// An empty list leaves m_sightBone null, which makes UpdateSight do nothing.
		int len = m_sightInfo.Length;
		if(len > 0)
		{
			m_sightBone = new Transform[len];
			m_sightNowRot = new Quaternion[len];
			m_nowTarget = new Quaternion[len];
			m_sightRotPlayOverX = new bool[len];
			m_sightRotPlayOverY = new bool[len];
			for(int i = 0; i < m_sightBone.Length;i ++)
			{
				m_sightBone[i] = SearchChild(m_sightInfo[i].m_bone);
				m_sightNowRot[i] = Quaternion.identity;
				m_nowTarget[i] = Quaternion.identity;
				m_sightRotPlayOverX[i] = false;
				m_sightRotPlayOverY[i] = false;
			}
		}
		//視線パラメータをEyeParameterからコピーしてくる.
		CopyEyeParameter();
	}

	/// <summary>
	/// When an EyeParameter component is present, both the head and eye tuning are taken from it;
	/// its offset array must have one entry per sight bone.
	/// </summary>
	private void CopyEyeParameter()
	{
		EyeParameter ep = GetComponent<EyeParameter>();
		if(ep)
		{
			this.m_lookAtMaxRot = ep.LookAtMaxRot;
			this.m_lookAtSpeedRate = ep.LookAtSpeedRate;
			this.m_lookAtOnlyInRange = ep.LookAtOnlyInRange;
			this.m_sightMaxRate = ep.SightMaxRate;
			this.m_sightSpeedRate = ep.SightSpeedRate;
			this.m_sightMaxRot = ep.SightMaxRot;
			this.m_sightRotPlayMin = ep.SightRotPlayMin;
			this.m_sightRotPlayMax = ep.SightRotPlayMax;
			this.m_sightPosOffset = ep.SightPosOffset;
		}
	}

	private void UpdateSight()
	{
		// Each eye's target is built from SightPos and its offset, kept inside the dead zone and
		// limits, then smoothed.
		if(m_sightBone == null) {
			return;
		}

		// A per-frame slerp factor scaled to 30 fps, 0.25 at 30 fps by default.
		float rate = Time.deltaTime * 30.0f * m_sightSpeedRate;

		for(int i = 0, len = m_sightBone.Length; i < len; i ++) {
			Transform bone = m_sightBone[i];
			if(bone != null) {
				// Eyes follow only when sight is on and the head targeted this frame.
				bool targetting = SightEnable && this.m_lookAtPrevTargetting;
				Quaternion nowRot = bone.localRotation;
				Quaternion lookRot = nowRot;
				if(m_sightPos != null) {
					Vector3 offset = m_sightPosOffset[i];
					Vector3 pos = m_sightPos.position;
					pos.y += offset.y;
					Vector3 forward = Vector3.Normalize(pos - bone.parent.position);
					pos += offset.z*forward;
					pos += offset.x*bone.parent.right;
					bone.LookAt(pos);
					lookRot = bone.localRotation;
					bone.localRotation = nowRot;
				}

				if(targetting) {
					Vector3 lookEuler = lookRot.eulerAngles;
					Vector3 nowEuler = nowRot.eulerAngles;

					float pitch = Mathf.DeltaAngle(nowEuler.x, lookEuler.x);
					float pitchAbs = Mathf.Abs(pitch);
					// Hysteresis: a gap below the Min or Max threshold holds the animated angle.
					// With the default pitch thresholds of 0, pitch never holds.
					if(pitchAbs < (m_sightRotPlayOverX[i]?m_sightRotPlayMin.x:m_sightRotPlayMax.x)) {
						lookEuler.x = nowRot.eulerAngles.x;
						m_sightRotPlayOverX[i] = false;
					}
					else {
						if(pitchAbs > m_sightMaxRot.x) {
							pitch = Mathf.Sign(pitch) * m_sightMaxRot.x;
							lookEuler.x = nowEuler.x + pitch;
						}
						m_sightRotPlayOverX[i] = true;
					}

					// Yaw trace with 7 and 15: a gap of 10 holds, 16 starts moving, 10 then keeps
					// moving, and 5 holds again.
					float yaw = Mathf.DeltaAngle(nowEuler.y, lookEuler.y);
					float yawAbs = Mathf.Abs(yaw);
					if(yawAbs < (m_sightRotPlayOverY[i]?m_sightRotPlayMin.y:m_sightRotPlayMax.y)) {
						lookEuler.y = nowRot.eulerAngles.y;
						m_sightRotPlayOverY[i] = false;
					}
					else {
						// A yaw gap beyond m_sightMaxRot.y (18 by default) is clipped to that
						// limit on the same side.
						if(yawAbs > m_sightMaxRot.y) {
							yaw = Mathf.Sign(yaw) * m_sightMaxRot.y;
							lookEuler.y = nowEuler.y + yaw;
						}
						m_sightRotPlayOverY[i] = true;
					}

					lookRot = Quaternion.Euler(lookEuler);
				}
				else {
					lookRot = nowRot;
				}
				// SightMaxRate first blends from the animated angle to the aimed one.
				lookRot = Quaternion.Slerp(nowRot,lookRot,m_sightMaxRate);
				// Smoothing starts from last frame's output, not the animated pose, and the result
				// is set as the absolute local rotation.
				lookRot = Quaternion.Slerp(m_nowTarget[i],lookRot,rate);
				m_nowTarget[i] = lookRot;
				bone.localRotation = lookRot;
			}
		}
	}

	//顔をあらかじめ定義されたパターンでアニメーションさせる.
	public bool PlayFaceAnime(FaceType _faceType)
	{
		string faceAnimePresetName = ((int)_faceType).ToString();
		return PlayMaterialAnimePreset(faceAnimePresetName);
	}

	/// <summary>
	/// True means only that a preset component was found and asked to play.
	/// </summary>
	public bool PlayMaterialAnimePreset(string _preset_name)
	{
		MaterialAnimePlayerPreset fap = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(fap != null)
		{
			fap.PlayPreset(_preset_name, false);
			return true;
		}
		return false;
	}

	public void ResetMaterialAnime()
	{
		MaterialAnimePlayerPreset fap = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(fap != null)
		{
			fap.Reset();
		}
	}

	public virtual void RebuildMaterialAnimePreset()
	{
		MaterialAnimePlayerPreset fap = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(fap != null)
		{
			fap.Rebuild();
		}
	}

	public void PlayMaterialAnime(string _mot_name, MaterialAnimePlayer.PlayerType _type)
	{
		MaterialAnimePlayerPreset fap = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(fap != null)
		{
			fap.PlayMaterialAnime(_mot_name, _type, false);
		}
	}

	/// <summary>
	/// A name starting 'e' gives its first five characters plus "000_p510", so "e1234x" gives
	/// "e1234000_p510"; a name starting "wg" gives a fixed name, and any other name gives an empty
	/// string.
	/// </summary>
	public static string GetCharaExtMotName(string _model_name)
	{
		string _ret = string.Empty;
		if(_model_name[0] == 'e')
		{
			_ret = _model_name.Substring(0,5) + "000_p510";
		}
		else if(_model_name[0] == 'w' && _model_name[1] == 'g')
		{
			_ret = "wg001000_p580";
		}
		return _ret;
	}
}
