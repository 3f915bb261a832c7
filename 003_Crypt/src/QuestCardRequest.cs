/*
 * Renders one purpose of a quest card and handles its interactions. Setup fills the labels,
 * progress gauge, check mark and an optional multi-purpose button from quest configuration, the
 * active quest status and the inventory, and it requests an icon texture from the merge system.
 * Update steps a private coroutine runner every frame and, once the requested texture is usable,
 * builds the icon sprite; the silhouette swap and the clear animations wait on that sprite. Button
 * callbacks forward the shared PurposeParam to the owning card through SendMessage, using a method
 * name picked during Setup. AnimClear relies on the show type that Setup recorded.
 */
using Common;
using UnityEngine;

public class QuestCardRequest : MonoBehaviour
{
	//=============================================
	//---SerializeField
	//=============================================
	[SerializeField]
	UILabelGradation	m_LabelTarget		= null;

	[SerializeField]
	UILabelGradation	m_LabelEnemyNum		= null;

	[SerializeField]
	UILabelGradation	m_LabelEnemyDenm	= null;

	[SerializeField]
	UILabelGradation	m_LabelItemNum		= null;

	[SerializeField]
	UILabelGradation	m_LabelHintTitle	= null;

	[SerializeField]
	UILabelGradation	m_LabelHintBody		= null;

	[SerializeField]
	UILabelGradation	m_LabelNoSet		= null;

	/// <summary>
	/// Two slots by default; AnimClearHunt fades each non-null entry in turn, waiting for one to
	/// finish before starting the next.
	/// </summary>
	[SerializeField]
	UITextureAlphaAnime[]	m_HuntMark		= new UITextureAlphaAnime[2];

	[SerializeField]
	UISprite			m_SpriteBag			= null;

	[SerializeField]
	UISprite			m_SpriteTargetBack	= null;

	[SerializeField]
	UISprite			m_SpriteGauge		= null;

	[SerializeField]
	Transform			m_SpriteTargetParent= null;

	[SerializeField]
	UISprite			m_SpriteCheck		= null;

	[SerializeField]
	MenuCommonButton	m_BtnMultiPurpose	= null;

	[SerializeField]
	MenuEventReceiver	m_EventReceiver		= null;

	/// <summary>
	/// Tuning values for the hunt mark fade: duration, fade range and starting brightness.
	/// </summary>
	[SerializeField]
	Params				m_params			= null;


	//=============================================
	//---精算クラス
	//=============================================
	public class PurposeParam
	{
		public GDSQuestConfig.PPS_TYPE	pps_type;
		public int				req_idx;
		public uint				item_id		=  0;
		public int				need_num	=  0;
		/// <summary>
		/// Count used for automatic purpose judgement; for TRANSPORT it is forced to 0 when cleared
		/// and 1 when not, rather than a real stock.
		/// </summary>
		public int				stock_num	=  0;
		/// <summary>
		/// True only in the Report view (set in SetMultiPurposeBtn); FinishedItemSet ignores calls
		/// while this is false.
		/// </summary>
		public bool				settable	= false;
		/// <summary>
		/// Method name invoked on the card by OnMultiPurposeButton: "OnItemSetClick" by default, or
		/// "OnRecipeCheckClick" for equipment outside the Report view.
		/// </summary>
		public string			callbackfunc= null;
	}


	//=============================================
	//---privateメンバ
	//=============================================
	private readonly string HintTitleTextIDBase	= "quest_card_info_place_";
	private readonly string EffAppearIcon		= "eo001800";

	/// <summary>
	/// Stays UNKNOWN if Setup returns early, in which case AnimClear matches no case.
	/// </summary>
	private GDSQuestConfig.SHOW_TYPE	m_type		= GDSQuestConfig.SHOW_TYPE.UNKNOWN;
	/// <summary>
	/// Pending icon request; Update consumes it once the texture is usable and resets it to null so
	/// the icon is built only once.
	/// </summary>
	private TexMergeCtx			m_ctx				= null;
	/// <summary>
	/// Null until Update builds the icon; __ChangeSilhoetteIcon polls on this.
	/// </summary>
	private UISprite			m_target_sprite		= null;
	private QuestCard			m_card				= null;
	private PurposeParam		m_pps_param			= new PurposeParam();
	private TextureMergeSystem	m_merge_sys			= null;
	/// <summary>
	/// Advanced only by Update's MoveNext, so coroutines started here progress only while this
	/// component is updating.
	/// </summary>
	private Coroutiner			m_coroutiner		= new Coroutiner();
	/// <summary>
	/// Used only as a marker: while it is zero, SpriteGaugeUpdate does nothing.
	/// </summary>
	private Vector2				m_GaugeSpriteSize	= Vector2.zero;


