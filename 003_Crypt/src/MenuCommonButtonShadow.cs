/*
 * Makes its own sprite a shadow of ParentSprite. Every LateUpdate it takes half of the parent's
 * alpha and sets its scale to the parent's local scale multiplied by the grandparent transform's
 * local scale. It hides itself while the parent is inactive or that scale is small.
 */
using UnityEngine;

/// ---------------------------------------------------
/// override MonoBehaviour
/// ---------------------------------------------------
public class MenuCommonButtonShadow : MonoBehaviour
{
	[SerializeField] private UISprite m_ParentSprite = null;			//!< 追従するスプライトウィジェット

	public	UISprite ParentSprite
	{
		get{ return m_ParentSprite; }
		set{ m_ParentSprite = value; }
	}

	void Start ()
	{
		// LateUpdate uses this without a null check, so the GameObject needs a UISprite.
		m_SelfSprite = GetComponent<UISprite>();
	}
	
	/// --------------------------------------------------
	/// 処理		:対象のスプライトの情報を使いまわす。
	/// --------------------------------------------------
	void LateUpdate()
	{
		if (ParentSprite != null)
		{
			m_SelfSprite.color = new Color(m_SelfSprite.color.r, m_SelfSprite.color.g, m_SelfSprite.color.b , ParentSprite.color.a * 0.5f);
			
			// Only one level above the parent is included, so this is not the full world scale.
			Vector3 LossyScale = (ParentSprite.transform.parent != null) ? ParentSprite.transform.parent.localScale : Vector3.one;
			Vector3 LocalScale = ParentSprite.transform.localScale;
			
			transform.localScale = new Vector3(LossyScale.x * LocalScale.x,LossyScale.y * LocalScale.y, LossyScale.z * LocalScale.z);
			
			// 親ウィジェットが非アクティブなら、影を非表示に。
			if(!ParentSprite.gameObject.activeInHierarchy || (transform.localScale.magnitude < 1.0f)){
				// A scale of (0.5,0.5,0.5) has magnitude about 0.87 and is hidden. The alpha is
				// recomputed from the parent each frame, so hiding lasts only while the condition
				// holds.
				m_SelfSprite.alpha = 0f;
			}
		}
	}


	// メンバー変数
	private UISprite m_SelfSprite = null;	//!< 自身のスプライトウィジェット
}
