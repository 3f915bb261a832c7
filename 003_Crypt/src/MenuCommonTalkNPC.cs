// 窓UIに会話表示させる際の汎用スクリプト（NPCの表示も制御する）
using UnityEngine;
using System;
using System.Security;

/// <summary>
/// Owns an NPC icon, created in Awake, and a talk window, created on the first SetupWindow. Both
/// are children of this object. The window is placed beside the NPC, and the NPC's emotion is
/// driven from text tags and stopped when speech ends.
/// </summary>
public class MenuCommonTalkNPC : MonoBehaviour
{
	// 会話種別
	public enum Type
	{
		Normal,		// 通常タイプ
		ChatL,		// チャットウィンドウ
		ChatR,		// チャットウィンドウ
	}

	// インスタンス
	public MenuCommonNPC NPC { get { return npc_; } }
	public MenuCommonTalkWindow TalkWin { get { return talk_win_; } }

	// プロパティ
	public Vector3 WindowOffset { get { return window_offset_; } set { window_offset_=value; } }
	// 窓の位置はNPCの表示領域両端から待避位置を指定して配置する（方向で基準が変わる）

	public MenuCommonNPC.EMOTION NPCEmotion { get; set; }	// 次にNPCが表示する表情
	/// <summary>
	/// Without a window, talk counts as ended and the window as hidden.
	/// </summary>
	public bool IsTalkEnd { get { return talk_win_ ? talk_win_.IsTalkEnd : true; } }	// 会話が終了したか
	public bool IsShowWindow { get { return talk_win_ ? talk_win_.IsShowWindow : false; } }	// 窓を表示しているか

	// 起動時
	private void Awake()
	{
		// The NPC exists from Awake on, so the CreateCharaIcon and Setup methods need this object
		// to have woken first.
		npc_ = Instantiate(m_PrefabCommonNPC) as MenuCommonNPC;
		Common.Utility.ResetTransform( npc_.transform, transform );	// このオブジェクトの子供にする
	}


	// ----------------------------------------------------


	// 初期設定（NPC）
	public void CreateCharaIcon( TexMergeCtx _ctx, TextureMergeSystem _tex_merge_sys=null, bool _enable_shadow=false, Type _type=Type.Normal )
	{
		npc_.CreateCharaIcon( _ctx, _tex_merge_sys, _enable_shadow, _type );
	}

	public void CreateCharaIcon(TexUICtx _ctx, Shader _shader=null, bool _enable_shadow=false, Type _type=Type.Normal)
	{
		npc_.CreateCharaIcon( _ctx, _shader, _enable_shadow, _type );
	}

	public void SetupName( string _name, UIFont _font )
	{
		npc_.SetupName( _name, _font );
	}

	public void SetupDate( DateTime _date )
	{
		npc_.SetupDate( _date );
	}


