/*
 * Plain description of one HTTP call. Request classes fill it in and hand it to IHttpClient,
 * together with the callback that receives the HttpResponse.
 */
using System;
using System.Collections.Generic;

namespace libgss {

	public class HttpRequest
	{
		public enum RequestType {
			GET,
			POST
		}
		String m_url = String.Empty;
		RequestType m_requestType;
		String m_requestData = String.Empty;
		String m_requestTag = String.Empty;
		Action<HttpResponse> m_responseCallback;
		/// <summary>
		/// Stays null until the first addHeader, so headers returns null for a request with no
		/// headers.
		/// </summary>
		Dictionary<String,String> m_headers ;

		public string url {
			get { return m_url; }
			set { m_url = value; }
		}

		public RequestType requestType {
			get { return m_requestType; }
			set { m_requestType = value; }
		}

		public string requestData {
			get { return m_requestData; }
			set { m_requestData = value; }
		}

		public string requestTag {
			get { return m_requestTag; }
			set { m_requestTag = value; }
		}

		public Action<HttpResponse> responseCallback {
			get { return m_responseCallback; }
			set { m_responseCallback = value; }
		}

		public Dictionary<String,String> headers {
			get { return m_headers; }
		}

		public void addHeader(String _header, String _value) {
			if (m_headers == null) {
				m_headers = new Dictionary<String,String>();
			}
			// Dictionary.Add throws ArgumentException when the same header name is added twice to
			// one request.
			m_headers.Add (_header, _value);
		}

	}

}
