/*
 * Requests the named effect resource on Awake and then polls it each frame. Once the effect
 * manager reports it loaded, the effect is created a single time as a child at the local origin
 * with unit scale, and IsLoaded then reports true.
 */
using UnityEngine;


public class EffectAttach : MonoBehaviour
{
	public	string		m_effect_name;

	private bool		m_effect_load_end;


	public	bool	IsLoaded() {
		return m_effect_load_end;
	}

	private void Awake()
	{
		if (! string.IsNullOrEmpty(m_effect_name)) {
			EffectManager.LoadResourceRequest(m_effect_name, EffectManager.GROUP_ID.EFFECT_ATACH, null);
		} else {
            // An empty name leaves nothing to load, so the component counts as finished at once
            // and Update never spawns anything.
            m_effect_load_end = true;
        }
    }

    private void Update()
    {
        if (!m_effect_load_end) {
            if (EffectManager.IsLoadedResource(m_effect_name)) {
                var eff_go = EffectManager.CreateGameObject(m_effect_name, true, Vector3.zero, Quaternion.identity, Vector3.zero);
                eff_go.transform.parent        = gameObject.transform;
                eff_go.transform.localPosition = Vector3.zero;
                eff_go.transform.localRotation = Quaternion.identity;
                eff_go.transform.localScale    = Vector3.one;

                m_effect_load_end              = true;
            }
        }
    }

}