	// 初期設定（窓）
	// 指定した位置に向かって吹き出しが飛び出るように展開する（end_offset=展開アニメ終了位置（開始位置はDirectで決める））
	public void SetupWindow( MenuCommonTalkWindow.WindowType _type, MenuCommonTalkWindow.Direct _dir, string _text, UIFont _font, bool _centering=false, MenuCommonTalkNPC.Type _talk_type=Type.Normal )
	{
		// インスタンス化が済んでいないならする
		if(talk_win_ == null){
			// The window is created once and reused. The tag hook is set here so emotion tags in
			// any later text update NPCEmotion.
			talk_win_ = Instantiate(m_PrefabCommonTalkWin) as MenuCommonTalkWindow;
			talk_win_.OnPreReplaceTag = AddTagFunc;
		}

		// 配置
		Common.Utility.ResetTransform( talk_win_.transform, transform );	// このオブジェクトの子供にする

		// 初期化（中央・左から展開・右から展開だけ対応）
		talk_win_.Setup( _type, _dir, _text, _font, _centering, _talk_type);

		// 座標を設定
		UIWidget.Pivot ref_pos_type    = MenuCommonTalkWindow.ConvertDirectToPivot(MenuCommonTalkWindow.InvertDirect(_dir));	// NPC側の位置基準
		// Only the y size depends on the direction (IconSize for Top, Bottom and Right, AllSize
		// otherwise), because x is always replaced by IconSize.x plus the x offset. With the
		// default offset (8, -8, 0) and an icon 100 wide, x is 108 and y grows by 8.
		Vector3 		   ref_size    = _dir==MenuCommonTalkWindow.Direct.Top || _dir==MenuCommonTalkWindow.Direct.Bottom || _dir==MenuCommonTalkWindow.Direct.Right ? npc_.IconSize : npc_.AllSize ;	// 位置基準でのサイズ
		ref_size.x = npc_.IconSize.x + window_offset_.x;
		ref_size.y -= window_offset_.y;
		Vector3 window_pos = (Vector3)Common.UI.CalcPivotPos( ref_pos_type, Vector2.zero, ref_size );
		// Depth is taken straight from the offset, not from the pivot calculation.
		window_pos.z = window_offset_.z;

		talk_win_.transform.localPosition = window_pos;

		// キャラクターが自動で表情差分を表示
		if( npc_ != null ){
			var emo = NPCEmotion;
			// The current NPCEmotion is played. A true result means the emotion keeps looping and
			// needs an explicit stop.
			is_loop_npc_emo_ = npc_.PlayEmotion(emo);

			// 停止が必要なら管理
			if( is_loop_npc_emo_ ){
				// The stop waits until the window reports IsSpeakEnd. It only advances through
				// coroutiner_.MoveNext in Update, so it stays paused while this component is not
				// updating.
				coroutiner_.Start( Common.Enumerator.WaitExecute( ()=>{ return talk_win_.IsSpeakEnd; }, ()=>{ npc_.StopEmotion(); } ));
			}
		}
	}


	// ----------------------------------------------------


	// 会話窓の展開を待って、会話開始（これはUI側からのボタンイベントから呼び出す想定）
	public void ShowWindow( bool _is_speak=false, bool _touch_wait=false, bool _win_anim=true, bool _is_skip_enable=false )
	{
		// SetupWindow must run first, because talk_win_ is null until then and this call would
		// throw.
		talk_win_.Show( _is_speak, _touch_wait, _win_anim );
		is_skip_enable_ = _is_skip_enable;
	}

	// （終了処理があるので、外部から呼び出すときは必ずこの関数を経由する。直接SetActiveに触ると、終了処理ができません）
	public void HideWindow( Action _on_end=null )
	{
		talk_win_.Hide( _on_end );
	}

	public void ForceSkipSpeaking()
	{
		talk_win_.ForceSkipSpeaking();
	}


	// ----------------------------------------------------


	// 感情タグのイベント
	private void AddTagFunc( UILabelReplaceTag _tag )
	{
		if( _tag == null ){ return; }

		// Each tag is removed from the shown text (replaced with an empty string) and only sets
		// the emotion used by the next SetupWindow.
		_tag.AddReplace("<NE01>", (x)=>{ NPCEmotion = MenuCommonNPC.EMOTION.NORMAL; return string.Empty; });
		_tag.AddReplace("<NE02>", (x)=>{ NPCEmotion = MenuCommonNPC.EMOTION.SURPRISED; return string.Empty; });
		_tag.AddReplace("<NE03>", (x)=>{ NPCEmotion = MenuCommonNPC.EMOTION.SWEAT; return string.Empty; });
	}


	// ----------------------------------------------------


	// 更新処理
	private void Update()
	{
		coroutiner_.MoveNext();

		// タッチで最後まで文字送りを飛ばす
		if(is_skip_enable_ && InputTouch.GetTouchCount() != 0){
			ForceSkipSpeaking();
		}
	}


	// インスペクタ制御
	[SerializeField] private MenuCommonNPC 			m_PrefabCommonNPC;
	[SerializeField] private MenuCommonTalkWindow 	m_PrefabCommonTalkWin;

	// インスタンス
	private MenuCommonNPC 		npc_;
	private MenuCommonTalkWindow 	talk_win_;

	// フラグ
	private bool is_loop_npc_emo_;		// NPCの表情を自動制御させるか
	private bool is_skip_enable_;

	// プロパティ関連
	private Vector3 window_offset_ = new Vector3( 8f, -8f, 0f );

	// コルーチン
	Coroutiner coroutiner_ = new Coroutiner();
}
