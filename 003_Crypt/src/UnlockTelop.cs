/*
 * Shows an unlock caption. Play loads the UnlockTelop prefab, creates it, waits for Show on the
 * new object, then destroys the object and releases the resource. Show puts each newline-separated
 * line of text on its own label, holds UI control disabled while the child tweens run, and
 * afterwards re-enables control only if it was enabled before.
 */
using UnityEngine;

/// <summary>
/// 解放テロップ.
/// </summary>
public class UnlockTelop : MonoBehaviour
{
	/// <summary>
	/// 解放テロップのプレハブ名.
	/// </summary>
	public const string PREFAB_NAME = "UnlockTelop";

	/// <summary>
	/// テキスト.
	/// </summary>
	[SerializeField] private UILabelGradation[]	m_TextLabel;

	/// <summary>
	/// コルーチンコントローラ.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

    /// <summary>
	/// テキスト参照プロパティ.
	/// </summary>
	public UILabel[] Labels { get { return m_TextLabel; } }

	/// <summary>
	/// 最初のラベル取得.
	/// </summary>
	public UILabel LabelFirst { get { return m_TextLabel!=null && m_TextLabel.Length>0 ? m_TextLabel[0] : null; } }

	#region PROPERTY

	/// <summary>
	/// フェードイン使用確認.
	/// </summary>
	public bool IsUseFadeIn { get; set; }

	/// <summary>
	/// フェードアウト使用確認.
	/// </summary>
	public bool IsUseFadeOut { get; set; }

	/// <summary>
	/// 自動削除.
	/// </summary>
	public bool IsAutoDelete { get; set; }

	#endregion

	#region UNITY MONOBEHAVIOUR METHODS

	/// <summary>
	/// Awake.
	/// </summary>
	private void Awake()
	{
		// Same defaults as ResetParam, so a fresh or reset instance keeps its object after Show.
		this.IsUseFadeIn = true;
		this.IsUseFadeOut = true;
		this.IsAutoDelete = false;
    }

    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
    }

	#endregion

	#region OPEN METHODS

	/// <summary>
	/// パラメータリセット.
	/// </summary>
	public void ResetParam()
	{
		this.IsUseFadeIn = true;
		this.IsUseFadeOut = true;
		this.IsAutoDelete = false;
	}

	/// <summary>
	/// 処理表示.
	/// </summary>
	public System.Collections.IEnumerator Show(PARAM _param)
	{
		this.gameObject.SetActive( true );

		// Line i goes to label i. Extra labels are hidden and extra lines are dropped, so "A\nB"
		// on three labels shows A and B and hides the third label.
		string[] text = _param.text.Split( '\n' );
		for( int i=0; i<m_TextLabel.Length; i++ )
		{
			if( i < text.Length )
			{
				m_TextLabel[i].gameObject.SetActive( true );
				m_TextLabel[i].text = text[i];
			}
			else
			{
				m_TextLabel[i].gameObject.SetActive( false );
			}
		}

		// The earlier state is saved so that a caller who had already disabled UI control keeps it
		// disabled afterwards.
		bool is_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();

		// UITweenの終了待ち
		UITweener[] twn = GetComponentsInChildren<UITweener>();
		// Tweens are awaited one after another until each disables itself. A tween that finishes
		// while an earlier one is awaited is passed at once.
		foreach( UITweener t in twn )
		{
			while( t.enabled )
			{
				yield return null;
			}
		}
			

		if( is_ctrl )
		{
			GameManager.EnableUIControl();
		}

		// The object is hidden after the tweens and destroyed only when IsAutoDelete is set.
		this.gameObject.SetActive( false );

		if( IsAutoDelete )
		{
			// 直の場合NULLを格納できず例外が発生したため(連続して呼ばれると発生している模様)、Destroyに変更
			Destroy( this.gameObject );
		}
	}

	/// <summary>
	/// 汎用的なディスパッチャ.
	/// </summary>
	static public System.Collections.IEnumerator Play(PARAM _param)
	{
		// リソース確保.
		MenuResourceManager.LoadResource(PREFAB_NAME);
		while( !MenuResourceManager.IsLoadedResource(PREFAB_NAME) )
		{
			yield return null;
		}

		GameObject obj = MenuResourceManager.CreateGameObject(PREFAB_NAME);
		if( obj != null )
		{
			UnlockTelop unlockTelop = obj.GetComponent<UnlockTelop>();
			if( unlockTelop != null )
			{
				// Yielding the Coroutine returned by StartCoroutine makes Play wait for Show,
				// which runs on the new object rather than on the caller.
				yield return unlockTelop.StartCoroutine( unlockTelop.Show(_param) );
			}
			// Play destroys the object itself, whatever IsAutoDelete holds.
			Destroy( obj );
		}

		// リソース開放.
		MenuResourceManager.RemoveResource(PREFAB_NAME);
	}

	#endregion


	#region PARAM CLASS

	/// <summary>
	/// パラメータクラス.
	/// </summary>
	public class PARAM
	{
		/// <summary>
		/// Show splits this on '\n'. An empty text gives one empty line, so only the first label
		/// stays active.
		/// </summary>
		public string text = string.Empty;	// テキスト
	}

	#endregion
}
