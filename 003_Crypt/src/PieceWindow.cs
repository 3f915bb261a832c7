/*
 * Displays one item's name, icon and capped inventory count in a window. Setup may be called again
 * for another item: it releases the previous icon texture before loading the next, and OnDestroy
 * releases whatever is still held. UpdatePiece is a separate call, so the count shown only changes
 * when a caller invokes it after Setup has set m_ItemId.
 */
using UnityEngine;

public class PieceWindow : MonoBehaviour
{
	private readonly int STOCK_NUM_MAX =  999999;

	[SerializeField]
	private UILabel m_TitleLabel;

	[SerializeField]
	private UILabel m_NumLabel;

	[SerializeField]
	private UISprite	m_MemoryPieceSprite;

	[SerializeField]
	private int m_ItemId = 0;
	public int ItemId {
		get { return m_ItemId; }
		set { m_ItemId = value; }
	}

	private TexUICtx m_MergeCtx = null;
	public TexUICtx MergeCtx
	{
		get{ return m_MergeCtx; }
		set{ m_MergeCtx = value; }
	}

	// Use this for initialization
	void Start()
	{
	}

	public void Setup( uint _item_id)
	{
		m_ItemId = (int)_item_id;
		m_TitleLabel.text = MenuUtil.GetMenuItemName( _item_id, 0, false );

		// Releases the old texture before m_MergeCtx is overwritten; if the new item has no config
		// entry, no new texture is requested.
		if ( m_MergeCtx != null ) {
			TextureUIHelper.UnloadRequestTexture (m_MergeCtx);
		}

		var item_info = GameDataManager.ItemConfig.SearchAll( _item_id );
		if( item_info != null )
		{
			string add_pay_item_icon_file_name =( "Menu/Icon/" ) + "itm" + item_info.GetIconID().ToString( "d9" ) + ".png";
			
			m_MergeCtx = TextureUIHelper.LoadRequestTexture( add_pay_item_icon_file_name );
			TextureUIHelper.CreateRequestNGUIObject( m_MergeCtx, m_MemoryPieceSprite.gameObject, ShaderBank.Find("Unlit/Transparent Colored"));
		}
	}

	public void UpdatePiece()
	{
		int item_num =  (int)PlayDataManager.InventoryStatus.GetItemNum( (uint)m_ItemId );
		// Caps the displayed count, so 1234567 in stock shows as 999999.
		if( item_num > STOCK_NUM_MAX )
		{
			item_num = STOCK_NUM_MAX;
		}
		m_NumLabel.text = string.Format(  GameDataManager.SearchSystemTextString("memory_dome_piece_num"),item_num );
	}


	void OnDestroy()
	{
		if( m_MergeCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( m_MergeCtx );
			m_MergeCtx = null;
		}
	}
}
