using UnityEngine;

public class EffectManager : MonoBehaviour
{
	public enum GROUP_ID {
		NONE			= 0,	// どの分類にも属さない、常駐エフェクト
		COMMAND_EFF		= 1,	// コマンド入力演出
		EVENT_EFF		= 2,	// イベント演出
		BATTLE_EFF		= 3,	// バトルのスキル演出
		FIELD_EFF		= 4,	// 移動中演出

		/// <summary>
		/// Value of the group used for parents of attached effects.
		/// </summary>
		EFFECT_ATACH	= 1200,	// アタッチされているエフェクトの親

		DEBUG_EFF		= 99999,	// デバックエフェクト
	};
	ResourceManager		m_resMngr;
	static int[] m_common_texture;
	static EffectManager m_this = null;

	void Awake() {
		// Only the first instance becomes the static manager; all static methods go through
		// m_this, so one must have run Awake first.
		if(m_this == null){
			m_this = this;
			// ResourceManagerの操作
			m_resMngr = this.gameObject.AddComponent<ResourceManager>();
		}
	}

	// Use this for initialization
	void Start ()
	{
	}

	static void CallbackLoadResourceComplete(GameObject _obj)
	{
	}

	/// <summary>
	/// エフェクト名を管理しているか
	/// </summary>
	/// <returns>対象のエフェクトを管理していればTrup,じゃなければFelse</returns>
	/// <param name="_name">エフェクトの名前</param>
	public static bool IsEffectName(string _name){
		return !(m_this.m_resMngr.GetResourcePath(_name, GameDataManager.DataType.EffectData) == null);
	}

	/// <summary>
	/// Loads the resource request.
	/// </summary>
	/// <param name='_name'>The Name.</param>
	/// <param name='_groupId'>Group identifier.</param>
	/// <param name='_callback'>Callback.</param>
	public static bool LoadResourceRequest(string _name, GROUP_ID _groupId = GROUP_ID.NONE, ResourceManager.CBLoadResourceComplete _callback = null)
	{
		return __LoadResourceRequest(_name, _groupId, null, _callback);
	}
	private static bool __LoadResourceRequest(string _name, GROUP_ID _groupId, string _parent_name, ResourceManager.CBLoadResourceComplete _callback = null)
	{
		// Negative group ids are refused.
		if (_groupId < 0) return false;

		bool ret = false;
		// A sub effect is stored under "parent_sub", so the same sub used by different parents is
		// kept under separate keys.
		string manage_name = __GetManageName(_parent_name, _name);

		// CallbackLoadResourceComplete is always in the chain, so cb is never empty even when no
		// callback is given.
		ResourceManager.CBLoadResourceComplete cb = new ResourceManager.CBLoadResourceComplete(CallbackLoadResourceComplete);
		if (_callback != null) cb += _callback;
		if (string.IsNullOrEmpty(_parent_name)) {
			ret = m_this.m_resMngr.LoadResourceRequest(manage_name, (int)_groupId, GameDataManager.DataType.EffectData, cb);
		} else {
			ret = m_this.m_resMngr.LoadResourceRequest(manage_name, _name, (int)_groupId, GameDataManager.DataType.EffectData, cb);
		}

		if (ret) {
			GDSEffectData.EffectSubInfo sub_info = GameDataManager.EffectData.SearchSub(_name);
			if (sub_info != null) {
				// The sub effect is loaded under this effect's key and group without the caller's
				// callback; the result becomes the sub effect's result.
				ret = __LoadResourceRequest(sub_info.sub1, _groupId, manage_name, null);
			}
		}

		//SE読み込みも行います。
		GDSEffectSE SE = GameDataManager.EffectSE;
		int SE_id = SE.SearchSeID(_name);
		// 0 means no sound effect is set for this name.
		if(SE_id != 0){//nullの時は何もしない
			// The sound set is only loaded here; the returned value is not used.
			SoundSet SE_sound = SoundManager.LoadSoundSet("snd" + SE_id.ToString());
		}

		return ret;
	}

	/// <summary>
	/// エフェクト情報を消去
	/// </summary>
	/// <param name="_name">The Name.</param>
	/// <param name="_group_id">グループID.<group>-1の場合すべて対象</group></param>
	public static void RemoveResource(string _name, int _group_id = -1)
	{
		__RemoveResource(_name, _name, _group_id);
	}

	private static void __RemoveResource(string _manage_name, string _name, int _group_id)
	{
		m_this.m_resMngr.RemoveResource(_manage_name, _group_id);
		GDSEffectData.EffectSubInfo sub_info = GameDataManager.EffectData.SearchSub(_name);
		if (sub_info != null) {
			// Sub keys are built the same way as in loading, so removal reaches the nested sub
			// effects.
			__RemoveResource(__GetManageName(_manage_name, sub_info.sub1), sub_info.sub1, _group_id);
		}
	}

	/// <summary>
	/// Removes the resource group.
	/// </summary>
	/// <param name='_name'>_groupId.</param>
	public static void RemoveResourceGroup(GROUP_ID _groupId)
	{
		m_this.m_resMngr.ClearResourceGroup((int)_groupId);
	}

	/// <summary>
	/// Determines whether this instance is loaded resource the specified _name.
	/// </summary>
	/// <returns><c>true</c> if this instance is loaded resource the specified _name; otherwise, <c>false</c>.</returns>
	/// <param name='_name'>_name.</param>
	public static bool IsLoadedResource(string _name)
	{
		return __IsLoadedResource(_name, _name);
	}

