/*
 * Moves a menu-map player marker along a path of points, one hop per segment. When
 * DebugParam.MapShowPlayer is set, it shows a built copy of the player character in place of the
 * marker. Move stores the path and per-segment durations. Each Update advances m_jump_time, steps
 * through segments, and sets position, hop offset, tilt, facing and shadow offset from JumpRate.
 * The character copy is rebuilt by CoroutineUpdatePlayer whenever the main character's edit count
 * changes, and UpdatePlayerAnime picks stand, idle, move or ride clips from the moving state;
 * AttachRideChara loads a mount asynchronously.
 */
using System;
using System.Collections;
using Common;
using UnityEngine;

public class MenuMovePlayer : MonoBehaviour
{
	public float MoveRotaionLerp
	{
		get
		{
			return this.m_MoveRotationLerp;
		}
		set
		{
			this.m_MoveRotationLerp = value;
		}
	}

	public string PlayerMoveAnime
	{
		get
		{
			return this.m_playerMoveAnime;
		}
		set
		{
			this.m_playerMoveAnime = value;
		}
	}

	public string PlayerStandAnime
	{
		get
		{
			return this.m_playerStandAnime;
		}
		set
		{
			this.m_playerStandAnime = value;
		}
	}

	public GameObject PlayerAnime
	{
		get
		{
			return this.m_playerAnime;
		}
		set
		{
			this.m_playerAnime = value;
		}
	}

	public float PlayerMoveTime
	{
		get
		{
			return this.m_playerMoveTime;
		}
		set
		{
			this.m_playerMoveTime = value;
		}
	}

	public MenuMovePlayer.MoveType PlayerMoveType
	{
		get
		{
			return this.m_playerMoveType;
		}
		set
		{
			this.m_playerMoveType = value;
		}
	}

	public float PlayerMoveSpeed
	{
		get
		{
			return this.m_playerMoveSpeed;
		}
		set
		{
			this.m_playerMoveSpeed = value;
		}
	}

	public uint PlayerIndex
	{
		get
		{
			return this.m_playerIndex;
		}
		set
		{
			this.m_playerIndex = value;
		}
	}

	public bool IsUseIdleMotion
	{
		get
		{
			return this.m_isUseIdleMotion;
		}
		set
		{
			this.m_isUseIdleMotion = value;
		}
	}

	public MenuCommonObject ShadowOffset
	{
		get
		{
			return this.m_ShadowObject;
		}
	}

	public string MoveAnime
	{
		get
		{
			return this.m_playerMoveAnime;
		}
		set
		{
			this.m_playerMoveAnime = value;
		}
	}

	public string StandAnime
	{
		get
		{
			return this.m_playerStandAnime;
		}
	}

	public string IdleAnime
	{
		get
		{
			return this.m_playerIdleAnime;
		}
	}

	public bool IsPlayerBuilding
	{
		get
		{
			return this.m_isPlayerBuilding;
		}
	}

	public bool IsPlayerAnimeLoad
	{
		get
		{
			return this.m_is_player_load_anim;
		}
	}

	public bool IsEnableAnimeUpdate
	{
		get
		{
			return this.m_is_enable_anime_update;
		}
		set
		{
			this.m_is_enable_anime_update = value;
		}
	}

	public bool IsUseMotionPosition
	{
		get
		{
			return this.m_isUseMotionPosition;
		}
		set
		{
			this.m_isUseMotionPosition = value;
		}
	}

	public float DefaultSpeedRate
	{
		get
		{
			// Scales the configured base speed by a tenth, so a base speed of 18 gives a rate of
			// 1.8. Awake, ride attach and ride removal reset m_speed_rate to this value.
			return GameDataManager.OutSideParam.fld_player_base_speed * 0.1f;
		}
	}

	public float SpeedRate
	{
		get
		{
			return this.m_speed_rate;
		}
		set
		{
			this.m_speed_rate = value;
		}
	}

	public int StepCount
	{
		get
		{
			return this.m_move_step_num;
		}
	}

	public int StepMax
	{
		get
		{
			return this.m_move_step_max;
		}
	}

	/// <summary>
	/// Length of the current step in seconds. With the character shown, it prefers the per-step
	/// time Move computed, then for Jump type the move clip's length split evenly over the steps,
	/// then m_playerMoveTime over m_speed_rate. With the marker shown, it is the little or big jump
	/// time over m_speed_rate, e.g. 0.23 / 1.8 ≈ 0.128 s.
	/// </summary>
	public float JumpTime
	{
		get
		{
			if (DebugParam.MapShowPlayer)
			{
				if (this.m_move_times != null && this.m_move_step_num < this.m_move_times.Length)
				{
					return this.m_move_times[this.m_move_step_num];
				}
				if (this.m_playerMoveType == MenuMovePlayer.MoveType.Jump)
				{
					AnimationState animationState = this.m_playerObject.animation[this.m_playerMoveAnime];
					if (animationState != null)
					{
						return animationState.length / this.m_move_step_max;
					}
				}
				return this.m_playerMoveTime / this.m_speed_rate;
			}
			else
			{
				if (this.IsLittleJump)
				{
					return this.m_JumpTime / this.m_speed_rate;
				}
				return this.m_BigJumpTime / this.m_speed_rate;
			}
		}
	}

	/// <summary>
	/// Fraction of the current step done, 0 at take-off and 1 at landing. Update uses it to
	/// interpolate position, hop height and tilt.
	/// </summary>
	public float JumpRate
	{
		get
		{
			return this.m_jump_time / this.JumpTime;
		}
	}

