using Xunit;

public class EventScriptTests
{
	// A few commands of the simple event script, read by ScriptInterpreter's text parser and run
	// with the project's command table: a variable, a call with arguments and a PARSE that calls
	// a static method of the game by name.
	const string Script = @"
MAIN_FUNC start
FUNC_BEGIN start
COMMAND VAR name ""line1\nline2""   // a comment
COMMAND CALL conv @name 2
FUNC_END
FUNC_BEGIN conv text count
COMMAND PARSE ""GDSText.ConvertString($0)"" @text
FUNC_END
";

	[Fact]
	public void ScriptOfCommandsRunsThroughTheInterpreter()
	{
		var script = new EasyScript();
		script.Parse(Script, EasyScriptFunc.FUNC_TABLE);
		ScriptArg result = new EasyScript.CallInfo(script, null).CallFunc("start");
		Assert.Equal("line1\nline2", result.StringValue);
		script.Run();
	}

	[Fact]
	public void FailingCommandStopsItsFunction()
	{
		var script = new EasyScript();
		script.Parse(@"
FUNC_BEGIN f
COMMAND VAR result 1
COMMAND SET
COMMAND SET result 2
FUNC_END", EasyScriptFunc.FUNC_TABLE);
		Assert.Equal(1, new EasyScript.CallInfo(script, null).CallFunc("f").IntValue);
	}
}
