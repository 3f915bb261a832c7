/*
 * Gives an object private copies of its materials. On Awake every distinct material on the
 * object's renderers is cloned once, keyed by name, and each renderer's material slots are pointed
 * at those clones. Edits to the clones then leave other objects using the originals unchanged. The
 * clones are destroyed when the component is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//
internal class MaterialCopyUtility
{
    private Hashtable m_mtr_table;

    public MaterialCopyUtility(GameObject _object)
    {
        m_mtr_table = new Hashtable();
        Renderer[] renderers = _object.GetComponentsInChildren<Renderer>();
        int renderer_count = renderers.Length;
        for (int idx = 0; idx < renderer_count; idx++)
        {
            Material[] mates = renderers[idx].sharedMaterials;
            int mate_count = mates.Length;
            for (int idx_b = 0; idx_b < mate_count; idx_b++)
            {
                // Materials that share a name share one clone, made from the first one seen; empty
                // slots are skipped.
                if(mates[idx_b] != null && m_mtr_table.Contains(mates[idx_b].name) == false)
                {
                    // 複製して.
                    Material mat = Object.Instantiate(mates[idx_b]) as Material;
                    // 名前を元に戻す.
                    string cloneword     = "(Clone)";
                    // Instantiate appends (Clone) to the name; its last occurrence is cut so the
                    // copy keeps the source name.
                    mat.name = mat.name.Remove(mat.name.LastIndexOf(cloneword), cloneword.Length);
                    m_mtr_table.Add(mates[idx_b].name, mat);
                }
            }
        }

        // 登録したマテリアルに差し替える.
        for (int idx = 0; idx < renderer_count; idx++)
        {
            Material[] mates = new Material[renderers[idx].sharedMaterials.Length];
            for (int idx_b = 0, max_b = renderers[idx].sharedMaterials.Length; idx_b < max_b; idx_b++)
            {
                // Null slots stay null, keeping each renderer's slot count and order.
                mates[idx_b] = renderers[idx].sharedMaterials[idx_b] == null ? null : m_mtr_table[renderers[idx].sharedMaterials[idx_b].name] as Material;
            }
            renderers[idx].sharedMaterials = mates;
        }
    }

    public void OnDestroy()
    {
        foreach (string key in m_mtr_table.Keys)
        {
            // Only the clones made here are destroyed; the original materials are left alone.
            Object.Destroy(m_mtr_table[key] as Object);
        }
        m_mtr_table = null;
    }
}

//
public class MaterialCopyComponent : MonoBehaviour
{
    private MaterialCopyUtility m_unility = null;

    private void Awake()
    {
        m_unility = new MaterialCopyUtility(gameObject);
    }

    private void OnDestroy()
    {
        if (m_unility != null)
        {
            m_unility.OnDestroy();
        }
    }

}
