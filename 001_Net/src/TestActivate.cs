/*
 * Logs each enable and disable of its object at error level, with a per-instance number given in
 * Awake order, the names, activeSelf and the current stack trace.
 */
using UnityEngine;
using System;


public class TestActivate : MonoBehaviour
{
	private uint m_handle;
	private static uint sm_handle = 0;

	// Use this for initialization
	void Awake()
	{
		m_handle = sm_handle++;
	}

	void OnEnable()
	{
		// The "d2" format pads the number, so handle 7 prints as "07".
		Debug.LogError("### OnEnable [" + m_handle.ToString("d2") + ", " + gameObject.name + ", " + gameObject.activeSelf + ", " + name + "]\n" + Environment.StackTrace);
	}

	void OnDisable()
	{
		Debug.LogError("### OnDisable[" + m_handle.ToString("d2") + ", " + gameObject.name + ", " + gameObject.activeSelf + ", " + name + "]\n" + Environment.StackTrace);
	}
}
