/*
 * Abstract base for libgss actions that holds request parameters and two flags, and requires
 * subclasses to turn a JSON response into an ActionResult.
 */
using UnityEngine;
using libgss;

namespace Net
{
	public abstract class NetAction : Action
	{		
		public class RequestParam
		{
		}
		protected RequestParam m_requestParam;

		public bool noSync = false;
        public bool noAssetCheck = false;

		public abstract ActionResult ResponseCallback(libgss.JSONObject _json);
	}
}
