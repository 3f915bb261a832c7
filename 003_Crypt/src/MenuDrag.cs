/*
 * Pages an object by dragging and flicking on a grid whose cell size is Collision. Positions are
 * converted to cell units, clamped to MinMove..MaxMove and rounded. OnPress, OnDrag and OnFlicked
 * set m_target_pos, and Update eases the object toward it. Update sends m_OnMoveEnd with the
 * reached cell once it arrives. While pressed, OnDrag moves the object directly, and Update stands
 * aside.
 */
using UnityEngine;
using System;

/// <summary>
/// ドラッグ制御
/// </summary>
public class MenuDrag : MonoBehaviour
{
    // ドラッグするオブジェクト
    [SerializeField] private GameObject m_Object = null;
    // 当たり判定
    [SerializeField] private Vector2 m_Collision = new Vector2(640, 1136);
    // 移動感度
    [SerializeField] private Vector2    m_Scale     = Vector2.one;
    // 移動範囲下限
    [SerializeField] private Vector2    m_MinMove   = new Vector2(-1, -1);
    // 移動範囲上限
    [SerializeField] private Vector2 m_MaxMove = Vector2.zero;
    // スプリング効果反転
    [SerializeField] private bool m_NotSpring = false;
    // 移動時の補完係数
    [SerializeField] private float m_MoveCoef = 0.25f;
    // パラメータドラッグ量移動
    private  Vector2    m_move = Vector2.zero;
    // ドラッグ操作禁止
    [SerializeField] private bool m_IsDragControlLock = false;
    // ドラック後目標位置
    private Vector2 m_target_pos = Vector2.zero;
    // 通知メッセージ用オブジェクト
    [SerializeField] private GameObject m_MsgObject;
    // 移動終了時メッセージ
    [SerializeField] private string m_OnMoveEnd = null;
    // ドラック中か
    private bool m_is_press = false;
    // ドラック終了と共に移動中
    private bool m_is_moving = false;
    // NGUIのUIRoot
    private UIRoot m_root = null;
    // クリック許容ドラック量
    [SerializeField] private float m_DragClickPlay = 16.0f;
    // ドラッグ開始時座標
    private Vector2 m_now_pos = Vector2.zero;
    // フリックSE
    [SerializeField] private int m_SeFlick = -1;

    // 制御オブジェクト
    public GameObject Object
    {
        get { return m_Object; }
        set { m_Object = value; }
    }
    
    // 判定サイズ
    public Vector2 Collision
    {
        get { return m_Collision; }
        set { m_Collision = value; }
    }
    
    // 移動感度
    public Vector2 Scale
    {
        get { return m_Scale; }
        set { m_Scale = value; }
    }
    
    // 移動下端
    public Vector2 MinMove
    {
        get { return m_MinMove; }
        set { m_MinMove = value; }
    }
    
    // 移動上端
    public Vector2 MaxMove
    {
        get { return m_MaxMove; }
        set { m_MaxMove = value; }
    }

    public Vector2 NowMove
    {
        get {
            if (m_Object == null)
            {
                return Vector2.zero; 
            }
            Vector3 pos = m_Object.transform.localPosition;
            // Converts pixels to cells and clamps them. Example: with Collision.x 640 and x =
            // -960, -1.5 clamps to -1 under the default range of -1..0.
            float x = pos.x / Collision.x;
            float y = pos.y / Collision.y;
            x = Mathf.Clamp( x, MinMove.x, MaxMove.x);
            y = Mathf.Clamp( y, MinMove.y, MaxMove.y);
            return new Vector2(x,y);
        }
    }
    
    public Vector2 NowRoundMove
    {
        get{
            Vector2 a = NowMove;
            float x = Mathf.Round( a.x );
            float y = Mathf.Round( a.y );
            return new Vector2(x,y);
        }
    }
    
    public Vector2 TargetMove
    {
        get{
            // Not clamped, unlike NowMove.
            float x = Mathf.Round( m_target_pos.x / Collision.x );
            float y = Mathf.Round( m_target_pos.y / Collision.y );
            return new Vector2(x,y);
        }
    }
    
    // 反応の良さ
    public float MoveCoef
    {
        get { return m_MoveCoef; }
        set { m_MoveCoef = value; }
    }
    
