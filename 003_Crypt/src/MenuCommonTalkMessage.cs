/*
 * Reveals text one character at a time. The progress rate grows by Speed characters per second,
 * and CurText returns the revealed prefix. When the reveal would end inside a colour tag such as
 * [RRGGBB] or [-], the whole tag is revealed at once. The typing SE plays while the text advances
 * and stops at the end or on disable. OnTextEnd fires once on the Update after the rate reaches 1.
 * Play starts a text, SkipText jumps to the end, and IsStop pauses progress.
 */
using UnityEngine;
using System;

public class MenuCommonTalkMessage : MonoBehaviour
{
	// テキストを取得
	public string CurText{ get{
		if( string.IsNullOrEmpty(text_) ){ return string.Empty; }
		// The clamp keeps Substring in range if the length was set from a rate above 1.
		return text_.Substring( 0, Mathf.Min(length_, text_.Length) );
	}}

	// テキストの進行度
	public float CurRate{ get{ return rate_; } set{
		rate_ = value;
		if( string.IsNullOrEmpty(text_) == false ){
			// The character count follows the rate: 0.5 on a 20-character text gives 10.
			length_ = (int)(rate_*text_.Length);
		}
	}}

	// 文字送りのSEと進行速度
	[SerializeField]
	private int m_se_id = 20120;		// 文字送り中に鳴らすSE
	[SerializeField]
	private float m_speed = 30f;
	public float Speed { get{ return m_speed; } set{ m_speed = value; } }

	// 文字の進行を止めるか
	public bool IsStop{ get{ return is_stop_; } set{ is_stop_ = value; } }

	// テキストを再生
	public void Play( string _text, float _init_rate )
	{
		text_ = _text;
		CurRate = _init_rate;

		if( string.IsNullOrEmpty(text_) ){
			// An empty text counts as finished. Update returns early for it, so OnTextEnd is never
			// fired.
			rate_ = 1f;
		}
	}

	// 終了検知用のCallback関数
	public System.Action OnTextEnd { get; set; }

	// 文字送りを最後まで飛ばす
	public void SkipText()
	{
		if( rate_ < 1f ){
			is_skip_ = true;
			// Calling Update directly applies the skip in the same frame. While stopped, Update
			// returns early and the skip waits until the text resumes.
			Update();
		}
	}


	// ----------------------------------------------------


	// 起動時
	private void Awake()
	{
	}

	// 無効化時にSEを止める
	private void OnDisable()
	{
		if( talk_se_ != null ){
			talk_se_.Stop();
			talk_se_ = null;
		}
	}

	// 更新処理
	private void Update()
	{
		if(string.IsNullOrEmpty(text_) || text_.Length == 0 || is_stop_){ return; }

		// 進行中
		if(rate_ < 1.0f)
		{
			// スキップ
			if( is_skip_ ){
				rate_ = 1f;
				is_skip_ = false;
			}
			// 更新
			else{
				// The step is divided by the text length so Speed stays in characters per second:
				// at 30 on 60 characters the rate grows 0.5 per second.
				var diffRate = Time.deltaTime*(m_speed/text_.Length);
				rate_ = Mathf.Min( 1f, rate_ + diffRate);
			}

			int start_length = length_;
			int count_length = (int)(rate_*text_.Length)-start_length;
			// This can return more than requested when the new slice ends inside a colour tag.
			int fixed_length = GetLengthIgnoreColorCode(text_, start_length, count_length);

			if( fixed_length > count_length )
			{
				// カラーコードを無視したぶん表示が足りないので、何かしら動かす必要がある
				{
					// The rate is moved up to match the tag end, so the next frame counts on from
					// there and does not reveal the tag twice.
					rate_ = Mathf.Min( 1f, (start_length + fixed_length) / (float)text_.Length );
				}
			}
			length_ = start_length + fixed_length;

			if( talk_se_ == null ){
				talk_se_ = SoundManager.Play( SND_TYP.SE, m_se_id );
			}

			if(rate_ >= 1.0f){
				// This marks the end so the next Update stops the SE and fires OnTextEnd exactly
				// once.
				is_just_end_ = true;
			}
		}
		else
		{
			if( talk_se_ != null ){
				talk_se_.Stop();
				talk_se_ = null;
			}

			if( is_just_end_ && OnTextEnd != null)
			{
				OnTextEnd.Invoke();
			}
			is_just_end_ = false;
		}
	}


	// ----------------------------------------------------


	// CSVで使うカラーコードを無視した文字数を取得
	private static int GetLengthIgnoreColorCode( string _text, int _start_idx, int _length )
	{
		int result = _length;
		string ctl_text = _text.Substring(_start_idx,_length);

		// Only the last '[' in the new slice is checked, and only if its ']' lies past the slice.
		// For "ab[ff0000]c", start 0 and length 4, the '[' is at 2 and the ']' at 9, which is 7
		// apart with hex digits, so the result is 10 and "ab[ff0000]" shows at once.
		int bracket_idx = ctl_text.LastIndexOf('[');
		if(bracket_idx >= 0){
			int bracket_start = _start_idx+bracket_idx;
			int bracket_end = _text.IndexOf(']',bracket_start);
			// A missing ']' gives -1, and a ']' inside the slice means the tag is already
			// complete; both leave the length unchanged.
			if( bracket_end > _start_idx+_length ){
				int bracket_num = bracket_end-bracket_start;
				bool is_special = true;
				if( bracket_num==7 ){	// [RRGGBB]
					for( int i=1; i<7; ++i ){
						is_special = Uri.IsHexDigit(_text[bracket_start+i]);
						if(!is_special){ break; }
					}
				}
				else if( bracket_num==2 ){	// [-]
					is_special = (_text[bracket_start+1]=='-');
				}
				else{
					is_special = false;
				}

				if( is_special ){
					result = bracket_end+1 - _start_idx;
				}
			}
		}

		return result;
	}


	// ----------------------------------------------------


	string	text_;				// 表示するテキスト文章
	int		length_;			// 現在の文字数
	float	rate_;				// 再生の進捗率
	SoundData talk_se_;			// 再生中のSE（中断時に制御できるように保持）
	bool	is_stop_;			// 文字送りを中断するか
	bool	is_skip_;			// 文字送りを飛ばすか
	bool	is_just_end_;		// 終了したか
}
