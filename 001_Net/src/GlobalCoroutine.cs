/*
 * Runs coroutines on a separate host GameObject tied to another object. Each routine is wrapped so
 * that it ends once that object is destroyed and pauses while it is inactive in the hierarchy.
 * Update destroys the host when the object is gone.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class GlobalCoroutine : MonoBehaviour {

	private const string	ObsoleteMessage	= "使用禁止";
	private GameObject		m_attach_object;

	[Obsolete( ObsoleteMessage, true )]
	public new Coroutine StartCoroutine_Auto( IEnumerator routine ){ return base.StartCoroutine_Auto(routine) ;}

    private void Update()
    {
        if (!m_attach_object)
        {
            Destroy(this.gameObject);
        }
    }

    public Coroutine StartCoroutine( IEnumerator routine ){ return base.StartCoroutine( CoroutineControl( routine ) ); }
	public Coroutine StartCoroutine(string methodName)
	{
		// GetType on the attached GameObject gives the GameObject type, so the name is looked up
		// among that type's public methods; returns null when none matches.
		MethodInfo mi =	m_attach_object.GetType().GetMethod(methodName);
		return (mi != null) ? StartCoroutine((IEnumerator)mi.Invoke(m_attach_object, new object[0])) : null;
	}
	public Coroutine StartCoroutine(string methodName, object value)
	{
		MethodInfo mi =	m_attach_object.GetType().GetMethod(methodName);
		return (mi != null) ? StartCoroutine((IEnumerator)mi.Invoke(m_attach_object, new object[]{value})) : null;
	}

	private IEnumerator CoroutineControl(IEnumerator _routine)
	{
		while( m_attach_object && _routine.MoveNext() )
		{
			// Checked after MoveNext, so a step already ran before the pause; this waits before
			// handing over that step's yield value.
			while( m_attach_object.activeInHierarchy == false ){ yield return null; }
			yield return _routine.Current;
        }
	}

	public static GlobalCoroutine CreateCoroutine( GameObject _attach_obj )
	{
		GameObject gc		= new GameObject("GlobalCoroutine[" + _attach_obj.name  + "]");

		GlobalCoroutine	gc_script	= gc.AddComponent<GlobalCoroutine>();
		gc_script.m_attach_object		= _attach_obj;

		return gc_script;
	}
}