    // ドラック量
    public Vector2 Move
    {
        get { return m_move; }
    }
    //移動中か
    public bool IsMoving
    {
        get { return m_is_moving; }
    }
    //操作ロック
    public bool IsControlLock
    {
        get { return m_IsDragControlLock; }
        set { m_IsDragControlLock = value; }
    }
    
    // ドラッグがクリック許容量に落ちているか
    public bool IsClickable
    {
        get
        {
            // Length of the total drag since the last press; under m_DragClickPlay (16 by default)
            // the press still counts as a click.
            float dist = Vector2.Distance( Vector2.zero, Move );
            return dist < m_DragClickPlay;
        }
    }

    public void ResetObject()
    {
        if( m_Object != null ){
            m_Object.transform.localPosition = m_target_pos;
        }
    }

    public void ResetTarget()
    {
        if (m_Object != null){
            m_target_pos = m_Object.transform.localPosition;
        }
    }

    // 座標指定
    public void SetTarget( float _x, float _y )
    {
        // Example: _x = -700 with Collision.x 640 gives -1.09, which rounds to -1, so the target
        // is -640.
        float a = Mathf.Round( _x / Collision.x );
        float b = Mathf.Round( _y / Collision.y );

        a = Mathf.Clamp(a,m_MinMove.x,m_MaxMove.x);
        b = Mathf.Clamp(b,m_MinMove.y,m_MaxMove.y);

        m_target_pos.x = a * Collision.x;
        m_target_pos.y = b * Collision.y;
        // Clearing the press lets Update start easing at once; m_is_moving makes it send the
        // move-end message on arrival.
        m_is_press = false;
        m_is_moving = true;
    }
    
    // ゲーム開始
    private void Start()
    {
        // NGUIのスケール取得用
        GameObject uiroot = NGUIUtilPos.GetUIRootGameObject( gameObject ); 
        if (uiroot != null)
        {
            m_root = uiroot.GetComponent<UIRoot>();
        }
        if (m_Object != null)
        {
            // 初回座標
            m_target_pos = m_Object.transform.localPosition;
        }
    }
    
    // 毎フレーム更新
    private void Update()
    {
        if (m_Object == null)
        {
            return;
        }

        // ドラック中はリアルタイム微同期
        if (m_is_press)
        {
            // While pressed, OnDrag moves the object directly.
            return;
        }

        // 補完移動
        Vector2 now_pos = m_Object.transform.localPosition;
        float dist = Vector2.Distance( m_target_pos, now_pos );
        // 完全に到達した
        if (dist < 2.0f){
            m_Object.transform.localPosition = m_target_pos;
            // 移動中の場合目標位置をメッセージに流す
            if (m_is_moving){
                if( m_MsgObject != null ){
                    m_MsgObject.SendMessage( m_OnMoveEnd, NowRoundMove, SendMessageOptions.DontRequireReceiver );
                }
                m_is_moving = false;
            }
            return ;
        }

        // Scales the step by frame time. At 30 fps the default coefficient moves 0.25 of the
        // remaining distance per frame; at 60 fps it moves 0.125 per frame.
        float dlttime = Time.deltaTime * 30.0f;
        Vector3  lp = Vector2.Lerp( now_pos, m_target_pos, m_MoveCoef * dlttime );
        // Vector2.Lerp drops z, so the object's own depth is put back.
        lp.z = m_Object.transform.localPosition.z; 
        m_Object.transform.localPosition = lp;
    }

