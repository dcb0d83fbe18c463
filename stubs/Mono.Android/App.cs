// Stand-in for the Android OS's activities and intents (Android.App, Android.Content): activities
// are created on the main thread and run through their lifecycle as Android does; a VIEW intent goes
// to the app's activity whose IntentFilter matches its data, else it is shown as opened elsewhere.
// Instrumentation is where a test starts activities, answers alerts and reads what the phone showed.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        UiMode = 0x200,
        ScreenLayout = 0x100,
        SmallestScreenSize = 0x800
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        // The package named by the app's AndroidManifest.xml.
        public string PackageName
        {
            get
            {
                using (var manifest = GetType().Assembly.GetManifestResourceStream("Properties/AndroidManifest.xml"))
                {
                    return (string)XDocument.Load(manifest).Root.Attribute("package");
                }
            }
        }

        /// <summary>
        /// Only the layout inflater is given here, and every other name gives null. Android returns
        /// its system services for those names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            return name == LayoutInflaterService ? new Android.Views.LayoutInflater(this) : null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Looper.MainLooper.Post(() => Android.App.Instrumentation.Launch(GetType().Assembly, intent));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; set; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataPath { get; set; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            // OnPause and OnStop run here even when Finish was called during OnCreate. Android
            // goes straight to OnDestroy in that case.
            Looper.MainLooper.Post(() =>
            {
                OnPause();
                OnStop();
                OnDestroy();
            });
        }

        internal void Create(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
            if (!IsFinishing)
            {
                OnStart();
                OnResume();
            }
        }
    }

    public class Instrumentation
    {
        // The person's answers to the next alerts that ask a question; none left: they accept.
        public static readonly ConcurrentQueue<bool> AlertAnswers = new ConcurrentQueue<bool>();

        // What the phone has shown: alerts, and what it opened outside the app.
        public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

        public static void Show(string what)
        {
            Console.WriteLine(what);
            Shown.Enqueue(what);
        }

        // Starts an activity of the app, as the phone's launcher or a link does, once it has been
        // created and resumed.
        public Activity StartActivitySync(Intent intent)
        {
            var started = new TaskCompletionSource<Activity>();
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    started.SetResult(Launch(intent.Component.Assembly, intent));
                }
                catch (Exception e)
                {
                    started.SetException(e);
                }
            });
            return started.Task.GetAwaiter().GetResult();
        }

        internal static Activity Launch(Assembly app, Intent intent)
        {
            Type type = intent.Component ?? app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));
            if (type == null)
            {
                Show("Opened elsewhere: " + intent.Action + " " + intent.Data);
                return null;
            }
            // A new activity is made for every launch here, and LaunchMode and NoHistory are not
            // read. Android may reuse a running instance instead.
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Create(intent);
            return activity;
        }

        static bool Matches(IntentFilterAttribute filter, Intent intent)
        {
            // Categories are not checked here. Android delivers an implicit intent from
            // StartActivity only to filters that list CategoryDefault, and it also searches other
            // apps' filters.
            return filter.Actions.Contains(intent.Action)
                && intent.Data != null
                && (filter.DataSchemes?.Contains(intent.Data.Scheme) ?? false)
                && (filter.DataPath == null || filter.DataPath == intent.Data.Path);
        }
    }
}
