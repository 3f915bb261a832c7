/*
 * Shows the trial's opening and closing messages over a black background. ShowStartMessage fades
 * in with message 1 and waits for a tap, swaps to message 2 and waits again, then fades out and
 * hides message 2 and the background. ShowEndMessage fades in the background and message 3 and
 * waits for a tap, leaving both visible. Taps arrive through OnButtonClick, which sets a flag
 * shared by every wait. UI input is disabled during fades and tweens and enabled only while
 * waiting.
 */
using UnityEngine;
using System.Collections;

public class TrialEventMessage : MonoBehaviour
{
	[SerializeField] private UILabel m_Message01;
	[SerializeField] private UILabel m_Message02;
	[SerializeField] private UILabel m_Message03;
    [SerializeField] private UITexture m_BlackBack;

	private Texture2D m_texture;

    void Awake()
    {
        //背景用黒テクスチャの生成
        m_texture = new Texture2D(1, 1);
        m_texture.SetPixel(0, 0, Color.black);
        m_texture.Apply();
        m_BlackBack.mainTexture = m_texture;

        // Input stays off from Awake until the start message has finished fading in.
        GameManager.DisableUIControl();
    }

	private bool m_is_touch = false;		// タッチ確認
    private void OnButtonClick()
	{
		m_is_touch = true;
	}

    public IEnumerator ShowStartMessage()
    {
		m_Message01.gameObject.SetActive(true);

		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
        {
			yield return null;
        }

		GameManager.EnableUIControl();

        while (!m_is_touch)
        {
            yield return null;
        }

		// Cleared so the next wait needs a new tap.
		m_is_touch = false;

		GameManager.DisableUIControl();

		TweenAlpha twn_alp01 = TweenAlpha.Begin(m_Message01.gameObject, 0.3f, 0);
		while (twn_alp01 != null && twn_alp01.enabled)
        {
            yield return null;
        }

        m_Message01.gameObject.SetActive(false);

        m_Message02.gameObject.SetActive(true);
		TweenAlpha twn_alp02 = TweenAlpha.Begin(m_Message02.gameObject, 0.3f, 1);
		// Set after Begin so message 2 fades from fully transparent to opaque.
		twn_alp02.from = 0;
		while (twn_alp02 != null && twn_alp02.enabled)
		{
			yield return null;
		}

        yield return null;

		GameManager.EnableUIControl();

		// This flag is not cleared afterwards. ShowEndMessage clears it before its own wait, so
		// this tap does not end that wait early.
		while (!m_is_touch)
		{
			yield return null;
		}

        GameManager.DisableUIControl();
        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while( !MenuFade.IsFadeOut() )
		{
			yield return null;
		}

		m_Message02.gameObject.SetActive(false);
        m_BlackBack.gameObject.SetActive(false);
	}

	public IEnumerator ShowEndMessage()
	{
        TweenAlpha twn_alp = TweenAlpha.Begin(m_BlackBack.gameObject, 0.3f, 1);
        // ない可能性もある
        if (twn_alp)
        {
            // The background is activated only when a tween was returned.
            m_BlackBack.gameObject.SetActive(true);
            twn_alp.from = 0;
            while (twn_alp.enabled)
            {
                yield return null;
            }
        }

        m_Message03.gameObject.SetActive(true);
        TweenAlpha twn_alp03 = TweenAlpha.Begin(m_Message03.gameObject, 0.3f, 1);
        // ない可能性もある
        if (twn_alp03)
        {
            twn_alp03.from = 0;
            while (twn_alp03.enabled)
            {
                yield return null;
            }
        }

        // Drops any earlier tap so that only a new tap ends the end message.
        m_is_touch = false;
		while (!m_is_touch)
		{
			yield return null;
        }
    }
}
