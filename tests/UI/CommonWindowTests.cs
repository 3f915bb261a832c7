/*
 * Drives the shared menu components frame by frame through EngineLoop: each case resets the loop,
 * builds its objects in code as a prefab would hold them, then runs frames until a condition holds
 * or a frame limit passes. The yes/no cases share MakeWindow and Answer, which give the window two
 * MenuCommonButton children that send their clicks to the window's object, start ShowWindow as a
 * coroutine and send OnClick straight to a button. Every click passes the static repeat guard
 * s_prevent_send_message_span_click, so a case zeroes it before any click that must get through.
 * ClickCounter counts the OnButtonClick message a button forwards to it.
 */
using UnityEngine;
using Xunit;

// The shared screen parts: the screen fade and the yes/no window driven by its MenuCommonButtons.
public class CommonWindowTests
{
	[Fact]
	public void FadeOutCoversTheScreenAndFadeInUncoversItWhenItFinishes()
	{
		EngineLoop.Reset();
		// A zero-length fade-in first puts the static fade in a known uncovered state, so the
		// checks below do not depend on what an earlier case left.
		MenuFade.PlayFadeIn(false, 0f, MenuFade.FadeDepth.Bottom, true);
		Assert.True(MenuFade.IsFadeIn());

		MenuFade.PlayFadeOut(false, 0.5f, MenuFade.FadeDepth.Top, true);
		Assert.True(MenuFade.IsPlaying());
		// Right after the call the fade is playing but not yet out; IsFadeOut turns true only once
		// the 0.5 second fade ends.
		Assert.False(MenuFade.IsFadeOut());
		Assert.Equal(MenuFade.FadeDepth.Top, MenuFade.Depth);
		// RunUntil returns false once 60 frames pass without the condition, so a stuck fade fails
		// the assert instead of hanging the run.
		Assert.True(EngineLoop.RunUntil(() => !MenuFade.IsPlaying(), 60));
		Assert.True(MenuFade.IsFadeOut());

		MenuFade.PlayFadeIn();
		Assert.True(EngineLoop.RunUntil(() => MenuFade.IsFadeIn(), 60));
		Assert.False(MenuFade.IsFadeOut());
	}

	// A window as the prefab holds it: a panel, and Yes and No buttons that send their clicks to it.
	static MenuYesNoWindow MakeWindow(out GameObject yes, out GameObject no)
	{
		var go = new GameObject("YesNoWindow");
		var panel = go.AddComponent<UIPanel>();
		yes = new GameObject("Yes");
		yes.transform.parent = go.transform;
		// Pointing Object at the window's object makes the button's click reach the window, which
		// is how the window learns its answer.
		yes.AddComponent<MenuCommonButton>().Object = go;
		no = new GameObject("No");
		no.transform.parent = go.transform;
		no.AddComponent<MenuCommonButton>().Object = go;
		var win = go.AddComponent<MenuYesNoWindow>();
		win.Panel = panel;
		win.Yes = yes;
		win.No = no;
		return win;
	}

	static bool Answer(bool yes)
	{
		EngineLoop.Reset();
		// The guard is static and an earlier click leaves it set, which would swallow this case's
		// click, as the last case shows.
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		GameObject yes_obj, no_obj;
		MenuYesNoWindow win = MakeWindow(out yes_obj, out no_obj);
		bool? clicked = null, ended = null;
		win.ClickEvent = x => clicked = x;
		win.EndEvent = x => ended = x;
		win.StartCoroutine(win.ShowWindow());
		EngineLoop.Run(15);                         // faded in, waiting for an answer
		Assert.True(win.IsShow);
		Assert.Null(ended);

		(yes ? yes_obj : no_obj).SendMessage("OnClick");
		// ClickEvent fires during the send itself, before any frame runs; EndEvent comes only
		// after the window's closing frames.
		Assert.Equal(yes, clicked);
		Assert.True(EngineLoop.RunUntil(() => ended != null, 60));
		Assert.False(win.IsShow);
		Assert.False(win.gameObject.activeSelf);
		Assert.Equal(yes, win.Result);
		// Returning EndEvent's value lets the caller check that the end reports the same answer as
		// Result.
		return ended.Value;
	}

	[Fact]
	public void YesNoWindowAnsweredYesAndNoEndsWithTheAnswer()
	{
		Assert.True(Answer(true));
		Assert.False(Answer(false));
	}

	[Fact]
	public void YesKeepsTheWindowOpenUntilNoWhenYesDoesNotEndIt()
	{
		EngineLoop.Reset();
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		GameObject yes, no;
		MenuYesNoWindow win = MakeWindow(out yes, out no);
		int clicks = 0;
		win.ClickEvent = x => clicks++;
		win.StartCoroutine(win.ShowWindow());
		// Set before any frame runs, so the Yes click below is counted by ClickEvent without
		// closing the window.
		win.IsClickEndYes = false;
		EngineLoop.Run(15);

		yes.SendMessage("OnClick");
		EngineLoop.Run(30);
		Assert.Equal(1, clicks);
		Assert.True(win.IsShow);                    // a second question can follow on the same window

		// The Yes click set the guard again, so it is cleared for the No click to get through.
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		no.SendMessage("OnClick");
		Assert.True(EngineLoop.RunUntil(() => !win.IsShow, 60));
		Assert.Equal(2, clicks);
		Assert.False(win.Result);
	}

