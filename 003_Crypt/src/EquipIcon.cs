/*
 * Animates the temporary icon that EquipContents creates, driven by MoveState in Update. In Target
 * it eases toward TargetPos and snaps once within 2 units, then waits m_wait_time seconds before
 * calling Equip2Script.OnEquipChange. In Return it eases back to SourceObject and stops within
 * 0.1. Both endings show the original sprite again, clear RunningTargetIcon and destroy the
 * object. OnDrop asks Equip2Script whether the drop hit a slot.
 */
using UnityEngine;

public class EquipIcon : MonoBehaviour
{
	public enum State
	{
		None=0,
		Catch,
		Target,
		Wait,	// 切り替え待ち
		Return,	// 戻る
	}

	//----------------------------------
	private const float m_return_move_coef	= 0.5f;
	private const float m_target_move_coef	= 0.6f;

	private float		m_wait_time			= 0.1f;
	//----------------------------------
	public GameObject			SourceObject	{ get; set; }
	public UISprite				IconSprite		{ get; set; }
	public INVENTORY_HANDLE 	EquipItemHandle	{ get; set; }
	public Equip2Script.EquipInfo		TargetEquipInfo	{ get; set; }

	public bool			IsDrop				{ get; set; }
	public State		MoveState			{ get; set; }
	public Vector3		TargetPos			{ get; set; }
	public Equip2Script		EquipScript		{ get; set; }

	//----------------------------------
	void Awake()
	{
		SourceObject	= null;
		IconSprite		= null;

		IsDrop			= false;
		MoveState		= State.None;
	}

	//----------------------------------
	void Update()
	{
		// Easing is scaled to 30 fps: at 30 fps a coefficient of 0.6 covers 60% of the remaining
		// distance each frame.
		float upd = Time.deltaTime*30f;
		if(MoveState == State.Return){
			float def = Vector2.Distance(transform.position, SourceObject.transform.position);
			if(def < 0.1f){
				// 背景表示
				IconSprite.enabled = true;
				IconSprite.color = Color.white;

				EquipScript.RunningTargetIcon = false;
				DestroyImmediate(this.gameObject);
				return;
			}else{
				transform.position = Vector3.Lerp(transform.position, SourceObject.transform.position, m_return_move_coef * upd);
			}
		}
		else if(MoveState == State.Target){
			// Distance is measured in XY only, which is why the snap also corrects Z.
			float def = Vector2.Distance(transform.localPosition, TargetPos);
			if(def < 2.0f){
				// Zがずれている場合があるので修正
				transform.localPosition = TargetPos;

				MoveState = State.Wait;
			}else{
				transform.localPosition = Vector3.Lerp(transform.localPosition, TargetPos, m_target_move_coef*upd);
			}
		}
		else if(MoveState == State.Wait){
			if(m_wait_time > 0){
				m_wait_time -= Time.deltaTime;
			}else{
				EquipScript.OnEquipChange(SourceObject.transform.parent.gameObject, TargetEquipInfo);

				// 背景表示
				IconSprite.enabled = true;
				IconSprite.color = Color.white;

				EquipScript.RunningTargetIcon = false;
				DestroyImmediate(this.gameObject);
			}
		}
	}

	//--------------------------------------
	void OnDrop(GameObject _obj)
	{
		// Only the first drop is handled.
		if(IsDrop){
			return;
		}
		IsDrop = true;

		Vector2 pos = Vector2.zero;
		Equip2Script.EquipInfo info = null;
		if(EquipScript.OnDropIconEvent(this, out info, out pos) == true){

			TargetEquipInfo = info;

			TargetPos = new Vector3(pos.x, pos.y, EquipContents.THROW_DEF_Z);
			MoveState = State.Target;

			EquipScript.RunningTargetIcon = true;
		}else{
			MoveState = State.Return;
		}
	}
}