	public bool IsJumpStart
	{
		get
		{
			return this.JumpRate <= 0.0001f;
		}
	}

	/// <summary>
	/// Every step but the last is a little jump, and so is the last one when big jumps are off.
	/// With m_move_step_max 3, steps 0 and 1 are little, and step 2 is big if m_is_use_big_jump is
	/// set.
	/// </summary>
	public bool IsLittleJump
	{
		get
		{
			return this.m_move_step_num + 1 < this.m_move_step_max || !this.m_is_use_big_jump;
		}
	}

	public float JumpHeight
	{
		get
		{
			if (this.IsLittleJump)
			{
				return this.m_JumpHeight;
			}
			return this.m_BigJumpHeight;
		}
	}

	public float JumpRotation
	{
		get
		{
			if (this.IsLittleJump)
			{
				return this.m_JumpRotation;
			}
			return this.m_JumpRotation;
		}
	}

	public float JumpPow
	{
		get
		{
			if (this.IsLittleJump)
			{
				return this.m_JumpPow;
			}
			return this.m_BigJumpPow;
		}
	}

	public float JumpStepWaitTime
	{
		get
		{
			if (this.IsLittleJump)
			{
				return this.m_JumpStepWaitTime;
			}
			return this.m_BigStepWaitTime;
		}
	}

	public Vector3 Position
	{
		get
		{
			return this.m_commmon_object.Position;
		}
		set
		{
			this.m_commmon_object.Position = value;
		}
	}

	public Transform TransformGbl
	{
		get
		{
			if (this.m_playerObject != null)
			{
				return this.m_playerObject.transform.FindChild("c_gbl");
			}
			return null;
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return this.m_ModelObject.OffsetRotation;
		}
		set
		{
			this.m_ModelObject.OffsetRotation = value;
		}
	}

	public float RotationLerp
	{
		get
		{
			return this.m_MoveRotationLerp;
		}
	}

	public float RotationCenterTime
	{
		get
		{
			return this.m_RotationCenterTime;
		}
	}

	public bool IsMoving
	{
		get
		{
			return this.m_is_moving;
		}
	}

	public Action BuildEndFunc { get; set; }

	public GDSRideConfig.RideType RideObjectType
	{
		get
		{
			return this.m_ride_object_type;
		}
	}

	private void Awake()
	{
		this.m_commmon_object = base.gameObject.GetComponent<MenuCommonObject>();
		if (base.name == "Dummy")
		{
			print(string.Concat(new object[]
			{
				this.m_MoveLength,
				", ",
				this.m_BigJumpRotation,
				", ",
				this.m_BigMoveRate,
				", ",
				this.m_move_step_rate,
				", ",
				this.m_big_step_rate,
				", ",
				this.m_isUseRideMotion
			}));
		}
		// Replaces the field default of 1.8 with the configured base rate.
		this.SpeedRate = this.DefaultSpeedRate;
	}

	private void OnEnable()
	{
		// Clearing m_updatingPlayer lets Update start a new rebuild after re-enabling, since a
		// rebuild coroutine stopped by deactivation would otherwise leave it set. The stand clip
		// is then snapped in with no fade.
		this.m_updatingPlayer = false;
		if (base.GetComponentInChildren<Animation>() != null)
		{
			base.GetComponentInChildren<Animation>().CrossFade(this.StandAnime, 0f);
		}
	}

	public void UpdatePlayerChara()
	{
		// m_updatingPlayer keeps Update from starting a second rebuild while this one runs.
		this.m_updatingPlayer = true;
		this.m_isPlayerBuilding = true;
		base.StartCoroutine(this.CoroutineUpdatePlayer());
	}

