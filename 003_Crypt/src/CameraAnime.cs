/*
 * Keeps the camera on this object locked to an animated marker in Start and in every LateUpdate.
 * Its position comes from m_CameraPos, its field of view from that marker's x scale, its aim from
 * m_RefPos, and its roll from the marker's local z angle. SetupCameraAnimeFromModel adds the
 * component when missing and wires both markers from the first "Camera_Root" child found in a
 * model.
 */
using UnityEngine;

public class CameraAnime : MonoBehaviour {

	[SerializeField] Transform		m_CameraPos = null;
	[SerializeField] Transform		m_RefPos = null;

	// Use this for initialization
	void Start () {

		CameraUpdate();
	}
	
	// Update is called once per frame
	void LateUpdate () {
	
		CameraUpdate();
	}
	
	public void CameraUpdate()
	{
		if(m_CameraPos == null)
		{
			// With no marker it follows itself, and the field of view is left unchanged.
			m_CameraPos = transform;
		}

		if(m_CameraPos != transform)
		{
			camera.fieldOfView = m_CameraPos.localScale.x;
		}
		
		transform.position = m_CameraPos.transform.position;
		transform.localScale = Vector3.one;
		// Resets to identity so that with no reference point the camera faces its default
		// direction before the roll is applied.
		transform.localRotation = new Quaternion();
		if( m_RefPos )
		{
			transform.LookAt(m_RefPos);
		}
		
		float localZ = m_CameraPos.localEulerAngles.z;
		if(localZ != 0f)
		{
			transform.rotation = transform.rotation * Quaternion.AngleAxis(localZ, new Vector3(0f, 0f, -1f));
		}
	}
	
	public Transform	CameraPos
	{
		get { return m_CameraPos; }
		set { m_CameraPos = value; }
	}
	
	public Transform	RefPos
	{
		get { return m_RefPos; }
		set { m_RefPos = value; }
	}
	
	/*! @brief アニメーションカメラのモーフィングセットアップ 
	 * 
	 * @param _camera フィールドに貼り付けてあるカメラのゲームオブジェクト
	 * @param _model アニメーションカメラが貼り付けてあるモデルデータ
	 */
	public static bool SetupCameraAnimeFromModel(Camera _camera, GameObject _model){
		
		// なかったら作って返します ^^
		CameraAnime animSetting = _camera.transform.GetComponent<CameraAnime>();
		
		if (animSetting == null) {
			animSetting = _camera.gameObject.AddComponent<CameraAnime>();
		}
		
		if(_model)
		{
			// The model is activated temporarily so its children can be searched, then returned to
			// its previous state.
			bool isActive = _model.activeSelf;
			if(isActive == false)
			{
				_model.SetActive(true);
			}

			Transform[]	transforms = _model.GetComponentsInChildren<Transform>();
			foreach(Transform trans in transforms)
			{
				Transform cameraRootTrans = trans.transform.FindChild("Camera_Root");

				if(cameraRootTrans)
				{
					if(cameraRootTrans)
					{
						animSetting.CameraPos = cameraRootTrans.FindChild("Camera");
						animSetting.RefPos = cameraRootTrans.FindChild("Camera_Interest");
					}
					
					break;
				}
			}

			if(isActive == false)
			{
				_model.SetActive(false);
			}
		}
		
		return true;
	}
}
