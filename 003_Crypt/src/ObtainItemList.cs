/*
 * Records which of a preset list of item IDs the player obtains and shows them on three NGUI
 * views: a target list, an "obtained" telop and a result list. SetupItemID must run first.
 * SetObtainedItemID then adds counts into the ItemSet struct. BuildTargetItem or BuildResultItem
 * clones a template row for each item and fills in its name and progress labels. The Show and Hide
 * methods switch which parent objects are active, play slide, fade or common animations on the
 * panel, and keep m_state up to date. ShowResultItem does nothing until BuildResultItem has found
 * at least one obtained item.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 入手したアイテム一覧を表示
/// </summary>
public class ObtainItemList : MonoBehaviour {

	/// <summary>
	/// Fade durations are used by both the slide tweens and GetAnimationTime.
	/// </summary>
	private static readonly float FADE_IN_SEC				= 0.3f;
	private static readonly float FADE_OUT_SEC				= 0.3f;
	private static readonly string OBJ_NAME_ITEM_SET		= "ItemName";
	private static readonly string OBJ_NAME_ITEM_NUM		= "ItemNameFooter";
	private static readonly string OBJ_NAME_ITEM_BG			= "NameBg1";
	/// <summary>
	/// Limits only the number of target rows; the result list is not capped.
	/// </summary>
	private static readonly int NUM_TARGET_ITEM_NAME_MAX	= 6;
	/// <summary>
	/// Row i is moved down by i times this value, so the third row (i = 2) sits 90 units below the
	/// template.
	/// </summary>
	private static readonly float SCALE_ITEM_NAME_VERT_SPACE= 45f;
	/// <summary>
	/// Padding added to each side of the name background, so the width grows by 30 in total.
	/// </summary>
	private static readonly float SCALE_ITEM_NAME_BG_BRANK	= 15f;
	/// <summary>
	/// Views slide in from x = -70 to 0 and slide out from 0 to +70.
	/// </summary>
	private static readonly Vector3 DISTANCE_SLIDE			= new Vector3( 70,0,0);

	/// <summary>
	/// Only ChangeState sets the state, and IsShowing reads it.
	/// </summary>
	public enum State {
		Idle = 0,
		ShowTargetItem,
		ShowObtainTelop,
		ShowResultItem,
	}

	/// <summary>
	/// The enum value is used as the telop parent's local Y, so Picking puts the telop at y = 80.
	/// </summary>
	public enum TelopPosYType {
		Normal = 0,
		Picking = 80,
	}

	[System.Serializable]
	public class Objects {
		public UIPanel	Panel;
		public GameObject	ObjBeginParent;
		public GameObject	ObjBeginItemNameSet;
		public GameObject	ObjGettingParent;
		public GameObject	ObjEndParent;
		public GameObject	ObjEndItemNameSet;
	}
	[SerializeField]
	private Objects m_Objects;

	private State m_state = State.Idle;
	/// <summary>
	/// Rows built for each list; element 0 is the template object itself and not a clone.
	/// </summary>
	private GameObject[] m_obj_target_item_ary = null;
	private GameObject[] m_obj_result_item_ary = null;

	// 入手したアイテム情報
	private struct ItemSet{

		public class ItemInfo{
			public uint id;
			public uint num;
		}

		private uint[]	item_id_array;
		/// <summary>
		/// Runs parallel to item_id_array, so index i holds the count for item_id_array[i].
		/// </summary>
		private uint[]	get_obtain_num_array;	// 取得数Num

		public bool IsSetupped					{ get { return this.item_id_array != null && this.item_id_array.Length > 0; } }
		public int ItemNum						{ get { return (this.item_id_array != null) ? this.item_id_array.Length : 0; } }

		public void Setup( uint[] _item_id_array )
		{
			// Null or empty input leaves the earlier arrays as they were. A valid call replaces
			// both arrays and drops any counts already gathered.
			if( _item_id_array == null ||_item_id_array.Length <= 0 ) return;

			int size = _item_id_array.Length;
			this.item_id_array = new uint[ size ];
			this.get_obtain_num_array = new uint[size];
			// Counts start at zero because only the IDs are copied into the new arrays.
			System.Array.Copy( _item_id_array, this.item_id_array, size );
		}

		// アイテム数をリセット.クエストアイテム以外
		public void ReSetObtainedItemNum()
		{
			for( int i = 0, max = this.ItemNum ; i < max ; i ++ ){
				// Quest-category items keep their counts through a reset.
				if( GDSItemConfig.GetCategory( this.GetItemID(i) ) == GDSItemConfig.CATEGORY.QUEST ) continue;	// クエストアイテム
				this.SetItemNum( i, 0 );
			}
		}

		// 取得したアイテムのIDを設定する
		public bool SetObtainedItemID( uint _item_id, uint _num )
		{
			if( this.IsSetupped == false ) return false;

			bool is_set = false;

			// The loop does not stop at the first match, so an ID listed twice gets _num added to
			// each slot. It returns false when the ID is not in the list.
			for( int i = 0, max = this.ItemNum ; i < max ; i ++ ){

				if( this.GetItemID(i) == _item_id ){	// 表示元のアイテムを見つけた
					this.AddItemNum( i, _num );
					is_set = true;
				}
			}
			return is_set;
		}

		// 取得したアイテム数を足す
		private void AddItemNum( int _idx, uint _num )
		{
			// Indices at or past ItemNum are ignored.
			if( this.IsSetupped == false || _idx >= this.ItemNum ) return;
			this.get_obtain_num_array[ _idx ] += _num;
		}

		// 取得したアイテム数を設定する
		public void SetItemNum( int _idx, uint _num )
		{
			if( this.IsSetupped == false || _idx >= this.ItemNum ) return;
			this.get_obtain_num_array[ _idx ] = _num;
		}

		// 表示用のアイテムID取得
		public uint GetItemID( int _idx )
		{
			// Returns 0 when the set is not set up or the index is out of range.
			if( this.IsSetupped == false || _idx >= this.ItemNum ) return 0;
			return this.item_id_array[ _idx ];
		}

		// 表示用のアイテム情報一覧を取得
		public ItemInfo[] GetItemInfoArray( bool _is_obtained_only = false )
		{
			// Each ItemInfo is a new object, so changing it does not change the stored counts.
			List<ItemInfo> list = new List<ItemInfo>();

			for( int i = 0 ; i < this.ItemNum ; i ++ ){
				ItemInfo info = new ItemInfo();
				info.id = this.item_id_array[i];
				info.num = this.get_obtain_num_array[i];

				// 獲得したアイテムのみならResultに取得数0のは追加しない
				if( _is_obtained_only == false || info.num > 0 ){
					list.Add( info );
				}
			}
			return list.ToArray();
		}

		// 取得したアイテムフラグ取得
		private bool GetObtainFlag( int _idx )
		{
			if( this.IsSetupped == false || _idx >= this.ItemNum ) return false;
			return this.get_obtain_num_array[ _idx ] != 0;
		}

		// 入手したアイテムのID配列取得
		public uint[] GetObtainedtItemIDArray()
		{
			// Returns null when not set up, and an empty array when set up but nothing has been
			// obtained.
			if( this.IsSetupped == false ) return null;
			List<uint> item_list = new List<uint>();

			for( int i = 0 ; i < this.ItemNum ; i ++ ){
				if( this.GetObtainFlag(i) == true ){
					item_list.Add( this.GetItemID(i) );
				}
			}
			return item_list.ToArray();
		}
	}
	/// <summary>
	/// ItemSet is a struct held in this field, so calls through m_item_info change the field
	/// itself.
	/// </summary>
	private ItemSet m_item_info = new ItemSet();

	public bool IsSetupped					{ get { return this.m_item_info.IsSetupped; } }
	/// <summary>
	/// True in every state except Idle.
	/// </summary>
	public bool IsShowing					{ get { return this.m_state == State.ShowTargetItem || this.m_state == State.ShowObtainTelop || this.m_state == State.ShowResultItem; } }
	/// <summary>
	/// Only BuildResultItem sets this, and only ever to true.
	/// </summary>
	public bool IsBuiltResult				{ get; private set; }
	/// <summary>
	/// Used by BuildItemNameSet for OBTAIN items to choose whether the inventory count is added to
	/// or assigned.
	/// </summary>
	public bool IsCountInventory			{ get; set; }


	/*---------------------------------------------------------------------------------------*/
	// public メソッド群
	/*---------------------------------------------------------------------------------------*/
	/// <summary>
	/// 初期化
	/// </summary>
	private void Awake()
	{
		// All three views are hidden and the panel made transparent until a Show call.
		this.SetActiveObjects( false,  this.m_Objects.ObjBeginParent, this.m_Objects.ObjGettingParent, this.m_Objects.ObjEndParent );
		this.SetPanelAlpha( 0f );
	}

	// アイテムIDを設定
	public void SetupItemID( uint[] _item_id_array )
	{
		this.m_item_info.Setup( _item_id_array );
	}

	// 取得したアイテムのIDを設定する
	public bool SetObtainedItemID( uint _item_id, uint _num = 1 )
	{
		return this.m_item_info.SetObtainedItemID( _item_id, _num );
	}

	// 終了時取得アイテム数をリセット(クエストアイテム以外)
	public void ReSetObtainedItemNum()
	{
		this.m_item_info.ReSetObtainedItemNum();
	}


	/*---------------------------------------------------------------------------------------*/
	// target 取得対象のアイテムを表示する

	// 取得対象のアイテムを作成
	public void BuildTargetItem()
	{
		// Returns early when there is no target template or no item set up.
		if( (this.m_Objects.ObjBeginItemNameSet == null) || (this.m_item_info.IsSetupped == false) )return;

		// 対象アイテム一覧
		ItemSet.ItemInfo[] info_arr = this.m_item_info.GetItemInfoArray();

		// 最大MAX以降は制限
		int max = Mathf.Min( this.m_item_info.ItemNum, ObtainItemList.NUM_TARGET_ITEM_NAME_MAX );

		// info_arr is unfiltered, so it has ItemNum entries; with 8 items, only the first 6 are
		// copied into rows.
		if( info_arr != null && info_arr.Length > 0 ){

			ItemSet.ItemInfo[] copy_info_arr = new ItemSet.ItemInfo[max];
			System.Array.Copy( info_arr, copy_info_arr, max );

			// 取得対象のアイテム一覧
			this.BuildItemNameSet( this.m_Objects.ObjBeginItemNameSet, copy_info_arr, true, ref this.m_obj_target_item_ary );
		}
	}

	/*---------------------------------------------------------------------------------------*/
	// result 取得したことのあるアイテムを表示する

	// 結果アイテムを作成
	public void BuildResultItem()
	{
		// Returns early when no item has been set up.
		if( (this.m_Objects.ObjBeginItemNameSet == null) || (this.m_item_info.IsSetupped == false) )return;

		// 対象アイテム一覧
		ItemSet.ItemInfo[] info_arr = this.m_item_info.GetItemInfoArray( true );

		// 取得対象のアイテム一覧
		this.BuildItemNameSet( this.m_Objects.ObjEndItemNameSet, info_arr, false, ref this.m_obj_result_item_ary );


		// IsBuiltResult becomes true only when an entry has a nonzero ID and a count above 0.
		if( info_arr != null && info_arr.Length > 0 ){

			foreach( ItemSet.ItemInfo info in info_arr ){
				if( info == null ) continue;

				if( info.id != 0 && info.num > 0 ){
					// 取得数が0以上
					this.IsBuiltResult = true;
				}
			}
		}
	}


	/// <summary>
	/// アイテム一覧オブジェクトを作成
	/// </summary>
	private void BuildItemNameSet( GameObject _res_item_name_set, ItemSet.ItemInfo[] _item_info_array, bool _is_resize_bg, ref GameObject[] _obj_array )
	{
		// On missing input the caller's array is left unchanged.
		if( _res_item_name_set == null || _item_info_array == null || _item_info_array.Length <= 0 ) return;

		int obj_num = _item_info_array.Length;
		// A new array is made on each call and replaces the caller's reference.
		_obj_array = new GameObject[obj_num];

		// 先頭には追加のアイテム名を持つリソースをコピー
		_obj_array[0] = _res_item_name_set;

		// 複製作業
		for( int i = 1 ; i < obj_num ; i ++ ){
			// Clones are parented under the template's parent. A failed clone leaves a null slot,
			// which the second loop skips.
			GameObject obj_copy = Instantiate( _res_item_name_set ) as GameObject;
			if( obj_copy == null ) continue;

			// 親子付け＆初期化
			Common.Utility.ResetTransform( obj_copy.transform, _res_item_name_set.transform.parent );

			_obj_array[i] = obj_copy;
		}

		for( int i = 0 ; i < obj_num ; i ++ ){
			GameObject obj = _obj_array[i];
			if( obj == null ) continue;
			obj.gameObject.SetActive( true );

			// 項目の座標をずらす
			obj.transform.localPosition += i * ObtainItemList.SCALE_ITEM_NAME_VERT_SPACE * Vector3.down;

			// アイテム名表示
			Transform tfrm_item_name = obj.transform.FindChild( OBJ_NAME_ITEM_SET );
			UILabel label_item_name = ( tfrm_item_name != null ) ? tfrm_item_name.GetComponent<UILabel>() : null;
			if( label_item_name != null ){
				GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll( _item_info_array[i].id );
				// Unknown IDs show an empty name.
				label_item_name.text = ( info != null ) ? info.GetName() : string.Empty;

				// リサイズ
				if( _is_resize_bg == true ){
					Transform tfrm_bg = obj.transform.FindChild( OBJ_NAME_ITEM_BG );
					if( tfrm_bg != null ){
						UISprite sp_bg = tfrm_bg.GetComponent<UISprite>();
						if( sp_bg != null ){
							// アイテム名文字数から横サイズ計算
							float width = label_item_name.transform.localScale.x * label_item_name.relativeSize.x;
							width += 2f * ObtainItemList.SCALE_ITEM_NAME_BG_BRANK;

							// 横幅を変更
							Vector3 scl = sp_bg.transform.localScale;
							scl.x = width;
							sp_bg.transform.localScale = scl;
						}
					}
				}
			}

			uint item_id = _item_info_array[i].id;
			uint hasnum = 0;
			uint hasMaxNum = 0;
			// 取得文言表示
			Transform tfrm_item_num = obj.transform.FindChild( OBJ_NAME_ITEM_NUM );
			UILabelGradation label_item_num = ( tfrm_item_num != null ) ? tfrm_item_num.GetComponent<UILabelGradation>() : null;

			if( label_item_num != null ){
				// Normal items match OBTAIN quests, while quest-category items match OBTAIN_HUNT.
				GDSQuestConfig.TYPE search_type = GDSQuestConfig.TYPE.OBTAIN;

				if( GDSItemConfig.GetCategory( item_id ) == GDSItemConfig.CATEGORY.QUEST ){

					search_type = GDSQuestConfig.TYPE.OBTAIN_HUNT;
				}

				// アクティブクエストに含まれるquest中にidのあるものの数(ハンティングは現在ハンティング数も含む)
				foreach( GDDQuestStatus.ActiveStatus so_status in PlayDataManager.QuestStatus.ActiveStatusList ){

					// Only active quests whose type matches search_type add to the counts.
					if( so_status == null || so_status.Quest.type != search_type ) continue;

					GDSQuestConfig.QuestBase config = so_status.Quest;
					int max = config.GetKeyPurposeNum( so_status.key_pps_set_idx );
					for( int j = 0; j < max; j++ ){
						GDSQuestConfig.Purpose purpose = config.GetKeyPurpose( so_status.key_pps_set_idx, j );
						if( purpose == null || purpose.item_id != item_id ) continue;
						GDSQuestConfig.PurposeProgress[] progresses = GameDataManager.QuestConfig.SearchPurposeProgress( search_type, purpose, false, true );					
						if( progresses == null ) continue;
						foreach( GDSQuestConfig.PurposeProgress progress in progresses ){
							
							if( progress == null ) continue;

							// The target total sums TargetNum over every matching progress entry
							// across all purposes and quests. Hunt items also sum ProgressNum as
							// the owned count.
							hasMaxNum += progress.TargetNum;
							if( search_type == GDSQuestConfig.TYPE.OBTAIN_HUNT ){
								hasnum += progress.ProgressNum;
							}
						}
					}
				}

				// For OBTAIN items the owned count comes from the inventory; for example, 3 in
				// stock against targets of 5 and 5 shows "3/10".
				if( search_type == GDSQuestConfig.TYPE.OBTAIN ){
					if( this.IsCountInventory ){
						hasnum += PlayDataManager.InventoryStatus.GetItemNum( item_id );
					} else {
						hasnum = PlayDataManager.InventoryStatus.GetItemNum( item_id );
					}
				}

				// The label reads owned/target, followed by a colour tag and the system footer
				// text.
				label_item_num.text = hasnum.ToString() + "/" + hasMaxNum.ToString() + "[FFFB00] " + GameDataManager.SystemText.SearchTextString( "quest_item_after_get_footer" );
			}
		}
	}


	/*---------------------------------------------------------------------------------------*/
	/// <summary>
	/// target 表示
	/// </summary>
	public void ShowTargetItem( float _show_time = 0f )
	{
		// アクティブ設定
		this.SetActiveObjects( true, this.m_Objects.ObjBeginParent );
		// Only the target view stays active.
		this.SetActiveObjects( false, this.m_Objects.ObjGettingParent, this.m_Objects.ObjEndParent );

		// スライドアニメ
		this.PlaySlideAnime( -DISTANCE_SLIDE, Vector3.zero, UITweener.Method.EaseIn, 0f, 1f, ObtainItemList.FADE_IN_SEC, () => {
			if( _show_time > 0f ){
				this.HideTargetItem( _show_time );
			}
		}, 0 );


		// ステータス変更
		this.ChangeState( State.ShowTargetItem );
	}

	/// <summary>
	/// target 非表示
	/// </summary>
	public void HideTargetItem( float _delay = 0f )
	{
		// スライドアニメ
		this.PlaySlideAnime( Vector3.zero, DISTANCE_SLIDE, UITweener.Method.EaseOut, 1f, 0f, ObtainItemList.FADE_OUT_SEC, () => {

			// ステータス変更
			this.ChangeState( State.Idle );
		}, _delay );
	}

	/*---------------------------------------------------------------------------------------*/
	/// <summary>
	/// telop 表示
	/// </summary>
	public void ShowObtainTelop( float _show_time = 0f, float _delay = 0f )
	{
		// Alpha is set to 1 directly because the telop is driven by MenuCommonAnimation and not by
		// the slide tween that fades the panel.
		System.Action action = ()=>{
			this.SetPanelAlpha( 1f );

			// アクティブ設定
			this.SetActiveObjects( true, this.m_Objects.ObjGettingParent );
			this.SetActiveObjects( false, this.m_Objects.ObjBeginParent, this.m_Objects.ObjEndParent );

			// アニメ
			this.PlayCommonAnime( this.m_Objects.ObjGettingParent, MenuCommonAnimation.AnimationType.Telop01, () => {

				// 表示時間の指定がある場合は置いてあげる
				if( _show_time > 0f ){
					this.HideObtainTelop( 1.0f );		// 取得テロップのフェードアウトスピードは共通の0.3fを使うと早すぎるので1.0f決め撃ち
				}

			}, 0f );
		};


		if( _delay > 0f ){
			// A local copy is reduced by the frame's deltaTime on each check, and the action runs
			// once it reaches 0 or below.
			float tmp_delay = _delay;

			this.StartCoroutine(
				Common.Enumerator.WaitExecute(
					()=> { tmp_delay -= Time.deltaTime; return tmp_delay <= 0f; },
					action
				)
			);
		}else{
			action();
		}

		// ステータス変更
		this.ChangeState( State.ShowObtainTelop );
	}

	/// <summary>
	/// telop 非表示
	/// </summary>
	public void HideObtainTelop( float _delay = 0f )
	{
		// アニメ
		this.PlayCommonAnime( this.m_Objects.ObjGettingParent, MenuCommonAnimation.AnimationType.FadeOutFast, () => {

			// ステータス変更
			this.ChangeState( State.Idle );

		}, _delay );
	}


	/// <summary>
	/// telop 表示位置タイプ変更
	/// </summary>
	public void SetTelopPosType( TelopPosYType _pos_type )
	{
		if( this.m_Objects.ObjGettingParent == null ){
			return;
		}
		// X and Z are reset to 0; only Y comes from the enum.
		this.m_Objects.ObjGettingParent.transform.localPosition = new Vector3( 0f, (float)_pos_type, 0f );
	}


	/*---------------------------------------------------------------------------------------*/
	/// <summary>
	/// result 表示
	/// </summary>
	public void ShowResultItem( float _show_time = 0f )
	{
		// Needs BuildResultItem to have found at least one obtained entry first.
		if( this.m_Objects.ObjBeginParent == null || this.IsBuiltResult == false ) return;

		// アクティブ設定
		this.SetActiveObjects( true, this.m_Objects.ObjEndParent );
		this.SetActiveObjects( false, this.m_Objects.ObjBeginParent, this.m_Objects.ObjGettingParent );

		// スライドアニメ
		this.PlaySlideAnime( -DISTANCE_SLIDE, Vector3.zero, UITweener.Method.EaseIn, 0f, 1f, ObtainItemList.FADE_IN_SEC, () => {
			if( _show_time > 0f ){
				// The result view is closed through HideTargetItem, which plays the same slide-out
				// as HideResultItem.
				this.HideTargetItem( _show_time );
			}
		}, 0 );

		// ステータス変更
		this.ChangeState( State.ShowResultItem );
	}

	/// <summary>
	/// result 非表示
	/// </summary>
	public void HideResultItem( float _delay = 0f )
	{
		// スライドアニメ
		this.PlaySlideAnime( Vector3.zero, DISTANCE_SLIDE, UITweener.Method.EaseOut, 1f, 0f, ObtainItemList.FADE_OUT_SEC, () => {

			// ステータス変更
			this.ChangeState( State.Idle );
		}, _delay );
	}


	/*---------------------------------------------------------------------------------------*/

	// トゥイーンの演出時間取得
	public float GetAnimationTime( float _show_time )
	{
		// For example, a show time of 2 s gives 2 + 0.3 + 0.3 = 2.6 s.
		return _show_time + FADE_IN_SEC + FADE_OUT_SEC;
	}


	/*---------------------------------------------------------------------------------------*/
	/// <summary>
	/// ステート変更
	/// </summary>
	private void ChangeState( State _state )
	{
		this.m_state = _state;
	}

	/// <summary>
	/// パネル透明度設定
	/// </summary>
	private void SetPanelAlpha( float _alpha )
	{
		if( this.m_Objects.Panel != null ){
			this.m_Objects.Panel.alpha = _alpha;
		}
	}


	/// <summary>
	/// オブジェアクティブ変更
	/// </summary>
	private void SetActiveObjects( bool _actv, params GameObject[] _obj )
	{
		if( _obj == null || _obj.Length <= 0 ) return;

		foreach( GameObject obj in _obj ){

			if( obj != null ){
				obj.SetActive( _actv );
			}
		}
	}


	/// <summary>
	/// 共通アニメーション処理実行
	/// </summary>
	private void PlayCommonAnime( GameObject _obj, MenuCommonAnimation.AnimationType _type, System.Action _on_end, float _delay = 0f )
	{
		if( _obj == null ) return;

		// The existing component is reused when there is one. Each call replaces its play list
		// with this single animation and sets a new callback and delay.
		MenuCommonAnimation anm_cmpnt = GameManager.AddComponentNoDuplication<MenuCommonAnimation>( _obj );
		if( anm_cmpnt != null ){

			anm_cmpnt.PlayList = new MenuCommonAnimation.AnimationType[]{ _type, };
			anm_cmpnt.PlayListIndex = 0;
			anm_cmpnt.AutoStartOnEnable = false;
			anm_cmpnt.OnCompeteFunc = _on_end;
			anm_cmpnt.Delay = _delay;
			anm_cmpnt.RefreshTween();
		}
	}


	/// <summary>
	/// テーブルスライドイン彗星
	/// </summary>
	private void PlaySlideAnime( Vector3 _from_pos, Vector3 _to_pos, UITweener.Method _slide_method, float _from_alp, float _to_alp, float _duration, System.Action _on_end, float _delay = 0f )
	{
		// Both tweens act on the panel's object, so whichever view is active slides and fades as a
		// whole.
		GameObject obj = (m_Objects.Panel != null) ? m_Objects.Panel.gameObject : null;
		if( obj == null ) return;

		// 位置変更
		TweenPosition tp = TweenPosition.Begin( obj, _duration, _to_pos );
		if( tp != null ){
			tp.from = _from_pos;
			tp.delay = _delay;
			tp.method = _slide_method;
			// The position snaps back to zero when the tween ends, so after a slide-out the panel
			// returns to the origin while still transparent.
			tp.onFinished = ( x ) => {
				x.transform.localPosition = Vector3.zero;
			};
			tp.Reset();
			tp.Play( true );
		}


		// フェード
		TweenAlphaChild ta = TweenAlphaChild.Begin( obj, _duration, _to_alp );
		if( ta != null ){
			ta.from = _from_alp;
			ta.delay = _delay;
			ta.method = UITweener.Method.Linear;
			// The end callback is tied to the alpha tween, which shares its duration and delay
			// with the position tween.
			ta.onFinished = ( x ) => {
				if( _on_end != null ) _on_end();
			};
			ta.Reset();
			ta.Play( true );
		}
	}


}
