using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Posting to the SNS services: signed with OAuth 1.0a for Twitter, and each failure turned into a
// result the share menu shows. The services are not reached (only loopback hosts are), so a post
// takes the code's own path for a failed request.
public class SnsTests
{
	static T Poster<T>() where T : SnsPost
	{
		EngineLoop.Reset();
		// As the share menu does: the poster goes on the menu's object and is driven by its Update.
		return new GameObject("MenuShareSNS").AddComponent<T>();
	}

	[Fact]
	public void TwitterPostIsSignedAndSentAndItsFailedConnectionIsReported()
	{
		SnsPostTwitter twitter = Poster<SnsPostTwitter>();
		twitter.Setup("consumer-key", "consumer-secret");
		twitter.PostText("access-token", "access-secret", "Hello");
		Assert.False(twitter.IsCoroutineEnd());

		Assert.True(EngineLoop.RunUntil(twitter.IsCoroutineEnd, 300));
		Assert.True(twitter.IsFailed());
		Assert.Equal(SnsCommon.Result.Error_Connect, twitter.GetResult());
		Assert.False(string.IsNullOrEmpty(twitter.GetErrorMessage()));
	}

	[Fact]
	public void TextOverOneHundredFortyCharactersFailsWithoutBeingSent()
	{
		SnsPostFacebook facebook = Poster<SnsPostFacebook>();
		facebook.Setup("app-id", "app-secret");
		facebook.PostText("token", "user-id", new string('a', 141));
		EngineLoop.Step();

		Assert.True(facebook.IsCoroutineEnd());
		Assert.Equal(SnsCommon.Result.Error_Exception, facebook.GetResult());
		Assert.Equal("F999", facebook.GetErrorCodeString());
	}

	[Fact]
	public void SignatureIsTheHmacSha1OfTheSortedRequestUnderBothSecrets()
	{
		// The worked example of Twitter's "Creating a signature" guide.
		var param = new Dictionary<string, string> {
			{ "status", "Hello Ladies + Gentlemen, a signed OAuth request!" },
			{ "include_entities", "true" },
			{ "oauth_consumer_key", "xvz1evFS4wEEPTGEFPHBog" },
			{ "oauth_nonce", "kYjzVBB8Y0ZFabxSWbWovY3uYSQ2pTgmZeNu2VS4cg" },
			{ "oauth_signature_method", "HMAC-SHA1" },
			{ "oauth_timestamp", "1318622958" },
			{ "oauth_token", "370773112-GmHxMAgYyLbNEtIKZeRNFsMKPR9EyMZeS9weJAEb" },
			{ "oauth_version", "1.0" },
			{ "oauth_consumer_secret", "kAcSOqF21Fu85e7zjz7ZN2U4ZRhfV3WpwPAoE3Z7kBw" },
			{ "oauth_token_secret", "LswwdoUaIvS8ltyTt5jkRh4J50vUPVVHtR2YPi5kE" },
		};
		string signature = SnsSystemTwitter.CreateSignature("POST", "https://api.twitter.com/1.1/statuses/update.json", param);
		Assert.Equal("hCtSmYh+iHYCEqBWrE7C7hYmtUk=", signature);

		// The header carries the oauth_ values and the signature, never the secrets nor the status.
		param.Add("oauth_signature", signature);
		string header = SnsSystemTwitter.SortAndConnectOauthParam(param);
		Assert.StartsWith("OAuth oauth_consumer_key=\"xvz1evFS4wEEPTGEFPHBog\", oauth_nonce=", header);
		Assert.Contains("oauth_signature=\"hCtSmYh%2BiHYCEqBWrE7C7hYmtUk%3D\"", header);
		Assert.DoesNotContain("secret", header);
		Assert.DoesNotContain("status", header);
	}

	[Fact]
	public void ServiceErrorCodesAreReadFromTheResponseText()
	{
		Assert.Equal(187, SnsSystemTwitter.GetErrorCode("{\"errors\":[{\"code\":187,\"message\":\"Status is a duplicate.\"}]}"));
		Assert.Equal(-1, SnsSystemTwitter.GetErrorCode("oauth_token=abc&oauth_token_secret=def"));

		// Facebook's subcode is the finer one: a changed password under the invalid-token code.
		int code = SnsSystemFacebook.GetErrorCode("{\"error\":{\"message\":\"Error validating access token\",\"type\":\"OAuthException\",\"code\":190,\"error_subcode\":460}}");
		Assert.Equal(460, code);
		Assert.Equal(SnsCommon.Result.Error_PasswordChanged, SnsSystemFacebook.GetResult(code));
		Assert.Equal(SnsCommon.Result.Error_InvalidAccessToken, SnsSystemFacebook.GetResult(SnsSystemFacebook.GetErrorCode("{\"error\":{\"code\":190}}")));
	}
}
