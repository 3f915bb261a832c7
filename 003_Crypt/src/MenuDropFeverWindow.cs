/*
 * Shows a reward window in one of three layouts and runs it to the end as a coroutine. Awake
 * records the window scale and the base positions of the item name and money labels, and
 * OpenWindow lays out from those each time. OpenWindow picks the item layout when an item name is
 * given and the money is positive, the money-only layout when only the money is positive, and the
 * nothing-found message otherwise. It then plays the window's alpha tween and waits for its
 * duration, spawns a next icon at the window's position and waits for it, and finally deactivates
 * the window. CloseWindow hides the window at once.
 */
using UnityEngine;
using System.Collections;

public class MenuDropFeverWindow : MonoBehaviour
{
	// 所持金
	[SerializeField]
	private UILabel						m_money;
	// 所持金メッセージのサブテキスト
	[SerializeField]
	private UILabel						m_money_sub_message;
	// アイテム名
	[SerializeField]
	private UILabel						m_item_name;
	// メッセージ
	[SerializeField]
	private	UILabel						m_label_message;
	// メッセージサブテキスト
	[SerializeField]
	private UILabel						m_label_message_sub;
	// 金額のメッセージ
	[SerializeField]
	private	UILabel						m_label_get_money_message;
	// 金額メッセージのサブテキスト
	[SerializeField]
	private UILabel						m_label_get_money_message_sub;
	// 何も無い時のメッセージ
	[SerializeField]
	private	UILabel						m_label_no_item;
	// アイテム表示
	[SerializeField]
	private GameObject					m_item_message;
	// お金表示
	[SerializeField]
	private GameObject					m_money_message;
	// ウィンドウスプライト
	[SerializeField]
	private	UISprite					m_window_sprite;
	// 右下にいくやつ
	[SerializeField]
	private MenuNextIcon				m_next_icon;
	
	// 表示中かどうか
	private bool						m_open_flg;
	// アニメーション用カウンタ
	private float						m_close_counter;

	// ウィンドウの基準サイズ
	private Vector3						m_window_scale;
	// アイテム名の位置
	private Vector3						m_item_name_pos;
	// お金の位置

	private Vector3						m_money_pos;
	// お金テキスト
	private Vector3						m_money_sub_pos;
	
	void Awake()
	{
		// Baselines are captured once here and OpenWindow derives every layout from them, so these
		// transforms must hold their designed values when Awake runs.
		m_window_scale = m_window_sprite.transform.localScale;
		m_item_name_pos = m_item_name.transform.localPosition;
		m_money_pos = m_money.transform.localPosition;
		m_money_sub_pos = m_money_sub_message.transform.localPosition;
	}
	
	void Update()
	{

	}
	
