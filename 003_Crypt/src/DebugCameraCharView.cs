/*
 * Debug viewer that collects every parented object with an Animation component, sorts them by name
 * and lets buttons or a text list pick one as the camera target. model_index holds the shared
 * selection, with -1 meaning none. The step buttons wrap it around, and a list click sets it from
 * the ModelName stored in the row. Each path then calls SetCameraRef, which sizes the camera from
 * the model's tallest renderer. Update eases the camera object toward the selected character, or
 * toward the origin when nothing is selected. un_disp_flg switches between showing all characters
 * and showing only the selected one.
 */
using UnityEngine;

public class DebugCameraCharView:MonoBehaviour
{
	Transform[] chara_array;
	int chara_num;
	Transform camera_transform;
	float model_max_height;
	bool list_open;
	bool un_disp_flg = false;
	[SerializeField]
	MenuCommonButton name_bar;
	/// <summary>
	/// Payload stored in each list row's L5UITextListContents, so that a click can map the row back
	/// to its chara_array index.
	/// </summary>
	public class ModelName
	{
		public int index;
		public string name;
		public ModelName() { }
		public ModelName(int _index, string _st) { index = _index; name = _st; }
	}

	[SerializeField]
	L5UITextList m_ui_text_list;
	string[] model_name;
	ViewCamera view_camera;

	public int CharaNum { get { return chara_num; } }
	public Transform GetChara(int _idx)
	{
		// Indices outside 0..chara_num-1, including -1 for no selection, give null.
		if ((_idx >= chara_num) || (_idx < 0)) return null;
		if (chara_array == null) return null;
		try
		{
			// A destroyed Unity object compares equal to null, and touching it can throw
			// MissingReferenceException. Both cases return null, so callers need only a null
			// check.
			return (chara_array[_idx].gameObject == null) ? null : chara_array[_idx];
		}
		catch (System.NullReferenceException)
		{
			return null;
		}
		catch (MissingReferenceException)
		{
			return null;
		}	
	}

	[SerializeField]
	MenuCommonButton right_button;
	[SerializeField]
	MenuCommonButton left_button;

	int model_index = -1;
	// Use this for initialization
	void Start()
	{
		// Only transforms with a parent are kept, so chara_array can be longer than chara_num;
		// slots from chara_num onward stay null.
		var object_array = GameObject.FindObjectsOfType(typeof(Animation));
		int num = object_array.GetLength(0);
		if (num <= 0)
		{
			Debug.LogError("not child");
			return;
		}

		chara_array = new Transform[num];
		chara_num = 0;
		for (int chara_idx = 0; chara_idx < num; chara_idx++)
		{
			if (((Animation)object_array[chara_idx]).transform.parent != null)
			{
				chara_array[chara_num] = ((Animation)object_array[chara_idx]).transform;
				chara_num++;
			}
		}

		model_name = new string[chara_num];

		// Exchange sort by ordinal name: slot i is swapped with every later entry that is not
		// greater, so after its pass it holds the smallest remaining name. Example: B, A, C
		// becomes A, B, C after the first pass.
		for (int chara_idx = 0; chara_idx < chara_num - 1; chara_idx++)
		{
			for (int index = chara_idx + 1; index < chara_num; index++)
			{
				if (string.CompareOrdinal(chara_array[chara_idx].name, chara_array[index].name) >= 0)
				{
					Transform temp = chara_array[chara_idx];
					chara_array[chara_idx] = chara_array[index];
					chara_array[index] = temp;
				}
			}
		}

		for (int chara_idx = 0; chara_idx < chara_num; chara_idx++)
		{
			model_name[chara_idx] = chara_array[chara_idx].name;
		}

		m_ui_text_list.SetListText(model_name);
		// The list calls UpdateListContents to fill each row and OnTouchEvent when a row is
		// operated. ClosePanel(true, ...) starts the list hidden.
		m_ui_text_list.UpdateUIListContentColume = UpdateListContents;
		m_ui_text_list.OnOperationEvent = OnTouchEvent;
		m_ui_text_list.ClosePanel(true, 1.0f);

		GameObject go;
		// The camera rig is found by object name. If DebugCameraObj or its ViewCamera is missing,
		// camera_transform is cleared, so Update does nothing.
		go = GameObject.Find("DebugCameraObj");
		if(go)
		{
			camera_transform = go.transform;
			camera_transform.localPosition = Vector3.zero;
			view_camera = GameObject.Find("DebugCameraRef").GetComponent<ViewCamera>();
		}
		if((go == null) || (view_camera == null))
		{
			camera_transform = null;
			Debug.LogError("Missing");
		}
		model_index = -1;
		UILabel labe = name_bar.GetComponentInChildren<UILabel>();
		labe.text = " ";
		SetFreeCamera();
	}

