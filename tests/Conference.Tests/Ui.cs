using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Android.Host;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using Xunit;

namespace Conference.Tests
{
    /// <summary>
    /// Drives the running app as the host example does: a step, then the screen text.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Back to the sign-in screen through the profile's logout, unless it shows already.
        /// </summary>
        public static void SignOut()
        {
            if (Screen().Contains("[LoginActivity]"))
                return;
            Step("menu home");
            if (Step("tap \"My profile\"").Contains("tag=HelpImage"))
                Step("tap HelpImage");
            Step("tap btnLogout");
            WaitFor("[LoginActivity]");
        }

        /// <summary>
        /// Does one step and returns what the screen showed until it settled.
        /// </summary>
        public static string Step(string line)
        {
            var error = Device.Step(line);
            Assert.True(error == null, line + ": " + error + "; the screen was:\n" + (error == null ? "" : Device.Screen()));
            return Screen();
        }

        /// <summary>
        /// What the screen showed since the last WaitFor: toasts and outside intents show once.
        /// </summary>
        static readonly StringBuilder seen = new StringBuilder();

        public static string Screen()
        {
            Device.Settle(0.3, 3);
            var screen = Device.Screen();
            seen.Append(screen);
            return screen;
        }

        /// <summary>
        /// The user leaves the app and comes back to it: the top activity pauses, stops and starts
        /// again, with its views kept (the stand-in does this only inside, so it is reached here).
        /// </summary>
        public static string LeaveAndReturn()
        {
            const BindingFlags inside = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            Device.Run(() =>
            {
                var top = typeof(Device).GetProperty("Top", inside).GetValue(null);
                foreach (var step in new[] { "Pause", "Leave", "Return" })
                    typeof(Android.App.Activity).GetMethod(step, inside).Invoke(top, null);
            });
            return Screen();
        }

        /// <summary>
        /// Waits until the screen has shown the text since the last wait; returns all it showed.
        /// </summary>
        public static string WaitFor(string text, int seconds = 60)
        {
            var clock = Stopwatch.StartNew();
            while (!seen.ToString().Contains(text) && clock.Elapsed.TotalSeconds < seconds)
                Screen();
            var shown = seen.ToString();
            seen.Clear();
            Assert.True(shown.Contains(text), $"\"{text}\" did not show; the screen was:\n{shown}");
            return shown;
        }

        /// <summary>
        /// Signs in as the sample user unless the app is signed in already, with its data (the
        /// service tests share the app's database and may have emptied it or signed out).
        /// </summary>
        public static void EnsureSignedIn()
        {
            var onLogin = Screen().Contains("[LoginActivity]");
            var auth = new AuthService(new Online());
            var hasToken = auth.IsAuthAsync().Result;
            if (!onLogin && hasToken && new PresentationRepository().GetItemsAsync().Result.Count > 0)
                return;
            // Without a token (a refused sign-in clears it) the server refuses the app's logout.
            if (!hasToken)
                Assert.True(auth.LoginAsync("CONF1", "anna", "secret").Result);
            SignIn();
        }

        /// <summary>
        /// Opens a module from the side menu by its title, e.g. "Notes", at its first screen
        /// (the menu only closes on the module already selected, so another one opens first).
        /// </summary>
        public static string Open(string module)
        {
            EnsureSignedIn();
            Step("menu home");
            Step(module == "Log" ? "tap Notes" : "tap Log");
            Step("menu home");
            seen.Clear();
            return Step("tap \"" + module + "\"");
        }

        /// <summary>
        /// Signs in as the sample user from the sign-in screen (signing out first if needed)
        /// and waits for the first sync's intro.
        /// </summary>
        public static void SignIn()
        {
            SignOut();
            Step("type etEventCode CONF1");
            Step("type etUser anna");
            Step("type etPassword secret");
            Step("tap btnLogin");
            WaitFor("Go to the agenda");
        }
    }
}
