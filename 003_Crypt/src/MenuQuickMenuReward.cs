/*
 * Plays a one-shot reward presentation for a single item. Setup stores the item and hides the
 * background, and RunWindow then fades the background in over 0.3 s. Next it shows the item icon
 * in a bag and opens a touch-wait message with the item's name and count. After the player closes
 * the message, the item is stored into the bag, the temporary objects are destroyed, the main
 * status menu is refreshed and the background fades out. IsRunWindow stays true from the first
 * fade-in until the fade-out has finished.
 */
using System.Collections;
using UnityEngine;
using Common;

public class MenuQuickMenuReward : MonoBehaviour
{
	[SerializeField]
	private GameObject m_reward_logo;
	[SerializeField]
	private UIPanel m_bg_panel;
	private uint m_item_id;
	private uint m_item_num;
	private bool m_is_run_window;
	private Coroutiner m_coroutiner = new Coroutiner();

	public bool IsRunWindow
	{
		get
		{
			return m_is_run_window;
		}
	}

	/// <summary>
	/// Must be called before RunWindow: the reward sequence reads the item id and count stored
	/// here, and the zero alpha is the start of the fade-in.
	/// </summary>
	public void Setup(uint _item_id, uint _item_num)
	{
		m_item_id = _item_id;
		m_item_num = _item_num;

		m_bg_panel.alpha = 0.0f;
	}

	public void RunWindow()
	{
		StartCoroutine(SeqRunWindow());
	}

	/// <summary>
	/// Sets IsRunWindow, runs the reward display as a nested coroutine and clears IsRunWindow only
	/// after the fade-out wait.
	/// </summary>
	IEnumerator SeqRunWindow()
	{
		m_is_run_window = true;

		// Reuses an existing TweenAlpha on the panel if there is one, so a second run does not
		// stack tweens.
		TweenAlpha bg_alpha = Utility.AddComponentNoDuplication<TweenAlpha>(m_bg_panel.gameObject);
		bg_alpha.from = 0.0f;
		bg_alpha.to = 1.0f;
		bg_alpha.duration = 0.3f;

		// The wait matches the 0.3 s tween duration, so the reward starts only once the background
		// is fully opaque.
		yield return new WaitForSeconds(0.3f);

        // The flag is set by GetRewardItem's callback; polling it each frame keeps this sequence
        // paused until the whole reward display has ended.
        bool is_get_item_end = false;
        StartCoroutine(GetRewardItem(0, 0, ()=>
        {
            is_get_item_end = true;
        }));

        while (!is_get_item_end)
        {
            yield return (null);
        }

		// Playing the same tween in reverse fades the panel from 1 back to 0.
		bg_alpha.Play(false);

		yield return new WaitForSeconds(0.3f);
		
		m_is_run_window = false;
		yield break;
	}

	private IEnumerator GetRewardItem(uint _item_id, uint _item_num, System.Action _end_call_back)
	{
		//常駐しているアイテムがなくなるのを防ぐために機能しているロード待ち
		while (!MenuResourceManager.IsLoadedResourceAll())
		{
			yield return null;
		}
		// Bag and message window are parented under this object and then moved 1000 units left and
		// right of its origin before being placed.
		PrizeInBag bag = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
		Common.Utility.ResetTransform(bag.gameObject.transform, this.transform);
        bag.gameObject.transform.localPosition = Vector3.left * 1000.0f;
        bag.SetDepth(PrizeInBag.CameraDepth.NMQ);

		// The icon is positioned from the screen size (half width, negative half height), sized
		// 130 by 130, and shows the item stored by Setup.
		yield return StartCoroutine(bag.ViewItemIcon(new Vector2(Common.UI.ScreenSize.x * 0.5f, Common.UI.ScreenSize.y * -0.5f), new Vector3(130.0f, 130.0f), m_item_id));

        MenuTouchWaitWindow window = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
        Common.Utility.ResetTransform(window.gameObject.transform, this.transform);
        window.gameObject.transform.localPosition = Vector3.right * 1000.0f;
        string window_text = GameDataCommon.SystemText.SearchTextString("quick_menu_reward_message");
        window.ResetParam();
        window.IsAutoResize = true;
        window.Win.transform.localPosition =
            new Vector3(320.0f, -940.0f);
        window.WinSpr.transform.localScale = new Vector3(568.0f, 100.0f);
        window.WinText.text = string.Format(window_text, GetRewardItemWindowName(m_item_id, m_item_num));
        window.SetupAutoResize();
        // Show runs on its own, and the loop below waits for the window to report it is no longer
        // shown, that is, until the player dismisses it.
        StartCoroutine(window.Show());

		while (window.IsShow)
		{
			yield return null;
		}
        
		yield return StartCoroutine(bag.PlayStoringItemSprite(this.transform));

		// The null checks cover objects that Unity has already destroyed, which compare equal to
		// null.
		if (window != null)
			Destroy(window.gameObject);
		if(bag != null)
			Destroy(bag.gameObject);

		MenuMainStatus.UpdateMainStatusMenu(true);

		yield return new WaitForSeconds(0.1f);

		if (_end_call_back != null)
		{
			_end_call_back();
        }
    }

    /// <summary>
    /// Returns an empty string when the item id is unknown; otherwise it returns the item name,
    /// plus the recipe footer for recipe items, followed by "&lt;NUM&gt;" and the count, e.g. count
    /// 3 ends in "&lt;NUM&gt;3".
    /// </summary>
    private string GetRewardItemWindowName(uint _item_id, uint _item_num)
    {
        string name = string.Empty;

        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (item_info == null)
        {
            return string.Empty;
        }

        name += MenuUtil.GetWindowMenuItemName(item_info, 0, false); 
        if (GDSItemConfig.IsRecipeItem(_item_id))
        {
            name += GameDataManager.SystemText.SearchText("sys_msg_get_recipe_footer").m_text;
        }

        name += "<NUM>" + _item_num;

        return name;
    }
}
