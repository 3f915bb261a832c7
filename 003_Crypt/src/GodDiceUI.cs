/*
 * Shows the dice-screen UI for GodDiceManager: it fades the throw button and the spot display in
 * and out, sets each spot sprite by dice index, and spawns effects attached to UI objects. All
 * fades go through FadeWidgets, which activates the object, starts a TweenAlphaChild between two
 * alpha values, and turns child colliders on only when the target alpha is above zero, so hidden
 * widgets cannot be clicked. Menu resources and effects are loaded in Start and released in
 * OnDestroy.
 */
using UnityEngine;

public class GodDiceUI : MonoBehaviour
{
	// Local Data
	private static readonly string EffFixDice = "eb000100";				// ダイスロールタッチ
	private static readonly string EffChangeSpot = "eb000900";			// サイコロ振った後
	private static readonly string MenuNameFairyCoin = "FairyCoin";
	private static readonly string MenuItemTable = "ItemTableWindow";
	
	// Serialized Data
	[SerializeField]
	private Camera m_camera;
	
	[SerializeField]
	private GameObject m_diceButton;
	/// <summary>
	/// GodDiceManager hides this button when the throw is clicked.
	/// </summary>
	public GameObject DiceButton {get{ return m_diceButton; }}
	
	[SerializeField]
	private GameObject m_spotNull;
	
	[System.Serializable]
	public class SpotUI
	{
		/// <summary>
		/// One sprite per dice index; ChangeSpotUI and PlayDiceFixEffect index this array directly,
		/// so an out-of-range index throws.
		/// </summary>
		public UISprite[] Spot = new UISprite[DropDiceManager.DefaultDiceNum];
	}
	
	[SerializeField]
	private SpotUI m_spotUI;
	
	[SerializeField]
	private string m_spotSpriteName = "dice_";
	
	// スポットのエフェクト
	
	[SerializeField]
	private GameObject m_diceEffectParent;

	[System.Serializable]
	public class FairyCoinObject
	{
		public UISprite[] ChangeLastDiceSprites; // 変更後のサイコロ
		
		public UILabel ChangeSpotOneCoinNumLabel; // 出目変更１回の枚数
		public UILabel ChangeSpotTwoCoinNumLabel; // 出目変更２回の枚数
	}
	
	void Start()
	{
		MenuResourceManager.LoadResource(MenuNameFairyCoin, 0);
		MenuResourceManager.LoadResource(MenuItemTable, 0);
		EffectManager.LoadResourceRequest(EffChangeSpot, EffectManager.GROUP_ID.NONE, null);
		EffectManager.LoadResourceRequest(EffFixDice, EffectManager.GROUP_ID.NONE, null);
	}
	
	void OnDestroy()
	{
		MenuResourceManager.RemoveResource(MenuNameFairyCoin);
		MenuResourceManager.RemoveResource(MenuItemTable);
		
		EffectManager.RemoveResource(EffChangeSpot, -1);
		EffectManager.RemoveResource(EffFixDice, -1);
	}
	
	//出目を表示
	public void ShowSpots()
	{
		// Fades from alpha 0 to 1 over 0.3 seconds and enables the colliders under the display.
		FadeWidgets(m_spotNull, 0.3f, 0.0f, 1.0f, 0.0f);
	}
	
	//出目を隠す
	public void HideSpots()
	{
		// フェードでUIを出しているとフォーカスをもらった時におかしくなるのでコンポーネントごと削除
		TweenAlphaChild tac = m_spotNull.GetComponent<TweenAlphaChild>();
		if(tac != null)
			DestroyImmediate(tac);
		FadeWidgets(m_spotNull, 0.3f, 1.0f, 0.0f, 0.0f);
	}
	
	// 出目UIを変更
	public void ChangeSpotUI(uint _dice_idx, uint _spot)
	{
		m_spotUI.Spot[_dice_idx].spriteName = m_spotSpriteName + _spot.ToString();
		m_spotUI.Spot[_dice_idx].MakePixelPerfect();
	}
	
	// サイコロを振ったときのエフェクト
	public void PlayDiceFixEffect(uint _dice_idx)
	{
		// The effect sits 10 units back from the sprite in the sprite's local space.
		PlayDiceFixEffect(EffFixDice, m_spotUI.Spot[_dice_idx].gameObject, 10.0f * Vector3.back);
	}

	// 出目変更のエフェクト
	public void PlayChangeSpotEffect()
	{
		PlayDiceFixEffect(EffChangeSpot, m_diceEffectParent, Vector3.zero);
	}
	
	/// <summary>
	/// Creates the effect, points any Billboard at the UI camera, copies the parent's layer onto it
	/// so that camera draws it, parents it with a 180° turn about the up axis, activates it, and
	/// asks it to delete itself.
	/// </summary>
	private void PlayDiceFixEffect(string _effect_name, GameObject prnt, Vector3 v)
	{
		
		GameObject e = EffectManager.CreateGameObject(_effect_name, Vector3.zero, default(Quaternion), Vector3.zero);
		Billboard b = e.GetComponent<Billboard>();
		if(b != null)
			b.m_Transform = m_camera.transform;

		// レイヤーセット
		e.layer = prnt.layer;
		// Only direct children get the layer; deeper descendants keep their own.
		for(int i = 0; i < e.transform.childCount; i++)
		{
			Transform tr = e.transform.GetChild(i);
			tr.gameObject.layer = prnt.layer;
		}

		// 親をセット
		e.transform.parent = prnt.transform;

		// 座標などのセット
		e.transform.localPosition = v;
		e.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
		e.SetActive(true);
		// DontRequireReceiver means an effect with no AutoDelete handler does not log an error.
		e.SendMessage ("AutoDelete", SendMessageOptions.DontRequireReceiver);
		
		// SE
		SoundManager.Play(SND_TYP.SE, 30150, 1.0f);
	}
	
	// ダイスを振る前
	public void SetupUI()
	{
		FadeWidgets(m_diceButton, 0.3f, 0.0f, 1.0f, 0.0f);
	}
	
	private TweenAlphaChild FadeWidgets(GameObject _go, float _sec, float _from, float _to, float _delay = 0.0f)
	{
		// A null or destroyed object gives null and no fade.
		if(!_go)
			return null;
		
		_go.SetActive(true);
		
		TweenAlphaChild tac = TweenAlphaChild.Begin(_go, _sec, _to);
		
		// The start alpha and delay are set after Begin, and Reset makes the tween start again
		// from _from.
		tac.from = _from;
		tac.delay = _delay;
		tac.Reset();
		tac.enabled = true;
		
		Collider[] colliders = _go.GetComponentsInChildren<Collider>();
		foreach(Collider col in colliders)
		{
			if(col != null)
				col.enabled = (_to > 0.0f);
		}
		
		return tac;
	}
	
	/// <summary>
	/// Fades each object from 0 to 1 when _show is true, otherwise from 1 to 0, over 0.3 seconds.
	/// </summary>
	private void ShowButtons(bool _show, params GameObject[] _go)
	{
		float from = 0.0f;
		float to = 1.0f;
		
		if(!_show)
		{
			from = 1.0f;
			to = 0.0f;
		}
		
		foreach(GameObject go in _go)
		{
			FadeWidgets(go, 0.3f, from, to, 0.0f);
		}
	}
}
