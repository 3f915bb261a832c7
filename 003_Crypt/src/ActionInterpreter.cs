/*
 * Plays a configured in or out animation on this GameObject when a menu event arrives, and can
 * pass the same action down to other ActionInterpreter components below it. A menu event becomes
 * IN or OUT, the first matching entry in m_action_info is found, its named animation starts, and
 * children are triggered if that entry asks for it. IsPlaying stays true until an animation's
 * completion callback clears the flag, or while any triggered child still reports playing.
 */
using UnityEngine;



public class ActionInterpreter : MonoBehaviour
{

	public	enum	ActionType
	{
		IN,
		OUT,
	}
	
	[System.Serializable]
	private class ActionInfo	//アクションの情報を格納するクラス
	{
		public	ActionType	m_action_type;	//アクションの種類(in、outを判断するため）
		public	string		m_action_name;	//アクションの名称(アクション毎の処理)
		public	bool		m_include_children;		//子供まで処理するかどうか
		public	bool		m_not_wait_action_end;	//アクション終了を待たないかどうか
	}
	
	//登録用変数
	[SerializeField]
	private	ActionInfo[]	m_action_info;	//アクション一覧


	/// <summary>
	/// Filled only when an entry with m_include_children runs; the array includes this component
	/// itself.
	/// </summary>
	private	ActionInterpreter[]	m_children;			//子供のアクション保管用
	private	bool				m_is_child_playing;	//子供がPlay中かどうか

	public				bool	IsPlaying			//アクション再生中かどうか
	{
		get	
		{
			if( m_is_playing ) return true;		//大元がプレイ中ならtrue
			if( m_children != null &&
			    m_is_child_playing ) 			//子供がプレイ中
			{
				foreach( ActionInterpreter child in m_children )
				{
					// GetComponentsInChildren also returns this component, and asking its own
					// IsPlaying here would recurse without end.
					if( child.Equals( this ) ) continue;	//自分は判定を無視
					if( child.IsPlaying )
						return true;	//どれか一つ子供がplay中ならtrue
				}
			}
			return false;	//それ以外はfalse
		}
	}
	
	private	bool			m_is_playing;	//アクション再生中かどうか


	
	public	void	ExecEvent( MenuEventManager.EventType _event_type )	//イベント実行
	{
		// Events other than the three *_PRE ones convert to (ActionType)(-1), which matches no
		// entry, so nothing runs.
		ExecEvent( ConvEventToAction( _event_type ) ); //アクション指定の方に渡す
	}
	
	public	void	ExecEvent( ActionType _act_type )	//アクション実行
	{
		ActionInfo	tmp	=	SearchActionInfo( _act_type );	//実行するアクションを探す
		if( tmp == null ) return;	//アクションが見つからなければ終了
		
		ExecAction( tmp.m_action_name , tmp.m_not_wait_action_end );	//動作を実行
		
		//子供も再生させるか判定
		m_is_child_playing	=	ExecEventChildren( tmp, _act_type );	//子供以下にイベントスタート通知
	}
	
	private	bool	ExecEventChildren( ActionInfo _info, ActionType	_act_type )	//子供以下にイベント通知
	{
		bool	is_child_playing	=	false;
		if( !_info.m_include_children )
		{	//子供まで見ないなら終了
			return	is_child_playing;
		}
		
		//自分のアクションが子供まで見るなら検索かける
		m_children = gameObject.GetComponentsInChildren<ActionInterpreter>();
		if( m_children != null && m_children.Length > 0 )
		{	//子供アクションが見つかった場合はイベントを回す
			foreach( ActionInterpreter act in m_children )
			{	//見つかった子供分ループ
				if( act.Equals( this ) ) continue;	//自分はスキップ
				
				// GetComponentsInChildren returns every descendant, not just direct children, so
				// each of them is called here directly with its own entries.
				act.ExecEvent( _act_type );	//イベント実行
				// Set once any other interpreter is found, even if it has no entry for this action
				// type.
				is_child_playing	=	true;	//やれることあったよフラグを立てる
			}
		}
		return	is_child_playing;
	}
	

