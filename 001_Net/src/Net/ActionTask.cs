/*
 * Batches NetActions into one ActionRequest and sends it through libgss.Network. The task is
 * driven by repeated MoveNext calls. Add numbers each action, appends it to the request and queues
 * a matching item, and it arms the SendRequest state. The first MoveNext then registers
 * ActionCallback and sends. MoveNext keeps returning true until ActionCallback has built a result
 * for every queued item, called its callback and set End.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class ActionTask : IEnumerator
    {
        private ActionRequest	m_actionRequest;
        public Action<bool>		OnCompleteAll;
        /// <summary>
        /// Static and pre-incremented, so ids are shared by all tasks and start at 1.
        /// GetActionResult treats id 0 as a request for the first item.
        /// </summary>
        private static int      s_requestCounter = 0;
		int						m_login_http_code;

        private class ActionTaskItem
        {
            public NetAction taskAction;
            public int requestId;
            public Action<ActionResult, object> callback;
            public object argument;
            public ActionResult result;
            public int resultCode;
        }
        private List<ActionTaskItem> m_taskList;

        enum MoveState
        {
            None,
            SendRequest,
            WaitLogin,
            EndLogin,
            WaitResponse,
            End,
        }
        MoveState m_moveState;
        MoveState lastState;

        public ActionTask()
        {
            m_actionRequest = new ActionRequest();
            m_taskList = new List<ActionTaskItem>();
            m_moveState = MoveState.None;
        }

        /// <summary>
        /// Each read consumes a new id, so Add reads it once and reuses _action.id after that.
        /// </summary>
        private int RequestId
        {
            get
            {
                return ++s_requestCounter;
            }
        }

        public bool IsRequestUseBlacket
        {
            set
            {
                m_actionRequest.IsBlacket = value;
            }
        }

		public int LoginHttpCode {
			get {
				return m_login_http_code;
			}
		}

        public int TaskListNum
        {
            get
            {
                return m_taskList != null ? m_taskList.Count : 0;
            }
        }

        /// <summary>
        /// Adding after End rearms SendRequest, so the next MoveNext sends the whole request again.
        /// The returned id is the key for GetActionResult.
        /// </summary>
        public int Add(NetAction _action, Action<ActionResult, object> _callback = null, object _arg = null)
        {
            _action.id = RequestId;
            m_actionRequest.addAction(_action);

            ActionTaskItem taskItem = new ActionTaskItem();
            taskItem.taskAction = _action;
            taskItem.requestId = _action.id;
            taskItem.callback = _callback;
            taskItem.argument = _arg;
            taskItem.result = null;
            m_taskList.Add(taskItem);

            m_moveState = MoveState.SendRequest;

            return _action.id;
        }
        
        /// <summary>
        /// Returns true for an empty list.
        /// </summary>
        public bool NoSyncActionAll()
        {
            foreach (var item in m_taskList)
            {
                if (!item.taskAction.noSync)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Results stay null until ActionCallback runs. Id 0 returns the first item's result, or
        /// null when the list is empty.
        /// </summary>
        public ActionResult GetActionResult(int _requestId)
        {
            if(_requestId == 0)
            {
                return m_taskList.Count > 0 ? m_taskList[0].result : null;
            }
            foreach (var item in m_taskList)
            {
                if (item.requestId == _requestId)
                {
                    return item.result;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles the single reply to the whole batch and walks every queued item in Add order.
        /// </summary>
        private void ActionCallback(ActionResponse _response)
        {
            for (int idx = 0; idx < m_taskList.Count; idx++)
            {
                ActionTaskItem taskItem = m_taskList[idx];

                //リクエストのレスポンスコードからのResult設定
				taskItem.resultCode = _response.code;
				// Only an HTTP_OK reply is parsed. For any other code the result stays null and
				// becomes a bare ActionResult that carries that code.
				if (taskItem.resultCode == libGSSCode.HTTP_OK) {
					// パース エラー確認
					JSONObject parseError = _response.outputs.get("error");
					// A batch-level error overrides per-action results. Its message string is
					// parsed as JSON and given to every action's ResponseCallback.
					if (parseError != null && parseError.available) {
						string errJson = JSONHelper.GetString(parseError, "message");
						JSONObject  eObj = new JSONObject(errJson);
						taskItem.result = taskItem.taskAction.ResponseCallback(eObj);
					} else {
						// レスポンス
						JSONObject resObj = _response.result(taskItem.requestId);
						if(resObj != null && resObj.available) {
							taskItem.result = taskItem.taskAction.ResponseCallback(resObj);
						} else if(_response.success) {
							taskItem.resultCode = libGSSCode.JSONParseError; // 200でJson Null
						}
					}
				}

                // Every item ends with a non-null result, although its responses can still be
                // null.
                if (taskItem.result == null)
                {
                    taskItem.result = new ActionResult();
                }

                if (taskItem.resultCode == libGSSCode.NewClientHasReleased)
                {
                    taskItem.result.newClientVersion = _response.NewClientVerion;
                    taskItem.result.newClientUrl = _response.NewDownloadAddress;
                }
                
                // Written last, so it replaces any code that ResponseCallback set.
                taskItem.result.responseCode = taskItem.resultCode;

				if (taskItem.callback != null) {
					taskItem.callback(taskItem.result, taskItem.argument);
				}
            }

            // MoveNext returns false only after every callback has run.
            m_moveState = MoveState.End;
        }
        //エラーがあったかどうか
        public bool IsError()
        {
            // Items without a parsed responses object are skipped, so a failed request with no
            // payload does not count here. One item with is_ok false is enough to report an error.
            bool isError = false;
            if (m_taskList != null)
            {
                foreach (var task in m_taskList)
                {
                    if (task.result == null || task.result.responses == null)
                    {
                        continue;
                    }
                    isError |= !task.result.responses.is_ok;
                }
            }
            return isError;
        }
        public object Current
        {
            // No value is yielded; only the MoveNext result matters.
            get { return null; }
        }
        public void Reset()
        {
            // Rearms sending, so the next MoveNext resends the request.
            m_moveState = MoveState.SendRequest;
        }
        public bool MoveNext()
        {
            switch (m_moveState)
            {
                case MoveState.None:
                    {
                        break;
                    }
                case MoveState.SendRequest:
                    {
                        m_actionRequest.setCallback(ActionCallback);

                        // The callback and the wait state are set before sending, so a reply
                        // cannot arrive without a handler nor be overwritten by the wait.
                        m_moveState = MoveState.WaitResponse;
                        libgss.Network.instance.send(m_actionRequest);
                        break;
                    }

                case MoveState.WaitLogin:
                    break;
                case MoveState.EndLogin:
                    // Returns to SendRequest, so the following MoveNext sends the request.
                    m_moveState = MoveState.SendRequest;
                    break;
                    
                case MoveState.WaitResponse:
                    break;
                case MoveState.End:
                    break;
            }
            // Only End stops iteration. A task left in None because nothing was added keeps
            // returning true.
            bool isContinue = m_moveState != MoveState.End;
            return isContinue;
        }
    }
}
