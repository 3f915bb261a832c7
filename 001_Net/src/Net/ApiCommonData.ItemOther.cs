namespace Net
{
	public partial class ApiCommonData
	{
		/// <summary>
		/// その他のアイテム: the third list of ItemInfo beside consume and equip. The client reads no
		/// field of it.
		/// </summary>
		public struct ItemOther
		{
		}
	}
}
