/// <summary>
/// Four encounter IDs, held as uint because Q003 and Q002 exceed int.MaxValue.
/// </summary>
public class DEF_ENCOUNT_ID
{
	public const uint UNKNOWN = 0u;
	public const uint Q004 = 677265203u;
	public const uint Q001 = 1479855036u;
	public const uint Q003 = 3057298064u;
	public const uint Q002 = 3242039814u;
}
