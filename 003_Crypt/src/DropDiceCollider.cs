/*
 * Pushes touching rigid bodies harder sideways on impact and deactivates its own GameObject once
 * an unconstrained body rests on it for StayCollisionLimit seconds.
 */
using UnityEngine;

public class DropDiceCollider : MonoBehaviour
{
    public static float StayCollisionLimit = 0.25f;

    private float m_stay_sec = 0f;
    public float m_reflect = 0.3f;          // 反射度


    void OnCollisionEnter(Collision _collision)
    {
        if(_collision.rigidbody == null)
        {
            return;
        }
        Vector3 v = _collision.rigidbody.velocity;
        v.y = 0;
        // A velocity of (2, -5, 0) with m_reflect 0.3 gains (0.6, 0, 0).
        _collision.rigidbody.velocity += m_reflect * v;
    }

    void OnCollisionStay(Collision _collision)
    {
        if(_collision.rigidbody.constraints != 0)
        {
            return;
        }
        m_stay_sec += Time.deltaTime;

        if(m_stay_sec >= StayCollisionLimit)
        {
            gameObject.SetActive(false);
        }
    }

    void OnCollisionExit(Collision _collision)
    {
        // Any exit resets the timer, so only unbroken contact counts.
        m_stay_sec = 0f;
    }
};
