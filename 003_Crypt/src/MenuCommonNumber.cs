using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 数字スプライトで数値を表示する.
/// One sprite per digit, named SpriteName + the digit ("num_0" ...), laid out left to right with
/// Size + Padding between digits. Digit fixes the number of digits shown (0: as many as needed).
/// ExecuteAnimetion hands the digit sprites to an animation component on the same object
/// (OnExecAnimation), which reports its end to AnimeEventListener.
/// </summary>
public class MenuCommonNumber : MonoBehaviour
{
	[SerializeField] private UIAtlas	m_Atlas = null;
	[SerializeField] private string		m_SpriteName = "num_";
	[SerializeField] private int		m_Digit = 0;
	[SerializeField] private Vector2	m_Size = new Vector2( 20.0f, 30.0f );
	[SerializeField] private Vector2	m_Padding = Vector2.zero;
	[SerializeField] private int		m_Depth = 0;
	[SerializeField] private bool		m_HideNumber = false;

	private float	m_number = 0.0f;
	private string	m_shown = null;
	private List<UISprite>	m_sprites = new List<UISprite>();

	public int Number { get { return (int)m_number; } set { m_number = value; } }
	public float NumberF { get { return m_number; } set { m_number = value; } }
	public int Digit { get { return m_Digit; } set { m_Digit = value; m_shown = null; } }
	public Vector2 Size { get { return m_Size; } set { m_Size = value; m_shown = null; } }
	public Vector2 Padding { get { return m_Padding; } set { m_Padding = value; m_shown = null; } }
	public UIAtlas Atlas { get { return m_Atlas; } set { m_Atlas = value; m_shown = null; } }
	public GameObject AnimeEventListener { get; set; }

	/// <summary>
	/// 数字を隠す.
	/// </summary>
	public bool HideNumber
	{
		get { return m_HideNumber; }
		set { m_HideNumber = value; m_shown = null; }
	}

	/// <summary>
	/// 桁数 (0 は 1 桁).
	/// </summary>
	public static int GetDigitLength( int _num )
	{
		return Mathf.Abs( _num ).ToString().Length;
	}

	void Update()
	{
		UpdateNumber();
	}

	/// <summary>
	/// 値が変わっていれば表示し直す.
	/// </summary>
	public void UpdateNumber( bool _force = false )
	{
		UpdateNumberIcon( _force );
	}

	/// <summary>
	/// 数字スプライトを今の値にする.
	/// </summary>
	public void UpdateNumberIcon( bool _force )
	{
		string text = Mathf.Max( 0, Number ).ToString();
		if( m_Digit > 0 )
		{
			text = ( text.Length > m_Digit ) ? new string( '9', m_Digit ) : text.PadLeft( m_Digit, '0' );
		}
		if( !_force && text == m_shown )
		{
			return;
		}
		m_shown = text;

		while( m_sprites.Count < text.Length )
		{
			GameObject obj = new GameObject( "digit" + m_sprites.Count );
			obj.layer = gameObject.layer;
			obj.transform.parent = transform;
			obj.transform.localRotation = Quaternion.identity;
			UISprite spr = obj.AddComponent<UISprite>();
			spr.atlas = m_Atlas;
			spr.depth = m_Depth;
			m_sprites.Add( spr );
		}
		for( int i = 0; i < m_sprites.Count; ++i )
		{
			UISprite spr = m_sprites[i];
			bool show = i < text.Length && !m_HideNumber;
			spr.gameObject.SetActive( show );
			if( i < text.Length )
			{
				spr.spriteName = m_SpriteName + text[i];
				spr.transform.localPosition = new Vector3( i * ( m_Size.x + m_Padding.x ), 0.0f, 0.0f );
				spr.transform.localScale = new Vector3( m_Size.x, m_Size.y, 1.0f );
			}
		}
	}

	/// <summary>
	/// 数字のアニメーションを始める.
	/// </summary>
	public void ExecuteAnimetion()
	{
		UpdateNumberIcon( false );
		MenuCommonNumberAnimeParam prm = new MenuCommonNumberAnimeParam();
		prm.owner = this;
		prm.spr_list = m_sprites.ToArray();
		prm.listener = AnimeEventListener != null ? AnimeEventListener : gameObject;
		gameObject.SendMessage( "OnExecAnimation", prm, SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// アニメーションで変わった数字の見た目を元に戻す.
	/// </summary>
	public void ResetAnimation()
	{
		foreach( UISprite spr in m_sprites )
		{
			spr.alpha = 1.0f;
			spr.transform.localScale = new Vector3( m_Size.x, m_Size.y, 1.0f );
		}
	}
}