	//=============================================
	//---publicメンバ
	//=============================================
	public bool IsPlayingClearAnim { get; private set; }
	public GDSQuestConfig.PPS_TYPE PurposeType	{ get { return m_pps_param.pps_type; } }
	public uint PurposeItemID	{ get { return m_pps_param.item_id; } }


	////////////////////////////////////////////////
	//---publicメソッド
	////////////////////////////////////////////////
	/* ===========================================
     *	初期化
	 * ===========================================
	 */
	public void Setup(	GDSQuestConfig.Purpose		_pps,
						GDDQuestStatus.ActiveStatus	_act_st,
						int							_req_idx,
						QuestCard					_card,
						QuestCardUIRoot.ViewType	_view,
						TextureMergeSystem			_merge_sys	)
	{
		// A null purpose returns before anything is stored, so every field keeps its default.
		if ( _pps == null ) return;

		m_card							= _card;
		m_pps_param.req_idx				= _req_idx;
		m_pps_param.pps_type			= _pps.type;
		m_merge_sys						= _merge_sys;

		// Groups purpose types into display types; for UNKNOWN, Setup stops after storing the
		// card, index, type and merge system.
		m_type							= GDSQuestConfig.GetShowType(_pps.type);

		if ( m_type == GDSQuestConfig.SHOW_TYPE.UNKNOWN ) return;

		if ( m_SpriteGauge != null )
		{
			// Recording the gauge scale here switches gauge updates on for the SetNessesaryNum
			// call just below.
			m_GaugeSpriteSize =
					new Vector2(m_SpriteGauge.transform.localScale.x, m_SpriteGauge.transform.localScale.y);
		}

		SetNessesaryNum(_pps, _act_st, _req_idx, _view, m_card.QuestID);

		// QuestTypeTexts is indexed by show type minus one. For HUNT the id gets "_boss" or
		// "_zako" from the monster looked up by param_id; if no monster is found, the base id is
		// used.
		string hint_txt_id = HintTitleTextIDBase + QuestCard.QuestTypeTexts[(int)m_type-1];
		if ( m_type == GDSQuestConfig.SHOW_TYPE.HUNT ){
			GDSCharaConfig.MonsterBase mb = GameDataManager.CharaConfig.SearchMonsterBase(_pps.param_id);
			if ( mb != null )
					hint_txt_id += mb.is_boss ? "_boss" : "_zako";
		}

		m_LabelHintTitle.text = GameDataManager.SystemText.SearchTextString(hint_txt_id);
		m_LabelHintBody.text = string.Empty;

		// このパーパスの説明テキストが入力されていればその文字列を表示
		GDSQuestConfig.QuestBase qb = GameDataManager.QuestConfig.SearchQuestConfig(m_card.QuestID);
		// Quest-specific extra text for this request index takes priority; the generated summary
		// below is used only when that is empty or no quest config exists.
		if ( qb != null )
			m_LabelHintBody.text = qb.GetExtraPurposeText(_req_idx);

		// なければDCスクリプトから生成
		if ( string.IsNullOrEmpty( m_LabelHintBody.text ) ){
			GDSQuestConfig.SetPurposeSummaryText(_pps, m_LabelHintBody, false);
		}

		m_LabelTarget.text = string.Empty;
		switch (m_type)
		{
			case GDSQuestConfig.SHOW_TYPE.OBTAIN:
			case GDSQuestConfig.SHOW_TYPE.PRODUCT:
			case GDSQuestConfig.SHOW_TYPE.TRANSPORT:
				m_pps_param.item_id = _pps.item_id;
				// param_val is truncated to int for the need count.
				m_pps_param.need_num = (int)_pps.param_val;

				GDSItemConfig.BaseInfo ii = GameDataManager.ItemConfig.SearchAll(m_pps_param.item_id);
				// An unknown item leaves the target label empty and requests no icon, but item_id
				// and need_num are already set.
				if ( ii == null ) break;
				m_LabelTarget.text = MenuUtil.GetWindowMenuItemName(ii);

				if ( m_merge_sys != null )
						m_ctx = m_merge_sys.LoadRequestTexture("Menu/Icon/itm"+ii.GetIconID().ToString("D9")+".png");
				break;
			case GDSQuestConfig.SHOW_TYPE.HUNT:
				// Hunt purposes have no item, so item_id is 0 and a fixed icon path is requested.
				m_pps_param.item_id = 0;
				m_pps_param.need_num = (int)_pps.param_val;

				m_LabelTarget.text = _pps.GetTargetName();

				if ( m_merge_sys != null )
						m_ctx = m_merge_sys.LoadRequestTexture("Menu/Icon/itm999900001.png");
				break;
		}

		//////////////////////////
		// 多用途ボタン化
		if ( IsUseMultiPurposeButtton(_pps, _view) )
		{
			// 所持数確認
			uint have_num = PlayDataManager.InventoryStatus.GetItemNum(m_pps_param.item_id);
			// Starts from the owned count; for materials, higher-level variants are added below.
			uint comp_lv_num = have_num;
			GDSItemConfig.CATEGORY category = GDSItemConfig.GetCategory(m_pps_param.item_id);

			if ( category == GDSItemConfig.CATEGORY.MATERIAL )
			{
				// For materials the last digit acts as a level from the current one up to 3. Item
				// 5001 adds the counts of 5002 and 5003, item 5003 adds none, and a last digit of
				// 4 or more makes the loop skip.
				for ( uint i = m_pps_param.item_id%10 + 1; i <= 3; ++i )
				{
					uint add_id = (m_pps_param.item_id)-(m_pps_param.item_id%10)+i;
					comp_lv_num += PlayDataManager.InventoryStatus.GetItemNum(add_id);
				}
			}

			// 必要数を満たしているかどうか
			bool is_comp		= have_num >= m_pps_param.need_num;
			// True only when the exact item falls short but higher levels make up the need.
			// Example: need 5, have 2, levels above hold 4, so comp_lv_num is 6 and this is true.
			bool is_comp_over	= !is_comp && comp_lv_num >= m_pps_param.need_num;

			SetMultiPurposeBtn(_pps.type, _view, category, is_comp, is_comp_over);
		}

		// Appended after the button setup; when the item was unknown the label was empty, so it
		// reads only "×N".
		if ( _pps.param_val > 1 )
				m_LabelTarget.text += "×" + _pps.param_val;

		// 装備品ならこのアイテムで登録されている設計書番号を登録する
		if ( m_pps_param.pps_type == GDSQuestConfig.PPS_TYPE.PRODUCT
		  && m_EventReceiver != null
		  && m_BtnMultiPurpose != null
		  && _view != QuestCardUIRoot.ViewType.Report )
		{
			// For PRODUCT outside the Report view, the click is routed through the menu event
			// manager, with the item's recipe ID as the user parameter for CLICK.
			m_BtnMultiPurpose.IsUseMenuEventManager = true;
			m_EventReceiver.SetUserParam( MenuEventManager.EventType.CLICK, 0 /*CategoryID,RecipeIDState*/,
											(int)GDSItemConfig.GetRecipeID(m_pps_param.item_id));
		}
	}


