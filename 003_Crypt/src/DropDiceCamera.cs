/*
 * Moves this transform between its starting pose, a downward view and a prize view, and each frame
 * copies its pose onto the scene camera. Setup must run before the first Update: it records the
 * start pose that LookDefault returns to and supplies the camera that Update writes. LookDown,
 * LookPrize and LookDefault animate over 0.5 s in a coroutine, while SetLook jumps at once.
 */
using System.Collections;
using UnityEngine;

public class DropDiceCamera : MonoBehaviour
{
    const int LAYER = 1 << 9;
    public enum LookType
    {
        Down,
        Prize,
    }
    public TweenPosition    m_tween_position;
    public TweenRotation    m_tween_rotation;
    public Transform        m_lookDownTransform;        // 下部カメラのtransform
    public Transform        m_prizeTransform;           // 突起部分のtransform
    public GameObject       m_prize;                    // 突起部分のオブジェクト

    private GameObject      m_scene_camera;
    private Vector3         m_init_position = Vector3.zero;
    private Vector3         m_init_rotation = Vector3.zero;

    public void Setup(GameObject _scene_camera)
    {
        // World position and Euler angles are captured here; LookDefault tweens back to exactly
        // these.
        m_init_position = transform.position;
        m_init_rotation = transform.eulerAngles;
        m_scene_camera = _scene_camera;
    }

    public void LookDown()
    {
        StartCoroutine(PlayAnimation(m_lookDownTransform.position, m_lookDownTransform.rotation.eulerAngles));
    }

    public void LookPrize()
    {
        StartCoroutine(PlayAnimation(m_prizeTransform.position, m_prizeTransform.rotation.eulerAngles));
    }

    public void SetLook(LookType _type)
    {
        Vector3 pos = Vector3.zero;
        Quaternion rot = Quaternion.identity;
        if (_type == LookType.Down)
        {
            pos = m_lookDownTransform.position;
            rot = m_lookDownTransform.rotation;
        }
        else
        {
            pos = m_prizeTransform.position;
            rot = m_prizeTransform.rotation;
        }
        transform.position = pos;
        transform.rotation = rot;
    }

    public void LookDefault()
    {
        StartCoroutine(PlayAnimation(m_init_position, m_init_rotation));
    }

    // 現在カメラが移動中か
    public bool IsMoving()
    {
        return m_tween_position.enabled;
    }

    private IEnumerator PlayAnimation(Vector3 _trg_pos, Vector3 _trg_rot)
    {
        // Starts from the pose at call time, so a move begun mid-way eases from wherever the
        // camera is.
        Vector3 from_pos = transform.position;
        Quaternion from_rot = transform.rotation;
        Quaternion trg_rot = Quaternion.Euler(_trg_rot);

        float time = 0f;
        while (time < 0.5f)
        {
            time += Time.deltaTime;
            // The ratio is clamped to 1 so the last frame lands on the target; at 30 fps, after
            // 0.25 s it is 0.5.
            float rat = Mathf.Min(time / 0.5f, 1f);
            transform.position = Common.Math.LerpSft(from_pos, _trg_pos, rat);
            transform.rotation = Common.Math.SLerpSft(from_rot, trg_rot, rat);
            yield return null;
        }
    }

    void Update()
    {
         // Copies the pose every frame, so the scene camera follows both the coroutines and
         // SetLook.
         m_scene_camera.transform.position = transform.position;
         m_scene_camera.transform.rotation = transform.rotation;
    }
}
