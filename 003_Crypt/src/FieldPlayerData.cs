/*
 * Owns one player character model in the field scene and moves it off its point and back.
 * SetPlayerData stores the status, light, parent and ride object and calls LoadCharaModel.
 * LoadCharaModel replaces any existing model and starts CharaLoadWait, which waits for drawing and
 * activation, sets layers, loads motion and the ride model, then reports through the creation
 * callback. Pause unloads the model and Resume reloads it from the stored data. SetMove and
 * ReturnButton run MovePlayer, and Update turns an idle model to a random heading every 10 to 30
 * seconds.
 */
using UnityEngine;
using System.Collections;

// フィールドシーンにおけるプレイヤー(Chara)を管理する
public class FieldPlayerData : MonoBehaviour
{
	private int          m_capture_idx   = -1;
	private int          m_index         = 0;
	private Vector3      m_point_pos     = Vector3.zero;
	private string       m_player_id     = string.Empty;
	private GDDCharaStatus m_status_data   = null;
	private string       m_player_message = string.Empty;
	private MenuMovePlayer  m_move_player   = null;
	private EditChara    m_edit_chara    = null;
	private LightData    m_light_data    = null;
	private bool         m_is_moving     = false;
	private bool         m_is_on_button  = false;
	private bool         m_is_loaded     = false;
	private bool         m_is_item_send  = false;
	/// <summary>
	/// Set by Pause so that the next Resume reloads the model.
	/// </summary>
	private bool         m_is_reserved_load = false;
	private int          m_player_ride_object = 0;
	private Transform    m_parent_trans   = null;

	/// <summary>
	/// Counts down to the next idle turn; it starts at 0, so the first idle Update picks a heading
	/// at once.
	/// </summary>
	private float m_time_cnt_rot  = 0.0f;

	private System.Action<bool> m_callBackCreateChara = null;

	// ゲームプレイの移動中か
	public bool IsMoving { get { return m_is_moving; } }

	// ボタン上にいるのか
	public bool IsOnButton { get { return m_is_on_button; } }

	// 親から子への通知管理
	public bool IsItemSend { get { return m_is_item_send; } set { m_is_item_send = value; } }

	// chara管理
	public bool IsCharaLoaded { get { return m_is_loaded; } }

	// プレイヤーIDの取得
	public string PlayerID { get { return m_player_id; } }

	// プレイヤーメッセージの取得
	public string PlayerMessage { get { return m_player_message; } }

	void OnDestroy()
	{
		UnloadCharaModel();
	}

	public void Resume()
	{
		Debug.Log("[FieldPlayerData]Resume");

		if(m_is_reserved_load)
		{
			LoadCharaModel(m_index, m_status_data, m_light_data);
			m_is_reserved_load = false;
		}
	}

	public void Pause()
	{
		Debug.Log("[FieldPlayerData]Pause");

		UnloadCharaModel();
		m_is_reserved_load = true;
	}

	// プレイヤーデータのセット (リソースロードあり)
	public void SetPlayerData(int _index, string _player_id, GDDCharaStatus _status, string _message, Vector3 _init_pos, LightData _light, Transform _parent,int _ride_object_no, System.Action<bool> _callBackCreate = null)
	{
		m_index = _index;
		m_status_data = _status;
		m_is_item_send = false;
		m_player_id = _player_id;
		m_player_message = _message;
		m_light_data = _light;
		m_parent_trans = _parent;
		m_player_ride_object = _ride_object_no;
		m_callBackCreateChara = _callBackCreate;
		// The mover must be on the same GameObject; without it, motion loading, moves and idle
		// turning are skipped.
		m_move_player = gameObject.GetComponent<MenuMovePlayer>();

		LoadCharaModel(_index, _status, _light);

		m_point_pos = _init_pos;
		// A new player counts as standing on its point, so SetMove is accepted and ReturnButton is
		// ignored.
		m_is_on_button = true;
		m_is_moving = false;
	}