	// 多目的ボタンを使用するかどうか
	private bool IsUseMultiPurposeButtton(	GDSQuestConfig.Purpose		_pps,
											QuestCardUIRoot.ViewType	_view			)
	{
		// Non-delivery purposes never get the button, and the completed progress view hides it.
		// Otherwise the Report view always shows it; other views show it only for materials or
		// PRODUCT.
		if ( !_pps.IsDeliveryPurppose ) return false;
		if ( _view == QuestCardUIRoot.ViewType.Progress_Complete ) return false;
		// Reads the item_id that Setup assigned just before calling here.
		GDSItemConfig.CATEGORY category = GDSItemConfig.GetCategory(m_pps_param.item_id);

		return ( _view == QuestCardUIRoot.ViewType.Report ||
				category == GDSItemConfig.CATEGORY.MATERIAL || _pps.type == GDSQuestConfig.PPS_TYPE.PRODUCT );
	}


	// 多目的ボタン設定
	private void SetMultiPurposeBtn	(	GDSQuestConfig.PPS_TYPE		_pps_type,
										QuestCardUIRoot.ViewType	_view,
										GDSItemConfig.CATEGORY		_ctgr,
										bool						_is_comp,
										bool						_is_comp_over	)
	{
		// ボタンの有効化
		m_BtnMultiPurpose.gameObject.SetActive(true);

		/////////////////////////
		// ボタン代理タップの設定
		m_BtnMultiPurpose.Object = gameObject;

		// 必要なコンポーネント取得
		MenuCommonButton	btn		= m_BtnMultiPurpose.GetComponent<MenuCommonButton>();
		// The button's first child must carry the UISprite whose name SetButtonName swaps.
		Transform			texpart	= btn.transform.GetChild(0);
		UISprite			spr		= texpart.GetComponent<UISprite>();


		/////////////////////////
		// 各情報設定
		m_pps_param.callbackfunc	= "OnItemSetClick";
		// Item setting is allowed only from the Report view; this also decides the sprite choices
		// below.
		m_pps_param.settable		= ( _view == QuestCardUIRoot.ViewType.Report );

		string	spr_nam;
		bool	is_enable;

		if ( _ctgr == GDSItemConfig.CATEGORY.MATERIAL )
		{
			// Materials get the four-way sprite table; every other category uses the equipment
			// rules.
			is_enable = SetMaterialButton(m_pps_param.settable, _is_comp, _is_comp_over, out spr_nam);
		}
		else
		{
			is_enable = SetEquipButton(m_pps_param.settable, _is_comp, out spr_nam);
		}

		SetButtonName(btn, spr_nam);
	}


