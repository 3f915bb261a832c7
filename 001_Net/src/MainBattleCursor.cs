/*
 * Shows a finger pointer together with a circle or square highlight attached to a chosen object.
 * Awake registers the single instance, so the static SetCursor and Show calls work only after it
 * has run. Those calls store the target, type and offset, and Update applies them each frame by
 * reparenting the highlight and moving the finger onto it.
 */
using UnityEngine;

public class MainBattleCursor : MonoBehaviour
{
	public enum CursorType{
		Finger,
		FingerWithCircle,
		FingetWithSquare,
	}

	[SerializeField]
	private GameObject MedalCursor;

	[SerializeField]
	private GameObject FingerCursor;

	[SerializeField]
	private GameObject SquareCursor;

	/// <summary>
	/// Holds the instance from the most recent Awake; a later instance replaces it.
	/// </summary>
	private static MainBattleCursor s_Instance = null;

	private GameObject			m_SelectGameObject;
	private CursorType			m_CursorType;
	private bool				m_Change;
	private Transform			m_MedalCursorParentBase;
	private Transform			m_SquareCursorParentBase;
	private bool				m_Show;
	private Vector3				m_Offest = Vector3.zero;



	public static void SetCursor( GameObject _parent, CursorType _cursor_type )
	{
		SetCursor(_parent, _cursor_type, Vector3.zero);
	}

	public static void SetCursor( GameObject _parent, CursorType _cursor_type, Vector3 _offset )
	{
		s_Instance.m_SelectGameObject = _parent;
		s_Instance.m_Offest = _offset;
		s_Instance.m_CursorType = _cursor_type;
		s_Instance.m_Change = true;
	}

	private void Awake()
	{
		s_Instance = this;
		m_Change = true;
		m_MedalCursorParentBase = ( MedalCursor != null ) ? MedalCursor.transform.parent : null;
		m_SquareCursorParentBase = ( SquareCursor != null ) ? SquareCursor.transform.parent : null;
	}

	public static void Show( bool _show )
	{
		s_Instance.m_Show = _show;
	}
	
	private void Update()
	{
		bool show = m_Show;
		// The finger shows only alongside a circle or square, so CursorType.Finger or Show(false)
		// hides all three.
		bool medalFlag = m_CursorType == CursorType.FingerWithCircle && show;
		bool squareFlag = m_CursorType == CursorType.FingetWithSquare && show;
		if( MedalCursor.activeSelf != medalFlag )MedalCursor.SetActive( medalFlag );
		if( SquareCursor.activeSelf != squareFlag )SquareCursor.SetActive( squareFlag );
		if( FingerCursor.activeSelf != ( medalFlag || squareFlag ) )FingerCursor.SetActive( medalFlag || squareFlag );

		if( ! show ){
			return;
		}

		// Reparents under the selected object, or back to the parent recorded in Awake when none
		// is set, then centers it there with its own z and unit scale. The finger then takes the
		// highlight's world x and y but keeps its own z, and the offset is added on top.
		if( MedalCursor.activeSelf ){

			//	親ターゲットを上書き
			MedalCursor.transform.parent = ( m_SelectGameObject != null ) ? m_SelectGameObject.transform : m_MedalCursorParentBase;
			MedalCursor.transform.localPosition = new Vector3( 0, 0, MedalCursor.transform.localPosition.z );
			MedalCursor.transform.localScale = Vector3.one;
			
			//	運指を移動
			FingerCursor.transform.position = new Vector3( MedalCursor.transform.position.x, MedalCursor.transform.position.y, FingerCursor.transform.position.z );
		}
		if( SquareCursor.activeSelf ){

			//	親ターゲットを上書き
			SquareCursor.transform.parent = ( m_SelectGameObject != null ) ? m_SelectGameObject.transform : m_SquareCursorParentBase;
			SquareCursor.transform.localPosition = new Vector3( 0, 0, SquareCursor.transform.localPosition.z );
			SquareCursor.transform.localScale = Vector3.one;
			
			//	運指を移動
			FingerCursor.transform.position = new Vector3( SquareCursor.transform.position.x, SquareCursor.transform.position.y, FingerCursor.transform.position.z );
		}

		//	指のオフセットをセット
		FingerCursor.transform.localPosition += m_Offest;
	}
}
