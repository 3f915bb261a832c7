/*
 * Shows a result message as a coroutine that fades in through TweenAlpha, shows the next icon,
 * waits for a fresh touch, fades out, and then destroys its own GameObject. Each fade waits until
 * OnTweenEnd sets the flag, so OnTweenEnd must be called when each tween finishes, or Play never
 * proceeds.
 */
using UnityEngine;

using System.Collections;

public class MenuResultWindow : MonoBehaviour
{
    [SerializeField] private UILabel m_label;
    private bool m_open_flg = false;

    private TweenAlpha m_tween_alpha;

    private MenuNextIcon m_next_icon;

    private bool m_is_tween_end = false;

    public void Awake()
    {
        m_tween_alpha = GetComponent<TweenAlpha>();
    }

    public IEnumerator Play(string _text, MenuNextIcon _next_icon)
    {
        m_open_flg = true;

        m_next_icon = _next_icon;
        m_next_icon.Position = this.transform.localPosition;

        //TweenAlpha再生前にTweenAlphaで指定しているオブジェクトをSetActive() , m_next_iconに表示位置が届く時間かせぎ
        yield return null;

        this.gameObject.SetActive(true);

        m_label.text = _text;

        m_is_tween_end = false;
        m_tween_alpha.Reset();
        m_tween_alpha.Play(true);

        while( m_is_tween_end == false )
        {
            yield return null;
        }

        if( m_next_icon)
        {
            m_next_icon.Show();
        }


        // The half-second pause and the wait for every touch to lift mean that only a touch begun
        // after the window appeared will close it.
        yield return new WaitForSeconds(0.5f);

        while (InputTouch.GetTouchCount() != 0)
        {
            yield return null;
        }
        while (InputTouch.GetTouchCount() == 0)
        {
            yield return null;
        }

        m_next_icon.Hide();

        m_is_tween_end = false;
        // Play(false) runs the same tween backwards, fading the window out.
        m_tween_alpha.Play(false);

        while (m_is_tween_end == false)
        {
            yield return null;
        }

        Destroy(gameObject);
    }

    public void OnTweenEnd()
    {
        m_is_tween_end = true;
    }
}
