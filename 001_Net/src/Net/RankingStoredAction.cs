/*
 * Sends ranking requests to the RankingRubyStoredScript stored script and parses two reply shapes:
 * the current and past event rankings, and the boost targets with a time. No action sends request
 * fields. Every name reaches the default branch of the args switch, which starts from
 * JSONObject.NullObject and adds only a signature before "key" and "args" are sent.
 * ResponseCallback reads the reply with JSONHelper and sets is_ok from IsOKCheck. Any object
 * missing from the reply leaves the matching fields at their defaults.
 */
using System.Collections.Generic;
using libgss;
using Net;

namespace Net
{
	public class RankingStoredAction : NetAction
	{
		public enum ActionName
		{
			/// <summary>
			/// The enum name is sent as the script "key", so these names must match the server
			/// entry points.
			/// </summary>
			rank,
			boost_target,
		}

		private ActionName	m_actionName;

		/// <summary>
		/// _req is stored in m_requestParam, but the args getter shown here never reads it.
		/// </summary>
		public RankingStoredAction( ActionName _action_name, RequestParam _req = null ) : base()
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

		public override Dictionary<string,JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> param = new Dictionary<string, JSONObject>();
				param.Add( "name", new JSONObject( "RankingRubyStoredScript" ) );
				param.Add( "key", new JSONObject( m_actionName.ToString() ) );
				JSONObject args_json = new JSONObject();
				switch( m_actionName )
				{
					// Both actions land here, so the only argument sent is the signature.
					default:
						args_json = JSONObject.NullObject;
						break;
				}
				// 署名として、現在の時刻をTickで送る
				args_json.set( "signature",System.DateTime.Now.Ticks.ToString() );
				param.Add( "args", args_json );
				return param;
			}
		}

		public override ActionResult ResponseCallback( JSONObject _json )
		{
			ActionResult result = new ActionResult();
			bool success = true;

			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			success = ActionApi.IsOKCheck( _json, ref error_code );
			switch( m_actionName )
			{
				case ActionName.rank:
				{
					ResponseParam_rank response_param = new ResponseParam_rank();
					// 各レスポンスパラメータを格納していく
					result.responses = response_param;

					// All current-event fields stay zero when "current_event" is missing or
					// unavailable; the aggregated rank fields also need "last_aggregated" inside
					// it.
					JSONObject currentEvent = JSONHelper.GetJSONObject( _json, "current_event" );
					if( JSONHelper.IsAvailable( currentEvent ) )
					{
						response_param.current_event_id 	= JSONHelper.GetInt( currentEvent, "event_id" );
						response_param.current_event_type 	= JSONHelper.GetInt( currentEvent, "event_type" );
						response_param.current_point 		= JSONHelper.GetInt( currentEvent, "point" );

						JSONObject lastAggregated = JSONHelper.GetJSONObject( currentEvent, "last_aggregated" );
						if( JSONHelper.IsAvailable( lastAggregated ) )
						{
							response_param.current_agg_rank 	= JSONHelper.GetInt( lastAggregated, "rank" );
							response_param.current_agg_point	= JSONHelper.GetInt( lastAggregated, "point" );
							response_param.current_agg_at		= JSONHelper.GetInt( lastAggregated, "aggregated_at" );
						}
					}

					JSONObject lastEvent = JSONHelper.GetJSONObject( _json, "last_event" );
					if( JSONHelper.IsAvailable( lastEvent ) )
					{
						// "last_event" is an object keyed per past event, and each key yields one
						// LastRank in Keys order. Example: with keys "a" and "b" where "b" is
						// unavailable, last_ranks[1] stays all zeros, because idx still advances.
						string[] keys = lastEvent.Keys;
						if( keys != null && keys.Length > 0 )
						{
							response_param.last_ranks = new ResponseParam_rank.LastRank[keys.Length];
							int idx = 0;
							foreach(string k in keys )
							{
								JSONObject json = JSONHelper.GetJSONObject( lastEvent, k );
								if( JSONHelper.IsAvailable( json ) )
								{
									// last_ranks holds structs, so indexing the array writes
									// straight into the stored element.
									response_param.last_ranks[idx].event_id 	= JSONHelper.GetInt( json, "event_id" );
									response_param.last_ranks[idx].event_type 	= JSONHelper.GetInt( json, "event_type" );
									response_param.last_ranks[idx].rank 		= JSONHelper.GetInt( json, "rank" );
									response_param.last_ranks[idx].point 		= JSONHelper.GetInt( json, "point" );
								}
								idx++;
							}
						}
						else
						{
							// If "last_event" itself is unavailable, last_ranks keeps its default
							// of null.
							response_param.last_ranks = null;
						}
					}
					break;
				}
				case ActionName.boost_target:
				{
					ResponseParam_boost_target response_param = new ResponseParam_boost_target();
					result.responses = response_param;

					response_param.event_type = JSONHelper.GetInt( _json, "event_type" );
					// The reply's "time" goes through FromUnixTime and is then shifted to local
					// time.
					long unixTime = JSONHelper.GetInt( _json, "time" );
					response_param.target_time = ApiCommonData.DataUtil.FromUnixTime( unixTime ).ToLocalTime();

					JSONObject jsonTarget = JSONHelper.GetJSONObject( _json, "boost_target" );
					if( jsonTarget != null && jsonTarget.available )
					{
						// Key "1" of boost_target fills targetsp_id and key "2" fills target_id.
						string[] targetsp_id_key = JSONHelper.GetStringArray( jsonTarget, "1" );
						string[] target_id_key = JSONHelper.GetStringArray( jsonTarget, "2" );
						if( targetsp_id_key != null && targetsp_id_key.Length > 0 )
						{
							response_param.targetsp_id = new uint[ targetsp_id_key.Length ];
							for( int i = 0; i < targetsp_id_key.Length; ++i )
							{
								uint val = 0;
								// An entry that does not parse as uint becomes 0, so the array
								// keeps the reply's length: ["5","x"] gives {5, 0}.
								if( uint.TryParse( targetsp_id_key[i], out val ) )
								{
									response_param.targetsp_id[i] = val;
								}
								else
								{
									response_param.targetsp_id[i] = 0;
								}
							}
						}
						else
						{
							// A missing or empty list yields null rather than an empty array.
							response_param.targetsp_id = null;
						}

						if( target_id_key != null && target_id_key.Length > 0 )
						{
							response_param.target_id = new uint[ target_id_key.Length ];
							for( int i = 0; i < target_id_key.Length; ++i )
							{
								uint val = 0;
								if( uint.TryParse( target_id_key[i], out val ) )
								{
									response_param.target_id[i] = val;
								}
								else
								{
									response_param.target_id[i] = 0;
								}
							}
						}
						else
						{
							response_param.target_id = null;
						}
					}
					break;
				}
			}

			result.responses.is_ok 			= success;
			return result;
		}

		/***************************************************************************************************/
		// データ形式

		public class ResponseParam_rank : ActionResult.Response
		{
			public int current_event_id;
			public int current_event_type;
			public int current_point;
			public int current_agg_rank;
			public int current_agg_point;
			/// <summary>
			/// Filled from JSONHelper.GetInt, then widened to long.
			/// </summary>
			public long current_agg_at;
			public LastRank[] last_ranks;

			public struct LastRank
			{
				public int event_id;
				public int event_type;
				public int rank;
				public int point;
			}
		}

		public class ResponseParam_boost_target : ActionResult.Response
		{
			public int event_type;
			/// <summary>
			/// Already converted to local time.
			/// </summary>
			public System.DateTime target_time;
			public uint[] targetsp_id;
			public uint[] target_id;
		}
	}
}
