/*
 * Checks the network client's rules: the request signature, how error codes come back, retrying a
 * failed batch and maintenance. The signature test calls CreateSignature on the shared Network
 * singleton directly. The server tests log in through NetScene against a ServerFixture, or a
 * GameServer run by hand, and run their actions through TaskPlayer. The error-text tests need no
 * server: they feed the server's text straight into an action's ResponseCallback and read is_ok
 * and error_code. The "Net" collection keeps these tests from running in parallel with each other,
 * since all of them share the Network singleton.
 */
using libgss;
using Net;
using Xunit;

// The rules the network jobs rest on: the request signature, error codes, retry and maintenance.
[Collection("Net")]
public class NetRuleTests
{
	[Fact]
	public void SignatureCoversBodyAndSessionButNotQuery()
	{
		Network net = Network.instance;
		// The Network instance is shared between tests, so every credential the signature could
		// read is set here rather than left from an earlier test.
		net.consumerSecret = "secret";
		net.signatureKey = "key";
		net.authToken = "token";
		string signed = net.CreateSignature("http://127.0.0.1:1/api/1.0.0/actions.json?auth_token=token", "{\"inputs\":[]}");
		// Only the query's auth_token differs and the signature stays the same, so the query is
		// left out of what is signed.
		Assert.Equal(signed, net.CreateSignature("http://127.0.0.1:1/api/1.0.0/actions.json?auth_token=other", "{\"inputs\":[]}"));
		Assert.NotEqual(signed, net.CreateSignature("http://127.0.0.1:1/api/1.0.0/actions.json", "{\"inputs\":[1]}"));
		net.signatureKey = "other";
		// Only the signature key changed from the first call, so that key is part of the
		// signature.
		Assert.NotEqual(signed, net.CreateSignature("http://127.0.0.1:1/api/1.0.0/actions.json", "{\"inputs\":[]}"));
	}

	[Fact]
	public void UnsignedBatchIsRefusedAsAuthorizationFailure()
	{
		using (ServerFixture server = new ServerFixture()) {
			NetScene.Login(server.Url);
			// After a good login, replacing the session's key makes the batch's signature fail to
			// match, and the server refuses the whole batch.
			Network.instance.signatureKey = "not-the-session-key";
			ActionResult result = NetScene.Run(ActionApi.GetServerTime_get_time());
			Assert.Equal(libGSSCode.AuthorizationFailed, result.responseCode);
			Assert.False(result.success);
		}
	}

	[Fact]
	public void ErrorTextOfAnActionGivesItsErrorCode()
	{
		using (ServerFixture server = new ServerFixture()) {
			NetScene.Login(server.Url);
			StaminaStoredAction.RequestParam_recover_by_fairy_coin req = new StaminaStoredAction.RequestParam_recover_by_fairy_coin();
			req.num = 1;
			ActionResult result = NetScene.Run(ActionApi.StaminaStored_recover_by_fairy_coin(req));
			// The batch itself succeeds; the refusal shows only in the decoded response.
			Assert.True(result.success);
			StaminaStoredAction.ResponseParam_recover_by_fairy_coin res = ActionApi.StaminaStored_recover_by_fairy_coinResponse(result);
			Assert.False(res.is_ok);
			Assert.Equal(NetErrorCode.ErrorCode.fairy_coin_shortage, res.error_code);
		}
	}

	[Fact]
	public void ErrorTextOfMasterDiffsIsNotOk()
	{
		MasterDiffsAction.RequestParam_master_diffs req = new MasterDiffsAction.RequestParam_master_diffs();
		req.masterName = MasterDiffsAction.RequestParam_master_diffs.MasterName.News;
		req.downloaded_version = "3";
		// The error text the server gives in place of the result, as ActionTask hands it on.
		ActionResult result = ActionApi.MasterDiffs_master_diffs(req).ResponseCallback(new JSONObject("引数の形式が不正です: downloaded_versions"));
		// The decoder must read plain text where a result object was expected and report it as not
		// ok.
		Assert.False(ActionApi.MasterDiffsAction_master_diffsResponse(result).is_ok);
	}