	//--- 特訓書の多用途ボタン設定
	private bool SetMaterialButton (    bool	_settable,
                                        bool	_is_comp,
                                        bool	_is_comp_over,
                                    out string	_spr_name   )
	{
        // Not enough even counting higher levels gives "btn_short". In Report: only higher levels
        // suffice gives "btn_set", the exact item suffices gives "btn_set2". Any other case with
        // enough (outside Report) gives "btn_check".
        if ( !_is_comp && !_is_comp_over )
            _spr_name = "btn_short";
        else if ( _settable && !_is_comp )
            _spr_name = "btn_set";
        else if ( _settable && _is_comp  )
            _spr_name = "btn_set2";
        else
            _spr_name = "btn_check";

        return true;
	}

	
	//--- 装備品の多用途ボタン設定
	private bool SetEquipButton(	bool	_settable,
									bool	_is_comp,
									out string	_spr_name	)
	{
		// Outside Report the button opens the recipe, with its callback switched to match. In
		// Report with enough items it shows "btn_set" and the no-set label. When short, the flag
		// is returned false.
		bool is_enable = true;

		if ( !_settable )
		{
			_spr_name = "btn_recipe";
			m_pps_param.callbackfunc = "OnRecipeCheckClick";
		}
		else if ( _is_comp )
		{
			_spr_name = "btn_set";
			m_LabelNoSet.gameObject.SetActive(true);
		}
		else
		{
			_spr_name = "btn_short";
			is_enable = false;
		}

		return is_enable;
	}


