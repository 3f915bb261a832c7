/*
 * Gives an object's renderers their own material copies. Each distinct non-null shared material is
 * cloned once, keyed by name, and every renderer slot is pointed at its clone, with empty slots
 * left null. OnDestroy destroys the clones. MaterialCopyComponent does this in Awake and cleans up
 * when it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//----------------------------

// マテリアルのコピーを作成する
public class MaterialCopyUtility
{

    Hashtable m_mtr_table;

    public MaterialCopyUtility(GameObject _object)
    {
		m_mtr_table				= new Hashtable();

        // モンスター内のMaterialを認識して、コピーを作成する
        var chara_mtr_rens = _object.GetComponentsInChildren<Renderer>();
        var chara_mtr_rens_length = chara_mtr_rens.Length;
        for (int i = 0; i < chara_mtr_rens_length; ++i)
        {
            var shrd_mtr = chara_mtr_rens[i].sharedMaterials;
            for (int j = 0, max = shrd_mtr.Length; j < max; ++j)
            {
                // Keyed by name, so two different materials with the same name both end up using
                // the first one's clone.
                if (shrd_mtr[j] != null && !m_mtr_table.Contains(shrd_mtr[j].name))
                { 
                    var clone = (Object.Instantiate(shrd_mtr[j]) as Material);
                    var del = "(Clone)";
                    // Removes the last "(Clone)" suffix, so the copy keeps the source's name.
                    clone.name = clone.name.Remove(clone.name.LastIndexOf(del), del.Length);
					m_mtr_table.Add(shrd_mtr[j].name, clone);
                }
            }
        }

        // コピーの割り当て
        for (int i = 0; i < chara_mtr_rens_length; ++i)
        {
            var tmp_materials = new Material[chara_mtr_rens[i].sharedMaterials.Length];
            for (int j = chara_mtr_rens[i].sharedMaterials.Length, k = 0; k < j; ++k)
            {
				tmp_materials[k] = chara_mtr_rens[i].sharedMaterials[k] == null ? null : m_mtr_table[chara_mtr_rens[i].sharedMaterials[k].name] as Material;
            }
            chara_mtr_rens[i].sharedMaterials = tmp_materials;
        }
    }
    public void OnDestroy()
    {
		foreach( string key in m_mtr_table.Keys )
		{
			MonoBehaviour.Destroy( m_mtr_table[key] as Material );
		}

		// Drops the table once its clones are destroyed.
		m_mtr_table	= null;
    }
}

// アタッチ用
public class MaterialCopyComponent : MonoBehaviour
{
	MaterialCopyUtility m_unility = null;
	void Awake()
	{
		m_unility = new MaterialCopyUtility(this.gameObject);
	}
	void OnDestroy()
	{
		if( m_unility != null ){ m_unility.OnDestroy(); }
	}
}
