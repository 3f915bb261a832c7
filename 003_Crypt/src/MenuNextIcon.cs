/*
 * Animates a "next" prompt icon whose coroutines run on a Coroutiner that Update steps once per
 * frame. __Play fades the panel in through m_TweenAlpha while Effect loops the idle and flash
 * tweens. Unless it is only showing, __Play locks UI control during the fade, waits for
 * OnButtonClick or ForceEnd, restores the earlier UI control state and unlocks any
 * MenuCommonButton on the collider. It then runs Remove, which fades out, calls the finish
 * callback and destroys the icon. Show runs the fade-in alone and leaves the icon up.
 */
using UnityEngine;
using System.Collections;

//-----ネクストアイコンクラス-----
//ネクストアニメーションコンポーネント
//class : MenuNextIcon
//is : MonoBehaviour
public class MenuNextIcon : MonoBehaviour {
    /// <summary>
    /// CameraDepth writes these values straight into the child Camera's depth.
    /// </summary>
    public enum Depth {
        Default = 60,
        Talk    = 59,
    }

    //-----インスペクタ情報-----
    [SerializeField]　UIPanel m_Panel;
    [SerializeField] BoxCollider m_Collider;

    [SerializeField] UISprite m_Sprite2;
    [SerializeField] UISprite m_Effect;


    //座標のヌルオブジェクト（パネルオブジェクト以下のオブジェクトに新しくパネルをつけたい場合等）
    [SerializeField] GameObject m_Null2;

    //エフェクトアニメーションオブジェクト（なぜかディシジョンアニメーションと統合できなかったので別に用意＞＜）

    [SerializeField] TweenPosition m_TweenIdle2;  //待機アニメーション
    [SerializeField] TweenAlpha m_TweenEffect;    //表示エフェクト

    [SerializeField] TweenAlpha m_TweenAlpha;     //終了アニメーション

    /// <summary>
    /// クリック待ち中かどうか
    /// </summary>
    private bool m_is_loop = false;
    /// <summary>
    /// Set only by ForceEnd and never cleared, so every later wait for a click in __Play ends at
    /// once.
    /// </summary>
    private bool m_is_force_end = false;

    /// <summary>
    /// コルーチンの制御
    /// </summary>
    private Coroutiner m_coroutine = new Coroutiner();

    //-----メソッド-----
    void Awake() {
        m_Panel.alpha = 0.0f;
        m_Effect.alpha = 0.0f;

        m_Sprite2.alpha = 1f;
    }

    void Start() {
    }

    /// <summary>
    /// コルーチン更新
    /// </summary>
    void Update() {
        // No coroutine here advances without this call.
        m_coroutine.MoveNext();
    }

    private void OnButtonClick(GameObject _obj) {
        m_is_loop = false;
    }

    //---ゲッター、セッター---
    public UIPanel Panel { get { return m_Panel; } }
    public UISprite Sprite {
        get {
            return m_Sprite2;
        }
        set {
            m_Sprite2 = value;
        }
    }

    public BoxCollider Collider { get { return m_Collider; } }

    public Vector3 Position {
        get { return m_Null2.transform.localPosition; }
        // Adds a fixed (280, 20, 0) offset that the getter does not remove: setting (0,0,0) and
        // then reading gives (280,20,0).
        set { m_Null2.transform.localPosition = value + new Vector3( 280.0f, 20.0f ); }
    }

    public Vector3 PositionWithoutOffset {
        set { m_Null2.transform.localPosition = value; }
    }

    public void SetPositionFromPosSize(Vector3 _pos, Vector3 _size) {
        // Places the anchor half a size right of and half a height below _pos, then raises it by
        // half the sprite height. For example, _pos (0,0,0), _size (100,40) and sprite y scale 30
        // give (50,-5,0.5).
        Vector3 l_new_pos = _pos + new Vector3(_size.x * 0.5f, -_size.y * 0.5f, 0.5f);
        l_new_pos.y += m_Sprite2.transform.localScale.y * 0.5f;

        m_Null2.transform.localPosition = l_new_pos;
    }

    public TweenAlpha TweenFade {
        get { return m_TweenAlpha; }
        set { m_TweenAlpha = value; }
    }

    public Depth CameraDepth {
        get {
            var camera = GetComponentInChildren<Camera>();
            // Camera depth is truncated to int, so depths other than 59 and 60 become unnamed
            // Depth values. With no child Camera the getter reads Default.
            return null != camera ? (Depth)(int)camera.depth : Depth.Default;
        }
        set {
            var camera = GetComponentInChildren<Camera>();
            if (null != camera) {
                camera.depth = (int)value;
            }
        }
    }

    /// <summary>
    /// ネクストアイコンアニメーションを実行する
    /// </summary>
    /// <param name="_finish">ネクストアイコンアニメーションを実行後に呼び出される</param>
    public void PlaySelf(System.Action _finish = null) {
        m_coroutine.Start(Play(_finish));
    }

