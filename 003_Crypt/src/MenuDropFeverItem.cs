/*
 * Builds a sparkling item icon for the drop fever menu. Setup stores the start position and waits
 * on a coroutine that requests the icon texture for an item id, creates an NGUI sprite under this
 * object and waits while loading is in progress. Once loading ends it sizes and layers the sprite,
 * then copies the sparkle settings from the serialized template component onto a sparkle component
 * on the new sprite, so one configured template drives every spawned icon. Callers must run Setup
 * as a coroutine and wait on it before the icon is ready.
 */
using UnityEngine;
using System.Collections;

public class MenuDropFeverItem : MonoBehaviour
{
	// 移動用のTweenPosition
	[SerializeField]
	private TweenPosition					m_tween_pos;
	// Iconに付いているキラキラ
	[SerializeField]
	private KirakiraForNGUI	                m_icon_kirakira;

	// 移動座標
	private Vector3							m_fly_start_pos;
	private Vector3							m_fly_end_pos;
	// Scaleのアニメーション
	private TweenScale						m_tween_scale;
	// 生成したiconのsprite
    private UISprite                        m_ui_sprite;
    
    // 再生中かどうか
    private bool                            m_is_play_anime;

    public bool IsPlaying
    {
        get { return m_is_play_anime; }
        set { m_is_play_anime = value; }
    }

	void Awake()
	{
	}

	void Update()
	{
	}

	public IEnumerator Setup(Vector3 _s_pos, int _itm_id)
	{
		// 位置設定
		m_fly_start_pos = _s_pos;
		// Itemアイコンスプライトを生成する
		yield return StartCoroutine (CreateItemIconSprite (_s_pos, _itm_id));
	}

	// ItemアイコンのNGUISpriteを生成する
	private IEnumerator CreateItemIconSprite(Vector3 _pos, int _item_id)
	{
		// 一時的にシェーダの変更（通常はlv5Common/TextureColorAlphaを使用）
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha Kirakira For NGUI");

		// Equipmentのリソースからロード開始する
		TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem ((uint)_item_id);
		m_ui_sprite = IconManager.CreateRequestNGUIObject (ctx, "ItemIcon", gameObject, _pos, true);

		// ロードが終わるまで処理を止める
		while (ctx.status == TextureMergeSystem.Status.Loading)
		{
			yield return null;
		}

		// Waits one more frame after loading ends before the sprite is resized.
		yield return null;

		m_ui_sprite.MakePixelPerfect ();
		// Replaces the scale that MakePixelPerfect just set with a fixed 64 by 64, so the final
		// size does not depend on the texture's pixel size.
		m_ui_sprite.transform.localScale = new Vector3 (64.0f, 64.0f, 1.0f);
		m_ui_sprite.gameObject.layer = LayerMask.NameToLayer ("GUI");

		// キラキラ部分のコード
		KirakiraForNGUI kirakira = m_ui_sprite.GetComponent<KirakiraForNGUI> ();
		// Reuses a sparkle component already on the sprite, otherwise adds one, so the copy below
		// always has a target.
		if (kirakira == null) 
		{
			kirakira = m_ui_sprite.gameObject.AddComponent<KirakiraForNGUI> ();
		}

		kirakira.m_anim_curve = m_icon_kirakira.m_anim_curve;
		kirakira.m_enable = m_icon_kirakira.m_enable;
		kirakira.m_fade_out_interval = m_icon_kirakira.m_fade_out_interval;
		kirakira.m_fade_power = m_icon_kirakira.m_fade_power;
		kirakira.m_fade_speed = m_icon_kirakira.m_fade_speed;
		kirakira.m_interval = m_icon_kirakira.m_interval;
		kirakira.m_kira_color = m_icon_kirakira.m_kira_color;
		kirakira.m_kira_speed = m_icon_kirakira.m_kira_speed;
		kirakira.m_kira_start_interval = m_icon_kirakira.m_kira_start_interval;
		kirakira.m_kira_tex = m_icon_kirakira.m_kira_tex;
		kirakira.m_rotation_deg = m_icon_kirakira.m_rotation_deg;
		
		// Called after every field is copied, so the component picks up the whole new set at once.
		kirakira.UpdateParameter ();
	}
}
