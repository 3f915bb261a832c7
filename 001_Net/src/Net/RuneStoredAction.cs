/*
 * Builds requests to the RuneRubyStoredScript stored script for equipping, removing and learning
 * runes, and parses replies that list equipped or learned rune ids or give a skill-tip count. Only
 * equip, remove and the two learn actions send fields; the other actions send just the signature.
 * Equip and remove share CreateJSONFromRuneEquipInfoList, which splits entries into active and
 * passive lists. ResponseCallback first runs IsResponceOK and calls ActionApi.IsOKCheck only when
 * that fails, to get an error code.
 */
using System.Collections.Generic;
using libgss;
using Net;

namespace Net
{
	public class RuneStoredAction : NetAction
	{
		public enum ActionName
		{
			/// <summary>
			/// Each name is sent as the script "key" and selects the response shape in
			/// ResponseCallback.
			/// </summary>
			equip_runes,
			learned_runes,
			equip,
			remove,
			learn_active_rune,
			learn_passive_rune,

			get_skilltip,	// 点付き技の数を取得
		}

		private ActionName	m_actionName;

		public RuneStoredAction( ActionName _action_name, RequestParam _req = null ) : base()
		{
			m_actionName	= _action_name;
			m_requestParam	= _req;
		}

		public override string actionName
		{
			get
			{
				return "execute";
			}
		}

		public override System.Collections.Generic.Dictionary<string,JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> param = new Dictionary<string, JSONObject>();
				param.Add( "name", new JSONObject( "RuneRubyStoredScript" ) );
				param.Add( "key", new JSONObject( m_actionName.ToString() ) );

