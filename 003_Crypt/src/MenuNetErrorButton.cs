/*
 * Keeps the nearest UICamera on this object or an ancestor enabled every frame. A click sends
 * OnButtonClick to the m_ConnErr object, but a button named "URLButton" opens a web page instead.
 * When the app resumes during a maintenance error, a button named "NextBtn" clicks itself.
 */
using UnityEngine;

//-----メニューネットエラーボタンクラス-----
//class : MenuNetErrorButton
//is : MonoBehaviour
public class MenuNetErrorButton : MonoBehaviour {
    //-----インスペクタ情報-----
    [SerializeField] GameObject m_ConnErr;
    
    //-----メンバ変数-----
    UICamera m_Camera;

    //-----メソッド-----

    void Update() {
        if( m_Camera == null ) {
            // Walks up the parent chain until a UICamera is found. If there is none, the cache
            // stays null and the walk repeats every frame.
            for(GameObject chk = this.gameObject; chk != null; chk = (chk.transform.parent != null) ? chk.transform.parent.gameObject : null) {
                UICamera camera = chk.GetComponent<UICamera>();
                if( camera != null ) {
                    m_Camera = camera;
                    break;
                }
            }
        }

        if( m_Camera != null && !m_Camera.enabled ) {
            m_Camera.enabled = true;
        }
    }

    //クリックイベント
    void OnClick() {
        if( m_ConnErr != null ) {
            if( this.name == "URLButton" )
            {
                Application.OpenURL("http://info.example/maintenance/");
                return;
            }
            m_ConnErr.SendMessage("OnButtonClick");
        }
    }

    void OnApplicationPause( bool _pause_state ) {
        // A false pause state means the app is resuming.
        if( _pause_state == false ) {
            if( NetTask.ErrorMessage == NetTask.ErrMsg.Maintenance ) {
                if( this.name == "NextBtn" ) {
                    OnClick();
                }
            }
        }
    }
}