	//--- 必要数（必要ターゲット数）の設定
	private void SetNessesaryNum(	GDSQuestConfig.Purpose		_pps,
									GDDQuestStatus.ActiveStatus	_act_st,
									int 						_req_idx,
									QuestCardUIRoot.ViewType	_view,
									uint						_quest_id	)
	{
		// 完了しているかどうか
		bool is_comp = (_view == QuestCardUIRoot.ViewType.Progress_Complete);
		// The completed progress view counts as complete outright; otherwise three sources are
		// ORed together.
		if ( !is_comp )
		{
			// 個別パーパス
			if (_act_st != null)
			{
				// The length check keeps the request index inside pps_clear before querying it.
				if (_act_st.pps_clear.Length > _req_idx)
					is_comp |= _act_st.IsClearCurKeyPurpose(_req_idx);
			}

			// クエスト進行共通パーパス
			GDSQuestConfig.QuestBase qb = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
			if ( qb != null && _act_st != null )
			{
				// The key purpose count comes from the status's current key set index; the request
				// index is compared against it.
				int num = qb.key_pps_num_array[_act_st.key_pps_set_idx];
				if ( num > _req_idx )
						is_comp |= _act_st.IsClearCurKeyPurpose(_req_idx);
			}

			// クエストが報告クリアされていたら
			GDDQuestStatus.BaseStatus qs = PlayDataManager.QuestStatus.GetBaseStatus(_quest_id);
			if ( qs != null )
			{
				// Once the quest is reported cleared, every purpose on the card shows as complete.
				is_comp |= qs.is_cleared;
			}
		}

		// 完了している場合はチェックマークを表示する
		m_SpriteCheck.gameObject.SetActive(is_comp);

		switch ( _pps.type )
		{
			// 入手系パーパス
			case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
			case GDSQuestConfig.PPS_TYPE.OBTAIN:
			{
				// The bag, item count and background are hidden in the completed progress view.
				bool is_visible = (_view != QuestCardUIRoot.ViewType.Progress_Complete);

				m_LabelEnemyNum.gameObject.SetActive(false);
				m_LabelEnemyDenm.gameObject.SetActive(false);

				// 達成した場合は表示をさせない
				m_SpriteBag.gameObject.SetActive( is_visible );
				m_LabelItemNum.gameObject.SetActive( is_visible );
				m_SpriteTargetBack.gameObject.SetActive( is_visible );

				uint item_num = 0;
				if ( _pps.type == GDSQuestConfig.PPS_TYPE.OBTAIN )
				{
					item_num = PlayDataManager.InventoryStatus.GetItemNum(_pps.item_id);
				}
				else if ( _pps.type == GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT )
				{
					// OBTAIN_HUNT takes its count from the status progress counter, not the
					// inventory.
					if ( _act_st != null )
							item_num = _act_st.key_pps_cnt[_req_idx];
				}

                // ゲージ
                SpriteGaugeUpdate(is_comp ? _pps.param_val : item_num, _pps.param_val);
                // ラベル
                SetItemNumInfo((int)item_num);

                // （パーパス自動判定用）現在の所持数
                m_pps_param.stock_num = (int)item_num;
				break;
			}

			// 製作
			case GDSQuestConfig.PPS_TYPE.PRODUCT:
			{
				bool is_visible = (_view != QuestCardUIRoot.ViewType.Progress_Complete);

				m_LabelEnemyNum.gameObject.SetActive(false);
				m_LabelEnemyDenm.gameObject.SetActive(false);

				// 達成した場合は表示をさせない
				m_SpriteBag.gameObject.SetActive( is_visible );
				m_LabelItemNum.gameObject.SetActive( is_visible );
				m_SpriteTargetBack.gameObject.SetActive( is_visible );

                // 製作物の個数
                int product_num = 0;
                // Equipment counts only self-made pieces, and the check mark is reset to show only
                // in the completed progress view, replacing the value set above.
                if (GDSItemConfig.IsEquip(_pps.item_id))
                {
                    product_num = (int)PlayDataManager.InventoryStatus.GetSelfMakeEquipNum(_pps.item_id);
                    // 装備品ならチェックボタン処理
                    m_SpriteCheck.gameObject.SetActive(_view == QuestCardUIRoot.ViewType.Progress_Complete);
                }
                else
                {
                    product_num = (int)PlayDataManager.InventoryStatus.GetItemNum(_pps.item_id);
                }

                // ゲージ
                SpriteGaugeUpdate(is_comp ? _pps.param_val : (uint)product_num, _pps.param_val);
                // ラベル
                SetItemNumInfo(product_num);

                // （パーパス自動判定用）現在の所持数
                m_pps_param.stock_num = product_num;
				break;
			}

			// クエストパーパス
			case GDSQuestConfig.PPS_TYPE.HUNT:
			case GDSQuestConfig.PPS_TYPE.TRANSPORT:
				// Hunt and transport purposes show a numerator/denominator pair instead of the bag
				// and item count.
				m_LabelEnemyNum.gameObject.SetActive(true);
				m_LabelEnemyDenm.gameObject.SetActive(true);

				m_SpriteBag.gameObject.SetActive(false);
				m_LabelItemNum.gameObject.SetActive(false);
				m_SpriteTargetBack.gameObject.SetActive(false);

				// With status data in range, the live counter is shown. Otherwise the numerator
				// falls back to 0, or to the full count when complete.
				if ( _act_st != null && _act_st.key_pps_cnt.Length > _req_idx )
				{
					m_LabelEnemyNum.text = _act_st.key_pps_cnt[_req_idx].ToString();
					if ( _act_st.IsClearCurKeyPurpose(_req_idx) )
					{
						// A cleared numerator takes the denominator's gradient colours.
						m_LabelEnemyNum.TopColor	= m_LabelEnemyDenm.TopColor;
						m_LabelEnemyNum.BottomColor	= m_LabelEnemyDenm.BottomColor;
					}
					// ゲージ
					SpriteGaugeUpdate(is_comp ? _pps.param_val : _act_st.key_pps_cnt[_req_idx], _pps.param_val);

					// NOTE:【輸送パーパスの場合】
					// 達成状態に合わせてゲージを1/1または0/1で表示し、
					// 自動判定用の所持数も自分で設定する
					if (_pps.type == GDSQuestConfig.PPS_TYPE.TRANSPORT)
					{
						// 条件を満たしている場合
						if (_act_st.IsClearCurKeyPurpose(_req_idx))
						{
							// Replaces the gauge drawn just above, so transport always shows a
							// full or empty bar.
							SpriteGaugeUpdate(1, 1);	// 表示をMAXで
							m_pps_param.stock_num = 0;	// パーパス自動判定の論理和が強制クリアになるよう0
						}
						// 条件を満たしていない場合
						else
						{
							SpriteGaugeUpdate(0, 1);	// 表示を0/1で
							m_pps_param.stock_num = 1;	// パーパス自動判定の論理和が強制未クリアになるよう1
						}
					}
				}
				else
				{
					if ( !is_comp )
					{
						m_LabelEnemyNum.text = "0";
						SpriteGaugeUpdate(0, _pps.param_val);
					}
					else
					{
						m_LabelEnemyNum.text = _pps.param_val.ToString();
						SpriteGaugeUpdate(_pps.param_val, _pps.param_val);
					}
				}

				m_LabelEnemyDenm.text = "/" + _pps.param_val.ToString();
				break;
		}
	}


