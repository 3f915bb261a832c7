/*
 * Title selection list. Setup gathers the enabled titles, and a conveyor component builds and
 * destroys list rows on demand through the two callbacks set in Awake. Each row is a clone of a
 * template element whose button is named after its index, and the click handler parses that name
 * back to find the chosen title. Choosing a title reports its id through OnSetTitle and hides the
 * list. Show and Hide fade both panels over 0.25 seconds and report visibility through
 * OnChangeVisible.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuMyCharaTitleList : MonoBehaviour
{
	/// <summary>
	/// エレメント 
	/// </summary>
	[System.Serializable]
	public class Element
	{
		public GameObject m_Parent;
		public MenuCommonButton m_Button;

		public UISprite m_SpriteBg;
		public UISprite m_SpriteIconTitle;
		public UILabelGradation m_LabelName;
		public UISprite m_SpriteCheck;

		/// <summary>
		/// Clones the template object, activates it and places it under the template's parent. It
		/// then fills the fields by searching the clone's children by name, so the template must
		/// keep those child names.
		/// </summary>
		public static Element CloneInstance( Element _elem )
		{
			Element ret = new Element ();
			ret.m_Parent = Instantiate( _elem.m_Parent ) as GameObject;
			ret.m_Parent.SetActive ( true );
			Common.Utility.ResetTransform( ret.m_Parent.transform, _elem.m_Parent.transform.parent );
			
			ret.m_Button = Common.Utility.FindComponentChildren<MenuCommonButton> ( "list_sel_bg01", ret.m_Parent );
			ret.m_SpriteBg = Common.Utility.FindComponentChildren<UISprite> ( "Background", ret.m_Parent );
			ret.m_SpriteIconTitle = Common.Utility.FindComponentChildren<UISprite> ( "ico_title01", ret.m_Parent );
			ret.m_LabelName = Common.Utility.FindComponentChildren<UILabelGradation> ( "title_name01", ret.m_Parent );
			ret.m_SpriteCheck = Common.Utility.FindComponentChildren<UISprite> ( "quest_check", ret.m_Parent );
			return ret;
		}			
	}

	[System.Serializable]
	public class IconData
	{
		public GDSTitleConfig.Title m_title;
		public Element m_element;
	}

	[SerializeField]
	private UIPanel m_WinPanel;
	[SerializeField]
	private UIPanel m_ListPanel;
	[SerializeField]
	private Element m_TemplateElement;
	[SerializeField]
	private MenuCommonConveyor m_Conveyor;
	[SerializeField]
	private GameObject m_MainScriptReciever;

	private IconData[] m_icon_data;
	private uint m_cur_title_id = 0;
	private Coroutiner m_coroutiner = new Coroutiner();

	public System.Action<bool> OnChangeVisible { get; set; }
	public System.Action<uint> OnSetTitle { get; set; }

	void Awake ()
	{
		m_Conveyor.CallbackFuncAddObject = ConveyorAddIcon;
		m_Conveyor.CallbackFuncRemoveObject = ConveyorRemoveIcon;
	}
	
	void Start ()
	{
	}
	
	void Update ()
	{
		// The fade coroutines started by Show and Hide advance only here, once per frame.
		m_coroutiner.MoveNext ();
	}

	#region Event CallBack

	/// <summary>
	/// 称号リスト閉じる
	/// </summary>
	private void OnTitleListClose()
	{
		this.Hide ();
	}

	/// <summary>
	/// 称号切り替え
	/// </summary>
	/// <param name="_obj">Object.</param>
	private void OnTitleChangeClick( GameObject _obj )
	{
		// The index comes from the button name set in ConveyorAddIcon, and int.Parse throws if a
		// name is not a number.
		int index = int.Parse(_obj.name);
		if ( index < 0 || index >= m_icon_data.Length ) {
			return;
		}

		IconData data = m_icon_data[index];

		if ( this.OnSetTitle != null ) {
			this.OnSetTitle( data.m_title.id );
		}

		// The check mark follows the new id only on rows the conveyor builds after this point.
		m_cur_title_id = data.m_title.id;
		this.Hide ();
	}
	#endregion

	#region Conveyor

	private void ConveyorAddIcon( int _idx, Transform _parent )
	{
		if( _idx < 0 || _idx >= m_icon_data.Length ) {
			return;
		}
		
		IconData data = m_icon_data[_idx];

		Element element = Element.CloneInstance(m_TemplateElement);
		Common.Utility.ResetTransform ( element.m_Parent.transform, _parent );

		// Naming the button after its index is what lets OnTitleChangeClick find this row's title.
		element.m_Button.name = _idx.ToString();

		string title_name = data.m_title.GetName();
		// An empty name keeps whatever text the template label already has.
		if ( !string.IsNullOrEmpty(title_name) ) {
			element.m_LabelName.text = title_name;
		}

		// コンベア連動処理の為にスクリプト追加
		element.m_Button.gameObject.AddComponent<MenuCommonConveyorContents>();
		
		// 情報に紐づけ
		data.m_element = element;

		// Only the row for the current title shows its check mark. While the id is still 0, no row
		// shows one unless some title has id 0.
		if( data.m_title.id == m_cur_title_id ){
			data.m_element.m_SpriteCheck.alpha = 1;
		} else {
			data.m_element.m_SpriteCheck.alpha = 0;
		}
	}
	
	private void ConveyorRemoveIcon( int _idx, Transform _parent )
	{
		if( _idx < 0 || _idx >= m_icon_data.Length ) {
			return;
		}

		m_icon_data[_idx].m_element = null;

		// Children are collected first so that destroying them does not change the transform's
		// child collection while it is being walked.
		List<Transform> list = new List<Transform> ();
		foreach( Transform child in _parent.transform ) {
			list.Add ( child );
		}
		foreach( Transform child in list ) {
			GameObject.DestroyImmediate ( child.gameObject );
		}
	}
	#endregion

	/// <summary>
	/// セットアップ
	/// </summary>
	public void Setup( GDDCharaStatus _chara_status )
	{
		List<GDSTitleConfig.Title> temp_list = new List<GDSTitleConfig.Title>();
		foreach( GDSTitleConfig.Title title in GameDataManager.TitleConfig.TitleList ) {
			if ( title.IsEnableTitle() == false ) {
				continue;
			}
			temp_list.Add ( title );
		}

		// Indexes in m_icon_data are the conveyor indexes, in the order of the configuration's
		// title list.
		m_icon_data = new IconData[temp_list.Count];
		for( int i = 0 ; i < m_icon_data.Length ; ++i ) {
			m_icon_data[i] = new IconData();
			m_icon_data[i].m_title = temp_list[i];
		}

		// The conveyor is reset and given the new row count before it is forced to refresh.
		m_Conveyor.Reset ( false, false );
		m_Conveyor.ObjectNum = m_icon_data.Length;
		m_Conveyor.ForceUpdate ();
	}

	public void Show()
	{
		if ( this.OnChangeVisible != null ) {
			// Visibility is reported as false before the fade-in starts, while Hide reports true
			// only after its fade-out ends.
			this.OnChangeVisible( false );
		}

		// Aborting first keeps a running fade from fighting the new one over the panel alpha.
		m_coroutiner.AbortAll ();
		m_coroutiner.Start (Common.Enumerator.TimeAnimation ( (object p, float r) => {
			float wall_alpha = Mathf.Lerp( 0.0f, 1.0f, r );
			m_WinPanel.alpha = wall_alpha;
			m_ListPanel.alpha = wall_alpha;
		}, null, 0.25f, 0, null ));
	}

	public void Hide()
	{
		m_coroutiner.AbortAll ();
		m_coroutiner.Start (Common.Enumerator.TimeAnimation ( (object p, float r) => {
			float wall_alpha = Mathf.Lerp( 1.0f, 0.0f, r );
			m_WinPanel.alpha = wall_alpha;
			m_ListPanel.alpha = wall_alpha;
		}, null, 0.25f, 0, (object p) => {
			if ( this.OnChangeVisible != null ) {
				this.OnChangeVisible( true );
			}
		} ));
	}
}
