public class RouteSearch<TKey> {
	public delegate bool DelegateCheckEnable(TKey _key);

	public delegate bool DelegateCheckConnect(TKey _key1, TKey _key2, out float _cost);

	public class Node {
		public TKey key = default(TKey);
		public int search_cnt = -1;
		public float cost = -1;
	}

	private DelegateCheckEnable m_check_enable_func;

	private DelegateCheckConnect m_check_connect_func;

	private System.Collections.Generic.Dictionary<TKey, Node> m_node_list = new System.Collections.Generic.Dictionary<TKey, Node>();

	public RouteSearch(TKey[] _key_list) {
		foreach(TKey key in _key_list) {
			if(m_node_list.ContainsKey(key) == false) {
				Node node_data = new Node();
				node_data.key = key;
				m_node_list.Add(key, node_data);
			}
		}
	}

	public DelegateCheckEnable CheckEnableFunc {
		get {
			return m_check_enable_func;
		}

		set {
			m_check_enable_func = value;
		}
	}

	public DelegateCheckConnect CheckConnectFunc {
		get {
			return m_check_connect_func;
		}

		set {
			m_check_connect_func = value;
		}
	}

	/// <summary>
	/// Returns keys from start to goal inclusive, or null if either key is unknown or the goal is
	/// unreachable. Costs are cleared before the search, so earlier calls leave nothing behind.
	/// </summary>
	public TKey[] Search(TKey _from_key, TKey _to_key) {
		if(m_node_list.ContainsKey(_from_key) == false) {
			return null;
		}
		Node from_node = m_node_list[_from_key];
		from_node.cost = 0;

		if(m_node_list.ContainsKey(_to_key) == false) {
			return null;
		}
		Node to_node = m_node_list[_to_key];

		// Resetting here overwrites the zero set on the start node above; CalcNodeCost sets it to
		// zero again on its first call.
		foreach(Node node in m_node_list.Values) {
			node.search_cnt = -1;
			node.cost = -1;
		}

		float result_min_cost = float.MaxValue;
		// 再帰呼出しで目的ノードへの最短コストをだす.
		CalcNodeCost(from_node, to_node, from_node, 0, ref result_min_cost);

		if(result_min_cost == float.MaxValue) {
			return null;
		}

		System.Collections.Generic.Stack<TKey> stack_data = new System.Collections.Generic.Stack<TKey>();
		stack_data.Push(to_node.key);
		float check_cost = result_min_cost;
		int check_cnt = to_node.search_cnt;
		Node next_node = to_node;
		// Walks back from the goal, each step taking a linked node reached in fewer steps whose
		// recorded cost plus the link's cost makes the current one, so the route returned is the one
		// whose cost was found.
		while(System.Object.ReferenceEquals(next_node, from_node) == false) {
			Node[] connect_list;
			float[] connect_cost;
			SearchLinkNode(next_node, out connect_list, out connect_cost);
			float min_cost = float.MaxValue;
			for(int ii = 0; ii < connect_list.Length; ++ii) {
				Node node = connect_list[ii];
				// Negative cost means the node was never reached by the search, so it cannot be
				// part of the path.
				if(node.cost >= 0 && node.search_cnt < check_cnt && node.cost + connect_cost[ii] <= check_cost + 0.0001f) {
					if(node.cost < min_cost) {
						min_cost = node.cost;
						next_node = node;
					}
				}
			}
			if(min_cost != float.MaxValue) {
				stack_data.Push(next_node.key);
				check_cost = next_node.cost;
				check_cnt = next_node.search_cnt;
			}
		}

		return stack_data.ToArray();
	}

	/// <summary>
	/// Scans every node against the connect callback, so each call costs one callback per node.
	/// With no callback set, it returns zero links.
	/// </summary>
	private int SearchLinkNode(Node _from_object, out Node[] _node_list, out float[] _len_list) {
		System.Collections.Generic.List<Node> link_node_list = new System.Collections.Generic.List<Node>();
		System.Collections.Generic.List<float> link_len_list = new System.Collections.Generic.List<float>();

		if(m_check_connect_func != null) {
			foreach(Node link_node in m_node_list.Values) {
				// 自分自身は除く.
				if(_from_object.key.Equals(link_node.key) == true) {
					continue;
				}
				float check_len = 0;
				if(m_check_connect_func(_from_object.key, link_node.key, out check_len) == true) {
					link_node_list.Add(link_node);
					link_len_list.Add(check_len);
				}
			}
		}
		_node_list = link_node_list.ToArray();
		_len_list = link_len_list.ToArray();
		return link_node_list.Count;
	}

	/// <summary>
	/// Depth-first search that revisits a node only when a path reaches it at lower cost.
	/// With edge costs of zero or more this prunes loops; the cost stored on each node ends as the
	/// cheapest found, and search_cnt as one more than that of the node it was reached from.
	/// </summary>
	private bool CalcNodeCost(Node _from_node, Node _to_node, Node _cur_node, float _cur_cost, ref float _min_cost) {
		_cur_node.cost = _cur_cost;

		if(System.Object.ReferenceEquals(_cur_node, _to_node) == true) {
			if(_min_cost > _cur_cost) {
				_min_cost = _cur_cost;
			}
			return true;
		}
		Node[] link_node;
		float[] link_len;
		int link_cnt = SearchLinkNode(_cur_node, out link_node, out link_len);
		for(int ii = 0; ii < link_cnt; ++ii) {
			if(m_check_enable_func != null) {
				// 移動できない地点は避ける.
				if(m_check_enable_func(link_node[ii].key) == false) {
					continue;
				}
			}
			float tmp_cost = _cur_cost + link_len[ii];

			// 探索済みかつコストが良くないならスキップ.
			if(link_node[ii].cost >= 0 && tmp_cost >= link_node[ii].cost) {
				continue;
			}
			link_node[ii].search_cnt = _cur_node.search_cnt + 1;
			CalcNodeCost(_from_node, _to_node, link_node[ii], tmp_cost, ref _min_cost);
		}
		return false;
	}
}