	/// <summary>
	/// Rebuilds the displayed character as a clone of the main character and waits for its loading
	/// and motion before showing it.
	/// </summary>
	private IEnumerator CoroutineUpdatePlayer()
	{
		GameObject addAnime = null;
		// Keeps the current copy's loaded motion clip, so the new copy can reuse it instead of
		// loading motion again.
		if (this.m_playerObject != null)
		{
			EditChara editChara = this.m_playerObject.GetComponent<EditChara>();
			if (editChara != null)
			{
				string charaMotionName = CharaManager.GetCharaMotionName(editChara, 0U);
				int animeIdx = editChara.SearchResAnimeIndex(charaMotionName);
				if (animeIdx >= 0)
				{
					addAnime = editChara.ResAnimeAry[animeIdx];
				}
			}
			UnityEngine.Object.Destroy(this.m_playerObject);
			this.m_playerObject = null;
		}
		EditChara copyChara = CharaMakeUtility.GetMainChara(0U, null);
		// Waits until the main character has finished loading before cloning it.
		while (copyChara.IsDrawWaitLoading)
		{
			yield return null;
		}
		copyChara.gameObject.SetActive(true);
		copyChara.ChangeEnableShadow(true);
		copyChara.UpdateMeshMask();
		Debug.Log("Edit Count Save!!!");
		// After a resume the edit count is not saved, so if it differs, Update rebuilds once more
		// after this build clears m_isResumeFlg.
		if (!this.m_isResumeFlg)
		{
			Debug.Log("Edit Count Save!!!");
			this.m_playerEditCount = copyChara.EditCount;
		}
		// The clone, not the main character, becomes the displayed model; effect animations are
		// stripped from it.
		EditChara chara = UnityEngine.Object.Instantiate(copyChara) as EditChara;
		EffectAnimation[] effAnime = chara.GetComponentsInChildren<EffectAnimation>();
		if (effAnime != null && effAnime.Length > 0)
		{
			int i = 0;
			while (i < effAnime.Length)
			{
				UnityEngine.Object.Destroy(effAnime[i].gameObject);
				i++;
			}
		}
		chara.gameObject.SendMessage("OnCreatedSkeleton", SendMessageOptions.DontRequireReceiver);
		chara.transform.parent = this.m_ModelObject.transform;
		// The source's shadow is switched back off, and the clone gets a circle shadow.
		copyChara.ChangeEnableShadow(false);
		CharaManager.SetupCircleShadow(chara);
		chara.skeletonType = copyChara.skeletonType;
		chara.wepCategory = copyChara.wepCategory;
		chara.isHaveShield = copyChara.isHaveShield;
		CharaParts[] charaPartsList = chara.GetComponentsInChildren<CharaParts>();
		foreach (CharaParts charaParts in charaPartsList)
		{
			charaParts.isUpdateColor = false;
		}
		// bLoadEnd is set either by the motion-load callback or at once when the old clip is
		// reused; the loop below waits for it.
		bool bLoadEnd = false;
		if (addAnime == null)
		{
			CharaManager.LoadCharaMotion(chara, 0U, false, delegate(GameObject motObj, bool ret)
			{
				if (!this.m_isResumeFlg)
				{
					this.m_is_player_load_anim = true;
				}
				bLoadEnd = true;
			});
		}
		else
		{
			chara.AddAnimation(addAnime);
			bLoadEnd = true;
		}
		while (!bLoadEnd)
		{
			yield return null;
		}
		if (this.m_playerMoveType != MenuMovePlayer.MoveType.Jump)
		{
			chara.ChangeSilhouetteShader(true, 0.4f, 0.003f);
		}
		CharaManager.ChangeWeaponAttach(chara, false);
		this.m_playerObject = chara.gameObject;
		this.m_playerObject.transform.parent = this.m_ModelObject.transform;
		// The copy and every child take the model object's layer; weapons follow once they finish
		// loading.
		int targetLayer = this.m_ModelObject.gameObject.layer;
		this.m_playerObject.layer = targetLayer;
		Transform[] transforms = this.m_playerObject.GetComponentsInChildren<Transform>();
		foreach (Transform transform in transforms)
		{
			transform.gameObject.layer = targetLayer;
		}
		if (chara.wepObj != null)
		{
			this.ChangeWeaponLayerCoroutine(chara.wepObj, targetLayer);
		}
		if (chara.wepObj2 != null)
		{
			this.ChangeWeaponLayerCoroutine(chara.wepObj2, targetLayer);
		}
		// The copy takes the placeholder child's local pose. Its scale is set only when animation
		// updates are enabled.
		this.m_playerObject.transform.localPosition = this.m_modelChildObject.transform.localPosition;
		this.m_playerObject.transform.localRotation = this.m_modelChildObject.transform.localRotation;
		if (this.IsEnableAnimeUpdate)
		{
			this.m_playerObject.transform.localScale = new Vector3(this.m_playerScale, this.m_playerScale, this.m_playerScale);
		}
		// The source is hidden again, and the copy is shown only if MapShowPlayer was on.
		copyChara.gameObject.SetActive(false);
		this.m_playerObject.animation.Play(this.m_playerStandAnime);
		this.m_playerObject.SetActive(this.m_is_show_player);
		this.m_updatingPlayer = false;
		this.m_isPlayerBuilding = false;
		this.m_isResumeFlg = false;
		// BuildEndFunc runs once per finished build, after the flags are cleared.
		if (this.BuildEndFunc != null)
		{
			this.BuildEndFunc();
		}
		yield return null;
		yield break;
	}

	/// <summary>
	/// Synchronous variant that adopts the given character itself rather than a clone. It resets
	/// the character's local pose to the model origin and sets weapon layers without waiting for
	/// weapon effects.
	/// </summary>
	public void UpdatePlayerChara(EditChara _player_char)
	{
		if (this.m_playerObject != null)
		{
			UnityEngine.Object.Destroy(this.m_playerObject);
			this.m_playerObject = null;
		}
		_player_char.gameObject.SetActive(true);
		_player_char.ChangeEnableShadow(false);
		_player_char.UpdateMeshMask();
		this.m_playerEditCount = _player_char.EditCount;
		_player_char.transform.parent = this.m_ModelObject.transform;
		_player_char.ChangeSilhouetteShader(true, 0.4f, 0.003f);
		this.m_playerObject = _player_char.gameObject;
		this.m_playerObject.transform.parent = this.m_ModelObject.transform;
		int layer = this.m_ModelObject.gameObject.layer;
		this.m_playerObject.layer = layer;
		Transform[] transforms = this.m_playerObject.GetComponentsInChildren<Transform>();
		foreach (Transform transform in transforms)
		{
			transform.gameObject.layer = layer;
		}
		CharaManager.ChangeWeaponAttach(_player_char, false);
		if (_player_char.wepObj != null)
		{
			this.ChangeWeponLayer(_player_char.wepObj, layer);
		}
		if (_player_char.wepObj2 != null)
		{
			this.ChangeWeponLayer(_player_char.wepObj2, layer);
		}
		this.m_playerObject.transform.localPosition = Vector3.zero;
		this.m_playerObject.transform.localRotation = Quaternion.identity;
		this.m_playerObject.transform.localScale = new Vector3(this.m_playerScale, this.m_playerScale, this.m_playerScale);
		_player_char.gameObject.SetActive(false);
		this.m_playerObject.animation.Play(this.m_playerStandAnime);
		this.m_playerObject.SetActive(this.m_is_show_player);
	}

