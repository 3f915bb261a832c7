/*
 * Runs the end-of-trial screen. Start cancels any reserved story tracking, then saves the prologue
 * version and clear flag while saving is temporarily enabled, then starts ToThank. When isRelease
 * is true, ToThank loads an end image, fades it in and waits for a tap. Otherwise it waits one
 * second and calls OnClickSprite itself. m_Wait gates taps. LateUpdate triggers the same click
 * after 20 seconds in the Thank state. ToTitle fades out, resets all trial flags and ends the
 * scene.
 */
using UnityEngine;
using System.Collections;

public class TrialEndScript : MonoBehaviour
{
    [SerializeField]
    private UITexture m_texture = null;

    [SerializeField]
    private UITexture m_white = null;

    private float m_NowTime = 0;
    private float m_Wait = 0;

    private enum State
    {
        None = 0,
        Thank,
        ChangePlayer,
        Lv5,
        TALTETIA,
    };

    private State m_state = State.None;
    public static bool IsLaunchFirst = false;

    void Awake()
    {
    }

    void Start()
    {
        // Reserving 0 clears any pending story id, since TrackStoryReserved skips 0.
        TrackingUtility.ReserveTrackStory(0);

        TrialReset.FadeOut(0.00001f);
        m_NowTime = 0;

        // A 1x1 white texture that lets m_white draw as a plain white area.
        Texture2D texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, Color.white);
        texture.Apply();
        m_white.mainTexture = texture;

		//クリア処理
		bool __is_enable = SaveData.IsEnableSave();
        // Saving is forced on for this write. The earlier enabled state, read just above, is
        // restored after EndSave.
        SaveData.EnableSave();

		SaveData.BeginSave(false);
        SaveData.SaveValueString("[ProrogueVersion]", PlayDataManager.SAVE_VERSION);
		SaveData.SaveValueBool("[Prorogue][Clear]", true);
        PlayDataManager.IsPrologeClearFlg = true;

        SaveData.EndSave(true);

        if (!__is_enable)
            SaveData.DisableSave();

        StartCoroutine(ToThank());
    }

    void OnClickSprite()
    {
        // Taps are ignored until m_Wait passes 2 seconds. It counts up in LateUpdate and is reset
        // by ToThank.
        if (m_Wait <= 2.0f)
        {
            return;
        }
        if (m_state == State.None)
        {
            StartCoroutine(ToThank());
        }

        if (m_state == State.Thank)
        {
            StartCoroutine(ToTitle());
        }
    }

    IEnumerator ToThank()
    {
        GameManager.DisableUIControl();

        bool isRelease = PlayDataManager.NetworkSystemData.isRelease;
        // Set before the first yield, so the state is already Thank once Start's StartCoroutine
        // returns.
        m_state = State.Thank;

        if (isRelease)
        {
            string path = "Menu/Image/Logo/prologe_end.png";
            int hdl = AssetLoader.LoadRequest(path, null, 10);
            while (AssetLoader.IsDone(hdl) == false)
            {
                yield return null;
            }
            Texture tex = AssetLoader.GetAsset<Texture>(hdl);
            m_texture.mainTexture = tex;
            AssetLoader.Delete(hdl);

            yield return new WaitForSeconds(0.7f);

            MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
            while (MenuFade.IsFadeIn() == false)
            {
                yield return null;
            }

            GameManager.EnableUIControl();

            // Restarting at 1 means a tap is accepted about one second after the fade-in ends.
            m_Wait = 1;
        }
        else
        {
            yield return new WaitForSeconds(1.0f);

            // 3 is past the 2-second gate, so the following OnClickSprite call reaches the Thank
            // branch and starts ToTitle at once.
            m_Wait = 3;
            OnClickSprite();
        }
    }

    IEnumerator ToTitle()
    {
        GameManager.DisableUIControl();

        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
        while (MenuFade.IsPlaying())
        {
            yield return null;
        }
        // Runs only after the fade-out has stopped playing, so the reset is not visible on screen.
        TrialReset.ForceReset_AllFlag();
        SceneManager.RequestEndScene(gameObject, null);
    }
    void LateUpdate()
    {
        m_Wait += Time.deltaTime;
        // m_NowTime is set to 1000 when the auto-advance fires, so this stops the timer and the
        // advance happens once.
        if (m_NowTime >= 999.0f)
        {
            return;
        }
        m_NowTime += Time.deltaTime;


        // After 20 seconds in Thank, this acts as a tap. It still has to pass the m_Wait check in
        // OnClickSprite.
        if (m_NowTime >= 20.0f && m_state == State.Thank)
        {
            m_NowTime = 1000;
            OnClickSprite();
        }

    }
}
