using Xunit;

public class RouteSearchTests
{
	// Map points on a line 0-1-2-3, with a costly shortcut 0-3.
	static bool Link(int a, int b, out float cost)
	{
		cost = a + b == 3 && System.Math.Abs(a - b) == 3 ? 10f : 1f;
		return System.Math.Abs(a - b) == 1 || a + b == 3 && System.Math.Abs(a - b) == 3;
	}

	[Fact]
	public void FindsCheapestRouteAndAvoidsClosedPoints()
	{
		var search = new RouteSearch<int>(new[] { 0, 1, 2, 3 });
		search.CheckConnectFunc = Link;
		Assert.Equal(new[] { 0, 1, 2, 3 }, search.Search(0, 3));

		search.CheckEnableFunc = k => k != 2;
		Assert.Equal(new[] { 0, 3 }, search.Search(0, 3));

		search.CheckEnableFunc = k => k == 0;
		Assert.Null(search.Search(0, 3));
		Assert.Null(search.Search(0, 9));
	}

	// Points 0 and 1 stand at one place: the line between them costs nothing.
	[Fact]
	public void LinkWithoutCostIsCrossed()
	{
		var search = new RouteSearch<int>(new[] { 0, 1, 2 });
		search.CheckConnectFunc = (int a, int b, out float cost) => { cost = a + b == 1 ? 0f : 1f; return System.Math.Abs(a - b) == 1; };
		int[] route = null;
		System.Exception error = null;
		var run = new System.Threading.Thread(() => { try { route = search.Search(0, 2); } catch (System.Exception e) { error = e; } });
		run.IsBackground = true;                         // a search that never ends is left behind
		run.Start();
		Assert.True(run.Join(5000));
		Assert.Null(error);
		Assert.Equal(new[] { 0, 1, 2 }, route);
	}
}