	IEnumerator CharaLoadWait(LightData _light)
	{
		bool is_end = false;
		bool is_load_ride_object = false;

		while (m_edit_chara.DrawWaitLoading)
		{
			yield return null;
		}

		//! レイヤー変更(ロード待ち)
		m_edit_chara.gameObject.layer = LayerMask.NameToLayer("FieldMenuC0");

		// Children are moved to the layer only after the root is active in the hierarchy.
		if (m_edit_chara.gameObject.activeInHierarchy == false)
		{
			while (m_edit_chara.gameObject.activeInHierarchy == false)
			{
				yield return null;
			}
		}

		//! 子も含めてレイヤー変更(ロード待ち)
		foreach (Transform trans in m_edit_chara.GetComponentsInChildren<Transform>())
		{
			trans.gameObject.layer = LayerMask.NameToLayer("FieldMenuC0");
		}

		if (m_move_player != null && m_edit_chara != null)
		{
			// is_end is set whether or not the motion loaded, so the wait below also ends on
			// failure. If no ride attach is in progress, the ride is detached and attached fresh;
			// otherwise its model is reloaded.
			CharaManager.LoadCharaMotion(m_edit_chara, 0u, false, (GameObject x, bool ret) =>
			{
				if(ret)
				{
					if(m_move_player != null)
					{
						m_move_player.UpdatePlayerChara(m_edit_chara);

						if (m_player_ride_object != 0)
						{
							if(!m_move_player.IsLoadAttachRideChara)
							{
								m_move_player.DetachRideChara();
								m_move_player.AttachRideChara((uint)m_player_ride_object, null);
							}
							else
							{
								m_move_player.ReloadRideModel((uint)m_player_ride_object, null);
							}
						}
					}
				}
				is_end = true;
			});
		}

		if (_light != null && m_edit_chara != null)
		{
			m_edit_chara.UpdateLight(_light);
		}

		// Waits for the model completion callback, the motion callback and any ride attach, then
		// passes m_is_loaded to the creation callback.
		while(!m_is_loaded || is_end == false || m_move_player.IsLoadAttachRideChara || is_load_ride_object)
		{
			yield return null;
		}

		if(m_callBackCreateChara != null)
		{
			m_callBackCreateChara(m_is_loaded);
		}
	}

	// モデルのロード
	public void LoadCharaModel(int _index, GDDCharaStatus _status, LightData _light)
	{
		// Any earlier model is unloaded first, so the component holds at most one. m_is_loaded
		// turns true only in the completion callback below.
		UnloadCharaModel();

		m_edit_chara = CharaMakeUtility.CreateChara("FieldPlayer" + _index.ToString("10"), _status, () =>
		{
			if (m_edit_chara != null)
			{
				foreach (Transform trans in m_edit_chara.GetComponentsInChildren<Transform>())
				{
					trans.gameObject.layer = LayerMask.NameToLayer("FieldMenuC0");
				}
				m_is_loaded = true;
			}

		}, CharaMakeUtility.LoadMode.None);

		m_edit_chara.gameObject.transform.parent = m_parent_trans;
		StartCoroutine(CharaLoadWait(_light));
	}

	// モデルのアンロード
	public void UnloadCharaModel()
	{
		if (m_edit_chara)
		{
			{
				// The ride is detached only when a ride object number was given.
				if (m_move_player != null && m_player_ride_object != 0)
				{
					m_move_player.DetachRideChara();
				}

				m_edit_chara.Clear();
				GameObject.Destroy(m_edit_chara.gameObject);
				m_edit_chara = null;

				m_is_loaded = false;
			}
		}
	}

	// プレイヤー(Charaのインスタンス)を削除
	public void DeletePlayer()
	{
		if(m_move_player != null)
		{
			// Drops only the mover reference and keeps the model; after this, moves, idle turns
			// and pending motion setup stop.
			m_move_player = null;
		}
	}

	// モデルの取得
	public EditChara GetCharacter()
	{
		return m_edit_chara;
	}

	// ステータスデータの取得
	public GDDCharaStatus GetStatus()
	{
		return m_status_data;
	}

	// buttonに戻る
	public void ReturnButton()
	{
		// Accepted only when idle and off the point. The flag flips before the coroutine starts,
		// so repeated calls are ignored.
		if (m_move_player != null && m_is_moving == false && m_is_on_button == false)
		{
			m_is_on_button = true;
			StartCoroutine(MovePlayer(transform.localPosition, m_point_pos));
		}
	}

	// buttonから移動
	public void SetMove(Vector3 _pos)
	{
		if (m_move_player != null && m_is_moving == false && m_is_on_button == true)
		{
			m_is_on_button = false;
			// Always starts from the stored point position, not the current one.
			StartCoroutine(MovePlayer(m_point_pos, _pos));
		}
	}

	// move処理
	IEnumerator MovePlayer(Vector3 _from, Vector3 _to)
	{
		if (m_move_player == null)
		{
			yield break;
		}

		m_is_moving = true;

		// Rotation is reset before the move, and PlayRotationCenter runs after arrival.
		m_move_player.Rotation = Quaternion.identity;
		m_move_player.Move(new Vector3[] {_from, _to},true, true);
		while (m_move_player.IsMoving)
		{
			yield return null;
		}
		m_move_player.PlayRotationCenter();
		m_is_moving = false;
	}

	// 毎フレーム実行
	void Update()
	{
		if (m_move_player == null)
		{
			return;
		}

		// 移動中は何もしない
		if (!m_is_moving)
		{
			m_time_cnt_rot -= Time.deltaTime;
			if (m_time_cnt_rot <= 0.0f)
			{
				// Picks a yaw of 0, 45 or -45 degrees.
				float[] rotation = new float[3]{ 0.0f, 45.0f, -45.0f };
				int idx = UnityEngine.Random.Range(0,3);
				m_move_player.Rotation = Quaternion.Euler(new Vector3(0.0f, rotation[idx], 0.0f));
				m_time_cnt_rot = UnityEngine.Random.Range(10.0f, 30.0f);
			}
		}
	}
}
