/*
 * Shows one character entry in the town bar list: a name label, a job level, a job icon and a 3D
 * character model. Setup fills the labels from a GDDCharaStatus and places the entry. LoadModel or
 * Setup's load flag then builds the model in a coroutine that Update steps each frame.
 * UnloadModel, SetFinish and OnDestroy remove or hide the model, and once IsFinished is set,
 * LoadModel does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TownBarChara : MonoBehaviour {
	// フレームワークから設定するデータ.

	public class SetupParam {
		public GameObject m_TownBar = null;
		public GameObject m_ModelRoot = null;
		public MenuDrag m_Drag = null;
		public LightData m_LightData = null;
		public UnityEngine.Vector2 m_position = UnityEngine.Vector2.zero;
		public UIFont  m_font = null;
		public bool m_load = false;
		public GDDCharaStatus m_chara_status = null;
		public int m_index;
		public string m_message = null;
	};

	//===========================================================================
	// Inspector上でのエディット用データ.
	//===========================================================================
	[SerializeField] private GameObject  m_ObjectRoot = null;
	[SerializeField] private UILabel     m_NameLabel = null;
	[SerializeField] private UILabel     m_LvLabel = null;
	[SerializeField] private UILabel     m_LvNumLabel = null;
	[SerializeField] private UISprite    m_JobIcon = null;
	[SerializeField] private GameObject  m_LoadingMark = null;

	[SerializeField] private MenuCommonButton  m_Button = null;
	[SerializeField] private MenuDragEvent     m_DragEvent = null;

	private GameObject  m_ModelRoot = null;
	private EditChara   m_EditChara = null;
	private LightData m_LightData = null;

	// キャラクター情報のキャッシュ.
	private GDDCharaStatus m_chara_status = null;

	// 表示したいOBJのID.
	private int m_index;
	public int Index {
		get {
			return m_index;
		}
		set {
			m_index = value;
		}
	}

	// 読み込みが終わっているかどうか
	private bool m_finished = false;
	public bool IsFinished {
		get {
			return m_finished;
		}
		set {
			m_finished = value;
		}
	}

	public string Name { get { return this.m_NameLabel.text; } }

	private string m_message = string.Empty;

	public string Message {
		get { return this.m_message; }
		set { this.m_message = value; }
	}
	/// <summary>
	/// Indexed by job ID minus one in Setup, so job 1 uses the first entry.
	/// </summary>
	readonly string[] JOB_ICON_SPRITE = new[]{
		"job01_warrior",
		"job02_magician",
		"job03_thief",
		"job04_minstrel",
	};


	Coroutiner m_coroutine;

#region frameworks VirtualFunctions

	void Awake()
	{
		// Created in Awake so it exists before Setup or LoadModel can start a coroutine on it.
		this.m_coroutine = new Coroutiner();
	}

	void Start() {
		// GetComponentInChildren also searches this object itself, and only the first UIPanel
		// found is destroyed.
		Destroy( this.GetComponentInChildren<UIPanel>());
	}

	void OnEnable() {
		if (!this.m_EditChara) return;
		// Replays the idle motion whenever the entry is re-enabled after a model exists.
		this.m_EditChara.gameObject.animation.Play("std100");
	}

	void OnDisable() {
	}

	void OnDestroy () {
		if (this.m_EditChara && this.m_EditChara.gameObject) {
			Destroy(this.m_EditChara.gameObject);
		}
		if (m_capture_idx >= 0) {
			CharaManager.CaptureMainChara(true, (uint)m_capture_idx, null);
		}
	}

	void Update () {
		// Steps the coroutine started by LoadModel, so model loading only advances while this
		// component updates.
		this.m_coroutine.MoveNext();
		
		if(this.m_EditChara) {
			// Keeps the model at the entry's current position each frame, copying the local
			// position value rather than the world position.
			this.m_EditChara.transform.localPosition = this.m_ObjectRoot.transform.localPosition;
		}

	}

#endregion frameworks VirtualFunctions

	// キャラクターのセットアップ
	int m_capture_idx = -1;
	/// <summary>
	/// m_chara_status must be stored before the level text is read from it, and a null status
	/// throws here.
	/// </summary>
	public void Setup(SetupParam _prm)
	{
		this.m_chara_status = _prm.m_chara_status;
		
		this.m_message = _prm.m_message;

		this.m_LightData = _prm.m_LightData;
		
		this.m_LvLabel.font = _prm.m_font;
		this.m_LvNumLabel.font = _prm.m_font;
		this.m_LvNumLabel.text = this.m_chara_status.CurJobLv.ToString();
		this.m_NameLabel.font = _prm.m_font;
		this.m_NameLabel.text = _prm.m_chara_status.Name;
		// The job ID is shifted to a zero-based index and clamped: ID 2 gives "job02_magician",
		// while 0 gives -1 and is clamped to 0, and 9 gives 8 and is clamped to 3.
		this.m_JobIcon.spriteName = this.JOB_ICON_SPRITE[Mathf.Clamp((int)_prm.m_chara_status.CurJobID - 1, 0, this.JOB_ICON_SPRITE.Length - 1)];

		this.m_Button.Object = _prm.m_TownBar;
		this.m_DragEvent.Drag = _prm.m_Drag;

		// 完全に0初期化すると親のデバッグ表示が見えなくなるので
		m_ObjectRoot.transform.localRotation = Quaternion.identity;
		m_ObjectRoot.transform.localScale = Vector3.one;
		// Only x and y come from the parameter, so z is reset to 0.
		m_ObjectRoot.transform.localPosition = new Vector3(_prm.m_position.x, _prm.m_position.y);

		m_ModelRoot = _prm.m_ModelRoot;
		
		if(_prm.m_load)
		{
			this.LoadModel();
		}
	}

	public void LoadModel()
	{
		// A finished entry never reloads its model.
		if (IsFinished)	return;

		this.m_coroutine.Start(this._LoadModel(), () => { });
	}

	//=========================================================================
	// モデル .
	//=========================================================================
	/**
	 * モデル読み込みコルーチン
	 */
	IEnumerator _LoadModel()
	{
		// ロード中のUI
		this.m_LoadingMark.SetActive(true);

		// Waits one frame so the loading mark is shown before the character is built.
		yield return null;

		CharaMakeData chara_make = this.m_chara_status.CharaMake;
		uint[] equips = this.m_chara_status.EquipIdList;
		CharaMakeParam param = new CharaMakeParam() { make_data = chara_make, equip_slot = equips, job = this.m_chara_status.CurJobID, is_helm_hide = this.m_chara_status.IsHelmHide };// シーン上で呼び出すキャラ
		m_EditChara = CharaMakeUtility.CreateChara("BarChara", param, null, CharaMakeUtility.LoadMode.CharaMake);
		m_EditChara.UpdateLight(m_LightData);

		const float scale = 100f;

		// Uses the model root's layer so the model is culled and drawn like its new parent.
		this.m_EditChara.gameObject.layer = this.m_ModelRoot.layer;

		this.m_EditChara.transform.parent = this.m_ModelRoot.transform;

		this.m_EditChara.transform.localScale = new Vector3(scale, scale, scale);
		// Turns the model half a turn about the Y axis.
		this.m_EditChara.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
		this.m_EditChara.transform.localPosition = this.m_ObjectRoot.transform.localPosition;

		// キャラクターの描き込み待ち
		while (this.m_EditChara != null && this.m_EditChara.IsDrawWaitLoading)
		{
			yield return null;
		}
		
		this.m_LoadingMark.SetActive(false);
	}

	public void UnloadModel() {
		if (this.m_EditChara) {
			Destroy(this.m_EditChara.gameObject);
			this.m_EditChara = null;
		}
		if (this.m_LoadingMark) {
			// The loading mark shows again while the model is absent, unless the entry is
			// finished.
			m_LoadingMark.gameObject.SetActive(!IsFinished);
		}
	}

	public void SetFinish() {
		this.m_Button.gameObject.SetActive(false);
		this.m_LoadingMark.gameObject.SetActive(false);
		if (this.m_EditChara) {
			this.m_EditChara.gameObject.SetActive(false);
		}
		// This makes later LoadModel calls return at once.
		IsFinished = true;
	}

	public EditChara EditChara { get { return this.m_EditChara; } }

	public GDDCharaStatus CharaStatus { get { return this.m_chara_status; } }

	public void PauseMotion()
	{
		MonoBehaviour.print(this.name + ".PauseMotion");
	}

	public void ResumeMotion()
	{
		MonoBehaviour.print(this.name + ".ResumeMotion");
	}
}