	private	ActionType	ConvEventToAction( MenuEventManager.EventType _event_type )
	{	// メニューイベントからアクション種別に変換
		// 実行しないときの設定を変える場合はここに追加して下さい
		ActionType	ret	=	(ActionType)(-1);
		switch( _event_type )
		{
		case MenuEventManager.EventType.OPEN_MENU_PRE:		ret	=	ActionType.IN;	break;
		case MenuEventManager.EventType.SUSPEND_MENU_PRE:	ret	=	ActionType.OUT;	break;
		case MenuEventManager.EventType.CLOSE_MENU_PRE:		ret	=	ActionType.OUT;	break;
		}
		return	ret;
	}
	
	
	private	ActionInfo	SearchActionInfo( ActionType _act_type )	//アクション種別からアクション情報を探して返す
	{
		// The first entry with a matching type wins; later duplicates are ignored.
		foreach( ActionInfo info in m_action_info )
		{	//アクション毎にぐるぐる
			if( info.m_action_type == _act_type )
				return	info;
		}
		return	null;
	}
	
	
	private	void	ExecAction( string _act_name, bool _not_wait )	//アクション実行
	{
		// With m_not_wait_action_end set, the flag is false from the start, so IsPlaying ignores
		// this animation.
		m_is_playing	=	!_not_wait;	//終了を待つかどうか判定
		switch( _act_name )		//アクション名毎にアクションを切り替える
		{
		case	"ScaleYFadeIn":	//yスケールで出てくるアクション
			// iTween calls OnActionEnd by name on this GameObject when the scale finishes.
			iTween.ScaleTo( gameObject, iTween.Hash( "y", 1.0f, "time", 0.3f, "islocal", true, "oncomplete", "OnActionEnd" ) );
			break;
		case	"ScaleYFadeOut":	//yスケールで消えるアクション
			iTween.ScaleTo( gameObject, iTween.Hash( "y", 0.0f, "time", 0.3f, "islocal", true, "oncomplete", "OnActionEnd" ) );
			break;
		case	"FadeIn":	//フェードインのアクション
			TweenAlphaChild	fade_in	=	TweenAlphaChild.Begin( gameObject, 0.3f, 1.0f );
			if( fade_in )
			{
				fade_in.alpha	=	0.0f;	//再生時のalpha値をアクション開始時の値にセット
				fade_in.from	=	0.0f;
				fade_in.onFinished	=	OnActionEnd;
				fade_in.Play( true );
			}
			break;
		case	"FadeOut":	//フェードアウトのアクション
			TweenAlphaChild	fade_out	=	TweenAlphaChild.Begin( gameObject, 0.3f, 0.0f );
			if( fade_out )
			{
				fade_out.alpha		=	1.0f;	//再生時のalpha値をアクション開始時の値にセット
				fade_out.from		=	1.0f;
				fade_out.onFinished	=	OnActionEnd;
				fade_out.Play( true );
			}
			break;
		case	"SlideIn_FromRight":	//右からスライドして出てくるアクション
			// Jumps to local x 640, resetting y and z to zero, before sliding back to x 0.
			transform.localPosition	=	new Vector3( 640.0f, 0.0f, 0.0f );	//画面端まで飛ばす
			iTween.MoveTo( gameObject, iTween.Hash( "x", 0.0f, "time", 0.3f, "islocal", true, "oncomplete", "OnActionEnd" ) );
			break;
		case	"WindowIn":
			MenuCommonAnimation	window_in	=	gameObject.GetComponent<MenuCommonAnimation>();
			if( window_in )
			{
				window_in.OnCompeteFunc	=	OnActionEnd;
				// PlayListIndex 0 here and 1 in WindowOut choose which of the component's tweens
				// RunTween plays.
				window_in.PlayListIndex	=	0;
				window_in.RunTween();
			}
			break;
		case	"WindowOut":
			MenuCommonAnimation	window_out	=	gameObject.GetComponent<MenuCommonAnimation>();
			if( window_out )
			{
				window_out.OnCompeteFunc	=	OnActionEnd;
				window_out.PlayListIndex	=	1;
				window_out.RunTween();
			}
			break;
			
		default:
			// Unknown action names start nothing, so the flag is cleared at once.
			m_is_playing	=	false;
			break;
		}
	}
	
	private	void	OnActionEnd()	//アニメ終了した時に呼ばれる
	{
		m_is_playing	=	false;	//プレイ中じゃナイヨ
	}
	/// <summary>
	/// Same as the parameterless version, for callbacks that pass the finished tweener.
	/// </summary>
	private	void	OnActionEnd( UITweener tween )	//アニメ終了した時に呼ばれる(tween)
	{
		m_is_playing	=	false;	//プレイ中じゃナイヨ
	}

}
