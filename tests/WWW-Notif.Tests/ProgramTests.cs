using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Timer = System.Windows.Forms.Timer;

// All tests that show "Welcome back!" stay in this one class: xunit runs classes in parallel.
public class ProgramTests
{
    const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Static;
    /// <summary>
    /// xunit builds a new instance for each test, so every count starts at zero.
    /// </summary>
    int prompts;

    static object Call(string method, params object[] args)
    {
        return typeof(Program).GetMethod(method, Flags).Invoke(null, args);
    }

    // Answers each "Welcome back!" box and counts it; on a tick with no box open, runs the next action.
    Timer AnswerPrompts(params SendOrPostCallback[] actions)
    {
        int next = 0;
        // A Forms timer also ticks inside the modal loop of MessageBox.Show, so boxes are closed
        // while the code under test is still waiting on them.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            Form[] boxes = Application.OpenForms.Cast<Form>().Where(form => form.Text == "Welcome back!").ToArray();
            foreach (Form box in boxes)
            {
                box.Close();
                prompts++;
            }
            // Posted, not run here: Mono fires no Tick while this handler runs, and an action shows a box.
            if (boxes.Length == 0 && next < actions.Length) SynchronizationContext.Current.Post(actions[next++].Invoke, null);
        };
        timer.Start();
        return timer;
    }

    [Fact]
    public void TrayPromptsAtStartOnWorkWeekAndDoubleClickThenExits()
    {
        NotifyIcon icon = null;
        // The startup box, Work Week and the double-click give three prompts, and Exit ends
        // Application.Run so Main returns. DoubleClick can't be raised from outside NotifyIcon, so
        // OnDoubleClick is invoked on the icon the first action stored.
        using (AnswerPrompts(
            _ =>
            {
                icon = (NotifyIcon)typeof(Program).GetField("notifyIcon", Flags).GetValue(null);
                icon.ContextMenu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Work Week").PerformClick();
            },
            _ => typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(icon, new object[] { EventArgs.Empty }),
            _ => icon.ContextMenu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Exit").PerformClick()))
        {
            Call("Main");
        }

        Assert.Equal(3, prompts);
        Assert.False(icon.Visible);
    }

    [Fact]
    public void SessionUnlockPromptsOnceADay()
    {
        using (AnswerPrompts())
        {
            // Each call returns only after the timer has closed any box it opened.
            Call("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
            Assert.Equal(0, prompts);
            Call("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionUnlock));
            Assert.Equal(1, prompts);
            // The first unlock set the static lastNotificationDate to today, so this one shows
            // nothing.
            Call("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionUnlock));
            Assert.Equal(1, prompts);
        }
    }

    [Theory]
    [InlineData("2026-01-03", 1)] // Jan 1 a Thursday
    [InlineData("2026-01-04", 2)]
    [InlineData("2023-01-07", 1)] // Jan 1 a Sunday
    [InlineData("2023-01-08", 2)]
    [InlineData("2022-01-08", 1)] // Jan 1 a Saturday
    [InlineData("2022-01-09", 2)]
    public void WorkWeekStartsOnSunday(string date, int week)
    {
        Assert.Equal(week, Call("GetWorkWeekNumber", DateTime.Parse(date)));
    }
}
