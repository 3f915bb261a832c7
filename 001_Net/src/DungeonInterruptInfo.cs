/*
 * Records the map, rank, course and point of an interrupted dungeon, each kept in a Crypt wrapper
 * field; a map id of zero counts as no record.
 */
using UnityEngine;

public class DungeonInterruptInfo
{
	private Crypt.cuint	c_map_id	= new Crypt.cuint(0);
	/// <summary>
	/// Rank defaults to 1 while the other fields start at 0, so a new instance reports IsEnable
	/// false until MapId is set to a nonzero value.
	/// </summary>
	private Crypt.cbyte	c_rank_id	= new Crypt.cbyte(1);
	private Crypt.cbyte	c_course_id	= new Crypt.cbyte(0);
	private Crypt.cbyte	c_point_id	= new Crypt.cbyte(0);
	
	private uint	m_map_id	{ get { return c_map_id.Value; }		set { c_map_id.Value	= value; } }
	private byte	m_rank_id	{ get { return c_rank_id.Value; }		set { c_rank_id.Value	= value; } }
	private byte	m_course_id	{ get { return c_course_id.Value; }		set { c_course_id.Value	= value; } }
	private byte	m_point_id	{ get { return c_point_id.Value; }		set { c_point_id.Value	= value; } }
	
	public uint MapId		{ get { return m_map_id; }		set { m_map_id = value; } }
	public byte RankId		{ get { return m_rank_id; }		set { m_rank_id = value; } }
	public byte CourseId	{ get { return m_course_id; }	set { m_course_id = value; } }
	public byte PointId		{ get { return m_point_id; }	set { m_point_id = value; } }
	
	public bool IsEnable() { return (m_map_id != 0); }
}
