/*
 * Each LateUpdate, sets this object's local transform from up to three source transforms, combined
 * with base values captured from its own local transform in Awake. Position is source plus base,
 * scale is source times base per axis, and rotation is source times base. A property with no
 * source is set back to its base value. m_SyncGlobal chooses whether sources are read in world or
 * local space, and the Constrain flags pin individual position axes to the base.
 */
using UnityEngine;
/// <summary>
/// 指定のトランスフォームとこのトランスフォームを同期する
/// </summary>
public class SyncTransform : MonoBehaviour
{
	/// <summary>
	/// 情報の取得方法
	/// false:localから
	/// true:worldから
	/// </summary>
	[SerializeField]
	private bool m_SyncGlobal;
	/// <summary>
	/// 同期対象トランスフォーム_位置
	/// </summary>
	[SerializeField]
	private Transform m_SyncPosition = null;
	/// <summary>
	/// 同期対象トランスフォーム_スケール
	/// </summary>
	[SerializeField]
	private Transform m_SyncScale = null;
	/// <summary>
	/// 同期対象トランスフォーム_回転
	/// </summary>
	[SerializeField]
	private Transform m_SyncRotation = null;

	/// <summary>
	/// 拘束フラグ
	/// </summary>
	private uint m_constrain_flag = 0;

	/// <summary>
	/// 拘束タイプ
	/// </summary>
	public enum Constrain : int
	{
		/// <summary>x座標のみ固定</summary>
		PosX = 1 << 0,
		/// <summary>y座標のみ固定</summary>
		PosY = 1 << 1,
		/// <summary>z座標のみ固定</summary>
		PosZ = 1 << 2,
	}

	/// <summary>
	/// 拘束の設定
	/// </summary>
	/// <param name="_const">対象の拘束フラグ</param>
	/// <param name="_enable">拘束する否か</param>
	public void SetConstrain( Constrain _const, bool _enable )
	{
		// Flags combine as bits. Enabling PosX and then PosZ gives 5, and disabling PosX
		// afterwards clears bit 0, leaving 4.
		if( _enable )
		{
			m_constrain_flag |= (uint)_const;
		}
		else
		{
			m_constrain_flag &= ~(uint)_const;
		}
	}

	//----
	/// <summary>ベース位置</summary>
	private Vector3	m_base_pos = Vector3.zero;
	/// <summary>ベーススケール</summary>
	private Vector3	m_base_scl = Vector3.one;
	/// <summary>ベース回転</summary>
	private Quaternion	m_base_quat = Quaternion.identity;

	/// <summary>
	/// ベース位置
	/// </summary>
	public Vector3 Position
	{
		// Overwrites the base value captured in Awake. The next UpdateSync applies it.
		get{return m_base_pos;}
		set{m_base_pos = value;}
	}
	/// <summary>
	/// ベーススケール
	/// </summary>
	public Vector3 Scale
	{
		get{return m_base_scl;}
		set{m_base_scl = value;}
	}
	/// <summary>
	/// ベース回転
	/// </summary>
	public Quaternion Rotation
	{
		get{return m_base_quat;}
		set{m_base_quat = value;}
	}


	/// <summary>
	/// 情報の取得方法
	/// </summary>
	public bool SyncGlobal { get { return m_SyncGlobal; } set { m_SyncGlobal = value; } }
	/// <summary>
	/// 同期対象トランスフォーム_位置
	/// </summary>
	public Transform SyncPosition { get { return m_SyncPosition; } set { m_SyncPosition = value; } }
	/// <summary>
	/// 同期対象トランスフォーム_スケール
	/// </summary>
	public Transform SyncScale { get { return m_SyncScale; } set { m_SyncScale = value; } }
	/// <summary>
	/// 同期対象トランスフォーム_回転
	/// </summary>
	public Transform SyncRotation { get { return m_SyncRotation; } set { m_SyncRotation = value; } }

	/// <summary>
	/// 同期対象トランスフォームのスケール情報取得（セットアップ済みのものから取ります）
	/// </summary>
	public Vector3 SyncScaleData{ get{ return m_SyncGlobal?SyncScale.lossyScale:SyncScale.localScale; } }
	/// <summary>
	/// 同期対象トランスフォームの回転情報取得（セットアップ済みのものから取ります）
	/// </summary>
	public Quaternion SyncRotationData{ get{ return m_SyncGlobal?SyncRotation.rotation:SyncRotation.localRotation; } }
	/// <summary>
	/// 同期対象トランスフォームの位置情報取得（セットアップ済みのものから取ります）
	/// </summary>
	public Vector3 SyncPositionData{ get{ return m_SyncGlobal?SyncPosition.position:SyncPosition.localPosition; } }

	// Use this for initialization
	void Awake( )
	{
		//----
		m_base_pos = transform.localPosition;
		// Capturing the initial local values as base makes the synced result equal the starting
		// pose when a source reports zero offset, unit scale and identity rotation.
		m_base_scl = transform.localScale;
		m_base_quat = transform.localRotation;
	}

	void LateUpdate()
	{
		// UpdateSync is public, so it can also be called directly to apply changes without waiting
		// for the next frame.
		UpdateSync();
	}

	/// <summary>
	/// 位置情報の同期を取る
	/// </summary>
	public void UpdateSync()
	{
		if( m_SyncPosition != null )
		{
			// Source position (1,2,3) with base (0,1,0) gives (1,3,3). With PosY constrained, y
			// goes back to the base's 1, giving (1,1,3).
			Vector3 pos = SyncPositionData + m_base_pos;

			if( (m_constrain_flag & (uint)Constrain.PosX) != 0 )
			{
				pos.x = m_base_pos.x;
			}
			if( (m_constrain_flag & (uint)Constrain.PosY) != 0 )
			{
				pos.y = m_base_pos.y;
			}
			if( (m_constrain_flag & (uint)Constrain.PosZ) != 0 )
			{
				pos.z = m_base_pos.z;
			}

			// Writes only when the value differs, compared exactly with Vector3.Equals.
			if( transform.localPosition.Equals( pos ) == false )
			{
				transform.localPosition = pos;
			}
		}
		//---- 更新されていない時は、位置書き換え
		else if ( transform.localPosition.Equals ( m_base_pos ) == false ) {
			// With no position source, any drift from the base is undone every frame.
			transform.localPosition = m_base_pos;
		}
		//----
		if( m_SyncScale != null )
		{
			// Per-axis product. A source scale of (2,1,1) on a base of (1,3,1) gives (2,3,1).
			Vector3 scl = Vector3.Scale( SyncScaleData, m_base_scl );
			if( transform.localScale.Equals( scl ) == false )
			{
				transform.localScale = scl;
			}
		}
		//---- 更新されていない時は、スケール書き換え
		else if ( transform.localScale.Equals ( m_base_scl ) == false ) {
			transform.localScale = m_base_scl;
		}
		//----
		if( m_SyncRotation != null )
		{
			// The source rotation is multiplied on the left of the base, so the base acts as a
			// fixed offset within the source's rotation.
			Quaternion dst_rot = SyncRotationData * m_base_quat;
			if( transform.localRotation.Equals( dst_rot ) == false )
			{
				transform.localRotation = dst_rot;
			}
		}
		//---- 更新されていない時は、回転書き換え
		else if ( this.transform.localRotation != m_base_quat ) {
			// With no rotation source, the base rotation is reapplied whenever the current one
			// differs.
			transform.localRotation = m_base_quat;
		}
	}
}
