/*
 * Just before each camera renders this object, writes the object's world position, its lossy
 * scale, and that camera's view matrix and inverse into material properties for the shader.
 * Renderer.material gives this renderer its own material instance.
 */
using UnityEngine;

public class ParticleScale : MonoBehaviour {
	void OnWillRenderObject() {
		UpdateScale(transform.lossyScale[0]);
	}

	void UpdateScale(float _scale)
	{
		if (renderer != null) {
			// ここで、ワールドからローカル座標に変換されてからレンダリングされます
			Vector3 point = transform.position;
			Vector3 scaling = transform.lossyScale;
			renderer.material.SetVector("_ParticleCenter", new Vector4(point[0], point[1], point[2], 1));
			renderer.material.SetVector("_ParticleScaling", new Vector4(scaling[0], scaling[1], scaling[2], 1));
			renderer.material.SetMatrix("_CameraMatrix", Camera.current.worldToCameraMatrix);
			renderer.material.SetMatrix("_CameraMatrixInv", Camera.current.worldToCameraMatrix.inverse);
		}
	}
}
