using UnityEngine;
using Xunit;

// The effect components of 002_part, run by the engine's frames (30 a second).
public class EffectTests
{
	static GameObject Model(string _name)
	{
		GameObject go = new GameObject(_name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		return go;
	}

	[Fact]
	public void TextureScrollMovesBothUvSetsAndWrapsAtOne()
	{
		EngineLoop.Reset();
		EffectTexScr scr = Model("fx_scroll").AddComponent<EffectTexScr>();
		scr.v_scr = false;
		scr.u_scr_2 = true;
		scr.u_scrollSpeed_2 = 0.5f;
		Material mat = scr.renderer.sharedMaterial;

		EngineLoop.Run(15);             // half a second
		Assert.Equal(0.125f, mat.GetVector("_UV0_ST").z, 3);
		Assert.Equal(0f, mat.GetVector("_UV0_ST").w, 3);
		Assert.Equal(0.25f, mat.GetVector("_UV1_ST").z, 3);

		EngineLoop.Run(75);             // three seconds in all: 0.75 and 1.5 wrap to 0.75 and 0.5
		Assert.Equal(0.75f, mat.GetVector("_UV0_ST").z, 3);
		Assert.Equal(0.5f, mat.GetVector("_UV1_ST").z, 3);
	}

	[Fact]
	public void RotationKeepsItsLastStepOnAnAxisSwitchedOff()
	{
		EngineLoop.Reset();
		EffectRotAnime rot = new GameObject("fx_rot").AddComponent<EffectRotAnime>();
		rot.y_rot = true;
		rot.y_rotSpeed = 90f;

		EngineLoop.Run(10);             // a third of a second at 90 degrees a second
		Assert.Equal(30f, rot.transform.localEulerAngles.y, 2);

		rot.y_rot = false;
		rot.y_rotSpeed = 0f;
		EngineLoop.Run(10);             // still 3 degrees a frame
		Assert.Equal(60f, rot.transform.localEulerAngles.y, 2);
		Assert.Equal(0f, rot.transform.localEulerAngles.x, 2);
	}

	[Fact]
	public void TextureAnimationStepsThroughTheTilesFromTheTopRow()
	{
		EngineLoop.Reset();
		TexAnime anim = Model("fx_tiles").AddComponent<TexAnime>();
		Material mat = anim.renderer.material;

		EngineLoop.Run(4);              // 0.133 s at 10 frames a second: tile 1, top right
		Assert.Equal(new Vector2(0.5f, 0.5f), mat.GetTextureOffset("_MainTex"));
		Assert.Equal(new Vector2(0.5f, 0.5f), mat.GetTextureScale("_MainTex"));

		EngineLoop.Run(3);              // 0.233 s: tile 2, bottom left
		Assert.Equal(new Vector2(0f, 0f), mat.GetTextureOffset("_MainTex"));
	}
}
