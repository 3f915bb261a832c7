/*
 * Fills one equipment page of the character status menu. Each entry of the slot index list names
 * an equipment part, and the m_EquipStatus entry at the same position shows that part's item for
 * the current job. Awake prepares the display entries and OnDestroy releases them. UpdateParametor
 * refreshes the page title and, on three-slot pages, the set-effect display.
 */
using UnityEngine;




public class MenuMyCharaEquipStatus : MonoBehaviour
{
	[SerializeField]
	private UILabelGradation	m_LabelTitle = null;
	[SerializeField]
	private MenuMyCharaUtility.EquipStatus[] m_EquipStatus;
	[SerializeField]
	private int[]				m_EquipSlotIndexList;
	[SerializeField]
	private MenuMyCharaUtility.EquipSetEffect	m_EquipSetEff;
	
	
	public int[] EquipSlotIndexList
	{
		get { return m_EquipSlotIndexList; }
		set { m_EquipSlotIndexList = value; }
	}
	
	
	void Awake()
	{
		foreach( MenuMyCharaUtility.EquipStatus eq_stat in m_EquipStatus )
		{
			eq_stat.Setup();
		}
	}
	
	
	void OnDestroy()
	{
		if( m_EquipStatus != null )
		{
			for( int i = 0; i < m_EquipStatus.Length; ++i )
			{
				if( m_EquipStatus[ i ] == null )
				{
					continue;
				}
				
				m_EquipStatus[ i ].Destroy();
			}
		}
	}
	
	
	void OnEnable()
	{
	}
	
	
	public void UpdateParametor( int _page, GDDCharaStatus _chara_status )
	{
		if( m_LabelTitle != null )
		{
			m_LabelTitle.text = GameDataManager.SystemText.SearchTextString( "mysta_title_equip", _page );
		}
		
		// m_EquipStatus is read at the same index as the slot list, so it needs at least as many
		// entries as m_EquipSlotIndexList.
		for( int i = 0; i < m_EquipSlotIndexList.Length; ++i )
		{
			GDDCharaStatus.EQUIUP_PARTS eq_index = (GDDCharaStatus.EQUIUP_PARTS)m_EquipSlotIndexList[ i ];
			m_EquipStatus[ i ].UpdateStatus( eq_index, _chara_status.EquipSlot[ (int)eq_index ], _chara_status.CurJobID );
		}
		
		//装備セットエフェクト情報取得
		//非表示でも実行する(アイコン表示切り替えの為)
		if( m_EquipSlotIndexList.Length == 3 )
		{
			m_EquipSetEff.UpdateStatus( _chara_status.GetSetEffect() );
		}
	}
}