	/// <summary>
	/// Sets a weapon and all its children to a layer, deferring to the loader's load-end callback
	/// while it is still loading. Without a loader, nothing changes.
	/// </summary>
	private void ChangeWeponLayer(GameObject _wep, int _layer)
	{
		if (_wep == null)
		{
			return;
		}
		CharaLoader loader = CharaLoader.GetLoader(_wep);
		if (loader == null)
		{
			return;
		}
		if (loader.LoadingCount > 0)
		{
			loader.AddFuncLoadEnd(delegate(GameObject _obj, bool _ret)
			{
				if (_ret)
				{
					_obj.SetActive(true);
					_obj.layer = _layer;
					Transform[] transforms = _obj.GetComponentsInChildren<Transform>();
					foreach (Transform transform in transforms)
					{
						transform.gameObject.layer = _layer;
					}
				}
			});
		}
		else
		{
			_wep.SetActive(true);
			_wep.layer = _layer;
			Transform[] transforms = _wep.GetComponentsInChildren<Transform>();
			foreach (Transform transform in transforms)
			{
				transform.gameObject.layer = _layer;
			}
		}
	}

	/// <summary>
	/// Works like ChangeWeponLayer but runs CoroutineChangeLayer, which also waits for the weapon's
	/// effect to load.
	/// </summary>
	private void ChangeWeaponLayerCoroutine(GameObject _wep, int _layer)
	{
		if (_wep == null)
		{
			return;
		}
		CharaLoader loader = CharaLoader.GetLoader(_wep);
		if (loader == null)
		{
			return;
		}
		if (loader.LoadingCount > 0)
		{
			loader.AddFuncLoadEnd(delegate(GameObject _obj, bool _ret)
			{
				if (_ret)
				{
					base.StartCoroutine(this.CoroutineChangeLayer(_obj, _layer));
				}
			});
		}
		else
		{
			base.StartCoroutine(this.CoroutineChangeLayer(_wep, _layer));
		}
	}

	private IEnumerator CoroutineChangeLayer(GameObject _obj, int _layer)
	{
		_obj.SetActive(true);
		EffectAttach effAttach = _obj.GetComponentInChildren<EffectAttach>();
		if (effAttach != null)
		{
			// The loop also ends if the effect is destroyed, and the null check after it stops
			// work on a weapon destroyed in the meantime.
			while (effAttach && !effAttach.IsLoaded())
			{
				yield return null;
			}
		}
		if (_obj == null)
		{
			yield break;
		}
		_obj.layer = _layer;
		Transform[] transforms = _obj.GetComponentsInChildren<Transform>();
		foreach (Transform trans in transforms)
		{
			trans.gameObject.layer = _layer;
		}
		yield break;
	}

	/// <summary>
	/// Picks and cross-fades the character's clip from the moving state and drives the mount's
	/// clips. Update calls it every frame, and it does nothing when animation updates are disabled.
	/// </summary>
	public void UpdatePlayerAnime()
	{
		if (!this.m_is_enable_anime_update)
		{
			return;
		}
		if (this.m_playerObject != null)
		{
			Animation animation = this.m_playerObject.animation;
			string animeName = (!this.m_is_moving) ? this.m_playerStandAnime : this.m_playerMoveAnime;
			// While standing with idle enabled, once the stand clip has run m_playerChangeIdleTime
			// seconds (10 by default), it fades to idle. When idle reaches its end, it fades back
			// to stand.
			if (!this.m_is_moving && this.m_isUseIdleMotion)
			{
				AnimationState standState = animation[this.m_playerStandAnime];
				AnimationState idleState = animation[this.m_playerIdleAnime];
				if (standState != null && idleState != null)
				{
					if (!animation.IsPlaying(this.m_playerIdleAnime))
					{
						if (standState.time >= this.m_playerChangeIdleTime)
						{
							animation.CrossFade(this.m_playerIdleAnime, 0.2f);
						}
					}
					else if (idleState.time >= idleState.length)
					{
						animation.CrossFade(this.m_playerStandAnime, 0.2f);
					}
				}
			}
			// Standing returns here unless an event, big jump or move cut is active, so a plain
			// stand is left to the idle logic above.
			if (animeName == this.m_playerStandAnime)
			{
				if (!this.m_is_event && !this.m_is_use_big_jump && !this.m_is_move_cut)
				{
					return;
				}
			}
			if (!animation.IsPlaying(animeName))
			{
				// When standing, this is skipped while idle plays, so the idle clip is not cut
				// off.
				if (this.m_is_moving || !animation.IsPlaying(this.m_playerIdleAnime))
				{
					if (animation != null)
					{
						animation.CrossFade(animeName, 0.2f);
					}
				}
			}
			if (animeName == this.m_playerMoveAnime)
			{
				AnimationState moveState = this.m_playerObject.animation[this.m_playerMoveAnime];
				if (moveState != null)
				{
					// The move clip's playback speed follows m_playerMoveSpeed on each call.
					moveState.speed = this.m_playerMoveSpeed;
				}
			}
			// While a mount is attached and loaded, the rider is forced onto rid100 on every call,
			// and the mount plays std100 or run100.
			if (this.m_rideObject != null && !this.m_IsLoadAttachRideChara)
			{
				animation.Stop();
				animation.Play("rid100");
				Animation rideAnimation = this.m_rideObject.animation;
				if (rideAnimation != null)
				{
					if (!this.m_is_moving)
					{
						rideAnimation.CrossFade("std100", 0.2f);
					}
					if (!rideAnimation.IsPlaying("run100"))
					{
						if (this.m_is_moving || !rideAnimation.IsPlaying("std100"))
						{
							rideAnimation.CrossFade("run100", 0.2f);
						}
					}
				}
			}
			else if (this.m_rideObject == null && animation.IsPlaying("rid100"))
			{
				// The mount is gone but the rider is still in ride pose, so this resets the
				// rider's position, this object's scale and speed rate, and returns to standing.
				this.m_playerObject.transform.localPosition = Vector3.zero;
				base.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
				this.m_speed_rate = this.DefaultSpeedRate;
				this.m_playerObject.animation.Stop();
				this.m_playerObject.animation.Play(this.m_playerStandAnime);
			}
		}
	}