	[Fact]
	public void ErrorMessageShowsTheTouchWaitWindowAndGivesTouchBackWhenItCloses()
	{
		EngineLoop.Reset();
		new GameObject("GameManager").AddComponent<GameManager>();
		GameObject holder = new GameObject("Loaded");
		// The inactive holder keeps the loaded object inactive like a stored prefab, so its
		// components do not wake while the test sets their fields.
		holder.SetActive(false);
		MenuCommonAnimation fade = Prefab.Fill(Prefab.Loaded(holder, "TouchWaitWindow").AddComponent<MenuTouchWaitWindow>()).Win.AddComponent<MenuCommonAnimation>();
		// With auto start off, enabling the window does not play the animation by itself.
		Wiring.Set(fade, "m_AutoStartOnEnable", false);
		Wiring.Set(fade, "m_PlayList", new[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 });
		GameManager.EnableUIControl();

		GameManager.ShowErrorMessage("Bag is full");
		MenuTouchWaitWindow win = null;
		Assert.True(EngineLoop.RunUntil(() => (win = Object.FindObjectOfType<MenuTouchWaitWindow>()) != null && win.IsShow, 120));
		Assert.Equal("Bag is full", win.WinText.text);
		// While the error window shows, UI control stays off; the window's closing gives it back.
		Assert.False(GameManager.IsEnableUIControl());

		win.Hide();
		Assert.True(EngineLoop.RunUntil(() => GameManager.IsEnableUIControl(), 120));
	}

	// A talk line without a frame or arrow (type Nothing) and then an NPC's line on the same talk
	// window, as MenuCommonTalkNPC reuses it: the NPC's line has its frame and arrow.
	[Fact]
	public void TalkWindowShowsItsFrameAndArrowAgainAfterALineWithout()
	{
		EngineLoop.Reset();
		var go = new GameObject("CommonTalkWin");
		go.SetActive(false);
		// Filling to depth 1 while the object is inactive means its Awake, at the SetActive below,
		// sees the filled fields.
		MenuCommonTalkWindow win = Prefab.Fill(go.AddComponent<MenuCommonTalkWindow>(), 1);
		go.SetActive(true);
		UISprite frame = Wiring.Get<UISprite>(win, "m_Window");
		UISprite arrow = Wiring.Get<UISprite>(win, "m_WindowDirect");

		win.Setup(MenuCommonTalkWindow.WindowType.Nothing, MenuCommonTalkWindow.Direct.Unknown, "The wind blows.", null);
		Assert.False(frame.gameObject.activeSelf);
		Assert.False(arrow.gameObject.activeSelf);

		win.Setup(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, "Hello there.", null);
		Assert.True(frame.gameObject.activeSelf);
		Assert.True(arrow.gameObject.activeSelf);
	}

	[Fact]
	public void TouchWaitWindowClosedByHideWaitsForTheTouchWhenShownAgain()
	{
		EngineLoop.Reset();
		new GameObject("GameManager").AddComponent<GameManager>();
		GameObject holder = new GameObject("Loaded");
		holder.SetActive(false);
		MenuTouchWaitWindow win = Prefab.Make<MenuTouchWaitWindow>("TouchWaitWindow");   // one window a screen keeps
		MenuCommonAnimation fade = win.Win.AddComponent<MenuCommonAnimation>();
		Wiring.Set(fade, "m_AutoStartOnEnable", false);
		Wiring.Set(fade, "m_PlayList", new[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 });

		for (int shown = 0; shown < 2; shown++) {
			Prefab.Fill(Prefab.Loaded(holder, "NextIcon").AddComponent<MenuNextIcon>());   // each Show loads its marker anew
			win.ResetParam();
			win.ShowByMyself();
			EngineLoop.Run(60);
			Assert.True(win.IsShow);                // the message waits for its touch, the second one too
			win.Hide();
			Assert.True(EngineLoop.RunUntil(() => !win.IsShow, 120));
		}
	}

	[Fact]
	public void ButtonRefusesClicksWhileLockedOrInsideTheRepeatGuard()
	{
		EngineLoop.Reset();
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		var receiver = new GameObject("receiver").AddComponent<ClickCounter>();
		var button = new GameObject("button").AddComponent<MenuCommonButton>();
		button.Object = receiver.gameObject;

		button.SendMessage("OnClick");
		Assert.Equal(1, receiver.Clicks);
		// The first accepted click starts the guard at PREVENT_EVENT_TIME, so a second click in
		// the same frame is refused.
		Assert.Equal(MenuCommonButton.PREVENT_EVENT_TIME, MenuCommonButton.s_prevent_send_message_span_click);

		button.SendMessage("OnClick");              // inside the guard that the first click started
		Assert.Equal(1, receiver.Clicks);

		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		button.IsLock = true;
		button.SendMessage("OnClick");
		Assert.Equal(1, receiver.Clicks);

		GameObject refused = null;
		button.IsLock = false;
		// With IsActionLock set, the click goes to OnActionLockButtonClickCallback with the
		// button's own object, and the receiver gets nothing.
		button.IsActionLock = true;
		button.OnActionLockButtonClickCallback = x => refused = x;
		button.SendMessage("OnClick");
		Assert.Equal(1, receiver.Clicks);
		Assert.Same(button.gameObject, refused);
	}
}

public class ClickCounter : MonoBehaviour
{
	public int Clicks;
	public GameObject Last;

	/// <summary>
	/// Reached by message name rather than a call in code; Last keeps the object the message
	/// carried.
	/// </summary>
	void OnButtonClick(GameObject _obj)
	{
		Clicks++;
		Last = _obj;
	}
}