	private static bool __IsLoadedResource(string _manage_name, string _name)
	{
		bool ret = m_this.m_resMngr.IsResourceLoad(_manage_name);
		if (ret) {
			GDSEffectData.EffectSubInfo sub_info = GameDataManager.EffectData.SearchSub(_name);
			if (sub_info != null) {
				// Counts as loaded only if every nested sub effect is loaded too.
				ret = __IsLoadedResource(__GetManageName(_manage_name, sub_info.sub1), sub_info.sub1);
			}
		}
		return ret;
	}

	/// <summary>
	/// Determines whether this instance is resource contains the specified _name.
	/// </summary>
	/// <returns><c>true</c> if this instance is resource contains the specified _name; otherwise, <c>false</c>.</returns>
	/// <param name='_name'>_name.</param>
	public static bool IsResourceContains(string _name)
	{
		return m_this.m_resMngr.IsResourceContains(_name);
	}

	/// <summary>
	/// Gets the resource.
	/// </summary>
	/// <returns>The resource.</returns>
	/// <param name='_name'>The Name.</param>
	public static GameObject GetResource(string _name)
	{
		return m_this.m_resMngr.GetResource(_name);
	}

	/// <summary>
	/// Creates the game object.
	/// </summary>
	/// <returns>The game object.</returns>
	/// <param name='_name'>The Name.</param>
	/// <param name='_pos'>Position.</param>
	/// <param name='_rot'>Rot.</param>
	/// <param name='_sound_pos'>Sound position.</param>
	public static GameObject CreateGameObject(string _name, bool _auto_del, Vector3 _pos = new Vector3(), Quaternion _rot = new Quaternion(), Vector3 _sound_pos = new Vector3())
	{
		GameObject res = GetResource(_name);
		if (res == null) return null;
		return __CreateGameObject(res, _auto_del, _name, _pos, _rot, _sound_pos);
	}

	public static GameObject CreateGameObject(string _name, Vector3 _pos = new Vector3(), Quaternion _rot = new Quaternion(), Vector3 _sound_pos = new Vector3())
	{
		GameObject res = GetResource(_name);
		if (res == null) return null;
		return __CreateGameObject(res, false, _name, _pos, _rot, _sound_pos);
	}

	/// <summary>
	/// Creates the game object.
	/// </summary>
	/// <returns>The game object.</returns>
	/// <param name='_res'>_res.</param>
	/// <param name='_pos'>Position.</param>
	/// <param name='_rot'>Rot.</param>
	/// <param name='_sound_pos'>Sound position.</param>
	public static GameObject CreateGameObject(GameObject _res, Vector3 _pos = new Vector3(), Quaternion _rot = new Quaternion(), Vector3 _sound_pos = new Vector3())
	{
		// The name is looked up from the resource, so the sound effect and sub effect are picked
		// by that name.
		return __CreateGameObject(_res, false, m_this.m_resMngr.GetResourceName(_res), _pos, _rot, _sound_pos);
	}

	/// <summary>
	/// すべてのエフェクトオブジェクトを削除
	/// </summary>
	/// <param name="_force">Force.</param>
	public static void DeleteEffectObjectAll(bool _force=false)
	{
		GameObject[] delObjects = GameObject.FindGameObjectsWithTag("Effect");
		foreach(GameObject delObject in delObjects){
			if(delObject != null){
				// Without _force, effects whose parent has an EffectAttach are kept.
				if(_force || delObject.transform.parent == null || delObject.transform.parent.GetComponent<EffectAttach>() == null){
					Destroy(delObject);
				}
			}
		}
	}

	private static string __GetManageName(string _parent, string _sub)
	{
		if (string.IsNullOrEmpty(_parent)) return _sub;
		return _parent + "_" + _sub;
	}

	private static GameObject __CreateGameObject(GameObject _res, bool _auto_del, string _name, Vector3 _pos = new Vector3(), Quaternion _rot = new Quaternion(), Vector3 _sound_pos = new Vector3(), string _manage_name = null)
	{
		// A nested sub effect is kept under its parents' joined name (_manage_name), but its sound and
		// its own sub effect are looked up by its own name.
		if (_manage_name == null)		_manage_name = _name;
		if (_res == null)				return null;

		GameObject obj = Instantiate(_res, _pos, _rot) as GameObject;

		if (obj != null) {
			// Every created effect gets a PlayEffectSE that plays the sound set for its name.
			PlayEffectSE effect_se_com = obj.AddComponent<PlayEffectSE>();
			effect_se_com.SetupPlay(_name, _sound_pos);

			GDSEffectData.EffectSubInfo sub_info = GameDataManager.EffectData.SearchSub(_name);
			if (sub_info != null) {
				string sub_manage_name = __GetManageName(_manage_name, sub_info.sub1);
				GameObject sub_obj = __CreateGameObject(GetResource(sub_manage_name), false, sub_info.sub1, _pos, _rot, _sound_pos, sub_manage_name);
				if (sub_obj != null) {
					// The sub effect becomes a child so that it moves and is destroyed along with
					// the main effect.
					sub_obj.transform.parent = obj.transform;
				}
			}
		}

		if (_auto_del) {
			// Receiving AutoDelete is optional; if the instance failed, obj is null here.
			obj.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
		}

		return obj;
	}
}
