/*
 * Holds one public flag, isLocal, which is true by default.
 */
using UnityEngine;

public class ParticleSimulateSpace : MonoBehaviour {
	public bool isLocal = true;
}
