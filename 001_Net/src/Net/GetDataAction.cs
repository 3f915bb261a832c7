/*
 * Requests a player's game data through the server action "get" and turns the reply into a
 * ResponseParam_get_player_data. args sends the optional player_id and the resource name GameData.
 * ResponseCallback then parses one section of game data for each type listed in the request, so
 * the same request object must still be held when the reply arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using Net;
using libgss;

namespace Net
{
	//-------------------------------------------------------
	// コンソール画面からリクエストを送信するのにも使用します。
	// ■ get_player_data
    //    プレイヤーのゲームデータを参照する
	// ■ その他
	//    詳しくはドキュメントを参照して下さい。
	//-------------------------------------------------------
    public class GetDataAction : NetAction
	{
		public enum ActionName{
            get_player_data,
		}
		
		//リクエストパラメータ
		public class RequestParam_get_player_data : RequestParam {
            /// <summary>
            /// Sent only when non-empty; otherwise no player_id entry is added and the request
            /// names no player.
            /// </summary>
            public string player_id;
            //要求を送るゲームデータのTYPEリスト
            public GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType[] game_data_type_list;
		}
		//応答パラメータ
		public class ResponseParam_get_player_data : ActionResult.Response {
            //GameDataからの応答
            public GameDataStoredAction.ResponseParam_get_gamedata_by_name game_data;
		}
		
		private ActionName m_actionName = ActionName.get_player_data;
		/*
		 * コンストラクタ
		 * */
		public GetDataAction(ActionName _action_name , NetAction.RequestParam _req = null){
			m_actionName = _action_name;
            m_requestParam = _req;
		}
		
		//アクション名
		public override string actionName {
			// Maps the single operation to "get"; any other value would give an empty name.
			get { 
				string _name = string.Empty;
				switch(m_actionName){
                    case GetDataAction.ActionName.get_player_data:
						_name = "get";
						break;
				}
				return _name;
			}
		}
		
		//-------------------------------------------------------
		// 各種アクション生成
		//-------------------------------------------------------
		public override Dictionary<string, JSONObject> args {
			get {
				// Unlike the stored-script actions, the parameters go at the top level of the
				// dictionary, with no key, args or signature entries.
				Dictionary<string, JSONObject> _args = new Dictionary<string, JSONObject>();
				JSONObject _json = new JSONObject();
				switch(m_actionName){
                    case GetDataAction.ActionName.get_player_data:
                        {
                            var _param = m_requestParam as RequestParam_get_player_data;
                            if (!string.IsNullOrEmpty(_param.player_id))
                                _args.Add("player_id", new JSONObject(_param.player_id));
                            _args.Add("name", new JSONObject("GameData"));
                            break;
                        }
				    default:
                        _json = JSONObject.NullObject;
					    break;
				}
				return _args;
			}
		}
		
		//-------------------------------------------------------
		// レスポンスを処理する
		//-------------------------------------------------------
		public override ActionResult ResponseCallback (JSONObject _json)
		{
			ActionResult _result = new ActionResult();
			//Ok判定
			bool _isOK = true;
			NetErrorCode.ErrorCode _error = NetErrorCode.ErrorCode.is_ok;
			_isOK = ActionApi.IsOKCheck(_json, ref _error);
            switch (m_actionName)
            {
                case GetDataAction.ActionName.get_player_data:
                    {
                        var _res = new ResponseParam_get_player_data();
                        // The reply is interpreted through the request's type list, so
                        // m_requestParam must still be the RequestParam_get_player_data that was
                        // sent.
                        var _param = m_requestParam as RequestParam_get_player_data;
                        //ゲームデータ初期化
                        _res.game_data = new GameDataStoredAction.ResponseParam_get_gamedata_by_name();
                        // With a null list nothing is parsed, game_data stays freshly constructed,
                        // and the OK flag comes from IsOKCheck alone.
                        if (_param.game_data_type_list != null)
                        {
                            foreach (var _type in _param.game_data_type_list)
                            {
                                // ANDing means one failed section makes the whole result not OK
                                // even if the others parsed, e.g. true, true, false gives false.
                                _isOK &= GameDataStoredAction.ParseGameData(_json, _res.game_data, _type);
                            }
                        }
                        _result.responses = _res;
                        break;
                    }
            }
			_result.responses.is_ok = _isOK;
			_result.responses.error_code = _error;
			return _result;
		}
    }
};