	// 数値系情報設定
	private void SetItemNumInfo(int _num)
	{
		m_LabelItemNum.text = _num.ToString();
		int ct = MenuCommonNumber.GetDigitLength(_num);

		// 3桁以上だったらうまくいかないのでカスタマイズで対応
		if ( 3 <= ct )
		{
			// At three or more digits the bag anchors its right edge at the label's left (label x
			// minus label width), and the background widens to label width + bag scale x + 12.
			// Example: width 30 and bag scale 20 give 62.
			float center = MenuUtil.CalcLabelSize(m_LabelItemNum).x;

			m_SpriteBag.pivot = UIWidget.Pivot.TopRight;
			Vector3 l_pos = m_SpriteBag.transform.localPosition;
			l_pos.x = m_LabelItemNum.transform.localPosition.x-center;
			m_SpriteBag.transform.localPosition = l_pos;

			Vector3 l_scl = m_SpriteTargetBack.transform.localScale;
			l_scl.x = center+m_SpriteBag.transform.localScale.x+12;
			m_SpriteTargetBack.transform.localScale = l_scl;
		}
	}


	// ゲージ（Max値が設定されているもの）
	private void SpriteGaugeUpdate(uint _val, uint _max)
	{
		if (	m_SpriteGauge == null
		  ||	m_GaugeSpriteSize == Vector2.zero	) return;

		// Ratio clamped to [0,1], with a zero max giving 0. Example: 3 of 5 gives 0.6; 7 of 5
		// gives 1. A zero rate hides the gauge instead of drawing an empty bar.
		float rate = (_max != 0) ? (((float)_val)/_max) : 0;
		rate = Common.Math.Limit(rate, 0f, 1f);

		if (rate != 0)
		{
			m_SpriteGauge.gameObject.SetActive(true);
			m_SpriteGauge.fillAmount = rate;
		}
		else
		{
			// ゲージを非表示に
			m_SpriteGauge.gameObject.SetActive(false);
		}
	}


	//--- コールバック
	public void FinishedItemSet()
	{
		// 持ち設定できないタイミングで飛んで来たら引っ掛ける
		if ( !m_pps_param.settable ) return;

		// ボタンのスプライト切り替え、チェック表示
		MenuCommonButton btn = m_BtnMultiPurpose.GetComponent<MenuCommonButton>();
		// Shows the "set" state: sprite "btn_set2", the no-set label hidden and the check mark on.
		SetButtonName( btn, "btn_set2" );
		m_LabelNoSet.gameObject.SetActive(false);
		m_SpriteCheck.gameObject.SetActive(true);
	}


	//--- ボタン使用のスプライト切り替え
	private void SetButtonName(MenuCommonButton _img_btn, string _name)
	{
		if ( _img_btn != null )
		{
			Transform texpart	= _img_btn.transform.GetChild(0);
			UISprite spr		= texpart.GetComponent<UISprite>();
			
			// A null button is ignored; otherwise the sprite on its first child is renamed.
			spr.spriteName		= _name;
		}
	}


