/*
 * Plays the item-stolen sequence in battle as one coroutine that the caller runs to completion. It
 * waits for the PrizeInBag resource and looks up the item. It then spawns a screen effect at the
 * screen position of the given world point and waits on the bag-storing animation of a new
 * PrizeInBag. After that it fills in the message, fades the window in through the TweenAlphaChild
 * on the same object, waits for a next-icon prompt, and fades out. Each yield keeps these stages
 * strictly in order.
 */
using UnityEngine;
using System.Collections;

public class MenuBattleStealWindow : MonoBehaviour {
    [SerializeField]
    private UILabel m_window_text;
    [SerializeField]
    private MenuNextIcon m_next_icon;
    [SerializeField]
    private GameObject m_effect_parent;
    [SerializeField]
    private GameObject m_parent_bag;

    public IEnumerator OpenWindow(Vector3 _pos, uint _item_id, NGUIUtilScalableUIRoot _ui)
    {
        // The load is requested first, then the loop yields one frame at a time until the resource
        // reports loaded, so CreateGameObject below can build the bag.
        MenuResourceManager.LoadResource("PrizeInBag");
        while (!MenuResourceManager.IsLoadedResource("PrizeInBag")) {
            yield return null;
        }

        GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(_item_id);
        // An unknown id logs and ends the coroutine before any effect or window change, so the
        // caller's yield returns at once with nothing shown.
        if(item == null) {
            Debug.LogError("[Error]間違ったアイテムＩＤが指定されました => " + _item_id);
            yield break;
        }

        // アニメーションスタート
        TweenAlphaChild alpha_anime = gameObject.GetComponent<TweenAlphaChild>();
        // Resetting with zero duration and playing backward snaps the window to its hidden end at
        // once, so it stays invisible while the effect and bag animation run.
        alpha_anime.Reset();
        alpha_anime.duration = 0;
        alpha_anime.Play(false);

        // 全体エフェクト
        GameObject eff = Instantiate(EffectManager.GetResource("eo001400")) as GameObject;
        if (eff != null) {
            eff.transform.parent = m_effect_parent.transform;
            int layer = eff.transform.parent.gameObject.layer;
            eff.layer = layer;
            Transform[] child = eff.GetComponentsInChildren<Transform>();
            foreach (Transform c in child) {
                c.gameObject.layer = layer;
            }

            Vector3 vPos = AspectCamera.WorldToScreenPoint(_pos);
            // WorldToScreenPoint gives pixels, and dividing by the screen size turns them into
            // 0..1 fractions. For example, x 540 on a 1080-wide screen becomes 0.5, which
            // ConvScreenPos then maps into UI coordinates.
            vPos.x /= Screen.width;
            vPos.y /= Screen.height;
            Vector2 pos = _ui.ConvScreenPos(vPos.x, vPos.y);

            Billboard bb = eff.GetComponent<Billboard>();
            bb = eff.GetComponentInChildren<Billboard>();
            if(bb != null) {
                GameObject obj = bb.gameObject;
                DestroyImmediate(bb);
                obj.transform.localScale = Vector3.one * 128;
            }

            ParticleScale particle = eff.GetComponentInChildren<ParticleScale>();
            if (particle != null) {
                particle.gameObject.transform.localScale = Vector3.one * 170;
            }

            eff.transform.localPosition = pos;
            eff.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
            eff.transform.localScale = Vector3.one;
            eff.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
        }

        // アイテムバックの生成＆アイテムをバックに入れるアニメ
        PrizeInBag prize = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
        prize.transform.localPosition = new Vector3(3000.0f, 2000.0f, -150.0f);
        yield return StartCoroutine(prize.PlayViewItemIconAndStoring(m_parent_bag.transform.parent.parent, _pos, _item_id, new Vector3(168.0f, 168.0f, 1.0f), 0.05f));

        // ウィンドウ本文
        string text_message = GameDataManager.SystemText.SearchTextString("battle_steal_window_message");
        m_window_text.text = string.Format(text_message, MenuUtil.GetMenuItemName(item, 0, false), 1);

        // ウィンドウのアニメーションスタート
        alpha_anime.duration = 0.3f;
        alpha_anime.Play(true);
        yield return new WaitForSeconds(alpha_anime.duration);

        // 次が表示できるの合図を出す
        MenuNextIcon next_icon = Instantiate(m_next_icon) as MenuNextIcon;
        if (next_icon) {
            Vector3 pos = transform.localPosition;
            next_icon.transform.parent = m_parent_bag.transform.parent.parent;
            next_icon.Position = new Vector3(pos.x, -1136.0f + pos.y);
            yield return StartCoroutine(next_icon.Play(null));
        }

        // ウィンドウのアニメーション終了
        alpha_anime.Play(false);
        yield return new WaitForSeconds(alpha_anime.duration);
    }
}
