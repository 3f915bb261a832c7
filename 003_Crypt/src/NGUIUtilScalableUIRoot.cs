/*
 * Keeps an NGUI UIRoot's manual height in step with a target width and height, so the UI scales
 * with screen width, and pulls side anchors in to the edges of that target width. Awake finds the
 * UIRoot on the same object and adjusts it. Start collects the UIAnchor components among the
 * children and adjusts again, so anchor offsets are only set on that second pass. The conversion
 * methods map screen positions and lengths into UI units using the root's pixel adjustment and an
 * anchor's relative offset. They depend on Start having filled the anchor array.
 */
using UnityEngine;

/// <summary>
/// 横解像度基準でサイズを拡大縮小するUIRootです
/// </summary>
public class NGUIUtilScalableUIRoot : MonoBehaviour {
	/// <summary>
	/// Target layout size in UI units; a zero or negative value in either field makes AdjustSize do
	/// nothing.
	/// </summary>
	public int manualWidth = 640;
	public int manualHeight = 1136;
	
	///private 
	UIAnchor[] uiAnchor = null;
	/// <summary>
	/// Stays null if the object has no UIRoot, which also makes AdjustSize return early.
	/// </summary>
	UIRoot uiRoot_ = null;
	
	 
	/// <summary>
    /// 初期化
    /// </summary>
	/// <returns>void</returns>
	void Awake () {
		uiRoot_ = this.transform.GetComponent<UIRoot>();
		AdjustSize();
	}

    /// <summary>
    /// 初期化２
    /// </summary>
	/// <returns>void</returns>
	void Start () {
		uiAnchor = this.transform.GetComponentsInChildren<UIAnchor>();
		AdjustSize();
	}

	/// <summary>
    /// メインループ
    /// </summary>
	/// <returns>void</returns>
	void Update () 
	{
	}
	
	/// <summary>
    /// 調整を行う
    /// </summary>
	/// <returns>void</returns>
	void AdjustSize()
	{
		if(uiRoot_ == null || manualWidth <= 0 || manualHeight <= 0)
			return;	
		
		
		int height =  (manualHeight - 2);
		// Ratio of the screen's aspect to the target's; above 1 the screen is taller than the
		// target. Example: 640x1136 on a 1080x2400 screen gives 1536000/1226880 ≈ 1.252, so height
		// becomes 1134*1.252 ≈ 1419. On a 768x1024 screen the rate is ≈ 0.751 and height stays
		// 1134.
		float rate = (Screen.height * manualWidth) / (float)(Screen.width * manualHeight);
		if(rate > 1.0f)
			height = (int)(height * rate);
		
		/// UIRootを調整する
		if(uiRoot_.automatic == true)
		{
			// Turns off automatic sizing so the manual height assigned below is the one that takes
			// effect.
			uiRoot_.automatic = false;
		}
		
		if(uiRoot_.manualHeight != height)
		{				
			uiRoot_.manualHeight = height;		
		}
		
		// Widens the minimum and maximum limits so they cannot clamp the computed manual height.
		if(uiRoot_.minimumHeight > 1)
		{
			uiRoot_.minimumHeight = 1;
		}
		
		if(uiRoot_.maximumHeight < int.MaxValue)
		{
			uiRoot_.maximumHeight = int.MaxValue;
		}

		if(uiAnchor != null)
		{
			foreach(var ui in uiAnchor)
			{
				// Only left- and right-side anchors are moved; center, top and bottom anchors keep
				// their offsets.
				if(ui.side == UIAnchor.Side.Center ||
				   ui.side == UIAnchor.Side.Top ||
				   ui.side == UIAnchor.Side.Bottom)
					continue;
				
				float pixelAdjustment = uiRoot_.GetPixelSizeAdjustment (Screen.height);
				// Fraction of screen width between the screen edge and the edge of the
				// target-width area. Example: if manualWidth / pixelAdjustment is 1152 pixels on a
				// 1536-wide screen, offsetX = 0.5 - 576/1536 = 0.125, pulling left anchors 12.5%
				// of the width inward.
				float offsetX = 0.5f - ((manualWidth * 0.5f) / (pixelAdjustment * Screen.width));
				// Right-side anchors take the negated offset so they move inward from the right
				// edge.
				if(ui.side == UIAnchor.Side.Right ||
				   ui.side == UIAnchor.Side.TopRight ||
				   ui.side == UIAnchor.Side.BottomRight)
					offsetX = -offsetX;
				ui.relativeOffset = new Vector2(offsetX, 0.0f);
				// The offset lies near the -0.5..0.5 range, so its integer part is normally 0.
				// Values within 0.001 of it snap to it, e.g. -0.0008 becomes 0.
				int RelativeIntOffsetX = (int)ui.relativeOffset.x;
				float FloatWork = Mathf.Abs (ui.relativeOffset.x - RelativeIntOffsetX);
				if(FloatWork < 0.001f)
				{ // 短数誤差対策
					ui.relativeOffset.x = RelativeIntOffsetX;
				
				}
			}
		}

	}
	
	/// <summary>
	/// スクリーン座標を変換する
	/// </summary>
	/// <param name="_screenRateX">スクリーン解像度に対する、左からの割合</param>
	/// <param name="_screenRateY">スクリーン解像度に対する、下からの割合</param>
	/// <param name="anchor_name">アンカー名</param>
	/// <returns></returns>
	public Vector2 ConvScreenPos(float _screenRateX, float _screenRateY, string anchor_name = null)
	{ 
		// Turns the screen fractions into pixels, e.g. 0.5 on a 1080-wide screen becomes 540, and
		// then converts as by pixel position.
		return ConvScreenPosByPos(_screenRateX * Screen.width, _screenRateY * Screen.height, anchor_name);
	}
	
	public Vector2 ConvScreenPosByPos(float _screenX, float _screenY, string anchor_name = null)
	{
		// Before Start has run there are no anchors, and the input comes back unchanged with no
		// pixel scaling.
		if(uiAnchor == null)
			return new Vector2(_screenX,_screenY);
		
		// Falls back to the first anchor when no name is given or none matches.
		int anchorIndex = 0;
		if(anchor_name != null)
		{
			for(int i=0;i<uiAnchor.Length; i++)
			{
				UIAnchor anchor = uiAnchor[i];
				if(anchor.name == anchor_name)
				{
					anchorIndex = i;
					break;
				}
			}
		}
		
		
		float pixelAdjustment = uiRoot_.GetPixelSizeAdjustment (Screen.height);
		// Removes the chosen anchor's horizontal offset, converted to pixels, from the x position.
		float screenX = _screenX - ((uiAnchor.Length > 0 && uiAnchor[anchorIndex] != null)?(Screen.width * uiAnchor[anchorIndex].relativeOffset.x):0.0f);
		// Subtracting the screen height measures y from the top edge, e.g. 600 on a 2400-high
		// screen becomes -1800 before the anchor offset is removed.
		float screenY = _screenY - Screen.height - ((uiAnchor.Length > 0 && uiAnchor[anchorIndex] != null)?(Screen.height * uiAnchor[anchorIndex].relativeOffset.y):0.0f);
		// Scales screen pixels into UI units.
		return new Vector2(screenX, screenY) * pixelAdjustment;
	}
	
	/// <summary>
	/// 調整値を起こす
	/// </summary>
	/// <param name="len"></param>
	/// <returns></returns>
	public float ConvAdjustmentLen(float len) {
		// Inverse of the scaling in ConvScreenPosByPos: divides a length by the pixel adjustment
		// instead of multiplying by it.
		return len / uiRoot_.GetPixelSizeAdjustment(Screen.height);
	}
}
