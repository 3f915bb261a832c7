/*
 * Reference-counted holder of one player's character image for UI widgets, created and tracked by
 * CharaCaptureList. The first CreateCapture picks an image source. CreateWidget then builds NGUI
 * widgets from that source. DeleteCapture releases references until the last one drops the image,
 * and the holder then removes itself from its list's CapList.
 */
using UnityEngine;

public class CharaCapture
{
	/// <summary>
	/// Number of outstanding CreateCapture calls; an image source is held only while this is above
	/// zero.
	/// </summary>
	private int m_ref_cnt;
	private TexUICtx m_tex_ctx;
	private EasyCapCtx m_cap_ctx;
	private CharaCaptureList m_cap_list;
	private string m_player_id = string.Empty;
	private int m_party_idx = -1;

	public CharaCapture(string _player_id, int _party_idx, CharaCaptureList _cap_list)
	{
		m_player_id = _player_id;
		m_party_idx = _party_idx;
		m_cap_list = _cap_list;
	}

	/// <summary>
	/// Chooses the image source in order. A party slot uses that slot's main-character capture,
	/// creating and capturing the character first if none exists yet. Otherwise a pre-made capture
	/// in the list's PreCapList with the same player ID is used. Failing both, a texture download
	/// is requested.
	/// </summary>
	private void CaptureImage()
	{
		if(m_party_idx >= 0)
		{
			if(CharaManager.GetMainCharaCapCtx(true, (uint)m_party_idx) == null)
			{
				// Party slot 0 loads with LoadMode.Default, and every other slot loads with
				// LoadMode.CharaMake.
				EditChara edit_chara = CharaMakeUtility.CreateMainChara((uint)m_party_idx, null, m_party_idx == 0 ? CharaMakeUtility.LoadMode.Default : CharaMakeUtility.LoadMode.CharaMake);
				edit_chara.gameObject.SetActive(false);

				CharaManager.CaptureMainChara(true, (uint)m_party_idx, null);
			}
			m_cap_ctx = CharaManager.GetMainCharaCapCtx(true, (uint)m_party_idx);
		}
		else
		{
			//一時的なキャプチャーを探して、使えるならキャプチャーを使用する
			CharaCapInfo cap_info = m_cap_list != null ? m_cap_list.PreCapList.Find((x) => {return x.m_player_id == m_player_id;}) : null;
			if(cap_info != null)
			{
				m_cap_ctx = cap_info.m_cap_ctx;
			}
			else
			{
				m_tex_ctx = TextureUIHelper.DownloadCharaImageRequest(m_player_id);
			}
		}
	}

	/// <summary>
	/// The capture context is only dropped here, not destroyed; pre-made contexts are destroyed by
	/// CharaCaptureList.Clear. A downloaded texture request is unloaded.
	/// </summary>
	private void DeleteImage()
	{
		if (m_cap_ctx != null)
		{
			m_cap_ctx = null;
		}

		if (m_tex_ctx != null)
		{
			TextureUIHelper.UnloadRequestTexture(m_tex_ctx);
			m_tex_ctx = null;
		}
	}

	/// <summary>
	/// Returns a UITexture when a capture context is held, a UISprite when a download request is
	/// held, and null before CreateCapture or after the image is deleted.
	/// </summary>
	public UIWidget CreateWidget(GameObject _parent, Vector3 _size, Shader _shader = null)
	{
		Shader shader = _shader;
		if(shader == null)
		{
			shader = Shader.Find("Unlit/Transparent Colored");
		}

		if (m_cap_ctx != null)
		{
			UITexture tex = null;
			if(m_party_idx >= 0)
			{
				// The size is applied inside the callback, and only when the callback receives a
				// non-null object.
				tex = CharaManager.CreateMainCharaCapTex(m_player_id, _parent, true, (uint)m_party_idx, (x)=> { if(x != null) x.transform.localScale = _size; }) ;
			}
			else
			{
				tex = CharaManager.CreateCapTex(m_player_id, m_cap_ctx, _parent, true, (x)=> { if(x != null) x.transform.localScale = _size; });
			}

			if(tex != null)
			{
				tex.gameObject.layer = _parent.layer;
				tex.pivot = UIWidget.Pivot.TopLeft;
				tex.transform.localPosition = Vector3.zero;
				tex.shader = shader;
			}
			return tex;
		}
		else if (m_tex_ctx != null)
		{
			UISprite sprite = TextureUIHelper.CreateRequestNGUIObject(m_tex_ctx, m_player_id, _parent, Vector3.zero, shader, false);
			if(sprite != null)
			{
				sprite.gameObject.layer = _parent.layer;
				sprite.pivot = UIWidget.Pivot.TopLeft;
				sprite.transform.localPosition = Vector3.zero;
				sprite.transform.localScale = _size;
			}

			return sprite;
		}

		return null;
	}

	public void CreateCapture()
	{
		if(m_ref_cnt == 0)
		{
			//生成
			CaptureImage();
			m_ref_cnt = 1;
		}
		else
		{
			//カウントアップ
			++m_ref_cnt;
		}
	}

	/// <summary>
	/// With force set, the image is released whatever the count. Example: after three CreateCapture
	/// calls, two plain deletes bring the count from 3 to 1, and the third releases the image and
	/// removes the holder from the list.
	/// </summary>
	public void DeleteCapture(bool _is_fource_delete = false)
	{
		if(!_is_fource_delete)
		{
			if(m_ref_cnt > 1)
			{
				//参照解放のみ
				--m_ref_cnt;
			}
			else if(m_ref_cnt > 0)
			{
				//削除
				DeleteImage();
				m_ref_cnt = 0;
			}
		}
		else
		{
			//強制削除
			DeleteImage();
			m_ref_cnt = 0;
		}

		//参照がこれ以上何処にもなければリストから削除
		if(!this.IsExistRef)
		{
			m_cap_list.CapList.Remove(this);
		}
	}

	public bool IsExistRef
	{
		get { return m_ref_cnt > 0;}
	}

	public string PlayerID
	{
		get { return m_player_id;}
	}
}
