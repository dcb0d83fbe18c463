// Stand-in for Android's views and widgets, and LayoutInflater, which builds a layout file's views
// by element name and android:id. Layouts are read from the app assembly's Resources/layout/*.xml
// and ids from its Resource class. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        /// <summary>
        /// A view with no android:id keeps Id 0 here, unlike Android, where it is View.NoId (-1).
        /// </summary>
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public Android.Graphics.Color BackgroundColor { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
        }

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id)
            {
                return (T)this;
            }
            return (this as ViewGroup)?.Children.Select(child => child.FindViewById<T>(id)).FirstOrDefault(found => found != null);
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>
        /// A child that already has a parent is accepted here; Android throws
        /// IllegalStateException.
        /// </summary>
        public void AddView(View child)
        {
            Children.Add(child);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context _Context;

        internal LayoutInflater(Context context)
        {
            _Context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            Assembly app = _Context.GetType().Assembly;
            string name = ResourceName(app, "Layout", resource);
            XElement layout;
            using (var stream = app.GetManifestResourceStream("Resources/layout/" + name + ".xml"))
            {
                layout = XDocument.Load(stream).Root;
            }
            View view = Build(app, layout);
            if (root == null)
            {
                return view;
            }
            root.AddView(view);
            return root;
        }

        View Build(Assembly app, XElement element)
        {
            string name = element.Name.LocalName;
            // android.widget and android.view classes go by their short names; others by their Java
            // package, which the binding names in Pascal case (com.google.android.gms -> Android.Gms).
            string typeName = name.Contains('.')
                ? string.Join(".", name.Replace("com.google.", "").Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)))
                : "Android.Widget." + name;
            // An unknown element throws InvalidOperationException here, unlike Android, which
            // throws InflateException.
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Error inflating class " + name);
            var view = (View)Activator.CreateInstance(type, _Context);
            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = ResourceId(app, "Id", id.Substring(id.IndexOf('/') + 1));
            }
            // Only android:id and the two layout sizes are read here; Android also applies the
            // element's other attributes, such as android:text and android:visibility.
            view.LayoutParameters = new ViewGroup.LayoutParams(Size((string)element.Attribute(AndroidNs + "layout_width")), Size((string)element.Attribute(AndroidNs + "layout_height")));
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(app, child));
            }
            return view;
        }

        static int Size(string value)
        {
            // Any value but match_parent gives WrapContent here, unlike Android, which reads
            // fill_parent as MatchParent and turns sizes such as 48dp into pixels.
            return value == "match_parent" ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent;
        }

        static FieldInfo[] ResourceFields(Assembly app, string kind)
        {
            return app.GetTypes().Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource").SelectMany(t => t.GetFields()).ToArray();
        }

        static string ResourceName(Assembly app, string kind, int value)
        {
            return ResourceFields(app, kind).First(f => (int)f.GetValue(null) == value).Name;
        }

        static int ResourceId(Assembly app, string kind, string name)
        {
            return (int)ResourceFields(app, kind).First(f => f.Name == name).GetValue(null);
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }
}
