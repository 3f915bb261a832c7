/*
 * A die variant whose collisions skip the capture recording and instead spawn the hit effect
 * directly on every physical hit, with the effect forced to unit local scale after parenting.
 */
using UnityEngine;

public class RollOfDice_God : RollOfDice
{
    protected override void OnCollisionEnter(Collision _collision)
    {
        MeshRenderer mr = gameObject.GetComponentInChildren<MeshRenderer>();
        if (mr != null && mr.enabled) {
            SoundManager.Play(SND_TYP.SE, 30146, 1f, 0f, 0f);
        }
        Reflect(_collision);
        // Here the effect runs on each hit, placed relative to the struck object, instead of only
        // through the callback registered in ThrowOnSimulation.
        EventOnCollisionEnter(_collision.gameObject);
    }

    protected override void EventOnCollisionEnter(GameObject _game_obj)
    {
        if (EffectManager.IsLoadedResource(EffDiceCollideName)) {
            GameObject eff = EffectManager.CreateGameObject(EffDiceCollideName, Vector3.zero, default(Quaternion), Vector3.zero);
            if (eff == null) {
                return;
            }
            eff.transform.parent = _game_obj.transform;
            eff.AddComponent<Billboard>();
            var bill = eff.GetComponent<Billboard>();
            if (bill != null && m_effDiceCamera != null) {
                bill.m_Transform = m_effDiceCamera.transform;
                bill.m_Type      = Billboard.BillboardType.Y;
            }
            eff.transform.position = transform.position - 0.5f * _game_obj.transform.up;
            // Set after parenting, so the effect has unit scale relative to the struck object,
            // whatever scale it was created with.
            eff.transform.localScale = new Vector3(1f,1f,1f);

            eff.SetActive(true);
            eff.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
        }
    }

}
