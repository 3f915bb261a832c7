/*
 * Checks the condition evaluator: a GDSExpression is built from a tag table listing two function
 * names, its FuncInstance is set to an object with methods of those names, and decoded condition
 * strings are calculated, with each comma-separated part's result read by index.
 */
using Xunit;

public class ExpressionTests
{
	public class Funcs
	{
		public void GetItemNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
		{
			// Gives 5 only when the first argument's unsigned value equals CRC32 of "ITEM_A", so
			// GetItemNum("ITEM_A") >= 3 holds.
			_return.SetValue(_argc > 0 && _argv[0].GetValueU32() == CRC.CRC32("ITEM_A") ? 5 : 0);
		}
		public void IsDay(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
		{
			_return.SetValue(_argv[0].GetValueS32() == 3);
		}
	}

	static GDSExpression Table()
	{
		var exp = new GDSExpression();
		exp.Build(ParamBin.Make(
			new object[] { "EXP_FUNC_LIST_BEG", 2 },
			new object[] { "EXP_FUNC", "GetItemNum" },
			new object[] { "EXP_FUNC", "IsDay" },
			new object[] { "EXP_FUNC_LIST_END" }));
		exp.FuncInstance = new Funcs();
		return exp;
	}

	[Fact]
	public void ConditionCallsTheListedFunctions()
	{
		GDSExpression exp = Table();
		Assert.True(exp.Calc(GDSExpression.Decode("GetItemNum(\"ITEM_A\") >= 3 && !IsDay(1 + 1)")));
		Assert.True(exp.GetResult(0));
		// GetItemNum(ITEM_B) gives 0, but IsDay(6 / 2) is IsDay(3), which is true. The second
		// part, 6 == 7, is false.
		Assert.True(exp.Calc(GDSExpression.Decode("GetItemNum(ITEM_B) > 0 || IsDay(6 / 2), 2 * 3 == 7")));
		Assert.True(exp.GetResult(0));
		Assert.False(exp.GetResult(1));
		Assert.False(exp.GetResult(2));
	}

	[Fact]
	public void MissingConditionOrFunctionIsNotCalculated()
	{
		GDSExpression exp = Table();
		Assert.Null(GDSExpression.Decode(""));
		Assert.Null(GDSExpression.Decode("GetItemNum(1"));
		Assert.False(exp.Calc(null));
		Assert.False(exp.Calc(GDSExpression.Decode("NotListed(1) == 0")));
		Assert.False(exp.Calc(GDSExpression.Decode("1 / 0")));
	}
}
