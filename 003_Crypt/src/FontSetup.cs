/*
 * Requests characters into the dynamic font texture of the UIFont on the same GameObject. Awake
 * may first grow a texture shorter than 1024 and, when the flag is set, preload digits, ASCII
 * letters and a few symbols at the font's size. RequestSetup adds any string. RebuildFont walks
 * the labels under a GameObject, finds the FontSetup on each label font's own GameObject, and
 * requests the label's text, preferring MenuTextSetup text when it is non-empty.
 */
using System;
using UnityEngine;

/// <summary>
/// Font設定.
/// </summary>
public class FontSetup : MonoBehaviour {
	/// <summary>
	/// ローマ文字・アラビア数字のセットアップが必要か.
	/// </summary>
	[SerializeField]
	private bool m_IsNeedNumAlphabet = false;
	/// <summary>
	/// ひらがなのセットアップが必要か.
	/// </summary>
	[SerializeField]
	private bool m_IsNeedHirakana = false;
	/// <summary>
	/// カタカナのセットアップが必要か.
	/// </summary>
	[SerializeField]
	private bool m_IsNeedKatakana = false;

	/// <summary>
	/// 初期インスタンス時のフォントサイズ.
	/// </summary>
	private int m_initFontSize = 618;

	/// <summary>
	/// フォント再構築イベント.
	/// </summary>
	public event Action<FontSetup>	RebuildFontEvent = null;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake() {
		// Awake does nothing unless the same GameObject carries a UIFont whose texture already
		// exists.
		UIFont _font = this.gameObject.GetComponent<UIFont>();

		if(_font == null)
			return;
		
		if(_font.texture == null)
			return;

		// テクスチャの大きさが十分でなければ、大きく再構成する.
		if(_font.texture.height < 1024) {
			// キャッシュ時にテクスチャサイズが変更され、無駄にUV設定それるのを回避.
			_font.dynamicFont.RequestCharactersInTexture("|", this.m_initFontSize);
		}


		// 数字+英字+記号
		if (this.m_IsNeedNumAlphabet) {
			// 0～9は必ず登録する.
			for (int i = 0; i < 10; i++)
				_font.dynamicFont.RequestCharactersInTexture (i.ToString (), _font.size);
			
			// Aからz.
			// '['  = 0x005b | 0x005c = '\' | ']' = 0x005d.
			for (byte code = 0x41; code <= 0x5a; code++) {
				// A single byte from 0x41 to 0x5A decodes under UTF-8 to one uppercase ASCII
				// letter, requested one at a time at the font's own size.
				string val = System.Text.Encoding.UTF8.GetString (new byte[]{code});
				_font.dynamicFont.RequestCharactersInTexture (val, _font.size);
			}
			// The second range covers the lowercase letters and skips the bytes lying between the
			// two ranges.
			for(byte code = 0x61; code <= 0x7a; code++) {
				string val = System.Text.Encoding.UTF8.GetString(new byte[] { code });
				_font.dynamicFont.RequestCharactersInTexture(val, _font.size);
			}
			
			// 記号 "!,.-+()="
			_font.dynamicFont.RequestCharactersInTexture ("!,.-+()=", _font.size);
		}
	}


	/// <summary>
	/// フォントのセットアップをリクエストする.
	/// </summary>
	/// <param name="_text">文字列</param>
	public void RequestSetup(string _text) {
		// The UIFont is taken from this GameObject with no null check, so the method must only be
		// called on an object that has one.
		UIFont _font = this.gameObject.GetComponent<UIFont>();
		_font.dynamicFont.RequestCharactersInTexture(_text, _font.size);
	}

	/// <summary>
	/// 指定オブジェクトのフォント再構成を行う.
	/// </summary>
	/// <param name="_go">対象オブジェクト.</param>
	public static void RebuildFont(GameObject _go) {
		// ラベル再構成.
		UILabel[] labels = _go.GetComponentsInChildren<UILabel>();
		
		if (labels != null) {
			foreach (var label in labels) {
				
				if (label.font == null)
					continue;
				
				// FontSetup is looked up on the font's GameObject, not the label's, so a label
				// whose font lacks one is skipped.
				FontSetup _setup = label.font.gameObject.GetComponent<FontSetup>();
				
				if(_setup == null)
					continue;

				string _text = string.Empty;

				MenuTextSetup menuTextSetup = label.gameObject.GetComponent<MenuTextSetup>();

				if (menuTextSetup != null) {
					_text = menuTextSetup.GetText();
				}

				// MenuTextSetup text is used when it is present and non-empty; otherwise the
				// label's current text is requested.
				if (string.IsNullOrEmpty(_text)) {
					_text = label.text;
				}

				_setup.RequestSetup(_text);
			}
		}
		
		// ラベル再構成.
		UILabelGradation[] labelGradations = _go.GetComponentsInChildren<UILabelGradation>();
		
		// Gradation labels get the same lookup and fallback.
		if (labelGradations != null) {
			foreach (var label in labelGradations) {
				
				if (label.font == null)
					continue;
				
				FontSetup _setup = label.font.gameObject.GetComponent<FontSetup>();
				
				if(_setup == null)
					continue;

				string _text = string.Empty;
				
				MenuTextSetup menuTextSetup = label.gameObject.GetComponent<MenuTextSetup>();
				
				if(menuTextSetup != null) {
					_text = menuTextSetup.GetText();
				}
				
				if(string.IsNullOrEmpty(_text)) {
					_text = label.text;
				}

				_setup.RequestSetup(_text);
			}
		}
	}
}