		    	JSONObject args_json = new JSONObject();
				switch( m_actionName )
				{
					case ActionName.equip:
					{
						RequestParam_equip param_equip = ( RequestParam_equip )m_requestParam;
						// An empty or null equip list yields null from the helper, which is
						// swapped for JSON null so the signature can still be attached.
						args_json = CreateJSONFromRuneEquipInfoList( param_equip.equip_info_list, true );
						if( args_json == null || args_json.arraySize <= 0) args_json = JSONObject.NullObject;
						break;
					}
					case ActionName.remove:
					{
						RequestParam_remove param_remove = ( RequestParam_remove )m_requestParam;
						args_json = CreateJSONFromRuneEquipInfoList( param_remove.equip_info_list, false );
						if( args_json == null || args_json.arraySize <= 0) args_json = JSONObject.NullObject;
						break;
					}
					case ActionName.learn_active_rune:
					{
						RequestParam_learn_active_rune param_learn_active = ( RequestParam_learn_active_rune )m_requestParam;
						// The int rune id is converted with ToItemcd before sending; passive
						// learning below does the same.
						args_json.set( "rune_id", ApiCommonData.DataUtil.ToItemcd( (uint)param_learn_active.rune_id ) );
				    	break;
				    }
					case ActionName.learn_passive_rune:
					{
						RequestParam_learn_passive_rune param_learn_passive = ( RequestParam_learn_passive_rune )m_requestParam;
						args_json.set( "rune_id", ApiCommonData.DataUtil.ToItemcd( (uint)param_learn_passive.rune_id ) );
				    	break;
				    }
					default:
						args_json = JSONObject.NullObject;
						break;
				}
				// 署名として、現在の時刻をTickで送る
				args_json.set( "signature", System.DateTime.Now.Ticks.ToString() );
		    	param.Add( "args", args_json );
				return param;
			}
		}

		public override ActionResult ResponseCallback( JSONObject _json )
		{
			ActionResult result = new ActionResult();
			bool success = true;

			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			// IsResponceOK accepts any available reply that is not a failing string. When it
			// fails, success stays false whatever IsOKCheck returns; that call only supplies
			// error_code.
			success = IsResponceOK( _json );
			if( !success )
			{
				success &= ActionApi.IsOKCheck( _json, ref error_code );
			}
			switch( m_actionName )
			{
				case ActionName.equip_runes:
				{
					// 各レスポンスパラメータを格納していく
					ResponseParam_equip_runes response_param = new ResponseParam_equip_runes();
					// "active" fills skill_list and "passive" fills ability_list; a missing,
					// non-array or empty list leaves the field null.
					response_param.skill_list = ParseRuneIDList( _json, "active" );
					response_param.ability_list = ParseRuneIDList( _json, "passive" );

					result.responses = response_param;
					break;
				}
			
				case ActionName.learned_runes:
				{
					ResponseParam_learned_runes response_param = new ResponseParam_learned_runes();
					// job_skill_list has five slots from its field initializer, and index i is
					// cast to JobType so its label becomes the reply key; slot 0 reads the list
					// under JobType 0's label.
					for( int i = 0; i < response_param.job_skill_list.Length; ++i )
					{
						response_param.job_skill_list[ i ] = ParseRuneIDList( _json, LabeledEnum.ToLabel( (ApiCommonData.JobType)i ) );
					}
					response_param.ability_list = ParseRuneIDList( _json, "passive" );
					result.responses = response_param;
					break;
				}

				case ActionName.equip:
				{
					// 特に無し。
					result.responses = new ResponseParam_equip();
					break;
				}	

				case ActionName.remove:
				{
					// 特に無し。
					result.responses = new ResponseParam_remove();
					break;
				}

				case ActionName.learn_active_rune:
				{
					result.responses = new ResponseParam_learn_active_rune();
					break;
				}

				case ActionName.learn_passive_rune:
				{
					result.responses = new ResponseParam_learn_passive_rune();
					break;
				}

				case ActionName.get_skilltip:
				{
					ResponseParam_get_skilltip response_param = new ResponseParam_get_skilltip();
					// The whole reply is read as one int, with no key.
					response_param.skiltip_num = JSONHelper.GetInt( _json );
					result.responses = response_param ;
					break;
				}
			}

			result.responses.is_ok 			= success;
			result.responses.error_code 		= error_code;
			return result;
		}

		// スクリプトとして定義された処理なのにレスポンス値が無いのでチェック用を通すと NG になるからバカ。
		private bool IsResponceOK( JSONObject _json )
		{
			// null チェック
			if( _json == null || !_json.available )
			{
				// A null reply or one marked unavailable counts as failure.
				return false;
			}

			// 文字列時は NG が来ている
			if( _json.IsString && !ActionApi.IsOK(_json) )
			{
				// A string reply counts as failure unless ActionApi.IsOK accepts it.
				return false;
			}

			// Any other available value, including objects, arrays and numbers, passes, since
			// these scripts may answer with plain data instead of a status.
			return true;
		}

		// キー付き配列の物をパースする
		private int[] ParseRuneIDList( JSONObject _json, string _key )
		{
			// Returns null, never an empty array, for missing input, so callers treat null as "no
			// ids".
			if( _json == null || _key == null ) return null;

			JSONObject jsonArray = _json.get( _key );
			if( jsonArray == null || !jsonArray.IsArray || jsonArray.arraySize <= 0 ) return null;

			int[] idArray = new int[ jsonArray.arraySize ];
			for( int i = 0; i < jsonArray.arraySize; ++i )
			{
				// Reads each element by position through JSONHelper.GetInt.
				idArray[ i ] = JSONHelper.GetInt( jsonArray, i );
			}
			return idArray;
		}

		// keyの付け方で切り替えて装着配列のJSON生成
		private JSONObject CreateJSONFromRuneEquipInfoList( ApiCommonData.RuneEquipInfo[] _list, bool _use_idx )
		{
			// Null or empty input gives null; the equip and remove callers then send JSON null.
			if( _list == null || _list.Length <= 0 ) return null;

			var jsons = new JSONObject();
			var json_active = new JSONObject();
			var json_passive = new JSONObject();
			foreach( ApiCommonData.RuneEquipInfo info in _list )
			{
				// A type of 0 goes to the active list; any other value goes to the passive list.
				JSONObject json = info.type == 0 ? json_active : json_passive;
				if( _use_idx )
				{
					// 装着時の送信値
					var jsonInfo = new JSONObject();
					// Equip sends {rune_id, idx} objects, while removal sends bare ids. For a
					// type-0 entry with rune 7 and slot 2, equip gives
					// {"active_rune":[{"rune_id":ToItemcd(7),"idx":2}]} and remove gives
					// {"active_rune":[ToItemcd(7)]}.
					jsonInfo.set( "rune_id", ApiCommonData.DataUtil.ToItemcd( (uint)info.rune_id ) );
					jsonInfo.set( "idx", info.slot_idx );
					json.add( jsonInfo );
				}
				else
				{
					// 装着解除時の送信値
					json.add( ApiCommonData.DataUtil.ToItemcd( (uint)info.rune_id ) );
				}
			}
			// A list is attached only when it has entries, so an all-passive request has no
			// "active_rune" key.
			if( json_active.arraySize > 0 )
			{
				jsons.set( "active_rune", json_active );
			}
			if( json_passive.arraySize > 0 )
			{
				jsons.set( "passive_rune", json_passive );
			}
			return jsons;
		}

		/***************************************************************************************************/
		// データ形式

		// ルーン装着状態
		public class RequestParam_equip_runes : NetAction.RequestParam
		{
		}

		public class ResponseParam_equip_runes : ActionResult.Response
		{
			public int[] skill_list;	// アクティブルーン装着済みリスト
			public int[] ability_list;	// パッシブルーン装着済みリスト
		}


		// --習得済みルーン取得
		public class RequestParam_learned_runes : NetAction.RequestParam
		{
		}

		public class ResponseParam_learned_runes : ActionResult.Response
		{
			public int[] ability_list;	// パッシブルーン習得済みリスト

			/// <summary>
			/// Fixed at five jobs; ResponseCallback fills indices 0 to 4, and a job with no learned
			/// runes stays null.
			/// </summary>
			public int[][] job_skill_list = new int[5][];	// 各ジョブのスキルの習得状態
		}

		// 装着
		public class RequestParam_equip : NetAction.RequestParam
		{
			public ApiCommonData.RuneEquipInfo[] equip_info_list;
		}

		public class ResponseParam_equip : ActionResult.Response
		{
		}

		// 装着解除
		public class RequestParam_remove : NetAction.RequestParam
		{
			public ApiCommonData.RuneEquipInfo[] equip_info_list;
		}

		public class ResponseParam_remove : ActionResult.Response
		{
		}

		// --アクティブルーン習得
		public class RequestParam_learn_active_rune : NetAction.RequestParam
		{
			public int rune_id;
		}

		public class ResponseParam_learn_active_rune : ActionResult.Response
		{
		}

		// --パッシブルーン習得
		public class RequestParam_learn_passive_rune : NetAction.RequestParam
		{
			public int rune_id;
		}

		public class ResponseParam_learn_passive_rune : ActionResult.Response
		{
		}

		// 点付き技取得状況
		public class RequestParam_get_skilltip : NetAction.RequestParam
		{
		}

		public class ResponseParam_get_skilltip : ActionResult.Response
		{
			/// <summary>
			/// Taken directly from the whole reply read as one int.
			/// </summary>
			public int skiltip_num;
		}
	}
}
