/*
 * Lists the player's gift messages and claims a gift through the stored script
 * GiftRubyStoredScript, called as "execute" with the operation name as key. Only get_gift sends
 * arguments, the message id and item index; message_list falls to the default branch.
 * ResponseCallback turns the message list reply, an array of per-message arrays, into MessageInfo
 * entries. The get_gift reply yields only the OK flag and error code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Net;
using libgss;

namespace Net
{
	//-------------------------------------------------------
	// コンソール画面からリクエストを送信するのにも使用します。
	// ■ message_list
    //    プレゼント一覧を取得する
	// ■ get_gift
    //    プレゼントを受け取る
	// ■ その他
	//    詳しくはドキュメントを参照して下さい。
	//-------------------------------------------------------
	public class GiftStoredAction : NetAction
	{
		public enum ActionName{
            message_list,
            get_gift
        }

        /// <summary>メッセージ情報</summary>
        public struct MessageInfo
        {
            /// <summary>メッセージID</summary>
            public int message_id;
            /// <summary>ステータス</summary>
            public State state;
            /// <summary>
            /// Values are cast straight from the reply's integer, so 0 is None, 1 is Receive and 2
            /// is Send.
            /// </summary>
            public enum State
            {
                None,    //なし
                Receive, //受信
                Send,    //送信済
            }
            /// <summary>キーワード</summary>
            public List<System.Collections.Generic.KeyValuePair<string,string>> keywords;
        }

        #region Request/ResponseParam
		//リクエストパラメータ
		public class RequestParam_message_list : RequestParam {
		}
		//応答パラメータ
		public class ResponseParam_message_list : ActionResult.Response {
			//メッセージリスト
            public MessageInfo[] message_list;
        }
        //リクエストパラメータ
        public class RequestParam_get_gift : RequestParam
        {
            /// <summary>メッセージコード</summary>
            public int message_id;
            /// <summary>アイテムインデックス</summary>
            public int idx;
        }
        //応答パラメータ
        public class ResponseParam_get_gift : ActionResult.Response
        {
        }
        #endregion

        private ActionName m_actionName = ActionName.message_list;
		/*
		 * コンストラクタ
		 * */
		public GiftStoredAction(ActionName _action_name , NetAction.RequestParam _req = null){
			m_actionName = _action_name;
            m_requestParam = _req;
		}
		
		public override string actionName { get { return "execute"; } }
		//-------------------------------------------------------
		// 各種アクション生成
		//-------------------------------------------------------
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> _args = new Dictionary<string, JSONObject>();
                _args.Add("name", new JSONObject("GiftRubyStoredScript"));

                //キー名
                _args.Add("key", new JSONObject(m_actionName.ToString()));

				JSONObject _json = new JSONObject();
                switch (m_actionName)
                {
                    case ActionName.get_gift:
                        {
                            var _param = m_requestParam as RequestParam_get_gift;
                            _json.set("message_id", _param.message_id);
                            // idx is sent under the key index.
                            _json.set("index", _param.idx);
                            break;
                        }
                    // message_list has no case, so its arguments start from JSONObject.NullObject.
                    default:
                        _json = JSONObject.NullObject;
                        break;
                }
				_json.set("signature", DateTime.Now.Ticks.ToString());
				_args.Add("args",_json);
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
			switch(m_actionName){
				case GiftStoredAction.ActionName.message_list:
					{
						var _res = new ResponseParam_message_list();
						// A null, non-array or empty reply skips parsing and leaves message_list
						// null until the fallback below.
						if(_json!=null && _json.IsArray && _json.arraySize > 0){
                            // One slot per reply entry, so skipped entries keep a default
                            // MessageInfo with id 0, state None and null keywords.
                            _res.message_list = new MessageInfo[_json.arraySize];
							for(int _i = 0; _i < _json.arraySize; _i++){
								JSONObject _obj = JSONHelper.GetJSONObjectInArray(_json, _i);
								// Each entry must be an array of at least two elements, id then
								// state; an optional third element holds keywords.
								if(_obj==null || _obj.IsArray==false || _obj.arraySize < 2)
									continue;
                                _res.message_list[_i].message_id = JSONHelper.GetInt(_obj, 0);
                                _res.message_list[_i].state = (MessageInfo.State)JSONHelper.GetInt(_obj, 1);
                                _res.message_list[_i].keywords = null;
                                // For example [12, 1, {"title": "A"}] yields message_id 12, state
                                // Receive and one keyword pair ("title", "A").
                                JSONObject _option = JSONHelper.GetJSONObjectInArray(_obj, 2);
                                if (_option != null && _option.available)
                                {
                                    // Keywords stay null when the option element is missing or
                                    // unavailable. Otherwise each key adds one pair, in the order
                                    // of Keys.
                                    if(_option.Keys != null)
                                    {
                                        _res.message_list[_i].keywords 
                                            = new List<System.Collections.Generic.KeyValuePair<string, string>>();
                                        for (int _num = 0; _num < _option.Keys.Length; _num++)
                                        {
                                            _res.message_list[_i].keywords.Add(new System.Collections.Generic.KeyValuePair<string,string>(_option.Keys[_num], JSONHelper.GetString(_option , _option.Keys[_num])));
                                        }
                                    }
                                }
							}
						}
						// Callers get a zero-length array, never null, for an empty or unusable
						// reply.
						if(_res.message_list==null){
                            _res.message_list = new MessageInfo[0];
						}
						_result.responses = _res;
						break;
					}
                case ActionName.get_gift:
                    {
                        var _res = new ResponseParam_get_gift();
                        _result.responses = _res;
                        break;
                    }
			}
			_result.responses.is_ok = _isOK;
			_result.responses.error_code = _error;
			return _result;
		}
	};
};
