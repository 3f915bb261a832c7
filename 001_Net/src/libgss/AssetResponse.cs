/*
 * Response that carries only a status code and a message, with no payload.
 */
using UnityEngine;

namespace libgss {
	public class AssetResponse : Response
	{
		public AssetResponse(int _code, string _message) : base(_code, _message) {
		}
	}
}
