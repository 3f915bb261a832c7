/*
 * A result window that sets an item name line, with its count, and a message line, then fades
 * itself in with its TweenAlpha. OpenWindow returns after the tween's duration, and CloseWindow
 * hides the object and clears the open flag.
 */
using UnityEngine;
using System.Collections;
using Common;

public class PickingResultMenu : MonoBehaviour {
	[SerializeField] private UILabel  m_item_name;	// アイテム名
	[SerializeField] private UILabel  m_label_message;
	
	private bool m_open_flg = false;
	
	// Use this for initialization
	void Start () {
	}
	
	public IEnumerator OpenWindow(string _item_name = "", int _item_num = 0, string _message = "")
	{
		// If the window is already open, this waits one frame and then runs on, opening it again.
		if(m_open_flg)	yield return null;
		
		m_open_flg = true;
		
		gameObject.SetActive(true);
		if( m_item_name != null )
		{
			string item_message = "";
			// A count of exactly 1 uses the singular text key, and any other count, zero included,
			// uses the plural key. The name and count are passed as format arguments.
			if( _item_num == 1 ){
				item_message = GameDataManager.SystemText.SearchTextString("picking_item_message_s");
				m_item_name.text  = string.Format( item_message, _item_name, _item_num);
			}else{
				item_message = GameDataManager.SystemText.SearchTextString("picking_item_message");
				m_item_name.text  = string.Format( item_message, _item_name, _item_num);
			}
		}

		if(m_label_message != null)
		{
			m_label_message.text = _message;
		}

		// Reset before Play makes every opening fade from the start of the tween.
		gameObject.GetComponent<TweenAlpha>().Reset();
		gameObject.GetComponent<TweenAlpha>().Play(true);
		
		// The caller's yield lasts for exactly the fade duration.
		yield return new WaitForSeconds(gameObject.GetComponent<TweenAlpha>().duration);
	}
	
	public void CloseWindow()
	{
		m_open_flg = false;
		gameObject.SetActive(false);
	}
}