	private void Start()
	{
		// The model object's first child is the placeholder shown while the character copy is
		// hidden.
		this.m_modelChildObject = this.m_ModelObject.transform.GetChild(0).gameObject;
		// Only player index 0 builds and tracks the main character.
		if (this.m_playerIndex <= 0U)
		{
			this.UpdatePlayerChara();
		}
		if (DebugParam.MapShowPlayer)
		{
			this.m_modelChildObject.SetActive(false);
			if (this.m_playerObject != null)
			{
				this.m_playerObject.SetActive(true);
			}
			this.m_is_show_player = true;
		}
		else if (this.m_playerObject != null)
		{
			this.m_playerObject.SetActive(false);
		}
	}

	private void Update()
	{
		// Advances coroutines started by PlayRotationCenter.
		this.m_coroutiner.MoveNext();
		if (this.m_playerIndex <= 0U)
		{
			// Polls the main character's edit count and rebuilds the copy when it changes.
			uint editCount = CharaManager.GetMainChara(this.m_playerIndex).EditCount;
			if (editCount != this.m_playerEditCount)
			{
				if (!this.m_updatingPlayer)
				{
					this.UpdatePlayerChara();
				}
			}
		}
		// Keeps placeholder and copy visibility in step with DebugParam.MapShowPlayer whenever it
		// toggles.
		if (this.m_is_show_player != DebugParam.MapShowPlayer)
		{
			if (this.m_modelChildObject != null)
			{
				this.m_modelChildObject.SetActive(!DebugParam.MapShowPlayer);
			}
			if (this.m_playerObject != null)
			{
				this.m_playerObject.SetActive(DebugParam.MapShowPlayer);
			}
			this.m_is_show_player = DebugParam.MapShowPlayer;
		}
		if (!this.m_is_moving)
		{
			this.UpdatePlayerAnime();
		}
		else
		{
			float frameTime = Time.deltaTime * 1f;
			// Step waits and jump sounds apply only to the marker; with the character shown, the
			// wait is cleared.
			if (!this.m_is_show_player)
			{
				if (this.m_step_wait > 0f)
				{
					// During the pause after a landing, the whole update is skipped, position
					// included.
					this.m_step_wait = Mathf.Max(this.m_step_wait - frameTime, 0f);
					return;
				}
				// Plays the step sound once per step, when m_SEFastPlayTime or less of the step
				// remains. The big-step sound is used for a final big jump.
				if (!this.m_se_play_flag && this.m_jump_time + this.m_SEFastPlayTime >= this.JumpTime)
				{
					if (this.m_move_step_num + 1 >= this.m_move_step_max && this.m_is_use_big_jump)
					{
						if (this.m_BigStepSE != null)
						{
							AudioSource.PlayClipAtPoint(this.m_BigStepSE, Vector3.zero);
						}
					}
					else if (this.m_JumpSE != null)
					{
						AudioSource.PlayClipAtPoint(this.m_JumpSE, Vector3.zero);
					}
					this.m_se_play_flag = true;
				}
			}
			else
			{
				this.m_step_wait = 0f;
			}
			// Walk advances by frame time. Jump derives step time from the move clip's time minus
			// the durations of earlier steps, so position follows the animation.
			if (this.m_playerMoveType == MenuMovePlayer.MoveType.Walk)
			{
				this.m_jump_time += frameTime;
			}
			else
			{
				AnimationState moveState = this.m_playerObject.animation[this.m_playerMoveAnime];
				if (moveState != null)
				{
					float prevStepsTime = 0f;
					for (int i = 0; i < this.m_move_step_num; i++)
					{
						prevStepsTime += this.m_move_times[i];
					}
					this.m_jump_time = moveState.time - prevStepsTime;
					if (this.m_jump_time < 0f)
					{
						print(this.m_jump_time);
					}
				}
			}
			// Consumes whole steps: each time m_jump_time reaches the step length, the remainder
			// carries into the next step. With a length of 0.2 and m_jump_time of 0.25, the step
			// advances and 0.05 carries over.
			while (this.m_is_moving)
			{
				if (this.m_jump_time < this.JumpTime)
				{
					break;
				}
				this.m_jump_time -= this.JumpTime;
				this.m_se_play_flag = false;
				this.m_move_step_num = Mathf.Min(this.m_move_step_num + 1, this.m_move_step_max);
				// At the end, the step is clamped to the last segment and m_jump_time is set to
				// its full length. This makes JumpRate 1, so the marker lands exactly on the final
				// point.
				if (this.m_move_step_num >= this.m_move_step_max)
				{
					this.m_move_step_num = this.m_move_step_max - 1;
					this.m_jump_time = this.JumpTime;
					this.m_is_moving = false;
					this.UpdatePlayerAnime();
					break;
				}
				// Pause before the next hop; only the marker path counts it down.
				this.m_step_wait = this.JumpStepWaitTime;
				if (this.m_jump_time >= this.JumpTime)
				{
					print("DoubleStep");
				}
			}
			float hopHeight = Common.Math.LerpParPow(0f, this.JumpHeight, this.JumpRate, this.JumpPow);
			float tilt = Common.Math.LerpParPow(0f, this.JumpRotation, this.JumpRate, this.JumpPow);
			if (DebugParam.MapShowPlayer)
			{
				hopHeight = 0f;
				tilt = 0f;
			}
			// m_move_step_num stays at most m_move_step_max - 1, so index + 1 is always within
			// m_points.
			Vector3 pos = Vector3.Lerp(this.m_points[this.m_move_step_num], this.m_points[this.m_move_step_num + 1], this.JumpRate);
			// Only x and y of the step direction are used, and a zero move faces down the y axis.
			Vector2 dir = pos - this.m_commmon_object.Position;
			if (Vector2.Distance(dir, Vector2.zero) < float.Epsilon)
			{
				dir = -Vector2.up;
			}
			Vector2 normalized = dir.normalized;
			float curRotY = this.m_ModelObject.OffsetRotation.eulerAngles.y;
			// Converts the 2D movement direction into a Y rotation in degrees; Mathf.Rad2Deg is degrees
			// per radian.
			float targetRotY = Mathf.Atan2(normalized.y, -normalized.x) * Mathf.Rad2Deg + 90f;
			// Turns the yaw a fixed fraction, m_MoveRotationLerp, toward the target each frame.
			// Moving along +x gives atan2(0, -1) = 180, plus 90, so 270 degrees.
			float newRotY = Mathf.LerpAngle(curRotY, targetRotY, this.m_MoveRotationLerp);
			Quaternion offsetRotation = Quaternion.Euler(0f, newRotY, 0f);
			this.m_commmon_object.Position = pos;
			// Hop height goes into the offset so that Position stays on the path; tilt is a Z
			// rotation of the common object.
			this.m_commmon_object.OffsetPosition = new Vector3(0f, hopHeight, 0f);
			this.m_commmon_object.OffsetRotation = Quaternion.Euler(new Vector3(0f, 0f, tilt));
			if (this.m_ShadowObject != null)
			{
				Vector3 shadowOffset = Vector3.zero;
				// The shadow gets the negated hop height divided by this object's Y scale.
				shadowOffset.y = -hopHeight / base.gameObject.transform.localScale.y;
				this.m_ShadowObject.OffsetPosition = shadowOffset;
			}
			this.m_ModelObject.OffsetRotation = offsetRotation;
			this.UpdatePlayerAnime();
		}
	}

