/*
 * Base for posting components: PostText and PostImage pass the subclass coroutine to
 * CoroutinerStart, and the outcome is read from SnsCommon once IsCoroutineEnd is true.
 */
using UnityEngine;
using System.Collections;

public abstract class SnsPost : SnsCommon
{
	public	void	PostText( string _AccessToken ,string _AccessSecret ,string _Text )
	{
		CoroutinerStart( _PostText( _AccessToken ,_AccessSecret ,_Text ) );
	}
	public	void	PostImage( string _AccessToken ,string _AccessSecret ,string _Text ,ref byte[] _Data )
	{
		CoroutinerStart( _PostImage( _AccessToken ,_AccessSecret ,_Text ,_Data ) );
	}

	protected	abstract	IEnumerator		_PostText( string _AccessToken ,string _AccessSecret ,string _Text );
	protected	abstract	IEnumerator		_PostImage( string _AccessToken ,string _AccessSecret ,string _Text ,byte[] _Data );
}
