/*
 * Forwards a talk command to a menu object. RunMenu logs the menu ID and, if both a receiver and a
 * method name are set, activates the receiver. It then sends the CmdInfo to that method by name
 * through SendMessage. If either setting is missing, it only logs.
 */
using UnityEngine;

//--------------------------------------------------------------------------
//! @brief トークメニュー呼び出し
//--------------------------------------------------------------------------
public class TalkCmdMenu : MonoBehaviour
{
	//--------------------------------------------------------------------------
	//! メニューを表現するオブジェクト
	//--------------------------------------------------------------------------
	[SerializeField]
	GameObject		m_Reciver		= null;
	
	//--------------------------------------------------------------------------
	//! @brief	メニューID
	//--------------------------------------------------------------------------
	[SerializeField]
	string			m_MenuID		= string.Empty;
	public string MenuID{ get{ return m_MenuID; } set{ m_MenuID = value; } }
	//--------------------------------------------------------------------------
	//! メッセージを送るメソッド名称
	//--------------------------------------------------------------------------
	[SerializeField]
	string			m_CallMethod	= string.Empty;
	
	
	//--------------------------------------------------------------------------
	//! @brief	トーク実行情報
	//--------------------------------------------------------------------------
	public	class	CmdInfo
	{
		/// <summary>
		/// Arguments and NPC travel together in one object because SendMessage passes a single
		/// parameter.
		/// </summary>
		public	ScriptArg[]					m_arg;
		public	GDSNPCConfig.Npc			m_npc	= null;
	}	
	//--------------------------------------------------------------------------
	//! @brief	トークの中身を実行する
	//--------------------------------------------------------------------------
	public void	RunMenu( CmdInfo _cmd_info )
	{
		print( "RunMenu => [" + m_MenuID + "]" );
		
		//ないときは何もしない
		if ( ( m_Reciver == null ) || string.IsNullOrEmpty( m_CallMethod ) )
			return ;
		
		m_Reciver.SetActive( true );
		// DontRequireReceiver means no error is raised when no component on the receiver has that
		// method.
		m_Reciver.SendMessage( m_CallMethod, _cmd_info, SendMessageOptions.DontRequireReceiver );
	}
}
