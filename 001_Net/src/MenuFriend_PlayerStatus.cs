/*
 * Fills the player status view of the friend screen. Setup copies a PlayerStatusInfo into the
 * name, level, job icon and talk labels, shows or hides the edit button, and places the given
 * player icon under its parent. The write-only properties set the same fields one at a time after
 * Setup.
 */
using UnityEngine;
	
	/// <summary>
	/// フレンド機能：プレイヤー編集画面：プレイヤーステータスパート：プレーヤーステータスビュー
	/// </summary>
	public class MenuFriend_PlayerStatus : MonoBehaviour
	{
		#region UI変数
		[SerializeField]
		private UILabelGradation	m_chara_name;					// キャラクター名
		[SerializeField]
		private GameObject	m_chara_icon_parent;					// キャラクターアイコン親パーツ
		[SerializeField]
		private UILabelGradation	m_chara_level;					// キャラクターレベル
		[SerializeField]
		private UISprite	m_chara_job_icon;						// キャラクター職業アイコン
		[SerializeField]
		private UILabelGradation	m_talk_message;					// トークメッセージ
		[SerializeField]
		private GameObject	m_button_parent;						// ボタン親パーツ
		#endregion

		#region 定数,読取専用
		/// <summary>
		/// Indexed by job number, so cur_job and CurJob must be 0 to 3; any other value throws
		/// IndexOutOfRangeException.
		/// </summary>
		private readonly string[] JOB_ICON = { "job01_warrior", "job02_magician", "job03_thief", "job04_minstrel" };									// 職業アイコン
		#endregion 
					
		#region プロパティ
		/// <summary>キャラクター名を設定する</summary>
		public string CharaName{ set{ m_chara_name.text = value; }}
		/// <summary>キャラクターレベルを設定する</summary>
		public int JobLv{ set{ m_chara_level.text = value.ToString(); }}
		/// <summary>職業アイコンを設定する</summary>
		public int CurJob{ set{ m_chara_job_icon.spriteName = JOB_ICON[value]; }}
		/// <summary>キャラクター挨拶メッセージを設定する</summary>
		public string TalkMessage{ set{ m_talk_message.text = value; }}
		/// <summary>編集ボタンの表示を設定する</summary>
		public bool IsEditButtonShow{ set{ m_button_parent.SetActive(value); }}
		#endregion
		
		#region プレイヤーステータスビューパラメーター
		/// <summary>プレイヤーステータスビューパラメーター</summary>
		public class PlayerStatusInfo
		{
			public string chara_name = string.Empty; 													// キャラクター名
			/// <summary>
			/// The defaults give the first job icon, level 1 and a visible edit button.
			/// </summary>
			public int cur_job = 0;					 													// 現在のキャラクター職
			public int job_lv = 1;					 													// キャラクター職レベル
			public string talk_message = string.Empty;													// トークメッセージ
			public bool is_edit_button_show = true;														// 編集ボタンの表示
		};
		#endregion
	
	
		#region 各項目設定
		/// <summary>プレイヤーステータスビューのセットアップ</summary>
		public void Setup(PlayerStatusInfo _status_info, UITexture _player_icon)
		{
			// プレイヤーアイコンを登録する
			if (_player_icon != null)
			{
				// Runs only when an icon is passed; with null, the icon parent is left as it is.
				Common.Utility.ResetTransform(_player_icon.transform, m_chara_icon_parent.transform);
				// The two-argument Vector3 leaves z at 0, so the icon's z scale becomes 0.
				_player_icon.transform.localScale = new Vector3( 91.0f, 91.0f );
			}
	
			// キャラ名
			m_chara_name.text = _status_info.chara_name;
	
			// キャラ レベル
			m_chara_level.text = _status_info.job_lv.ToString();
	
			// 職業アイコン
			m_chara_job_icon.spriteName = JOB_ICON[_status_info.cur_job];
	
			// トークメッセージ
			m_talk_message.text = _status_info.talk_message;
			
			// ボタン親パーツ
			IsEditButtonShow = _status_info.is_edit_button_show;
		}
		#endregion
	}
