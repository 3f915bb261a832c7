/*
 * Maps tags found in UILabel text to replacement text, which is either a fixed string or a
 * function run each time the tag is replaced. Tags live in two dictionaries, a static one shared
 * by every instance and one per instance, and lookup checks the static one first, so a shared tag
 * hides a local tag with the same key. In Start, an instance marked common becomes the static
 * holder, fills its own per-instance table with the standard tags and hands its callback to
 * UILabel's common hook. Any other instance attaches its callback to its own label and,
 * optionally, to its children's labels. Inspector pairs are then added to the per-instance table.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Ulabelにおける替え文文字を設定
/// </summary>
public class UILabelReplaceTag : MonoBehaviour
{
	/// <summary>
	/// Each entry sets only one of the two fields. The callback prefers func whenever it is
	/// non-null.
	/// </summary>
	public class ReplaceData
	{
		public string strReplace;
		public System.Func<UILabel.ReplaceTagData, string> func;
	};

	[System.Serializable]
	public class InspectorReplaceData
	{
		public string tag;
		public string str;
	}


#pragma warning disable 0414		// Editor用
	[SerializeField]
	private bool m_isCommon= false;
	[SerializeField]
	private InspectorReplaceData[] m_inspectorReplace;
#pragma warning restore 0414

	/// <summary>
	/// Tags that only this instance's callback can resolve; the standard tags of the common
	/// instance are also stored here.
	/// </summary>
	private Dictionary<string, ReplaceData> m_replaceTag = new Dictionary<string, ReplaceData>();

	// common
	private static UILabelReplaceTag		s_commonReplaceTag	= null;
	/// <summary>
	/// Static table filled by AddReplaceS and emptied by ClearReplaceS; it outlives any single
	/// component and is checked before every instance's own table.
	/// </summary>
	private static Dictionary<string, ReplaceData> s_replaceTag = new Dictionary<string, ReplaceData>();

	// common or not
	public bool IsCommon 
	{
		get { return m_isCommon; }
		set { this.m_isCommon = value; }
	}

	// 子階層が含まれるか
	[SerializeField] 
	private bool		m_isWithChild = true;
	public bool WithChild
	{
		get { return m_isWithChild; }
		set { this.m_isWithChild = value; }
	}

	#region Callback

	/// <summary>
	/// Returns null when neither table holds the tag, so an unknown tag such as "&lt;XYZ&gt;"
	/// yields null rather than an empty string.
	/// </summary>
	public string CallbackReplaceTag( UILabel.ReplaceTagData _tagData )
	{
		ReplaceData replaceData = null;
		if( s_replaceTag.ContainsKey( _tagData.tag ) ){
			replaceData	= s_replaceTag[_tagData.tag];
		}else
		if( m_replaceTag.ContainsKey( _tagData.tag ) ){
			replaceData	= m_replaceTag[_tagData.tag];
		}

		if( replaceData == null ){
			return null;
		}

		// A function entry is evaluated on every lookup, so its result reflects current game data.
		if( replaceData.func != null ){
			return replaceData.func( _tagData );
		}

		return replaceData.strReplace;
	}

	#endregion Callback

	#region Public Method

	/// <summary>
	/// 置き換え文字を追加
	/// </summary>
	public bool	AddReplace( string _tag, string _str )
	{
		return __AddReplace( m_replaceTag, _tag, _str );
	}
	/// <summary>
	/// 置き換え文字を追加
	/// </summary>
	public static bool	AddReplaceS( string _tag, string _str )
	{
		return __AddReplace( s_replaceTag, _tag, _str );
	}

	/// <summary>
	/// A duplicate tag overwrites the old entry instead of throwing as Dictionary.Add would, so the
	/// last registration wins. A null tag makes ContainsKey throw.
	/// </summary>
	private static bool __AddReplace( Dictionary<string, ReplaceData> _replace_tag, string _tag, string _str )
	{
		if( _replace_tag == null ){
			return false;
		}

		// The entry is built fresh, so overwriting a function entry with a string drops the
		// function.
		ReplaceData replaceData = new ReplaceData(){ strReplace = _str };
		if( _replace_tag.ContainsKey( _tag ) ){
			_replace_tag[_tag]	= replaceData;
		}else{
			_replace_tag.Add( _tag, replaceData );
		}

		return true;
	}

	/// <summary>
	/// 置き換え文字を追加
	/// </summary>
	public bool	AddReplace( string _tag, System.Func<UILabel.ReplaceTagData, string> _func )
	{
		return __AddReplace( m_replaceTag, _tag, _func );
	}
	/// <summary>
	/// 置き換え文字を追加
	/// </summary>
	public static bool	AddReplaceS( string _tag, System.Func<UILabel.ReplaceTagData, string> _func )
	{
		return __AddReplace( s_replaceTag, _tag, _func );
	}

	private static bool __AddReplace( Dictionary<string, ReplaceData> _replace_tag, string _tag, System.Func<UILabel.ReplaceTagData, string> _func )
	{
		if( _replace_tag == null ){
			return false;
		}

		ReplaceData replaceData = new ReplaceData(){ func = _func };
		if( _replace_tag.ContainsKey( _tag ) ){
			_replace_tag[_tag]	= replaceData;
		}else{
			_replace_tag.Add( _tag, replaceData );
		}

		return true;
	}

	/// <summary>
	/// 置き換え文字を全て削除
	/// </summary>
	public static void	ClearReplaceS()
	{
		s_replaceTag.Clear();
	}

	/// <summary>
	/// 置き換え文字を全て削除
	/// </summary>
	public void	ClearReplace()
	{
		m_replaceTag.Clear();
	}
	#endregion Public Method

	#region Unity Event

	void Start()
	{
		if( m_isCommon ){
			// The static reference must be set before SetupCommonReplaceTag, which dereferences
			// it; if several common instances start, the last one to run Start becomes the holder.
			s_commonReplaceTag	= this;
			SetupCommonReplaceTag();
			UILabel.SetCallbackReplaceCommonTag( CallbackReplaceTag );
		}else{
			// The label is taken from this same GameObject; if none is present, only children are
			// wired.
			UILabel label	= GetComponent<UILabel>();
			if( label != null ){
				label.SetCallbackReplaceTag( CallbackReplaceTag );		// 通常
			}

			// GetComponentsInChildren also returns this object's own UILabel, so that label
			// receives the callback a second time; inactive children are skipped by default.
			if( m_isWithChild == true ){
				// 子階層も
				UILabel[]	label_childs	= GetComponentsInChildren<UILabel>();
				foreach(var child in label_childs){
					child.SetCallbackReplaceTag( CallbackReplaceTag );
				}
			}
		}

		// Inspector pairs go into the per-instance table even on the common instance. Because they
		// are added after the standard tags, one with the same key overwrites the standard entry.
		if( m_inspectorReplace != null ){
			foreach( var replace in m_inspectorReplace ){
				AddReplace( replace.tag, replace.str );
			}
		}
	}

	#endregion Unity Event

	#region Private Method

	// 一般で使う置き換え文字
	private static void SetupCommonReplaceTag()
	{
		// "数値"
		s_commonReplaceTag.AddReplace( "<NUM>", GameDataManager.SystemText.SearchTextString("sys_num") );

		// Player-dependent tags use functions so they read live data at replacement time, while
		// the text lookups below run once, during Start.
		s_commonReplaceTag.AddReplace( "<P_NAME>", x => PlayDataManager.PlayerData.PlayerStatus.Name );
		// The output embeds "<CD02>" and "</C>", which are keys in this same table.
		s_commonReplaceTag.AddReplace( "<P_NAMEC>", x => "<CD02>"+PlayDataManager.PlayerData.PlayerStatus.Name+"</C>" );
		s_commonReplaceTag.AddReplace( "<P_NAME01>", x => {
			GameDataCommon.GENDER gender = PlayDataManager.PlayerData.PlayerStatus.CharaMake.GetGender();
			// Any gender other than MALE falls to the second string.
			return (gender == GameDataCommon.GENDER.MALE) ? "ダンナ" : "アネゴ";
		});
		// Party slots 1 and 2 are read; an empty slot returns null, the same result as an
		// unregistered tag.
		s_commonReplaceTag.AddReplace( "<N_NAME01>", x => PlayDataManager.PlayerData.PartyStatus[1] != null ? PlayDataManager.PlayerData.PartyStatus[1].Name : null );
		s_commonReplaceTag.AddReplace( "<N_NAME02>", x => PlayDataManager.PlayerData.PartyStatus[2] != null ? PlayDataManager.PlayerData.PartyStatus[2].Name : null );
		s_commonReplaceTag.AddReplace( "<MONEY>", x => PlayDataManager.PlayerData.Money.ToString() );

		// 能力パラメータ
		s_commonReplaceTag.AddReplace( "<CS01>", GameDataManager.SystemText.SearchTextString("sys_hp") );
		s_commonReplaceTag.AddReplace( "<CS02>", GameDataManager.SystemText.SearchTextString("sys_mp") );
		s_commonReplaceTag.AddReplace( "<CS03>", GameDataManager.SystemText.SearchTextString("mysta_status_str") );
		s_commonReplaceTag.AddReplace( "<CS04>", GameDataManager.SystemText.SearchTextString("mysta_status_vit") );
		s_commonReplaceTag.AddReplace( "<CS05>", GameDataManager.SystemText.SearchTextString("mysta_status_int") );
		s_commonReplaceTag.AddReplace( "<CS06>", GameDataManager.SystemText.SearchTextString("mysta_status_mem") );
		s_commonReplaceTag.AddReplace( "<CS07>", GameDataManager.SystemText.SearchTextString("mysta_status_agi") );
		s_commonReplaceTag.AddReplace( "<CS08>", GameDataManager.SystemText.SearchTextString("mysta_status_tec") );

		//装備ステータス
		s_commonReplaceTag.AddReplace( "<ES01>", GameDataManager.SystemText.SearchTextString("itm_sta_win_sta_atk") );
		s_commonReplaceTag.AddReplace( "<ES02>", GameDataManager.SystemText.SearchTextString("itm_sta_win_sta_def") );
		s_commonReplaceTag.AddReplace( "<ES03>", GameDataManager.SystemText.SearchTextString("itm_sta_win_sta_mat") );
		s_commonReplaceTag.AddReplace( "<ES04>", GameDataManager.SystemText.SearchTextString("itm_sta_win_sta_mde") );

		// 職業
		s_commonReplaceTag.AddReplace( "<JOB01>", GDSCharaParam.GetJobName(GameDataCommon.JOB.SOLDIER) );
		s_commonReplaceTag.AddReplace( "<JOB02>", GDSCharaParam.GetJobName(GameDataCommon.JOB.MAGE) );
		s_commonReplaceTag.AddReplace( "<JOB03>", GDSCharaParam.GetJobName(GameDataCommon.JOB.THIEF) );
		s_commonReplaceTag.AddReplace( "<JOB04>", GDSCharaParam.GetJobName(GameDataCommon.JOB.BARD) );

		// 色タグ
		s_commonReplaceTag.AddReplace( "</C>", GameDataManager.SystemText.SearchTextString("sys_color_end") );		// 色終了

		s_commonReplaceTag.AddReplace( "<CL01>", GameDataManager.SystemText.SearchTextString("sys_color_db_accent_l") );	// 茶色(アクセント強)
		s_commonReplaceTag.AddReplace( "<CL02>", GameDataManager.SystemText.SearchTextString("sys_color_db_accent_m") );	// 茶色(アクセント)
		s_commonReplaceTag.AddReplace( "<CL03>", GameDataManager.SystemText.SearchTextString("sys_color_db_accent_s") );	// 茶色(アクセント弱)

		s_commonReplaceTag.AddReplace( "<CD01>", GameDataManager.SystemText.SearchTextString("sys_color_lb_accent_l") );	// 青色(アクセント強)
		s_commonReplaceTag.AddReplace( "<CD02>", GameDataManager.SystemText.SearchTextString("sys_color_lb_accent_m") );	// 青色(アクセント)
		s_commonReplaceTag.AddReplace( "<CD03>", GameDataManager.SystemText.SearchTextString("sys_color_lb_accent_s") );	// 青色(アクセント弱)

		// レアリティ(RareColor)
		s_commonReplaceTag.AddReplace( "<CR01>", GameDataManager.SystemText.SearchTextString("sys_item_rare_color",0) );
		s_commonReplaceTag.AddReplace( "<CR02>", GameDataManager.SystemText.SearchTextString("sys_item_rare_color",1) );
		s_commonReplaceTag.AddReplace( "<CR03>", GameDataManager.SystemText.SearchTextString("sys_item_rare_color",2) );
		s_commonReplaceTag.AddReplace( "<CR04>", GameDataManager.SystemText.SearchTextString("sys_item_rare_color",3) );
		s_commonReplaceTag.AddReplace( "<CR05>", GameDataManager.SystemText.SearchTextString("sys_item_rare_color",4) );
	}

	#endregion Private Method
}
