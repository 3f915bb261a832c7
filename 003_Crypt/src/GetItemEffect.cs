/*
 * Picks a rarity-based effect for an obtained item, loads it, spawns it under a given parent and
 * later releases its resource. Setup must run first: it computes the rank, chooses the effect name
 * and requests the load. PlayIn waits for that load, creates the effect and fits it to the parent.
 * From then on Update asks the effect to stay alive every frame until PlayEnd raises the end flag
 * and removes the loaded resource.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 卵を手に入れた時に更新するCS
/// </summary>
public class GetItemEffect : MonoBehaviour {

	//レアリティ用の変数
	int m_item_rare_rank;

	//エフェクトの名前
	private string m_effect_name = string.Empty;
	/// <summary>
	/// Indexed by the rank from Setup, so valid indices are 0 to 4: a non-material with rare_rank 0
	/// uses index 0 and rare_rank 1 uses index 2. Index 1 is reached only by a material of quality
	/// 2.
	/// </summary>
	private static readonly string[] EFFECT_NAME = new string[]{"eo030000", "eo030100", "eo030200", "eo030300", "eo030400"};
	//エフェクトのオブジェクト
	private GameObject m_effect;
	//終わりフラグ
	private bool m_end_flg;


	// Update is called once per frame
	void Update () 
	{
		// LiveRequest is repeated every frame once PlayIn has created the effect, and stops as
		// soon as PlayEnd sets m_end_flg.
		if(m_effect != null && !m_end_flg){
			//エフェクトがNullじゃなくて、終わりフラグが立っていない時にエフェクトを起動
			m_effect.GetComponent<EffectAnimation>().LiveRequest();
		}
	}

	/// <summary>
	/// Materials take their rank as consume.quality - 1, so quality 1 gives 0. Other items add 1 to
	/// any rare_rank above 0, so rare_rank 2 gives index 3.
	/// </summary>
	public void Setup(uint _item_id){
		//引数で貰ったIDから詳細を取得
		var mgr = GameDataManager.ItemConfig;
		var info = mgr.SearchAll(_item_id);			//アイテム情報

		// The consumable record is read only in the material branch below.
		var consume = mgr.SearchConsume(_item_id);	//消耗系アイテム情報

		//貰ったIDがマテリアルか
		if (GDSItemConfig.GetCategory(_item_id) == GDSItemConfig.CATEGORY.MATERIAL) {

			//取得した詳細のレアリティをもとにエフェクトを決める
			m_item_rare_rank = (int)consume.quality - 1;

		}else {
			// 取得した詳細のレアリティをもとにエフェクトを決める
			m_item_rare_rank = info.rare_rank;


			//ノーマルじゃないなら
			if (m_item_rare_rank > 0){
				//ノーマル扱いにできないので1足す
				m_item_rare_rank++;
			}
		}


		//アイテムのレアリティが適応されるようにする
		m_effect_name = EFFECT_NAME[m_item_rare_rank];
		//アイテムのレアリティのエフェクトをロードリクエスト
		EffectManager.LoadResourceRequest(m_effect_name, EffectManager.GROUP_ID.NONE);
	}

	public IEnumerator PlayIn( Vector3 _pos, Transform _parent ){

		//エフェクトのロードが終わるまで待機
		while(!EffectManager.IsLoadedResource(m_effect_name)){
			yield return null;
		}

		//エフェクトの生成
		m_effect = EffectManager.CreateGameObject(m_effect_name);

		//エフェクトのレイヤー設定
		m_effect.layer = _parent.gameObject.layer;

		//エフェクトの親を設定し、子のレイヤーも合わせる
		m_effect.transform.parent = _parent;
		Transform[] child = m_effect.GetComponentsInChildren<Transform>();
		foreach(Transform c in child)
		{
			c.gameObject.layer = _parent.gameObject.layer;
		}

		//エフェクトの向きを調整
		m_effect.transform.localEulerAngles = new Vector3(0,180,0);
		m_effect.transform.localScale =  new Vector3 ( 400,400,1 );
		// The effect sits one unit further along local z than the requested position.
		m_effect.transform.localPosition = _pos + new Vector3(0,0,1);
		m_effect.GetComponent<EffectAnimation>().LoopEnd();
	    m_effect.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);

	}

	public IEnumerator PlayEnd( ){


		m_end_flg = true;
		// If PlayIn has not created the effect yet, the coroutine ends here without removing the
		// resource, although the end flag is already set.
		while(m_effect == null){
			yield break;
		}

		//指定したファイルが真なら
		if(EffectManager.IsLoadedResource(m_effect_name))
		{
			//エフェクト開放
			EffectManager.RemoveResource( m_effect_name );

		}

		yield break;
	}
}