	private void LateUpdate()
	{
		// Runs after animation is applied, so the rider is pinned to the mount's c_ride transform
		// each frame.
		if (this.m_playerObject != null && this.m_rideObject != null && this.m_rideTrans != null)
		{
			this.m_playerObject.transform.position = this.m_rideTrans.position;
		}
		if (this.m_playerMoveType != MenuMovePlayer.MoveType.Jump)
		{
			return;
		}
		// For Jump type, unless motion position is wanted, c_gbl's local offset from the animation
		// is zeroed so that only the path moves the model.
		if (!this.m_isUseMotionPosition)
		{
			if (this.m_playerObject != null)
			{
				Transform transform = this.m_playerObject.transform.FindChild("c_gbl");
				if (transform != null)
				{
					transform.localPosition = Vector3.zero;
				}
			}
		}
	}

	private void OnApplicationPause(bool _pause)
	{
		Debug.Log("Resume Menu Move Player!!");
		// Only a resume sets the flag; CoroutineUpdatePlayer reads and clears it.
		if (!_pause)
		{
			Debug.Log("Resume Menu Move Player!!");
			this.m_isResumeFlg = true;
		}
	}

	public void Move(Vector3[] _points, bool _is_use_big_jump, bool _is_event)
	{
		// Fewer than two points give no segment, so the call does nothing.
		if (_points == null || _points.Length < 2)
		{
			return;
		}
		this.m_points = _points;
		this.m_jump_time = 0f;
		this.m_is_moving = true;
		this.m_se_play_flag = false;
		this.m_is_move_cut = false;
		this.m_is_use_big_jump = _is_use_big_jump;
		this.m_is_event = _is_event;
		this.m_move_step_num = 0;
		this.m_move_step_max = _points.Length - 1;
		this.m_step_wait = 0f;
		// Cleared before totalTime is computed, so JumpTime does not read the previous path's
		// times.
		this.m_move_times = null;
		float totalLength = 0f;
		for (int i = 0; i < _points.Length - 1; i++)
		{
			totalLength += Vector3.Distance(_points[i], _points[i + 1]);
		}
		// Splits the total time over segments by length. With JumpTime 0.5 and three points whose
		// segments are 10 and 30 long, the total is 1.0 s, split into 0.25 and 0.75.
		float totalTime = this.JumpTime * (_points.Length - 1);
		float[] moveTimes = new float[_points.Length - 1];
		for (int j = 0; j < moveTimes.Length; j++)
		{
			float stepLength = Vector3.Distance(_points[j], _points[j + 1]);
			moveTimes[j] = totalTime * (stepLength / totalLength);
		}
		this.m_move_times = moveTimes;
	}