	// アイテム入手のウィンドウを出現させる
	public IEnumerator OpenWindow(int _get_money, string _item_name = "", Transform _parent = null)
	{
		gameObject.SetActive (true);
		m_label_no_item.gameObject.SetActive (false);
		m_money_message.SetActive (false);
		m_item_message.SetActive (false);
		
		m_window_sprite.transform.localScale = new Vector3 (m_window_scale.x, m_window_scale.y);
		
		// Any name other than the empty string selects the item layout, but only when the money is
		// above zero. An item with zero money falls through to the nothing-found message.
		if (_item_name != string.Empty && _get_money > 0) 
		{
			// ラベル表示
			m_label_no_item.gameObject.SetActive (false);
			m_money_message.SetActive (false);
			m_item_message.SetActive (true);
			
			m_money.text = string.Empty;
			// Integer division pads amounts below 100 with a leading space: 45 becomes " 45",
			// while 120 stays "120".
			if (_get_money / 100 == 0) 
			{
				m_money.text += " ";	
			}
			m_money.text += _get_money.ToString ();
			
			if (m_item_name != null) 
			{
				m_item_name.text = _item_name + "[FFFFFF]を";
			}
			
			if (m_label_message != null) 
			{
				m_label_message.text = "手に入れた";
			}
			
			int line_num = _item_name.Split ('\n').Length;
			if (line_num > 1)
			{
				int line = line_num - 1;
				// アイテム名が2行の場合
				m_window_sprite.transform.localScale = new Vector3 (m_window_scale.x, (m_window_scale.y + (32.0f * line)));
				m_item_name.transform.localPosition = new Vector3 (0.0f, m_item_name_pos.y + (16.0f * line), m_item_name_pos.z);
				m_money.transform.localPosition = new Vector3 (m_money_pos.x, m_money_pos.y + (32.0f * line), m_money_pos.z);
				m_money_sub_message.transform.localPosition = new Vector3 (m_money_sub_pos.x, m_money_sub_pos.y + (32.0f * line), m_money_sub_pos.z);
				float char_half_width = m_item_name.transform.localScale.x * 0.5f;
				// Only the last line's length sets the sub message's x. For example, a last line
				// of 5 characters with a name scale x of 20 gives (5 + 1) * 10 = 60.
				float width_half = (_item_name.Split ('\n')[_item_name.Split ('\n').Length - 1].Length + 1) * char_half_width;
				m_label_message_sub.transform.localPosition = new Vector3 (width_half, m_label_message_sub.transform.localPosition.y, m_label_message_sub.transform.localPosition.z);
			}
			else
			{
				float char_half_width = m_item_name.transform.localScale.x * 0.5f;
				// Measured on the item name plus the one visible suffix character; the color tag
				// is not counted.
				float width_half = (_item_name.Length + 1) * char_half_width;

				// Single-line names restore every baseline, undoing any shift left by an earlier
				// multi-line call.
				m_window_sprite.transform.localScale = new Vector3 (m_window_scale.x, m_window_scale.y);
				m_item_name.transform.localPosition = new Vector3 (0.0f, m_item_name_pos.y, m_item_name_pos.z);
				m_money.transform.localPosition = new Vector3 (m_money_pos.x, m_money_pos.y, m_money_pos.z);
				m_money_sub_message.transform.localPosition = new Vector3 (m_money_sub_pos.x, m_money_sub_pos.y, m_money_sub_pos.z);
				m_label_message_sub.transform.localPosition = new Vector3 (width_half, m_label_message_sub.transform.localPosition.y, m_label_message_sub.transform.localPosition.z);
			}
		}
		else if (_get_money > 0)
		{
			m_label_no_item.gameObject.SetActive (false);
			m_money_message.SetActive (true);
			m_item_message.SetActive (false);
			m_label_get_money_message.text = _get_money.ToString ();
		} 
		else 
		{
			m_money_message.SetActive (false);
			m_item_message.SetActive (false);
			
			// 何も無い時のメッセージ表示
			m_label_no_item.gameObject.SetActive (true);
		}
		
		m_close_counter = 0;
		
		// Requires a TweenAlpha on the window object; the wait below uses its duration.
		TweenAlpha alpha_anime = gameObject.GetComponent<TweenAlpha>();
		alpha_anime.Reset();
		alpha_anime.Play(true);
		
		// 生成が終わるまで待機
		yield return new WaitForSeconds(alpha_anime.duration);
		
		// お金出現したら右下に矢印出すようにする
		MenuNextIcon next_icon = Instantiate(m_next_icon) as MenuNextIcon;
		if(next_icon)
		{
			Debug.Log (next_icon.name);
			// The icon is detached from any parent and then given this window's local position
			// through its Position property.
			next_icon.transform.parent = null;
			next_icon.Position = transform.localPosition;
			yield return StartCoroutine(next_icon.Play(null));
		}
		
		// 終了
		gameObject.SetActive(false);
	}
	
	// ウィンドウを強制的に閉じます
	public void CloseWindow()
	{
		// Hides the window immediately, whichever layout or stage is showing.
		m_open_flg = false;
		gameObject.SetActive (false);
	}
}
