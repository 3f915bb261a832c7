/*
 * Request subclass whose send and response handling do nothing, so sending it issues no HTTP call.
 */
using UnityEngine;

namespace libgss {
	public class AssetRequest : Request
	{
		public AssetRequest() : base() {
		}
		protected internal override void send ()
		{
		}
		protected internal override void onReceiveResponse (HttpResponse _data)
		{
		}
	}
}
