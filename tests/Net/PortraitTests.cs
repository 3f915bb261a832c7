using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Portraits: a character's face handed to NetCharaImageManager, as CharaManager hands a capture
// over, reaches the stand-in server, and a panel's icon downloads it through TextureUIHelper, both
// managers made as the first scene (start/Program.cs) holds them.
[Collection("Net")]
public class PortraitTests
{
	[Fact]
	public void UploadedPortraitIsTheIconsTextureAndAPlayerWithoutOneGetsNone()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			GameObject root = new GameObject("SceneMain");
			root.AddComponent<TextureUIHelper>();
			root.AddComponent<NetCharaImageManager>();
			var errors = new List<string>();
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
			Application.logMessageReceived += log;
			string me = libgss.Network.instance.playerId;

			UploadCtx upload = NetCharaImageManager.UploadRequest(me, new Texture2D(96, 64));
			Assert.True(NetScene.RunUntil(() => upload.status == NetCharaImageSystem.Status.Complete || upload.status == NetCharaImageSystem.Status.Fail));
			Assert.Equal(NetCharaImageSystem.Status.Complete, upload.status);
			Assert.NotNull(server.Held("players." + me + ".data.Portrait"));

			// The friend panel's icon: the download, and the sprite made on the panel's icon object.
			TexUICtx icon = TextureUIHelper.DownloadCharaImageRequest(me);
			UISprite sprite = TextureUIHelper.CreateRequestNGUIObject(icon, new GameObject("CharaIcon"), null, false);
			TexUICtx none = TextureUIHelper.DownloadCharaImageRequest("no-portrait-player");
			Assert.True(NetScene.RunUntil(() => icon.status != TextureUISystem.Status.Loading && none.status != TextureUISystem.Status.Loading));
			Application.logMessageReceived -= log;
			Assert.Equal(TextureUISystem.Status.Usable, icon.status);
			Assert.True(sprite.enabled);
			Assert.Equal(96, sprite.atlas.texture.width);
			Assert.Equal(64, sprite.atlas.texture.height);
			// No portrait held: the download ends with no texture and is let go.
			Assert.Equal(TextureUISystem.Status.Empty, none.status);
			Assert.Empty(errors);
		}
	}
}
