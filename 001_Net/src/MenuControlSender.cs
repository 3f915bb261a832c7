/*
 * Forwards UI input events from this object to a Receiver object under method names that can be
 * set per object. MenuControlSender receives OnPress, OnClick, OnDrag and OnDrop. It passes each
 * one, with an object[] of this GameObject plus the event data, to the static
 * MenuControlSenderManager, which calls Receiver.SendMessage; the manager's lifecycle hooks only
 * check for null. Clicks and drops are dropped when the shared ExcludeFunc returns true for the
 * sender.
 */
using UnityEngine;

public class MenuControlSender : MonoBehaviour
{
	[SerializeField]
	public GameObject Receiver = null;

	/// <summary>
	/// An empty name turns off forwarding for that event.
	/// </summary>
	[SerializeField]
	public string PressFuncName = "OnPress";

	[SerializeField]
	public string ClickFuncName = "OnClick";

	[SerializeField]
	public string DragFuncName = "OnDrag";

	[SerializeField]
	public string DropFuncName = "OnDrop";

	void Awake()
	{
		MenuControlSenderManager.Awake(gameObject);
	}

	void Start()
	{
		MenuControlSenderManager.Start(gameObject);
	}

	void Update()
	{
		MenuControlSenderManager.Update(gameObject);
	}

	void LateUpdate()
	{
		MenuControlSenderManager.LateUpdate(gameObject);
	}

	void OnDestroy()
	{
		MenuControlSenderManager.OnDestroy(gameObject);
	}

	void OnEnable()
	{
		MenuControlSenderManager.OnEnable(gameObject);
	}

	void OnDisable()
	{
		MenuControlSenderManager.OnDisable(gameObject);
	}

	void OnPress(bool _pressed)
	{
		// The array reaches the receiver as a single argument, so its handler takes an object[]
		// laid out as [sender, pressed].
		MenuControlSenderManager.OnPress(gameObject,
			Receiver, PressFuncName, new object[] { gameObject, _pressed });
	}

	void OnClick()
	{
		MenuControlSenderManager.OnClick(gameObject,
			Receiver, ClickFuncName, new object[]{ gameObject });
	}

	void OnDrag(Vector2 _delta)
	{
		MenuControlSenderManager.OnDrag(gameObject,
			Receiver, DragFuncName, new object[] { gameObject, _delta });
	}

	void OnDrop(GameObject _obj)
	{
		MenuControlSenderManager.OnDrop(gameObject,
			Receiver, DropFuncName, new object[] { gameObject, _obj });
	}
}


public class MenuControlSenderManager
{
	/// <summary>
	/// Shared by every sender; null means nothing is excluded. Press and drag ignore it.
	/// </summary>
	static private System.Func<GameObject, bool> m_check_exclude = null;

	static public System.Func<GameObject, bool> ExcludeFunc
	{
		get { return m_check_exclude; }
		set { m_check_exclude = value; }
	}

	static public void Awake(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void Start(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void Update(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void LateUpdate(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void OnDestroy(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void OnEnable(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void OnDisable(GameObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
	}

	static public void OnPress(GameObject _obj, GameObject _reciver, string _func_name, object _param)
	{
		if (_reciver == null || string.IsNullOrEmpty(_func_name))
		{
			return;
		}

		// With DontRequireReceiver, a Receiver without the method is skipped without an error.
		_reciver.SendMessage(_func_name, _param, SendMessageOptions.DontRequireReceiver);
	}

	static public void OnClick(GameObject _obj, GameObject _reciver, string _func_name, object _param)
	{
		if (_reciver == null || string.IsNullOrEmpty(_func_name))
		{
			return;
		}

		if (m_check_exclude != null && m_check_exclude(_obj))
		{
			return;
		}

		_reciver.SendMessage(_func_name, _param, SendMessageOptions.DontRequireReceiver);
	}

	static public void OnDrag(GameObject _obj, GameObject _reciver, string _func_name, object _param)
	{
		if (_reciver == null || string.IsNullOrEmpty(_func_name))
		{
			return;
		}

		_reciver.SendMessage(_func_name, _param, SendMessageOptions.DontRequireReceiver);
	}

	static public void OnDrop(GameObject _obj, GameObject _reciver, string _func_name, object _param)
	{
		if (_reciver == null || string.IsNullOrEmpty(_func_name))
		{
			return;
		}

		if (m_check_exclude != null && m_check_exclude(_obj))
		{
			return;
		}

		_reciver.SendMessage(_func_name, _param, SendMessageOptions.DontRequireReceiver);
	}
}
