/*
 * Static helpers for a Unity game: login-day time math, seeded shuffles and random slot tables,
 * Transform and GameObject lookups, layer and active-state changes, reflection field copy and type
 * lookup, tag stripping, and half-width/full-width character conversion. The two seeded random
 * helpers follow the same sequence: save UnityEngine.Random.seed, reseed it with the caller's
 * value so one seed gives one order, then write the saved value back before returning. The
 * conversion helpers read two rows of one system text entry, row 0 for half-width and row 1 for
 * full-width characters, and pair the characters by position. Type lookup tries the game assembly,
 * then the plugin assembly, then the bare name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Common
{
	/// <summary>
	/// C#用の関数はここに追加する
	/// アッセンブリ参照でprojectから使用可能です。  
	/// </summary>
	public class Utility
	{
		// ゲームクラスを獲得するアセンブリ名
		public const string ASSEMBLY_NAME_GAME = "Assembly-CSharp";
		// プラグインクラスを獲得するアセンブリ名
		public const string ASSEMBLY_NAME_PLUGINS = "Assembly-CSharp-firstpass";
		// SystemText.xml の半角全角対応表を取りますCRC
		private static readonly uint SYS_HANZEN_CRC = CRC.CRC32("sys_hanzen");

		/// <summary>
		/// UNIX エポック計算用に利用する基準となる日付を定義する
		/// 国際時を求める算出のための定数
		/// </summary>
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 次のログイン時間を取得（デフォルトですと次の4時）
		/// </summary>
		/// <param name="_date_time"></param>
		/// <param name="_login_hour"></param>
		/// <returns></returns>
		public static DateTime ToNextLoginTime(DateTime _date_time, int _login_hour = 4)
		{
			// Builds the login moment on the same calendar day as the input, dropping minutes and
			// seconds; _login_hour must be 0 to 23 or the DateTime constructor throws.
			var today = new DateTime(_date_time.Year,
					  _date_time.Month,
					  _date_time.Day,
					  _login_hour, 0, 0);

			// The comparison is strict, so a time exactly on the login hour returns itself. With
			// the default hour 4: 02:30 gives 04:00 the same day, and 05:00 gives 04:00 the next
			// day.
			if (_date_time > today)
			{
				return today.AddDays(1.0);
			}
			return today;
		}

		/// <summary>
		/// ログイン時間を求める曜日を返すます（デフォルトですと次の4時）
		/// </summary>
		/// <param name="_login_hour"></param>
		/// <returns></returns>
		public static DayOfWeek GetDayOfWeekWithLoginTime(int _login_hour = 4)
		{
			// Stepping back one day from the next login moment gives the day whose login period is
			// now running. At 02:00 on a Tuesday the next login is Tuesday 04:00, so this returns
			// Monday; at 05:00 Tuesday the next is Wednesday 04:00, so it returns Tuesday.
			DateTime date_time = (ToNextLoginTime(System.DateTime.Now, _login_hour) - TimeSpan.FromDays(1.0f));
			DayOfWeek dayofweek = date_time.DayOfWeek;
			return dayofweek;
		}

		/// <summary>
		/// 指定したSeed値でリストの順開始を入れ替える
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="_src_ary"></param>
		/// <param name="_seed"></param>
		/// <returns></returns>
		public static TValue[] LotShaffleArray<TValue>(IEnumerable<TValue> _src_ary, int _seed)
		{
			if (_src_ary == null)
			{
				return null;
			}

			// The global seed is saved here and written back at the end.
			int seed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = _seed;

			// 配列からランダムにItemを取り出すものを作成
			int id = 0;
			List<int> id_list = new List<int>();
			List<TValue> item_list = new List<TValue>();
			// Copies the input once, so any IEnumerable is enumerated a single time; id_list holds
			// positions into item_list. An empty input gives an empty array.
			foreach (TValue val in _src_ary)
			{
				id_list.Add(id++);
				item_list.Add(val);
			}

			// シャッフル配列を取得
			List<TValue> val_list = new List<TValue>();
			while (id_list.Count > 0)
			{
				// Draws a random remaining position; Random.Range with int bounds excludes the
				// upper bound. Remove drops it by value, which works because each position appears
				// once.
				int index = id_list[UnityEngine.Random.Range(0, id_list.Count)];
				val_list.Add(item_list[index]);
				id_list.Remove(index);
			}

			UnityEngine.Random.seed = seed;
			return val_list.ToArray();
		}

		/// <summary>
		/// Transformの位置、回転、拡縮をリセットします
		/// </summary>
		/// <param name="_trans"></param>
		public static void ResetTransform(Transform _trans, Transform _parent = null)
		{
			// A null parent keeps the current parent. Assigning parent keeps the world pose, but
			// the next three lines overwrite the local values anyway.
			if (_parent != null)
			{
				_trans.parent = _parent;
			}

			_trans.localPosition = Vector3.zero;
			_trans.localRotation = Quaternion.identity;
			_trans.localScale = Vector3.one;
		}

		/// <summary>
		/// Transform情報の複製
		/// </summary>
		/// <param name="_src"></param>
		/// <param name="_dest"></param>
		public static void CopyTransform(Transform _src, Transform _dest)
		{
			// Either argument null makes the call do nothing. Only local values are copied, so the
			// world pose of _dest still depends on its own parent.
			if (_src == null || _dest == null)
			{
				return;
			}
			_dest.localPosition = _src.localPosition;
			_dest.localRotation = _src.localRotation;
			_dest.localScale = _src.localScale;
		}

		/// <summary>
		/// 親を変更する
		/// </summary>
		/// <param name="_trans"></param>
		/// <param name="_parent"></param>
		public static void ChangeParent(Transform _trans, Transform _parent)
		{
			// Assigning Transform.parent keeps the world pose and rewrites the local values;
			// saving and restoring them keeps the same local offsets under the new parent instead.
			Vector3 backupLocalPositon = _trans.localPosition;
			Quaternion backupLocalRotation = _trans.localRotation;
			Vector3 backupLocalScale = _trans.localScale;

			_trans.parent = _parent;
			_trans.localPosition = backupLocalPositon;
			_trans.localRotation = backupLocalRotation;
			_trans.localScale = backupLocalScale;
		}

		/// <summary>
		/// GameObject以下から名前検索
		/// </summary>
		/// <param name="_name">検索する名前</param>
		/// <param name="_game_object">検索対象以下をObject.GetComponents()する</param>
		/// <returns></returns>
		public static GameObject FindChildren(string _name, GameObject _game_object, bool _is_include_inactive = false)
		{
			if (_game_object == null)
			{
				return null;
			}

			// The root is checked before its descendants, so it wins a name tie.
			if (_game_object.name == _name)
			{
				return _game_object;
			}

			// The returned array includes the root itself and lists objects depth-first; inactive
			// objects are skipped unless _is_include_inactive is true. The first name match is
			// returned.
			Transform[] trans_list = _game_object.GetComponentsInChildren<Transform>(_is_include_inactive);
			if (trans_list != null)
			{
				foreach (Transform trans in trans_list)
				{
					if (trans.name == _name)
					{
						return trans.gameObject;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// 特定GameObject以下から名前検索,コンポーネント付きサーチ
		/// </summary>
		/// <param name="_name">検索する名前</param>
		/// <param name="_game_object">検索対象以下をObject.GetComponents()する</param>
		/// <returns></returns>
		public static TValue FindComponentChildren<TValue>(string _name, GameObject _game_object, bool _is_include_inactive = false) where TValue : Component
		{
			if (_game_object == null)
			{
				return default(TValue);
			}

			// A root with the right name but without the component does not end the search; the
			// descendants are checked next.
			if (_game_object.name == _name)
			{
				TValue comp = _game_object.GetComponent<TValue>();
				if (comp != null)
				{
					return comp;
				}
			}

			Transform[] trans_list = _game_object.GetComponentsInChildren<Transform>(_is_include_inactive);
			if (trans_list != null)
			{
				foreach (Transform trans in trans_list)
				{
					// A name match without a TValue component is skipped and the search continues,
					// so the result is the first object that has both the name and the component.
					if (trans.name == _name)
					{
						TValue comp = trans.GetComponent<TValue>();
						if (comp != null)
						{
							return comp;
						}
					}
				}
			}

			return default(TValue);
		}

		/// <summary>
		/// バトルラウンド中の順番固定ランダムパラメータ取得
		/// </summary>
		/// <param name="_seed"></param>
		/// <param name="_num"></param>
		/// <returns></returns>
		public static T[] GetRandomParamTable<T>(int _seed, int _num, int _max, T _default, params T[] _params)
		{
			int seed = Random.seed;
			Random.seed = _seed;

			// slot_order becomes a seeded permutation of 0.._num-1, built by drawing each entry
			// from the slots not yet taken.
			List<int> slot_order = new List<int>();
			List<int> param_index_list = new List<int>();

			for (int i = 0; i < _num; i++)
			{
				slot_order.Add(i);
			}

			List<int> remaining_slots = new List<int>(slot_order.ToArray());

			for (int i = 0; i < slot_order.Count; i++)
			{
				int r_num = Random.Range(0, remaining_slots.Count);

				if (slot_order[i] != remaining_slots[r_num])
				{
					slot_order[i] = remaining_slots[r_num];
				}

				remaining_slots.RemoveAt(r_num);
			}

			for (int i = 0; i < _params.Length; i++)
			{
				param_index_list.Add(i);
			}

			// Randomly drops parameters until at most _max remain. A _max of 0 or less drops all
			// of them, leaving every slot at _default.
			for (int i = 0; i < _params.Length; i++)
			{
				if (param_index_list.Count <= _max)
				{
					break;
				}
				int r_num = Random.Range(0, param_index_list.Count);
				param_index_list.RemoveAt(r_num);
			}

			T[] result = new T[_num];
			for (int i = 0; i < _num; i++)
			{
				result[i] = _default;
			}

			// Walks the slots in permuted order, giving each one a distinct remaining parameter
			// until none are left. Example: _num 5, _max 2, params A,B,C. One parameter is
			// dropped, say B. With slot_order 3,0,4,1,2 the result is A or C at index 3, the other
			// at index 0, and _default elsewhere.
			foreach (int slot in slot_order)
			{
				if (param_index_list.Count <= 0)
				{
					break;
				}
				int r_num = Random.Range(0, param_index_list.Count);
				result[slot] = _params[param_index_list[r_num]];
				param_index_list.Remove(param_index_list[r_num]);
			}

			Random.seed = seed;
			return result;
		}

		/// <summary>
		/// クラスフィールドを共同項目のみコピーします
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <param name="_src"></param>
		/// <param name="_dest"></param>
		/// <returns></returns>
		public static T2 CopyField<T1, T2>(T1 _src, T2 _dest)
		{
			// Uses the static types T1 and T2, not the runtime types, so fields that exist only on
			// a derived runtime type are not seen.
			Type src_type = typeof(T1);
			Type dest_type = typeof(T2);
			FieldInfo[] field_list = src_type.GetFields();
			foreach (FieldInfo field in field_list)
			{
				FieldInfo dest_field = dest_type.GetField(field.Name);
				// A field is copied only when the destination has a public field with the same
				// name and exactly the same type. A null source value is skipped, so the
				// destination keeps its own value.
				if (dest_field != null && field.FieldType == dest_field.FieldType)
				{
					var value = field.GetValue(_src);
					if (value != null)
					{
						dest_field.SetValue(_dest, value);
					}
				}
			}
			return _dest;
		}

		/// <summary>
		/// 親を辿って指定したコンポーネントを取得します
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="_obj"></param>
		/// <returns></returns>
		public static TValue GetComponentParent<TValue>(GameObject _obj) where TValue : Component
		{
			// Starts at the parent, so a component on _obj itself is ignored; the nearest ancestor
			// that has one wins.
			Transform parent = _obj.transform.parent;
			for (; parent != null; parent = parent.parent)
			{
				TValue comp = parent.GetComponent<TValue>();
				if (comp != null)
				{
					return comp;
				}
			}
			return default(TValue);
		}

		/// <summary>
		/// 子のレイヤーを変更します
		/// </summary>
		/// <param name="_go"></param>
		/// <param name="_layer"></param>
		public static void ChangeLayerInChildren(GameObject _go, int _layer)
		{
			if (_go == null)
			{
				return;
			}

			_go.layer = _layer;
			// Only _go and its direct children are changed; grandchildren keep their layer, unlike
			// ChangeLayerInChildrenAll.
			int child_num = _go.transform.childCount;

			for (int i = 0; i < child_num; i++)
			{
				Transform trans = _go.transform.GetChild(i);
				if (trans == null)
				{
					continue;
				}

				trans.gameObject.layer = _layer;
			}
		}

		/// <summary>
		/// 全ての子のレイヤーを変更します
		/// </summary>
		/// <param name="_go"></param>
		/// <param name="_layer"></param>
		public static void ChangeLayerInChildrenAll(GameObject _go, int _layer)
		{
			if (_go == null)
			{
				return;
			}

			// Recurses depth-first through every descendant, setting children before their parent.
			int child_num = _go.transform.childCount;

			for (int i = 0; i < child_num; i++)
			{
				ChangeLayerInChildrenAll(_go.transform.GetChild(i).gameObject, _layer);
			}

			_go.layer = _layer;
		}

		/// <summary>
		///  指定文字列のタグを削除する
		/// </summary>
		/// <param name="_str"></param>
		/// <returns></returns>
		public static string RemoveTag(string _str)
		{
			string new_str = _str;
			// The lazy match runs from an opening < or [ to the nearest > or ], and the brackets
			// may be mixed. It needs at least one character inside, so "<>" is kept. Example:
			// "[ff0000]Hi[-]" becomes "Hi".
			Regex reg = new Regex("[<\\[].+?[>\\]]");
			MatchCollection match = reg.Matches(new_str);
			foreach (Match m in match)
			{
				// Replace removes every occurrence of the matched text in the string, not only the
				// matched position.
				new_str = new_str.Replace(m.Value, string.Empty);
			}

			return new_str;
		}

		/// <summary>
		/// 半角文字列を全角文字列に変換
		/// </summary>
		/// <param name="_str"></param>
		/// <returns></returns>
		public static string HalfToWide(string _str, params char[] _ban_swap_char)
		{
			// Row 0 is the half-width list and row 1 the full-width list of the sys_hanzen entry;
			// position k in one row maps to position k in the other.
			string half_char_list = GameDataCommon.SystemText.SearchTextString(SYS_HANZEN_CRC, 0);
			string wide_char_list = GameDataCommon.SystemText.SearchTextString(SYS_HANZEN_CRC, 1);

			if (string.IsNullOrEmpty(half_char_list) || string.IsNullOrEmpty(wide_char_list))
			{
				return _str;
			}

			/// 半角文字列の文字数と全角文字列の文字数で長さが合わなければ変換動作がおかしくなるので不正チェック
			/// 文字と文字を一対一に変換するので文字数が同じでなければならない
			if (half_char_list.Length != wide_char_list.Length)
			{
				return _str;
			}

			// Builds a duplicate-free list of characters that must be left as they are.
			var ban_char_list = new List<char>();
			foreach (var ban_char in _ban_swap_char)
			{
				if (!ban_char_list.Exists(x => (x == ban_char)))
				{
					ban_char_list.Add(ban_char);
				}
			}

			string result = _str;
			// Walks the original string and, for each convertible character, replaces all of its
			// occurrences in the result. A repeated character is already converted the first time,
			// so later passes change nothing.
			foreach (char half_char in _str)
			{
				int half_char_index = half_char_list.IndexOf(half_char);
				if (half_char_index >= 0 && !ban_char_list.Exists(x => (x == half_char)))
				{
					result = result.Replace(half_char_list[half_char_index], wide_char_list[half_char_index]);
				}
			}
			return result;
		}

		/// <summary>
		/// 全角文字列を半角文字列に変換
		/// </summary>
		/// <param name="_str"></param>
		/// <returns></returns>
		public static string WideToHalf(string _str, params char[] _ban_swap_char)
		{
			// Same table and rules as HalfToWide, with the two rows used in the opposite
			// direction.
			string half_char_list = GameDataCommon.SystemText.SearchTextString(SYS_HANZEN_CRC, 0);
			string wide_char_list = GameDataCommon.SystemText.SearchTextString(SYS_HANZEN_CRC, 1);

			if (string.IsNullOrEmpty(half_char_list) || string.IsNullOrEmpty(wide_char_list))
			{
				return _str;
			}

			/// 半角文字列の文字数と全角文字列の文字数で長さが合わなければ変換動作がおかしくなるので不正チェック
			/// 文字と文字を一対一に変換するので文字数が同じでなければならない
			if (half_char_list.Length != wide_char_list.Length)
			{
				return _str;
			}

			var ban_char_list = new List<char>();
			foreach (var ban_char in _ban_swap_char)
			{
				if (!ban_char_list.Exists(x => (x == ban_char)))
				{
					ban_char_list.Add(ban_char);
				}
			}

			string result = _str;
			foreach (char wide_char in _str)
			{
				// A full-width character found at position k in row 1 becomes the character at
				// position k in row 0.
				int wide_char_index = wide_char_list.IndexOf(wide_char);
				if (wide_char_index >= 0 && !ban_char_list.Exists(x => (x == wide_char)))
				{
					result = result.Replace(wide_char_list[wide_char_index], half_char_list[wide_char_index]);
				}
			}
			return result;
		}

		/// <summary>
		/// 2つの配列に共通する要素があるかどうか
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="_ary01"></param>
		/// <param name="_ary02"></param>
		/// <returns></returns>
		public static bool ContainsArrayElement<T>(T[] _ary01, T[] _ary02)
		{
			// Null or empty arrays return false. Otherwise every pair is compared with Equals, so
			// the cost grows with the product of the two lengths.
			if (_ary01 == null || _ary02 == null)
			{
				return false;
			}

			foreach (T element01 in _ary01)
			{
				foreach (T element02 in _ary02)
				{
					if (element01.Equals(element02))
					{
						return true;
					}
				}
			}
			return false;
		}

		#region ActiveSet周辺

		/// <summary>
		/// GameObject用　SetActiveを使用する前に
		/// 差分チェック
		/// </summary>
		/// <param name="_obj"></param>
		/// <param name="_is_active"></param>
		public static void SetActive(GameObject _obj, bool _is_active)
		{
			// UnityEngine.Object's bool conversion also treats destroyed objects as false. The
			// activeSelf check skips the call when the state already matches.
			if (_obj && _obj.activeSelf != _is_active)
			{
				_obj.SetActive(_is_active);
			}
		}

		/// <summary>
		/// Component用
		/// 　SetActiveを使用する前に差分チェック
		/// </summary>
		/// <param name="_comp"></param>
		/// <param name="_is_active"></param>
		public static void SetActive(Component _comp, bool _is_active)
		{
			// Acts on the component's GameObject, not on the component itself.
			if (_comp && _comp.gameObject.activeSelf != _is_active)
			{
				_comp.gameObject.SetActive(_is_active);
			}
		}

		/// <summary>
		/// MonoBehavior用　
		/// 差分チェック
		/// </summary>
		/// <param name="_comp"></param>
		/// <param name="_enabled"></param>
		public static void SetEnabled(MonoBehaviour _comp, bool _enabled)
		{
			// Changes enabled only when it differs from the requested value.
			if (_comp && _comp.enabled != _enabled)
			{
				_comp.enabled = _enabled;
			}
		}

		#endregion ActiveSet周辺

		/// <summary>
		/// AddComponent
		/// 存在チエックをしてないればAddComponentを行います
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="go"></param>
		/// <returns></returns>
		public static T AddComponentNoDuplication<T>(GameObject go) where T : Component
		{
			// Returns an existing component of type T when there is one, so at most one is added
			// by this call.
			T com = go.GetComponent<T>();
			if (com == null)
			{
				com = go.AddComponent<T>();
			}

			return com;
		}

		/// <summary>
		/// AddComponentNoDuplicationのアクティブをなければ一度アクティブ状態にして、getcomponentし再度非アクティブ状態にするものです
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="go"></param>
		/// <returns></returns>
		public static T AddComponentNoDuplicationCheckActive<T>(GameObject go) where T : Component
		{
			// The original activeSelf is saved so the object can be made inactive again at the
			// end.
			bool backup_active = go.activeSelf;
			go.SetActive(true);

			// Still inactive in the hierarchy after SetActive(true) means an ancestor is inactive.
			// The object is then detached to the scene root for the AddComponent, so the new
			// component is added to an active object; Unity runs Awake on a component only when
			// its object is active.
			bool active_self = go.activeInHierarchy;
			Transform parent = go.transform.parent;

			if (!active_self)
			{
				go.transform.parent = null;
			}

			T com = AddComponentNoDuplication<T>(go);

			if (!active_self)
			{
				// Reattaches to the saved parent; assigning parent keeps the world pose.
				go.transform.parent = parent;
			}

			if (!backup_active)
			{
				go.SetActive(false);
			}
			return com;
		}

		/// <summary>
		/// キャストをしてT型に変換して返す
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="_val"></param>
		/// <returns></returns>
		public static TValue StaticCast<TValue>(object _val)
		{
			// dataが入っていれえばそれをキャストして返す
			return _val != null ? (TValue)System.Convert.ChangeType(_val, typeof(TValue)) : default(TValue);
		}

		/// <summary>
		/// DLL依存しないtypeのgetを行います
		/// </summary>
		/// <param name="_name"></param>
		/// <returns></returns>
		public static Type GetTypeNoDependOnDLL(string _name)
		{
			// Null or empty names return null.
			if (string.IsNullOrEmpty(_name))
			{
				return null;
			}

			// A name that already contains either assembly name is treated as assembly-qualified
			// and resolved as given. This is a substring test, so the assembly name may appear
			// anywhere in the string.
			if ((_name.IndexOf(ASSEMBLY_NAME_GAME) >= 0) || (_name.IndexOf(ASSEMBLY_NAME_PLUGINS) >= 0))
			{
				return Type.GetType(_name);
			}

			Type type = null;

			// Firstpassのプログラムで取得できない
			type = Type.GetType(_name + ", " + ASSEMBLY_NAME_GAME);
			// The game assembly is tried first, so a type name found there wins over the plugin
			// assembly.
			if (type != null)
			{
				return type;
			}

			type = Type.GetType(_name + ", " + ASSEMBLY_NAME_PLUGINS);
			if (type != null)
			{
				return type;
			}

			// A bare name searches only the calling assembly and the core library.
			type = Type.GetType(_name);
			if (type != null)
			{
				return type;
			}

			return null;
		}
	}
}