	public bool IsMoveCut
	{
		get
		{
			return this.m_is_move_cut;
		}
		set
		{
			this.m_is_move_cut = value;
		}
	}

	/// <summary>
	/// Restarts the move clip, and the mount's run clip, from the beginning.
	/// </summary>
	public void ReStartAnimation()
	{
		this.m_playerObject.animation.Stop();
		this.m_playerObject.animation.Play(this.m_playerMoveAnime);
		if (this.m_rideObject != null)
		{
			Animation animation = this.m_rideObject.animation;
			animation.Stop();
			animation.Play("run100");
		}
	}

	public void PlayRotationCenter()
	{
		this.m_coroutiner.StartChild(this.RotationCenter(), null);
	}

	/// <summary>
	/// Eases yaw back to zero over RotationCenterTime. Each frame lerps from the current yaw by the
	/// elapsed fraction, ending at identity.
	/// </summary>
	private IEnumerator RotationCenter()
	{
		float time = 0f;
		while (time < this.RotationCenterTime)
		{
			time = Mathf.Min(time + Time.deltaTime, this.RotationCenterTime);
			float start = this.Rotation.eulerAngles.y;
			this.Rotation = Quaternion.Euler(0f, Mathf.LerpAngle(start, 0f, time / this.RotationCenterTime), 0f);
			yield return null;
		}
		this.Rotation = Quaternion.identity;
		yield break;
	}

	public bool IsLoadAttachRideChara
	{
		get
		{
			return this.m_IsLoadAttachRideChara;
		}
	}

	/// <summary>
	/// Loads the mount named by the ride data. The flag blocks repeat calls, detach and ride
	/// animation until a callback clears it on any outcome. The mount goes under the model at 0.4
	/// scale, this object takes the ride type's field scale, and speed becomes the default times
	/// the ride's rate.
	/// </summary>
	public void AttachRideChara(uint _item_id, Action<bool> _callBackEnd = null)
	{
		if (this.m_IsLoadAttachRideChara)
		{
			return;
		}
		if (this.m_playerObject == null)
		{
			return;
		}
		GDSRideConfig.RideData rideData = GameDataManager.RideConfig.SearchRideData(_item_id);
		if (rideData == null)
		{
			return;
		}
		this.m_IsLoadAttachRideChara = true;
		string modelName = rideData.GetModelName();
		string mainPath = GameDataManager.CharaData.SearchDataPath(modelName);
		this.m_rideObject = CharaManager.LoadChara(modelName, mainPath, delegate(GameObject rideObj, bool created)
		{
			if (created)
			{
				string modelMotionName = rideData.GetModelMotionName();
				CharaManager.LoadRideCharaMotion(rideObj.GetComponent<GameCharaLogic>(), modelMotionName, false, delegate(GameObject _obj, bool _create)
				{
					if (_create)
					{
						_obj.transform.parent = this.m_ModelObject.transform;
						_obj.transform.localPosition = default(Vector3);
						_obj.transform.localRotation = default(Quaternion);
						_obj.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
						int layer = this.m_ModelObject.gameObject.layer;
						_obj.layer = layer;
						Transform[] transforms = _obj.GetComponentsInChildren<Transform>();
						foreach (Transform transform in transforms)
						{
							transform.gameObject.layer = layer;
							// c_ride is the mount transform that LateUpdate pins the rider to.
							if (transform.name == "c_ride")
							{
								this.m_rideTrans = transform;
							}
						}
						this.m_speed_rate = this.DefaultSpeedRate;
						GDSRideConfig.RideParam rideParam = GameDataManager.RideConfig.SearchRideParam(GDSRideConfig.GetRideType(_item_id), 0U);
						float fieldModeScale = rideParam.FieldModeScale;
						base.transform.localScale = new Vector3(fieldModeScale, fieldModeScale, fieldModeScale);
						this.m_speed_rate *= rideData.SpeedRate;
						_obj.AddComponent<CharaMotEvent>();
						this.m_rideObject = _obj;
						this.m_ride_object_type = GDSRideConfig.GetRideType(_item_id);
						this.m_IsLoadAttachRideChara = false;
					}
					else
					{
						this.m_IsLoadAttachRideChara = false;
					}
				});
			}
			else
			{
				this.m_IsLoadAttachRideChara = false;
			}
		});
		// If LoadChara returns an object right away, it is parented now, before the callbacks run.
		if (this.m_rideObject == null)
		{
			return;
		}
		this.m_rideObject.transform.parent = this.m_ModelObject.transform;
	}

	/// <summary>
	/// Ignored while a mount is loading; otherwise destroys the mount at once and clears the ride
	/// type.
	/// </summary>
	public void DetachRideChara()
	{
		if (this.m_IsLoadAttachRideChara)
		{
			return;
		}
		if (this.m_rideObject)
		{
			UnityEngine.Object.DestroyImmediate(this.m_rideObject);
			this.m_rideObject = null;
		}
		this.m_ride_object_type = GDSRideConfig.RideType.None;
	}

