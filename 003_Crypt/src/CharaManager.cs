/*
 * Builds, loads and photographs the game's characters through one shared instance that the static
 * methods reach via m_this. Awake registers the first instance and creates the "MainChara" and
 * "Shadow" roots and the loader list, and Update advances every registered CharaLoader and starts
 * a reserved capture upload. Main characters sit in three slots, each paired with a face and a
 * body capture context. Building one goes skeleton (LoadEditCharaBase), then parts
 * (LoadCharaParts), then weapons (LoadChara and ChangeWeapon), then motion (LoadCharaMotion). Each
 * step is a request on the object's CharaLoader whose callback attaches the loaded asset. Part
 * loads allow one in flight per slot and queue a single reservation behind it, and missing face or
 * body parts fall back to fixed error parts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class CharaManager : MonoBehaviour {
	/// <summary>
	/// Value order matters: the integer value indexes s_weaponCategoryToMotId and
	/// s_charaFieldWeaponAttach, and Num sizes both tables.
	/// </summary>
	public enum WeaponCategory : int {
		None,
		Sword,
		DoubleKnife,
		Staff,
		Bow,
		BothAx,
		Whip,
		Broom,
		Koto,
		Shield,
		Num,
	};

	/// <summary>
	/// Indexes s_charaWeaponAttach and the two-entry weapon arrays in __CreateMainChara, where
	/// WeaponMain is 0 and WeaponSub is 1.
	/// </summary>
	public enum WeaponType : int {
		WeaponMain,
		WeaponSub,
		Shield,
		Num
	};

	/// <summary>
	/// Read through on every access, so it reflects whatever GameDataManager holds at the time of
	/// the call.
	/// </summary>
	private GDSCharaPartsList m_charaPartsList { get { return GameDataManager.CharaParts; } }

	public MaterialAnimeResourcePreset	m_FaceAnimePreset;
	[SerializeField] private string		m_FaceDefaultPlayPreset;

	/// <summary>
	/// Bound to the material's "_MaskTex" slot on face capture textures by CoroutineSetMaskTex.
	/// </summary>
	[SerializeField] private Texture	m_capMaskTexture;

	/// <summary>
	/// Three main-character slots indexed by the uint _idx of the static methods, so an index of 3
	/// or more throws IndexOutOfRangeException. The two capture arrays below are kept index-aligned
	/// with this one, and ChangeMainCharaIndex swaps all three together.
	/// </summary>
	private EditChara[]					m_mainChara = new EditChara[3];
	private GameObject					m_mainCharaRoot = null;
	private EasyCapCtx[]				m_mainCharaFaceCapCtx = new EasyCapCtx[3];
	private EasyCapCtx[]				m_mainCharaBodyCapCtx = new EasyCapCtx[3];

	/// <summary>
	/// One pending upload of a capture for a player id. CaptureMainChara fills it, and Update
	/// consumes it once the capture is usable.
	/// </summary>
	public class FaceCapUploadCtx {
		public string	m_playerID = null;
		public EasyCapCtx	m_capCtx = null;
		public UploadCtx	m_uploadCtx = null;

		/// <summary>
		/// Both the id and the capture must be set. Update clears both after starting the upload,
		/// so a reservation fires once.
		/// </summary>
		public bool IsReserved { get { return m_playerID!=null && m_capCtx!=null; } }
	}

	private FaceCapUploadCtx			m_faceCapUploadCtx = new FaceCapUploadCtx();

	private readonly string				m_charaMotBasePath = "Model/Chara/_mot/";
	/// <summary>
	/// "##" is replaced with the two-digit motion skeleton number and "$$$" with the three-digit
	/// motion id in GetCharaMotPath.
	/// </summary>
	private readonly string				m_charaMotPath = "Model/Chara/_mot/cb0000##_p$$$.prefab";
	/// <summary>
	/// Uses the same placeholders as m_charaMotPath, but "##" takes LoadCameraWinMotion's own
	/// skeleton code.
	/// </summary>
	private readonly string				m_cameraWinMotPath = "Model/Chara/_mot/cmr_win_c0000##_p$$$.prefab";
	private readonly string				m_cameraBattleInMotPath = "Model/Chara/_mot/cmr00_bti.prefab";

	/// <summary>
	/// Fallback part ids that __LoadCharaParts substitutes when a face or body part fails to load.
	/// </summary>
	private readonly string				m_errorFacePartsId = "cf9999";
	private readonly string				m_errorBodyPartsId = "cb9999";

	// SE 足音有効/無効フラグ
	private bool						m_isEnableFootSe = false;
	
	// ready Flag
	private bool						m_isLoadedCharaManager = false;
	/// <summary>
	/// Becomes true only after the singleton's Start has run, and stays false while no instance is
	/// registered.
	/// </summary>
	public static bool IsLoadedCharaManager {
		get {
			if (m_this != null) {
				return m_this.m_isLoadedCharaManager;
			}
			return false;
		}
	}

	// System Area Circle Shadow
	[SerializeField] private GameObject	m_effShadow = null; 
	private GameObject					m_shadowRoot = null;		// Shadowの親
	
	[SerializeField] private GameObject	m_resMenuLight = null;

	[SerializeField] private GameObject	m_resFootEffect = null;

	/// <summary>
	/// Set by the first instance to run Awake and cleared only by that same instance's OnDestroy.
	/// Most static methods dereference it directly, so they must not be called before Awake or
	/// after destruction.
	/// </summary>
	private static CharaManager			m_this = null;
	public static CharaManager This { get { return m_this; } }

	/// <summary>
	/// Created in Awake, ticked every frame in Update, and filled through AddCharaLoader.
	/// </summary>
	private LinkedList<CharaLoader>		m_listLoader = null;

	/// <summary>
	/// Needs the singleton to exist. LinkedList.AddLast always returns a new node, so the result is
	/// true whenever the call returns.
	/// </summary>
	public static bool AddCharaLoader(CharaLoader _loader) {
		return (m_this.m_listLoader.AddLast(_loader) != null);
	}
	public static void DeleteCharaLoader(CharaLoader _loader) {
		if (m_this == null) { return; }
		m_this.m_listLoader.Remove(_loader);
	}

	/// <summary>
	/// Walks every registered loader and sleeps the EditChara on the same GameObject. Loaders
	/// without one are skipped, and ResumeObject below mirrors this.
	/// </summary>
	public static void SleepObject()
	{
		for (LinkedListNode<CharaLoader> it=m_this.m_listLoader.First; it!=null; it=it.Next) {
			CharaLoader	loader = it.Value;
			EditChara edit = loader.GetComponent<EditChara>();
			if (edit != null) {
				edit.SleepObject();
			}
		}
	} 
	public static void ResumeObject()
	{
		for (LinkedListNode<CharaLoader> it=m_this.m_listLoader.First; it!=null; it=it.Next) {
			CharaLoader	loader = it.Value;
			EditChara edit = loader.GetComponent<EditChara>();
			if (edit != null) {
				edit.ResumeObject();
			}
		}
	} 	
	
	/// <summary>
	/// Indexed by the second character of a weapon name minus 'a', so its order differs from the
	/// WeaponCategory enum.
	/// </summary>
	private static WeaponCategory[] s_weaponNameToCategory = new WeaponCategory[] {
		WeaponCategory.Sword,		// Sword
		WeaponCategory.BothAx,		// BothAx
		WeaponCategory.DoubleKnife,	// DoubleKnife
		WeaponCategory.Whip,		// Whip
		WeaponCategory.Staff,		// Staff
		WeaponCategory.Broom,		// Broom
		WeaponCategory.Bow,			// Bow
		WeaponCategory.Koto,		// Koto
		WeaponCategory.Shield,		// Shield
	};

	/// <summary>
	/// Reads the first two characters, and a name shorter than two characters makes ToCharArray
	/// throw ArgumentOutOfRangeException. For example, "wc..." gives index 2, which is DoubleKnife,
	/// and "wi..." gives index 8, which is Shield. A second letter past 'i', or a first letter
	/// other than 'w', yields None.
	/// </summary>
	public static 
	WeaponCategory		GetWeaponCategory(string _name)
	{
		char[]	name_c = _name.ToCharArray(0, 2);
		if (name_c[0]=='w') {
			int	index = name_c[1] - 'a';
			if (0<=index && index<s_weaponNameToCategory.Length) {
				return s_weaponNameToCategory[index];
			}
		}
		return WeaponCategory.None;
	}

	/// <summary>
	/// Motion id per WeaponCategory. A 0 (None and Shield) means no weapon motion, and the motion
	/// and path helpers return false or null for it.
	/// </summary>
	private static uint[] s_weaponCategoryToMotId = new uint[(int)WeaponCategory.Num] {
		0,
		520,
		540,
		560,
		580,
		530,
		550,
		570,
		590,
		0,
	};

	
	/// <summary>
	/// Battle attach bone names indexed by WeaponType.
	/// </summary>
	private static string[] s_charaWeaponAttach = new string[(int)WeaponType.Num] {
		"r_hand01",	// Weapon Main
		"l_hand01",	// Weapon Sub
		"l_arm01",	// Shield
	};

	/// <summary>
	/// Field attach bone names indexed by WeaponCategory. None maps to null.
	/// </summary>
	private static string[] s_charaFieldWeaponAttach = new string[(int)WeaponCategory.Num] {
		null,		// None
		"l_wpn04",		// Sword
		"r_wpn05",		// DoubleKnife
		"l_wpn02",		// Staff
		"l_wpn03",		// Bow
		"l_wpn02",		// BothAx
		"l_wpn05",		// Whip
		"l_wpn02",		// Broom
		"l_wpn03",		// Koto
		"l_wpn01",		// Shield
	};

	private static readonly string[] m_charaFootNullName = new string[] {
		"l_l3",
		"r_l3",
	};

	/// <summary>
	/// In battle, Bow attaches to the sub hand and Shield to the arm, and every other category,
	/// None included, goes to the main hand. Outside battle the per-category field table is used,
	/// so None returns null there.
	/// </summary>
	public static string GetWeaponAttachName(GameCharaLogic _obj, 
											 WeaponCategory _category, 
											 bool _isBattle)
	{
		if (_isBattle) {
			if (_category == WeaponCategory.Bow) {
				return s_charaWeaponAttach[1];
			} else if (_category == WeaponCategory.Shield) {
				return s_charaWeaponAttach[2];
			}
			return s_charaWeaponAttach[0];
		}
		return s_charaFieldWeaponAttach[(int)_category];
	}
	/// <summary>
	/// The category's integer value indexes the table directly, so WeaponCategory.Num itself would
	/// fall outside it.
	/// </summary>
	public static uint GetWeaponMotId(WeaponCategory _category) 
	{
		return s_weaponCategoryToMotId[(int)_category];
	}
	/// <summary>
	/// Example: "wa..." resolves to Sword and then to motion id 520. A name not starting with 'w'
	/// resolves to None and returns 0.
	/// </summary>
	public static uint GetWeaponMotId(string _name) 
	{
		return GetWeaponMotId(GetWeaponCategory(_name));
	}

	public static bool IsEnableFootSE() { return m_this.m_isEnableFootSe; }
	public static void SetEnableFootSE(bool _flag) { m_this.m_isEnableFootSe = _flag; }

	/// <summary>
	/// Only the first instance takes over. Later instances create no roots and keep m_listLoader
	/// null, which matters for their own Update.
	/// </summary>
	void Awake()
	{
		if (m_this == null) {
			m_this = this;
			
			GameObject	global_obj = GameManager.globalObject;
			
			// Both roots are parented to the global object. Main characters and circle shadows are
			// gathered under them by SetMainChara, LoadEditCharaBase and CreateCircleShadow.
			m_mainCharaRoot = new GameObject("MainChara");
			m_mainCharaRoot.transform.parent = global_obj.transform;
			
			m_shadowRoot = new GameObject("Shadow");
			m_shadowRoot.transform.parent = global_obj.transform;
			
			m_listLoader = new LinkedList<CharaLoader>();
		}
	}
	/// <summary>
	/// Compares against this so that destroying a second, unregistered instance does not clear the
	/// active singleton.
	/// </summary>
	void OnDestroy()
	{
		if (m_this == this) {
			m_this = null;
		}
	}
	
	// Use this for initialization
	void Start()
	{
		m_isLoadedCharaManager = true;
	}
	
	/// <summary>
	/// Returns null when no instance or shadow prefab exists, and also for any name containing
	/// "FieldPlayer1". Otherwise the copy is named after the character, parented under the Shadow
	/// root, and has shadow casting and receiving turned off on every renderer, including inactive
	/// ones.
	/// </summary>
	public static GameObject CreateCircleShadow(string _name)
	{
		if (m_this == null || m_this.m_effShadow == null) {
			return null;
		}
		if (_name != null && _name.IndexOf("FieldPlayer1")>=0) {
			return null;
		}
		
		GameObject	shadow = GameObject.Instantiate(m_this.m_effShadow) as GameObject;
		if (shadow == null) {
			return null;
		}
		shadow.name = _name;
		shadow.transform.parent = m_this.m_shadowRoot.transform;
		
		Renderer[]	rend = shadow.GetComponentsInChildren<Renderer>(true);
		if (rend != null) {
			foreach (var it in rend) {
				it.castShadows = false;
				it.receiveShadows = false;
			}
		}
		
		// Returned inactive; activating it is left to whoever shows it.
		shadow.SetActive(false);
		
		return shadow;
	}
	
	/// <summary>
	/// Idempotent: a character whose CircleShadow already holds a shadow returns true without
	/// creating another. A new CircleShadow component gets its vertical offset only when it is
	/// created here.
	/// </summary>
	public static bool SetupCircleShadow(GameCharaLogic _chara)
	{
		if (m_this.m_effShadow == null) {
			return false;
		}
		
		CircleShadow	cs = _chara.gameObject.GetComponent<CircleShadow>();
		if (cs != null && cs.Shadow != null) {
			return true;
		}
		
		GameObject	shadow = CreateCircleShadow(_chara.name);
		if (shadow == null) {
			return false;
		}
		
		if (cs == null) {
			cs = _chara.gameObject.AddComponent<CircleShadow>();
			cs.FixPosY = 0.015f;
		}
		// 親ボーン・c_c1があるならそれを親にする（フォロー追加にて）
		Transform[]	trans = _chara.transform.GetComponentsInChildren<Transform>(true);
		// Parent falls back from c_c1 to c_gbl to the character's own transform. ParentY uses
		// c_gbl, or the character when c_gbl is absent.
		Transform	c_c1_tr = GameCharaLogic.Search<Transform>(trans, "c_c1");
		Transform	c_gbl_tr = GameCharaLogic.Search<Transform>(trans, "c_gbl");
		if (c_gbl_tr == null) { c_gbl_tr = _chara.transform; }
		
		if (c_c1_tr == null) { c_c1_tr = c_gbl_tr; }
		cs.Chara   = _chara;
		cs.Parent  = c_c1_tr;
		cs.ParentY = c_gbl_tr;
		cs.Shadow  = shadow;
		// 準備の都合で大きめに設定。あとで正解の大きさにリセットされているはず
		float	shadow_scale = _chara.charaWidth * 1.25f;
		// Example: a charaWidth of 0.8 gives a uniform scale of 1.0.
		shadow.transform.localScale = new Vector3(shadow_scale, shadow_scale, shadow_scale);
		
		return true;
	}
	
	/// <summary>
	/// Returns null when the manager is missing. An out-of-range index still throws.
	/// </summary>
	public static EditChara	GetMainChara(uint _idx)
	{
		if (m_this == null) { return null; }
		return m_this.m_mainChara[_idx];
	}
	/// <summary>
	/// Clearing the slot first destroys any previous character in that slot, together with its
	/// capture contexts, even when the same object is passed in again.
	/// </summary>
	public static void		SetMainChara(uint _idx, EditChara _chara)
	{
		DestroyMainChara(_idx);
		
		m_this.m_mainChara[_idx] = _chara;
		if (_chara != null) {
			_chara.transform.parent = m_this.m_mainCharaRoot.transform;
			_chara.transform.position = m_this.m_mainCharaRoot.transform.position;
			_chara.gameObject.layer = m_this.m_mainCharaRoot.layer;
			_chara.gameObject.SetActive(true);
			
			// The layer is copied to every descendant, inactive ones included, because Unity
			// layers are not inherited from the parent.
			Transform[]	tran_list = _chara.gameObject.GetComponentsInChildren<Transform>(true);
			foreach (Transform tran in tran_list) {
				tran.gameObject.layer = m_this.m_mainCharaRoot.layer;
			}
			
			// The shadow is set up only after the loader reports load end, since SetupCircleShadow
			// looks up bones that exist only once the skeleton is attached.
			CharaLoader	ld = CharaLoader.GetLoader(_chara.gameObject);
			if (ld != null) {
				ld.AddFuncLoadEnd((GameObject _obj, bool _error) =>
				{
					if (_chara != null) {
						SetupCircleShadow(_chara);
					}
				});
			}
		}
	}
	/// <summary>
	/// Unity's Destroy is deferred to the end of the frame, so childCount stays constant during the
	/// loop and indexing by ii reaches every child. With _withInstance false, the root object
	/// survives with its components, but its children and both capture contexts are dropped.
	/// </summary>
	public static void		DestroyMainChara(uint _idx, bool _withInstance = true)
	{
		EditChara	chara = GetMainChara(_idx);
		if (chara != null) {
			for (int ii=0; ii<chara.transform.childCount; ++ii) {
				UnityEngine.Object.Destroy(chara.transform.GetChild(ii).gameObject);
			}
			if (_withInstance) {
				UnityEngine.Object.Destroy(chara.gameObject);
			}
		}
		if (m_this.m_mainCharaFaceCapCtx[_idx] != null) {
			m_this.m_mainCharaFaceCapCtx[_idx].Destroy();
			m_this.m_mainCharaFaceCapCtx[_idx] = null;
		}
		if (m_this.m_mainCharaBodyCapCtx[_idx] != null) {
			m_this.m_mainCharaBodyCapCtx[_idx].Destroy();
			m_this.m_mainCharaBodyCapCtx[_idx] = null;
		}
	}
	/// <summary>
	/// Swaps the character and both capture contexts between the two slots and renames each
	/// character after its new slot. Example: moving into slot 2 names it "MainChara02".
	/// </summary>
	public static void 		ChangeMainCharaIndex(uint _old_idx, uint _new_idx)
	{
		EditChara	old_edit = m_this.m_mainChara[_old_idx];
		EasyCapCtx	old_face_ctx = m_this.m_mainCharaFaceCapCtx[_old_idx];
		EasyCapCtx	old_body_ctx = m_this.m_mainCharaBodyCapCtx[_old_idx];
		
		EditChara	new_edit = m_this.m_mainChara[_new_idx];
		EasyCapCtx	new_face_ctx = m_this.m_mainCharaFaceCapCtx[_new_idx];
		EasyCapCtx	new_body_ctx = m_this.m_mainCharaBodyCapCtx[_new_idx];
		
		// Either slot may be empty. An empty source simply leaves the destination empty.
		if (old_edit != null) {
			old_edit.name = "MainChara" + _new_idx.ToString("00");
		}
		m_this.m_mainChara[_new_idx] = old_edit;
		m_this.m_mainCharaFaceCapCtx[_new_idx] = old_face_ctx;
		m_this.m_mainCharaBodyCapCtx[_new_idx] = old_body_ctx;
		
		if (new_edit != null) {
			new_edit.name = "MainChara" + _old_idx.ToString("00");
		}
		m_this.m_mainChara[_old_idx] = new_edit;
		m_this.m_mainCharaFaceCapCtx[_old_idx] = new_face_ctx;
		m_this.m_mainCharaBodyCapCtx[_old_idx] = new_body_ctx;
	}
	/// <summary>
	/// Removes every direct child except the c_gbl skeleton root, then lets EditChara clear its
	/// part records.
	/// </summary>
	public static void		ClearPartsMainChara(uint _idx)
	{
		EditChara	chara = GetMainChara(_idx);
		if (chara != null) {
			int		ii = 0;
			// Setting parent to null removes the child from childCount immediately, so the index
			// advances only past the kept c_gbl node.
			while (ii<chara.transform.childCount) {
				Transform	tran = chara.transform.GetChild(ii);
				if (tran.name != "c_gbl") {
					tran.transform.parent = null;
					UnityEngine.Object.Destroy(tran.gameObject);
				} else {
					ii++;
				}
			}

			chara.ClearParts();
		}
	}
	/// <summary>
	/// With a skeleton type of None and an existing character, that character is reactivated and
	/// returned as is, and the callback waits on its loader. Any other case builds from an empty
	/// CharaSetupData, and __CreateMainChara then reuses that slot's part names.
	/// </summary>
	public static EditChara 
							CreateMainChara(uint _idx, 
											GDSCharaPartsList.SkeletonType _type = GDSCharaPartsList.SkeletonType.None,
											bool _merge=false, 
											int _dataIndex=-1, 
											Action<GameObject, bool> _callback = null)
	{
		CharaSetupData	data = new CharaSetupData();
		
		if (_type != GDSCharaPartsList.SkeletonType.None) {
			data.skeType = _type;
		} else {
			// Reuse path: nothing is reloaded, so a caller wanting different parts must pass a
			// skeleton type or use the CharaSetupData overload.
			EditChara		baseChara = GetMainChara(_idx);
			if (baseChara != null) {
				baseChara.gameObject.SetActive(true);
				if (_callback != null) {
					CharaLoader	loader = CharaLoader.GetLoader(baseChara.gameObject);
					loader.AddFuncLoadEnd(_callback);
				}
				return baseChara;
			}
		}
		
		return __CreateMainChara(_idx, data, _merge, _callback);
	}
	
	public static EditChara	CreateMainChara(uint _idx, CharaSetupData _data, bool _marge = false, Action<GameObject, bool> _callback = null)
	{
		return __CreateMainChara(_idx, _data, _marge, _callback);
	}
	
	/// <summary>
	/// Rebuilds or creates the character in slot _idx. When a character exists, its part names and
	/// weapon objects are kept, its children are torn down and its GameObject is reused as the new
	/// base. The skeleton request is then issued, followed by a request per part and per weapon and
	/// finally the main-weapon motion. The callback is queued on the loader or, with no character,
	/// called at once with null.
	/// </summary>
	public static EditChara 
		__CreateMainChara(uint _idx, 
						  CharaSetupData _data, 
						  bool _merge, 
						  Action<GameObject, bool> _callback = null)
	{
		// Full構成だといつアレになるかわからんので、SkinnedMeshMerge()は無効化
		_merge = false;
		
		// _merge has just been overwritten with false, so the caller's value has no effect on any
		// of the merge checks below.
		GameObject			base_obj = null;
		
		string[]			data_parts = _data.partsName;
		// Slot 0 is the main weapon and slot 1 the sub weapon, matching WeaponType.
		string[] 			data_weapons = new string[] { _data.weaponName, _data.weaponName2 };
		GameObject[]		weapon_obj = new GameObject[2];
		
		GameObject			weaponMainObj = null;
		GameObject			weaponSubObj = null;
		
		bool				reload_bone = false;
		
		// Existing character: its current state overrides the part names in _data, so the old
		// parts are reloaded onto the new base.
		if (m_this.m_mainChara[_idx] != null) {
			EditChara chara = m_this.m_mainChara[_idx];
			
			// これまでのキャラデータをコピー
			data_parts = new string[chara.partsName.Length];
			// Copied rather than shared, because chara.Clear below may reset the character's own
			// array.
			Array.Copy(chara.partsName, data_parts, chara.partsName.Length);
			
			weaponMainObj = chara.wepObj;
			if (weaponMainObj != null) {
				data_weapons[(int)WeaponType.WeaponMain] = weaponMainObj.name;
				weapon_obj[(int)WeaponType.WeaponMain] = weaponMainObj;
			}
			// The sub-weapon object is carried over only while the character has a shield.
			weaponSubObj = chara.wepObj2;
			if (weaponSubObj != null && chara.isHaveShield) {
				data_weapons[(int)WeaponType.WeaponSub] = weaponSubObj.name;
				weapon_obj[(int)WeaponType.WeaponSub] = weaponSubObj;
			}
			
			// Skeleton type None in the data means keep the current skeleton.
			if (_data.skeType == GDSCharaPartsList.SkeletonType.None) {
				_data.skeType = chara.skeletonType;
			}
			
			if (_merge != chara.IsMerged()) {
				DestroyMainChara(_idx, false);
				reload_bone = true;
			}
			chara.gameObject.SetActive(true);
			
			// With the same skeleton and no bone reload, nothing is rebuilt and the existing
			// character is returned.
			if (chara.skeletonType == _data.skeType) {
				if (!reload_bone) {
					// 大丈夫。骨は生き残る
					if (_merge && !chara.IsMerged()) {
						chara.SkinnedMeshMerge();
					}
					if (_callback != null) {
						CharaLoader	ld = CharaLoader.GetLoader(chara.gameObject);
						ld.AddFuncLoadEnd(_callback);
					}
					return chara;
				}
			} else {
				// 骨が違ってても同じタイプ間なら骨は殺さなくて大丈夫
				reload_bone = false;
			}
			
			// 再ロード
			reload_bone = false;	// ここのreload_boneのフラグは骨キャラ再ロードフラグ
			
			// From here the old object is reused as the base for a fresh skeleton load.
			base_obj = chara.gameObject;
			
			if (!reload_bone) {
				// 骨が同じ場合はWeapon以外を消して再利用
				if (weapon_obj[(int)WeaponType.WeaponMain] != null) {
					// Weapons are moved to the scene root first so that destroying the character's
					// children below does not destroy them. They are re-attached later through
					// ChangeWeapon.
					chara.wepObj.transform.parent = m_this.transform.root;
					chara.wepObj = null;
				}
				if (weapon_obj[(int)WeaponType.WeaponSub] != null) {
					chara.wepObj2.transform.parent = m_this.transform.root;
					chara.wepObj2 = null;
				}
				
				chara.Clear();
				m_this.m_mainChara[_idx] = null;
				
				// 一応参照を外す
				Transform	tran = base_obj.transform;
				// Children are collected before detaching, because detaching shifts the remaining
				// indices.
				Transform[]	children = new Transform[tran.childCount];
				for (int ii=0; ii<tran.childCount; ++ii) {
					children[ii] = tran.GetChild(ii);
				}
				foreach (Transform child in children) {
					child.parent = null;
					GameObject.Destroy(child.gameObject);
				}
			}
		}
		
		// Skeleton
		if (_data.skeType == GDSCharaPartsList.SkeletonType.None) {
			// Default skeleton when neither the data nor an existing character supplied one.
			_data.skeType = GDSCharaPartsList.SkeletonType.NormalMan;
		}
		
		if (!reload_bone) {
			// LoadEditCharaBase reuses the old object. CreateEditCharaBase makes a new one named
			// after the slot, for example "MainChara00".
			if (base_obj != null)
				base_obj = m_this.LoadEditCharaBase(base_obj, _data.skeType);
			else
				base_obj = CreateEditCharaBase("MainChara" + _idx.ToString("00"), _data.skeType);
		}
		
		if (base_obj != null) {
			EditChara	chara = base_obj.GetComponent<EditChara>();
			m_this.m_mainChara[_idx] = chara;
			
			// デフォルトのパーツ情報補完
			if (data_parts == null) {
				// Runs only when neither _data nor an existing character provided part names.
				data_parts = GetDefaultPartsNameList(_idx, data_weapons);
			}
			
			// The array position is the EditChara.Parts value, so null entries keep their slot but
			// request nothing.
			int		index = 0;
			foreach (string partsName in data_parts) {
				if (partsName != null) {
					LoadCharaParts(chara, (EditChara.Parts)index, partsName);
				}
				index++;
			}
			
			// Only the main weapon (ii == 0) picks the motion. A null main weapon leaves None, for
			// which LoadCharaMotion loads nothing.
			WeaponCategory	mot_category = WeaponCategory.None;
			for (int ii=0; ii<data_weapons.Length; ++ii) {
				if (data_weapons[ii] == null) {
					continue;
				}
				WeaponCategory	category = CharaManager.GetWeaponCategory(data_weapons[ii]);
				// Carried-over weapon objects are re-attached, and any other weapon is loaded by
				// name from the character data path. A name with no known path is skipped
				// silently.
				if (weapon_obj[ii] != null) {
					if (!reload_bone
						&& ChangeWeapon(chara, category, weapon_obj[ii]) == false) {
						GameObject.Destroy(weapon_obj[ii]);
						weapon_obj[ii] = null;
					}
				} else {
					string	path = GameDataManager.CharaData.SearchDataPath(data_weapons[ii]);
					if (path != null) {
						GameObject	wep_obj = LoadChara(data_weapons[ii], path, null);
						if (wep_obj != null) {
							if (ChangeWeapon(chara, category, wep_obj) == false) {
								GameObject.Destroy(wep_obj);
								wep_obj = null;
							}
						}
					}
				}
				// The category is recorded even when the weapon's object is missing, because it
				// comes from the name alone.
				if (ii == 0) {
					mot_category = category;
				}
			}

			// Called before the skeleton or parts have loaded, since every request above is
			// asynchronous.
			chara.SaveInitPosture();
			
			if (_merge) {
				chara.SkinnedMeshMerge();
			}
			
			if (!reload_bone) {
				LoadCharaMotion(chara, mot_category);
			}
		}
		
		// When a character exists, the callback fires after every queued request on its loader.
		// Otherwise it is called at once with null and true.
		if (_callback != null) {
			if (m_this.m_mainChara[_idx] != null) {
				CharaLoader	ld = CharaLoader.GetLoader(m_this.m_mainChara[_idx].gameObject);
				ld.AddFuncLoadEnd(_callback);
			} else {
				_callback(null, true);
			}
		}
		
		return m_this.m_mainChara[_idx];
	}
	
	/// <summary>
	/// A null result from LoadEditCharaBase means no skeleton path was found, and the new object is
	/// destroyed.
	/// </summary>
	public static GameObject CreateEditCharaBase(string _name, GDSCharaPartsList.SkeletonType _type, Action<GameObject, bool> _callback = null)
	{
		GameObject		result = new GameObject(_name);
		
		if (m_this.LoadEditCharaBase(result, _type, _callback) == null) {
			GameObject.Destroy(result);
			return null;
		}
		
		return result;
	}
	/// <summary>
	/// Looks up the skeleton prefab path, parents the object under MainChara, ensures CharaMotEvent
	/// and EditChara exist, sets the height, and queues the skeleton load in loader slot 0. Returns
	/// null only when no skeleton path exists, and in that case the object has not been reparented.
	/// </summary>
	public GameObject LoadEditCharaBase(GameObject _obj, GDSCharaPartsList.SkeletonType _type, Action<GameObject, bool> _callback = null)
	{
		int					loader_index = 0;
		
		// 骨格
		string		skel_path = m_charaPartsList.SearchPartsPath("cb0000", 
										GDSCharaPartsList.GetMotionSkeletonType(_type), 
										GDSCharaPartsList.PartsType.Head);
		if (skel_path == null) {
			return null;
		}
		
		_obj.transform.parent = m_mainCharaRoot.transform;
		
		// Event
		if (_obj.GetComponent<CharaMotEvent>() == null) {
			_obj.AddComponent<CharaMotEvent>();
		}
		
		// CharaData
		EditChara edit = _obj.GetComponent<EditChara>();
		if (edit == null) {
			edit = _obj.AddComponent<EditChara>();
		}
		// Pending part reservations from a previous build are dropped, so they cannot load onto
		// the new skeleton.
		edit.ClearReserveLoadInfoAll();
		
		edit.skeletonType = _type;

		// Height by skeleton: 1.85 for MachoMan, 1.3 for either child type, and 1.8 for all
		// others.
		edit.charaHeight = 1.8f;
		if (_type == GDSCharaPartsList.SkeletonType.MachoMan) {
			edit.charaHeight = 1.85f;
		} else if (_type == GDSCharaPartsList.SkeletonType.ChildWoman
				|| _type == GDSCharaPartsList.SkeletonType.ChildMan) {
			edit.charaHeight = 1.3f;
		}
		
		{
			CharaLoader		loader = CharaLoader.GetLoader(_obj.gameObject);
			// Slot 0 is the skeleton. __LoadCharaParts uses part value + 2 and motions use slot 1,
			// so these requests do not share a slot.
			loader.LoadRequest(loader_index++, skel_path, delegate(CharaLoader.Info _info)
			{
				GameObject		res_obj = CharaLoader.GetAsset<GameObject>(_info.hdl);
				if (res_obj != null) {
					GameObject		new_obj = GameObject.Instantiate(res_obj) as GameObject;
					
					// Reparenting keeps world pose, so each moved bone's local position, rotation
					// and scale are restored to the prefab's values.
					int	chrNum = new_obj.transform.childCount;
					for (int ii=0; ii<chrNum; ++ii) {
						Transform	chld = new_obj.transform.GetChild(ii);
						Vector3		trans     = chld.localPosition;
						Vector3		localScle = chld.localScale;
						Quaternion	rotate    = chld.localRotation;
						
						chld.parent         = _obj.transform;
						chld.localPosition  = trans;
						chld.localRotation  = rotate;
						chld.localScale     = localScle;
					}
					// Only the moved bones are kept; the instantiated prefab root is discarded.
					GameObject.Destroy(new_obj);
					
					// The object is briefly activated so that OnCreatedSkeleton reaches its
					// components, then put back to its earlier state.
					bool		active_backup = _obj.activeSelf;
					_obj.SetActive(true);
					_obj.SendMessage("OnCreatedSkeleton", SendMessageOptions.DontRequireReceiver);
					if (!active_backup) {
						_obj.SetActive(false);
					}
					
					// Passes null when the object has no GameCharaLogic component.
					SetupCircleShadow(_obj.GetComponent<GameCharaLogic>());
				} else {
					// error
					loader.DeleteLoadInfoAll();
				}
				return true;
			});
			// The callback runs once all of this loader's queued requests have finished.
			loader.AddFuncLoadEnd(_callback);
		}
		
		// 顔用のMaterialAnimePreset.
		if (m_FaceAnimePreset != null) {
			// Shares the manager's face preset with the character. The default preset name is
			// applied only when one is configured.
			MaterialAnimePlayerPreset	matApPreset;
			matApPreset = _obj.GetComponent<MaterialAnimePlayerPreset>();
			
			if (matApPreset == null) {
				matApPreset = _obj.AddComponent<MaterialAnimePlayerPreset>();
			}
			matApPreset.SetResource(m_FaceAnimePreset);
			
			if (!string.IsNullOrEmpty(m_FaceDefaultPlayPreset)) {
				matApPreset.PlayPresetOnAwake = m_FaceDefaultPlayPreset;
			}
			matApPreset.Rebuild();
		}
		
		return _obj;
	}
	
	/// <summary>
	/// Removal on the instance without a loader list would throw here, so Update relies on Awake
	/// having created m_listLoader.
	/// </summary>
	private void Update()
	{
		LinkedListNode<CharaLoader>	next;
		// next is read before a possible removal, so unlinking the current node does not end the
		// walk. A loader whose object was destroyed compares equal to null and is pruned.
		for (LinkedListNode<CharaLoader> it=m_listLoader.First; it!=null; it=next) {
			next = it.Next;
			CharaLoader	loader = it.Value;
			if (loader == null) {
				m_listLoader.Remove(it);
			} else {
				loader.UpdateLoader();
			}
		}

		// The upload starts only once the capture reports Usable; clearing the id and context
		// afterwards makes it fire only once per reservation.
		if (m_faceCapUploadCtx!=null && m_faceCapUploadCtx.IsReserved
			&& m_faceCapUploadCtx.m_capCtx.status == EasyCapture.Status.Usable
		) {
			// Each time this block runs, UploadRequest replaces the previous m_uploadCtx.
			Log.PrintChara("Request Capture Upload : " + m_faceCapUploadCtx.m_playerID, Log.Level.Default);
			m_faceCapUploadCtx.m_uploadCtx = NetCharaImageManager.UploadRequest(m_faceCapUploadCtx.m_playerID, m_faceCapUploadCtx.m_capCtx.texture);
			m_faceCapUploadCtx.m_capCtx = null;
			m_faceCapUploadCtx.m_playerID = null;
		}
	}
	
	/// <summary>
	/// At most one load per part slot is in flight. While the slot is busy, one reservation is
	/// pushed behind it and returns true without loading. A duplicate of the pending reservation,
	/// or of the in-flight name when nothing is reserved, is ignored. The reservation runs when the
	/// current load ends.
	/// </summary>
	public static bool		LoadCharaParts(EditChara _obj, EditChara.Parts _partsType, string _partsName, bool _disableWithDelete = true)
	{
		if (_obj.loadingPartsName[(int)_partsType] != null) {
			// 枠に空きなし。
			EditChara.LoadInfo		li = _obj.GetReserveLoadInfo(_partsType);
			if (li.enable == true) {
				if (li.name == _partsName) {
					// 直前にブッキングされているのと同じなので、何もしなくていい
					return true;
				}
			} else {
				if (_obj.loadingPartsName[(int)_partsType] == _partsName) {
					// ロード中のと同じなので、今のとは別の予約はキャンセルしなくていいい。
					return true;
				}
			}
			
			// Pushing replaces whatever reservation was already held for this part.
			li = new EditChara.LoadInfo();
			li.part = _partsType;
			li.name = _partsName;
			_obj.PushReserveLoadInfo(li);
			
			return true;
		}
		return LoadCharaPartsDirect(_obj, _partsType, _partsName, _disableWithDelete);
	}
	/// <summary>
	/// Looks up the part for the character's skeleton. With no resource path, the part is
	/// optionally detached, any reservation is run, and false is returned. Otherwise the part is
	/// marked in flight and the request is queued.
	/// </summary>
	public static bool		LoadCharaPartsDirect(EditChara _obj, EditChara.Parts _partsType, string _partsName, bool _disableWithDelete = true)
	{
		// ダイレクトでロードの場合は（王様の命令で）予約はキャンセル
		// 最新状態が今のままならロードされるだろうし、新しい別のやつが来ているならキャンセルされるのは正解
		_obj.loadingPartsName[(int)_partsType] = null;
		
		GDSCharaPartsList.PartsType		psty = EditChara.ConvPartsTypeToGDSPartsType(_partsType);
		GDSCharaPartsList.PartsInfo		info = m_this.m_charaPartsList.SearchParts(_partsName, psty);
		
		string		res_path = m_this.m_charaPartsList.ConvPartsPath(info, _obj.skeletonType, psty);
		// A null path means the part does not exist for this skeleton or name. With
		// _disableWithDelete it is removed by passing a null object to ChangeParts.
		if (res_path == null) {
			// 切り外し
			if (_disableWithDelete) {
				_obj.ChangeParts(_partsType, _partsName, null);
			}
			
			// 予約中のテクスチャロードがあるなら実行しておく
			EditChara.LoadInfo	li = _obj.PopReserveLoadInfo(_partsType);
			// Keeps the reservation chain moving even though this request produced nothing.
			if (li.enable) {
				LoadCharaPartsDirect(_obj, li.part, li.name);
			}
			
			return false;
		}
		
		// Marks the slot busy so that LoadCharaParts queues further requests until the callback
		// clears it.
		_obj.loadingPartsName[(int)_partsType] = _partsName;
		
		return m_this.__LoadCharaParts(_obj, _partsType, info);
	}
	/// <summary>
	/// Queues one part load in loader slot part value + 2. The callback attaches the part, applies
	/// colours and runs the reservation. On failure it tries the reservation first and otherwise
	/// reloads with the face or body error part.
	/// </summary>
	private bool			__LoadCharaParts(EditChara _obj, EditChara.Parts _partsType, GDSCharaPartsList.PartsInfo _partsInfo)
	{
		CharaLoader		loader = CharaLoader.GetLoader(_obj.gameObject);
		
		GDSCharaPartsList.PartsType		psty = EditChara.ConvPartsTypeToGDSPartsType(_partsType);
		GDSCharaPartsList.SkeletonType	parts_ske_type = _obj.skeletonType;
		
		// For Hair, a per-part skeleton id is used, and it only decides which headScale entry is
		// read.
		if (_partsType == EditChara.Parts.Hair) {
			// インスタンスごとに変えたい場合は当分これを使うと良さそう
			parts_ske_type = (GDSCharaPartsList.SkeletonType)GDSCharaPartsList.GetPartsSkeletonId(_obj.skeletonType, _partsInfo.name);
		}
		// The path uses the character's own skeleton type, not parts_ske_type.
		string		res_path = m_this.m_charaPartsList.ConvPartsPath(_partsInfo, _obj.skeletonType, psty);

		{// _objにパーツがアタッチ済みならアタッチ済みパーツは切り離し
			// A part already attached in this slot is destroyed before the new request, and the
			// event is logged.
			var		child_dst = _obj.loadingParts[(int)_partsType];
			if (child_dst != null) {
				Log.PrintChara("*****[ERROR] Destroy() Part[" + _partsType 
							 + "] PrevObj[" + child_dst.name
							 + "] Next[" + _partsInfo.name
							 + "]", Log.Level.Error);
				UnityEngine.Object.Destroy(child_dst);
				_obj.loadingParts[(int)_partsType] = null;
			}
		}
		
		loader.LoadRequest((int)_partsType + 2, res_path, delegate(CharaLoader.Info _info)
		{
			// No children means the skeleton is gone, so the result is abandoned.
			if (_obj.transform.childCount <= 0) {
				// すでに破棄されている
				return false;
			}
			GameObject		res = CharaLoader.GetAsset<GameObject>(_info.hdl);
			if (res != null) {
				bool	initActive = _obj.gameObject.activeSelf;

				// The object is made active for ChangeParts and its own earlier active state is
				// restored afterwards on both outcomes.
				_obj.gameObject.SetActive(true);

				// Head parts set whether head scaling and face erasing apply, and Hair sets the
				// scale from the part's table: entry 1 for woman skeletons and entry 0 otherwise.
				if (_partsType == EditChara.Parts.Head) {
					_obj.SetEnableHeadScale(_partsInfo.enableHeadScale);
					_obj.SetEnableEraseFace(_partsInfo.enableEraseFace);
				} else
				if (_partsType == EditChara.Parts.Hair) {
					_obj.SetHeadScale(_partsInfo.headScale[GDSCharaPartsList.IsWoman(parts_ske_type) ? 1 : 0]);
				}
				// 前にどこかで取れていればこの処理は成功
				if (_obj.ChangeParts(_partsType, _partsInfo.name, res)) {
					// ChangeParts runs while active, and the earlier inactive state is restored
					// afterwards.
					if (!initActive) {
						_obj.gameObject.SetActive(false);
					}
					// The part's fixed colours are applied only when it defines colour 0, and
					// UpdateColor then applies the result.
					if (_partsInfo.IsEnableColor0()) {
						_obj.SetColor(_partsType, _partsInfo.color0, _partsInfo.color1, false);
					}
					_obj.loadingPartsName[(int)_partsType] = null;
					
					// ここで色きめる
					_obj.UpdateColor();
					
					// 予約ある場合はそれは実行
					EditChara.LoadInfo	load_info = _obj.PopReserveLoadInfo(_partsType);
					// Runs the reservation that queued up during this load.
					if (load_info.enable) {
						LoadCharaPartsDirect(_obj, load_info.part, load_info.name);
					}
					return true;
				} else {
					if (!initActive) {
						_obj.gameObject.SetActive(false);
					}
				}
			}
			
			// エラー時
			_obj.loadingPartsName[(int)_partsType] = null;

			// On failure, a pending reservation takes priority over the error-part fallback.
			EditChara.LoadInfo	li = _obj.PopReserveLoadInfo(_partsType);
			if (li.enable) {
				LoadCharaPartsDirect(_obj, li.part, li.name);
			} else if (GDSCharaPartsList.IsFaceParts(_partsInfo.name)) {
				// 顔
				GDSCharaPartsList.PartsInfo	errFaceInfo = m_this.m_charaPartsList.SearchParts(m_this.m_errorFacePartsId, EditChara.ConvPartsTypeToGDSPartsType(_partsType));
				// Comparing base paths stops the fallback when the error part itself failed, which
				// prevents endless retries.
				if (_partsInfo.GetBasePath() != errFaceInfo.GetBasePath()) {
					Log.PrintChara("*****[WARNING] NotFoundFaceParts[" + _partsType + "][" + _partsInfo.name + "]", Log.Level.Default);
					// The error part keeps the requested name, so the slot still records what was
					// asked for.
					errFaceInfo.name = _partsInfo.name;
					m_this.__LoadCharaParts(_obj, _partsType, errFaceInfo);
				}
			} else if (GDSCharaPartsList.IsBodyParts(_partsInfo.name)) {
				// ボディ
				GDSCharaPartsList.PartsInfo	errBodyInfo = m_this.m_charaPartsList.SearchParts(m_this.m_errorBodyPartsId, EditChara.ConvPartsTypeToGDSPartsType(_partsType));
				if (_partsInfo.GetBasePath() != errBodyInfo.GetBasePath()) {
					Log.PrintChara("*****[WARNING] NotFoundBodyParts[" + _partsType + "][" + _partsInfo.name + "]", Log.Level.Default);
					errBodyInfo.name = _partsInfo.name;
					m_this.__LoadCharaParts(_obj, _partsType, errBodyInfo);
				}
			}
			// The callback returns true on every path from here, success or failure, after the
			// destroyed-object check.
			return true;
		});
		return true;
	}
	
	/// <summary>
	/// The file name is relative to m_charaMotBasePath, for example "cb000001_p520.prefab" becomes
	/// "Model/Chara/_mot/cb000001_p520.prefab".
	/// </summary>
	public static bool		LoadCharaMotionFromFileName(GameCharaLogic _obj, string _fileName, bool _add = false, Action<GameObject, bool> _callback = null)
	{
		string	path = m_this.m_charaMotBasePath + _fileName;
		return LoadCharaMotion(_obj, path, _add, _callback);
	}
	public static bool 		LoadCharaMotion(GameCharaLogic _obj, string _path, bool _add = false, Action<GameObject, bool> _callback = null)
	{
		return m_this.__LoadCharaMotion(_obj, _path, _add, _callback);
	}
	
	/// <summary>
	/// Returns false without loading for None and Shield, whose motion id is 0.
	/// </summary>
	public static bool		LoadCharaMotion(EditChara _obj, WeaponCategory _category, bool _add = false, Action<GameObject, bool> _callback = null)
	{
		uint	cat2 = GetWeaponMotId(_category);
		if (cat2 == 0) {
			return false;
		}
		return LoadCharaMotion(_obj, cat2, _add, _callback);
	}
	public static bool		LoadCharaMotion(EditChara _obj, uint _motId, bool _add = false, Action<GameObject, bool> _callback = null)
	{
		string	path = GetCharaMotPath(_obj.skeletonType, _motId);
		return m_this.__LoadCharaMotion(_obj, path, _add, _callback);
	}
	
	/// <summary>
	/// Example: id "abc" gives "Model/Chara/_mot/abc_p000.prefab".
	/// </summary>
	public static bool		LoadRideCharaMotion(GameCharaLogic _obj, string _motId, bool _add = false, Action<GameObject, bool> _callback = null)
	{
		string	path = "Model/Chara/_mot/" + _motId + "_p000.prefab";
		return m_this.__LoadCharaMotion(_obj, path, _add, _callback);
	}
	/// <summary>
	/// Returns null for categories without a weapon motion.
	/// </summary>
	public static string	GetCharaMotPath(GDSCharaPartsList.SkeletonType _type, WeaponCategory _category)
	{
		uint	mot_id = GetWeaponMotId(_category);
		if (mot_id == 0) {
			return null;
		}
		return GetCharaMotPath(_type, mot_id);
	}
	/// <summary>
	/// Example: if GetMotionSkeletonType gives 1 and the id is 520, the path is
	/// "Model/Chara/_mot/cb000001_p520.prefab". A skeleton number of 100 or more, or an id of 1000
	/// or more, widens the name.
	/// </summary>
	public static string	GetCharaMotPath(GDSCharaPartsList.SkeletonType _type, uint _motId)
	{
		uint	ske_type = (uint)GDSCharaPartsList.GetMotionSkeletonType(_type);
		string	path = m_this.m_charaMotPath.Replace("##", ske_type.ToString("00"));
		path = path.Replace("$$$", _motId.ToString("000"));
		return path;
	}
	/// <summary>
	/// Queues the motion in loader slot 1. With _add false the loaded motion replaces the
	/// animations through UpdateAnimation, and with _add true it is added. The callback receives
	/// the object and whether an asset arrived, and it is skipped when the object was already torn
	/// down.
	/// </summary>
	private bool			__LoadCharaMotion(GameCharaLogic _obj, string _motPath, bool _add, Action<GameObject, bool> _callback)
	{
		if (_obj == null) {
			Log.PrintChara("*****[ERROR] Failed __LoadCharaMotion() _obj is null", Log.Level.Default);
			return false;
		}
		
		CharaLoader		loader = CharaLoader.GetLoader(_obj.gameObject);
		
		// Every motion request uses slot 1.
		loader.LoadRequest(1, _motPath, delegate(CharaLoader.Info _ld)
		{
			if (_obj.transform.childCount <= 0) {
				// すでに破棄されている
				return false;
			}
			
			Log.PrintChara("LoadedCharaMotion()" + _obj.name + "[" + _motPath + "]", Log.Level.Default);
			
			bool	ret = false;
			GameObject	res = CharaLoader.GetAsset<GameObject>(_ld.hdl);
			if (res != null) {
				if (_add == false) {
					_obj.UpdateAnimation(new GameObject[] { res });
				} else {
					_obj.AddAnimation(res);
				}

				ret = true;
			}
			
			if (_callback != null) {
				_callback(_obj.gameObject, ret);
			}
			
			return true;
		});
		
		return true;
	}
	/// <summary>
	/// Takes the 13 characters after the base directory, dropping ".prefab". Example:
	/// ".../cb000001_p520.prefab" gives "cb000001_p520", which relies on the two-digit and
	/// three-digit fields.
	/// </summary>
	public static string	GetCharaMotionName(EditChara _obj, uint _motId)
	{
		string	path = GetCharaMotPath(_obj.skeletonType, _motId);
		return path.Substring(m_this.m_charaMotBasePath.Length, 13);
	}
	public static bool		DeleteCharaMotion(GameCharaLogic _obj, string _resName)
	{
		return _obj.DeleteAnimation(_resName);
	} 
	/// <summary>
	/// Removes the animation by the same name that GetCharaMotionName derives for the path the
	/// motion was loaded from.
	/// </summary>
	public static bool		DeleteCharaMotion(EditChara _obj, uint _motId)
	{
		return _obj.DeleteAnimation(GetCharaMotionName(_obj, _motId));
	}
	
	// Camera Motion loader
	public static bool 		LoadCameraWinMotion(BattleCamera _obj, WeaponCategory _category, GDSCharaPartsList.SkeletonType _type, Action<GameObject, bool> _callback = null)
	{
		// Returns false without loading for categories with motion id 0.
		uint	mot_id = GetWeaponMotId(_category);
		if (mot_id == 0) {
			return false;
		}
		
		// The camera win motion uses its own skeleton codes: 30 for large men, 50 for children, 10
		// for everyone else, so MachoMan with Sword gives "cmr_win_c000030_p520.prefab".
		int	ske_type = 0;
		if (_type == GDSCharaPartsList.SkeletonType.MachoMan) {
			ske_type = 30;
		} else if (_type == GDSCharaPartsList.SkeletonType.ChildWoman
		||_type == GDSCharaPartsList.SkeletonType.ChildMan) {
			ske_type = 50;
		} else {
			ske_type = 10;
		}
		// The "##" code is formatted with two digits, as in GetCharaMotPath.
		string	path = m_this.m_cameraWinMotPath.Replace("##", ske_type.ToString("00"));
		path = path.Replace("$$$", mot_id.ToString("000"));
		
		return LoadCameraMotion(_obj, path, _callback);
	}
	public static bool 		LoadCameraBattleInMotion(BattleCamera _obj, Action<GameObject, bool> _callback = null)
	{
		return LoadCameraMotion(_obj, m_this.m_cameraBattleInMotPath, _callback);
	}
	
	/// <summary>
	/// Always returns true because the load runs in a coroutine. The outcome arrives through the
	/// callback.
	/// </summary>
	public static bool 		LoadCameraMotion(BattleCamera _obj, string _path, Action<GameObject, bool> _callback = null)
	{
		m_this.StartCoroutine(m_this.CoroutineLoadCameraMotion(_obj, _path, _callback));
		return true;
	}
	/// <summary>
	/// Uses AssetLoader directly rather than a CharaLoader, and polls once per frame until the
	/// request finishes.
	/// </summary>
	private IEnumerator 	CoroutineLoadCameraMotion(BattleCamera _obj, string _motPath, Action<GameObject, bool> _callback)
	{
		int		hdl = AssetLoader.LoadRequest(_motPath, null, AssetLoader.DEFAULT_PRIORITY);
		
		while (AssetLoader.IsDone(hdl) != true) {
			yield return null;
		}
		
		bool		bCreate = false;
		GameObject	res = AssetLoader.GetAsset<GameObject>(hdl);
		if (res != null) {
			
			Log.PrintChara("CoroutineLoadCameraMotion()" + _obj.name, Log.Level.Default);
			
			_obj.AddAnime(res);
			bCreate = true;
		}
		
		// The handle is released after the animation has been added, whether or not an asset was
		// returned.
		AssetLoader.Delete(hdl);
		
		if(_callback != null){
			_callback(_obj.gameObject, bCreate);
		}
	}
	
	/// <summary>
	/// Attaches the weapon to the bone chosen by GetWeaponAttachName. Shields use weapon slot 1 and
	/// everything else slot 0. For DoubleKnife, an effect-free copy also goes to the mirrored left
	/// bone in slot 1, or slot 1 is cleared when the weapon is null.
	/// </summary>
	public static bool		ChangeWeapon(GameCharaLogic _obj, WeaponCategory _category, GameObject _wepObj, bool _isBattle = true)
	{
		string attachNull = GetWeaponAttachName(_obj, _category, _isBattle);
		
		uint wepNo = 0;
		
		if (_category == WeaponCategory.Shield) {
			wepNo = 1;
		}
		
		// Set before UpdateWeapon, so the weapon is attached under the new mode.
		_obj.IsBattleMode = _isBattle;
		
		_obj.UpdateWeapon(_wepObj, _category, attachNull, wepNo);
		
		// Weapons on either child skeleton are scaled to 0.75, and the left-hand knife copy reuses
		// this scale.
		Vector3  scale = Vector3.one;

		if (_wepObj != null) {
			EditChara  edit = _obj.GetComponent<EditChara>();
			if (edit != null) {
				// 子どもの武器を少し縮小
				if (edit.skeletonType == GDSCharaPartsList.SkeletonType.ChildWoman
					|| edit.skeletonType == GDSCharaPartsList.SkeletonType.ChildMan) {
					scale *= 0.75f;
					_wepObj.transform.localScale = scale;
				}
			}
		}
		
		// DoubleKnifeの場合は左手武器の時もナイフを渡す
		if (_category == WeaponCategory.DoubleKnife) {
			if (_wepObj != null) {
				// The copy is made only after the knife has finished loading, because an
				// unfinished object would have no model to clone.
				Action<GameObject, bool>	_callback = delegate(GameObject _loadedWepObj, bool _error)
				{
					if (_obj != null && _loadedWepObj != null) {
						// エフェクトを殺すためにコピったモデルを左手に持たせる
						GameObject wepObj = GameObject.Instantiate(_loadedWepObj) as GameObject;
						EffectAnimation[] ea = wepObj.GetComponentsInChildren<EffectAnimation>();
						if (ea != null && ea.Length > 0) {
							for (int ii = 0; ii < ea.Length; ++ii) {
								GameObject.Destroy(ea[ii].gameObject);
							}
						}
						// Replaces every 'r' in the bone name. For example "r_hand01" becomes
						// "l_hand01" and "r_wpn05" becomes "l_wpn05".
						attachNull = attachNull.Replace('r', 'l');
						_obj.UpdateWeapon(wepObj, _category, attachNull, 1);
						wepObj.transform.localScale = scale;
					}
				};
				
				CharaLoader		loader = CharaLoader.GetLoader(_wepObj);
				// Waits for pending loads on the weapon's loader; with none pending, the copy is
				// made immediately.
				if (loader.LoadingCount > 0) {
					loader.AddFuncLoadEnd(_callback);
				} else {
					_callback(_wepObj, true);
				}
			} else {
				attachNull = attachNull.Replace('r', 'l');
				_obj.UpdateWeapon(null, _category, attachNull, 1);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Re-applies the main weapon and any shield in the battle or field pose. Only weapon objects
	/// that already exist are touched.
	/// </summary>
	public static bool		ChangeWeaponAttach(GameCharaLogic _obj, bool _isBattle)
	{
		// 一応、ロード済みの対象のみ
		// 武器違いならすでに勝手にバトル時のアタッチがされているはず
		// ここで新たにそれを通信切替でしてしまうともう一回表示が消える
		
		bool	result = false;
		
		GameObject	wep = _obj.wepObj;
		if (wep != null) {
			result = ChangeWeapon(_obj, _obj.wepCategory, wep, _isBattle);
		}
		if (_obj.isHaveShield) {
			result |= ChangeWeapon(_obj, WeaponCategory.Shield, _obj.wepObj2, _isBattle);
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns null when the name has no data path. Otherwise it returns at once an empty
	/// GameObject that the load callback fills later.
	/// </summary>
	public static GameObject LoadChara(string _name, Action<GameObject, bool> _callback = null)
	{
		string	path = GameDataManager.CharaData.SearchDataPath(_name);
		if (path == null) {
			return null;
		}
		return LoadChara(_name, path, _callback);
	}
	
	public static GameObject LoadChara(string _name, string _path, Action<GameObject, bool> _callback = null)
	{
		// The returned object exists immediately but stays empty until the loader's callback runs.
		GameObject		result = new GameObject(_name);
		
		m_this.__LoadChara(result, _path, _callback);
		
		return result;
	}
	/// <summary>
	/// Loads the prefab in loader slot 0, instantiates a temporary copy, moves its components' data
	/// and children onto _obj, then destroys the copy. On a failed load, _obj is destroyed and the
	/// callback receives false.
	/// </summary>
	private bool			 __LoadChara(GameObject _obj, string _path, Action<GameObject, bool> _callback)
	{
		CharaLoader		loader = CharaLoader.GetLoader(_obj);
		
		loader.LoadRequest(0, _path, delegate(CharaLoader.Info _ld)
		{
			bool	ret = false;
			GameObject	res = AssetLoader.GetAsset<GameObject>(_ld.hdl);
			if (res != null) {
				// Animation clips are copied unless the prefab's GameCharaLogic names an external
				// animation.
				bool	bCopyAnime = true;
				
				GameObject  tmp_obj = GameObject.Instantiate(res) as GameObject;
				GameCharaLogic tmp_logic  = tmp_obj.GetComponent<GameCharaLogic>();
				if (tmp_logic != null) {
					GameCharaLogic	dst_logic = _obj.GetComponent<GameCharaLogic>();
					if (dst_logic == null) {
						dst_logic = _obj.AddComponent<GameCharaLogic>();
					}
					
					tmp_logic.Copy(dst_logic);
					
					if (!string.IsNullOrEmpty(tmp_logic.m_extAnimeName)) {
						bCopyAnime = false;
					}
				} else {
					// 武器はDefaultではない
					CharaSound	tmp_se = tmp_obj.GetComponent<CharaSound>();
					GameCharaLogic	_se_logic = null;
					// Reads two characters of the object's name, so names shorter than two
					// characters would throw IndexOutOfRangeException.
					if (_obj.name[0] == 'w' && _obj.name[1] == 'g') {
						// 武器にCharaLogicを足す。これがないと、武器にライトがあたらない
						_se_logic = GameManager.AddComponentNoDuplicationCheckActive<GameCharaLogic>(_obj);
					}
					// A CharaSound is added when the prefab has one or the SE table knows this
					// name, and the prefab's sound name is copied when available.
					if (tmp_se != null || GameDataManager.CharaSE.SearchSeInfo(_obj.name) != null) {
						CharaSound	se = _obj.AddComponent<CharaSound>();
						if (tmp_se != null) {
							se.loadSoundName = tmp_se.loadSoundName;
						}
						
						if (_se_logic != null) {
							// 標準でない場合は余計な音をロードしない
							_se_logic.m_soundSetName = null;
						}
					}
				}
				
				if (bCopyAnime && tmp_obj.animation != null && tmp_obj.animation.GetClipCount() > 0) {
					Animation	anim = _obj.animation;
					if (anim == null) {
						anim = _obj.AddComponent<Animation>();
					}
					
					Animation	org_anim = tmp_obj.animation;
					// Clips with the same name already on the target are kept, so the first one
					// added wins.
					foreach (AnimationState state in org_anim) {
						if (state.clip == null) {
							// 最悪はwgのきるた部分のアニメの消失を覚悟
							continue;
						}
						if (anim.GetClip(state.name) != null) { continue; }
						anim.AddClip(state.clip, state.name);
					}
				}
				
				// An EyeParameter is copied only when the prefab has one, and AddComponent adds a
				// new one each time.
				EyeParameter	tmp_EyeParam = tmp_obj.GetComponent<EyeParameter>();
				if (tmp_EyeParam != null) {
					EyeParameter	edit_EyeParam = _obj.AddComponent<EyeParameter>();
					if (edit_EyeParam != null) {
						EyeParameter.CopyParam(tmp_EyeParam, edit_EyeParam);
					}
				}
				// Always takes child 0 because reparenting shrinks childCount, and local pose is
				// restored after the move.
				while (tmp_obj.transform.childCount > 0) {
					Transform	obj = tmp_obj.transform.GetChild(0);
					Vector3		trans     = obj.localPosition;
					Vector3		localScle = obj.localScale;
					Quaternion	rotate    = obj.localRotation;
					
					obj.parent         = _obj.transform;
					obj.localPosition  = trans;
					obj.localRotation  = rotate;
					obj.localScale     = localScle;
				}
				
				CharaNullPosCollector collector = tmp_obj.GetComponent<CharaNullPosCollector>();
				if (collector != null) {
					CharaNullPosCollector edit_collector = _obj.AddComponent<CharaNullPosCollector>();
					collector.Copy(edit_collector);
				}
				
				// Destroying the copy after the children moved leaves only its root and components
				// to be discarded.
				GameObject.Destroy(tmp_obj);
				
				// 顔がマテリアルアニメならアニメーション設定
				if (m_this.m_FaceAnimePreset != null && _obj.GetComponentInChildren<MaterialAnimePlayer>() != null) {
					MaterialAnimePlayerPreset	matApPreset = _obj.GetComponent<MaterialAnimePlayerPreset>();
					if(matApPreset == null){
						matApPreset = _obj.AddComponent<MaterialAnimePlayerPreset>();
					}
					
					matApPreset.SetResource(m_this.m_FaceAnimePreset);
					
					if (!string.IsNullOrEmpty(m_this.m_FaceDefaultPlayPreset)){
						matApPreset.PlayPresetOnAwake = m_this.m_FaceDefaultPlayPreset;
					}
					
					matApPreset.Rebuild();
				}
				
				ret = true;
			} else {
				// error
				Log.PrintChara("*****[ERROR] Failed __CoroutineLoadChara(" + _obj.name + ")", Log.Level.Default);
				// Destroy is deferred to the end of the frame, so the steps below still run on
				// _obj, and the callback receives false.
				loader.DeleteLoadInfoAll();
				GameObject.Destroy(_obj);
			}
			
			// Temporarily activated so that OnCreatedSkeleton reaches the object's components,
			// then returned to its earlier state.
			bool		active_backup = _obj.activeSelf;
			_obj.SetActive(true);
			_obj.SendMessage("OnCreatedSkeleton", SendMessageOptions.DontRequireReceiver);
			// ライトはWepObjやキャラをwpトランスフォームに登録する処理にて実装されているので、
			// ここで行うとWepObjが行われない
			GameCharaLogic	logic = _obj.GetComponent<GameCharaLogic>();
			if (logic == null) {
				GameCharaLogic.UpdateLight(_obj, LightData.GetLightData());
			}
			if (!active_backup) {
				_obj.SetActive(false);
			}
			if (_callback != null) {
				_callback(_obj, ret);
			}
			
			return true;
		});
		
		return true;
	}
	
	/// <summary>
	/// Skipped without a foot effect prefab, while an event plays, or when the object has an
	/// enabled BattleChara.
	/// </summary>
	public static void PlayFootEffect(GameObject _obj, CharaMotEvent.FOOT_TYPE _type)
	{
		if (m_this.m_resFootEffect == null) { return; }
		
		if (EventManager.IsPlaying) { return; }
		
		BattleChara bc = _obj.GetComponent<BattleChara>();
		if (bc != null && bc.enabled == true) { return; }
		
		Vector3 pos = _obj.transform.position;
		// The FOOT_TYPE value indexes the bone table: 0 is "l_l3" and 1 is "r_l3". When the bone
		// is missing, the object's own position is used.
		string	nullName = m_charaFootNullName[(int)_type];
		Transform[]	nulls = _obj.GetComponentsInChildren<Transform>();
		foreach (Transform ne in nulls) {
			if(ne.name == nullName){
				pos = ne.position;
				break;
			}
		}
		
		GameObject	obj = GameObject.Instantiate(m_this.m_resFootEffect, pos, _obj.transform.rotation) as GameObject;
		// Sent right after creation, so the message does not require the object to have a parent
		// yet.
		obj.SendMessage("AutoDelete");
		obj.transform.parent = _obj.transform;
		obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// Starting under _obj, the effect is moved up to three levels higher, to _obj's third
		// ancestor, or to the highest one that exists.
		for (int ii=0; ii<3; ++ii) {
			Transform parent = obj.transform.parent.parent;
			if (parent == null) {
				break;
			}
			obj.transform.parent = obj.transform.parent.parent;
		}
		
		// The character's layer is copied to the effect and all of its children so that it renders
		// with the character.
		int		layer = _obj.layer;
		obj.layer = layer;
		
		Transform[]	children = obj.GetComponentsInChildren<Transform>();
		foreach (var ch in children) {
			ch.gameObject.layer = layer;
		}
	}
	
	/// <summary>
	/// Returns 15 slots. Face parts use "cf0010" and body parts plus Accessory1 use "cb1000", and
	/// every other slot stays null, so the load loop skips it.
	/// </summary>
	private static string[] 	GetDefaultPartsNameList(uint _idx, string[] weaponName)
	{
		string[]	result = null;
		
		if (result == null) {
			result = new string[15];
			
			string	COMMON_FACE = "cf0010";
			result[(int)EditChara.Parts.Head]     = COMMON_FACE;
			result[(int)EditChara.Parts.Hair]     = COMMON_FACE;
			result[(int)EditChara.Parts.Eye]      = COMMON_FACE;
			result[(int)EditChara.Parts.Brow]     = COMMON_FACE;
			result[(int)EditChara.Parts.Mouth]    = COMMON_FACE;
			
			string	COMMON_BODY = "cb1000";
			result[(int)EditChara.Parts.Body]     = COMMON_BODY;
			result[(int)EditChara.Parts.Arm]      = COMMON_BODY;
			result[(int)EditChara.Parts.Leg]      = COMMON_BODY;
			result[(int)EditChara.Parts.Foot]     = COMMON_BODY;
			result[(int)EditChara.Parts.Accessory1] = COMMON_BODY;
		}
		
		return result;
	}
	
	/// <summary>
	/// Ensures the slot's character exists and is active, captures it, and stores the context in
	/// the face or body slot, destroying any earlier one. A player id reserves the upload for
	/// Update to start once the capture is usable, and this happens for body captures as well as
	/// face captures.
	/// </summary>
	public static bool		CaptureMainChara(bool _face, uint _index = 0, string _upload_player_id = null)
	{
		bool	bCreate = false;
		EditChara	chara = GetMainChara(_index);
		if (chara == null) {
			chara = CreateMainChara(_index);
			if (chara == null) {
				return false;
			}
			bCreate = true;
		} else {
			// A character that was hidden, or just created, is switched off again after the shot
			// through CaptureChara's auto-off flag.
			bCreate = !chara.gameObject.activeInHierarchy;
			chara.gameObject.SetActive(true);
		}
		
		EasyCapCtx	ctx = CaptureChara(chara.gameObject, _face, bCreate);
		if (ctx == null) {
			Log.PrintChara("CaptureMainChara() Failed CaptureChara", Log.Level.Default);
			return false;
		}

		if (_face) {
			if (m_this.m_mainCharaFaceCapCtx[_index] != null) {
				m_this.m_mainCharaFaceCapCtx[_index].Destroy();
			}
			m_this.m_mainCharaFaceCapCtx[_index] = ctx;
		} else {
			if (m_this.m_mainCharaBodyCapCtx[_index] != null) {
				m_this.m_mainCharaBodyCapCtx[_index].Destroy();
			}
			m_this.m_mainCharaBodyCapCtx[_index] = ctx;
		}

		if (_upload_player_id != null) {
			Log.PrintChara("Reserve Capture Upload : " + _upload_player_id, Log.Level.Default);
			m_this.m_faceCapUploadCtx.m_playerID = _upload_player_id;
			m_this.m_faceCapUploadCtx.m_capCtx = ctx;
		}
		
		return (ctx != null);
	}
	/// <summary>
	/// Sets up an EasyCapture request: 256x256 for a body, 128x128 with a fixed offset and distance
	/// for a face. A face capture needs an EditChara and returns null without one. The ready check
	/// waits until the object's loader has no pending loads, and then the copy is posed and lit.
	/// </summary>
	public static EasyCapCtx	CaptureChara(GameObject _obj, bool _face, bool _bAutoActiveOff = false)
	{
		float	org_rot_y = 0.0f;
		
		float	chara_rot_y = 0.0f;
		float	capture_rot_y = 160.0f;
		Vector3	center_offset = Vector3.zero;
		float	camera_dist = 1.0f;
		int		tex_size_w = 256;
		int		tex_size_h = 256;
		
		// 射影で対象を隠された場合の処理。
		// AutoActiveOffがTrueだとこっちでActive値を戻す。ただし、撮影後のextDelegateがあるのでそれが終わる前に戻すことはやめておく
		
		EditChara	chara = _obj.GetComponent<EditChara>();
		if (chara != null) {
			chara.ResetMaterialAnime();
		}
		
		EasyCapture.FuncPosObjectName	ext_delegate = null;
		// Face framing: MachoMan moves the camera slightly closer, to 1.13, and raises the centre
		// by 0.065.
		if (_face) {
			tex_size_w = 128;
			tex_size_h = 128;
			center_offset = new Vector3(-0.125f, -0.17f, 0.0f);
			camera_dist = 1.2f;
			
			if (chara != null) {
				// Chooses the part name to frame. It uses the head if it has renderers, otherwise
				// the body, otherwise the head even without renderers, otherwise null.
				ext_delegate = (GameObject _tmpObj) => 
				{
					if (_tmpObj == null) { return null; }
					EditChara			tmp_chara = _tmpObj.GetComponent<EditChara>();
					if (tmp_chara == null) { return null; }

					CharaParts			head_parts = tmp_chara.parts[(int)EditChara.Parts.Head];
					if (head_parts != null) {
						// Head and root are activated only to collect renderers, because
						// GetComponentsInChildren without the inactive flag skips inactive
						// objects. Both states are then restored.
						bool act_head = head_parts.gameObject.activeSelf;
						bool act_base = _tmpObj.activeSelf;
						_tmpObj.SetActive(true);
						head_parts.gameObject.SetActive(true);
						Renderer[]			rends = head_parts.GetComponentsInChildren<Renderer>();
						if (act_head == false) {
							head_parts.gameObject.SetActive(false);
						}
						if (act_base == false) {
							_tmpObj.SetActive(false);
						}
						if (rends!=null && rends.Length>0) { return new string[] { head_parts.name }; }
					}
					
					CharaParts			body_parts = tmp_chara.parts[(int)EditChara.Parts.Body];
					if (body_parts != null) {
						return new string[] { body_parts.name };
					}
					
					if (head_parts != null) {
						return new string[] { head_parts.name };
					}
					
					return null;
				};
				if (chara.skeletonType == GDSCharaPartsList.SkeletonType.MachoMan
				){
					camera_dist = 1.13f;
					center_offset += new Vector3(0.0f, 0.065f, 0.0f);
				}
			} else {
				return null;
			}
		}
		
		// std100でスタート
		if (_obj.animation != null) {
			// The std100 pose is played on the source before the request. SetupCaptureChara plays
			// it again on the copy.
			_obj.animation.Play("std100");
		}
		
		return EasyCapture.CaptureRequest(false, tex_size_w, tex_size_h, false, _obj,
										 org_rot_y, capture_rot_y, center_offset, camera_dist, 
										 ext_delegate,
										 delegate(GameObject _cap_obj)
											{
												// 最後にしゃがんだポーズになるので残念ながらローカル回転をいじるしかない
												_cap_obj.transform.localEulerAngles = 
														new Vector3(0.0f, chara_rot_y, 0.0f);
												
												SetupCaptureChara(_cap_obj);
												
												if (_bAutoActiveOff) {
													_obj.SetActive(false);
												}
											},
											delegate(GameObject _base_obj)
											{
												// The ready check treats a missing object or loader,
												// or no pending loads, as ready.
												if (_base_obj == null) { return true; }
												CharaLoader		loader = CharaLoader.GetLoader(_base_obj);
												if (loader == null || loader.LoadingCount <= 0) { return true; }
												return false;
											});
	}
	
	/// <summary>
	/// Plays std100 on the copy. For characters with GameCharaLogic it adds the menu light, resets
	/// the loading draw wait, hides both weapons and rebuilds the material animation preset.
	/// </summary>
	public static void		SetupCaptureChara(GameObject _cap_obj)
	{
		if (_cap_obj.animation != null) {
			_cap_obj.animation.Play("std100");
		}
		
		GameCharaLogic		logic = _cap_obj.GetComponent<GameCharaLogic>();
		if (logic != null) {
			// Captureライト
			GameObject			light_obj = GameObject.Instantiate(CharaManager.GetResMenuLight()) as GameObject;
			// The light is parented to the copy so that it goes away when the copy does.
			light_obj.transform.parent = _cap_obj.transform;
			LightData			light = light_obj.GetComponentInChildren<LightData>();
			if (light != null) {
				logic.UpdateLight(light);
			}
			
			EditChara edit = _cap_obj.GetComponent<EditChara>();
			if (edit != null) {
				edit.ResetDrawWaitLoading();
			}
			
			// 撮影時に武装は向かないため
			if (logic.wepObj != null) {
				logic.wepObj.SetActive(false);
			}
			if (logic.wepObj2 != null) {
				logic.wepObj2.SetActive(false);
			}
			
			// 子モデルからマテリアルアニメを検索してくる
			logic.RebuildMaterialAnimePreset();
		}
	}
	
	/// <summary>
	/// Returns the stored context without checking whether it is still valid or finished.
	/// </summary>
	public static EasyCapCtx	GetMainCharaCapCtx(bool _face, uint _index = 0)
	{
		if (_face) {
			return m_this.m_mainCharaFaceCapCtx[_index];
		} else {
			return m_this.m_mainCharaBodyCapCtx[_index];
		}
	}
	
	public static UITexture		CreateMainCharaCapTex(string _name, GameObject _parentPanel, bool _face, uint _index = 0, System.Action<UITexture> _callback = null)
	{
		EasyCapCtx	ctx = CreateMainCharaCtx(_face, _index);
		if (ctx == null) {
			return null;
		}
		return CreateCapTex(_name, ctx, _parentPanel, _face, _callback);
	}
	/// <summary>
	/// Reuses the stored context. When there is none, a capture is made first and the context that
	/// CaptureMainChara stored is returned.
	/// </summary>
	public static EasyCapCtx		CreateMainCharaCtx(bool _face, uint _index = 0)
	{
		EasyCapCtx	ctx = GetMainCharaCapCtx(_face, _index);
		if (ctx == null) {
			if (CaptureMainChara(_face, _index)) {
				Log.PrintChara("CreateMainCharaCapTex() Success CaptureMainChara", Log.Level.Default);
				return GetMainCharaCapCtx(_face, _index);
			}
			return null;
		} 
		return ctx;
	}
	
	/// <summary>
	/// The mask coroutine starts only for face textures and only when a mask texture is set. Only
	/// in that case is the callback invoked.
	/// </summary>
	public static UITexture		CreateCapTex(string _name, EasyCapCtx _ctx, GameObject _parentPanel, bool _face, System.Action<UITexture> _callback = null)
	{
		UITexture		tex = EasyCapture.CreateRequestNGUITexture(_name, _ctx, _parentPanel, Vector3.zero);
		if (_face && tex != null && m_this.m_capMaskTexture != null) {
			m_this.StartCoroutine(m_this.CoroutineSetMaskTex(tex, _callback));
		}
		return tex;
	}
	
	/// <summary>
	/// Waits frame by frame until the texture has a material. If the texture is destroyed first,
	/// the callback receives null.
	/// </summary>
	private IEnumerator	CoroutineSetMaskTex(UITexture _tex, System.Action<UITexture> _callback)
	{
		while(_tex != null && _tex.material == null) { yield return null; }
		if (_tex != null) {
			_tex.material.SetTexture("_MaskTex", m_capMaskTexture);
		}
		if(_callback != null){
			_callback(_tex);
		}
	}
	
	public static GameObject	GetResMenuLight() { return m_this.m_resMenuLight; }
	
	/// <summary>
	/// The women's sets are offset by 6. Example: a woman at index 0 gives "SE_vc07", and a man at
	/// index 2 gives "SE_vc03".
	/// </summary>
	public static string		GetCharaVoiceSoundSetName(bool _woman, int _index)
	{
		return "SE_vc" + ((_index + 1) + (_woman ? 6 : 0)).ToString("00");
	}
	public static SoundSet		LoadCharaVoiceSoundSet(bool _woman, int _index)
	{
		return SoundManager.LoadSoundSet(GetCharaVoiceSoundSetName(_woman, _index));
	}
	
	public static bool			LoadCharaVoice(EditChara _edit, int _index)
	{
		bool	bWoman = false;
		// ChildMan is grouped with the women's voice sets here.
		if (_edit.skeletonType == GDSCharaPartsList.SkeletonType.NormalWoman
		 || _edit.skeletonType == GDSCharaPartsList.SkeletonType.MachoWoman
		 || _edit.skeletonType == GDSCharaPartsList.SkeletonType.ChildMan) {
			bWoman = true;
		}
		
		// The voice set is applied even when loading returned null, and the result reports whether
		// one was found.
		SoundSet	ss = LoadCharaVoiceSoundSet(bWoman, _index);
		_edit.ChangeVoiceSoundSet(_index, ss);
		
		return (ss != null);
	}
}
