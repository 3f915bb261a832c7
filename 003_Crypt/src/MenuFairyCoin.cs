/*
 * Displays the player's fairy coin count beside a button that opens the fairy shop, and plays in
 * and out animations for the dialog that spawns it. A click starts the shop flow on GameManager's
 * instance and sets m_is_shop_open while it runs. An End call that asks for destruction during
 * that time is deferred through m_reserve_destroy until the shop closes.
 */
using UnityEngine;
using System.Collections;

public class MenuFairyCoin : MonoBehaviour
{
    [SerializeField]
    UILabelGradation m_numLabel;
	[SerializeField]
	GameObject m_Button;
	[SerializeField]
	GameObject m_BindColliderButton;
    bool m_is_shop_open = false;
    bool m_reserve_destroy = false;
    bool m_is_deactive_root = false;
    Coroutiner m_coroutiner = new Coroutiner();
    private int fairy_coin_num;

    public Vector3 Pos
	{
		get
		{
			return m_Button!=null ? m_Button.transform.localPosition: Vector3.zero;
		}
		set
		{
			if(m_Button!=null)
			{
				// The collider button is moved to the same spot as the visible button so the two
				// stay aligned; the getter reads only m_Button.
				m_BindColliderButton.transform.localPosition = m_Button.transform.localPosition = value;
			}
		}
	}
    public bool IsDeactiveRoot
    {
        get
        {
            return m_is_deactive_root;
        }
        set
        {
            m_is_deactive_root = value;
        }
    }

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // フェアリーコイン枚数表示の更新
        if (m_numLabel != null)
        {
            // Caches the shown count so LateUpdate rewrites the label only when FairyCoinNum
            // differs from it.
            fairy_coin_num = PlayDataManager.PlayerData.FairyCoin;
            m_numLabel.text = fairy_coin_num.ToString();
        }
    }

    // Update is called once per frame
    void Update()
    {
        m_coroutiner.MoveNext();
    }

    void LateUpdate()
    {
        // フェアリーコイン枚数表示の更新
        if (m_numLabel != null && fairy_coin_num != PlayDataManager.PlayerData.FairyCoinNum)
        {
            fairy_coin_num = PlayDataManager.PlayerData.FairyCoinNum;
            m_numLabel.text = PlayDataManager.PlayerData.FairyCoinNum.ToString();
        }
    }

    void OnButtonClick(GameObject _go)
    {
        // Runs on GameManager's instance, so the shop coroutine is owned by that object rather
        // than by this one.
        GameManager.Instance.StartCoroutine(PlayFairyShop());
    }

    IEnumerator PlayFairyShop()
    {
        Transform root = null;
        if(m_is_deactive_root)
        {
            // The scene root is passed to the shop only when IsDeactiveRoot is set; otherwise null
            // is passed.
            root = transform.root;
        }
        m_is_shop_open = true;
        yield return GameManager.Instance.StartCoroutine(FairyShop.PlayFairyShop(root));
        m_is_shop_open = false;
        // Carries out a destruction that End requested while the shop was open.
        if (m_reserve_destroy)
        {
            GameObject.Destroy(gameObject);
        }
    }

    public void Play()
    {
        MenuCommonAnimation mca = GetComponent<MenuCommonAnimation>();
        if (mca)
        {
            mca.PlayListIndex = 0;
            mca.RunTween();
        }
    }

    public void End(bool _auto_destroy)
    {
        print("Coin.End");
        MenuCommonAnimation mca = GetComponent<MenuCommonAnimation>();
        // Without a MenuCommonAnimation, neither the out animation nor the destruction happens.
        if (mca)
        {
            mca.PlayListIndex = 1;

            if (_auto_destroy)
            {
                // While the shop is open, destruction waits for PlayFairyShop to finish; otherwise
                // it runs when the out animation completes.
                if (m_is_shop_open)
                {
                    m_reserve_destroy = true;
                }
				else
				{
				    mca.OnCompeteFunc = delegate() { GameObject.Destroy(gameObject); };
		        }
	        }

            mca.RunTween();
        }
    }
}
