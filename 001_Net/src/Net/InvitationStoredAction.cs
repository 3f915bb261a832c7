/*
 * Builds the request and reads the reply for one stored-script call, the invitation completion
 * check. The args getter names the script, sends the enum member as the key, and sends an args
 * object whose only field is a signature. ResponseCallback returns an empty response object that
 * carries the IsOKCheck verdict and error code.
 */
using UnityEngine;
using System.Collections.Generic;
using libgss;

namespace Net {
	public class InvitationStoredAction : NetAction {

		private InvitationStoredAction.ActionName m_actionName;

		public InvitationStoredAction(InvitationStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		public override string actionName
		{
			get
			{
				return "execute";
			}
		}

		public override Dictionary<string, JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> dictionary = new Dictionary<string, JSONObject>();
				dictionary.Add("name", new JSONObject("InvitationRubyStoredScript"));
				// The key is the enum member's identifier text, here "check_invitation_complete",
				// so renaming that member changes what is sent.
				dictionary.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject jSONObject = new JSONObject();
				switch (m_actionName)
				{
					case InvitationStoredAction.ActionName.check_invitation_complete:
					{
						break;
					}
				}
				// The switch case adds no fields, so the args object holds only this signature:
				// the current local time in ticks, as a decimal string.
				jSONObject.set("signature", System.DateTime.Now.Ticks.ToString());
				dictionary.Add("args", jSONObject);
				return dictionary;
			}
		}

		public override ActionResult ResponseCallback(JSONObject _json)
		{
			ActionResult actionResult = new ActionResult();
			bool is_ok = true;
			NetErrorCode.ErrorCode _error_code = NetErrorCode.ErrorCode.is_ok;
			is_ok = ActionApi.IsOKCheck(_json, ref _error_code);
			switch (m_actionName)
			{
				case InvitationStoredAction.ActionName.check_invitation_complete:
				{
					InvitationStoredAction.ResponseParamcheck_invitation_complete response = new InvitationStoredAction.ResponseParamcheck_invitation_complete();
					actionResult.responses = response;
					break;
				}
			}
			actionResult.responses.is_ok = is_ok;
			actionResult.responses.error_code = _error_code;
			return actionResult;
		}

		public enum ActionName
		{
			check_invitation_complete
		}

		public class ResponseParamcheck_invitation_complete : ActionResult.Response
		{
		}
	}
}
