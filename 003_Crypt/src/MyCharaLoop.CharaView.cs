/*
 * Loop state that shows MenuMyCharaView for one job's data and then returns to the loop that
 * opened it. SetParam must run before SetupMainObject, which hands the param, edit character and
 * m_main to the view. ShowMenuID reports the stored previous loop id as a SubMenu, which is -1
 * before SetParam. OnEndCharaView switches back to that loop.
 */
using UnityEngine;
using System.Collections;

public class MyCharaLoopCharaView : MyCharaLoop
{
	private MyCharaParam m_param;
	private EditChara m_edit_chara;
	private int m_prev_loop_id = -1;

	public override MenuMyChara.SubMenu ShowMenuID { get { return (MenuMyChara.SubMenu)m_prev_loop_id; } }

	protected override GameObject SetupMainObject()
	{
		MenuMyCharaView menu = m_menu_instance.GetComponentInChildren<MenuMyCharaView>();

		menu.MyChara = m_main;
		menu.Param = m_param;
		menu.CreateChara = m_edit_chara;

		return menu.gameObject;
	}

	protected override IEnumerator BuildMenu()
	{
		return m_main_object.GetComponent<MenuMyCharaView>().BuildMenu();
	}

	/// <summary>
	/// 閲覧するジョブのデータ設定
	/// </summary>
	public void SetParam(MyCharaParam _param, int _prev_loop_id, EditChara _edit_chara = null)
	{
		m_param = _param;
		m_prev_loop_id = _prev_loop_id;
		m_edit_chara = _edit_chara;
	}

	/// <summary>
	/// 閲覧終了
	/// </summary>
	public void OnEndCharaView()
	{
		m_main.Controller.ChangeLoop(m_prev_loop_id, true);
	}
}
