/*
 * Result of one HTTP call as handed to a request's response callback: body, status code and error
 * text.
 */
using System;

namespace libgss {

	public class HttpResponse
	{
		String m_responseData = String.Empty;
		/// <summary>
		/// -1 means no status was set; Network.onLoadApiServer accepts it like a success code.
		/// </summary>
		int m_responseCode = -1;
		String m_responseErrorBuffer = String.Empty;

		public string responseData {
			get { return m_responseData; }
			set { m_responseData = value; }
		}

		public int responseCode {
			get { return m_responseCode; }
			set { m_responseCode = value; }
		}

		public string responseErrorBuffer {
			get { return m_responseErrorBuffer; }
			set { m_responseErrorBuffer = value; }
		}
	}
}
