/*
 * Writes text from one of three game text tables into the UILabel on the same GameObject. The
 * table is chosen by the data type, the lookup kind by the text type (plain text or noun), with
 * the ID and sub-ID as keys. Start fills the label once and, when auto-delete is on, then removes
 * this component. Any later UpdateText call therefore needs auto-delete turned off. GetText
 * returns an empty string when the chosen table is not loaded.
 */
using UnityEngine;

public class MenuTextSetup : MonoBehaviour
{
	/// <summary>
	/// 取得するテキストデータの種類
	/// </summary>
	[System.Serializable]
	public enum GameDataType
	{
		System = 0,
		Battle = 1,
		Item   = 2,
	}

	/// <summary>
	/// テキストのタイプ
	/// </summary>
	[System.Serializable]
	public enum TextType
	{
		/// <summary>
		/// そのままテキスト
		/// </summary>
		Text = 0,
		/// <summary>
		/// 名詞変換設定されているテキスト
		/// </summary>
		Noun = 1,
	}
	
	[SerializeField]
	private GameDataType		m_GameDataType;
	
	[SerializeField]
	private TextType			m_TextType;
	
	/// <summary>
	/// テキストID
	/// </summary>
	[SerializeField]
	private int					m_SubId;
	
	/// <summary>
	/// データベースID
	/// </summary>
	[SerializeField]
	private string				m_Id			= string.Empty;

	/// <summary>
	/// When true, Start destroys this component right after the first fill.
	/// </summary>
	[SerializeField]
	private bool				m_IsAutoDelete	= true;

	public GameDataType GameData
	{
		get { return m_GameDataType; }
		set { m_GameDataType = value; }
	}

	public TextType Type
	{
		get { return m_TextType; }
		set { m_TextType = value; }
	}
	
	public string TextId
	{
		get { return m_Id; }
		set { m_Id = value; }
	}

	public int TextSubId
	{
		get { return m_SubId; }
		set { m_SubId = value; }
	}

	public bool IsAutoDelete
	{
		get { return m_IsAutoDelete; }
		set { m_IsAutoDelete = value; }
	}

	void Start ()
	{
		UpdateText();

		if(m_IsAutoDelete)
		{
			// Destroys only this component; the label keeps the text it was given.
			Destroy(this);
		}
	}

	/// <summary>
	/// テキストの更新
	/// </summary>
	public void UpdateText()
	{
		string text = GetText();
		
		UILabel uiLabel = this.gameObject.GetComponent<UILabel>();
		
		// Without a UILabel on the object, the looked-up text is thrown away.
		if (uiLabel != null)
		{
			uiLabel.text = text;
			uiLabel.MarkAsChanged();
		}
	}

	/// <summary>
	/// テキスト文字列の取得
	/// </summary>
	public string GetText()
	{
		// Every branch follows the same steps: take the table, return empty if it is not loaded,
		// then search by ID and sub-ID. A value outside the handled enum cases leaves text empty.
		string text = string.Empty;

		switch(m_GameDataType)
		{
			case GameDataType.System:
			{
				// System table.
				GDSText gdsText = GameDataManager.SystemText;

				if (gdsText == null)
				{
					return text;
				}

				switch(m_TextType)
				{
					case TextType.Text:
					{
						text = gdsText.SearchTextString(m_Id, m_SubId);
					}
					break;

					case TextType.Noun:
					{
						text = gdsText.SearchNounString(m_Id, m_SubId);
					}
					break;
				}
			}
			break;

			case GameDataType.Battle:
			{
				// Battle table.
				GDSText gdsText = GameDataManager.BattleText;
				
				if (gdsText == null)
				{
					return text;
				}

				switch(m_TextType)
				{
					case TextType.Text:
					{
						text = gdsText.SearchTextString(m_Id, m_SubId);
					}
					break;
	
					case TextType.Noun:
					{
						text = gdsText.SearchNounString(m_Id, m_SubId);
					}
					break;
				}
			}
			break;

			case GameDataType.Item:
			{
				// Item table.
				GDSText gdsText = GameDataManager.ItemText;

				if (gdsText == null)
				{
					return text;
				}

				switch(m_TextType)
				{
					case TextType.Text:
					{
						text = gdsText.SearchTextString(m_Id, m_SubId);
					}
					break;
	
					case TextType.Noun:
					{
						text = gdsText.SearchNounString(m_Id, m_SubId);
					}
					break;
				}
			}
			break;
		}

		return text;
	}
}
