/*
 * Relays iTween OnComplete messages and animation events to m_parent by name through SendMessage.
 */
using UnityEngine;

public class PuzzleMakingTool : MonoBehaviour
{
	//============================================================
	// インスペクタ.
	//============================================================
	[SerializeField] private PuzzleMakingBase m_parent;

	private void OnComplete(string _message)
	{
		m_parent.SendMessage(_message);
	}

	private void AnimEvent(string _func_name)
	{
		m_parent.SendMessage(_func_name);
	}
}
