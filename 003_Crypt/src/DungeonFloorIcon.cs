/*
 * Shows the floor marker for one dungeon course. Setup gets an IconType from the course state and
 * encounter through GetIconType, then shows only the matching door, question, mine or box parent.
 * It also loads a box model or picks a mine sprite, and turns the optional ArrowEffect into an
 * extra button. The On…Press/Click/Drag handlers pass input on to QuesClickEvent, MineClickEvent
 * or DragEvent. Start creates the tween objects that the door, question and mine SyncTransforms
 * follow. Popup and vanish effects run on a Coroutiner that Update steps each frame. ArrowEffect
 * is shown on popup and destroyed on vanish or in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;

public class DungeonFloorIcon : MonoBehaviour
{
	// Door
	[SerializeField]
	GameObject m_DoorParent;
	[SerializeField]
	MenuCommonButton m_DoorButton;
	[SerializeField]
	UISprite m_DoorSprite;
	// Ques
	[SerializeField]
	GameObject m_QuesParent;
	[SerializeField]
	MenuCommonButton m_QuesButton;
	[SerializeField]
	UISprite m_QuesSprite;
	// Mine
	[SerializeField]
	GameObject m_MineParent;
	[SerializeField]
	MenuCommonButton m_MineButton;
	[SerializeField]
	UISprite m_MineSprite;
	// Box
	[SerializeField]
	GameObject m_BoxParent;
	[SerializeField]
	string m_BoxCharaId = "i00100";
	[SerializeField]
	Vector3 m_BoxOffset = new Vector3(0, 0, -1.5f);

	[Serializable]
	public enum IconType
	{
		None = 0,
		Door,
		Ques,
		Box,
		Mine,
	}

	[SerializeField]
	SyncWorldToScreen m_SyncWorld;
	[SerializeField]
	SyncTransform m_SyncTrans;

	[SerializeField]
	SyncTransform m_DoorSyncTramsform;

	[SerializeField]
	SyncTransform m_QuesSyncTramsform;

	[SerializeField]
	SyncTransform m_MineSyncTramsform;

	[SerializeField]
	TweenPosition m_TweenQuesPosition;

	[SerializeField]
	TweenScale m_TweenVanishScale;

	TweenScale m_tween_door_popup;

	TweenScale m_tween_ques_popup;

	[SerializeField]
	TweenPosition m_TweenMineIdlePosition;

	[SerializeField]
	TweenPosition m_TweenMinePopupPosition;

	[SerializeField]
	TweenScale m_TweenMinePopupScale;

	[SerializeField]
	GameObject m_CharaParent;

	[SerializeField]
	UIAtlas m_AtlasDungeonCommon;

	TweenPosition m_tween_mine_idle;

	[Serializable]
	class DoorWaveParam
	{
		public	AnimationCurve alpha_anime;
		public	float          alpha_duration = 0.4f;
		public	float          scale_duration = 0.5f;
		/// <summary>
		/// The door wave grows from the sprite's scale to that scale times this rate. For example,
		/// 1 becomes 1.5.
		/// </summary>
		public	float          scale_rate = 1.5f;
	}
	[SerializeField]
	DoorWaveParam m_door_wave_param = new DoorWaveParam();

	public byte Id { get; set; }
	/// <summary>
	/// SubId starts at -1 until a caller sets it.
	/// </summary>
	int m_sub_id = -1;
	public int SubId { get { return m_sub_id; } set { m_sub_id = value; } }
	public IconType Type { get; private set; }

	public SyncWorldToScreen SyncWorld { get { return m_SyncWorld; } }

	public SyncTransform SyncTrans { get { return m_SyncTrans; } }

	public Action<DungeonFloorIcon> QuesClickEvent { get; set; }

	public Action<DungeonFloorIcon> MineClickEvent { get; set; }

	public Action<MenuCommonButton.DragInfo> DragEvent { get; set; }

	public GameObject ArrowEffect { get; set; }

	/// <summary>
	/// Setup reads this only for the box model, so it has to be assigned before Setup. The box gets
	/// 180 degrees added on Y.
	/// </summary>
	public Vector3 OffsetRot { get; set; }

	public void Setup(DungeonState.Course _course, DungeonEncountType _encount, int _idx)
	{
		Type = GetIconType(_course, _encount, _idx);
		// After this switch, exactly one parent is active, or none when the type is None.
		switch (Type)
		{
		case IconType.None:
			Common.Utility.SetActive(m_DoorParent, false);
			Common.Utility.SetActive(m_QuesParent, false);
			Common.Utility.SetActive(m_MineParent, false);
			Common.Utility.SetActive(m_BoxParent, false);
			break;
		case IconType.Door:
			Common.Utility.SetActive(m_DoorParent, true);
			Common.Utility.SetActive(m_QuesParent, false);
			Common.Utility.SetActive(m_MineParent, false);
			Common.Utility.SetActive(m_BoxParent, false);
			break;
		case IconType.Ques:
			Common.Utility.SetActive(m_DoorParent, false);
			Common.Utility.SetActive(m_QuesParent, true);
			Common.Utility.SetActive(m_MineParent, false);
			Common.Utility.SetActive(m_BoxParent, false);
			break;
		case IconType.Box:
			Common.Utility.SetActive(m_DoorParent, false);
			Common.Utility.SetActive(m_QuesParent, false);
			Common.Utility.SetActive(m_MineParent, false);
			Common.Utility.SetActive(m_BoxParent, true);
			break;
		case IconType.Mine:
			Common.Utility.SetActive(m_DoorParent, false);
			Common.Utility.SetActive(m_QuesParent, false);
			Common.Utility.SetActive(m_MineParent, true);
			Common.Utility.SetActive(m_BoxParent, false);
			break;
		default:
			break;
		}
		if (Type == IconType.Door)
		{
		}
		else if (Type == IconType.Ques)
		{
		}
		else
		{
			if (Type == IconType.Box)
			{
				var chara = CharaManager.LoadChara(m_BoxCharaId, "Model/Item/" + m_BoxCharaId + "/" + m_BoxCharaId + ".prefab", null);
				foreach (Transform item_tr in chara.transform)
				{
					item_tr.localPosition = m_BoxOffset;
					// Each child of the box model is turned 30 degrees about Y.
					item_tr.localRotation = Quaternion.Euler(0, 30, 0);
				}
				chara.transform.parent = this.transform;
				chara.transform.localPosition = Vector3.zero;
				// For example, OffsetRot (0,0,0) gives the box the rotation Euler(0, 180, 0).
				chara.transform.localRotation = Quaternion.Euler(OffsetRot.x, OffsetRot.y + 180, OffsetRot.z);
			}
			else if (Type == IconType.Mine)
			{
				var sprite_mine = new[] {
							"material_fell",
							"material_rock",
							"material_dig",
							"material_light"
						};
				// PickType is used as an index into these four names, so it has to be between 0
				// and 3.
				m_MineSprite.spriteName = sprite_mine[(int)_course.PickType];
			}
		}
		// ArrowEffect has to be assigned before Setup for this wiring to happen. It stays hidden
		// until a popup shows it.
		if (ArrowEffect != null)
		{
			Common.Utility.SetActive(ArrowEffect, false);
			BoxCollider col = ArrowEffect.AddComponent<BoxCollider>();
			// The collider is long on Z (1 x 1 x 4), which gives the arrow a larger hit area along
			// its depth.
			col.size = new Vector3(1, 1, 4);
			MenuCommonButton button = ArrowEffect.AddComponent<MenuCommonButton>();
			button.Object = gameObject;
			// The button calls these methods by name on this icon's GameObject, so renaming
			// OnArrowClick, OnArrowPress or OnArrowDrag breaks the arrow.
			button.MethodName = "OnArrowClick";
			button.PressMethodName = "OnArrowPress";
			button.DragMethodName = "OnArrowDrag";
			MenuCommonButtonSound sound = ArrowEffect.AddComponent<MenuCommonButtonSound>();
			sound.SoundIDOnClick = MenuUtil.SOUND_ID_OK;
		}
	}

	void OnDestroy()
	{
		if (ArrowEffect != null)
		{
			Destroy(ArrowEffect);
			ArrowEffect = null;
		}
	}

	void Awake()
	{
	}

	void Start()
	{
		// This is a popup scale tween under the question parent. The question SyncTransform
		// follows its scale, and the question sprite starts fully transparent.
		m_tween_ques_popup = MenuResourceManager.CreateGameObject("TweenPopup").GetComponent<TweenScale>();
		Common.Utility.ResetTransform(m_tween_ques_popup.transform, m_QuesParent.transform);
		m_QuesSyncTramsform.SyncScale = m_tween_ques_popup.transform;
		m_QuesSprite.alpha = 0;

		m_tween_door_popup = MenuResourceManager.CreateGameObject("TweenPopup").GetComponent<TweenScale>();
		Common.Utility.ResetTransform(m_tween_door_popup.transform, m_DoorParent.transform);
		m_DoorSyncTramsform.SyncScale = m_tween_door_popup.transform;
		m_DoorSprite.alpha = 0;

		// Each icon clones the serialized idle tween, so every mine runs its own bob.
		m_tween_mine_idle = Instantiate(m_TweenMineIdlePosition) as TweenPosition;
		Common.Utility.ResetTransform(m_tween_mine_idle.transform, m_MineParent.transform);
		// Random.Range with int arguments returns 0, 1 or 2, so the delay is 0, a quarter or half
		// the duration. For example, a duration of 2 gives 0, 0.5 or 1.0.
		m_tween_mine_idle.delay = m_tween_mine_idle.duration / 4 * UnityEngine.Random.Range(0, 3);
		m_MineSyncTramsform.SyncPosition = m_tween_mine_idle.transform;
	}

	// Update is called once per frame
	void Update()
	{
		// The popup and vanish coroutines move forward only here, one step per frame, and their
		// waits use Time.deltaTime.
		m_coroutine.MoveNext();
	}

	void OnDoorPress(MenuCommonButton.PressInfo _press)
	{
		if (_press.m_is_pressed)
		{
			PlayDoorWave();
		}
	}

	void OnDoorClick(GameObject _obj)
	{
	    // A door click plays the wave and then raises QuesClickEvent, the same event the question
	    // and box icons raise.
	    PlayDoorWave();
		if (QuesClickEvent != null)
		{
			QuesClickEvent(this);
		}
	}

	void OnDoorDrag(MenuCommonButton.DragInfo _drag)
	{
		if (DragEvent != null)
		{
			DragEvent(_drag);
		}
	}

	void OnQuesPress(MenuCommonButton.PressInfo _press)
	{
		if (_press.m_is_pressed)
		{
			// While the icon is pressed, the question sync stops following the position tween. On
			// release it follows the tween again.
			m_QuesSyncTramsform.SyncPosition = null;
		}
		else
		{
			m_QuesSyncTramsform.SyncPosition = m_TweenQuesPosition.transform;
		}
	}

	void OnQuesClick(GameObject _obj)
	{
		if (QuesClickEvent != null)
		{
			QuesClickEvent(this);
		}
	}

	void OnQuesDrag(MenuCommonButton.DragInfo _drag)
	{
		if (DragEvent != null)
		{
			DragEvent(_drag);
		}
	}

	void OnBoxPress(MenuCommonButton.PressInfo _press)
	{
	}

	void OnBoxClick(GameObject _obj)
	{
		if (QuesClickEvent != null)
		{
			QuesClickEvent(this);
		}
	}

	void OnBoxDrag(MenuCommonButton.DragInfo _drag)
	{
		if (DragEvent != null)
		{
			DragEvent(_drag);
		}
	}

	void OnMinePress(MenuCommonButton.PressInfo _press)
	{
		if (_press.m_is_pressed)
		{
			// A press pauses the mine's idle bob, and release makes it follow the idle tween
			// again.
			m_MineSyncTramsform.SyncPosition = null;
		}
		else
		{
			m_MineSyncTramsform.SyncPosition = m_tween_mine_idle.transform;
		}
	}

	void OnMineClick(GameObject _obj)
	{
		if (MineClickEvent != null)
		{
			MineClickEvent(this);
		}
	}

	void OnMineDrag(MenuCommonButton.DragInfo _drag)
	{
		if (DragEvent != null)
		{
			DragEvent(_drag);
		}
	}

	void OnArrowClick(GameObject _obj)
	{
		// The arrow raises MineClickEvent for a mine and QuesClickEvent for any other type.
		if (Type == IconType.Mine)
		{
			if (MineClickEvent != null)
			{
				MineClickEvent(this);
			}
		}
		else
		{
			if (QuesClickEvent != null)
			{
				QuesClickEvent(this);
			}
		}
	}

	void OnArrowPress(MenuCommonButton.PressInfo _press)
	{
	}

	void OnArrowDrag(MenuCommonButton.DragInfo _drag)
	{
		if (DragEvent != null)
		{
			DragEvent(_drag);
		}
	}

	public void PlayPopup()
	{
		// This covers door, question and box only. Mines use PlayMinePopup, and None does nothing.
		switch (Type)
		{
		case IconType.Door:
			PlayDoorPopup();
			break;
		case IconType.Ques:
			PlayQuesPopup();
			break;
		case IconType.Box:
			PlayBoxPopup();
			break;
		}
	}

	void PlayDoorPopup()
	{
		// The door parent fades in to alpha 1 over 0.25 seconds.
		TweenAlpha.Begin(m_DoorParent, 0.25f, 1.0f);
		if (ArrowEffect != null)
		{
			Common.Utility.SetActive(ArrowEffect, true);
		}
	}

	void PlayQuesPopup()
	{
		TweenAlpha.Begin(m_QuesParent, 0.25f, 1.0f);
		if (ArrowEffect != null)
		{
			Common.Utility.SetActive(ArrowEffect, true);
		}
	}

	void PlayBoxPopup()
	{
		TweenAlpha.Begin(m_BoxParent, 0.25f, 1.0f);
		if (ArrowEffect != null)
		{
			Common.Utility.SetActive(ArrowEffect, true);
		}
	}

	public void PlayVanish()
	{
		// Mines use PlayMineVanish, and None does nothing here.
		switch (Type)
		{
		case IconType.Door:
			m_coroutine.Start(DoorVanishEffect());
			break;
		case IconType.Ques:
			m_coroutine.Start(QuesVanishEffect());
			break;
		case IconType.Box:
			m_coroutine.Start(BoxVanishEffect());
			break;
		}
	}

	private IEnumerator DoorVanishEffect()
	{
		// The door fades out over 0.25 seconds and the arrow is destroyed at once. yield break
		// makes this a single-step iterator.
		TweenAlpha.Begin(m_DoorParent, 0.25f, 0.0f);
		if (ArrowEffect != null)
		{
			Destroy(ArrowEffect);
			ArrowEffect = null;
		}
		yield break;
	}

	private IEnumerator QuesVanishEffect()
	{
		TweenAlpha.Begin(m_QuesParent, 0.25f, 0.0f);
		if (ArrowEffect != null)
		{
			Destroy(ArrowEffect);
			ArrowEffect = null;
		}
		yield break;
	}

	private IEnumerator BoxVanishEffect()
	{
		TweenAlpha.Begin(m_BoxParent, 0.25f, 0.0f);
		if (ArrowEffect != null)
		{
			Destroy(ArrowEffect);
			ArrowEffect = null;
		}
		yield break;
	}

	public void PlayMinePopup()
	{
		m_coroutine.Start(MinePopup());
	}

	private IEnumerator MinePopup()
	{
		// The popup sequence runs: scale tween, smoke effect, wait 0.5 s, arrow and mine pop-in,
		// wait 0.5 s, "discover" popup, wait 2 s, fade 0.25 s, cleanup. This tween is a clone
		// placed under the mine button.
		TweenScale mine_tween = Instantiate(this.m_TweenMinePopupScale) as TweenScale;
		mine_tween.transform.parent = m_MineButton.transform;
		mine_tween.transform.localPosition = Vector3.zero;
		mine_tween.transform.localRotation = Quaternion.identity;
		mine_tween.transform.localScale = Vector3.one;

		// The mine sprite follows the cloned tween's scale until this SyncTransform is destroyed
		// at the end of the sequence.
		SyncTransform sync = m_MineSprite.gameObject.AddComponent<SyncTransform>();
		sync.SyncScale = mine_tween.transform;

		SoundManager.Play(SND_TYP.SE, DungeonScript.SE_SMOKE_EFF);

		var effect = EffectManager.CreateGameObject("eo000200", Vector3.zero, default(Quaternion), Vector3.zero);
		effect.transform.parent = m_MineParent.transform;
		effect.transform.localPosition = m_MineButton.transform.localPosition + new Vector3(0, 0, -40);
		effect.transform.localRotation = Quaternion.Euler(0, 180, 0);
		effect.transform.localScale = new Vector3(240, 240, 240);
		foreach (Transform trans in effect.GetComponentsInChildren<Transform>())
		{
			// Every transform in the effect, the root included, is moved onto the mine parent's
			// layer.
			trans.gameObject.layer = m_MineParent.layer;
		}
		Shader shader = ShaderBank.Find("lv5Effect/Basic T1/Basic T1");
		foreach (Renderer render in effect.GetComponentsInChildren<Renderer>())
		{
			foreach (Material m in render.materials)
			{
				// Every material on every renderer of the effect gets the replaced shader.
				m.shader = shader;
			}
		}
		// With DontRequireReceiver, no error is raised if nothing handles AutoDelete.
		effect.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);

		float wait_time = 0.5f;
		// The countdown ends on the first frame where the summed deltaTime reaches 0.5.
		while (wait_time > 0)
		{
			wait_time -= Time.deltaTime;
			yield return null;
		}

		if (ArrowEffect != null)
		{
			Common.Utility.SetActive(ArrowEffect, true);
		}

		// The scale is set to the tween's start value before the sprite becomes visible, so the
		// pop grows from there.
		mine_tween.transform.localScale = mine_tween.from;
		m_MineSprite.alpha = 1.0f;
		mine_tween.Play(true);

		wait_time = 0.5f;
		while (wait_time > 0)
		{
			wait_time -= Time.deltaTime;
			yield return null;
		}

		TweenPosition popup_tween_pos = Instantiate(this.m_TweenMinePopupPosition) as TweenPosition;
		TweenScale popup_tween_scl = popup_tween_pos.gameObject.GetComponent<TweenScale>();

		GameObject popup = popup_tween_pos.gameObject;
		popup.transform.parent = m_MineParent.transform;
		popup.transform.localPosition = popup_tween_pos.from;
		popup.transform.localRotation = Quaternion.identity;
		// The popup starts at the from values of its position and scale tweens.
		popup.transform.localScale = popup_tween_scl.from;

		popup.gameObject.layer = this.gameObject.layer;

		GameObject popup_obj = MenuLayoutParts.CreateChild("Popup", popup, popup.layer);
		UISprite popup_spr = MenuLayoutParts.CreateSprite(popup_obj, m_AtlasDungeonCommon, UIWidget.Pivot.Center, "discover", 2);
		popup_obj.transform.localPosition = new Vector3(0, 20, -5);

		SoundManager.Play(SND_TYP.SE, DungeonScript.SE_DISCOVER_POPUP);
		popup_tween_pos.Play(true);
		popup_tween_scl.Play(true);

		wait_time = 2.0f;
		while (wait_time > 0)
		{
			wait_time -= Time.deltaTime;
			yield return null;
		}

		float fade_time = 0;
		while (fade_time < 0.25f)
		{
			// rate goes from 0 toward 1, so alpha goes from 1 toward 0. For example, 0.125 s in
			// gives alpha 0.5.
			float rate = fade_time / 0.25f;
			popup_spr.alpha = Mathf.Lerp(1, 0, rate);
			fade_time += Time.deltaTime;
			yield return null;
		}

		// This removes the popup and the cloned scale tween. Destroying sync makes the mine sprite
		// stop following that scale.
		GameObject.Destroy(popup);
		GameObject.Destroy(mine_tween.gameObject);
		GameObject.Destroy(sync);
	}

	public void PlayMineVanish()
	{
		m_coroutine.Start(MineVanish());
	}

	private IEnumerator MineVanish()
	{
		// The mine fades out over 0.25 seconds and the arrow is destroyed at once.
		TweenAlpha.Begin(m_MineParent, 0.25f, 0.0f);
		if (ArrowEffect != null)
		{
			Destroy(ArrowEffect);
			ArrowEffect = null;
		}
		yield break;
	}

	public void PlayDoorWave()
	{
		// The wave is a copy of the door sprite, placed next to it with the same scale, position
		// and rotation.
		GameObject wave = Instantiate(m_DoorSprite.gameObject) as GameObject;
		if (!wave) {
			return;
		}
		wave.transform.parent = m_DoorSprite.transform.parent;
		wave.transform.localScale = m_DoorSprite.transform.localScale;
		wave.transform.position = m_DoorSprite.transform.position;
		wave.transform.rotation = m_DoorSprite.transform.rotation;
		TweenAlpha a = wave.AddComponent<TweenAlpha>();
		// Unity's bool conversion checks that the component exists and is not destroyed.
		if (!!a) {
			a.from = 1.0f;
			a.to = 0.0f;
			a.duration = m_door_wave_param.alpha_duration;
			a.animationCurve = m_door_wave_param.alpha_anime;
			a.Play(true);
		}
		TweenScale b = wave.AddComponent<TweenScale>();
		if (!!b) {
			b.from = wave.transform.localScale;
			b.to = wave.transform.localScale * m_door_wave_param.scale_rate;
			b.duration = m_door_wave_param.scale_duration;
			// The wave is destroyed when the scale tween ends. With the defaults, the 0.4 s alpha
			// fade finishes before the 0.5 s scale.
			b.onFinished = delegate(UITweener tw) {
				Destroy(wave);
			};
			b.Play(true);
		} else {
			// If the scale tween could not be added, the wave is destroyed at once.
			Destroy(wave);
		}
		return;
	}

	/// <summary>
	/// Each popup and vanish effect is started on this runner, and Update moves it forward.
	/// </summary>
	private Coroutiner m_coroutine = new Coroutiner();

	public static IconType GetIconType(DungeonState.Course _course, DungeonEncountType _encount, int _idx)
	{
		// A cleared course gives Door for Exit, Mine when IsPickPopup(_idx) is true, and otherwise
		// None. An uncleared course gives Ques for PrincessEncount, Box for TrapEncount, and Door
		// for anything else.
		if (_course.IsCleared)
		{
			if(_encount == DungeonEncountType.Exit)
				return IconType.Door;
			if (_course.IsPickPopup(_idx))
				return IconType.Mine;
			return IconType.None;
		}
		if (_encount == DungeonEncountType.PrincessEncount)
		{
			return IconType.Ques;
		}
		if (_encount == DungeonEncountType.TrapEncount)
		{
			return IconType.Box;
		}
		return IconType.Door;
	}
}