	// Update is called once per frame
	void Update()
	{
		if (camera_transform)
		{
			Transform tempchara = GetChara(model_index);
			Vector3 camera_pos = camera_transform.localPosition;
			Vector3 chara_pos =   (model_index >= 0) && (tempchara != null) ?  
						tempchara.position : Vector3.zero;
			// Moving a third of the remaining gap each frame gives an ease-out: a gap of 9 units
			// closes by 3, then 2, then about 1.33, and never quite reaches zero.
			Vector3 lenght_pos = (chara_pos - camera_pos) / 3f;
			if (camera_transform)
			{
				camera_transform.Translate(lenght_pos);
			}
			
		}
	}

	void OnButtonClickLeft()
	{
		// Stepping left from -1 or from 0 wraps to the last character. With no characters the
		// index becomes -1 again and the block below is skipped.
		model_index--;
		if (model_index < 0)
		{
			model_index = this.CharaNum - 1;
		}
		if (model_index >= 0)
		{
			Transform tempchara = GetChara(model_index);
			// In show-only-selected mode, the new selection is shown and every other character is
			// hidden.
			if (un_disp_flg)
			{
				tempchara.gameObject.SetActive(true);
				for (int i = 0; i < chara_num; i++)
				{
					Transform chara = GetChara(i);
					if (i != model_index)
					{
						chara.gameObject.SetActive(false);
					}
				}
			}

			UILabel labe = name_bar.GetComponentInChildren<UILabel>();
			labe.text = (tempchara != null) ? tempchara.name : " ";
			SetCameraRef(tempchara);
		}
	}

	void OnButtonClickRight()
	{
		// Stepping right from -1 selects the first character, and stepping past the last wraps to
		// 0.
		model_index++;
		if (model_index >= this.CharaNum)
		{
			model_index = 0;
		}
		if (model_index >= 0)
		{
			Transform tempchara = GetChara(model_index);
			if (un_disp_flg)
			{
				tempchara.gameObject.SetActive(true);
				for (int i = 0; i < chara_num; i++)
				{
					Transform chara = GetChara(i);
					if (i != model_index)
					{
						chara.gameObject.SetActive(false);
					}
				}
			}

			UILabel labe = name_bar.GetComponentInChildren<UILabel>();
			labe.text = (tempchara != null) ? tempchara.name : " ";
			SetCameraRef(tempchara);
		}
	}

	void OnButtonClickName()
	{
		if(model_index < 0)return;	
		SetCameraRef(GetChara(model_index));
	}

	//モデル選択時に動く
	void OnButtonClickList()
	{
		if (m_ui_text_list == null) return;
		// list_open records whether the list panel is showing. The name bar is hidden while the
		// list is open, and its label is refreshed when the list closes.
		if (list_open)
		{
			name_bar.gameObject.SetActive(true);
			m_ui_text_list.ClosePanel(false, -2.0f);
			UILabel labe = name_bar.GetComponentInChildren<UILabel>();
			Transform tempchara = GetChara(model_index);
			labe.text = (tempchara != null) ? tempchara.name : string.Empty;
			
		}
		else
		{

			name_bar.gameObject.SetActive(false);
			m_ui_text_list.OpenPanel(2.0f);
		}


		list_open = !list_open;
	}

	/// <summary>
	/// Close-only form of the list toggle, reached through the message sent by CloseAreaEvent; it
	/// does nothing if the list is already closed.
	/// </summary>
	void OnButtonCloseList()
	{
		if (m_ui_text_list == null) return;
		if (list_open)
		{
			name_bar.gameObject.SetActive(true);
			m_ui_text_list.ClosePanel(false,-2.0f);
			UILabel labe = name_bar.GetComponentInChildren<UILabel>();
			Transform tempchara = GetChara(model_index);
			labe.text = (tempchara != null) ? tempchara.name : string.Empty;
			list_open = !list_open;
		}
	}

	void OnButtonUnDisp()
	{
		if (m_ui_text_list == null) return;
		// The first call hides every character except model_index, which means all of them when
		// nothing is selected. The next call shows them all again.
		if (!un_disp_flg)
		{
			for (int i = 0; i < chara_num; i++)
			{
				if (i != model_index)
				{
					Transform chara = GetChara(i);
					chara.gameObject.SetActive(false);
				}
			}
			un_disp_flg = true;
		}
		else
		{
			for (int i = 0; i < chara_num; i++)
			{
				Transform chara = GetChara(i);
				chara.gameObject.SetActive(true);
			}
			un_disp_flg = false;
		}
	}

