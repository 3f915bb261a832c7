/*
 * Plays a sprite-sheet animation by picking a grid cell from elapsed time, then setting the main
 * texture's scale and offset to that cell.
 */
using System;
using UnityEngine;

[Serializable]
public partial class TexAnime : MonoBehaviour
{
	public int uvAnimationTileX;
	public int uvAnimationTileY;
	public float framesPerSecond;

	public TexAnime()
	{
		uvAnimationTileX = 2;
		uvAnimationTileY = 2;
		framesPerSecond = 10f;
	}

	public virtual void Update()
	{
		var frame = (int) (Time.time * framesPerSecond);
		frame %= uvAnimationTileX * uvAnimationTileY;
		var tileSize = new Vector2(1f / uvAnimationTileX, 1f / uvAnimationTileY);
		var column = frame % uvAnimationTileX;
		var row = frame / uvAnimationTileX;
		// Rows are counted down from the top because UV origin is bottom-left; in a 2x2 grid,
		// frame 2 is column 0, row 1, offset (0, 0).
		var offset = new Vector2(column * tileSize.x, 1f - tileSize.y - row * tileSize.y);
		renderer.material.SetTextureOffset("_MainTex", offset);
		renderer.material.SetTextureScale("_MainTex", tileSize);
	}

	public virtual void Main()
	{
	}
}
