/*
 * Holds a message typed on a software keyboard; text change and done events copy the text to the
 * label and the stored message, and clicks open or close the keyboard.
 */
using UnityEngine;

public class ItemCode : MenuSelect
{
	[SerializeField]
	private UILabel m_MessageLabel;

	[SerializeField]
	private GameObject	m_KeyboardRoot;
	[SerializeField]
	private SoftwareKeyboard	m_Keyboard;

	private string m_Message = string.Empty;

	public UILabel MessageLabel{
		get{ return m_MessageLabel; }
	}

	public string Message{
		get{ return m_Message; }
	}

	public void OnInputTextChanged( string _text )
	{
		m_MessageLabel.text = _text;
		m_Message = _text;
	}
	
	public void OnInputTextDone( string _text )
	{
		m_MessageLabel.text = _text;
		m_Message = _text;
	}

	private void OnMessageEditAreaClick()
	{
		// キーボードを開く.
		m_KeyboardRoot.SetActive( true );
		m_Keyboard.Open( m_Message, 16, false, false );
	}
	
	private void OnOutColliderClick()
	{
		// キーボードを閉じる.
		m_Keyboard.Close();
		m_KeyboardRoot.SetActive( false );
	}

	public void ResetMessage( string _message )
	{
		m_MessageLabel.text = _message;
		// The label shows the given text but Message becomes empty until the next input event.
		m_Message = string.Empty;
	}
}
