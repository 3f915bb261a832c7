/*
 * Animates a prize bag on a UI layer: the bag fades and slides in, money and/or item icons fly
 * into it, the bag plays short scale pulses, closes, slides back out, and the bag's GameObject is
 * destroyed. The public Play* coroutines build a CoroutineTask chain from private step coroutines
 * and run it between GameManager.StartSkipControl and GameManager.EndSkipControl. The skip
 * delegate rescales timing fields in m_param, and each step reads those fields when it starts, so
 * steps that start after the delegate runs use the shorter times. The View/Pop methods load icon
 * textures through IconManager, create the icon sprites, and set IsViewItem and IsArray.
 * PlayStoringMoney later reads those flags to decide whether items are stored together with the
 * money.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Most storing sequences end by destroying this GameObject in their OnComplete handler, so one
/// instance plays one storing sequence.
/// </summary>
public class PrizeInBag : MonoBehaviour
{
	public PrizeInBag()
	{
	}

	/// <summary>
	/// Set to true by the view and pop methods and cleared in Start. PlayStoringMoney reads it to
	/// choose between storing money with items and storing money alone.
	/// </summary>
	public bool IsViewItem
	{
		get;
		set;
	}

	/// <summary>
	/// StoreMoneyAndItem reads this flag. When it is true, the icons in m_ItemIconArray are stored
	/// one after another; otherwise only m_Item is stored.
	/// </summary>
	public bool IsArray
	{
		get;
		set;
	}

	/// <summary>
	/// Exposes m_BagTrans, the object that is moved and scaled. Start records its local position
	/// only once, so an object assigned after Start still slides out to the recorded position.
	/// </summary>
	public GameObject OfsObject
	{
		get
		{
			return this.m_BagTrans;
		}
		set
		{
			this.m_BagTrans = value;
		}
	}

	/// <summary>
	/// Sound ID that PopupItem_Coroutine plays for each icon pop. It defaults to
	/// MenuUtil.SOUND_ID_ITEM_GET.
	/// </summary>
	public int SePopupItem
	{
		get
		{
			return this.m_se_popup_item;
		}
		set
		{
			this.m_se_popup_item = value;
		}
	}

	/// <summary>
	/// Passed to IconManager.SetUIAtlasShader before every icon texture request in this class.
	/// </summary>
	public string IconShader
	{
		get
		{
			return this.m_icon_shader;
		}
		set
		{
			this.m_icon_shader = value;
		}
	}

	/// <summary>
	/// The single-icon pop sets this to true when its tween finishes. In the array pop, each
	/// finished tween recomputes it, so it stays false until the last icon has finished.
	/// </summary>
	public bool IsPoppedIcon
	{
		get
		{
			return this.m_is_pop_end;
		}
	}

	/// <summary>
	/// GetComponentInChildren also searches this GameObject itself. If no camera is found, the
	/// field stays null and SetDepth does nothing.
	/// </summary>
	private void Awake()
	{
		this.m_camera = base.GetComponentInChildren<Camera>();
	}

	/// <summary>
	/// Start runs after Awake but only before the first frame update. A view call made in the same
	/// frame as instantiation sets the flags first, and Start then clears them, so make view calls
	/// after that frame.
	/// </summary>
	private void Start()
	{
		if (this.m_BagTrans)
		{
			// This recorded position is the target of every slide-out. If m_BagTrans is unset, the
			// field stays at Vector3.zero.
			this.m_init_bag_pos = this.m_BagTrans.transform.localPosition;
		}
		this.IsViewItem = false;
		this.IsArray = false;
	}

	/// <summary>
	/// The enum value is used directly as the camera depth. Unity draws higher-depth cameras over
	/// lower ones.
	/// </summary>
	public void SetDepth(PrizeInBag.CameraDepth _depth)
	{
		if (this.m_camera != null)
		{
			this.m_camera.depth = (float)_depth;
		}
	}

	/// <summary>
	/// Order of steps: slide in, store (money and items, or money alone), close, slide out, then
	/// destroy. The skip delegate quarters three timings; with the defaults 0.15, 0.7 and 0.7, they
	/// become 0.0375, 0.175 and 0.175 seconds.
	/// </summary>
	public IEnumerator PlayStoringMoney(Transform _parent)
	{
		base.gameObject.transform.parent = _parent;
		GameManager.StartSkipControl(this.m_param.secFadein, delegate
		{
			this.m_param.secFadein *= 0.25f;
			this.m_param.secStoreItem *= 0.25f;
			this.m_param.secStoreMoney *= 0.25f;
		}, false);
		// The step iterators are only created here and do nothing until the chain is passed to
		// StartCoroutine below. m_task is reassigned after each link so that the final value holds
		// the whole chain, including OnComplete.
		this.m_task = new CoroutineTask(this.SlideBag(PrizeInBag.Slide.In, Vector3.zero));
		if (this.IsViewItem)
		{
			this.m_task = this.m_task.ContinuousTask(this.StoreMoneyAndItem());
		}
		else
		{
			this.m_task = this.m_task.ContinuousTask(this.StoreMoney_Coroutine(null));
		}
		this.m_task = this.m_task.ContinuousTask(this.CloseBag());
		this.m_task = this.m_task.ContinuousTask(this.SlideBag(PrizeInBag.Slide.Out, Vector3.zero));
		this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
		yield return base.StartCoroutine(this.m_task);
		GameManager.EndSkipControl();
		yield break;
	}

	/// <summary>
	/// The position is already in UI-local coordinates. m_Item must reference a sprite before this
	/// call, because the new icon is created under its parent; afterwards m_Item points to the new
	/// icon. If the texture request returns null, no icon is created, but IsViewItem stays true.
	/// </summary>
	public IEnumerator ViewItemIcon(Vector2 _position, Vector3 _scale, uint _itm_icon_id)
	{
		this.IsArray = false;
		this.IsViewItem = true;
		IconManager.SetUIAtlasShader(this.m_icon_shader);
		TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem(_itm_icon_id);
		if (ctx == null)
		{
			yield break;
		}
		while (ctx.status == TextureMergeSystem.Status.Loading)
		{
			yield return null;
		}
		this.m_Item = IconManager.CreateRequestNGUIObject(ctx, "StoreItem", this.m_Item.transform.parent.gameObject, new Vector3(_position.x, _position.y), false);
		this.m_Item.gameObject.layer = this.m_Item.gameObject.layer;
		// The icon starts almost invisible at 0.001 scale, so it only appears as the pop tween
		// below grows it.
		this.m_Item.gameObject.transform.localScale = 0.001f * Vector3.one;
		this.m_Item.MakePixelPerfect();
		this.m_Item.depth = 2;
		// Waits for the 0.6-second BounceIn pop. The effect below is started but not awaited, so
		// this coroutine ends as soon as the effect starts.
		yield return base.StartCoroutine(this.PopupItem_Coroutine(this.m_Item.gameObject, _scale, 0.6f, delegate(UITweener x)
		{
			this.m_is_pop_end = true;
		}));
		GameManager.AddComponentNoDuplication<GetItemEffect>(this.m_Item.gameObject);
		this.m_Item.GetComponent<GetItemEffect>().Setup(_itm_icon_id);
		base.StartCoroutine(this.m_Item.GetComponent<GetItemEffect>().PlayIn(this.m_Item.gameObject.transform.localPosition, this.m_Item.transform.parent));
		yield break;
	}

	/// <summary>
	/// Every texture is requested before any is awaited, so all the loads run together. Icons are
	/// then created in order, and each one waits only for its own load. _position needs at least as
	/// many entries as _item_id_array. Icons left over from an earlier call are destroyed first.
	/// </summary>
	public IEnumerator ViewItemIconArray(Vector2[] _position, Vector3 _scale, uint[] _item_id_array, float _apper_span_time, Vector3 _item_effect_pos)
	{
		this.IsArray = true;
		this.IsViewItem = true;
		if (this.m_ItemIconArray != null)
		{
			int nCnt;
			for (nCnt = 0; nCnt < this.m_ItemIconArray.Length; nCnt++)
			{
				UnityEngine.Object.DestroyImmediate(this.m_ItemIconArray[nCnt].gameObject);
			}
			this.m_ItemIconArray = null;
		}
		this.m_ItemIconArray = new UISprite[_item_id_array.Length];
		int nIndex = 0;
		TexMergeCtx[] ctx = new TexMergeCtx[_item_id_array.Length];
		IconManager.SetUIAtlasShader(this.m_icon_shader);
		foreach (uint icon_id in _item_id_array)
		{
			ctx[nIndex] = IconManager.LoadRequestTextureFromItem(icon_id);
			nIndex++;
		}
		int index = 0;
		int item_icon_num = _item_id_array.Length;
		int popup_num = 0;
		while (index < item_icon_num)
		{
			while (ctx[index].status == TextureMergeSystem.Status.Loading)
			{
				yield return null;
			}
			this.m_ItemIconArray[index] = IconManager.CreateRequestNGUIObject(ctx[index], "StoreItem" + index, this.m_Item.transform.parent.gameObject, new Vector3(_position[index].x, _position[index].y), false);
			this.m_ItemIconArray[index].gameObject.layer = this.m_Item.gameObject.layer;
			this.m_ItemIconArray[index].transform.localScale = 0.001f * Vector3.one;
			// The pop is started without being awaited, so several icons can grow at once.
			// popup_num is captured by the closure and counts finished pops.
			base.StartCoroutine(this.PopupItem_Coroutine(this.m_ItemIconArray[index].gameObject, _scale, 0.6f, delegate(UITweener x)
			{
				popup_num++;
				this.m_is_pop_end = (popup_num >= item_icon_num);
			}));
			// Spaces out the icon appearances. With _apper_span_time at 0.3, icons appear at
			// roughly 0, 0.3 and 0.6 seconds. If the value is 0 or less, the next icon is created
			// in the same frame.
			float apper_time = _apper_span_time;
			while (apper_time > 0f)
			{
				apper_time -= Time.deltaTime;
				yield return null;
			}
			index++;
		}
		// Only the first icon gets a GetItemEffect, and it plays at _item_effect_pos, not at the
		// icon's position. PlayStoringItemSpriteArray likewise ends the effect only on the first
		// icon.
		GameManager.AddComponentNoDuplication<GetItemEffect>(this.m_ItemIconArray[0].gameObject);
		this.m_ItemIconArray[0].GetComponent<GetItemEffect>().Setup(_item_id_array[0]);
		base.StartCoroutine(this.m_ItemIconArray[0].GetComponent<GetItemEffect>().PlayIn(_item_effect_pos, this.m_ItemIconArray[0].transform.parent));
		// Adds the part of the span that exceeds the 0.6-second pop. For example, a span of 1.0
		// waits another 0.4 seconds after the last icon's span wait.
		if (_apper_span_time >= 0.6f)
		{
			float apper_time2 = _apper_span_time - 0.6f;
			while (apper_time2 > 0f)
			{
				apper_time2 -= Time.deltaTime;
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// Converts a world position to the UI-local position expected by the Vector2 overload.
	/// NGUIUtilScalableUIRoot must be on this same GameObject.
	/// </summary>
	public IEnumerator ViewItemIcon(Vector3 _position, Vector3 _scale, uint _itm_icon_id)
	{
		this.IsViewItem = true;
		NGUIUtilScalableUIRoot ui = base.GetComponent<NGUIUtilScalableUIRoot>();
		Vector3 posV = Vector3.zero;
		posV = AspectCamera.WorldToScreenPoint(_position);
		float rate = NGUIUtilPos.GetAdjustRation(ui.GetComponent<UIRoot>());
		float black_area_width = this.CalcBlackAreaWidth(ui.gameObject);
		// Flips y so it is measured down from the top edge. On a 720-pixel-high screen, a screen y
		// of 520 becomes -200.
		posV.y = -(Screen.height - posV.y);
		// Removes the side band and converts to UI units. With a side band of 100, a screen x of
		// 740 becomes 640 before it is multiplied by rate.
		posV = (posV - new Vector3(black_area_width, 0f, 0f)) * rate;
		yield return base.StartCoroutine(this.ViewItemIcon(new Vector2(posV.x, posV.y), _scale, _itm_icon_id));
		yield break;
	}

	/// <summary>
	/// Uses the same world-to-UI conversion as ViewItemIcon. Instead of popping in place, the icon
	/// flies on a curve to the fixed UI point (320, -350) and grows during the flight; the effect
	/// starts there afterwards.
	/// </summary>
	public IEnumerator PopItemIcon(Vector3 _position, Vector3 _scale, uint _itm_icon_id)
	{
		this.IsViewItem = true;
		NGUIUtilScalableUIRoot ui = base.GetComponent<NGUIUtilScalableUIRoot>();
		Vector3 posV = Vector3.zero;
		posV = AspectCamera.WorldToScreenPoint(_position);
		float rate = NGUIUtilPos.GetAdjustRation(ui.GetComponent<UIRoot>());
		float black_area_width = this.CalcBlackAreaWidth(ui.gameObject);
		posV.y = -(Screen.height - posV.y);
		posV = (posV - new Vector3(black_area_width, 0f, 0f)) * rate;
		IconManager.SetUIAtlasShader(this.m_icon_shader);
		TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem(_itm_icon_id);
		while (ctx.status == TextureMergeSystem.Status.Loading)
		{
			yield return null;
		}
		this.m_Item = IconManager.CreateRequestNGUIObject(ctx, "StoreItem", this.m_Item.transform.parent.gameObject, new Vector3(posV.x, posV.y), true);
		this.m_Item.gameObject.layer = this.m_Item.gameObject.layer;
		this.m_Item.MakePixelPerfect();
		yield return base.StartCoroutine(this.PopupFlyItem_Coroutine(this.m_Item.gameObject, new Vector3(320f, -350f), _scale, this.m_ItemPoperY));
		GameManager.AddComponentNoDuplication<GetItemEffect>(this.m_Item.gameObject);
		this.m_Item.GetComponent<GetItemEffect>().Setup(_itm_icon_id);
		base.StartCoroutine(this.m_Item.GetComponent<GetItemEffect>().PlayIn(this.m_Item.gameObject.transform.localPosition, this.m_Item.transform.parent));
		yield break;
	}

	/// <summary>
	/// Passing a null icon makes the main overload use the current m_Item.
	/// </summary>
	public IEnumerator PlayStoringItemSprite(Transform _parent)
	{
		yield return base.StartCoroutine(this.PlayStoringItemSprite(_parent, null, false));
		yield break;
	}

	/// <summary>
	/// Stores one sprite icon. The skip delegate halves the fade time, sets the store time to 0
	/// (StoreItem_Coroutine then finishes the flight in a single frame) and hides the icon.
	/// </summary>
	public IEnumerator PlayStoringItemSprite(Transform _parent, UISprite _item_icon, bool _move_pos = false)
	{
		base.gameObject.transform.parent = _parent;
		if (_item_icon != null)
		{
			this.m_Item = _item_icon;
		}
		GetItemEffect effect = this.m_Item.GetComponent<GetItemEffect>();
		if (effect != null)
		{
			base.StartCoroutine(effect.PlayEnd());
		}
		GameManager.StartSkipControl(this.m_param.secFadein, delegate
		{
			this.m_param.secFadein *= 0.5f;
			this.m_param.secStoreItem = 0f;
			this.m_Item.gameObject.SetActive(false);
		}, false);
		if (_move_pos)
		{
			// Shifts the item target by the bag's current y so items land in the bag at its
			// present height. The offset is added on every call, so repeated calls on one instance
			// accumulate.
			this.m_ItemNull.localPosition += new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f);
		}
		// When skip control is enabled, the slide-in runs alongside the flight instead of before
		// it, and the close and slide-out overlap. Otherwise every step runs strictly in sequence.
		if (GameManager.IsEnableSkipControl())
		{
			// The slide target is evaluated now, when the iterator is created. It therefore uses
			// the bag's y at this moment, not its y when the step actually runs.
			base.StartCoroutine(this.SlideBag(PrizeInBag.Slide.In, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = new CoroutineTask(this.StoreItem_Coroutine(this.m_Item.gameObject, this.m_ItemTweenerY));
			this.m_task = this.m_task.ContinuousTask(this.CloseAndSlideOutBag(_move_pos));
			this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			});
		}
		else
		{
			this.m_task = new CoroutineTask(this.SlideBag(PrizeInBag.Slide.In, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = this.m_task.ContinuousTask(this.StoreItem_Coroutine(this.m_Item.gameObject, this.m_ItemTweenerY));
			this.m_task = this.m_task.ContinuousTask(this.CloseBag());
			this.m_task = this.m_task.ContinuousTask(this.SlideBag(PrizeInBag.Slide.Out, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			});
		}
		yield return base.StartCoroutine(this.m_task);
		GameManager.EndSkipControl();
		yield break;
	}

	/// <summary>
	/// Same flow as the sprite version, but for the UITexture icon held in m_ItemIcon. Here the
	/// skip delegate quarters both the fade and store times and does not hide the icon.
	/// </summary>
	public IEnumerator PlayStoringItemTexture(Transform _parent, UITexture _item_icon, bool _move_pos = false)
	{
		base.gameObject.transform.parent = _parent;
		if (_item_icon != null)
		{
			this.m_ItemIcon = _item_icon;
		}
		GetItemEffect effect = this.m_ItemIcon.GetComponent<GetItemEffect>();
		if (effect != null)
		{
			base.StartCoroutine(effect.PlayEnd());
		}
		GameManager.StartSkipControl(this.m_param.secFadein, delegate
		{
			this.m_param.secFadein *= 0.25f;
			this.m_param.secStoreItem *= 0.25f;
		}, false);
		if (_move_pos)
		{
			this.m_ItemNull.localPosition += new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f);
		}
		if (GameManager.IsEnableSkipControl())
		{
			base.StartCoroutine(this.SlideBag(PrizeInBag.Slide.In, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = new CoroutineTask(this.StoreItem_Coroutine(this.m_ItemIcon.gameObject, this.m_ItemTweenerY));
			this.m_task = this.m_task.ContinuousTask(this.CloseAndSlideOutBag(_move_pos));
			this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			});
		}
		else
		{
			this.m_task = new CoroutineTask(this.SlideBag(PrizeInBag.Slide.In, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = this.m_task.ContinuousTask(this.StoreItem_Coroutine(this.m_ItemIcon.gameObject, this.m_ItemTweenerY));
			this.m_task = this.m_task.ContinuousTask(this.CloseBag());
			this.m_task = this.m_task.ContinuousTask(this.SlideBag(PrizeInBag.Slide.Out, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			});
		}
		yield return base.StartCoroutine(this.m_task);
		GameManager.EndSkipControl();
		yield break;
	}

	/// <summary>
	/// Stores several sprite icons, starting one flight every _store_span seconds. Unlike the
	/// single-icon versions, m_ItemNull is not shifted. _on_complete runs just before this
	/// GameObject is destroyed.
	/// </summary>
	public IEnumerator PlayStoringItemSpriteArray(Transform _parent, UISprite[] _item_icons = null, float _store_span = 0.3f, bool _move_pos = false, Action _on_complete = null)
	{
		base.gameObject.transform.parent = _parent;
		if (_item_icons != null)
		{
			this.m_ItemIconArray = _item_icons;
		}
		if (this.m_ItemIconArray != null && this.m_ItemIconArray[0] != null)
		{
			GetItemEffect effect = this.m_ItemIconArray[0].GetComponent<GetItemEffect>();
			if (effect != null)
			{
				base.StartCoroutine(effect.PlayEnd());
			}
		}
		GameManager.StartSkipControl(this.m_param.secFadein, delegate
		{
			this.m_param.secFadein *= 0.25f;
			this.m_param.secStoreItem *= 0.25f;
		}, false);
		if (GameManager.IsEnableSkipControl())
		{
			base.StartCoroutine(this.SlideBag(PrizeInBag.Slide.In, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = new CoroutineTask(this.StoreSomeItems_Coroutine(this.m_ItemIconArray, _store_span));
			this.m_task = this.m_task.ContinuousTask(this.CloseAndSlideOutBag(_move_pos));
			this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
			{
				if (_on_complete != null)
				{
					_on_complete();
				}
				UnityEngine.Object.Destroy(base.gameObject);
			});
		}
		else
		{
			this.m_task = new CoroutineTask(this.SlideBag(PrizeInBag.Slide.In, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = this.m_task.ContinuousTask(this.StoreSomeItems_Coroutine(this.m_ItemIconArray, _store_span));
			this.m_task = this.m_task.ContinuousTask(this.CloseBag());
			this.m_task = this.m_task.ContinuousTask(this.SlideBag(PrizeInBag.Slide.Out, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
			this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
			{
				if (_on_complete != null)
				{
					_on_complete();
				}
				UnityEngine.Object.Destroy(base.gameObject);
			});
		}
		yield return base.StartCoroutine(this.m_task);
		GameManager.EndSkipControl();
		yield break;
	}

	/// <summary>
	/// Unlike ViewItemIconArray, this loads each texture and waits for it before requesting the
	/// next. _icon_pos_array needs at least as many entries as _item_id_array, and every sprite is
	/// named "StoreItem".
	/// </summary>
	public IEnumerator PlayStoringItemIdArray(Transform _parent, Vector2[] _icon_pos_array, uint[] _item_id_array, float _store_span = 0.3f, bool _move_pos = false)
	{
		UISprite[] sprite_array = new UISprite[_item_id_array.Length];
		IconManager.SetUIAtlasShader(this.m_icon_shader);
		int nIndex = 0;
		foreach (uint icon_id in _item_id_array)
		{
			TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem(icon_id);
			while (ctx.status == TextureMergeSystem.Status.Loading)
			{
				yield return null;
			}
			sprite_array[nIndex] = IconManager.CreateRequestNGUIObject(ctx, "StoreItem", this.m_Item.transform.parent.gameObject, new Vector3(_icon_pos_array[nIndex].x, _icon_pos_array[nIndex].y), true);
			sprite_array[nIndex].gameObject.layer = this.m_Item.gameObject.layer;
			nIndex++;
		}
		yield return base.StartCoroutine(this.PlayStoringItemSpriteArray(_parent, sprite_array, _store_span, _move_pos, null));
		yield break;
	}

	/// <summary>
	/// Only creates an icon when m_Item is null. Otherwise the existing sprite is stored, and _pos
	/// and _icon_id are not used.
	/// </summary>
	public IEnumerator PlayStoringItemIcon(Transform _bag_parent, Vector2 _pos, uint _icon_id)
	{
		if (this.m_Item == null)
		{
			IconManager.SetUIAtlasShader(this.m_icon_shader);
			TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem(_icon_id);
			while (ctx.status == TextureMergeSystem.Status.Loading)
			{
				yield return null;
			}
			this.m_Item = IconManager.CreateRequestNGUIObject(ctx, "StoreItem", this.m_ItemNull.parent.gameObject, new Vector3(_pos.x, _pos.y), true);
			this.m_Item.gameObject.layer = this.m_Item.gameObject.layer;
		}
		yield return base.StartCoroutine(this.PlayStoringItemSprite(_bag_parent, this.m_Item, false));
		yield break;
	}

	/// <summary>
	/// Applies the world-to-UI conversion used by ViewItemIcon, then defers to the Vector2
	/// overload.
	/// </summary>
	public IEnumerator PlayStoringItemIcon(Transform _bag_parent, Vector3 _pos, uint _icon_id)
	{
		NGUIUtilScalableUIRoot ui = base.GetComponent<NGUIUtilScalableUIRoot>();
		Vector3 posV = Vector3.zero;
		posV = AspectCamera.WorldToScreenPoint(_pos);
		float rate = NGUIUtilPos.GetAdjustRation(ui.GetComponent<UIRoot>());
		float black_area_width = this.CalcBlackAreaWidth(ui.gameObject);
		posV.y = -(Screen.height - posV.y);
		posV = (posV - new Vector3(black_area_width, 0f, 0f)) * rate;
		yield return base.StartCoroutine(this.PlayStoringItemIcon(_bag_parent, new Vector2(posV.x, posV.y), _icon_id));
		yield break;
	}

	/// <summary>
	/// Pops the icon, waits _wait_time seconds (0.5 by default) so it stays visible, then stores
	/// that same sprite through m_Item.
	/// </summary>
	public IEnumerator PlayViewItemIconAndStoring(Transform _bag_parent, Vector3 _pos, uint _icon_id, Vector3 _pop_scale, float _wait_time = 0.5f)
	{
		yield return base.StartCoroutine(this.PopItemIcon(_pos, _pop_scale, _icon_id));
		yield return new WaitForSeconds(_wait_time);
		yield return base.StartCoroutine(this.PlayStoringItemSprite(_bag_parent, this.m_Item, false));
		yield break;
	}

	/// <summary>
	/// Does nothing if m_BagNull is unset. For In, the children of m_BagNull fade from 0 to 1 and
	/// m_BagTrans moves to _trg_pos. For Out, the fade runs from 1 to 0 and the bag returns to
	/// m_init_bag_pos, ignoring _trg_pos. Both tweens last secFadein.
	/// </summary>
	private IEnumerator SlideBag(PrizeInBag.Slide _slide, Vector3 _trg_pos)
	{
		if (!this.m_BagNull)
		{
			yield break;
		}
		float alpha_from = 0f;
		float alpha_to = 1f;
		Vector3 trg_pos = _trg_pos;
		if (_slide == PrizeInBag.Slide.Out)
		{
			alpha_from = 1f;
			alpha_to = 0f;
			trg_pos = this.m_init_bag_pos;
		}
		TweenAlphaChild tween_alpha = TweenAlphaChild.Begin(this.m_BagNull, this.m_param.secFadein, alpha_to);
		tween_alpha.from = alpha_from;
		TweenPosition tween_pos = TweenPosition.Begin(this.m_BagTrans, this.m_param.secFadein, trg_pos);
		tween_pos.method = UITweener.Method.EaseInOut;
		// NGUI tweens disable themselves when they finish, so this loop ends once both the fade
		// and the move are done.
		while (tween_alpha.enabled || tween_pos.enabled)
		{
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// First plays smooth pre-close pulses of 0.1 seconds each. It then swaps the open sprites for
	/// the closed one and plays instant pulses at secScaleAnimChange intervals.
	/// </summary>
	private IEnumerator CloseBag()
	{
		yield return base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimPreCloseBag, 0.1f, true));
		if (this.m_Bag_Closed)
		{
			this.m_Bag_Closed.gameObject.SetActive(true);
		}
		// The closed sprite is shown for one frame before the open back and front sprites are
		// hidden.
		yield return null;
		if (this.m_Bag_B)
		{
			this.m_Bag_B.gameObject.SetActive(false);
		}
		if (this.m_Bag_F)
		{
			this.m_Bag_F.gameObject.SetActive(false);
		}
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_CLOSE_BUG, 1f, 0f, 0f);
		yield return base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimCloseBag, this.m_param.secScaleAnimChange, false));
		yield break;
	}

	/// <summary>
	/// Same close as CloseBag, except that the final pulses are not awaited, so they play during
	/// the slide-out.
	/// </summary>
	private IEnumerator CloseAndSlideOutBag(bool _move_pos)
	{
		yield return base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimPreCloseBag, 0.1f, true));
		if (this.m_Bag_Closed)
		{
			this.m_Bag_Closed.gameObject.SetActive(true);
		}
		yield return null;
		if (this.m_Bag_B)
		{
			this.m_Bag_B.gameObject.SetActive(false);
		}
		if (this.m_Bag_F)
		{
			this.m_Bag_F.gameObject.SetActive(false);
		}
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_CLOSE_BUG, 1f, 0f, 0f);
		base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimCloseBag, this.m_param.secScaleAnimChange, false));
		yield return base.StartCoroutine(this.SlideBag(PrizeInBag.Slide.Out, (!_move_pos) ? Vector3.zero : new Vector3(0f, this.m_BagTrans.transform.localPosition.y, 0f)));
		yield break;
	}

	private IEnumerator StoreMoneyAndItem()
	{
		// Both iterators are created here but only run once they are started below. The array path
		// spaces its flights 0.6 seconds apart.
		IEnumerator itr_money = this.StoreMoney_Coroutine(null);
		IEnumerator itr_item;
		if (this.IsArray)
		{
			itr_item = this.StoreSomeItems_Coroutine(this.m_ItemIconArray, 0.6f);
		}
		else
		{
			itr_item = this.StoreItem_Coroutine(this.m_Item.gameObject, this.m_ItemTweenerY);
		}
		GetItemEffect effect = this.m_Item.GetComponent<GetItemEffect>();
		if (effect != null)
		{
			Debug.Log("Prize Effect End");
			base.StartCoroutine(effect.PlayEnd());
		}
		// Runs both sequences as coroutines so money and item animate together, including their
		// timed and nested waits; it ends only when both have finished.
		Coroutine money_co = base.StartCoroutine(itr_money);
		yield return base.StartCoroutine(itr_item);
		yield return money_co;
		yield break;
	}

	/// <summary>
	/// Splits secStoreMoney between moving and squashing in proportion to the distance and the
	/// sprite's y scale. Example: a distance of 60, a y scale of 20 and 0.7 seconds give 0.525
	/// seconds of movement and 0.175 seconds of squash.
	/// </summary>
	private IEnumerator StoreMoney_Coroutine(UISprite _money = null)
	{
		UISprite money_sprite = _money;
		if (money_sprite == null)
		{
			money_sprite = this.m_Money;
		}
		if (!money_sprite)
		{
			yield break;
		}
		money_sprite.gameObject.SetActive(true);
		float translate = Vector3.Magnitude(this.m_MoneyNull.localPosition - money_sprite.transform.localPosition);
		float scalling = money_sprite.transform.localScale.y;
		float total_move = translate + scalling;
		float sec_translate = Mathf.Abs(this.m_param.secStoreMoney * (translate / total_move));
		float sec_scale = this.m_param.secStoreMoney * (scalling / total_move);
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_STORE_MONEY, 1f, 0f, 0f);
		TweenPosition tween_pos = TweenPosition.Begin(money_sprite.gameObject, sec_translate, this.m_MoneyNull.localPosition);
		Vector3 scale = money_sprite.transform.localScale;
		scale.y = 0.001f;
		TweenScale tween_scale = TweenScale.Begin(money_sprite.gameObject, sec_scale, scale);
		if (tween_pos && tween_scale)
		{
			// Delaying the squash by the move time makes the two tweens run back to back instead
			// of together.
			tween_scale.delay = sec_translate;
			while (tween_pos.enabled)
			{
				yield return null;
			}
			// The bag pulse is started without being awaited, so it plays while the sprite
			// squashes to a y scale of 0.001.
			base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimStoreMoney, this.m_param.secScaleAnimChange, false));
			money_sprite.type = UISprite.Type.Tiled;
			while (tween_scale.enabled)
			{
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// Flies the money along an arc and then stores it in the same way as StoreMoney_Coroutine.
	/// _money and _tween_y must both be non-null, because they are used directly.
	/// </summary>
	private IEnumerator StoreFlyMoney_Coroutine(UISprite _money = null, TweenPosition _tween_y = null)
	{
		UISprite money_sprite = _money;
		if (money_sprite == null)
		{
			money_sprite = this.m_Money;
		}
		if (!money_sprite)
		{
			yield break;
		}
		money_sprite.gameObject.SetActive(true);
		Vector3 from = _money.gameObject.transform.localPosition;
		Vector3 to = this.m_MoneyNull.localPosition;
		_tween_y.from = from;
		_tween_y.to = to;
		_tween_y.duration = this.m_param.secStoreItem;
		_tween_y.Reset();
		_tween_y.enabled = true;
		_tween_y.gameObject.SetActive(true);
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_STORE_ITEM, 1f, 0f, 0f);
		Vector3 local_pos = from;
		float rat = 0f;
		while ((double)rat < 1.0)
		{
			rat = Mathf.Min(rat + Time.deltaTime / this.m_param.secStoreItem, 1f);
			local_pos.x = Mathf.Lerp(from.x, to.x, rat);
			local_pos.y = _tween_y.transform.localPosition.y;
			_money.gameObject.transform.localPosition = local_pos;
			yield return null;
		}
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_STORE_MONEY, 1f, 0f, 0f);
		float translate = Vector3.Magnitude(this.m_MoneyNull.localPosition - money_sprite.transform.localPosition);
		float scalling = money_sprite.transform.localScale.y;
		float total_move = translate + scalling;
		float sec_translate = Mathf.Abs(this.m_param.secStoreMoney * (translate / total_move));
		float sec_scale = this.m_param.secStoreMoney * (scalling / total_move);
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_STORE_MONEY, 1f, 0f, 0f);
		TweenPosition tween_pos = TweenPosition.Begin(money_sprite.gameObject, sec_translate, this.m_MoneyNull.localPosition);
		Vector3 scale = money_sprite.transform.localScale;
		scale.y = 0.001f;
		TweenScale tween_scale = TweenScale.Begin(money_sprite.gameObject, sec_scale, scale);
		if (tween_pos && tween_scale)
		{
			tween_scale.delay = sec_translate;
			while (tween_pos.enabled)
			{
				yield return null;
			}
			base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimStoreMoney, this.m_param.secScaleAnimChange, false));
			money_sprite.type = UISprite.Type.Tiled;
			while (tween_scale.enabled)
			{
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// x is interpolated linearly over secStoreItem. y is copied every frame from the transform
	/// that _tween_y animates from this icon's start to m_ItemNull, so that tween's curve shapes
	/// the vertical path. At about 30 frames per second and 0.7 seconds, the flight takes about 21
	/// frames.
	/// </summary>
	private IEnumerator StoreItem_Coroutine(GameObject _item_icon, TweenPosition _tween_y)
	{
		if (!_item_icon)
		{
			yield break;
		}
		_item_icon.SetActive(true);
		// Scales the icon toward 100 in x and y over 0.6 seconds, while it flies.
		TweenScale tween_scale = TweenScale.Begin(_item_icon, 0.6f, new Vector3(100f, 100f, 1f));
		tween_scale.method = UITweener.Method.Linear;
		tween_scale.enabled = true;
		tween_scale.Reset();
		Vector3 from = _item_icon.transform.localPosition;
		Vector3 to = this.m_ItemNull.localPosition;
		_tween_y.from = from;
		_tween_y.to = to;
		_tween_y.duration = this.m_param.secStoreItem;
		_tween_y.Reset();
		_tween_y.enabled = true;
		_tween_y.gameObject.SetActive(true);
		SoundManager.Play(SND_TYP.SE, PrizeInBag.SE_STORE_ITEM, 1f, 0f, 0f);
		Vector3 local_pos = from;
		float rat = 0f;
		while ((double)rat < 1.0)
		{
			if (this.m_param.secStoreItem > 0f)
			{
				rat = Mathf.Min(rat + Time.deltaTime / this.m_param.secStoreItem, 1f);
			}
			else
			{
				rat = 1f;
			}
			local_pos.x = Mathf.Lerp(from.x, to.x, rat);
			local_pos.y = _tween_y.transform.localPosition.y;
			_item_icon.transform.localPosition = local_pos;
			yield return null;
		}
		// Hiding the icon marks it as stored; WaitStoreItems watches for exactly this. The bag
		// pulse that follows is awaited.
		_item_icon.SetActive(false);
		yield return base.StartCoroutine(this.PlayScaleAnim(this.m_BagTrans, this.m_param.scaleAnimStoreItem, this.m_param.secScaleAnimChange, false));
		yield break;
	}

	/// <summary>
	/// Each icon gets its own clone of m_ItemTweenerY, because flights that overlap would otherwise
	/// read the same y. With 3 icons and a 0.3-second span, flights start at 0, 0.3 and 0.6
	/// seconds, and the loop ends at 0.9 seconds.
	/// </summary>
	private IEnumerator StoreSomeItems_Coroutine(UISprite[] _item_icon, float _store_span)
	{
		int index = 0;
		int item_icon_num = _item_icon.Length;
		TweenPosition[] tweenY = new TweenPosition[item_icon_num];
		while (index < item_icon_num)
		{
			tweenY[index] = UnityEngine.Object.Instantiate(this.m_ItemTweenerY) as TweenPosition;
			base.StartCoroutine(this.StoreItem_Coroutine(_item_icon[index].gameObject, tweenY[index]));
			yield return new WaitForSeconds(_store_span);
			index++;
		}
		// Once every icon is hidden and one more pulse interval has passed, the cloned tweeners
		// are destroyed.
		yield return base.StartCoroutine(this.WaitStoreItems(_item_icon, delegate()
		{
			for (int a = 0; a < item_icon_num; a++)
			{
				UnityEngine.Object.DestroyImmediate(tweenY[a].gameObject);
			}
			tweenY = null;
		}));
		yield break;
	}

	/// <summary>
	/// Each entry gives an absolute target of one plus scaleFactor times the entry, not a step on
	/// top of the previous scale. With scaleFactor 0.05, the entry (2, -1, 0) gives (1.1, 0.95, 1).
	/// Every entry waits _sec_change, whether it is tweened or set instantly.
	/// </summary>
	private IEnumerator PlayScaleAnim(GameObject _parent, Vector3[] _scale_array, float _sec_change, bool _is_smooth = false)
	{
		if (_parent == null || _scale_array == null)
		{
			yield break;
		}
		int scale_num = _scale_array.Length;
		for (int i = 0; i < scale_num; i++)
		{
			Vector3 from = Vector3.one;
			Vector3 to = Vector3.Scale(from, Vector3.one + this.m_param.scaleFactor * _scale_array[i]);
			if (_is_smooth)
			{
				TweenScale tween_scale = TweenScale.Begin(_parent, _sec_change, to);
				tween_scale.from = _parent.transform.localScale;
				tween_scale.enabled = true;
				tween_scale.Reset();
			}
			else
			{
				_parent.transform.localScale = to;
			}
			yield return new WaitForSeconds(_sec_change);
		}
		yield break;
	}

	/// <summary>
	/// Polls every frame until no icon's GameObject is active. An empty array passes at once. It
	/// then waits one pulse interval before invoking _callback.
	/// </summary>
	private IEnumerator WaitStoreItems(UIWidget[] _item_icon, Action _callback)
	{
		PrizeInBag.CHECK_FUNC check_func = delegate(UIWidget[] x)
		{
			foreach (UIWidget icon in x)
			{
				if (icon.gameObject.activeSelf)
				{
					return false;
				}
			}
			return true;
		};
		while (!check_func(_item_icon))
		{
			yield return null;
		}
		yield return new WaitForSeconds(this.m_param.secScaleAnimChange);
		if (_callback != null)
		{
			_callback();
		}
		yield break;
	}

	/// <summary>
	/// Pops each widget, waiting _appear_span between starts. If _appear_span is 0.6 or more, it
	/// waits another _appear_span minus 0.6 seconds at the end.
	/// </summary>
	private IEnumerator PopupSomeItems_Coroutine(UIWidget[] _go, Vector3 _scale, float _appear_span, float _time = 0.6f)
	{
		int index = 0;
		int item_icon_num = _go.Length;
		while (index < item_icon_num)
		{
			Debug.LogError(_go[index].gameObject.activeSelf + ":" + _go[index].name);
			base.StartCoroutine(this.PopupItem_Coroutine(_go[index].gameObject, _scale, _time, null));
			yield return new WaitForSeconds(_appear_span);
			index++;
		}
		if (_appear_span >= 0.6f)
		{
			yield return new WaitForSeconds(_appear_span - 0.6f);
		}
		yield break;
	}

	/// <summary>
	/// Plays the popup sound, then grows the object from 0.001 to _scale with BounceIn easing over
	/// _time seconds. _on_end is forwarded from the tween's onFinished.
	/// </summary>
	private IEnumerator PopupItem_Coroutine(GameObject _go, Vector3 _scale, float _time = 0.6f, Action<UITweener> _on_end = null)
	{
		SoundManager.Play(SND_TYP.SE, this.m_se_popup_item, 1f, 0f, 0f);
		_go.SetActive(true);
		TweenScale tween_scale = TweenScale.Begin(_go, _time, _scale);
		tween_scale.from = 0.001f * Vector3.one;
		tween_scale.method = UITweener.Method.BounceIn;
		tween_scale.onFinished = delegate(UITweener x)
		{
			if (_on_end != null)
			{
				_on_end(x);
			}
		};
		while (tween_scale.enabled)
		{
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Uses a fixed duration of 0.4848 seconds, which gives 0.4848 / 0.03333 ≈ 14.545 points,
	/// truncated to 14. At rate 1, the index is (int)(13.545) = 13, the last point. The point is
	/// chosen by elapsed time, so a lower frame rate only skips points. The scale grows linearly
	/// from half to full.
	/// </summary>
	private IEnumerator PopupFlyItem_Coroutine(GameObject _go, Vector3 _to, Vector3 _scale, TweenPosition _tween_y)
	{
		_go.SetActive(true);
		Vector3 from = _go.transform.localPosition;
		Vector3 to = _to;
		float limit_time = 0.4848f;
		float nLimitFrame = limit_time / 0.03333f;
		Vector2[] pos = this.CreateCurvePoint(from, to, new Vector2(0f, 200f), new Vector2(0f, -200f), nLimitFrame);
		TweenScale tween_scale = TweenScale.Begin(_go, limit_time, _scale);
		tween_scale.from = 0.5f * _scale;
		tween_scale.method = UITweener.Method.Linear;
		float cntTime = 0f;
		while (cntTime < limit_time)
		{
			cntTime += Time.deltaTime;
			float rate = cntTime / limit_time;
			if (rate >= 1f)
			{
				rate = 1f;
			}
			_go.transform.localPosition = pos[(int)((nLimitFrame - 1f) * rate)];
			yield return null;
		}
		// Snaps the object exactly to the target, because the last curve point can be reached
		// before the loop ends.
		_go.transform.localPosition = _to;
		yield break;
	}

	/// <summary>
	/// If a texture icon is set, only that icon is placed. Otherwise the array icons are laid out
	/// in a row using the first icon's x scale as the step. For 3 icons of scale 100 at x 0, they
	/// are placed at -150, -50 and 50.
	/// </summary>
	public void SetItemIconPos(Vector2 _pos)
	{
		if (this.m_ItemIcon)
		{
			this.m_ItemIcon.transform.localPosition = new Vector3(_pos.x, _pos.y, 0.5f);
		}
		else if (this.m_ItemIconArray != null)
		{
			int index = 0;
			int icon_num = this.m_ItemIconArray.Length;
			float magnification = this.m_ItemIconArray[0].transform.localScale.x;
			float total_icon_width = magnification * icon_num;
			foreach (UISprite icon in this.m_ItemIconArray)
			{
				icon.gameObject.transform.localPosition = new Vector3(_pos.x - total_icon_width * 0.5f + index * magnification, _pos.y, 0.5f);
				index++;
			}
		}
	}

	public IEnumerator PlaySlideIn()
	{
		yield return base.StartCoroutine(this.SlideBag(PrizeInBag.Slide.In, Vector3.zero));
		yield break;
	}

	/// <summary>
	/// Both PlayStoreItem overloads share m_ItemTweenerY, so two flights started at once would read
	/// the same y.
	/// </summary>
	public IEnumerator PlayStoreItem(UITexture _item_icon)
	{
		yield return base.StartCoroutine(this.StoreItem_Coroutine(_item_icon.gameObject, this.m_ItemTweenerY));
		yield break;
	}

	public IEnumerator PlayStoreItem(UISprite _item_icon)
	{
		yield return base.StartCoroutine(this.StoreItem_Coroutine(_item_icon.gameObject, this.m_ItemTweenerY));
		yield break;
	}

	/// <summary>
	/// Stores a clone of m_Money with the same parent, transform and layer, so the original sprite
	/// stays in place for later use.
	/// </summary>
	public IEnumerator PlayStoreMoney()
	{
		if (this.m_Money == null)
		{
			yield break;
		}
		UISprite money = UnityEngine.Object.Instantiate(this.m_Money) as UISprite;
		money.gameObject.transform.parent = this.m_Money.gameObject.transform.parent;
		money.gameObject.transform.localPosition = this.m_Money.gameObject.transform.localPosition;
		money.gameObject.transform.localRotation = this.m_Money.gameObject.transform.localRotation;
		money.gameObject.transform.localScale = this.m_Money.gameObject.transform.localScale;
		money.gameObject.layer = this.m_Money.gameObject.layer;
		yield return base.StartCoroutine(this.StoreMoney_Coroutine(money));
		UnityEngine.Object.DestroyImmediate(money);
		yield break;
	}

	/// <summary>
	/// Runs the close, slide-out and destroy steps without skip control, for callers that ran the
	/// earlier steps themselves.
	/// </summary>
	public IEnumerator PlayCloseAndSlideOut()
	{
		this.m_task = new CoroutineTask(this.CloseBag());
		this.m_task = this.m_task.ContinuousTask(this.SlideBag(PrizeInBag.Slide.Out, Vector3.zero));
		this.m_task = this.m_task.OnComplete(delegate(CoroutineTask x)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
		yield return base.StartCoroutine(this.m_task);
		yield break;
	}

	/// <summary>
	/// Gives half of the horizontal space left after the manual UI size is scaled to the screen
	/// height. For 1280x720 and 960x640: (1280 − 960 × 1.125) × 0.5 = 100. The result is negative
	/// on screens narrower than that ratio.
	/// </summary>
	private float CalcBlackAreaWidth(GameObject _root)
	{
		float manual_width = _root.GetComponent<NGUIUtilScalableUIRoot>().manualWidth;
		float manual_height = _root.GetComponent<NGUIUtilScalableUIRoot>().manualHeight;
		return (Screen.width - manual_width * (Screen.height / manual_height)) * 0.5f;
	}

	/// <summary>
	/// Samples a cubic Hermite curve with the start and end tangents used unscaled. t = i / (n −
	/// 1), so the first point is the start and the last is the end. At t = 0.5 with tangents (0,
	/// 200) and (0, −200), y = average + 0.125×200 + 0.125×200 = average + 50.
	/// </summary>
	private Vector2[] CreateCurvePoint(Vector3 _s_pos, Vector3 _e_pos, Vector2 _s_vec, Vector2 _e_vec, float _divid)
	{
		Vector2[] points = new Vector2[(int)_divid];
		for (int i = 0; i < (int)_divid; i++)
		{
			float time = i * 1f / ((int)_divid - 1);
			float time_2 = time * time;
			float time_3 = time * time * time;
			float h00 = 2f * time_3 - 3f * time_2 + 1f;
			float h2 = time_3 - 2f * time_2 + time;
			float h3 = -2f * time_3 + 3f * time_2;
			float h4 = time_3 - time_2;
			points[i] = new Vector2(_s_pos.x * h00 + _s_vec.x * h2 + _e_pos.x * h3 + _e_vec.x * h4, _s_pos.y * h00 + _s_vec.y * h2 + _e_pos.y * h3 + _e_vec.y * h4);
		}
		return points;
	}

	/// <summary>
	/// Sound IDs passed to SoundManager.Play as sound effects.
	/// </summary>
	private static readonly int SE_CLOSE_BUG = 20080;

	private static readonly int SE_STORE_ITEM = 20081;

	private static readonly int SE_STORE_MONEY = 20082;

	/// <summary>
	/// Root whose children are faded by SlideBag. If it is unset, both slides are skipped.
	/// </summary>
	[SerializeField]
	private GameObject m_BagNull;

	[SerializeField]
	private GameObject m_BagTrans;

	[SerializeField]
	private UISprite m_Bag_B;

	[SerializeField]
	private UISprite m_Bag_F;

	[SerializeField]
	private UISprite m_Bag_Closed;

	[SerializeField]
	private UISprite m_Money;

	[SerializeField]
	private Transform m_MoneyNull;

	/// <summary>
	/// Besides being the stored icon, its parent is where new icons are created, so it must be
	/// assigned before any icon is created.
	/// </summary>
	[SerializeField]
	private UISprite m_Item;

	[SerializeField]
	private UITexture m_ItemIcon;

	[SerializeField]
	private UISprite[] m_ItemIconArray;

	/// <summary>
	/// Landing point for item flights. The single-icon storing methods offset it when _move_pos is
	/// true.
	/// </summary>
	[SerializeField]
	private Transform m_ItemNull;

	/// <summary>
	/// Template y driver. Single flights use it directly; array flights use clones of it.
	/// </summary>
	[SerializeField]
	private TweenPosition m_ItemTweenerY;

	[SerializeField]
	private TweenPosition m_ItemPoperY;

	/// <summary>
	/// The skip delegates change this instance in place, so shortened times last for the rest of
	/// this object's life.
	/// </summary>
	[SerializeField]
	private PrizeInBag.Param m_param;

	private Vector3 m_init_bag_pos = Vector3.zero;

	private int m_se_popup_item = MenuUtil.SOUND_ID_ITEM_GET;

	private string m_icon_shader = "lv5Common/Texture Color Alpha For NGUI";

	/// <summary>
	/// Holds the most recent chain, which is reassigned link by link as it is built.
	/// </summary>
	private CoroutineTask m_task;

	private Camera m_camera;

	private bool m_is_pop_end;

	private Vector2[] m_CurvePos;

	/// <summary>
	/// QuestCard follows Normal, so its value is 16.
	/// </summary>
	public enum CameraDepth
	{
		Normal = 15,
		QuestCard,
		Friend = 30,
		NMQ = 60
	}

	/// <summary>
	/// The scale arrays hold pulse entries for PlayScaleAnim; each entry is multiplied by
	/// scaleFactor and added to 1.
	/// </summary>
	[Serializable]
	public class Param
	{
		public float secFadein = 0.15f;

		public float secStoreMoney = 0.7f;

		public float secStoreItem = 0.7f;

		public float scaleItemView = 1.5f;

		public float secScaleAnimChange = 0.05f;

		public float scaleFactor = 0.05f;

		public Vector3[] scaleAnimPreCloseBag;

		public Vector3[] scaleAnimCloseBag;

		public Vector3[] scaleAnimStoreMoney;

		public Vector3[] scaleAnimStoreItem;
	}

	private enum Slide
	{
		In,
		Out
	}

	/// <summary>
	/// Returns true once no widget in the array has an active GameObject.
	/// </summary>
	private delegate bool CHECK_FUNC(UIWidget[] obj);
}
