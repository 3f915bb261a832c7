/*
 * Sets colors on every material of every renderer under this object. SetColor writes _Color, and
 * SetGradationColor writes _GD_Black and _GD_White only on materials that have both properties.
 * Writes go through Renderer.materials, which gives each renderer its own material instances.
 */
using UnityEngine;

public class EffectFont : MonoBehaviour {
	public void SetColor(float _r, float _g, float _b, float _a) {
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		for (int r_cnt = renderers.Length, r = 0; r < r_cnt; r++) {
			for (int m_cnt = renderers[r].sharedMaterials.Length, m = 0; m < m_cnt; m++) {
				renderers[r].materials[m].SetColor("_Color", new Color(_r, _g, _b, _a));
			}
		}
	}
	public void SetGradationColor(Color _black, Color _white) {
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		for (int r_cnt = renderers.Length, r = 0; r < r_cnt; r++) {
			for (int m_cnt = renderers[r].sharedMaterials.Length, m = 0; m < m_cnt; m++) {
				if (renderers[r].sharedMaterials[m].HasProperty("_GD_Black") && renderers[r].sharedMaterials[m].HasProperty("_GD_White")) {
					renderers[r].materials[m].SetColor("_GD_Black", _black);
					renderers[r].materials[m].SetColor("_GD_White", _white);
				}
			}
		}
	}
}
