/*
 * Wraps a LitJson JsonData value with lenient accessors and a hand-written serializer. Parsing
 * never throws: bad input yields a wrapper whose available is false. Lookups by key search nested
 * objects and arrays depth first, so a key can match deep inside the tree. Request classes build
 * bodies with set and add and render them through ToJsonString, while response classes read
 * replies through get, contains and the to* converters.
 */
using UnityEngine;
using LitJson;

namespace libgss {
	public class JSONObject
	{
		private JsonData m_data;
		public JSONObject() {
			m_data = new JsonData();
		}
		public JSONObject(string _data) {
			m_data = new JsonData (_data);
		}
		/// <summary>
		/// Shares the other wrapper's JsonData instance, so a change made through either wrapper
		/// shows in both.
		/// </summary>
		public JSONObject(JSONObject _json) {
			m_data = _json.m_data;
		}
		public JSONObject(JsonData _data) {
			m_data = _data;
		}

		public JsonData jsonData {
			get {
				return m_data;
			}
		}

		/// <summary>
		/// Any exception from LitJson is swallowed and yields a wrapper around null, so callers
		/// test available rather than comparing with null.
		/// </summary>
		public static JSONObject parse(string _data) {
			JsonData encodeData = null;
			try {
				encodeData = JsonMapper.ToObject<JsonData>(_data);
			} catch (System.Exception) {
				encodeData = null;
			}
			return new JSONObject (encodeData);
		}
		public static JSONObject NullObject {
			get {
				var json = new JsonData ();
				json.SetJsonType (JsonType.Object);
				return new JSONObject (json);
			}
		}

		public bool available {
			get {
				return m_data != null;
			}
		}

		public string toString() {
			return m_data.ToString();
		}

		public string toJson() {
			return m_data != null ? m_data.ToJson () : string.Empty;
		}

		public int toInt() {
			// Only integer-typed values convert; strings, doubles and other types give 0.
			if (m_data.IsInt) {
				return int.Parse (m_data.ToString ());
			}
			return 0;
		}

		public bool toBool() {
			if (m_data != null && m_data.IsBoolean) {
				return bool.Parse (m_data.ToString ());
			}
			return false;
		}
		public float toFloat() {
			if (m_data != null && (m_data.IsDouble || m_data.IsInt || m_data.IsLong)) {
				return float.Parse (m_data.ToString());
			}
			return 0.0f;
		}

		public bool contains(string _key) {
			return get (_key, m_data) != null;
		}

		public JSONObject get(string _key) {
			return get (_key, m_data);
		}
		
		public JSONObject get(int _index) {
			return new JSONObject(m_data[_index]);
		}

		/// <summary>
		/// For an object, the direct key is tried first and then each child is searched in order;
		/// for an array, each element is searched. Example: get("id") on {"a":{"id":3}} misses the
		/// direct lookup and finds 3 in child "a". A failing indexer lookup is caught and falls
		/// through to the child search.
		/// </summary>
		private JSONObject get(string _key, JsonData _json) {
			if (_json == null) {
				return null;
			}
			if (_json.IsArray) {
				for (int i = 0; i < _json.Count; i++) {
					JSONObject find = get (_key, _json [i]);
					if(find != null){
						return find;
					}
				}
				return null;
			} else if (_json.IsObject) {
				try {
					JsonData find = _json[_key];
					if (find != null) {
						return new JSONObject(find);
					}
				} catch(System.Exception) {
				}
				for (int i = 0; i < _json.Count; i++) {
					JSONObject find = get (_key, _json [i]);
					if(find != null){
						return find;
					}
				}
				return null;
			}
			return null;
		}
		

		public void set(string _key, object _value) {
			m_data [_key] = new JsonData (_value);
		}
		public void set(string _key, JSONObject _value) {
			m_data [_key] = _value.m_data;
		}

		public void add(object _value) {
			// A fresh JSONObject has no JSON type yet, and adding to it makes it an array. Adding
			// to an object or a scalar is silently ignored.
			if (m_data.IsArray || m_data.GetJsonType () == JsonType.None) {
				m_data.Add (_value);
			}
		}

		public void add(JSONObject _json) {
			if (m_data.IsArray || m_data.GetJsonType () == JsonType.None) {
				m_data.Add (_json.m_data);
			}
		}

		/// <summary>
		/// For an object this is the key count, which ToJsonString pairs with Keys. An array whose
		/// only element is null or untyped counts as empty, so [null] gives 0.
		/// </summary>
		public int arraySize {
			get {
				if (m_data == null) {
					return 0;
				}
				if (m_data.IsObject) {
					return m_data.Count;
				}
				if (!m_data.IsArray) {
					return 0;
				}
				if (m_data.Count == 1) {
					if (m_data [0] == null || m_data [0].GetJsonType () == JsonType.None) {
						return 0;
					}
				}
				return m_data.Count;
			}
		}

		public bool IsArray {
			get {
				return m_data != null && m_data.IsArray;
			}
		}

		public bool IsObject {
			get {
				if (m_data == null) {
					return true;
				}
				return m_data != null && m_data.IsObject;
			}
		}

		public bool IsString {
			get {
				return m_data != null && m_data.IsString;
			}
		}
		
		public string[] Keys {
			get {
				return m_data != null ? System.Linq.Enumerable.ToArray (System.Linq.Enumerable.Cast<string> (((System.Collections.IDictionary)m_data).Keys)) : null;
			}
		}

		/// <summary>
		/// Arrays and objects are rendered by recursing on each element, with the i-th value of an
		/// object paired with its i-th key. Strings and other values use LitJson's own output.
		/// Untyped values print as {} when _blacket is true and as nothing otherwise.
		/// </summary>
		public static string ToJsonString(JSONObject _json, string _key = null, bool _blacket = false) {
			string ret = string.Empty;
			if (_json == null) {
				return ret;
			}

			if (!string.IsNullOrEmpty (_key)) {
				ret += "\"" + _key + "\":";
			}

			if (_json.IsArray) {
				ret += "[";
				for (int i = 0; i < _json.arraySize; i++) {
					if (i > 0) {
						ret += ",";
					}
					JSONObject item = _json.get (i);
					ret += ToJsonString (item, null, _blacket);
				}
				ret += "]";
			} else if (_json.IsObject) {
				ret += "{";
				string[] keys = _json.Keys;
				for (int i = 0; i < _json.arraySize; i++) {
					if (i > 0) {
						ret += ",";
					}
					JSONObject obj = _json.get (i);
					ret += ToJsonString (obj, keys[i], _blacket);
				}
				ret += "}";
			} else if (_json.IsString) {
				ret += _json.toJson();
			} else if (_json.m_data == null) {
				ret += string.Empty;
			} else if (_json.m_data.GetJsonType () == JsonType.None) {
				ret += _blacket ? "{}" : string.Empty;
			} else {
				ret += _json.toJson ();
			}
			return ret;
		}
	}
}