	[Fact]
	public void RefusedJobChangeIsNotOk()
	{
		BattleJobStoredAction.RequestParam_change change = new BattleJobStoredAction.RequestParam_change();
		change.job = ApiCommonData.JobType.Witch;
		BattleJobStoredAction.RequestParam_prepare_change prepare = new BattleJobStoredAction.RequestParam_prepare_change();
		prepare.job = ApiCommonData.JobType.Witch;
		// the server's answer without a job stone, as ActionTask hands it to the action
		JSONObject refused = new JSONObject("ジョブチェンジにはジョブストーンが必要です");
		// The same refusal text is decoded by both the change and prepare_change actions; only
		// change's error code is checked below.
		BattleJobStoredAction.ResponseParam_change changed = ActionApi.BattleJobStored_changeResponse(ActionApi.BattleJobStored_change(change).ResponseCallback(refused));
		BattleJobStoredAction.ResponseParam_prepare_change prepared = ActionApi.BattleJobStored_prepare_changeResponse(ActionApi.BattleJobStored_prepare_change(prepare).ResponseCallback(refused));
		Assert.False(changed.is_ok);
		Assert.False(prepared.is_ok);
		Assert.Equal(NetErrorCode.ErrorCode.battle_job_has_not_job_stone, changed.error_code);
	}

	[Fact]
	public void ErrorTextOfUsedTicketNumIsNotOk()
	{
		// The error text the server gives in place of the count, as ActionTask hands it on.
		ActionResult result = ActionApi.GrandBossStored_used_ticket_num(new GrandBossStoredAction.RequestParam_used_ticket_num()).ResponseCallback(new JSONObject("エラーが発生しました"));
		Assert.False(ActionApi.GrandBossStored_used_ticket_numResponse(result).is_ok);
	}

	[Fact]
	public void ErrorTextOfRecipeListIsNotOk()
	{
		// The error text the server gives in place of the recipe codes, as ActionTask hands it on.
		ActionResult result = ActionApi.ProductionStored_recipe_list(new ProductionStoredAction.RequestParam_recipe_list()).ResponseCallback(new JSONObject("エラーが発生しました"));
		Assert.False(ActionApi.ProductionStored_recipe_listResponse(result).is_ok);
	}

	[Fact]
	public void RetriedTaskIsSentAgainOnceTheServerAnswers()
	{
		// GetTempFileName creates the file, so deleting it leaves a unique path with nothing
		// stored at it yet.
		string store = System.IO.Path.GetTempFileName();
		System.IO.File.Delete(store);
		GameServer.Server first = new GameServer.Server(new GameServer.Options { StoreFile = store });
		first.Start();
		try {
			NetScene.Login(first.Url);
		} finally {
			first.Stop();
		}
		// The session's server is down: the batch fails as a line failure, which NetTask retries
		// through TaskPlayer.RetryTask once the player closes the message.
		ActionTask task = new ActionTask();
		ActionResult result = null;
		task.Add(ActionApi.GetServerTime_get_time(), (r, a) => result = r);
		int id = TaskPlayer.RegistTask(task);
		// The task ends with a failed result while the server is down, and its id stays valid for
		// RetryTask.
		Assert.True(NetScene.RunUntil(() => TaskPlayer.IsEndTask(id)));
		Assert.False(result.success);

		// The same store file and port let the restarted server accept the earlier session and
		// answer the task's old address.
		GameServer.Server back = new GameServer.Server(new GameServer.Options { StoreFile = store, Port = first.Port });
		back.Start();
		try {
			// Cleared so the wait below can only succeed on a new callback from the retried send.
			result = null;
			TaskPlayer.RetryTask(id);
			Assert.True(NetScene.RunUntil(() => result != null && TaskPlayer.IsEndTask(id)));
			Assert.True(result.success);
			Assert.True(ActionApi.GetServerTime_get_timeResponse(result).is_ok);
		} finally {
			back.Stop();
			System.IO.File.Delete(store);
		}
	}

	[Fact]
	public void MaintenanceRefusesLoginAndTellsItsMessage()
	{
		// With maintenance on, the config server step ends with the maintenance code instead of
		// HTTP_OK.
		using (ServerFixture server = new ServerFixture(true)) {
			NetScene.Open();
			// Zero marks "no answer yet" for the wait below.
			int code = 0;
			Network.instance.initWithConfigServer(server.Url, "1.0.0", "android", (c, m) => code = c);
			Assert.True(NetScene.RunUntil(() => code != 0));
			Assert.Equal(libGSSCode.ServerMaintenance, code);

			string message = null;
			// The maintenance message is fetched by a separate request after the refused config
			// step.
			Network.instance.requestMaintenanceStatus((c, m) => message = m);
			Assert.True(NetScene.RunUntil(() => message != null));
			Assert.False(string.IsNullOrEmpty(message));
		}
	}
}
