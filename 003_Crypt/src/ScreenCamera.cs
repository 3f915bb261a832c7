/*
 * Empty component that requires a MeshFilter and MeshRenderer on its object.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class ScreenCamera : MonoBehaviour
{
}
