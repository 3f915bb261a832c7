/*
 * Holds inspector-set frame values for when a telop moves in and out, with a separate set for boss
 * telops, and exposes them as read-only properties; it runs no per-frame logic of its own.
 */
using UnityEngine;

public class TelopTiming : MonoBehaviour
{
	[SerializeField]	private float m_TelopInStartFrame;
	[SerializeField]	private float m_TelopInEndFrame;
	[SerializeField]	private float m_TelopOutStartFrame;
	[SerializeField]	private float m_TelopOutEndFrame;

	/// <summary>
	/// The boss values are a separate set, read only through the Boss properties, so they can
	/// differ from the normal timing.
	/// </summary>
	[SerializeField]	private float m_BossTelopInStartFrame;
	[SerializeField]	private float m_BossTelopInEndFrame;
	[SerializeField]	private float m_BossTelopOutStartFrame;
	[SerializeField]	private float m_BossTelopOutEndFrame;

	public float	TelopInStart		{get{return m_TelopInStartFrame;} }
	public float	TelopInEnd			{get{return m_TelopInEndFrame;} }
	public float	TelopOutStart		{get{return m_TelopOutStartFrame;} }
	public float	TelopOutEnd			{get{return m_TelopOutEndFrame;} }

	public float	BossTelopInStart	{get{return m_BossTelopInStartFrame;} }
	public float	BossTelopInEnd		{get{return m_BossTelopInEndFrame;} }
	public float	BossTelopOutStart	{get{return m_BossTelopOutStartFrame;} }
	public float	BossTelopOutEnd		{get{return m_BossTelopOutEndFrame;} }

	void Start () {
		;
	}
	
	void Update () {

	}
}
