/*
 * Loop state that opens MenuMyCharaRune in Check mode for given job data and then returns to the
 * calling loop. SetParam must run before SetupMainObject. ShowMenuID and OnEndRuneCheck both use
 * the stored previous loop id. MenuEndNetwork is overridden to finish at once, so this state's end
 * step does nothing.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// ルシダスチェック
/// </summary>
public class MyCharaLoopRuneCheck : MyCharaLoopRune
{
	private MyCharaParam m_param;
	private int m_prev_loop_id = -1;

	public override MenuMyChara.SubMenu ShowMenuID { get { return (MenuMyChara.SubMenu)m_prev_loop_id; } }

	protected override GameObject SetupMainObject()
	{
		MenuMyCharaRune menu = m_menu_instance.GetComponentInChildren<MenuMyCharaRune>();

		menu.MyChara = m_main;
		menu.Param = m_param;

		menu.MenuMode = MenuMyCharaRune.Mode.Check;

		return menu.gameObject;
	}

	protected override IEnumerator BuildMenu()
	{
		return m_main_object.GetComponent<MenuMyCharaRune>().BuildMenu();
	}

	/// <summary>
	/// チェックするジョブのデータ設定
	/// </summary>
	public void SetParam(MyCharaParam _param, int _prev_loop_id)
	{
		m_param = _param;
		m_prev_loop_id = _prev_loop_id;
	}

	/// <summary>
	/// ルシダスチェック終了
	/// </summary>
	public void OnEndRuneCheck()
	{
		m_main.Controller.ChangeLoop(m_prev_loop_id, true);
	}

	protected override IEnumerator MenuEndNetwork() { yield break; }
}