	//--- シルエットのテクスチャを、本来の色付けされたテクスチャと切り替える
	public void ChangeSilhoetteIcon()
	{
		// Queued on the private runner, so it starts moving on the next Update.
		m_coroutiner.Start(__ChangeSilhoetteIcon());
	}


	private System.Collections.IEnumerator __ChangeSilhoetteIcon()
	{
		// Waits for Update to build the icon from the requested texture.
		while ( m_target_sprite == null )
		{
			yield return null;
		}

		// 黒塗りのシルエットを複製して裏に置く
		UISprite shadow = GameObject.Instantiate(m_target_sprite) as UISprite;
		if ( shadow != null )
		{
			shadow.transform.parent = m_target_sprite.transform.parent;
			Common.Utility.CopyTransform(m_target_sprite.transform, shadow.transform);
			shadow.depth = m_target_sprite.depth;
			shadow.color = new Color(0, 0, 0);
			m_target_sprite.depth += 1;
		}

		m_target_sprite.gameObject.SetActive(false);
	}


	//============================
	//---演出
	//============================
	//--- 演出のキック
	public void AnimClear(bool _is_last_req)
	{
		// Set before dispatch; each animation coroutine clears it when it ends.
		IsPlayingClearAnim = true;

		switch (m_type)
		{
			case GDSQuestConfig.SHOW_TYPE.OBTAIN:
				m_coroutiner.Start(AnimClearObtain(_is_last_req));
				break;
			case GDSQuestConfig.SHOW_TYPE.HUNT:
				m_coroutiner.Start(AnimClearHunt());
				break;
			case GDSQuestConfig.SHOW_TYPE.PRODUCT:
				m_coroutiner.Start(AnimClearProduct());
				break;
			case GDSQuestConfig.SHOW_TYPE.TRANSPORT:
				m_coroutiner.Start(AnimClaarTransport());
				break;
		}
	}


	// 対象アニメ
	private System.Collections.IEnumerator AnimClearHunt()
	{
		foreach (UITextureAlphaAnime tex in m_HuntMark)
		{
			if ( tex == null ) continue;

			tex.gameObject.SetActive(true);
			tex.FadeRange = m_params.RangeHuntMarkFade;
			tex.AnimAlpha(m_params.SecHuntMarkDraw);

			TweenColor twn_clr = TweenColor.Begin(tex.gameObject, m_params.SecHuntMarkDraw, Color.white);
			twn_clr.from = new Color(m_params.BrightHuntMark, m_params.BrightHuntMark, m_params.BrightHuntMark);

			// スキップ処理
			bool is_skiped = false;

			while (tex.IsUpdate)
			{
				// Skipping shortens the remaining tween and alpha durations to a quarter, at most
				// once per mark.
				if ( !is_skiped && GameManager.IsSkippingControl() )
				{
					twn_clr.duration *= 0.25f;
					tex.Duration *= 0.25f;
					is_skiped = true;
				}

				yield return null;
			}
		}

		IsPlayingClearAnim = false;
	}


