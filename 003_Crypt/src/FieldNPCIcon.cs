/*
 * Steers a field character model around a map point icon relative to the player. SetupIcon must
 * run first with a non-null model; it stores the model, a hash of the point name and the NPC type,
 * and marks the icon as set up. Each UpdateModelPos call compares the hash of the player's current
 * point name with the stored one. If the player is elsewhere, the model returns to its offset
 * position. If the player is at this point while the model stands on the button close by, the
 * model is sent aside.
 */
using System;

using UnityEngine;

/// <summary>
/// フィールドNPCアイコン.
/// </summary>
public class FieldNpcIcon : MonoBehaviour
{


	#region Define

	/// <summary>
	/// npc_type
	/// </summary>
	public enum NPC_TYPE
	{
		NONE,					//!< なし
		EVENT_CHARA,	//!< イベント版NPC
		HERO,					//!< ハンターNPC
	}

	#endregion // Define

	
	
	#region Variable

	FieldMoveCharaModel    m_move_model;      // このオブジェクトにセットされてるモデルを移動させる際に使用する
    int                    m_point_name_hash; // ポイント名のハッシュ
	bool                   m_is_setup;        // セットアップしているか

	/// <summary>
	/// Stays NONE until SetupIcon or the NPCType setter changes it.
	/// </summary>
	NPC_TYPE m_npc_type = NPC_TYPE.NONE;

	#endregion // Variable



	#region Property

	public bool IsSetup
	{
		get { return m_is_setup; }
	}

	/// <summary>
	/// npc_typeプロパティ.
	/// </summary>
	public NPC_TYPE NPCType
	{
		get{ return m_npc_type; }
		set{ m_npc_type = value; }
	}

	#endregion // Property

	
	
	#region Public Method

    /// <summary>
    /// アイコン設定
    /// </summary>
    public void SetupIcon( string _point_name, NPC_TYPE _type, FieldMoveCharaModel _move_model_menu )
    {
        // A null model leaves the icon not set up, so UpdateModelPos keeps returning early.
        if ( _move_model_menu == null ) { return; }

        m_move_model      = _move_model_menu;
        // Only the hash is kept and later point names are compared by hash, so _point_name must
        // not be null.
        m_point_name_hash = _point_name.GetHashCode();
		m_npc_type        = _type;

		m_is_setup = true;
    }

    /// <summary>
    /// モデル座標更新処理
    /// </summary>
    public void UpdateModelPos( Transform _player_trans, Transform _now_button_trans, string _now_player_point_name )
    {
		if ( m_is_setup == false ) { return; }

        if (m_move_model == null || !m_move_model.IsSetup || !m_move_model.IsEnableMove)
        {
            return;
        }

        // This is the squared distance, so the 100 threshold below stands for a real distance of
        // 10 units in local space.
        float length = (m_move_model.transform.localPosition - _player_trans.localPosition).sqrMagnitude;

		// 監視するポイントに流れて居る場合は自身を中心に回る
        if ( m_point_name_hash != _now_player_point_name.GetHashCode() )
        {
            m_move_model.MoveReturnOffsetPos();
        }
		// ボタン上に入った場合は回ったら自分にぶつからないように避ける
        else if ( m_move_model.IsOnButton && length <= 100.0f )
        {
            // Rotating Vector3.right by 135 degrees about Z gives about (-0.707, 0.707, 0),
            // pointing up and left. The point lies 50 units along it from the button, so a button
            // at (0,0) gives about (-35.4, 35.4).
            Vector3 offset = Quaternion.AngleAxis(135, Vector3.forward) * Vector3.right;
            offset.Normalize();
            Vector3 leave_pos = _now_button_trans.localPosition + offset * 50.0f;
            m_move_model.MoveLeaveOffsetPos( leave_pos );
        }
    }

	#endregion // Public Method

}
