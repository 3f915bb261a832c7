/*
 * Runs a field menu that offers three choices: resume moving, heal HP/MP with items, or cancel and
 * walk. Setup stores the destination name and clears the result. ShowResumeMenu then fades the
 * buttons and destination message in and enables their colliders once the fade ends. The two
 * choice handlers write the result and raise the finish flag, which callers read through
 * ResultResume and IsFinish. The heal button runs ShowHealCheck, which asks for confirmation,
 * sends each item use to the server and then applies it to the party.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;

public partial class FieldResumeMenu : MonoBehaviour {

	[SerializeField]
	private MenuCommonButton m_ResumeMove;          // 「移動再開」ボタン
	[SerializeField]
	private MenuCommonButton m_ResumeHeal;          // 「HPMP回復」ボタン
	[SerializeField]
	private MenuCommonButton m_ResumeCansel;        // 「やめる」ボタン
	[SerializeField]
	private SyncWorldToScreen m_ResumeDestMessage;  // 目的地メッセージ

	/// <summary>
	/// Reset by Setup; written only by the two choice handlers or through the ResultResume setter.
	/// </summary>
	private FieldResumeMenu.Result m_result_resume = Result.None;
	private string m_destination_place_name = string.Empty;
	private bool m_is_finish = false;

	/// <summary>
	/// Multiplied into the fade color so a disabled heal button ends at half the current alpha,
	/// e.g. 0.5 when the fade alpha is 1.
	/// </summary>
	private static readonly Color HideColor = new Color(1f, 1f, 1f, 0.5f);

	// 結果
	public enum Result
	{
		None,       // 問題なし
		Resume,    // 移動再開
		Cancel,     // あるいていく
	};

	public Result ResultResume{
		get{ return m_result_resume; }
		set{ m_result_resume = value; }
	}

	public MenuCommonButton ResumeMove{
		get{ return m_ResumeMove;}
	}

	public MenuCommonButton ResumeCansel{
		get{ return m_ResumeCansel;}
	}

	public SyncWorldToScreen DestPlace{
		get{ return m_ResumeDestMessage;}
	}

	public bool IsFinish{
		get{ return m_is_finish;}
	}

	public FieldMenuSub SubMenu{
		get;
		set;
	}

	// セットアップ
	//      _destination_place_name     村
	public void Setup(string _destination_place_name)
	{
		// Call before ShowResumeMenu, since the menu reads the name when it opens.
		m_destination_place_name = _destination_place_name;
		m_result_resume = FieldResumeMenu.Result.None;
		m_is_finish = false;
	}

	// レジュームメニュー表示
	// 場所の情報は外部で設定する
	public void ShowResumeMenu( bool _is_reset_active=true )
	{
		this.gameObject.SetActive(true);

		// A null or empty name hides the destination message completely.
		if( string.IsNullOrEmpty(m_destination_place_name ) ){
			m_ResumeDestMessage.gameObject.SetActive(false);
		}else{
			m_ResumeDestMessage.gameObject.SetActive(true);
			UISprite bg = m_ResumeDestMessage.GetComponentInChildren<UISprite>();
			UILabel label = m_ResumeDestMessage.GetComponentInChildren<UILabel>();
		
			// The text is set only when both a sprite and a label exist under the message.
			if( bg != null && label != null ){
				string destination_name = m_destination_place_name;
				string destination_text = GameDataManager.SystemText.SearchTextString("field_menu_destinaion");
                label.text = destination_name + destination_text;
			}
		}

		// 非表示
		UIWidget [] all_widget = this.gameObject.GetComponentsInChildren<UIWidget>();
		// Every child widget starts fully transparent so nothing flashes before the first
		// animation step.
		foreach( UIWidget widget in all_widget ){
			widget.alpha = 0;
		}

		// The heal button counts as disabled when the whole party is at full HP and MP, or when no
		// listed heal item is held.
		bool is_heal_disable = !CalcHealButtonEnable(  HealItemList() );
    
		StartCoroutine(Common.Enumerator.TimeAnimation((p,r) => {
			// r is used as the interpolation fraction, so alpha rises from 0 to 1 over the
			// animation.
			float alpha = Mathf.Lerp(0.0f,1.0f,r);

			// UIパーツ
			Color col = new Color(1f,1f,1f, alpha );
			Color heal_disable_color = is_heal_disable ? ( HideColor * col):col;

			UIWidget [] widget_all;
			widget_all = m_ResumeMove.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = alpha;
			}
			m_ResumeMove.ShadowBase.alpha = alpha;

			widget_all = m_ResumeHeal.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = heal_disable_color.a;
			}
			m_ResumeHeal.ShadowBase.alpha = heal_disable_color.a;

			widget_all = m_ResumeCansel.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = alpha;
			}
			m_ResumeCansel.ShadowBase.alpha = alpha;


			// 目的地の移動
			widget_all = m_ResumeDestMessage.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = alpha;
				// 座標移動
				Vector3 l_base_pos = m_ResumeDestMessage.transform.localPosition;
				// Each frame, a widget is placed at x = 320 minus the message's own local x, e.g.
				// 320 - 100 = 220. Its own y is kept.
				Vector3 r_base_pos = new Vector3( 320.0f - l_base_pos.x,  widget.transform.localPosition.y );

				if( widget.GetComponent<UILabel>() != null ){
					// Labels are also given z = -10; other widgets get z = 0 from the
					// two-component vector.
					widget.transform.localPosition = new Vector3( r_base_pos.x, r_base_pos.y, -10f );
				}else{
					widget.transform.localPosition = r_base_pos;
				}
			}

		},gameObject,0.25f,0.5f,(p) => {
			// 終了
			m_ResumeMove.collider.enabled = true;
			// Colliders are enabled only after the fade-in ends, so no button reacts while it is
			// still appearing.
			m_ResumeHeal.collider.enabled = is_heal_disable? false : true;
			m_ResumeCansel.collider.enabled = true;
		}, null));
	}
 
	// レジュームメニュー非表示
	public void HideResumeMenu( bool _is_reset_active=true )
	{ 
		// 入力抑制
		BoxCollider[] box_collider = this.GetComponentsInChildren<BoxCollider>();
		// All box colliders are disabled and are not turned back on here. The three button
		// colliders come back only at the end of a later ShowResumeMenu fade.
		foreach( BoxCollider obj in box_collider ){
			obj.enabled = false;
		}

		// While hiding, the heal dimming depends only on full HP, not on MP or held items.
		bool is_heal_disable = PlayDataManager.PlayerData.IsPartyFullHP();

		StartCoroutine(Common.Enumerator.TimeAnimation((p,r) => {
			float alpha = Mathf.Lerp(1.0f,0f,r);

			// UIパーツ
			Color col = new Color(1f,1f,1f, alpha );
			Color heal_disable_color = is_heal_disable ? ( HideColor * col):col;

			UIWidget [] widget_all;
			widget_all = m_ResumeMove.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = alpha;
			}
			m_ResumeMove.ShadowBase.alpha = alpha;

			widget_all = m_ResumeCansel.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = alpha;
			}
			m_ResumeCansel.ShadowBase.alpha = alpha;

			widget_all = m_ResumeHeal.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = heal_disable_color.a;
			}
			m_ResumeHeal.ShadowBase.alpha = heal_disable_color.a;


			// 目的地の移動
			widget_all = m_ResumeDestMessage.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget widget in widget_all ){
				widget.alpha = alpha;
			}
		},gameObject,0.25f,0f,(p) =>
			{
				// The object is deactivated only after the fade-out, and only if _is_reset_active
				// is true.
				if( _is_reset_active ){
					this.gameObject.SetActive(false);
				}
			}, null));
	}

	// HPMP回復アイテムチェック
	public IEnumerator ShowHealCheck()
	{
		// 自動回復で使うアイテム (優先順・所持しているもののみ)
		GDDPlayerData.ItemUseInfo[] use_infos = PlayDataManager.PlayerData.UseHealItemAuto( HealItemList() );
		// With no usable items, no window opens.
		if( use_infos == null || use_infos.Length == 0 ){
			yield break;
		}

		// 以降はウインドウなので、配下のコライダを操作したい
		MenuCommonButton [] btn_array = this.GetComponentsInChildren<MenuCommonButton>();
		foreach( MenuCommonButton obj in btn_array )
		{
			// Every menu button is blocked while the yes/no window is open and unblocked again
			// after the item handling.
			obj.GetComponent<Collider>().enabled = false;
		}

		MenuYesNoWindow window = MenuResourceManager.CreateGameObject("YesNoWindow").GetComponent<MenuYesNoWindow>();
		window.ResetParam();
		window.WinText.text = GameDataManager.SystemText.SearchTextString("Menu_Item_touse");
		yield return StartCoroutine( window.ShowWindow() );
		bool result = window.Result;
		// The window is destroyed right after its result is read, so each check creates a new one.
		GameObject.DestroyImmediate( window.gameObject );

		if( result ){
			// サーバーへ送ってからパーティに反映する
			foreach( GDDPlayerData.ItemUseInfo info in use_infos ){
				bool is_ok = false;
				// Only the first key of the use table is read, and one request is sent per item
				// with the full use count for that party member. An empty table leaves is_ok
				// false.
				foreach( int target in info.m_use_table.Keys ){
					yield return StartCoroutine( MenuGameDataUtil.SendItemUseCoroutine( info.m_item_id, info.m_use_num,
						PlayDataManager.PlayerData.PartyStatus[target], (b) => { is_ok = b; } ) );
					break;
				}
				// A failed send stops all remaining items, but items already applied to the party
				// stay applied.
				if( !is_ok ){
					break;
				}
				// After a successful send, UseHealItem is called once per counted use for each
				// party member in the table.
				foreach( KeyValuePair<int, int> use in info.m_use_table ){
					for( int i = 0; i < use.Value; ++i ){
						PlayDataManager.PlayerData.PartyStatus[use.Key].UseHealItem( info.m_item_id );
					}
				}
			}
		}

		foreach( MenuCommonButton obj in btn_array )
		{
			obj.GetComponent<Collider>().enabled = true;
		}
		SetHealButtonEnable();
	}

	// 回復アイテムを持っているかどうか
	private bool CalcHealButtonEnable( uint [] _item_list )
	{
		// With the party already at full HP and MP, the button is off no matter what items are
		// held.
		if( PlayDataManager.PlayerData.IsPartyFullHP() && PlayDataManager.PlayerData.IsPartyFullMP() ){
			// HP,MPともに、主人公パーティ(3人)が満タンならボタンをタッチできなくする
			return false;
		}

		uint has_num = 0;
		for( int i=0; i<_item_list.Length; i++ ){
			// Counts are summed over all listed items, so holding any one of them is enough.
			has_num += PlayDataManager.InventoryStatus.GetItemNum( _item_list[i] );
		}

		if( has_num <= 0 ){
			return false;
		}

		return true;
	}

	void OnMoveResumeClick( GameObject _obj )
	{
		// Resume and cancel both end the menu; only the stored result tells them apart.
		m_result_resume = Result.Resume;

		m_is_finish = true;
	}

	void OnMoveHealClick( GameObject _obj )
	{
		// 回復ウィンドウ
		StartCoroutine( this.ShowHealCheck() );
	}

	void OnMoveResumeCanselClick( GameObject _obj )
	{
		// キャンセルで歩く
		m_result_resume = Result.Cancel;
		m_is_finish = true;
	}

	public void SetHealButtonEnable(){
	}


	/// <summary>
	/// Item ids are returned in the order of the battle heal priority table.
	/// </summary>
	uint[] HealItemList()
	{
		List < uint >ret_item = new List<uint>();
		GDSBtlItemPriority.HealPriorityInfo[] item_list = GameDataManager.BattleItemPriority.HealPriorityInfoArray;
		foreach( GDSBtlItemPriority.HealPriorityInfo info in item_list ){
			ret_item.Add( info.item_id );
		}
		return ret_item.ToArray();
	}
}
