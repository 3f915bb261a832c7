/*
 * Wraps a parsed action reply and finds each action's result by the id that was sent with it.
 */
using UnityEngine;

namespace libgss {
	public class ActionResponse : Response
	{
		private JSONObject m_json;
		public ActionResponse(JSONObject _json, int _code, string _message) : base(_code, _message) {
			m_json = _json;
		}
		public ActionResponse(int _code, string _message) : base(_code, _message) {
		}

		public JSONObject outputs {
			get {
				if (m_json == null) {
					return null;
				}
				return m_json.get ("outputs");
			}
		}
		/// <summary>
		/// Scans the outputs array for the first entry whose id equals _actionId and returns its
		/// result. It returns null when there is no JSON, no outputs or no match.
		/// </summary>
		public JSONObject result (int _actionId) {
			JSONObject outs = outputs;
			if (outs != null) {
				for (int i = 0; i < outs.arraySize; i++) {
					JSONObject outputAction = outs.get(i);
					if (outputAction.get("id").toInt () == _actionId) {
						JSONObject tresult = outputAction.get("result");
						return tresult;
					}
				}
			}
			return null;
		}
	}
}
