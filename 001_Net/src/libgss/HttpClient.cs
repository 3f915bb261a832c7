/*
 * Holds the single IHttpClient that request classes send through. setInstance keeps the first
 * instance it is given until resetInstance clears it.
 */
using UnityEngine;

namespace libgss {
	public class HttpClient
	{

		static IHttpClient s_instance = null;

		public static void setInstance(IHttpClient _instance) {
			if (s_instance != null) {
				return;
			}
			s_instance = _instance;
		}

		public static void resetInstance() {
			s_instance = null;			
		}

		public static IHttpClient instance {
			get {
				return s_instance;
			}
		}
	}
}
