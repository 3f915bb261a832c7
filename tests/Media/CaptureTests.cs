/*
 * Drives EasyCapture frame by frame. A request from CaptureRequest stays Prepare through the first
 * frame and becomes Usable on the second, with a texture of the requested size. The UITexture made
 * from the request is enabled and given that texture one frame later.
 */
using UnityEngine;
using Xunit;

// Captures of a model through a camera, taken by the EasyCapture object of the scene.
public class CaptureTests
{
	[Fact]
	public void CaptureOfACameraIsTakenAFrameLaterAndShownOnItsTexture()
	{
		EngineLoop.Reset();
		new GameObject("EasyCapture").AddComponent<EasyCapture>();
		Camera cam = new GameObject("CaptureCamera").AddComponent<Camera>();
		GameObject model = new GameObject("model");
		new GameObject("body").transform.parent = model.transform;

		EasyCapCtx ctx = EasyCapture.CaptureRequest(false, 64, 32, false, model, cam);
		UITexture face = EasyCapture.CreateRequestNGUITexture("face", ctx, null, Vector3.zero);
		Assert.Equal(EasyCapture.Status.Prepare, ctx.status);
		// WaitCaptureNum counts the requests that are not yet done: it is 1 here and 0 once the
		// status is Usable.
		Assert.Equal(1, EasyCapture.WaitCaptureNum);
		Assert.False(face.enabled);

		EngineLoop.Step();              // the request waits one frame
		Assert.Equal(EasyCapture.Status.Prepare, ctx.status);
		EngineLoop.Step();
		Assert.Equal(EasyCapture.Status.Usable, ctx.status);
		Assert.Equal(0, EasyCapture.WaitCaptureNum);
		Assert.Equal(64, ctx.texture.width);
		Assert.Equal(32, ctx.texture.height);

		EngineLoop.Step();              // the copy and the capture camera are gone; the texture is shown
		// After the capture, the copy named with the "(Clone)" suffix no longer exists, while the
		// source model is still active.
		Assert.Null(GameObject.Find("model(Clone)"));
		Assert.Same(ctx.texture, face.mainTexture);
		Assert.True(face.enabled);
		Assert.True(model.activeSelf);
	}

	[Fact]
	public void ModelUnderAHiddenParentIsShownAgainWithItsParentAfterACapture()
	{
		EngineLoop.Reset();
		new GameObject("EasyCapture").AddComponent<EasyCapture>();
		Camera cam = new GameObject("CaptureCamera").AddComponent<Camera>();
		GameObject parent = new GameObject("menu");
		GameObject model = new GameObject("model");
		model.transform.parent = parent.transform;
		// The parent is hidden before the request is made. After the capture, reactivating the
		// parent must make the model active in the hierarchy again.
		parent.SetActive(false);

		EasyCapCtx ctx = EasyCapture.CaptureRequest(false, 64, 32, false, model, cam);
		Assert.True(EngineLoop.RunUntil(() => ctx.status == EasyCapture.Status.Usable, 10));
		parent.SetActive(true);
		Assert.True(model.activeInHierarchy);
	}
}
