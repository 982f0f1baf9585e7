// Stands in for the Android platform: the device itself. It holds the app's resources, the one UI
// thread, the running activities and what other apps would have been asked to do, and it is where
// a host starts the app, feeds it a user's steps and reads the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Nito.AsyncEx;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;

namespace Android.Host
{
    public static class Device
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();
        private static UiContext ui;

        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Events = new List<string>();
        internal static readonly List<BroadcastReceiver> Receivers = new List<BroadcastReceiver>();
        internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal static readonly HashSet<string> Granted = new HashSet<string>();
        internal static Action<Intent> PendingPick;

        public static string DataDir { get; private set; }

        internal static Assembly AppAssembly { get; private set; }

        internal static Application Application { get; private set; }

        internal static string ResourceDir => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The app's AndroidManifest.xml, read once (broadcasts look up its receivers).</summary>
        private static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        internal static XElement Manifest => manifest.Value;

        internal static Activity Top => Activities.LastOrDefault();

        /// <summary>
        /// The app's receivers that the manifest declares for an action, a class written as
        /// Xamarin writes it: its namespace in lower case, then its name.
        /// </summary>
        internal static IEnumerable<Type> DeclaredReceivers(string action)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return Manifest.Descendants("receiver")
                .Where(r => r.Descendants("action").Any(a => (string)a.Attribute(android + "name") == action))
                .Select(r => AppAssembly.GetTypes().First(t => string.Equals(t.FullName, (string)r.Attribute(android + "name"), StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Starts the app as Android does: the application object first, then the launcher
        /// activity (if any), both on the UI thread.
        /// </summary>
        public static void Start(Type application, Type launcher, string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            // Xamarin.Android points HOME (and so SpecialFolder.Personal) at the app's files folder.
            Directory.CreateDirectory(Path.Combine(DataDir, "files"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(DataDir, "files"));
            AppAssembly = application.Assembly;
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            Index(typeof(Android.Resource), "android:");
            Index(AppAssembly.GetTypes().First(t => t.Name == "Resource" && !t.IsNested), "");
            foreach (var file in Directory.GetFiles(Path.Combine(ResourceDir, "values"), "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e;
            ui = new UiContext();
            Run(() =>
            {
                Application = (Application)Activator.CreateInstance(application, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                if (launcher != null)
                {
                    var intent = new Intent(Application, launcher);
                    intent.SetAction(Intent.ActionMain);
                    Launch(intent, null, -1);
                }
            });
        }

        private static void Index(Type resource, string prefix)
        {
            foreach (var kind in resource.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    // Framework names as Android writes them: Text1 is text1, SearchSrcText is search_src_text.
                    var name = prefix == "" ? field.Name : Regex.Replace(field.Name, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
                    var key = prefix + kind.Name + "/" + name;
                    var id = (int)field.GetRawConstantValue();
                    ids[key] = id;
                    names.TryAdd(id, prefix + name);
                }
        }

        /// <summary>The name of a resource id, e.g. "title" or "android:text1".</summary>
        internal static string Name(int id) => names.TryGetValue(id, out var name) ? name : null;

        /// <summary>The id of a resource reference such as "@+id/title", "@string/app" or "@android:id/text1".</summary>
        internal static int Id(string reference)
        {
            var r = reference.TrimStart('@', '?').Replace("+", "");
            var prefix = r.StartsWith("android:") ? "android:" : "";
            var parts = r.Substring(prefix.Length).Split('/');
            var kind = parts[0] switch
            {
                "anim" => "Animation",
                "attr" => "Attribute",
                "dimen" => "Dimension",
                _ => char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1)
            };
            return ids.TryGetValue(prefix + kind + "/" + parts[1], out var id) ? id : 0;
        }

        /// <summary>The values/*.xml element of a resource id, following @ references.</summary>
        internal static string Value(int id)
        {
            var name = Name(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (name.StartsWith("android:"))
                return Framework(name);
            var kind = KindOf(id);
            // As on Android: an id reads as "false", a file resource as its path in the package.
            if (kind == "id")
                return "false";
            if (kind == "layout" || kind == "menu" || kind == "drawable")
                return "res/" + Path.GetRelativePath(ResourceDir, File(kind, id));
            if (!values.TryGetValue(kind + "/" + name, out var e))
                throw new Android.Content.Res.Resources.NotFoundException(kind + "/" + name);
            var text = e.Value.Trim();
            if (text.StartsWith("@"))
                return Value(Id(text));
            return kind == "string" ? text.Trim('"').Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n") : text;
        }

        private static string Framework(string name) => name switch
        {
            "android:white" => "#ffffff",
            _ => throw new Android.Content.Res.Resources.NotFoundException(name)
        };

        internal static string KindOf(int id) => ids.First(p => p.Value == id && !p.Key.StartsWith("android:")).Key.Split('/')[0] switch
        {
            "Dimension" => "dimen",
            "Attribute" => "attr",
            var k => k.ToLowerInvariant()
        };

        /// <summary>The file of a layout, menu or other file resource.</summary>
        internal static string File(string folder, int id)
        {
            var name = Name(id);
            return Directory.GetFiles(Path.Combine(ResourceDir, folder), name + ".*").FirstOrDefault()
                ?? throw new Android.Content.Res.Resources.NotFoundException(folder + "/" + name);
        }

        /// <summary>A theme attribute of the app's style, e.g. actionBarSize.</summary>
        internal static string ThemeItem(string attribute) => values.Values.Where(v => v.Name.LocalName == "style")
            .SelectMany(s => s.Elements("item")).FirstOrDefault(i => ((string)i.Attribute("name")).Split(':').Last() == attribute)?.Value;

        /// <summary>Notes what the user would see happen outside the app's own screens.</summary>
        internal static void Record(string kind, string text)
        {
            lock (Events)
                Events.Add("[" + kind + "] " + text);
        }

        internal static bool OnUiThread => SynchronizationContext.Current == ui;

        /// <summary>Queues work on the UI thread, as Handler.Post does.</summary>
        internal static void Post(Action action) => ui.Post(_ => action(), null);

        /// <summary>Runs work on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (OnUiThread)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        /// <summary>
        /// Waits until the UI thread has nothing queued, the thread pool nothing pending and no
        /// HTTP request is in flight, for a moment; gives up after a while.
        /// </summary>
        public static void Settle(double quietSeconds = 0.4, double maxSeconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quietSince = DateTime.UtcNow;
            long last = -1;
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
                long now = ui.Posted + Interlocked.Read(ref HttpWatch.Changes);
                if (ui.Pending > 0 || ThreadPool.PendingWorkItemCount > 0 || Volatile.Read(ref HttpWatch.InFlight) > 0 || now != last)
                {
                    last = now;
                    quietSince = DateTime.UtcNow;
                }
                else if ((DateTime.UtcNow - quietSince).TotalSeconds >= quietSeconds)
                {
                    return;
                }
            }
        }

        /// <summary>Starts an activity of the app, or records what another app would be asked to do.</summary>
        internal static void Launch(Intent intent, Action<Result, Intent> result, int requestCode)
        {
            if (intent.Component == null)
            {
                Record("intent", intent.ToString());
                if (result != null && requestCode >= 0)
                    PendingPick = data => Post(() => result(data == null ? Result.Canceled : Result.Ok, data));
                return;
            }
            var previous = Top;
            previous?.Pause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Attach(intent, result);
            Activities.Add(activity);
            activity.Create();
            previous?.Leave();
        }

        internal static void Crash(Exception e)
        {
            Record("crash", e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        /// <summary>
        /// Performs one user step; returns an error text or null. A view is named by its id, or
        /// by its text, hint or tag (in quotes when it has spaces).
        /// </summary>
        public static string Step(string line)
        {
            line = line.Trim();
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).Trim();
            string target = rest, more = "";
            if (verb != "tap" || rest.StartsWith("\""))
            {
                var quoted = rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0;
                var end = quoted ? rest.IndexOf('"', 1) : rest.IndexOf(' ') < 0 ? rest.Length : rest.IndexOf(' ');
                target = quoted ? rest.Substring(1, end - 1) : rest.Substring(0, end);
                more = rest.Substring(Math.Min(rest.Length, end + 1)).Trim();
            }
            switch (verb)
            {
                case "":
                case "screen":
                    return null;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(target, System.Globalization.CultureInfo.InvariantCulture)));
                    return null;
                case "pick":
                    var pick = PendingPick;
                    PendingPick = null;
                    if (pick == null)
                        return "nothing asked for a file";
                    pick(new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(target)) });
                    return null;
            }
            string error = null;
            Run(() => error = Do(verb, target, more));
            return error;
        }

        private static string Do(string verb, string target, string more)
        {
            var top = Top;
            if (top == null)
                return "the app is not running";
            var dialog = Dialogs.LastOrDefault();
            switch (verb)
            {
                case "back":
                    if (dialog != null)
                        dialog.Cancel();
                    else
                        top.OnBackPressed();
                    return null;
                case "button":
                    if (dialog is AlertDialog alert && alert.Press(target == "positive" ? DialogButtonType.Positive : DialogButtonType.Negative))
                        return null;
                    return "no dialog with a " + target + " button";
                case "menu":
                    return top.SelectMenu(target) ? null : "no menu item " + target;
            }
            var roots = dialog != null ? new[] { dialog.Root } : new[] { top.Root }.Concat(top.OptionsMenu().Items.Where(i => i.Visible).Select(i => i.ActionView));
            var views = roots.SelectMany(Visible).ToList();
            var view = views.FirstOrDefault(v => Name(v.Id) == target)
                ?? views.FirstOrDefault(v => v is TextView t && (string.Equals(t.Text, target, StringComparison.OrdinalIgnoreCase) || string.Equals(t.Hint, target, StringComparison.OrdinalIgnoreCase)))
                ?? views.FirstOrDefault(v => v.Tag is Java.Lang.Boxed && v.Tag.ToString() == target);
            if (view == null)
                return "no visible view " + target;
            switch (verb)
            {
                case "tap":
                    // A tap on a view that takes no clicks goes to the nearest parent that does.
                    for (var v = view; v != null; v = v.Parent as View)
                        if (v.Enabled && v.PerformClick())
                            return null;
                    return target + " takes no taps";
                case "type":
                    if (!(view is TextView text) || !view.Enabled)
                        return target + " takes no text";
                    text.Text = more;
                    return null;
                case "item":
                    return int.TryParse(more, out var n) && view.PerformItem(n) ? null : "no row " + more + " in " + target;
            }
            return "unknown step " + verb;
        }

        /// <summary>The view and all its descendants that are drawn on screen, in order.</summary>
        private static IEnumerable<View> Visible(View root) => root == null || root.Visibility != ViewStates.Visible
            ? Enumerable.Empty<View>()
            : new[] { root }.Concat(root.Shown.SelectMany(Visible));

        /// <summary>The screen text: the top activity's visible views, dialog, menu and what happened outside.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            Run(() =>
            {
                var top = Top;
                if (top == null)
                {
                    text.AppendLine("(no activity on screen)");
                }
                else
                {
                    text.AppendLine("[" + top.GetType().Name + "]");
                    foreach (var view in top.Root.Shown)
                        Print(view, 0, text);
                    var dialog = Dialogs.LastOrDefault();
                    if (dialog != null)
                    {
                        text.AppendLine("[dialog]");
                        dialog.Print(text);
                    }
                    foreach (var item in top.OptionsMenu().Items.Where(i => i.Visible))
                    {
                        text.AppendLine("[menu] " + (item.ItemId == 0 ? "" : "#" + Name(item.ItemId) + " ") + "\"" + item.Title + "\"");
                        Print(item.ActionView, 1, text);
                    }
                }
            });
            lock (Events)
            {
                foreach (var e in Events)
                    text.AppendLine(e);
                Events.Clear();
            }
            return text.ToString();
        }

        internal static void Print(View view, int depth, StringBuilder text)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            text.Append(' ', depth * 2).Append(view.GetType().Name);
            var name = Name(view.Id);
            if (name != null)
                text.Append(" #").Append(name);
            else if (view.Tag is Java.Lang.Boxed)
                text.Append(" tag=").Append(view.Tag);
            view.Describe(text);
            if (!view.Enabled)
                text.Append(" [disabled]");
            text.AppendLine();
            foreach (var child in view.Shown)
                Print(child, depth + 1, text);
        }

        /// <summary>Counts the app's HTTP requests in flight, which the thread pool does not show.</summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            internal static int InFlight;
            internal static long Changes;

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key.EndsWith("HttpRequestOut.Start"))
                    Interlocked.Increment(ref InFlight);
                else if (e.Key.EndsWith("HttpRequestOut.Stop"))
                    Interlocked.Decrement(ref InFlight);
                Interlocked.Increment(ref Changes);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        /// <summary>
        /// The UI thread: one Nito.AsyncEx loop that runs posts, RunOnUiThread and await
        /// continuations, counting what is queued so a host can wait for it to settle.
        /// </summary>
        private sealed class UiContext : SynchronizationContext
        {
            private readonly AsyncContextThread thread = new AsyncContextThread();
            private int pending;
            private long posted;

            internal int Pending => Volatile.Read(ref pending);

            internal long Posted => Interlocked.Read(ref posted);

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref pending);
                Interlocked.Increment(ref posted);
                thread.Factory.Run(() =>
                {
                    SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        Crash(e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref pending);
                    }
                });
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                    d(state);
                else
                    Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
