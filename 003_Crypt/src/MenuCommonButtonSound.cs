/*
 * Records whether a press became a drag so that OnClick ignores the release of a drag. The sound
 * is played only through OnPlayClickSE, which passes the stored ID to SoundManager.
 */
using UnityEngine;

public class MenuCommonButtonSound : MonoBehaviour
{
	[SerializeField] private int	m_SndIdOnClick = 0;	//!< クリック時に再生するサウンドID

	MenuCommonButton	m_Button;
	MenuThrowContents	m_Throw;
	bool	m_IsDragging;

	// プロパティ
	public int SoundIDOnClick
	{
		get{ return m_SndIdOnClick; }
		set{ m_SndIdOnClick = value; }
	}
	public bool	IsDragging
	{
		get{ return m_IsDragging; }
	}

	// MonoBehaviour
	void Start ()
	{
		m_Button = this.gameObject.GetComponent<MenuCommonButton>();
		m_Throw  = this.gameObject.GetComponent<MenuThrowContents>();
	}

	// UIEvent
	void OnPress( bool _is_press )
	{
		// Each new press clears the flag, and any OnDrag during that press sets it again.
		if( _is_press ){
			m_IsDragging = false;
		}
	}

	void OnClick()
	{
		if(m_IsDragging){
			return;
		}

		if(m_Button){
		}
		if(m_Throw){
		}
	}
	void OnDrag( Vector2 _delta ){
		m_IsDragging = true;
	}

	/// <summary>
	/// This is public and does not check the drag flag.
	/// </summary>
	public void OnPlayClickSE()
	{
		SoundManager.Play(SND_TYP.SND_TYP_SE, m_SndIdOnClick, 1.0f,0.0f,0.0f);
	}
}
