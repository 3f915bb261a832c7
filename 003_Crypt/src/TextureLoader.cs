/// <summary>
/// Gives texture sources one lifecycle: Initialize with a name, which also stores a CRC32 of it,
/// then LoadRequest, poll IsDone, GetTexture, and Delete. One implementation loads a path through
/// AssetLoader and uses -1 to mean no handle. The other downloads a character image by user ID
/// through NetCharaImageManager.
/// </summary>
public abstract	class	TextureLoader_Base
{
	public	abstract	void	Initialize( string _name );
	public	abstract	void	LoadRequest();
	public	abstract	void	Delete();
	public	abstract	bool	IsEnable();
	public	abstract	bool	IsDone();
	public	abstract	UnityEngine.Texture2D	GetTexture();
	public	abstract	string	GetName();
	public	abstract	uint	GetCRC();
}
public class	TextureLoader_AssetLoader : TextureLoader_Base
{
	private	string	m_path;
	private	uint	m_crc;
	private	int		m_loader_hdl	= -1;

	public	override	void	Initialize( string _name )
	{
		m_path	= _name;
		m_crc	= CRC.CRC32( _name );
	}
	public	override	void			LoadRequest()
	{
		// Releasing any earlier handle first means repeated requests keep only one load alive.
		Delete();
		
		m_loader_hdl	= AssetLoader.LoadRequest( m_path, null, 10 );
	}
	public	override	void			Delete()
	{
		// Only a handle of 0 or more is released, and the field always ends at -1.
		if ( m_loader_hdl >= 0 )
		{
			AssetLoader.Delete( m_loader_hdl );
		}
		m_loader_hdl = -1;
	}
	public	override	bool			IsEnable()
	{
		return	( m_loader_hdl >= 0 );
	}
	public	override	bool			IsDone()
	{
		return	AssetLoader.IsDone( m_loader_hdl );
	}
	public	override	UnityEngine.Texture2D	GetTexture()
	{
		return	AssetLoader.GetAsset< UnityEngine.Texture2D >( m_loader_hdl );
	}
	
	public	override	string			GetName()
	{
		return	m_path;
	}
	public	override	uint			GetCRC()
	{
		return	m_crc;
	}
}
public class	TextureLoader_CharaImageDownload : TextureLoader_Base
{
	private	DownloadCtx		m_dl_ctx	= null;
	private	string			m_user_id;
	private	uint			m_crc;
	public	override	void	Initialize( string _name )
	{
		m_user_id	= _name;
		m_crc		= CRC.CRC32( _name );
	}
	public	override	void			LoadRequest()
	{
		// IsEnable turns true once a download context exists; Delete cancels by user ID and drops
		// the context.
		m_dl_ctx	= NetCharaImageManager.DownLoadRequest( m_user_id );
	}
	public	override	void			Delete()
	{
		NetCharaImageManager.DownLoadCancel( m_user_id );
		m_dl_ctx	= null;
	}
	public	override	bool			IsEnable()
	{
		return	( m_dl_ctx != null );
	}
	public	override	bool			IsDone()
	{
		// A failed download also ends polling, just as a completed one does.
		return	( ( m_dl_ctx.status == NetCharaImageSystem.Status.Complete ) ||
		          ( m_dl_ctx.status == NetCharaImageSystem.Status.Fail ) );
	}
	public	override	UnityEngine.Texture2D	GetTexture()
	{
		return	m_dl_ctx.texture;
	}
	
	public	override	string			GetName()
	{
		return	m_user_id;
	}
	public	override	uint			GetCRC()
	{
		return	m_crc;
	}
}
