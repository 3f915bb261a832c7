/*
 * Turns off its GameObject as soon as Awake runs, so the object starts inactive.
 */
using UnityEngine;

public class DebugEventInfo : MonoBehaviour {
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
