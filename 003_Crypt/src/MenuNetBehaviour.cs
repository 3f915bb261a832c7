/*
 * Runs one network coroutine per cycle on a GameObject it builds itself, optionally parented under
 * the object given to the constructor, and then reports the outcome. Run sets the busy flag and
 * starts Play through the MenuBehaviour's coroutiner. Play clears the shared MenuGameDataUtil
 * error, waits for the supplied operation, destroys the object and copies the shared error state
 * into this instance. Callers poll CheckBusy until it is false, then read IsError and
 * GetErrorCode.
 */
using UnityEngine;
using System.Collections;
//----1サイクルで死ぬクラス
//（複数工程を監視するときに使用。ネットからデータ取得して→それを元に処理を実行して
//→終了、という処理の流れに対応）
//
//自ら実行用のオブジェクトを作成し、そのオブジェクトでネットの処理を行うようにしている
public class MenuNetBehaviour
{
  //////////////////////////////////
  //----メンバ変数
  //////////////////////////////////
  bool m_Busy;    //----サイクル中か
  /// <summary>
  /// Set only at the end of Play, from the shared MenuGameDataUtil.NetError.
  /// </summary>
  MenuGameDataUtil.NET_ERROR m_Error; //----ネットのエラーの状態
  NetErrorCode.ErrorCode m_ErrorCode = NetErrorCode.ErrorCode.default_erorr;  //----申請エラーコード
  GameObject m_Object;    //----動作用オブジェクト
  GameObject m_Parent;    //----親用オブジェクト（null ok)
  MenuBehaviour m_Behaviour;  //----ビヘイビア

  //////////////////////////////////
  //----コンストラクタ
  //////////////////////////////////
  public MenuNetBehaviour() { }
  public MenuNetBehaviour( GameObject _parent )
  {
    m_Parent = _parent;
  }
  //----
  ~MenuNetBehaviour()
  {
    m_Parent = null;
  }
  //////////////////////////////////
  //----ビヘイビア
  //////////////////////////////////
  MenuBehaviour GetBehaviour()
  {
    //----自ら動作用オブジェクトを作成する
    if ( m_Object == null )
    {
      // Created lazily; Play destroys it and nulls the field, so the next cycle builds a new one.
      m_Object = new GameObject();
      if ( m_Parent != null ) m_Object.transform.parent = m_Parent.transform;
    }
    if ( m_Object == null ) return null;  //----オブジェクト作成失敗
    if ( m_Behaviour == null )
    {
      //----コンポーネントが無かった時の処理
      m_Behaviour = m_Object.AddComponent<MenuBehaviour>(); 
    }

    return m_Behaviour;
  }
  //////////////////////////////////
  //----動作開始
  //////////////////////////////////
  public bool Run( IEnumerator _op )
  {
    m_Busy = true;
    if ( GetBehaviour() != null && GetBehaviour().GetCoroutiner() != null )
    {
      GetBehaviour().GetCoroutiner().Start( Play( _op ), null );
    }
    // Returns true whether or not the coroutine could be started.
    return true;
  }
  //////////////////////////////////
  //----モードの更新ルーチン
  //////////////////////////////////
  public IEnumerator Play( IEnumerator _op )
  {
    m_Busy = true;
    // Reset first so an error left by an earlier cycle is not reported as this cycle's result.
    MenuGameDataUtil.NetError = MenuGameDataUtil.NET_ERROR.NONE;
    if ( GetBehaviour() != null && GetBehaviour().GetCoroutiner() != null )
    {
      yield return GetBehaviour().GetCoroutiner().StartChild( _op, null );
    }
    if ( m_Object != null )
    {
      Object.DestroyImmediate( m_Object );
      m_Object = null;
    }

    // Snapshot of the shared values right after the operation ends, so later cycles overwriting
    // them do not change what this instance reports.
    m_Error     = MenuGameDataUtil.NetError;
    m_ErrorCode = MenuGameDataUtil.s_NetErrorCode;
    // Cleared last so a caller polling CheckBusy sees the error fields already stored.
    m_Busy = false;
  }
  //////////////////////////////////
  //----ビジー状態を返す
  //////////////////////////////////
  public bool CheckBusy()
  {
    return m_Busy;
  }
  //////////////////////////////////
  //----エラーが発生しているか
  //////////////////////////////////
  public bool IsError()
  {
    return ( m_Error != MenuGameDataUtil.NET_ERROR.NONE );
  }
  //////////////////////////////////
  //エラーコード取得
  //////////////////////////////////
  public NetErrorCode.ErrorCode GetErrorCode()
  {
    return m_ErrorCode;
  }
}
