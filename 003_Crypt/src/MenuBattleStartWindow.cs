/*
 * Lists enemy names in a window by cloning a template row for each name, then fades the window in
 * or out with NGUI alpha tweens. SetupMessage builds the rows and stacks them upward by array
 * index. ViewWindow activates the object and fades it from transparent to opaque. HideWindow fades
 * it to transparent, and its finish callback OnFinishedFadeout deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// メニューバトル開始表示ウィンドウ
/// </summary>
public class MenuBattleStartWindow : MonoBehaviour
{
	[SerializeField]
	private UILabel m_Footer;
	[SerializeField]
	private GameObject m_ObjEnemyName;
	[SerializeField]
	private Color m_EnemyNameColor = Color.green;

	[SerializeField]
	private float m_FadeinSec = 0.1f;
	[SerializeField]
	private float m_FadeoutSec = 0.3f;

	/// <summary>
	/// Returns without doing anything when the array is null or no footer label is assigned. Each
	/// clone is shifted up by (label y scale + 15) times the array index, so a null entry leaves a
	/// gap: {"A", null, "B"} puts B two rows up.
	/// </summary>
	public void SetupMessage( string[] _enm_names )
	{
		if( _enm_names == null || !m_Footer ) { return; }

		// Iterates over a copy, so the caller's array is only read.
		string[] _copy = new string[_enm_names.Length];
		System.Array.Copy( _enm_names, _copy, _enm_names.Length );

		int generate_name_cnt = 0;
		var copy_size = _copy.Length;
		List<UILabel> label_cache = new List<UILabel>();
		for( var i=0; i<copy_size; i++ ) {
			var _name = _copy[i];
			if( _name == null ) { continue; }

			generate_name_cnt++;
			var newBtn = Instantiate( m_ObjEnemyName ) as GameObject;
			if( newBtn ) {
				newBtn.SetActive( true );
				newBtn.transform.parent = this.transform;
				newBtn.transform.localPosition = m_ObjEnemyName.transform.localPosition;
				newBtn.transform.localScale = m_ObjEnemyName.transform.localScale;
				newBtn.transform.localRotation = m_ObjEnemyName.transform.localRotation;

				var name_label = newBtn.GetComponentInChildren<UILabel>();
				if( name_label ) {
					name_label.text = _name;
				}

				// Sizes the background to the text: label x scale times relativeSize.x. For
				// example, scale 20 with relativeSize.x 4.5 gives a background x scale of 90.
				var back_sprite = newBtn.GetComponentInChildren<UISprite>();
				if( back_sprite && name_label ) {
					var scale = name_label.transform.localScale;
					scale.x *= name_label.relativeSize.x;
					back_sprite.transform.localScale = scale;
				}



				// ずらす計算

				newBtn.transform.localPosition += Vector3.up * (name_label.transform.localScale.y + 15.0f) * i;

				var panel = newBtn.GetComponent<UIPanel>();
				if( panel ) { Destroy( panel ); }
			}

		}
	}

	public void ViewWindow()
	{
print( "view window" );
		base.gameObject.SetActive( true );
		// Setting from to 0 makes each fade-in start from fully transparent, whatever alpha is
		// current.
		var alpha_tween = TweenAlpha.Begin( gameObject, m_FadeinSec, 1.0f );
		if( alpha_tween ) {
			alpha_tween.from = 0.0f;
		}
	}

	public void HideWindow()
	{
		var alpha_tween = TweenAlpha.Begin( gameObject, m_FadeoutSec, 0.0f );
		if( alpha_tween ) {
			// NGUI sends OnFinishedFadeout to this object when the tween ends, and that hides the
			// window only after the fade has finished.
			alpha_tween.eventReceiver = gameObject;
			alpha_tween.callWhenFinished = "OnFinishedFadeout";
		}
	}

	void OnFinishedFadeout()
	{
		base.gameObject.SetActive( false );
	}
}
