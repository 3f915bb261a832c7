/*
 * Plays a title built from separate character sprites in three stages. ApperTelop first calls
 * Init, which resets the root scale and gives each sprite a child scale tween running from 2 to 1,
 * cloned from the serialized template when missing. Init also links that tween to the sprite's
 * sync component and hides the sprite. ApperTelop then reveals the sprites one at a time, waiting
 * for each tween to finish while the tint fades from overbright to white. Show only waits, and
 * DisapperTelop fades every sprite out while growing the root to five times its size, then
 * deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class MenuDropFeverStartTelop : MonoBehaviour
{
    // テロップ演出文字群
    [SerializeField]
    private UISprite[]                  m_telop_char_array;
    // 演出用Tween
    [SerializeField]
    private TweenScale                  m_telop_tween;
    
    void Awake()
    {
        // Hides every character, so nothing shows before ApperTelop reveals them.
        foreach(UISprite tmp_sprite in m_telop_char_array)
        	tmp_sprite.gameObject.SetActive(false);
    }

    private void Init()
    {
        transform.localScale = new Vector3(1, 1);
        foreach(UISprite tmp_sprite in m_telop_char_array) 
        {
            // GetComponentInChildren also checks the sprite's own object, so a tween from an
            // earlier run is reused and repeated Init calls do not clone another.
            TweenScale tween = tmp_sprite.gameObject.GetComponentInChildren<TweenScale>();
            if (tween == null)
            {
                tween = Instantiate(m_telop_tween) as TweenScale;
                tween.transform.parent = tmp_sprite.gameObject.transform;
            }

            tween.transform.localPosition = Vector3.zero;
            tween.transform.localRotation = Quaternion.identity;
            // The tween's object starts at its from value of 2, so the first frame does not flash
            // at full size.
            tween.transform.localScale = Vector3.one * 2.0f;
            tween.from = Vector3.one * 2.0f;
            tween.to = Vector3.one * 1.0f;

            tween.enabled = false;

            SyncTransform sync = tmp_sprite.gameObject.GetComponent<SyncTransform>();
            if (sync == null)
            {
                sync = tmp_sprite.gameObject.AddComponent<SyncTransform>();
            }
            // Points the sprite's sync component at the tween's transform; the tween animates that
            // child object, not the sprite itself.
            sync.SyncScale = tween.transform;
            tmp_sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            tmp_sprite.gameObject.SetActive(false);
        }
    }
    
    // 登場演出
    public IEnumerator ApperTelop()
    {
        Init();

        if (m_telop_char_array == null) 
            yield break;

        int nIndex = 0;
        // テロップをゆっくり登場させる
        while(nIndex < m_telop_char_array.Length)
        {
            if(m_telop_char_array[nIndex] != null) 
            {
                m_telop_char_array[nIndex].gameObject.SetActive(true);
                // Tint values above 1 start the character overbright. For example, with a tween
                // duration of 0.5 the loop below sets 2 - 0.25 / 0.5 = 1.5 at 0.25 seconds and
                // reaches about 1 at the end.
                m_telop_char_array[nIndex].color = new Color(2.0f, 2.0f, 2.0f, 1.0f);
                TweenScale scale = m_telop_char_array[nIndex].GetComponentInChildren<TweenScale>();
                if (scale != null) 
                {
                    scale.enabled = true;
                    scale.Reset();
                    scale.Play(true);

                    float time = 0.0f;
                    // Each character waits for its own tween's duration, so characters appear
                    // strictly one after another; a sprite without a tween is shown at once.
                    while(time < scale.duration)
                    {
                        time += Time.deltaTime;
                        float color = 2.0f - time / scale.duration;
                        m_telop_char_array[nIndex].color = new Color(color, color, color, 1.0f);
                        yield return null;
                    }
                }
                // Snaps scale and tint to their final values, because the last frame's time
                // usually overshoots the duration and leaves the tint slightly below 1.
                m_telop_char_array[nIndex].transform.localScale = Vector3.one;
                m_telop_char_array[nIndex].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
            nIndex ++;
        }
    }
    
    // テロップ待機
    public IEnumerator Show(float _time)
    {
        yield return new WaitForSeconds(_time);
    }
    
    // 消えるテロップ
    public IEnumerator DisapperTelop(float _time)
    {   
        float time = 0.0f;
        while(time < _time)
        {
            time += Time.deltaTime;
            
            // Example with _time 0.5: at 0.25 seconds alpha is 0.5 and the root scale is 1 + 0.5 *
            // 4 = 3, ending near 5.
            float alpha = 1.0f - time / _time;
            foreach (UISprite sprite in m_telop_char_array)
                sprite.color = new Color(1, 1, 1, alpha);
            
            float scale = 1.0f + ((time / _time) * 4.0f);
            transform.localScale = new Vector3(scale, scale);
            yield return null;
        }
        // Forces full transparency afterwards. This covers a last-frame overshoot, which would
        // push alpha below zero, and a _time of zero, where the loop never runs.
        foreach (UISprite sprite in m_telop_char_array)
            sprite.color = new Color(1, 1, 1, 0.0f);
        
        // Init resets the root scale to 1, undoing the growth made here.
        gameObject.SetActive(false);
    }
}
