/*
 * Defines a handle whose int key packs an index, a type and a sequence number. Also defines an
 * inventory entry that holds an item id, a stack count and an order index in Crypt wrappers, plus
 * a handle that starts at 0.
 */
using UnityEngine;

public struct INVENTORY_HANDLE
{
	Crypt.cint c_key;
	public int key { get { return this.c_key.Value; } set { this.c_key.Value = value; } }

	public INVENTORY_HANDLE( int _key )
	{
		this.c_key = new Crypt.cint(_key);
	}

	public bool IsNull
	{
		get { return (this.key == 0); }
	}

	/// <summary>
	/// Field widths and start bits: the sequence number uses bits 0–15, the type bits 16–19, and
	/// the index bits 20–31.
	/// </summary>
	enum BIT{
		INDEX = 12,
		TYPE = 4,
		SEQ_NO = 16,

		SEQ_NO_BEG = 0,
		TYPE_BEG = 16,
		INDEX_BEG = 20,

	}

	public int		Index	{ get{ return GetBitVal( (int)BIT.INDEX_BEG, (int)BIT.INDEX ); } }
	public int		Type	{ get{ return GetBitVal( (int)BIT.TYPE_BEG,  (int)BIT.TYPE  ); } }
	public int		SeqNo	{ get{ return GetBitVal( (int)BIT.SEQ_NO_BEG,(int)BIT.SEQ_NO );} }

	private int		GetBitVal(int _beg, int _len)
	{
		// Shifts the field down and masks off _len bits: for Set(3, 2, 5), key 3276805 reads back
		// as Index 3, Type 2 and SeqNo 5.
		return (this.key >> _beg) & ( (int)Mathf.Pow(2, _len)  - 1 );
	}

	/// <summary>
	/// The fields are added rather than masked, so _seq_no must stay within 0–65535 and _type
	/// within 0–15, or they carry into the next field.
	/// </summary>
	public void		Set(int _idx, int _type, int _seq_no)
	{
		this.key = (_idx << (int)BIT.INDEX_BEG) + (_type << (int)BIT.TYPE_BEG) + _seq_no;
	}
}

public class GDDInventoryData
{
	Crypt.cuint  c_item_id		= new Crypt.cuint(0);
	Crypt.cuint  c_stack_num	= new Crypt.cuint(0);
	public Crypt.cshort c_order_index = new Crypt.cshort(-1);	// -1なら、アイテム未所持

	public INVENTORY_HANDLE handle;

	public uint  item_id		{ get { return this.c_item_id.Value; } 		set { this.c_item_id.Value = value; } }
	public uint  stack_num		{ get { return this.c_stack_num.Value; } 	set { this.c_stack_num.Value = value; } }
	public short order_index	{ get { return this.c_order_index.Value; } 	set { this.c_order_index.Value = value; } }

	/// <summary>
	/// A key of 0 keeps IsNull true until a real handle is assigned.
	/// </summary>
	public GDDInventoryData()
	{
		this.handle = new INVENTORY_HANDLE( 0 );	// nullに初期化しておく
	}

	// 本クラスをコピー
	protected void	CopyInventoryData( GDDInventoryData _src )
	{
		// The handle is not copied, so the destination keeps its own handle.
		this.item_id		= _src.item_id;
		this.stack_num		= _src.stack_num;
		this.order_index	= _src.order_index;
	}

	// 本クラスの継承先の、各クラスをコピー
	public virtual void	CopyData( GDDInventoryData _src)
	{
		CopyInventoryData( _src );
	}
}
