/*
 * Holds the state of one texture merge: a CRC of its generation conditions, the image name,
 * status, camera viewport and reference count. These are exposed through read-only getters, so
 * only subclasses can change them.
 */
using UnityEngine;

//--------------------------------------------------------------------------
/**
 *	@brief	テクスチャ合成コンテキスト
 */
//--------------------------------------------------------------------------
public class TexMergeCtx
{
	protected	uint				m_crc;				//生成条件からつくったCRC
	protected	string				m_name;				//画像名（トレーラー画像の場合はユーザーID）
	protected	TextureMergeSystem.Status	m_status;	//ステータス
	protected	Rect				m_rect;				//カメラビューポート
	protected	int					m_ref_cnt;			//参照カウンタ

	public	uint	crc
	{
		get{ return m_crc; }
	}
	public	string	name
	{
		get{ return m_name; }
	}
	public	TextureMergeSystem.Status	status
	{
		get{ return m_status; }
	}
	public	Rect	rect
	{
		get{ return m_rect; }
	}
	public	int		ref_cnt
	{
		get{ return m_ref_cnt; }
	}
}
