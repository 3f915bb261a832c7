/*
 * Null-tolerant typed readers over the libgss JSONObject. Each scalar getter takes a node, a
 * parent plus a key, or a parent plus an index. If the node is null or not available, it returns
 * 0, 0f, an empty string or false, so callers need not check for missing fields. The array readers
 * return null when the key is missing, not an array, or empty; otherwise they read each element
 * with the index getter.
 */
using UnityEngine;
using libgss;

namespace Net
{
	public class JSONHelper
	{
        static public bool IsAvailable(JSONObject _json)
        {
            return (_json != null && _json.available == true);
        }

        static public int GetInt(JSONObject _json, string _key)
        {
            return GetInt(GetJSONObject(_json, _key));
        }
        static public int GetInt(JSONObject _json, int _index)
        {
            return GetInt(GetJSONObjectInArray(_json, _index));
        }
        /// <summary>
        /// Numbers sent as strings are parsed, and int.TryParse leaves 0 on failure, so "42" gives
        /// 42 but "4.2" or "abc" gives 0.
        /// </summary>
        static public int GetInt(JSONObject _json)
        {
            int result = 0;
            if (_json != null && _json.available == true)
            {
                if (_json.IsString == true)
                {
                    int.TryParse(_json.toString(), out result);
                }
                else
                {
                    result = _json.toInt();
                }
            }
            return result;
        }

        /// <summary>
        /// Example: for {"ids":[1,"2"]}, the key "ids" gives {1, 2}; for [] or a missing key, it
        /// gives null rather than an empty array.
        /// </summary>
        static public int[] GetIntArray(JSONObject _json, string _key)
        {
            if (_json == null || _json.available == false)
            {
                return null;
            }
            JSONObject sub_json = _json.get(_key);
            if (sub_json == null || sub_json.available == false
                || sub_json.IsArray == false || sub_json.arraySize <= 0)
            {
                return null;
            }

            int[] result = new int[sub_json.arraySize];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = GetInt(sub_json, i);
            }
            return result;
        }

        static public float GetFloat(JSONObject _json, string _key)
        {
            return GetFloat(GetJSONObject(_json, _key));
        }
        static public float GetFloat(JSONObject _json, int _index)
        {
            return GetFloat(GetJSONObjectInArray(_json, _index));
        }
        /// <summary>
        /// String values are parsed with the invariant culture, so "3.5" gives 3.5 on any device
        /// locale; an unparsable string gives 0.
        /// </summary>
        static public float GetFloat(JSONObject _json)
        {
            float result = 0.0f;
            if (_json != null && _json.available == true)
            {
                if (_json.IsString == true)
                {
                    float.TryParse(_json.toString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                }
                else
                {
                    result = _json.toFloat();
                }
            }
            return result;
        }

        static public float[] GetFloatArray(JSONObject _json, string _key)
        {
            if (_json == null || _json.available == false)
            {
                return null;
            }
            JSONObject sub_json = _json.get(_key);
            if (sub_json == null || sub_json.available == false
                || sub_json.IsArray == false || sub_json.arraySize <= 0)
            {
                return null;
            }

            float[] result = new float[sub_json.arraySize];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = GetFloat(sub_json, i);
            }
            return result;
        }

        static public string GetString(JSONObject _json, string _key)
        {
            return GetString(GetJSONObject(_json, _key));
        }
        static public string GetString(JSONObject _json, int _index)
        {
            return GetString(GetJSONObjectInArray(_json, _index));
        }
        /// <summary>
        /// Calls toString on any available node, not only on string nodes.
        /// </summary>
        static public string GetString(JSONObject _json)
        {
            string result = string.Empty;
            if (_json != null && _json.available == true)
            {
                result = _json.toString();
            }
            return result;
        }

        static public string[] GetStringArray(JSONObject _json, string _key)
        {
            if (_json == null || _json.available == false)
            {
                return null;
            }
            JSONObject sub_json = _json.get(_key);
            if (sub_json == null || sub_json.available == false
                || sub_json.IsArray == false || sub_json.arraySize <= 0)
            {
                return null;
            }

            string[] result = new string[sub_json.arraySize];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = GetString(sub_json, i);
            }
            return result;
        }

        static public bool GetBool(JSONObject _json, string _key)
        {
            return GetBool(GetJSONObject(_json, _key));
        }
        static public bool GetBool(JSONObject _json, int _index)
        {
            return GetBool(GetJSONObjectInArray(_json, _index));
        }
        static public bool GetBool(JSONObject _json)
        {
            bool result = false;
            if (_json != null && _json.available == true)
            {
                result = _json.toBool();
            }
            return result;
        }

        static public bool[] GetBoolArray(JSONObject _json, string _key)
        {
            if (_json == null || _json.available == false)
            {
                return null;
            }
            JSONObject sub_json = _json.get(_key);
            if (sub_json == null || sub_json.available == false
                || sub_json.IsArray == false || sub_json.arraySize <= 0)
            {
                return null;
            }

            bool[] result = new bool[sub_json.arraySize];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = GetBool(sub_json, i);
            }
            return result;
        }

		static public int GetArrayCount(JSONObject _json)
		{
			return _json!=null ? _json.arraySize : 0;
		}
		/// <summary>
		/// Accepts object nodes as well as arrays, and checks the index against arraySize before
		/// calling get.
		/// </summary>
		static public JSONObject GetJSONObjectInArray(JSONObject _json, int _index)
		{
			return (_json!=null && (_json.IsArray || _json.IsObject) && _json.arraySize > _index) ? _json.get(_index) : null;
		}
		static public JSONObject GetJSONObject(JSONObject _json, string _key)
		{
			return _json!=null ? _json.get(_key) : null;
		}
        /// <summary>
        /// Follows the keys in order, requiring every node along the way to be an object; the last
        /// node is returned whatever its type. Example: keys "a" and "b" give _json["a"]["b"]. An
        /// empty key list returns _json unchanged, and a null key array returns null.
        /// </summary>
        static public JSONObject GetJSONObjectByKeyArray(JSONObject _json, params string[] _key_array)
        {
            if (_key_array == null)
            {
                return null;
            }
            JSONObject root_json = _json;
            foreach (string key in _key_array)
            {
                if (root_json == null || root_json.IsObject == false)
                {
                    return null;
                }
                root_json = root_json.get(key);
            }
            return root_json;
        }
	}
}
