/*
 * Builds and edits a customizable character out of separately loaded parts, on top of
 * GameCharaLogic. ChangeParts instantiates a part prefab, rebinds its skinned meshes by bone name
 * to the character's own skeleton, and applies the part's edit colors and lighting. It then hands
 * the part to SetPart, which replaces the slot, bumps the edit counter and flags the mesh mask for
 * a rebuild in LateUpdate. Parts stay hidden until the attached CharaLoader reports no pending
 * loads; Update then reveals them once. SkinnedMeshMerge collapses the hair renderers into one
 * skinned mesh, restoring bone postures recorded earlier by SaveInitPosture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EditChara : GameCharaLogic {
	private GameObject m_GameObj_Body;
	private GameObject m_GameObj_Face;
	private GameObject m_GameObj_Hair;
	private Texture2D m_EditTex;
	private int m_voiceIndex;
	private SoundSet m_voiceSoundSet;
	/// <summary>
	/// Voice clip currently playing.
	/// </summary>
	private SoundData m_playVoice;		// 再生中の音声
	private bool m_enableHeadScale;
	private bool m_enableEraseFace;
	private Vector3 m_headScale = Vector3.one;
	private Vector3 m_boneHeadScaleOffset = Vector3.zero;
	private Transform m_boneHeadScale;
	/// <summary>
	/// Index passed with the last ChangeVoiceSoundSet call; it is stored only and not used for
	/// loading here.
	/// </summary>
	public int VoiceIndex { get { return m_voiceIndex; } }
	public SoundSet VoiceSoundSet { get { return m_voiceSoundSet; } }
	/// <summary>
	/// Takes ownership of _soundSet. The previous set is unloaded only when it differs, so passing
	/// the set already held keeps it loaded. OnDestroy unloads whatever set is held last.
	/// </summary>
	public void ChangeVoiceSoundSet(int _voiceIndex, SoundSet _soundSet){
		if(m_voiceSoundSet != null && m_voiceSoundSet != _soundSet){
			SoundManager.UnloadSoundSet(m_voiceSoundSet);
			m_voiceSoundSet = null;
		}
		m_voiceSoundSet = _soundSet;
		m_voiceIndex = _voiceIndex;
	}
	/// <summary>
	/// Does nothing until a voice set has been given. A voice still playing is faded out over 0.1 s
	/// before the new clip starts, so at most one voice from this character plays at a time.
	/// </summary>
	public void PlayVoice(int _seId){
		if(m_voiceSoundSet == null){ return; }
		if(m_playVoice != null){
			if(m_playVoice.IsPlaying()){ m_playVoice.Stop(0.1f); }
			m_playVoice = null;
		}
		m_playVoice = SoundManager.Play(SND_TYP.BGM, m_voiceSoundSet, _seId);
	}

#region Parts
	/// <summary>
	/// Part slots. Each value is used as an index into every per-part array below, and NUM gives
	/// their length (15), so a new value must go before NUM.
	/// </summary>
	public enum Parts {
		Face = 0,
		Hair,
		Brow,
		Eye,
		Mouth,
		FaceExt1,
		Head,

		Body,
		Arm,
		Leg,
		Foot,

		Accessory1,
		Accessory2,
		Accessory3,
		Accessory4,
		NUM,
	}

	/// <summary>
	/// Indexed by the Parts ordinal, so it must keep exactly one entry per Parts value, in the same
	/// order.
	/// </summary>
	private static GDSCharaPartsList.PartsType[] s_partsToGDSParts = new GDSCharaPartsList.PartsType[]
	{
		GDSCharaPartsList.PartsType.Head,
		GDSCharaPartsList.PartsType.Hair,
		GDSCharaPartsList.PartsType.Brow,
		GDSCharaPartsList.PartsType.Eye,
		GDSCharaPartsList.PartsType.Mouth,
		GDSCharaPartsList.PartsType.FaceExt1,
		GDSCharaPartsList.PartsType.Head,

		GDSCharaPartsList.PartsType.Hair,
		GDSCharaPartsList.PartsType.Brow,
		GDSCharaPartsList.PartsType.Eye,
		GDSCharaPartsList.PartsType.Mouth,

		GDSCharaPartsList.PartsType.Head,
		GDSCharaPartsList.PartsType.Hair,
		GDSCharaPartsList.PartsType.Brow,
		GDSCharaPartsList.PartsType.Eye,
	};
	public static GDSCharaPartsList.PartsType ConvPartsTypeToGDSPartsType(Parts _type){
		return s_partsToGDSParts[(int)_type];
	}

	/// <summary>
	/// Part load request kept for later. A default instance has enable false, name null and part
	/// Face; the lookups below return that when nothing matches, so callers should test enable.
	/// </summary>
	public struct LoadInfo {
		public Parts	part;
		public string	name;
		public bool		enable;
	}
	private LinkedList<LoadInfo> m_reserveList = new LinkedList<LoadInfo>();

	/// <summary>
	/// Removes any earlier request for the same part first, so the list holds at most one request
	/// per part. Setting enable marks the stored copy as a real entry.
	/// </summary>
	public void PushReserveLoadInfo(LoadInfo _info){
		PopReserveLoadInfo(_info.part);
		_info.enable = true;
		m_reserveList.AddLast(_info);
	}

	/// <summary>
	/// Removes and returns the first request for the part, or a default LoadInfo with enable false.
	/// </summary>
	public LoadInfo PopReserveLoadInfo(Parts _part){
		for(LinkedListNode<LoadInfo> node = m_reserveList.First; node != null; node = node.Next){
			if(node.Value.part == _part){
				LoadInfo info = node.Value;
				m_reserveList.Remove(node);
				return info;
			}
		}
		return new LoadInfo();
	}

	/// <summary>
	/// Same search as PopReserveLoadInfo, but the request stays queued.
	/// </summary>
	public LoadInfo GetReserveLoadInfo(Parts _part){
		for(LinkedListNode<LoadInfo> node = m_reserveList.First; node != null; node = node.Next){
			if(node.Value.part == _part){
				return node.Value;
			}
		}
		return new LoadInfo();
	}

	public void ClearReserveLoadInfo(Parts _part){
		// Next is read before Remove because a removed node is detached from the list and no
		// longer leads to the rest of it.
		for(LinkedListNode<LoadInfo> node = m_reserveList.First; node != null; ){
			LinkedListNode<LoadInfo> nextNode = node.Next;
			if(node.Value.part == _part){
				m_reserveList.Remove(node);
			}
			node = nextNode;
		}
	}

	public void ClearReserveLoadInfoAll(){
		m_reserveList.Clear();
	}
#endregion

#region View Control
	/// <summary>
	/// Starts true: parts and weapons are kept inactive until loading finishes and
	/// ResetDrawWaitLoading runs.
	/// </summary>
	private bool m_drawWaitLoading = true;
	public bool IsDrawWaitLoading { get { return m_drawWaitLoading; } }
	public bool DrawWaitLoading { get { return m_drawWaitLoading; } }
	private bool _EnableHairPhysics;
	public bool IsEnableHairPhysics {
		get { return _EnableHairPhysics; }
		set {
			if (_EnableHairPhysics != value) {
				_EnableHairPhysics = value;
			}else{
				_EnableHairPhysics = value;
			}
		}
	}
#endregion

	protected override void OnDestroy(){
		base.OnDestroy();
		if(m_voiceSoundSet != null){
			SoundManager.UnloadSoundSet(m_voiceSoundSet);
			m_voiceSoundSet = null;
		}
		__DestroyMergeObject();
		__ClearInitPosture();
	}

	private void __DestroyMergeObject(){
		if(m_GameObj_Body != null){
			SkinnedMeshRenderer smr = m_GameObj_Body.GetComponent<SkinnedMeshRenderer>();
			DestroyImmediate(smr.sharedMesh);
			DestroyImmediate(smr.sharedMaterial.mainTexture);
			Texture tex;
			tex = smr.sharedMaterial.GetTexture("_NrmTex");
			if(tex != null){
				DestroyImmediate(tex);
			}
			tex = smr.sharedMaterial.GetTexture("_MaskTex");
			if(tex != null){
				DestroyImmediate(tex);
			}
			DestroyImmediate(smr.sharedMaterial);
			DestroyImmediate(m_GameObj_Body);
			m_GameObj_Body = null;
		}
		if(m_GameObj_Face != null){
			SkinnedMeshRenderer smr = m_GameObj_Face.GetComponent<SkinnedMeshRenderer>();
			DestroyImmediate(smr.sharedMesh);
			DestroyImmediate(smr.sharedMaterial.mainTexture);
			Texture tex;
			tex = smr.sharedMaterial.GetTexture("_NrmTex");
			if(tex != null){
				DestroyImmediate(tex);
			}
			tex = smr.sharedMaterial.GetTexture("_MaskTex");
			if(tex != null){
				DestroyImmediate(tex);
			}
			DestroyImmediate(smr.sharedMaterial);
			DestroyImmediate(m_GameObj_Face);
			m_GameObj_Face = null;
		}
		if(m_GameObj_Hair != null){
			SkinnedMeshRenderer smr = m_GameObj_Hair.GetComponent<SkinnedMeshRenderer>();
			if(smr != null){
				// The hair merge packs no textures, so its textures are the parts' own and stay.
				DestroyImmediate(smr.sharedMesh);
				DestroyImmediate(smr.sharedMaterial);
			}
			DestroyImmediate(m_GameObj_Hair);
			m_GameObj_Hair = null;
		}
		if(m_EditTex != null){
			DestroyImmediate(m_EditTex);
			m_EditTex = null;
		}
	}

	private uint m_editCount = 0;
	public uint EditCount { get { return m_editCount; } }

	private GDSCharaPartsList.SkeletonType m_skeletonType;
	public GDSCharaPartsList.SkeletonType skeletonType { get { return m_skeletonType; } set { m_skeletonType = value; } }
	public bool IsWoman {
		get {
			return (
				m_skeletonType == GDSCharaPartsList.SkeletonType.NormalWoman ||
				m_skeletonType == GDSCharaPartsList.SkeletonType.ChildWoman ||
				m_skeletonType == GDSCharaPartsList.SkeletonType.MachoWoman
			);
		}
	}

	/// <summary>
	/// Slot names, indexed by Parts. ClearParts resets them, while SleepObject leaves them so that
	/// ResumeObject can reload from them.
	/// </summary>
	private string[] m_partsName = new string[(int)Parts.NUM];
	public string[] partsName { get { return m_partsName; } }
	[SerializeField]
	private CharaParts[] m_parts = new CharaParts[(int)Parts.NUM];
	public 	CharaParts[] parts { get { return m_parts; } }

	/// <summary>
	/// Loading part objects per slot. SetPart drops an entry once that object becomes the slot's
	/// part; ClearParts destroys whatever remains.
	/// </summary>
	private GameObject[] m_loadingParts = new GameObject[(int)Parts.NUM];
	public GameObject[] loadingParts { get { return m_loadingParts; } }
	private string[] m_loadingPartsName = new string[(int)Parts.NUM];
	public string[] loadingPartsName { get { return m_loadingPartsName; } }

	/// <summary>
	/// Default skin color. It is written to every part material as _EditColor0.
	/// </summary>
	private Color32 m_skinColor = new Color32(255, 194, 137, 0);
	/// <summary>
	/// One bit per Parts value (bit n for ordinal n; 15 parts fit in 32 bits). A set bit means the
	/// slot's colors were edited, so ChangePartsFromInstObj keeps them instead of taking the
	/// prefab's defaults.
	/// </summary>
	private uint m_editColorsBitFlag;
	public Color32 skinColor { get { return m_skinColor; } set { m_skinColor = value; } }
	/// <summary>
	/// Two colors per part, filled in Awake. Index 0 goes to _EditColor1 and index 1 to
	/// _EditColor2.
	/// </summary>
	private Color32[][] m_colors = new Color32[(int)Parts.NUM][];
	public Color32[][] colors { get { return m_colors; } set { m_colors = value; } }

	/// <summary>
	/// Set by SetPart so that several part changes in one frame lead to a single UpdateMeshMask in
	/// LateUpdate.
	/// </summary>
	private bool m_isUpdateMeshMask;
	[SerializeField]
	private Bounds m_bounds = new Bounds(new Vector3(0, 0.3f, 0), new Vector3(2, 2, 2));

	public override void Clear() {
		base.Clear();
		ClearParts();
	}

	/// <summary>
	/// Replaces the per-slot arrays and destroys objects still marked as loading. It also tears
	/// down merge results and drops queued load requests.
	/// </summary>
	public void ClearParts() {
		m_partsName = new string[(int)Parts.NUM];
		m_parts = new CharaParts[(int)Parts.NUM];
		foreach(GameObject obj in m_loadingParts) {
			if(obj != null) {
				Destroy(obj);
			}
		}
		m_loadingParts = new GameObject[(int)Parts.NUM];
		m_loadingPartsName = new string[(int)Parts.NUM];
		__DestroyMergeObject();
		ClearReserveLoadInfoAll();
	}
	/// <summary>
	/// Every part starts with two white edit colors of alpha 0.
	/// </summary>
	protected override void Awake(){
		base.Awake();
		for(int i = 0; i < (int)Parts.NUM; i++) {
			m_colors[i] = new Color32[2];
			m_colors[i][0] = new Color32(255, 255, 255, 0);
			m_colors[i][1] = new Color32(255, 255, 255, 0);
		}
	}

	/// <summary>
	/// Runs once: after m_drawWaitLoading goes false, later calls return at once. It shows the
	/// parts and weapons hidden during loading, then rebuilds the material animation so eye, brow
	/// and mouth settings take effect.
	/// </summary>
	public void ResetDrawWaitLoading() {
		if(m_drawWaitLoading == false) { return; }
		m_drawWaitLoading = false;
		foreach(CharaParts obj in m_parts) {
			if(obj != null) {
				obj.gameObject.SetActive(true);
			}
		}

		if(wepObj != null) {
			wepObj.SetActive(true);
		}
		if(wepObj2 != null) {
			wepObj2.SetActive(true);
		}
		RebuildMaterialAnimePreset();
		UpdateShadow(m_isEnableShadow, false);
	}
	protected override void Update(){
		// Without a CharaLoader component the wait never ends here, and only a direct
		// ResetDrawWaitLoading call shows the parts.
		if(m_drawWaitLoading == true) {
			CharaLoader loader = GetComponent<CharaLoader>();
			if(loader != null) {
				if(loader.LoadingCount <= 0) {
					ResetDrawWaitLoading();
				}
			}
		}
		base.Update();
	}
	protected override void LateUpdate(){
		base.LateUpdate();
		// Deferred to LateUpdate so that all part changes made this frame are in place before the
		// mask set is rebuilt.
		if(m_isUpdateMeshMask) {
			UpdateMeshMask();
		}
	}
	/// <summary>
	/// アニメ名からSE-IDを取得する
	/// </summary>
	public override int GetAnimeSeId(string _animeName){
		// The lookup uses the anime name together with the current weapon category, so one anime
		// can give different SE ids per weapon.
		return GameDataManager.CharaSE.SearchSeId(_animeName, wepCategory);
	}

	public bool ChangeParts(Parts _part, string _name, GameObject _res) {
		return ChangeParts(this, _part, _name, _res);
	}

	public bool ChangePartsFromInstObj(Parts _part, string _name, GameObject _instPartsObj) {
		return ChangePartsFromInstObj(this, _part, _name, _instPartsObj);
	}

	/// <summary>
	/// With a null _res the slot is cleared. Otherwise the prefab is copied and the copy keeps the
	/// prefab's name, since Instantiate would add a "(Clone)" suffix. The IsContainable filters and
	/// ChangeSilhouetteShader match on these names.
	/// </summary>
	public static bool ChangeParts(EditChara _obj, Parts _part, string _name, GameObject _res) {
		GameObject instPartsObj = null;
		if(_res != null) {
			instPartsObj = Instantiate(_res) as GameObject;
			if(instPartsObj == null) {
				return false;
			}
			instPartsObj.name = _res.name;
		}
		return ChangePartsFromInstObj(_obj, _part, _name, instPartsObj);
	}

	/// <summary>
	/// Takes ownership of _instPartsObj: it becomes the slot's part on success and is destroyed
	/// when the character has no transforms. The character is activated for the duration, and its
	/// previous active state is restored on every return path after that point.
	/// </summary>
	public static bool ChangePartsFromInstObj( EditChara _obj, Parts _part, string _name, GameObject _instPartsObj ){
		if(_instPartsObj == null) {
			_obj.SetPart(_part, null);
			return true;
		}
		bool isActive = _obj.gameObject.activeSelf;
		_obj.gameObject.SetActive(true);

		// Character transforms found by name to rebind the part's bones.
		Transform[] bones = _obj.GetComponentsInChildren<Transform>();
		if(bones == null || bones.GetLength(0) <= 0) {
			Destroy(_instPartsObj);
			if(!isActive) {
				_obj.gameObject.SetActive(false);
			}
			return false;
		}

		_instPartsObj.SetActive(true);
		GameObject go = _instPartsObj;
		
		SkinnedMeshRenderer[] smrs = go.GetComponentsInChildren<SkinnedMeshRenderer>();
		CharaParts parts = go.GetComponent<CharaParts>();
		// A prefab without CharaParts gets one and keeps the slot's current colors. With
		// CharaParts and no edit bit for the slot, the prefab's clr0/clr1 replace the stored
		// colors.
		if(parts == null){
			parts = go.AddComponent<CharaParts>();
		}else if(_obj.IsEditColor(_part) == false) {
			// 編集色フラグなしなら初期値を使う
			_obj.m_colors[(int)_part][0] = parts.clr0;
			_obj.m_colors[(int)_part][1] = parts.clr1;
		}
		parts.partsName = _name;
		// 色自動更新を止める
		parts.isUpdateColor = false;

		// All part meshes are rooted at the character's c_c1 bone, or at the character itself when
		// that bone is absent.
		Transform root = GameCharaLogic.Search<Transform>(bones, "c_c1");
		if(root == null) {
			root = _obj.transform;
		}
		LightData env = LightData.GetLightData();
		
		Color32 clr0 = _obj.m_colors[(int)_part][0];
		Color32 clr1 = _obj.m_colors[(int)_part][1];
		bool headScale = false;
		// With head scaling on, the Head part skins to c_headScl instead of c_head, so that
		// SetPart's scale on that bone reaches the head mesh.
		if(_part == Parts.Head && _obj.m_enableHeadScale) {
			headScale = true;
		}

		foreach(SkinnedMeshRenderer smr in smrs){
			smr.rootBone = root;

			// Each bone is swapped for the character's transform of the same name. A name with no
			// match gives a null entry.
			Transform[] useBones = new Transform[smr.bones.GetLength(0)];
			for(int i = 0; i < smr.bones.GetLength(0); ++i) {
				string boneName = smr.bones[i].name;

				if(headScale == true && boneName == "c_head") {
					boneName = "c_headScl";
				}
				// Search is given the character's transform list and a bone name.
				useBones[i] = GameCharaLogic.Search<Transform>(bones, boneName);
			}
			smr.bones = useBones;

			// Renderers nested deeper are moved directly under the part root, so the clean-up loop
			// below keeps them.
			smr.transform.parent = go.transform;
			smr.receiveShadows = false;
			smr.localBounds = _obj.m_bounds;
			smr.gameObject.SetActive(true);
			smr.castShadows = _obj.m_isEnableShadow;

			foreach(Material mat in smr.materials){
				// 色設定
				UpdateColor(mat, _obj.skinColor, clr0, clr1);
				// ライト環境情報
				if(env != null){
					env.UpdateMaterial(mat);
				}
			}
		}
		// Direct children of the part that have no Renderer are destroyed; after rebinding, the
		// meshes use the character's bones instead.
		for(int i=0;i<go.transform.childCount;++i){
			Transform obj = go.transform.GetChild(i);
			if(obj.gameObject.GetComponent<Renderer>() == null){
				Destroy(obj.gameObject);
			}
		}
		_obj.SetPart(_part, parts);

		// マテリアルアニメ設定リビルド
		if(!_obj.m_drawWaitLoading) {
			if(	_part == Parts.Eye ||
				_part == Parts.Brow ||
				_part == Parts.Mouth ) {
				_obj.RebuildMaterialAnimePreset();
			}
		}

		if(!isActive) {
			_obj.gameObject.SetActive(false);
		}
		return true;
	}

	/// <summary>
	/// Every call bumps m_editCount, including clearing a slot. The previous part object is
	/// destroyed, and the new one is parented to the character with an identity local transform.
	/// </summary>
	private void SetPart(Parts _part, CharaParts _obj){
		m_editCount++;
		if(_obj != null) {
			// ロード中パーツ管理に破棄したオブジェクトが残っていたら参照を消す
			if(m_loadingParts[(int)_part] == _obj.gameObject) {
				m_loadingParts[(int)_part] = null;
				m_loadingPartsName[(int)_part] = null;
			}
		} else {
			// Removing the head turns off head scaling and face erasing as well.
			if(_part == Parts.Head){
				m_enableHeadScale = false;
				m_enableEraseFace = false;
			}
		}

		// 元のパーツを削除
		CharaParts oldParts = m_parts[(int)_part];
		m_parts[(int)_part] = _obj;
		if(m_enableHeadScale) {
			if(_part == Parts.Head || _part == Parts.Hair) {
				if(m_boneHeadScale == null) {
					// The bone is found once and cached; its original local position is saved as
					// the offset.
					m_boneHeadScale = SearchChild("c_headScl");
					if(m_boneHeadScale != null) {
						m_boneHeadScaleOffset = m_boneHeadScale.localPosition;
					}
				}
				if(m_boneHeadScale != null) {
					m_boneHeadScale.localScale = m_headScale;
					m_boneHeadScale.localRotation = Quaternion.identity;
					// Shifts the bone by offset × (1 − scale) to offset the scaling. Example:
					// offset y 0.1 and scale 1.2 give y = 0.1 × (1 − 1.2) = −0.02.
					m_boneHeadScale.localPosition = Vector3.Scale(m_boneHeadScaleOffset, Vector3.one - m_headScale);
				}
			}
		}
		m_isUpdateMeshMask = true;

		if(oldParts != null) {
			Destroy(oldParts.gameObject);
		}
		// パーツ名の更新
		if(_obj != null) {
			m_partsName[(int)_part] = _obj.partsName;
			_obj.transform.parent = transform;
			_obj.transform.localPosition = Vector3.zero;
			_obj.transform.localRotation = Quaternion.identity;
			_obj.transform.localScale = Vector3.one;
			// 待機が終わっていないなら非アクティブに
			if(m_drawWaitLoading == true) {
				_obj.gameObject.SetActive(false);
			}
		} else {
			m_partsName[(int)_part] = null;
		}
	}

	public void SetSkinColor(Color32 _clr){
		m_editCount++;
		m_skinColor = _clr;
	}
	/// <summary>
	/// Marks the slot as edited by default, so later part loads keep these colors. Pass false to
	/// set the colors without marking the slot.
	/// </summary>
	public void SetColor(Parts _partsType, Color32 _clr0, Color32 _clr1, bool _editFlag = true) {
		if(_editFlag == true) {
			SetEditColor(_partsType, true);
		}
		m_editCount++;
		m_colors[(int)_partsType][0] = _clr0;
		m_colors[(int)_partsType][1] = _clr1;
	}
	public bool IsEditColor(Parts _partsType){
		// Shifts by the raw ordinal, whereas SetEditColor masks it to 0..31; the two agree for all
		// Parts values.
		return ((m_editColorsBitFlag & ((uint)1 << (int)_partsType)) != 0) ? true : false;
	}
	public void SetEditColor(Parts _partsType, bool _flag){
		if(_flag == true){
			m_editColorsBitFlag |= (uint)1 << ((int)_partsType & 0x1f);
		}else{
			m_editColorsBitFlag &= ~((uint)1 << ((int)_partsType & 0x1f));
		}
	}
	/// <summary>
	/// Sets whether each current part keeps updating its own base color. ChangePartsFromInstObj
	/// sets this to false for every newly loaded part.
	/// </summary>
	public void SetEnableUpdateBaseColor(bool _flag){
		foreach(CharaParts parts in m_parts) {
			if(parts != null) {
				parts.isUpdateColor = _flag;
			}
		}
	}
	public void UpdateColor(){
		for(int i=0;i<(int)Parts.NUM;++i){
			UpdateColor((Parts)i, m_skinColor, m_colors[i][0], m_colors[i][1]);
		}
	}
	public void UpdateColor(Parts _part) {
		UpdateColor(_part, m_skinColor, m_colors[(int)_part][0], m_colors[(int)_part][1]);
	}
	/// <summary>
	/// Empty slots are skipped. Materials are reached through the part's meshRenderers list.
	/// </summary>
	private void UpdateColor(Parts _part, Color32 _clr0,Color32 _clr1,Color32 _clr2){
		CharaParts parts = m_parts[(int)_part];
		if(parts == null) {
			return;
		}
		Renderer[] renderers = parts.meshRenderers;
		foreach(Renderer mr in renderers){
			foreach(Material mat in mr.materials){
				UpdateColor(mat, _clr0, _clr1, _clr2);
			}
		}
	}
	public static void UpdateColor(Material _mat, Color32 _clr0, Color32 _clr1, Color32 _clr2){
		_mat.SetColor("_EditColor0", _clr0);
		_mat.SetColor("_EditColor1", _clr1);
		_mat.SetColor("_EditColor2", _clr2);
	}
	/// <summary>
	/// The edit counter goes up when slot 0 gets a new weapon category or when any slot's object
	/// changes. The weapon SE set is then reloaded to match the category. While loading is pending,
	/// new weapons are hidden until ResetDrawWaitLoading.
	/// </summary>
	public override void UpdateWeapon(GameObject _wepObj, CharaManager.WeaponCategory _category, string _attachNull, uint _idx = 0) {
		if((_idx == 0 && wepCategory != _category) || m_wepObj[_idx] != _wepObj) {
			m_editCount++;
		}
		base.UpdateWeapon(_wepObj, _category, _attachNull, _idx);
		LoadSoundSet();

		if(m_drawWaitLoading){
			if(wepObj != null) {
				wepObj.SetActive(false);
			}
			if(wepObj2 != null) {
				wepObj2.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Works in two passes. The first collects every mask attribute character named by any part
	/// into one string. The second applies face erasing and passes that string to each part's
	/// CharaMeshMaskAttr components. Example: parts with "ab" and "bc" give "abc".
	/// </summary>
	public void UpdateMeshMask() {
		m_isUpdateMeshMask = false;

		// 各パーツのMeshMaskCodeから、全部の属性名から取れる集合を作る
		// ソート・重複チェックしない
		string uniqName = string.Empty;
		// Counts slots, so an empty Head slot can be recognised in the first pass.
		int partsSlot = 0;
		foreach(CharaParts parts in m_parts) {
			if(parts == null || parts.meshMaskAttrName == null || parts.meshMaskAttrName == string.Empty) {
				// An empty Head slot still adds attribute 'c'.
				if(partsSlot == (int)Parts.Head && parts == null) {
					//  nullだからデフォの属性を追加
					char nameDefault = 'c';
					if(uniqName.IndexOf(nameDefault) < 0) {
						uniqName += nameDefault;
					}
				}
				++partsSlot;
				continue;
			}
			++partsSlot;
			char[] names = parts.meshMaskAttrName.ToCharArray();
			foreach(char name in names) {
				if(uniqName.IndexOf(name) < 0) {
					uniqName += name;
				}
			}
		}
		char[] maskAttrNames = uniqName.ToCharArray();

		// 各パーツの複数の属性用マスクの、複数の属性名を編集
		// null入ってたスロットはスキップ
		int partsIdx = 0;
		foreach(CharaParts parts in m_parts) {
			if(parts == null) {
				++partsIdx;
				continue;
			}
			// 顔消去の対象チェック
			if(partsIdx < (int)Parts.Head
				|| partsIdx == (int)Parts.Accessory1
				|| partsIdx == (int)Parts.Accessory2) {
				if(parts.meshRenderers != null) {
					foreach(Renderer mesh in parts.meshRenderers) {
						// 顔消去の設定を反映
						mesh.gameObject.SetActive(m_enableEraseFace ? false : true);
					}
					// 消したならマスクもしない
					if(m_enableEraseFace) {
						++partsIdx;
						continue;
					}
				}
			}
			++partsIdx;
			// マスク作成
			CharaMeshMaskAttr[] attrs = parts.meshMaskAttrs;
			// Parts without mask attributes are left as they are.
			if(attrs == null || attrs.GetLength(0) <= 0) {
				continue;
			}
			foreach(CharaMeshMaskAttr attr in attrs) {
				attr.SetActive(maskAttrNames);
			}
		}
	}

	/// <summary>
	/// Only stored here; SetPart applies it when the Head or Hair slot next changes while head
	/// scaling is on.
	/// </summary>
	public void SetHeadScale(Vector3 _scale) {
		m_headScale = _scale;
	}
	public void SetEnableHeadScale(bool _flag) {
		m_enableHeadScale = _flag;
	}
	public void SetEnableEraseFace(bool _flag) {
		m_enableEraseFace = _flag;
	}

	/// <summary>
	/// Swaps each renderer's shader for its "_Silhouette" variant, or back to the base shader by
	/// removing that suffix. A renderer whose name starts with "cf" and contains "_3", "_4" or "_5"
	/// after the start is skipped. When ShaderBank has no such shader, the renderer is left
	/// unchanged.
	/// </summary>
	public void ChangeSilhouetteShader(bool _enable, float _clr, float _width) {
		SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach( SkinnedMeshRenderer smr in smrs ){
			// 裸パーツかつシルエットを消さない部位はシェーダー変更しない
			if( smr.gameObject.name.IndexOf("cf") != 0 ||
				(smr.gameObject.name.IndexOf("_3") <= 0 &&
				 smr.gameObject.name.IndexOf("_4") <= 0 &&
				 smr.gameObject.name.IndexOf("_5") <= 0)){
				string shader_name = smr.sharedMaterial.shader.name;
				if( _enable ){
					shader_name += "_Silhouette";
				}else{
					shader_name = shader_name.Replace("_Silhouette", string.Empty);
				}
				Shader shader = ShaderBank.Find(shader_name, false);
				if(	shader != null ){
					smr.material.shader = shader;
					if( _enable ){
						smr.material.SetFloat("_Silhouette_Color", _clr);
						smr.material.SetFloat("_Silhouette_Width", _width);
					}
				}
			}
		}
	}

	/// <summary>
	/// The object is activated for the rebuild and its active state restored afterwards. The stored
	/// eye and brow offsets are applied again, so SetOffsetEye/SetOffsetEyeBrow settings survive a
	/// part change.
	/// </summary>
	public override void RebuildMaterialAnimePreset() {
		bool isActive = this.gameObject.activeSelf;
		this.gameObject.SetActive(true);
		MaterialAnimePlayerPreset preset = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(preset != null) {
			preset.Rebuild();
			preset.SetOffsetUV(MaterialAnimePlayer.PlayerType.Eye, m_eye_offset_u, m_eye_offset_v);
			preset.SetOffsetUV(MaterialAnimePlayer.PlayerType.Eyebrow, m_eye_brow_offset_u, m_eye_brow_offset_v);
		}
		if(!isActive) {
			this.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Last UV offsets given to the preset. RebuildMaterialAnimePreset applies them again.
	/// </summary>
	private float m_eye_offset_u;
	private float m_eye_offset_v;
	private float m_eye_brow_offset_u;
	private float m_eye_brow_offset_v;
	/// <summary>
	/// Rates are clamped to [−1, 1]. A positive rate moves from the part's default offset toward
	/// its max, a negative one toward its min, by |rate|. Example: default 0, max 0.2, rate 0.5
	/// gives 0.1. With no Eye part both offsets become 0.
	/// </summary>
	public void SetOffsetEye(float _u_rate, float _v_rate) {
		_u_rate = Mathf.Clamp(_u_rate, -1.0f, 1.0f);
		_v_rate = Mathf.Clamp(_v_rate, -1.0f, 1.0f);
		MaterialAnimePlayerPreset preset = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(preset != null) {
			float u_length = 0f;
			float v_length = 0f;
			if(m_parts[(int)Parts.Eye] != null) {
				u_length = Mathf.Lerp(m_parts[(int)Parts.Eye].MatAnimeDefaultOffsetUV0[0],
										(_u_rate > 0) ? m_parts[(int)Parts.Eye].MatAnimeMaxOffsetUV0[0] : m_parts[(int)Parts.Eye].MatAnimeMinOffsetUV0[0],
										Mathf.Abs(_u_rate));
				v_length = Mathf.Lerp(m_parts[(int)Parts.Eye].MatAnimeDefaultOffsetUV0[1],
										(_v_rate > 0) ? m_parts[(int)Parts.Eye].MatAnimeMaxOffsetUV0[1] : m_parts[(int)Parts.Eye].MatAnimeMinOffsetUV0[1],
										Mathf.Abs(_v_rate));
			}
			m_eye_offset_u = u_length;
			m_eye_offset_v = v_length;
			preset.SetOffsetUV(MaterialAnimePlayer.PlayerType.Eye, u_length, v_length);
		}
	}
	/// <summary>
	/// Same calculation as SetOffsetEye for the Brow part. With no Brow part the previously stored
	/// offsets are kept rather than reset to 0.
	/// </summary>
	public void SetOffsetEyeBrow(float _u_rate, float _v_rate) {
		_u_rate = Mathf.Clamp(_u_rate, -1.0f, 1.0f);
		_v_rate = Mathf.Clamp(_v_rate, -1.0f, 1.0f);
		MaterialAnimePlayerPreset preset = this.gameObject.GetComponent<MaterialAnimePlayerPreset>();
		if(preset != null) {
			float u_length = 0f;
			float v_length = 0f;
			if(m_parts[(int)Parts.Brow] != null) {
				u_length = Mathf.Lerp(m_parts[(int)Parts.Brow].MatAnimeDefaultOffsetUV0[0],
										(_u_rate > 0) ? m_parts[(int)Parts.Brow].MatAnimeMaxOffsetUV0[0] : m_parts[(int)Parts.Brow].MatAnimeMinOffsetUV0[0],
										Mathf.Abs(_u_rate));
				v_length = Mathf.Lerp(m_parts[(int)Parts.Brow].MatAnimeDefaultOffsetUV0[1],
										(_v_rate > 0) ? m_parts[(int)Parts.Brow].MatAnimeMaxOffsetUV0[1] : m_parts[(int)Parts.Brow].MatAnimeMinOffsetUV0[1],
										Mathf.Abs(_v_rate));
			} else {
				u_length = m_eye_brow_offset_u;
				v_length = m_eye_brow_offset_v;
			}
			m_eye_brow_offset_u = u_length;
			m_eye_brow_offset_v = v_length;
			preset.SetOffsetUV(MaterialAnimePlayer.PlayerType.Eyebrow, u_length, v_length);
		}
	}

	private delegate bool IsContainable(string _name);
	private bool IsContainable_CB(string _name) {
		// IndexOf(value, 0, 2) searches only the first two characters, so this is true only for
		// names starting with "cb".
		return _name.IndexOf("cb", 0, 2) >= 0;
	}
	private bool IsContainable_Face(string _name) {
		// True for names starting with "cf" that contain "_1" anywhere.
		if((_name.IndexOf("cf", 0, 2) >= 0) && (_name.IndexOf("_1", 0) >= 0)) {
			return true;
		}
		return false;
	}
	private bool IsContainable_Hair(string _name) {
		// True for names starting with "cf" that contain "_2" anywhere; this filter selects the
		// hair renderers.
		if((_name.IndexOf("cf", 0, 2) >= 0) && (_name.IndexOf("_2", 0) >= 0)) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Bone postures of one renderer, keyed by the CRC32 of its name. The entries follow the order
	/// of that renderer's bones array.
	/// </summary>
	private class InitPosture {
		public uint m_name_crc;
		public BonePosture[] m_initPostures;
	}
	private List<InitPosture> m_initPostureList = new List<InitPosture>();
	/// <summary>
	/// Linear search; two renderers whose names share a CRC would resolve to the first one saved.
	/// </summary>
	private InitPosture SearchInitPosture(string _name) {
		uint hash = CRC.CRC32(_name);
		int num = m_initPostureList.Count;
		for(int i = 0; i < num; i++) {
			if(hash == m_initPostureList[i].m_name_crc) {
				return m_initPostureList[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Position and rotation are world-space; the scale is local.
	/// </summary>
	private struct BonePosture {
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 localScale;
	}
	private void __ClearInitPosture() {
		m_initPostureList.Clear();
	}
	/// <summary>
	/// Appends a posture record for each renderer passing the filter. It does not clear earlier
	/// ones, so SaveInitPosture clears first.
	/// </summary>
	private void __SaveInitPosture(IsContainable _containable_func) {
		SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();

		foreach(SkinnedMeshRenderer smr in smrs) {
			if(_containable_func(smr.gameObject.name) == false) {
				continue;
			}
			InitPosture ip = new InitPosture();
			ip.m_name_crc = CRC.CRC32(smr.name);
			Transform[] bones = smr.bones;
			ip.m_initPostures = new BonePosture[bones.Length];
			int demoIdx = 0;
			foreach(Transform bone in bones) {
				ip.m_initPostures[demoIdx].localScale = bone.localScale;
				ip.m_initPostures[demoIdx].rotation = bone.rotation;
				ip.m_initPostures[demoIdx].position = bone.position;
				++demoIdx;
			}
			m_initPostureList.Add(ip);
		}
	}
	/// <summary>
	/// Combines every child skinned renderer that passes the filter into one SkinnedMeshRenderer on
	/// _output_go. Renderers whose CharaMeshMaskAttr is inactive are removed. The source renderer
	/// components are destroyed, while their GameObjects stay. When _tex_merge is true, main,
	/// normal and mask textures are packed into atlases and the UVs remapped.
	/// </summary>
	private void __SkinnedMeshMerge(GameObject _output_go, IsContainable _containable_func, string _shader_name, bool _tex_merge) {
		SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();

		List<Transform> combineBones = new List<Transform>();
		List<BoneWeight> combineBoneWeights = new List<BoneWeight>();
		List<CombineInstance> combineInstances = new List<CombineInstance>();
		List<Texture2D> combiTex = new List<Texture2D>();
		List<Texture2D> combiTexNrm = new List<Texture2D>();
		List<Texture2D> combiTexMsk = new List<Texture2D>();
		List<Color> editColors1 = new List<Color>();
		List<Color> editColors2 = new List<Color>();

		int numSubMesh = 0;
		foreach(SkinnedMeshRenderer smr in smrs) {
			// Counted over all renderers, not just the filtered ones, so the per-mesh vertex table
			// is always big enough.
			numSubMesh += smr.sharedMesh.subMeshCount;
		}
		int[] meshVtxNums = new int[numSubMesh];
		int meshCount = 0;
		int combCount = 0;

		SkinnedMeshRenderer tVertsSMR = null;
		for(int i=0;i<smrs.Length;++i){
			SkinnedMeshRenderer smr = smrs[i];
			if(_containable_func(smr.gameObject.name) == false) {
				continue;
			}
			CharaMeshMaskAttr mmm = smr.gameObject.GetComponent<CharaMeshMaskAttr>();
			if(mmm != null && mmm.IsActive() == false) {
				DestroyImmediate(smr);
				continue;
			}

			BoneWeight[] bws = smr.sharedMesh.boneWeights;
			// Bone indices are shifted past the bones of the meshes already merged. Example: the
			// first mesh has 20 bones, so index 3 of the second mesh becomes 23. This order
			// matches the combineBones order built below.
			foreach(BoneWeight bw in bws) {
				BoneWeight boneWeight = bw;
				boneWeight.boneIndex0 += combCount;
				boneWeight.boneIndex1 += combCount;
				boneWeight.boneIndex2 += combCount;
				boneWeight.boneIndex3 += combCount;
				combineBoneWeights.Add(boneWeight);
			}
			combCount += smr.bones.Length;

			InitPosture ip = SearchInitPosture(smr.name);
			Transform[] bones = smr.bones;
			// Bones are put back to the saved posture before their bind poses are taken below, so
			// the merged mesh binds in that pose. Without a saved record the current pose is used.
			if(ip != null) {
				int num = bones.Length;
				for(int j = 0; j < num; j++) {
					bones[j].localScale = ip.m_initPostures[j].localScale;
					bones[j].rotation = ip.m_initPostures[j].rotation;
					bones[j].position = ip.m_initPostures[j].position;
					combineBones.Add(bones[j]);
				}
			} else {
				foreach(Transform bone in bones) {
					combineBones.Add(bone);
				}
			}

			if(smr.sharedMaterial.mainTexture != null){
				if(_tex_merge){
					combiTex.Add(smr.renderer.sharedMaterial.mainTexture as Texture2D);
				}
				Color editColor1 = smr.sharedMaterial.GetColor("_EditColor1");
				Color editColor2 = smr.sharedMaterial.GetColor("_EditColor2");
				editColors1.Add(editColor1);
				editColors2.Add(editColor2);
			}

			if(_tex_merge){
				Texture nrm = smr.sharedMaterial.GetTexture("_NrmTex");
				if(nrm != null){
					combiTexNrm.Add(nrm as Texture2D);
				}
				Texture msk = smr.sharedMaterial.GetTexture("_MaskTex");
				if(msk != null){
					combiTexMsk.Add(msk as Texture2D);
				}
			}

			CombineInstance combineInstance;
			combineInstance = new CombineInstance();
			combineInstance.mesh = smr.sharedMesh;
			meshVtxNums[meshCount] = combineInstance.mesh.vertexCount;
			combineInstance.transform = Matrix4x4.identity;

			combineInstances.Add(combineInstance);

			// The first merged renderer is kept until the end for its material and root bone;
			// every other source renderer is removed at once.
			if(tVertsSMR == null) {
				tVertsSMR = smr;
			} else {
				DestroyImmediate(smr);
			}

			meshCount++;
		}

		// Nothing passed the filter: no output renderer, mesh or material is created.
		if(meshCount <= 0) {
			return;
		}

		List<Matrix4x4> bindPoses = new List<Matrix4x4>();
		for(int i = 0; i < combineBones.Count; ++i) {
			// Bind pose for each bone is its current world-to-local matrix, taken after the
			// postures were restored.
			bindPoses.Add(combineBones[i].worldToLocalMatrix);
		}

		SkinnedMeshRenderer outSMR = _output_go.AddComponent<SkinnedMeshRenderer>();
		outSMR.sharedMesh = new Mesh();
		// mergeSubMeshes true gives a single submesh, so the whole result uses one material.
		outSMR.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
		outSMR.sharedMesh.name = _output_go.name;

		Rect[] rects = null;
		Texture2D tBaseTex = null;
		if(combiTex.Count > 0) {
			tBaseTex = new Texture2D(16, 16);
			// Each rect gives a source texture's placement in the atlas, in 0..1 coordinates.
			rects = tBaseTex.PackTextures(combiTex.ToArray(), 0 );
		}

		Texture2D tNrmTex = null;
		if(combiTexNrm.Count > 0) {
			tNrmTex = new Texture2D(16, 16);
			tNrmTex.PackTextures(combiTexNrm.ToArray(), 0 );
		}

		Texture2D tMskTex = null;
		if(combiTexMsk.Count > 0) {
			tMskTex = new Texture2D(16, 16);
			tMskTex.PackTextures(combiTexMsk.ToArray(), 0 );
		}

		Material mat = new Material(tVertsSMR.sharedMaterial);
		
		if(tBaseTex != null){
			mat.shader = ShaderBank.Find(_shader_name, false);
			mat.mainTexture = tBaseTex;
		}
		if(tNrmTex != null){
			mat.SetTexture("_NrmTex", tNrmTex);
		}
		if(tMskTex != null){
			mat.SetTexture("_MaskTex", tMskTex);
		}

		// エディットテクスチャの書き込み
		// テクスチャの下半分にも色を格納してあり、UV値補間による色のにじみを打ち消している。
		if( rects != null )
		{
			int EDIT_TEX_W = 8;
			int EDIT_TEX_H = 16;
			m_EditTex = new Texture2D( EDIT_TEX_W, EDIT_TEX_H, TextureFormat.ARGB32, false );
			m_EditTex.wrapMode = TextureWrapMode.Clamp;
			m_EditTex.filterMode = FilterMode.Point;
			for (int i=0; i<rects.Length; ++i )
			{
				// The atlas rect is scaled into each half of the 8×16 edit texture: color1 goes in
				// the lower half, color2 in the upper. Example: rect x 0.5..1, y 0..0.5 fills x
				// 4..8 with y 0..4 for color1, and y 8..12 for color2.
				int startRectX = (int)(rects[i].xMin * EDIT_TEX_W);
				int endRectX = (int)(rects[i].xMax * EDIT_TEX_W);
				int startRectY = (int)(rects[i].yMin * 0.5f * EDIT_TEX_H);
				int endRectY = (int)(rects[i].yMax * 0.5f * EDIT_TEX_H);
				for( int y=startRectY; y<endRectY; ++y )
				{
					for(int x = startRectX; x < endRectX; ++x )
					{
						m_EditTex.SetPixel( x, y, editColors1[i] );
					}
				}
				startRectY = (int)((rects[i].yMin * 0.5f + 0.5f) * EDIT_TEX_H);
				endRectY = (int)((rects[i].yMax * 0.5f + 0.5f) * EDIT_TEX_H);
				for( int y=startRectY; y<endRectY; ++y )
				{
					for(int x = startRectX; x < endRectX; ++x )
					{
						m_EditTex.SetPixel( x, y, editColors2[i] );
					}
				}
			}
			m_EditTex.Apply();
			mat.SetTexture("_EditTex", m_EditTex);
		}

		// Each vertex UV is remapped into its mesh's atlas rect. The vertex counts in meshVtxNums
		// tell which source mesh a vertex came from.
		if(rects != null) {
			Vector2[] uvs = outSMR.sharedMesh.uv;
			Vector2[] newuvs = new Vector2[uvs.Length];
			int meshIdx = 0;
			int meshBeginVtx = 0;
			for(int i = 0; i < newuvs.Length; ++i) {
				newuvs[i].x = Mathf.Lerp(rects[meshIdx].xMin, rects[meshIdx].xMax, uvs[i].x);
				newuvs[i].y = Mathf.Lerp(rects[meshIdx].yMin, rects[meshIdx].yMax, uvs[i].y);

				if(i >= meshVtxNums[meshIdx] + meshBeginVtx) {
					meshBeginVtx += meshVtxNums[meshIdx];
					meshIdx++;
				}
			}
			outSMR.sharedMesh.uv = newuvs;
		}

		outSMR.sharedMaterial = mat;
		outSMR.bones = combineBones.ToArray();
		outSMR.sharedMesh.boneWeights = combineBoneWeights.ToArray();
		outSMR.sharedMesh.bindposes = bindPoses.ToArray();
		outSMR.rootBone = tVertsSMR.rootBone;
		outSMR.sharedMesh.RecalculateBounds();
		// The kept first source renderer goes only now, after its material and root bone were
		// copied.
		DestroyImmediate(tVertsSMR);
	}

	/// <summary>
	/// Records the current postures of the hair renderers. SkinnedMeshMerge restores them before
	/// binding.
	/// </summary>
	public void SaveInitPosture() {
		__ClearInitPosture();
		__SaveInitPosture(new IsContainable(IsContainable_Hair));
	}

	/// <summary>
	/// UpdateMeshMask runs first so that masked-out renderers are dropped by the merge, and earlier
	/// merge results are torn down. Hair renderers are merged without packing textures into one
	/// "Merge_Hair" child with the hair merge shader. The source hair part objects are then
	/// destroyed.
	/// </summary>
	public void SkinnedMeshMerge() {
		// スキニングメッシュマージ処理
		UpdateMeshMask();
		// 破棄
		__DestroyMergeObject();
		m_GameObj_Hair = new GameObject("Merge_Hair");
		m_GameObj_Hair.transform.parent = transform;
		m_GameObj_Hair.AddComponent<Animation>();
		__SkinnedMeshMerge(m_GameObj_Hair, new IsContainable(IsContainable_Hair), "lv5Chara/Hair_Merge", false);
		// 元のパーツを消去
		CharaParts[] charaParts = GetComponentsInChildren<CharaParts>();
		for( int i = 0; i < charaParts.Length; ++i ){
			string name = charaParts[i].gameObject.name;
			if(IsContainable_Hair(name) == true){
				DestroyImmediate(charaParts[i].gameObject);
			}
		}
	}

	/// <summary>
	/// True while a merged body object exists; SkinnedMeshMerge creates only the hair object.
	/// </summary>
	public bool IsMerged(){
		return m_GameObj_Body != null;
	}

	/// <summary>
	/// Nothing is loaded without a weapon. The set is named from the weapon's motion id and
	/// reloaded only when that name changes; the old set is unloaded first.
	/// </summary>
	public void LoadSoundSet() {
		if(wepCategory == CharaManager.WeaponCategory.None) {
			return;
		}
		string sound_set = "SE_cb000000_p" + CharaManager.GetWeaponMotId(wepCategory);
		Log.PrintChara("Player SE Load [" + sound_set + "]", Log.Level.Default);
		if(m_soundSet == null || m_soundSet.GetSoundSetName() != sound_set) {
			if(m_soundSet != null) {
				SoundManager.UnloadSoundSet(m_soundSet);
				m_soundSet = null;
			}
			m_soundSet = SoundManager.LoadSoundSet(sound_set);
		}
	}
	public void UnLoadSoundSet() {
		if(m_soundSet != null) {
			SoundManager.UnloadSoundSet(m_soundSet);
			m_soundSet = null;
		}
	}
	/// <summary>
	/// Destroys the part objects without going through SetPart, so the slot names, colors and edit
	/// counter stay as they are for ResumeObject.
	/// </summary>
	public void SleepObject() {
		for(int i = 0; i < (int)Parts.NUM; ++i) {
			if(m_parts[i] != null) {
				Destroy(m_parts[i].gameObject);
				m_parts[i] = null;
			}
		}
	}
	/// <summary>
	/// Reloads, by stored name, each slot that has a name but no object, such as slots emptied by
	/// SleepObject.
	/// </summary>
	public void ResumeObject() {
		for(int i = 0; i < (int)Parts.NUM; ++i) {
			string name = m_partsName[i];
			if(string.IsNullOrEmpty(name) == false && m_parts[i] == null){
				CharaManager.LoadCharaParts(this, (Parts)i, name, true);
			}
		}
	}
}
