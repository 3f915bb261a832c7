/*
 * Creates up to three DungeonEventIcon clones from a template, one for each CreateInfo, and
 * returns handles whose idx equals the array slot. Animation requests are kept in a static Status
 * that every instance shares. ReserveShowAnime and ReserveCheckAnime write to it, and ShowIcon
 * reads it to start each icon with a staggered delay, then clears it. ReserveCheckAnime searches
 * the current icons, so it needs CreateIcons to have run first.
 */
using UnityEngine;

public class DungeonEventIconRoot : MonoBehaviour
{
	public class Handle
	{
		public int idx;

		public Handle(int _idx)	{ idx = _idx; }
	}

	public enum IconType
	{
		None = -1,
		Ques = 2,
		Box  = 3,
		Mine = 4,
	}

	public class Status
	{
		/// <summary>
		/// Set through ReserveShowAnime. It decides whether uncleared icons fade and scale in on
		/// the next ShowIcon.
		/// </summary>
		public bool   show_anime_reserved;
		/// <summary>
		/// The icon whose check mark animates on the next ShowIcon. It is matched by idx, not by
		/// reference.
		/// </summary>
		public Handle check_anime_target;

		public void Reset() {
			show_anime_reserved = false;
			check_anime_target  = null;
		}
	}

	public struct CreateInfo
	{
		public IconType type;
		public int      sprite_idx;
		public bool     is_clear;

		public CreateInfo(IconType _type, int _sprite_idx = 0, bool _is_clear = false) {
			type       = _type;
			sprite_idx = _sprite_idx;
			is_clear   = _is_clear;
		}
	}

	[System.Serializable]
	public class TypeSet {
		public IconType type;
		public UIAtlas  atlas;
		public string[] sprite;
		public Vector2  size;
	}

	/// <summary>
	/// Any CreateInfo entries beyond this count are ignored.
	/// </summary>
	public const int MAX_ICON_NUM = 3;

	[SerializeField]
	DungeonEventIconRoot.TypeSet[] m_type_set;
	[SerializeField]
	DungeonEventIcon  m_icon_base;
	DungeonEventIcon[] m_icon_array;
	[SerializeField]
	float m_anime_delay_base = 0.2f;

	/// <summary>
	/// Because this is static, a reservation made through one root is seen by any other root's
	/// ShowIcon.
	/// </summary>
	private static Status s_status = new Status();
	public bool IsAnimeReserved { get { return s_status.show_anime_reserved; } }

	public Status EvtIconStatus {
		get { return s_status; }
	}

	public Handle[] CreateIcons(CreateInfo[] _infos) {
		// Existing icons are destroyed first, even when the input is null or empty and the method
		// returns null.
		DeleteAll();
		if(_infos == null) {
			return null;
		}

		// For example, five infos give three icons and three handles.
		int num = Mathf.Min(_infos.Length, MAX_ICON_NUM);
		if(num == 0) {
			return null;
		}

		m_icon_array = new DungeonEventIcon[num];
		Handle[] handles = new Handle[num];

		for(int i = 0; i < num; i++) {
			handles[i]     = new Handle(i);
			m_icon_array[i] = Instantiate(m_icon_base) as DungeonEventIcon;
			// A failed clone still keeps its handle, and its slot is left null.
			if(m_icon_array[i] == null) {
				continue;
			}
			m_icon_array[i].gameObject.SetActive(true);

			m_icon_array[i].transform.parent			    = transform;
			// This uses the first TypeSet whose type matches, or null if none matches.
			TypeSet s                                       = SearchTypeSet(_infos[i].type);
			m_icon_array[i].Setup(handles[i], s, _infos[i]);
		}

		return handles;
	}

	public void DeleteAll() {
		if(m_icon_array == null) {
			return;
		}
		for(int i = 0; i < m_icon_array.Length; i++) {
			Destroy(m_icon_array[i].gameObject);
			m_icon_array[i] = null;
		}
		m_icon_array = null;
	}

	public void ReserveShowAnime(bool _reserve) {
		s_status.show_anime_reserved = _reserve;
	}

	public void ReserveCheckAnime(IconType _type) {
		s_status.check_anime_target = SearchCheckTarget(_type);
	}

	public void ShowIcon() {
		if(m_icon_array == null) {
			return;
		}
		for(int i = 0; i < m_icon_array.Length; i++) {
			// Only the icon whose idx matches the reserved check target gets the check animation.
			bool ck = (s_status.check_anime_target != null) && (m_icon_array[i].Handle.idx == s_status.check_anime_target.idx);
			// Delays are stagger steps of 0.2. With a base of 0.2, icons 0, 1 and 2 start at 0.2,
			// 0.4 and 0.6.
			m_icon_array[i].ShowIcon(m_anime_delay_base + 0.2f * i, s_status.show_anime_reserved, ck);
		}
		// Reservations are one-shot: they are cleared after a single ShowIcon pass.
		s_status.show_anime_reserved = false;
		s_status.check_anime_target  = null;
	}

	// ---------------------------------------------------------------- private methods

	TypeSet SearchTypeSet(IconType _type) {
		foreach(TypeSet s in m_type_set) {
			if(s.type == _type) {
				return s;
			}
		}
		return null;
	}

	DungeonEventIcon GetIcon(Handle _handle) {
		// An index at or beyond the cap returns null. Any other index reads the array directly.
		if(_handle.idx >= MAX_ICON_NUM) {
			return null;
		}
		return m_icon_array[_handle.idx];
	}

	Handle SearchCheckTarget(IconType _type) {
		if(m_icon_array == null) {
			return null;
		}
		for(int i = 0; i < m_icon_array.Length; i++) {
			// This picks the first icon of the type that is not yet cleared, which is the one
			// whose check mark will animate.
			if(m_icon_array[i].Type == _type && m_icon_array[i].IsClear == false) {
				return m_icon_array[i].Handle;
			}
		}
		return null;
	}
}