	/// <summary>
	/// Acts only while a mount object exists and a load is in progress. Clearing the flag first
	/// lets detach and attach pass their guards.
	/// </summary>
	public void ReloadRideModel(uint _item_id, Action<bool> _callBackEnd = null)
	{
		if (this.m_rideObject != null && this.m_IsLoadAttachRideChara)
		{
			this.m_IsLoadAttachRideChara = false;
			this.DetachRideChara();
			this.AttachRideChara(_item_id, _callBackEnd);
		}
	}

	[SerializeField]
	private MenuCommonObject m_ShadowObject;

	[SerializeField]
	private MenuCommonObject m_ModelObject;

	[SerializeField]
	private float m_MoveLength = 60f;

	[SerializeField]
	private float m_MoveRotationLerp = 0.2f;

	[SerializeField]
	private float m_JumpHeight = 20f;

	[SerializeField]
	private float m_JumpTime = 0.23f;

	[SerializeField]
	private float m_JumpPow = 1f;

	[SerializeField]
	private float m_JumpStepWaitTime = 0.03f;

	[SerializeField]
	private float m_JumpRotation;

	[SerializeField]
	private float m_BigJumpHeight = 80f;

	[SerializeField]
	private float m_BigJumpTime = 0.4f;

	[SerializeField]
	private float m_BigJumpPow = 2f;

	[SerializeField]
	private float m_BigStepWaitTime = 0.07f;

	[SerializeField]
	private float m_BigJumpRotation;

	[SerializeField]
	private float m_BigMoveRate = 1.5f;

	[SerializeField]
	private AudioClip m_JumpSE;

	[SerializeField]
	private AudioClip m_BigStepSE;

	[SerializeField]
	private float m_SEFastPlayTime = 0.16666667f;

	[SerializeField]
	private float m_RotationCenterTime = 0.05f;

	/// <summary>
	/// Path set by Move; step n interpolates between points n and n + 1.
	/// </summary>
	private Vector3[] m_points;

	/// <summary>
	/// Per-segment durations from Move, proportional to segment length.
	/// </summary>
	private float[] m_move_times;

	private MenuCommonObject m_commmon_object;

	/// <summary>
	/// Seconds into the current step, divided by JumpTime to give JumpRate.
	/// </summary>
	private float m_jump_time;

	private bool m_is_moving;

	private float m_move_step_rate;

	private float m_big_step_rate;

	private int m_move_step_num;

	/// <summary>
	/// Segment count, which is the number of points minus one.
	/// </summary>
	private int m_move_step_max;

	/// <summary>
	/// Remaining pause before the next hop.
	/// </summary>
	private float m_step_wait;

	private bool m_is_use_big_jump = true;

	/// <summary>
	/// Overwritten in Awake by DefaultSpeedRate.
	/// </summary>
	private float m_speed_rate = 1.8f;

	/// <summary>
	/// Set once the current step's sound has played and cleared on each new step.
	/// </summary>
	private bool m_se_play_flag;

	private bool m_is_event;

	/// <summary>
	/// Last applied DebugParam.MapShowPlayer value.
	/// </summary>
	private bool m_is_show_player;

	private bool m_is_move_cut;

	private GameObject m_playerObject;

	private GameObject m_modelChildObject;

	private GameObject m_rideObject;

	private Transform m_rideTrans;

	private Coroutiner m_coroutiner = new Coroutiner();

	private bool m_is_player_load_anim;

	[SerializeField]
	private GameObject m_playerAnime;

	[SerializeField]
	private MenuMovePlayer.MoveType m_playerMoveType;

	[SerializeField]
	private string m_playerMoveAnime = "wlk100";

	[SerializeField]
	private string m_playerStandAnime = "wlk100";

	[SerializeField]
	private string m_playerIdleAnime = "idl100";

	[SerializeField]
	private float m_playerMoveTime = 0.7f;

	[SerializeField]
	private float m_playerMoveSpeed = 1f;

	[SerializeField]
	private float m_playerChangeIdleTime = 10f;

	[SerializeField]
	private float m_playerScale = 0.5f;

	/// <summary>
	/// Main character's edit count at the last build; Update rebuilds when it differs.
	/// </summary>
	private uint m_playerEditCount;

	/// <summary>
	/// 0 means this instance builds and tracks the main character.
	/// </summary>
	private uint m_playerIndex;

	[SerializeField]
	private bool m_isUseIdleMotion;

	[SerializeField]
	private bool m_isUseRideMotion;

	[SerializeField]
	private bool m_isUseMotionPosition;

	private bool m_updatingPlayer;

	private bool m_is_enable_anime_update = true;

	private bool m_isPlayerBuilding;

	/// <summary>
	/// Set on application resume. It keeps the next build from saving the edit count or setting the
	/// load flag.
	/// </summary>
	private bool m_isResumeFlg;

	private GDSRideConfig.RideType m_ride_object_type;

	private bool m_IsLoadAttachRideChara;

	/// <summary>
	/// Walk times steps by frame time, while Jump times them by the move clip and per-step times.
	/// Only Jump zeroes c_gbl in LateUpdate, and only non-Jump copies get the silhouette shader.
	/// </summary>
	[Serializable]
	public enum MoveType
	{
		Walk,
		Jump
	}
}
