/*
 * Asks the server for its current time with the action "server_time", sending no arguments, and
 * converts the reply into a local DateTime stored in ResponseParam_get_time.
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
	// ■ time
	//    現在の時間を取得する
	// ■ その他
	//    詳しくはドキュメントを参照して下さい。
	//-------------------------------------------------------
	public class GetServerTimeAction : NetAction
	{
		public enum ActionName{
			get_time,
		}
		
		//リクエストパラメータ
		public class RequestParam_get_time : RequestParam {
			
		}
		//応答パラメータ
		public class ResponseParam_get_time : ActionResult.Response {
            /// <summary>サーバータイム</summary>
            public DateTime local_time;
		}
		
		private ActionName m_actionName = ActionName.get_time;
		/*
		 * コンストラクタ
		 * */
		public GetServerTimeAction(ActionName _action_name , NetAction.RequestParam _req = null){
			m_actionName = _action_name;
            m_requestParam = _req;
		}
		
		//アクション名
		public override string actionName {
			get { 
				string _name = string.Empty;
				switch(m_actionName){
					case GetServerTimeAction.ActionName.get_time:
						_name = "server_time";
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
				// The request carries no parameters; a new empty dictionary is returned on each
				// read.
				Dictionary<string, JSONObject> _args = new Dictionary<string, JSONObject>();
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
				case GetServerTimeAction.ActionName.get_time:
					{
						var _res = new ResponseParam_get_time();
						_result.responses = _res;

                        // The whole reply body is taken as a single integer rather than an object
                        // with named fields.
                        var _localTime = _json.toInt();//ローカル時刻

                        // Conversion is delegated to
                        // MasterDiffsAction.MessageInfo.UnixTimeToDateTime.
                        DateTime _localDate = MasterDiffsAction.MessageInfo.UnixTimeToDateTime(_localTime);//ローカル日時

                        // ToLocalTime shifts the result into the device's time zone before it is
                        // stored.
                        _res.local_time = _localDate.ToLocalTime();//ローカル日付
						break;
					}
			}

            // Guards the is_ok write below for an action name that has no case above.
            if (_result.responses == null)
            {
                _result.responses = new ActionResult.Response();
            }
            // Only is_ok is written here; the error code filled by IsOKCheck is not copied onto
            // this response.
            _result.responses.is_ok = _isOK;
			return _result;
		}
	};
};
