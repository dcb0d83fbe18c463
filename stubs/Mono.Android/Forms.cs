// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which needs the
// Android workload: platform services on the main looper, the registrar, and an activity that shows
// an Application. It draws nothing: it enables each page and view it shows, realises the Shell's
// current content, sends Start and Appearing, answers and prints alerts, and creates the renderer
// that [ExportRenderer] names for each view, as Android's platform does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static bool IsInitialized;

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            // The idiom is always a phone here. Android's platform chooses Tablet on a large
            // screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The theme is always light here. Android's platform follows the phone's dark-mode
            /// setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                Looper.MainLooper.Post(action);
            }

            public Ticker CreateTicker()
            {
                return new LooperTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro:
                        return 10;
                    case NamedSize.Small:
                        return 14;
                    case NamedSize.Medium:
                        return 17;
                    case NamedSize.Large:
                        return 22;
                    default:
                        return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                // Images are not drawn here, so nothing is downloaded.
                return Task.FromResult(Stream.Null);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new AppStorage();
            }

            public void OpenUriAction(Uri uri)
            {
                // The uri is only printed here. Android's platform starts a VIEW intent for it,
                // which can reach one of this app's own IntentFilters.
                Instrumentation.Show("Opened elsewhere: " + uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures as 0 by 0 here. Android's platform measures the native view.
                return new SizeRequest(new Size(0, 0));
            }
        }

        // The app's own files, in a folder of the machine's temporary files.
        sealed class AppStorage : IIsolatedStorageFile
        {
            static readonly string Root = Path.Combine(Path.GetTempPath(), "poll-app-files");

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(Root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(Root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(Root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Root);
                return Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
            }
        }

        sealed class LooperTicker : Ticker
        {
            Timer _Timer;

            protected override void EnableTimer()
            {
                _Timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _Timer?.Dispose();
                _Timer = null;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            TView oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly object _AlertSubscriber = new object();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return _Renderers.TryGetValue(element, out IVisualElementRenderer renderer) ? renderer : null;
        }

        internal static void Show(Context context, Application application)
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(_AlertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(_AlertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                bool answer = false;
                // An alert with one button has nothing to ask.
                if (alert.Accept != null && !Instrumentation.AlertAnswers.TryDequeue(out answer))
                {
                    answer = true;
                }
                Instrumentation.Show("Alert: " + alert.Title + " | " + alert.Message + " | " + (alert.Accept == null ? alert.Cancel : answer ? alert.Accept : alert.Cancel));
                // The alert is answered at once here, before the page's awaiting code resumes. On
                // Android the dialog waits for a tap.
                alert.SetResult(answer);
            });
            application.DescendantAdded += (sender, e) => Attach(context, e.Element);
            AttachAll(context, application);
            if (application.MainPage is Shell shell)
            {
                // A Shell creates the page of the content it switches to only when the platform asks.
                shell.PropertyChanged += (sender, e) => Looper.MainLooper.Post(() => RealiseCurrentContent(context, shell));
                shell.Navigated += (sender, e) => Console.WriteLine("Screen: " + shell.CurrentPage?.Title);
                RealiseCurrentContent(context, shell);
            }
            application.SendStart();
            (application.MainPage as Page)?.SendAppearing();
        }

        static void RealiseCurrentContent(Context context, Shell shell)
        {
            ShellContent content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null && ((IShellContentController)content).Page == null)
            {
                Page page = ((IShellContentController)content).GetOrCreateContent();
                AttachAll(context, page);
                page.SendAppearing();
            }
        }

        static void AttachAll(Context context, Element element)
        {
            Attach(context, element);
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                AttachAll(context, child);
            }
        }

        static void Attach(Context context, Element element)
        {
            if (!(element is VisualElement visual) || visual.IsPlatformEnabled)
            {
                return;
            }
            visual.IsPlatformEnabled = true;
            Type handler = Registrar.Registered.GetHandlerType(element.GetType());
            // Only views with a renderer registered through [ExportRenderer] get one here, so
            // GetRenderer gives null for the rest. Android's platform gives every view a renderer,
            // built-in ones included.
            if (handler != null && typeof(IVisualElementRenderer).IsAssignableFrom(handler))
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, context);
                _Renderers.AddOrUpdate(visual, renderer);
                renderer.SetElement(visual);
            }
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Platform.Show(this, application);
        }
    }
}