    /// <summary>
    /// 出力
    /// </summary>
    /// <param name="_pressed">_pressed.</param>
    private void OnPress(bool _pressed)
    {
        if (!enabled)
        {
            return;
        }
        if( m_IsDragControlLock ){
            return ;
        }
        if( _pressed ){
            if ( m_Object != null){
                // Records the cell the press started from and resets the drag total used by
                // IsClickable.
                m_now_pos = NowRoundMove;
            }
            m_move = Vector2.zero;
        }else{
            // ドラック完了
            if ( m_is_press && ( m_Object != null )){
                //ドラック量取得
                Vector2 ret;
                // Snaps to the nearest cell inside the range. A drag past the ends is clamped
                // here, so the object is pulled back to the edge.
                ret = NowRoundMove;
                //指示量から動作ポジの計算
                m_target_pos.x = ret.x * Collision.x;
                m_target_pos.y = ret.y * Collision.y;
                m_is_moving = true;
            }

            if (m_SeFlick != -1)
            {
                // Converts the starting cell back to pixels to see whether this release changed
                // the page.
                Vector2 target = Vector2.Scale(m_now_pos, Collision);
                if (target != m_target_pos && m_SeFlick != 0)
                {
                    SoundManager.Play(SND_TYP.SE, m_SeFlick);
                }
            }
        }
        // Assigned last so the release branch above can read the state from before this event.
        m_is_press = _pressed;
    }
    /// <summary>
    /// ドラッグ時の挙動
    /// </summary>
    /// <param name="_delta">_delta.</param>
    private void OnDrag(Vector2 _delta)
    {
        if(!m_is_press || !enabled){
            return;
        }
        if( m_IsDragControlLock ){
            return;
        }
        
        // Converts the screen delta using the ratio NGUIUtilPos gives for m_root, then applies
        // per-axis Scale; a Scale of 0 freezes that axis.
        Vector2 mv = NGUIUtilPos.GetAdjustRation(m_root) * _delta;
        mv = Vector2.Scale(mv, Scale);
        // 移動量加算
        m_move += mv;

        // ドラッグ中はリアルタイム同期
        if (m_Object != null)
        {
            Vector3 lp = m_Object.transform.localPosition;
            lp.x += mv.x;
            lp.y += mv.y;

            // スプリング反射型
            if (m_NotSpring)
            {
                // With m_NotSpring the object cannot be dragged past the range; otherwise it can,
                // and the release snap pulls it back.
                lp.x = Mathf.Clamp(lp.x,m_MinMove.x * m_Collision.x, m_MaxMove.x * m_Collision.x);
                lp.y = Mathf.Clamp(lp.y,m_MinMove.y * m_Collision.y, m_MaxMove.y * m_Collision.y);
            }

            m_Object.transform.localPosition = lp;
        }
    }
    
    //フリック処理
    private void OnFlicked(MenuThrowContents.ThrowInfo _throw)
    {
        if(_throw.m_dir == Vector2.zero){
            return;
        }
    
        // Angle of the flick in degrees; within 45 degrees of the x axis counts as horizontal.
        float rad = Mathf.Atan2( _throw.m_dir.y, _throw.m_dir.x ) * Mathf.Rad2Deg;
        //左右フリック
        if( (rad < 45.0f && rad > -45.0f) || (rad > 135.0f || rad < -135.0f) ){
            if( Scale.x > 0.0f ){
                if (Object != null)
                {
                    m_now_pos = NowRoundMove;
                }
                // Steps one cell in the flick's direction from the current rounded cell. Example:
                // at cell 0 with a leftward flick, -1 gives a target of -640 under the defaults.
                float x = Mathf.Clamp( m_now_pos.x + Mathf.Sign(_throw.m_dir.x), m_MinMove.x, m_MaxMove.x );
                float y = Mathf.Clamp( m_now_pos.y, m_MinMove.y, m_MaxMove.y );
                m_target_pos.x = x * Collision.x;
                m_target_pos.y = y * Collision.y;
                // Clearing the press lets Update ease toward the new target right away.
                m_is_press = false;
                m_is_moving = true;
            }
        //上下フリック
        }else if( (rad > 45.0f && rad < 135.0f) || (rad < 45.0f || rad > -135.0f) ){
            // Same step on y, done only when vertical dragging is enabled by a positive Scale.y.
            if( Scale.y > 0.0f ){
                if (Object != null)
                {
                    m_now_pos = NowRoundMove;
                }
                float x = Mathf.Clamp( m_now_pos.x, m_MinMove.x, m_MaxMove.x );
                float y = Mathf.Clamp( m_now_pos.y + Mathf.Sign(_throw.m_dir.y), m_MinMove.y, m_MaxMove.y );
                m_target_pos.x = x * Collision.x;
                m_target_pos.y = y * Collision.y;
                m_is_press = false;
                m_is_moving = true;
            }
        }
    }
}
