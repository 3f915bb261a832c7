/*
 * Holds one inspector-assigned widget reference; Awake does nothing.
 */
using UnityEngine;

public class MenuGlobalProperty : MonoBehaviour
{
    [SerializeField]
    public UIWidget TweenSetEffectColorWidget;
    private void Awake()
    {
    }
}