    /// <summary>
    /// ネクストアイコンアニメーションを実行する
    /// </summary>
    /// <param name="_finish">ネクストアイコンアニメーションを実行後に呼び出される</param>
    public IEnumerator Play(System.Action _finish = null) {
        return __Play(_finish, false);
    }

    /// <summary>
    /// ネクストアイコンアニメーションを実行する
    /// </summary>
    /// <param name="_parent">このアイコンの親オブジェクト</param>
    /// <param name="_local_pos">親オブジェクトからの相対座標</param>
    /// <param name="_finish">ネクストアイコンアニメーションを実行後に呼び出される</param>
    public IEnumerator Play(
        Transform _parent, Vector3 _local_pos, System.Action _finish = null
    )
    {
        gameObject.transform.parent = _parent;
        Position = _local_pos;

        // Setting the flag before the inner Play starts makes this loop also wait through the
        // fade-in. The loop ends once a click clears the flag, while Remove may still be fading.
        m_is_loop = true;
        m_coroutine.Start(Play(_finish));
        while (m_is_loop) { yield return null; }
        yield return null;
    }

    /// <summary>
    /// 渡された座標にネクストアイコンを表示する
    /// </summary>
    public void Show() {
        m_coroutine.Start(__Play(null, true));
    }

    private IEnumerator __Play(
        System.Action _finish,
        bool _is_show_only
    )
    {
        m_Panel.alpha = 0.0f;
        m_Effect.alpha = 0.0f;

        m_Sprite2.alpha = 1.0f;

        MenuLayerManager.SetTagInHierarchy(gameObject);
        bool is_ctrl = false;
        if (!_is_show_only) {
            // Remembers whether UI control was on so it can be restored after the click. Show-only
            // mode leaves UI control alone.
            is_ctrl = GameManager.IsEnableUIControl();
            GameManager.DisableUIControl();
        }

        m_coroutine.StartChild(Effect(), null);
        bool is_end = false;
        // Playing forward and then calling Reset restarts the fade from its beginning. The end is
        // detected through onFinished, not by time.
        m_TweenAlpha.Play( true );
        m_TweenAlpha.Reset();
        m_TweenAlpha.onFinished = (x) => { is_end = true; };
        while (!is_end) { yield return null; }

        if (!_is_show_only) {
            GameManager.EnableUIControl();
            m_is_loop = true;
            // UI control is enabled during this wait so the click can arrive.
            while (m_is_loop && !m_is_force_end) { yield return null; }
            m_is_loop = false;

            if (is_ctrl) {
                GameManager.EnableUIControl();
            }
            else {
                GameManager.DisableUIControl();
            }

            /// コリジョンにボタンイベントが紐づいていたらイベント制御をアンロックしておく
            if (m_Collider != null) {
                var collider_btn = m_Collider.gameObject.GetComponent<MenuCommonButton>();
                if (collider_btn != null) {
                    collider_btn.IsControlLock = false;
                }
            }

            // Show-only mode never gets here, so the icon stays up and Effect keeps looping.
            m_coroutine.StartChild(Remove(_finish), null);
        }
    }

    /// <summary>
    /// ネクストアイコンを非表示にする
    /// </summary>
    public void Hide() {
        m_Panel.alpha = 0f;
        m_Effect.alpha = 0f;
        return;
    }

    public void ForceEnd() {
        m_is_force_end = true;
    }

    /// <summary>
    /// ネクストアイコンを終了させる
    /// </summary>
    /// <param name="_finish">ネクストアイコン終了後に実行される</param>
    public IEnumerator Remove(System.Action _finish = null) {

        //ネクスト全体のアニメーション部分を開始
        m_TweenAlpha.Play(false);
        //アニメーションの時間だけ待つ
        yield return Coroutiner.WaitForSeconds( m_TweenAlpha.duration );

        //コールバックがあったら実行
        if (_finish != null) {
            _finish();
        }

        //ネクストを破壊する
        GameObject.Destroy( gameObject );
    }

    private IEnumerator Effect() {
        bool is_end = false;

        m_TweenIdle2.eventReceiver = gameObject;
        // The callback captures is_end, and each loop pass clears it, so every pass waits for that
        // pass's own idle tween to finish.
        m_TweenIdle2.onFinished = (x) => { is_end = true; };

        // delay
        while (true) {
            // This loop has no exit. Each pass restarts the idle tween, waits 0.25 s, restarts the
            // flash fade, waits for the idle tween and then pauses 0.5 s, until m_coroutine stops
            // stepping it.
            is_end = false;

            m_TweenIdle2.Play( true );
            m_TweenIdle2.Reset();
            yield return Coroutiner.WaitForSeconds( 0.25f );

            m_TweenEffect.Play( true );
            m_TweenEffect.Reset();

            while (!is_end)
            { yield return null; }

            yield return Coroutiner.WaitForSeconds( 0.50f );
        }
    }
}
