// Stand-in for the Silverlight 5 runtime (System.Windows): only what SelneVio calls, with the
// plug-in's host calls (RaiseStartup, RaiseExit, RaiseUnhandledException) of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows.Ink { }
namespace System.Windows.Documents { }

namespace System.Windows
{
    public class Application
    {
        private static readonly XNamespace xmlnsX = "http://schemas.microsoft.com/winfx/2006/xaml";
        private FrameworkElement feRootVisual;

        public Application()
        {
            // Each application gets a fresh dispatcher, as each plug-in instance does.
            Current = this;
            Deployment.Current = new Deployment();
        }

        public static Application Current { get; private set; }
        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public FrameworkElement RootVisual
        {
            get { return feRootVisual; }
            // Loaded is raised at once, inside the setter, and the root can be set again, unlike
            // Silverlight, where RootVisual can be set only once.
            set { feRootVisual = value; value.RaiseLoaded(); }
        }

        public void RaiseStartup() { Startup?.Invoke(this, new StartupEventArgs()); }
        public void RaiseExit() { Exit?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// Gives the handlers an exception that nothing caught; unhandled, it goes on up.
        /// </summary>
        public void RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = ex };
            UnhandledException?.Invoke(this, args);
            if (!args.Handled) ExceptionDispatchInfo.Throw(ex);
        }

        /// <summary>
        /// Builds the embedded XAML that "/Assembly;component/File.xaml" names onto the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.Substring(1).Split(";component/");
            XElement root = XElement.Load(Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]));
            Build(root, component, new Dictionary<string, object>());
        }

        private static object Build(XElement element, object target, Dictionary<string, object> names)
        {
            target = target ?? Activator.CreateInstance(FindType(element.Name.LocalName));
            if (target is DependencyObject) ((DependencyObject)target).dictNames = names;
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == xmlnsX + "Name")
                    names[attribute.Value] = target;
                else if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == xmlnsX)
                    continue;
                else if (name.Contains('.'))
                {
                    DependencyProperty property = FindProperty(name);
                    ((DependencyObject)target).SetValue(property, Parse(attribute.Value, property.typeValue));
                }
                else
                {
                    PropertyInfo property = target.GetType().GetProperty(name);
                    property.SetValue(target, Parse(attribute.Value, property.PropertyType));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 1)
                    Add(target, target.GetType().GetProperty("Children") ?? target.GetType().GetProperty("Content"), child, names);
                else
                    foreach (XElement value in child.Elements())
                        Add(target, target.GetType().GetProperty(parts[1]), value, names);
            }
            return target;
        }

        // Into a dictionary by x:Name, into a list, or as the property's value.
        private static void Add(object target, PropertyInfo property, XElement element, Dictionary<string, object> names)
        {
            object value = Build(element, null, names);
            object current = property.GetValue(target);
            if (current is IDictionary)
                ((IDictionary)current).Add(element.Attribute(xmlnsX + "Name").Value, value);
            else if (current is IList)
                ((IList)current).Add(value);
            else
                property.SetValue(target, value);
        }

        private static Type FindType(string name)
        {
            // The element's XML namespace is ignored, and only this assembly's System.Windows
            // types are searched by short name; Silverlight maps each xmlns to namespaces and
            // assemblies.
            return typeof(Application).Assembly.GetTypes().First(t => t.Name == name && t.Namespace != null && t.Namespace.StartsWith("System.Windows"));
        }

        // "Canvas.Top" is the static field Canvas.TopProperty.
        private static DependencyProperty FindProperty(string name)
        {
            string[] parts = name.Split('.');
            return (DependencyProperty)FindType(parts[0]).GetField(parts[1] + "Property").GetValue(null);
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(Brush))
            {
                // Only #AARRGGBB hex is read: "#FF000000" gives A 255, R 0, G 0, B 0; a six-digit
                // "#102030" gets alpha 0; and a name such as "Black" throws. Silverlight reads
                // #RRGGBB as opaque and accepts named colors.
                uint argb = Convert.ToUInt32(text.Substring(1), 16);
                return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(DependencyProperty)) return FindProperty(text.Trim('(', ')'));
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class StartupEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; set; }
    }

    public class DependencyProperty
    {
        internal readonly Type typeValue;

        public DependencyProperty(Type type) { typeValue = type; }
    }

    public class DependencyObject
    {
        internal Dictionary<string, object> dictNames;
        private readonly Dictionary<DependencyProperty, object> dictValues = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty property, object value) { dictValues[property] = value; }

        public object GetValue(DependencyProperty property)
        {
            object value;
            // An unset property gives null here, whereas Silverlight returns the property's
            // default value, such as 0.0 for a double.
            return dictValues.TryGetValue(property, out value) ? value : null;
        }
    }

    public class FrameworkElement : DependencyObject
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public event EventHandler<RoutedEventArgs> Loaded;

        // The name scope of the XAML that this element was loaded from.
        public object FindName(string name)
        {
            object found = null;
            if (dictNames != null) dictNames.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    public record struct Rect(double X, double Y, double Width, double Height);

    public record struct Duration(TimeSpan TimeSpan);
}