	// 入手アニメ
	private System.Collections.IEnumerator AnimClearObtain(bool _is_last_req)
	{
		// 演出対象が存在しない場合はスルー
		if ( m_target_sprite == null || m_target_sprite.gameObject.activeSelf /* 装備品の場合activeを切る必要が無いので */)
		{
			// Runs only when the icon exists and is inactive, i.e. after the silhouette swap hid
			// it; otherwise the flag is cleared and nothing plays.
			IsPlayingClearAnim = false;
			yield break;
		}

		// エフェクト読み込み待ち
		while ( !EffectManager.IsLoadedResource(QuestCard.RES_EFF_APP_ICON) )
		{
			// Polls until the effect resource is loaded.
			yield return null;
		}

		// 画像更新開始
		m_target_sprite.gameObject.SetActive(true);

		// 中央を基軸に、拡大させる
		m_target_sprite.pivot = UIWidget.Pivot.Center;
		m_target_sprite.transform.localPosition = new Vector3(0.5f, -0.5f, 0);
		MenuCommonAnimation anm = m_target_sprite.gameObject.AddComponent<MenuCommonAnimation>();
		if ( anm != null )
		{
			// スキップ処理
			bool is_skiped = false;

			// A single ExpandInOver entry is played.
			anm.PlayList = new MenuCommonAnimation.AnimationType[1];
			anm.PlayList[0] = MenuCommonAnimation.AnimationType.ExpandInOver;
			anm.PlayListIndex = 0;
			anm.RefreshTween();
			
			while ( anm.IsRunning ){

				if ( !is_skiped && GameManager.IsSkippingControl() )
				{
					// On skip, every iTween on the icon runs at a quarter of its time, applied
					// once.
					iTween[] itweenes = anm.gameObject.GetComponents<iTween>();
					foreach( iTween itween in itweenes )
						itween.time *= 0.25f;

					is_skiped = true;
				}


				yield return null;
			}
		}

		// エフェクトを再生
		GameObject eff_res = EffectManager.GetResource(EffAppearIcon);
		if ( eff_res != null )
		{
			GameObject eff_go = GameObject.Instantiate(eff_res) as GameObject;
			eff_go.transform.parent = m_target_sprite.transform.parent;
			Vector3 position = m_target_sprite.transform.localPosition;
			// The effect keeps the icon's x and y but uses z -10 and a z scale of 1.
			position.z = -10;
			Vector3 scale = eff_go.transform.localScale;
			scale.z = 1;

			eff_go.transform.localPosition = position;
			eff_go.transform.localScale = scale;

			// Deletion is requested without requiring a receiver, and the effect's layers are
			// matched to the icon's.
			eff_go.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
			Common.Utility.ChangeLayerInChildren(eff_go, m_target_sprite.gameObject.layer);
		}


		IsPlayingClearAnim = false;
	}


	// 製作アニメ
	private System.Collections.IEnumerator AnimClearProduct()
	{
		// Product clears share the obtain animation.
		return AnimClearObtain(true);
	}


	// 輸送アニメ
	private System.Collections.IEnumerator AnimClaarTransport()
	{
		// Transport has no animation, so the flag clears at once.
		IsPlayingClearAnim = false;
		yield break;
	}


	//============================
	//---コールバック
	//============================
	private void OnButtonClickIcon(GameObject _go)
	{
		if ( m_card == null || m_pps_param == null ) return;

		SoundManager.Play(SND_TYP.SE, MenuUtil.SOUND_ID_OK);

		// The payload is sent without requiring a receiver, so a card without OnItemIconClick
		// ignores it.
		m_card.SendMessage("OnItemIconClick", m_pps_param, SendMessageOptions.DontRequireReceiver);
	}


	// コールバック
	private void OnMultiPurposeButton(GameObject _go)
	{
		if ( m_card == null || m_pps_param == null ) return;

		SoundManager.Play(SND_TYP.SE, MenuUtil.SOUND_ID_OK);
		// The method name is the one chosen in SetMultiPurposeBtn or SetEquipButton during Setup.
		m_card.SendMessage(m_pps_param.callbackfunc, m_pps_param, SendMessageOptions.DontRequireReceiver);
	}


	////////////////////////////////////////////////
	//---privateメソッド
	////////////////////////////////////////////////
	void Update()
	{
		// Stepping the coroutines first means a waiting coroutine sees a new icon one frame later.
		m_coroutiner.MoveNext();

		if (m_ctx != null && m_ctx.status == TextureMergeSystem.Status.Usable && m_merge_sys != null)
		{
			// The icon is created under the target parent with a top-left pivot, zero position and
			// unit scale. m_ctx is cleared even if creation returns null, so no retry happens.
			m_target_sprite = m_merge_sys.CreateRequestNGUIObject(	m_ctx, "ItemIcon", m_SpriteTargetParent.gameObject,
																	Vector3.zero, null, false			);
			if ( m_target_sprite != null )
			{
				m_target_sprite.pivot = UIWidget.Pivot.TopLeft;
				m_target_sprite.transform.localPosition = Vector3.zero;
				m_target_sprite.transform.localScale = Vector3.one;
			}
			m_ctx = null;
		}
	}


	//============================
	//---シリアライズ情報
	//============================
	[System.Serializable]
	class Params
	{
		public float SecHuntMarkDraw	= 0.1f;
		public float RangeHuntMarkFade	= 0.2f;
		public float BrightHuntMark		= 0.3f;
		/// <summary>
		/// Not read anywhere in this file.
		/// </summary>
		public float SecScallingIcon	= 0.3f;
	}
}
