/*
 * Describes one server action: a caller-assigned id, an action name and named JSON arguments that
 * ActionRequest writes into its batch.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

namespace libgss {
	public abstract class Action
	{
		private int m_id;

		public int id
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public abstract string actionName { get; }
		public abstract Dictionary<string, JSONObject> args {
			get;
		}

	}
}
