using UnityEngine;

/// <summary>
/// ハウジング機能クラス
/// </summary>
public class HousingScript : MonoBehaviour
{
	//--------------------------------------------------------
	// リソース取得用変数
	//--------------------------------------------------------
	
	private EditChara m_playerChara;				//! プレイヤーチャラ情報
	/// <summary>
	/// The room character, its status and the player character are never assigned in this class, so
	/// they stay null unless set from elsewhere.
	/// </summary>
	private EditChara m_roomChara;					//! 宿屋の主人チャラの情報
	private EditChara m_mannequinChara;				//! マネキンの情報

	private GDDCharaStatus m_roomStatus;			//! 宿屋の主人のキャラステータス
	private GDDCharaStatus m_mannequinStatus;		//! マネキンのキャラステータス

	private int m_equipCopyIndex;

	
	//--------------------------------------------------------
	// Unity_Method
	//--------------------------------------------------------
	
	/// <summary>
	/// Make this instance.
	/// </summary>
	void Awake()
	{
		StartCoroutine( HousingUtility.LoadHousingCommonResource() );
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		if( !MenuFade.IsFadeIn() )
		{
			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// キャラの読み込みの確認
		if( CharaLoader.GetLoader( m_mannequinChara.gameObject ).LoadingCount <= 0 )
		{
			// 着ている装備を試着するマネキン
			if( InputTouch.GetTapCount( 0 ) > 0 )
			{
				if( m_equipCopyIndex < GDDCharaStatus.EQUIUP_PARTS_NUM )
				{
					GDDCharaStatus.EquipItemStatus status = m_roomStatus.EquipSlot[ m_equipCopyIndex ];

					// An empty slot is copied as item 0.
					m_mannequinStatus.SetEquip( (GDDCharaStatus.EQUIUP_PARTS)m_equipCopyIndex, ( status != null ) ? status.item_id : 0 );

					// キャラ情報更新
					HousingUtility.UpdateMannequinChara( m_mannequinChara, m_mannequinStatus );

					// After the last slot, further taps do nothing.
					++m_equipCopyIndex;
				}
			}
		}
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		// プレイヤーモデルのモーション削除
		if( m_playerChara != null )
		{
			CharaManager.DeleteCharaMotion( m_playerChara, 60 );
			m_playerChara.ChangeEnableShadow( true );
		}

		// 共通で使用する物を削除
		HousingUtility.RemoveHousingCommonResource();
	}
}
