/*
 * Runs a tray-only app that shows today's date and a work week number in a message box at startup,
 * from the tray menu or a double-click, and on the first session unlock each day. Main builds the
 * tray icon, subscribes to session switches, prompts once, then runs a message loop with no main
 * form until Exit. The static lastNotificationDate is read by the unlock handler and set only by
 * unlock prompts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

class Program
{
    static NotifyIcon notifyIcon;
    /// <summary>
    /// MinValue never matches a current date, so the first unlock after launch prompts.
    /// </summary>
    static DateTime lastNotificationDate = DateTime.MinValue;

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // Create a tray icon.
        notifyIcon = new NotifyIcon
        {
            // Using a custom icon since SystemIcons.Information cannot be forced to Light or Dark mode, and is wrongly colored in Light mode.
            Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notifyww.ico")),
            Visible = true
        };

        ContextMenu trayMenu = new ContextMenu();
        trayMenu.MenuItems.Add("Work Week", Work_Week_Click);
        trayMenu.MenuItems.Add("Exit", Exit_Click);
        notifyIcon.ContextMenu = trayMenu;
        notifyIcon.DoubleClick += NotifyIcon_DoubleClick;

        // Create a dummy form to receive session switch events
        Form dummyForm = new Form()
        {
            ShowInTaskbar = false,
            WindowState = FormWindowState.Minimized,
            Visible = false
        };

        // Register for session switch events
        SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);

        // Show message box
        PromptWorkWeekNumber(false);

        // Run the application
        Application.Run();
    }

    static void Exit_Click(object sender, EventArgs e)
    {
        // Hide tray icon
        notifyIcon.Visible = false;

        // Exit the application
        Application.Exit();
    }

    static void Work_Week_Click(object sender, EventArgs e)
    {
        PromptWorkWeekNumber(false);
    }

    static void NotifyIcon_DoubleClick(object sender, EventArgs e)
    {
        PromptWorkWeekNumber(false);
    }

    static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        // Only unlocks count; lock, logon and other switch reasons are ignored.
        if (e.Reason == SessionSwitchReason.SessionUnlock)
        {
            DateTime currentDate = DateTime.Now.Date;
            if (lastNotificationDate != currentDate)
            {
                PromptWorkWeekNumber(true);
            }
        }
    }

    static void PromptWorkWeekNumber(Boolean RememberPrompted)
    {
        DateTime CurrentDate = DateTime.Now.Date;
        String CurrentDateString = DateTime.Now.ToString("yyyy-MM-dd");
        int CurrentWorkWeek = GetWorkWeekNumber(CurrentDate);
        // DayOfWeek counts Sunday as 0 through Saturday as 6, so a Wednesday in week 12 shows as
        // 12.3.
        int CurrentWeekday = (int)DateTime.Now.DayOfWeek;

        MessageBox.Show(
            "Today is " + CurrentDateString + "\nCurrent Work Week: " + CurrentWorkWeek + "." + CurrentWeekday,
            "Welcome back!"
        );

        // Startup, menu and double-click prompts don't record the date, so they never suppress a
        // later unlock prompt that day.
        if (RememberPrompted)
        {
            lastNotificationDate = CurrentDate;
        }
    }

    /// <summary>
    /// Weeks run Sunday to Saturday. When January 1 is Monday to Friday, week 1 starts on the
    /// Sunday before it.
    /// </summary>
    static int GetWorkWeekNumber(DateTime date)
    {
        DateTime Jan1st = new DateTime(date.Year, 1, 1);
        int Jan1WeekDay = (int)Jan1st.DayOfWeek;
        // Days forward from January 1 to the next Sunday, or 0 when January 1 is a Sunday.
        int Jan1DayOffset = (7 - Jan1WeekDay) % 7;

        DateTime FirstSundayOfFirstWeek = Jan1st.AddDays(Jan1DayOffset);

        if (Jan1WeekDay >= 1 && Jan1WeekDay <= 5)
        {
            FirstSundayOfFirstWeek = Jan1st.AddDays(-Jan1WeekDay);
        }

        int daysSinceFirstSunday = (date - FirstSundayOfFirstWeek).Days;

        // January 1 on a Wednesday starts week 1 on December 29, so January 5 is 7/7+1 = week 2. A
        // Saturday January 1 gives -1, which truncates to 0, so it is also week 1.
        return daysSinceFirstSunday / 7 + 1;
    }
}
