/*
 * Builds and drives a one-day turtle race whose layout is chosen from the race start time, so the
 * same start time gives the same layout. Setup must run first. It picks one race entry, works out
 * each turtle's selection and departure order, and spawns one turtle per data entry from the
 * template supplied through Property. Each UpdateTurtleRace call then turns the current time into
 * a 0 to 1 progress rate, passes alpha and rate to every turtle, and ranks the turtles by MoveRate
 * to set NowSeqNo. Before Setup has run, an update does nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;
using static GameDataCommon;

public class FieldTurtleRace : MonoBehaviour {
	private const string ROUTE_ANIME_NAME = "route";
	
	private FieldTurtleRaceProperty main;
	
	private FieldTurtle[] m_turtle_list;
	private float m_rate;
	private float m_alpha = 1.0f;
	private GDSTurtleRace.Race m_race_data;
	private DateTime m_begin_time = DateTime.MinValue;
	
	// Use this for initialization
	void Awake () {
	}
	
	public FieldTurtleRaceProperty Property {
		set { main = value; }
	}

	public float Alpha {
		get { return m_alpha; }
		set { m_alpha = value; }
	}
	
	/// <summary>
	/// Runs the begin time's ticks, as little-endian bytes, through CRC32, so a given begin time
	/// yields the same seed and therefore the same race choice and shuffle.
	/// </summary>
	public int RandomSeed{
		get{
			byte[] _bytes = BitConverterEx.GetBytes(m_begin_time.Ticks, BitConverterEx.Endian.LITTLE);
			return (int)CRC.CRC32(_bytes);
		}
	}

	public DateTime BeginTime {
		get { return m_begin_time; }
	}
	/// <summary>
	/// The race window is fixed at exactly one day after BeginTime.
	/// </summary>
	public DateTime EndTime {
		get {
			DateTime _e = m_begin_time;
			_e += TimeSpan.FromDays(1);
			return _e;
		}
	}
	
	public float MoveRate {
		get {
			return m_rate;
		}
	}
	
	/// <summary>
	/// _sel_seq_no and _ret_seq_no list turtle indices in order, and each index's position in an
	/// array becomes that turtle's selection or departure order.
	/// </summary>
	public void Setup(GDSTurtleRace _turtle_race, GameObject _race_anime, DateTime _begin_time, int[] _sel_seq_no, int[] _ret_seq_no){
		m_begin_time = _begin_time;
	
		//---------------------------------------------------
		//
		//	ランダムでレースデータを取得

		m_race_data = _turtle_race.RaceList[GetRandom(0, _turtle_race.RaceList.Length)];

		//---------------------------------------------------
		//
		//	選択順リストを展開
		//		各亀への選択順を配列化する

		int[] _sel_seq_num = new int[m_race_data.data_list.Length];
		// Inverts the selection list: for turtle i it stores the first position j holding i, or
		// keeps -1. For example, {2,0} gives turtle 0 -> 1, turtle 1 -> -1 and turtle 2 -> 0.
		for(int i = 0;i < _sel_seq_num.Length;i++){
			_sel_seq_num[i] = -1;
			for(int j = 0;j < _sel_seq_no.Length;j++){
				if(i == _sel_seq_no[j]){
					_sel_seq_num[i] = j;
					break;
				}
			}
		}
			
		//---------------------------------------------------
		//
		//	出発順リストを展開
		//
		//		・配列に格納されたインデックスが出発順になる。
		//		・遅れている場合は、未選択の亀を前に追いやる
		//
		int[] _ret_seq_num = new int[m_race_data.data_list.Length];
		for(int i = 0;i < _ret_seq_num.Length;i++){
			_ret_seq_num[i] = -1;
			for(int j = 0;j < _ret_seq_no.Length;j++){
				if(i == _ret_seq_no[j]){
					_ret_seq_num[i] = j;
					break;
				}
			}
		}
		// Turtles missing from the departure list are gathered here and later get departure slots
		// after the listed ones.
		List<int> _except_list = new List<int>();
		for (int i = 0; i < _ret_seq_num.Length; i++) {
			if(_ret_seq_num[i] < 0){
				_except_list.Add(i);
			}
		}
		
		//	出発済みの亀の数
		int _delay = _ret_seq_num.Length - _except_list.Count;
		
		List<int> _rand_list = new List<int>();
		while(_except_list.Count > 0){
			int idx = _except_list[GetRandom(0, _except_list.Count)];
			_rand_list.Add(idx);
			_except_list.Remove(idx);
		}
		
		// Shuffled unlisted turtles take consecutive slots, starting at the number of listed ones.
		// For example, with 5 turtles and 2 listed, the other three get slots 2, 3 and 4 in
		// shuffled order.
		int _num = _delay;
		for (int i = 0; i < _rand_list.Count; i++) {
			_ret_seq_num[_rand_list[i]] = _num;
			_num++;
		}

		m_turtle_list = new FieldTurtle[m_race_data.data_list.Length];
		for (int i = 0; i < m_turtle_list.Length; i++) {
			// 亀
			FieldTurtleProperty _property = Instantiate (main.TemplateTurtle) as FieldTurtleProperty;
			Utility.ResetTransform (_property.transform, transform);
			Utility.SetActive (_property, true);
			foreach(var _child in _property.GetComponentsInChildren<Transform>(true)){
				_child.gameObject.layer = gameObject.layer;
			}
			
			// 選択順　出発順は初期化時に与える
			FieldTurtle _turtle = _property.GetComponent<FieldTurtle> ();
			_turtle.Setup(i, _sel_seq_num[i], _ret_seq_num[i], m_race_data, Instantiate(_race_anime) as GameObject);
			
			m_turtle_list[i] = _turtle;
		}
		
		// The sort list holds the same turtle objects, so sorting it later changes the ranks
		// without reordering m_turtle_list.
		m_sort_list.Clear();
		m_sort_list.AddRange(m_turtle_list);
	}
	
	public void UpdateTurtleRace(DateTime _now_time, Quaternion _rot_quat){
		if(m_turtle_list == null){
			return;
		}
		
		DateTime _now = _now_time;

		// 全体の時間経過
		m_rate = GetTimeRate(_now);

		// 各亀の移動確率を更新
		foreach (var turtle in m_turtle_list) {
			if(turtle == null){
				continue;
			}
			turtle.Alpha = m_alpha;
			turtle.AnimeRate = m_rate;
			turtle.UpdateTurtle(_rot_quat);
		}
		
		// 最新状態でソートを行う
		m_sort_list.Sort((x, y) =>{
			// Sorts in descending order, so the turtle with the highest MoveRate gets NowSeqNo 0.
			return y.MoveRate.CompareTo(x.MoveRate);
		});
		
		// ソート順を現在の順位として設定
		for (int i = 0; i < m_sort_list.Count; i++) {
			m_sort_list[i].NowSeqNo = i;
		}
	}

	/// <summary>
	/// Seeds Unity's global generator with RandomSeed for a single draw and then sets the previous
	/// seed back, so each result depends only on the begin time and the range.
	/// </summary>
	private int GetRandom(int _min, int _max){
		var _seed = UnityEngine.Random.seed;
		UnityEngine.Random.seed = RandomSeed;
		var _r = UnityEngine.Random.Range(_min, _max);
		UnityEngine.Random.seed = _seed;
		return _r;
	}

	/// <summary>
	/// Returns linear progress through the one-day window, clamped to 0 before it and 1 after it.
	/// For example, 6 hours after BeginTime gives 6/24 = 0.25.
	/// </summary>
	private float GetTimeRate(DateTime _now_time) {

		if(BeginTime == EndTime){
			return 0.0f;
		}

		// 範囲外
		if (_now_time < BeginTime) {
			return 0.0f;
		}
		if (_now_time > EndTime) {
			return 1.0f;
		}

		// 範囲内
		long _total = EndTime.Ticks - BeginTime.Ticks;
		long _now_d = _now_time.Ticks - BeginTime.Ticks;
		
		double _r = _now_d / (double)_total;
		return (float)_r;
	}
	
	
	//---------------------------------------------------
	//
	//	ソート関連
	//
	private List<FieldTurtle> m_sort_list = new List<FieldTurtle>();
}