	bool UpdateListContents(L5UITextList _ui, GameObject go,
				int index, string title)
	{
		// Returning false for an index without a character tells the list there is no row to fill.
		Transform chara = GetChara(index);
		if (chara == null) return false;

		UILabel label = go.GetComponent<UILabel>();
		label.text = chara.name;

		L5UITextListContents content = go.GetComponent<L5UITextListContents>();
		// The index is stored in the row, so OnTouchEvent can recover the selection without
		// searching by name.
		ModelName modelname = new ModelName(index, label.text);
		content.ContentsData = modelname;
		return true;
	}

	void OnTouchEvent(L5UITextList _ui, L5UITextList.OperateParam _prm,
				GameObject _go)
	{
		// Only Click events change the selection. The show/hide rule is the same as for the step
		// buttons, and the list panel closes afterward.
		if (_prm.opEvent == L5UITextList.OperateEvent.Click)
		{
			L5UITextListContents content = _go.GetComponent<L5UITextListContents>();
			ModelName name = content.ContentsData as ModelName;
			model_index = name.index;
			Transform tempchara = GetChara(model_index);
			if (un_disp_flg)
			{
				tempchara.gameObject.SetActive(true);
				for (int i = 0; i < chara_num; i++)
				{
					Transform chara = GetChara(i);
					if (i != model_index)
					{
						chara.gameObject.SetActive(false);
					}
				}
			}
			SetCameraRef(tempchara);
			name_bar.gameObject.SetActive(true);
			m_ui_text_list.ClosePanel(false, -2.0f);
			UILabel labe = name_bar.GetComponentInChildren<UILabel>();
			labe.text = GetChara(model_index).name;
		}
	}


	
	//最親を返す。
	Transform GetRootParent(Transform transform)
	{
		// Climbs parents recursively and returns the topmost ancestor, or the transform itself
		// when it has no parent.
		if (transform.parent == null)
		{
			return transform;
		}
		return GetRootParent(transform.parent);
	}

	void SetCameraRef(Transform current_model)
	{
		if (current_model == null) return;
		// model_max_height is reset before the recursive scan, so only the new model counts. The
		// camera parameter is twice the height and both reference objects sit at half height; a
		// height of 1.8 gives ResetParam(3.6) and y = 0.9.
		model_max_height = 0.0f;
		GetModelCenterY(current_model);
		view_camera.ResetParam(model_max_height * 2.0f);
		Transform camera_obj = camera_transform;
		for (int i = 0; i < camera_obj.childCount; i++)
		{
			var transform = camera_obj.GetChild(i);
			if ((transform.name == "DebugCameraRef") || (transform.name == "DebugCameraViewRefObj"))
			{
				transform.localPosition =
					new Vector3(0.0f, model_max_height * 0.5f, 0.0f);
			}
		}
	}

	void SetFreeCamera()
	{
		// Without a target, the camera uses a fixed 3.0 parameter and the reference objects return
		// to the rig's local origin.
		view_camera.ResetParam(3.0f);
		Transform camera_obj = camera_transform;
		for (int i = 0; i < camera_obj.childCount; i++)
		{
			var transform = camera_obj.GetChild(i);
			if ((transform.name == "DebugCameraRef") || (transform.name == "DebugCameraViewRefObj"))
			{
				transform.localPosition =
					new Vector3(0.0f, 0.0f, 0.0f);
			}
		}
	}
	//モデルの一番高い部分をmodel_max_heightに入れる
	void GetModelCenterY(Transform current_model)
	{
		// Visits every descendant depth-first, keeping the largest world-space bounds.max.y found.
		if (current_model == null) return;
		int model_num = current_model.childCount;
		if (model_num == 0)
		{
			return;
		}
		for (int index = 0; index < model_num; index++)
		{
			Renderer model_rend;
			if (current_model.GetChild(index).gameObject.renderer != null)
			{
				model_rend = current_model.GetChild(index).gameObject.renderer;
				Vector3 temp = new Vector3(0.0f, 0.0f, 0.0f);
				// Only renderers whose exact type is SkinnedMeshRenderer or MeshRenderer report a
				// height; other types leave temp at zero. Because the maximum starts at 0, a model
				// lying entirely below y = 0 leaves it at 0.
				if (model_rend.GetType() == typeof(SkinnedMeshRenderer))
				{
					SkinnedMeshRenderer s_rend = (SkinnedMeshRenderer)model_rend;
					temp = s_rend.bounds.max;

				}
				else if (model_rend.GetType() == typeof(MeshRenderer))
				{
					MeshRenderer m_rend = (MeshRenderer)model_rend;
					temp = m_rend.bounds.max;
				}
				if (model_max_height <= temp.y)
				{
					model_max_height = temp.y;
				}
			}
			GetModelCenterY(current_model.GetChild(index));
		}
	}
}
