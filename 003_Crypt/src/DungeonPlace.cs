/*
 * Draws a dungeon route map of places laid out left to right, each with one or more stacked
 * floors, and moves a current-position marker across it. ConvertPlaceDirs turns a course's floor
 * counts into exit directions for each route part. Setup stores those directions, and PlaceSetup
 * clones one route part per floor, picking its sprite from sm_place_sprite or a mirrored match
 * shown through negative scale. MoveCurrent, UpdateClear and ShowArrow then update the marker, the
 * cleared checks and the arrows, while UpdateScroll keeps the marker in view. In Loading mode a
 * looping coroutine pulses a marker at each place until StopLoading, and every coroutine here
 * advances only through m_coroutiner in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DungeonPlace : MonoBehaviour {
	/// <summary>
	/// A sprite name plus the exits it draws; one entry may combine flags, such as Top|Right for a
	/// diagonal exit.
	/// </summary>
	public struct SpriteBase {
		public string m_name;
		public Dir[] m_dirs;
		public SpriteBase(string _name, params Dir[] _dirs) {
			m_name = _name;
			m_dirs = _dirs;
		}
	}
	public class SpriteInfo {
		public SpriteBase	m_sprite_base;
		public Vector2		m_size;
	}
	public struct PlaceSprite {
		public SpriteBase[] m_sprites;
		public PlaceSprite(SpriteBase[] _sprites) {
			m_sprites = _sprites;
		}
		/// <summary>
		/// Returns the first table entry whose exit count equals the list's and whose exits all
		/// occur in the list, either as drawn or after one of three mirrors. For {Left,
		/// Right|Bottom}, route5 fails as drawn and after the vertical flip, then matches after the
		/// horizontal flip. Returns null when nothing matches.
		/// </summary>
		public SpriteInfo GetSpriteFromDir(Dir[] _dir_list) {
			if(m_sprites == null) {
				return null;
			}
			foreach(SpriteBase sprite in m_sprites) {
				// IsCompare only checks that each sprite exit occurs in the list, so this
				// equal-count test is what stops {Right} from matching {Right, Left}.
				if(sprite.m_dirs.Length != _dir_list.Length) {
					continue;
				}
				MirrorInfo match_info = new MirrorInfo(sprite.m_dirs);
				bool is_match = false;
				MirrorInfo test_info = new MirrorInfo(sprite.m_dirs);
				if(test_info.IsCompare(_dir_list)) {
					match_info = test_info;
					is_match = true;
				}
				if(!is_match) {
					MirrorInfo[] mirrors = Mirror(sprite.m_dirs);
					for(int i = 0; i < mirrors.Length; ++i) {
						if(mirrors[i].IsCompare(_dir_list)) {
							match_info = mirrors[i];
							is_match = true;
							break;
						}
					}
				}
				if(is_match) {
					return GetSpriteInfo(sprite, match_info);
				}
			}
			return null;
		}
		private SpriteInfo GetSpriteInfo(SpriteBase _sprite, MirrorInfo _mirror_info) {
			// The base size is multiplied by the mirror signs, so a horizontal mirror gives (-100,
			// 90) and draws the sprite flipped.
			Vector2 size = new Vector2(100, 90);
			size.x *= _mirror_info.m_x;
			size.y *= _mirror_info.m_y;

			SpriteInfo info = new SpriteInfo();
			info.m_sprite_base	= _sprite;
			info.m_size			= size;
			return info;
		}
	}

	/// <summary>
	/// Order matters because the first match wins; other exit shapes are reached through the
	/// mirrors.
	/// </summary>
	private static readonly PlaceSprite sm_place_sprite = new PlaceSprite(new SpriteBase[] {
		new SpriteBase("route1", Dir.Right),
		new SpriteBase("route2", Dir.Right, Dir.Top | Dir.Right),
		new SpriteBase("route3", Dir.Right, Dir.Left),
		new SpriteBase("route4", Dir.Right, Dir.Left, Dir.Top | Dir.Right),
		new SpriteBase("route5", Dir.Right, Dir.Left | Dir.Bottom),
		new SpriteBase("route6", Dir.Right | Dir.Bottom, Dir.Left | Dir.Bottom),
		new SpriteBase("route7", Dir.Right, Dir.Left, Dir.Top | Dir.Right, Dir.Top | Dir.Left),
		new SpriteBase("route8", Dir.Left | Dir.Bottom),
	});

	/// <summary>
	/// Six places of one floor each, chained by Right and Left, so the two end places have a single
	/// exit.
	/// </summary>
	public static readonly Dir[][][] LOADING_DIRS = new Dir[][][] {
		new Dir[][] { new Dir[] { Dir.Right } },
		new Dir[][] { new Dir[] { Dir.Right, Dir.Left } },
		new Dir[][] { new Dir[] { Dir.Right, Dir.Left } },
		new Dir[][] { new Dir[] { Dir.Right, Dir.Left } },
		new Dir[][] { new Dir[] { Dir.Right, Dir.Left } },
		new Dir[][] { new Dir[] { Dir.Left } },
	};

	public struct DirInfo {
		public Dir	m_dir;
		public int	m_x;
		public int	m_y;
		public DirInfo(Dir _dir) {
			m_x = m_y = 1;
			m_dir = _dir;
		}
		public DirInfo(int _x, int _y, Dir _dir) {
			m_x = _x;
			m_y = _y;
			m_dir = _dir;
		}
	}
	/// <summary>
	/// An exit list after mirroring, with m_x and m_y holding the 1 or -1 signs later applied to
	/// the sprite size; the array constructor means no mirror.
	/// </summary>
	public struct MirrorInfo {
		public Dir[]	m_dires;
		public int		m_x;
		public int		m_y;
		public MirrorInfo(Dir[] _dires) {
			m_x = m_y = 1;
			m_dires = _dires;
		}

		/// <summary>
		/// A subset test that ignores order: true when every stored exit equals some entry of
		/// _dirs. It is false when nothing is stored and true for an empty stored list.
		/// </summary>
		public bool IsCompare(Dir[] _dirs) {
			if(m_dires == null) {
				return false;
			}
			for(int i = 0; i < m_dires.Length; ++i) {
				bool is_hit = false;
				foreach(Dir d in _dirs) {
					if(m_dires[i] == d) {
						is_hit = true;
						break;
					}
				}
				if(!is_hit) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Flags, so a diagonal exit is two bits; GetVecToDir yields None for a vector near zero.
	/// </summary>
	[System.FlagsAttribute]
	public enum Dir {
		None,
		Top		= 1 << 0,
		Left	= 1 << 1,
		Right	= 1 << 2,
		Bottom	= 1 << 3,
	}
	public enum Mode {
		Place,
		Loading,
	}

	
	/// <summary>
	/// Indexed [place][floor] to give the exit list of each route part.
	/// </summary>
	public Dir[][][] PlaceDirs			{ get; private set; }
	public int PlaceNum								{ get; private set; }
	public int PlaceIndex							{ get; private set; }
	public int PlaceSubIndex						{ get; private set; }
	public Mode PlaceMode							{ get; private set; }

	[SerializeField]	private DungeonMineMessage		m_Message							= null;
	/// <summary>
	/// Spacing of the grid: one width per place along x and one height per floor along y.
	/// </summary>
	[SerializeField]	private float					m_RoutePartsWidth					= 100;
	[SerializeField]	private float					m_RoutePartsHeight					= 70;
	/// <summary>
	/// Visible strip width used by UpdateScroll; with five or fewer places, each place takes a
	/// fifth of it.
	/// </summary>
	[SerializeField]	private float					m_RouteLength						= 600;
	[SerializeField]	private GameObject				m_PlaceParent						= null;
	[SerializeField]	private GameObject				m_RouteCurrent						= null;
	[SerializeField]	private GameObject				m_RouteTemplate						= null;
	[SerializeField]	private UISprite				m_SpritePosition					= null;
	[SerializeField]	private UISprite				m_SpriteTerm						= null;
	/// <summary>
	/// Templates indexed by floor of the last place; PlaceSetup clones one per floor there, so the
	/// array needs at least that many entries.
	/// </summary>
	[SerializeField]	private UISprite[]				m_SpriteBossIcon					= null;
	[SerializeField]	private GameObject				m_LoadingParent						= null;
	[SerializeField]	private GameObject				m_ArrowRT							= null;
	[SerializeField]	private GameObject				m_ArrowR							= null;
	[SerializeField]	private GameObject				m_ArrowRB							= null;
	[SerializeField]	private float					m_LoadAnimeChangeWaitTime			= 0.1f;
	[SerializeField]	private float					m_LoadAnimeEndWaitTime				= 0.2f;
	



	/// <summary>
	/// Read by the Loading coroutine at each step; clearing it ends the loop.
	/// </summary>
	private bool m_is_loading = false;

	private Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Cloned parts as [place][floor], built by PlaceSetup and read by UpdateClear and MoveCurrent.
	/// </summary>
	private GameObject[][] m_route_parts = null;


	private void Awake() {

	}
	private void Start() {
	}
	/// <summary>
	/// Without this MoveNext, the loading pulse, the delayed calls and the marker moves would not
	/// advance.
	/// </summary>
	private void Update() {
		m_coroutiner.MoveNext();
	}
	/// <summary>
	/// The message fades only in Loading mode, the one mode in which LoadingSetup fills it.
	/// </summary>
	public void Show(float _time = 0.25f) {
		TweenAlpha.Begin(gameObject, _time, 1);
		if(PlaceMode == Mode.Loading) {
			m_Message.Show(_time);
		}
	}
	public void Hide(float _time = 0.25f) {
		TweenAlpha.Begin(gameObject, _time, 0);
		if(PlaceMode == Mode.Loading) {
			m_Message.Hide(_time);
		}
	}
	/// <summary>
	/// With fewer than two places the call returns and keeps the earlier state. Place mode shows
	/// the marker; Loading mode hides it and uses the loading parent for pulsing markers.
	/// </summary>
	public void Setup(Mode _mode, Dir[][][] _dirs, int _place_idx, int _place_sub_idx) {
		if(_dirs.Length < 2) {
			return;
		}
		PlaceMode					= _mode;
		PlaceDirs					= _dirs;
		PlaceNum					= _dirs.Length;
		PlaceIndex					= _place_idx;
		PlaceSubIndex				= _place_sub_idx;
		if(PlaceMode == Mode.Place) {
			Common.Utility.SetActive(m_PlaceParent, true);
			Common.Utility.SetActive(m_LoadingParent, false);
			Common.Utility.SetActive(m_RouteCurrent, true);
			PlaceSetup();
		}
		else if(PlaceMode == Mode.Loading) {
			Common.Utility.SetActive(m_PlaceParent, true);
			Common.Utility.SetActive(m_LoadingParent, true);
			Common.Utility.SetActive(m_RouteCurrent, false);
			PlaceSetup();
			LoadingSetup();
		}

		SetupArrowAnimation(m_ArrowRT, m_ArrowR);
		SetupArrowAnimation(m_ArrowRB, m_ArrowR);
	}
	private void PlaceSetup() {
		List<GameObject> objs = new List<GameObject>();
		foreach(Transform tf in m_PlaceParent.transform) {
			// Only earlier clones are removed, since each new clone is named "route" below; the
			// marker and other children stay.
			if(tf.name == "route") {
				objs.Add(tf.gameObject);
			}
		}
		foreach(GameObject obj in objs) {
			Destroy(obj);
		}
		m_route_parts = null;
		foreach(UISprite icon in m_SpriteBossIcon) {
			Common.Utility.SetActive(icon, false);
		}

		float x = 0;
		float y = 0;
		// Place i sits at x = i * width and floor j at y = j * height, so with 100 and 70, place 2
		// floor 1 lands at (200, 70).
		m_route_parts = new GameObject[PlaceDirs.Length][];
		for(int i = 0; i < PlaceDirs.Length; ++i) {
			y = 0;
			m_route_parts[i] = new GameObject[PlaceDirs[i].Length];
			for(int j = 0; j < PlaceDirs[i].Length; ++j) {
				GameObject obj = Instantiate(m_RouteTemplate) as GameObject;
				Common.Utility.SetActive(obj, true);
				obj.name = "route";
				Common.Utility.ResetTransform(obj.transform, m_PlaceParent.transform);
				obj.transform.localPosition = new Vector3(x, y, 0);
				if(obj.GetComponent<UIPanel>() != null) {
					Destroy(obj.GetComponent<UIPanel>());
				}
				UISprite sprite = Common.Utility.FindComponentChildren<UISprite>("parts", obj);
				SetSpriteDir(sprite, PlaceDirs[i][j]);

				// Each part's "check" gets its own TweenPopup instance, and its SyncTransform
				// follows that instance's scale; MoveCurrent later replays this TweenScale.
				var check_obj = Common.Utility.FindChildren("check", obj, false);
				Common.Utility.ResetTransform(check_obj.transform, obj.transform);
				SyncTransform sync = check_obj.GetComponent<SyncTransform>();
				TweenScale tr_scale = MenuResourceManager.CreateGameObject("TweenPopup").GetComponent<TweenScale>();
				Common.Utility.ResetTransform(tr_scale.transform, check_obj.transform);
				sync.SyncScale = tr_scale.transform;


				// Boss icons go only on the last place in Place mode, one per floor, offset from
				// the part sprite and one depth higher so they draw over it.
				if(PlaceMode == Mode.Place && i == PlaceDirs.Length - 1) {
					var obj_icon = Instantiate(m_SpriteBossIcon[j]) as UISprite;
					obj_icon.enabled = true;
					obj_icon.transform.parent = obj.transform;
					obj_icon.transform.localScale = new Vector3(63, 63, 1);
					obj_icon.transform.localPosition = sprite.transform.localPosition + new Vector3(21.5f, -9, -5);
					Common.Utility.SetActive(obj_icon, true);
					obj_icon.depth = sprite.depth + 1;
				}
				y += m_RoutePartsHeight;
				m_route_parts[i][j] = obj;
			}
			x += m_RoutePartsWidth;
		}

		// The marker uses the same grid as the parts; UpdateScroll then shifts the whole map.
		m_RouteCurrent.transform.localPosition = new Vector3(m_RoutePartsWidth * PlaceIndex, m_RoutePartsHeight * PlaceSubIndex, 0);
		UpdateScroll();
	}
	
	private void LoadingSetup() {
		// The result includes the parent's own transform, which is skipped; everything else is
		// destroyed, clearing markers from an earlier loading run.
		Transform[] trans = m_LoadingParent.GetComponentsInChildren<Transform>();
		if(trans != null) {
			foreach(Transform tr in trans) {
				if(!tr) {
					continue;
				}
				if(tr == m_LoadingParent.transform) {
					continue;
				}
				Destroy(tr.gameObject);
			}
		}

		string msg = GameDataManager.SystemText.SearchTextString("dug_menu_mine_msg", 2);
		m_Message.Setup(DungeonMineMessage.Mode.Normal, msg);
	}
	/// <summary>
	/// Copies curve, end points, style and duration from _base's first TweenPosition, so the
	/// diagonal arrow moves like the straight one; it returns early when a tween is missing.
	/// </summary>
	public void SetupArrowAnimation(GameObject _target, GameObject _base) {
		Debug.Log("[BEGIN]SetupArrowAnimation:" + _target.name + ", " + _base.name);
		
		if(!_target || !_base) {
			return;
		}
		TweenPosition base_tp = _base.GetComponentInChildren<TweenPosition>();
		TweenPosition target_tp = _target.GetComponentInChildren<TweenPosition>();
		if(!base_tp || !target_tp) {
			return;
		}
		target_tp.animationCurve		= base_tp.animationCurve;
		target_tp.from					= base_tp.from;
		target_tp.to					= base_tp.to;
		target_tp.style					= base_tp.style;
		target_tp.duration				= base_tp.duration;
		Debug.Log("[END]SetupArrowAnimation:" + _target.name + ", " + _base.name);
	}

	/// <summary>
	/// Pairs place i with _course.PointList[i]. A check shows only on places before the current
	/// point's place, and only on the floor that point recorded; for example, at current place 3,
	/// places 0 to 2 each show one check. All others are hidden and shrunk to 0.001.
	/// </summary>
	public void UpdateClear(DungeonState.Course _course) {
		if(PlaceMode != Mode.Place) {
			return;
		}
		byte cur_point_id = _course.CurrentPointId;
		int cur_place_index = _course.GetPlaceIndex(cur_point_id);
		for(int i = 0; i < m_route_parts.Length; ++i) {
			var point = _course.PointList[i];
			int place_index = _course.GetPlaceIndex(point.Id);
			
			for(int j = 0; j < m_route_parts[i].Length; ++j) {
				var type_obj = Common.Utility.FindChildren("check", m_route_parts[i][j], false);
				UISprite sprite_check = type_obj.GetComponentInChildren<UISprite>();
				if(cur_place_index > place_index && point.PlaceSubIndex == j) {
					sprite_check.enabled = true;
				}
				else {
					sprite_check.enabled = false;
					type_obj.transform.localScale = new Vector3(0.001f, 0.001f, 1);
				}
			}
		}
	}

	public void PlayLoading() {
		m_is_loading = true;
		m_coroutiner.Start(Loading());
	}
	public void StopLoading() {
		m_is_loading = false;
	}
	/// <summary>
	/// Places PlaceNum marker clones along y = 0 with their "position" alpha at 0. Each round fades
	/// them in one by one, with the change wait between them, then adds the end wait and repeats;
	/// with six places, 0.1 and 0.2, a round lasts about 0.8 s.
	/// </summary>
	private IEnumerator Loading() {
		GameObject[] point_list = new GameObject[PlaceNum];
		for(int i = 0; i < PlaceNum; ++i) {
			point_list[i] = Instantiate(m_RouteCurrent) as GameObject;
			Common.Utility.SetActive(point_list[i], true);
			if(point_list[i].GetComponent<UIPanel>() != null) {
				Destroy(point_list[i].GetComponent<UIPanel>());
			}
			Common.Utility.ResetTransform(point_list[i].transform, m_LoadingParent.transform);
			point_list[i].name = i.ToString("d2");
			point_list[i].transform.localPosition = new Vector3(m_RoutePartsWidth * i, 0, 0);
			UIWidget widget = Common.Utility.FindComponentChildren<UISprite>("position", point_list[i]);
			widget.alpha = 0;
		}
		while(true) {
			for(int i = 0; i < point_list.Length; ++i) {
				if(!m_is_loading) {
					break;
				}
				var alpha = Common.Utility.FindComponentChildren<TweenAlpha>("position", point_list[i]);
				alpha.Reset();
				alpha.Play(true);
				bool is_wait = true;
				// The delayed call runs on the same coroutiner and clears the flag; the loop below
				// yields frames until then, or until loading stops.
				m_coroutiner.Start(Common.Enumerator.DelayCall(
					() => {
						is_wait = false;
					}, 
					m_LoadAnimeChangeWaitTime
				));
				while(is_wait && m_is_loading) {
					yield return null;
				}
			}
			// The inner break leaves only the for loop; this exit lets the clones below be
			// destroyed.
			if(!m_is_loading) {
				break;
			}
			bool is_end_wait = true;
			m_coroutiner.Start(Common.Enumerator.DelayCall(
				() => {
					is_end_wait = false;
				},
				m_LoadAnimeEndWaitTime
			));
			while(is_end_wait && m_is_loading) {
				yield return null;
			}
		}
		foreach(GameObject obj in point_list) {
			Destroy(obj);
		}
	}

	/// <summary>
	/// When no sprite matches, the part keeps the template's sprite and scale.
	/// </summary>
	private void SetSpriteDir(UISprite _sprite, Dir[] _dir_list) {
		SpriteInfo info = sm_place_sprite.GetSpriteFromDir(_dir_list);
		if(info == null) {
			return;
		}
		_sprite.spriteName = info.m_sprite_base.m_name;
		_sprite.transform.localScale = new Vector3(info.m_size.x, info.m_size.y, 1);
	}

	public void MoveCurrent(int _place_idx, int _place_sub_idx, float _move_time) {
		// This reads PlaceIndex before it is overwritten, so the check that pops in after 0.5 s
		// belongs to the part being left. It fires only when moving to a higher place or another
		// floor.
		if(PlaceIndex < _place_idx || PlaceSubIndex != _place_sub_idx) {
			var check_obj = Common.Utility.FindChildren("check", m_route_parts[PlaceIndex][PlaceSubIndex], false);
			m_coroutiner.Start(Common.Enumerator.DelayCall(() => {
				UISprite sprite_check = check_obj.GetComponentInChildren<UISprite>();
				if(sprite_check != null) {
					sprite_check.enabled = true;
				}
				TweenScale tween_check = check_obj.GetComponentInChildren<TweenScale>();
				if(tween_check != null) {
					tween_check.Reset();
					tween_check.Play(true);
				}
			}, 0.5f));
		}


		PlaceIndex = _place_idx;
		PlaceSubIndex = _place_sub_idx;

		// The move starts from the marker's current spot, even mid-move, and scrolls the map at
		// every step.
		Vector3 begin = m_RouteCurrent.transform.localPosition;
		Vector3 end = new Vector3(m_RoutePartsWidth * _place_idx, m_RoutePartsHeight * _place_sub_idx, 0);
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(
			(object p, float r) => {
				m_RouteCurrent.transform.localPosition = Vector3.Lerp(begin, end, r);
				UpdateScroll();
			},
			null,
			_move_time
		));
	}

	/// <summary>
	/// Chooses one arrow by floor change: current 0 to next 1 shows m_ArrowRT, a lower next floor
	/// shows m_ArrowRB, and the same floor shows m_ArrowR. A negative next index hides all three.
	/// </summary>
	public void ShowArrow(int _cur_sub_idx, int _next_sub_idx) {
		float base_alpha= 0;
		float dest_alpha = 0;
		float src_alpha = 0;
		if(_next_sub_idx >= 0) {
			int d = _next_sub_idx - _cur_sub_idx;
			if(d > 0) {
				src_alpha = 1f;
			}
			else if(d < 0) {
				dest_alpha = 1f;
			}
			else {
				base_alpha = 1f;
			}
		}
		SetArrowAlpha(m_ArrowRT, src_alpha);
		SetArrowAlpha(m_ArrowRB, dest_alpha);
		SetArrowAlpha(m_ArrowR, base_alpha);
	}

	private void SetArrowAlpha(GameObject _target, float _to) {
		if(!_target) {
			return;
		}
		TweenAlpha alpha = _target.GetComponentInChildren<TweenAlpha>();
		if(!alpha) {
			return;
		}
		// Skips when already fading toward _to, so repeated calls don't restart a running fade;
		// otherwise it fades from the present alpha.
		if(Mathf.Approximately(alpha.to, _to)) {
			return;
		}
		alpha.from	= alpha.alpha;
		alpha.to	= _to;
		alpha.Reset();
		alpha.Play(true);
	}

	/// <summary>
	/// Past five places the map scrolls: with length 600, width 100 and 8 places, marker x 300
	/// gives 0, x 600 gives -100, and from x 700 it stays at -200. With five or fewer places the
	/// map is centred: four places with a term scale y of 40 give len 520.
	/// </summary>
	public void UpdateScroll() {
		if(PlaceNum > 5) {
			float route_deg = 0;
			if(m_RouteCurrent.transform.localPosition.x > m_RouteLength - m_RoutePartsWidth) {
				if(m_RouteCurrent.transform.localPosition.x < (PlaceNum - 1) * m_RoutePartsWidth) {
					route_deg = m_RouteLength - m_RoutePartsWidth - m_RouteCurrent.transform.localPosition.x;
				}
				else {
					route_deg = m_RouteLength - m_RoutePartsWidth - (PlaceNum - 1) * m_RoutePartsWidth;
				}
			}
			transform.localPosition = new Vector3(route_deg, 0);
		}
		else {
			float len = (m_RouteLength / 5) * PlaceNum + (m_SpriteTerm.transform.localScale.y * 0.5f * 2);
			float x = (Common.UI.ScreenSize.x - len) * 0.5f;
			transform.localPosition = new Vector3(x, 0);
		}
	}

	/// <summary>
	/// Turns exits into vectors and applies three 180° rotations. About x flips y, about y flips x,
	/// and the combined one flips both. Rotating (1, 1) gives the size signs (1, -1), (-1, 1) and
	/// (-1, -1).
	/// </summary>
	private static MirrorInfo[] Mirror(Dir[] _dirs) {
		Vector2[] vecs = new Vector2[_dirs.Length];
		for(int i = 0; i < _dirs.Length; ++i) {
			vecs[i] = GetDirToVec(_dirs[i]);
		}
		Quaternion[] rotations = new Quaternion[] {
			Quaternion.Euler(180, 0, 0),
			Quaternion.Euler(0, 180, 0),
			Quaternion.Euler(180, 180, 0),
		};
		MirrorInfo[] mirrors = new MirrorInfo[rotations.Length];
		for(int i = 0; i < rotations.Length; ++i) {
			MirrorInfo info = new MirrorInfo();
			info.m_dires = new Dir[_dirs.Length];
			for(int j = 0; j < _dirs.Length; ++j) {
				Vector2 vec = rotations[i] * (Vector3)vecs[j];
				info.m_dires[j] = GetVecToDir(vec);
			}
			Vector2 scale = rotations[i] * (Vector3)Vector2.one;
			info.m_x = Mathf.RoundToInt(scale.x);
			info.m_y = Mathf.RoundToInt(scale.y);
			mirrors[i] = info;
		}
		return mirrors;
	}

	/// <summary>
	/// When both opposite flags are set, the later test wins.
	/// </summary>
	private static Vector2 GetDirToVec(Dir _dir) {
		Vector2 vec = Vector2.zero;
		if((_dir & Dir.Left) != 0) {
			vec.x = -1;
		}
		if((_dir & Dir.Right) != 0) {
			vec.x = 1;
		}
		if((_dir & Dir.Top) != 0) {
			vec.y = -1;
		}
		if((_dir & Dir.Bottom) != 0) {
			vec.y = 1;
		}
		return vec;
	}

	private static Dir GetVecToDir(Vector2 _dir) {
		Dir dir = Dir.None;
		// The 0.1 margin absorbs the small float error left by the quaternion rotation.
		if(_dir.x < -0.1f) {
			dir |= Dir.Left;
		}
		if(_dir.x > 0.1f) {
			dir |= Dir.Right;
		}
		if(_dir.y < -0.1f) {
			dir |= Dir.Top;
		}
		if(_dir.y > 0.1f) {
			dir |= Dir.Bottom;
		}
		return dir;
	}

	/// <summary>
	/// Floor counts [1, 2, 1] give: place 0 {Right, Top|Right}; place 1 floor 0 {Left, Right} and
	/// floor 1 {Left|Bottom, Right|Bottom}; place 2 {Left, Top|Left}, which is route2 mirrored.
	/// </summary>
	public static Dir[][][] ConvertPlaceDirs(DungeonState.Course _course) {
		int[] floor_nums = new int[_course.PointList.Length];
		for(int i = 0; i < _course.PointList.Length; ++i) {
			var point = _course.PointList[i];
			floor_nums[i] = point.FloorNum;
		}
		Dir[][][] place_dirs = new Dir[floor_nums.Length][][];
		for(int i = 0; i < floor_nums.Length; ++i) {
			Dir[][] floor_dirs = new Dir[floor_nums[i]][];
			for(int j = 0; j < floor_dirs.Length; ++j) {
				List<Dir> dirs = new List<Dir>();
				if(i > 0) {
					// Floor 0 always links straight back to the previous place.
					if(j == 0) {
						dirs.Add(Dir.Left);
					}
					// Diagonals go only on upper floors, or on a place with one floor, and they
					// point toward the side with fewer floors.
					if(j > 0 || floor_dirs.Length == 1) {
						if(floor_nums[i] > floor_nums[i - 1]) {
							dirs.Add(Dir.Left | Dir.Bottom);
						}
						else if(floor_nums[i] < floor_nums[i - 1]) {
							dirs.Add(Dir.Top | Dir.Left);
						}
						else if(j > 0) {
							if(!dirs.Exists(x => x == Dir.Left)) {
								dirs.Add(Dir.Left);
							}
						}
					}
				}
				// The same rules mirrored for the exit to the next place; the last place gets
				// none.
				if(i < floor_nums.Length - 1) {
					if(j == 0) {
						dirs.Add(Dir.Right);
					}
					if(j > 0 || floor_dirs.Length == 1) {
						if(floor_nums[i] > floor_nums[i + 1]) {
							dirs.Add(Dir.Right | Dir.Bottom);
						}
						else if(floor_nums[i] < floor_nums[i + 1]) {
							dirs.Add(Dir.Top | Dir.Right);
						}
						else if(j > 0) {
							if(!dirs.Exists(x => x == Dir.Right)) {
								dirs.Add(Dir.Right);
							}
						}
					}
				}
				floor_dirs[j] = dirs.ToArray();
			}
			place_dirs[i] = floor_dirs;
		}
		return place_dirs;
	}
}
