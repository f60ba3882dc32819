// Stand-in for the phone's XAML parser, behind Application.LoadComponent and DataTemplate.LoadContent: it builds an
// embedded .xaml on its x:Class instance. Elements come from their xmlns (the default one maps to
// System.Windows.Controls and System.Windows, clr-namespace: to that namespace in any loaded assembly); attributes
// are set by simple conversion, attached ones through their owner's DependencyProperty; events are bound to the
// root's methods; {StaticResource} comes from the app's resources and {Binding} goes through DataContext.
// Only what this app's XAML uses.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Load reads the embedded XAML and fills the existing component. Fill sets each attribute
    /// through Set, then builds each child with Create, which calls Fill again, and Add puts the
    /// child into a property element's target or the type's content property. One name table, given
    /// to the root FrameworkElement, collects each x:Name outside templates. A DataTemplate keeps
    /// its single child unbuilt, along with the root.
    /// </summary>
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows.Controls", "System.Windows" };

        /// <summary>The XAML embedded in the app under its path, e.g. Pages/About.xaml.</summary>
        internal static XElement Read(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream(path))
                return XElement.Load(stream);
        }

        internal static void Load(object component, string path)
        {
            var names = new Dictionary<string, object>();
            var element = component as FrameworkElement;
            if (element != null)
                element.Names = names;
            Fill(component, Read(component.GetType().Assembly, path), component, names);
        }

        internal static object Create(XElement xml, object root, Dictionary<string, object> names)
        {
            object obj = Activator.CreateInstance(TypeOf(xml.Name));
            Fill(obj, xml, root, names);
            return obj;
        }

        private static Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            var namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            foreach (string candidate in namespaces)
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                        return type;
                }
            throw new InvalidOperationException("No XAML type " + name);
        }

        private static void Fill(object obj, XElement xml, object root, Dictionary<string, object> names)
        {
            var template = obj as DataTemplate;
            if (template != null)
            {
                template.Xaml = xml.Elements().Single();
                template.Root = root;
                return;
            }
            foreach (XAttribute attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name.Namespace == X)
                {
                    if (attribute.Name.LocalName == "Name")
                        names[attribute.Value] = obj;
                }
                else
                {
                    Set(obj, attribute, root);
                }
            }
            foreach (XElement child in xml.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    PropertyInfo property = obj.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                    foreach (XElement item in child.Elements())
                        Add(obj, property, item, Create(item, root, names));
                }
                else
                {
                    string content = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true).Name;
                    Add(obj, obj.GetType().GetProperty(content), child, Create(child, root, names));
                }
            }
        }

        /// <summary>Sets a property to an element, or adds it to the property's list or dictionary (by x:Key).</summary>
        private static void Add(object obj, PropertyInfo property, XElement xml, object value)
        {
            if (property.CanWrite)
                property.SetValue(obj, value);
            else if (property.GetValue(obj) is IDictionary)
                ((IDictionary)property.GetValue(obj)).Add((string)xml.Attribute(X + "Key"), value);
            else
                ((IList)property.GetValue(obj)).Add(value);
        }

        private static void Set(object obj, XAttribute attribute, object root)
        {
            string name = attribute.Name.LocalName, text = attribute.Value;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // An attached property: Canvas.Left, Grid.Column, shell:SystemTray.IsVisible
                Type owner = TypeOf(attribute.Name.Namespace + name.Substring(0, dot));
                var dp = (DependencyProperty)owner.GetField(name.Substring(dot + 1) + "Property").GetValue(null);
                ((DependencyObject)obj).SetValue(dp, Value(text, dp.PropertyType));
                return;
            }
            EventInfo evt = obj.GetType().GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            PropertyInfo property = obj.GetType().GetProperty(name);
            if (text.StartsWith("{Binding"))
            {
                var binding = new XamlBinding { Target = property };
                // Apart from Mode=TwoWay, each part becomes the path, with any Path= prefix
                // dropped; Silverlight instead reads other settings such as Converter or
                // ElementName.
                foreach (string part in text.Substring(8).TrimEnd('}').Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    if (part == "Mode=TwoWay")
                        binding.TwoWay = true;
                    else
                        binding.Path = part.StartsWith("Path=") ? part.Substring(5) : part;
                }
                var element = (FrameworkElement)obj;
                element.Bindings.Add(binding);
                element.Push();
                return;
            }
            property.SetValue(obj, Value(text, property.PropertyType));
        }

        private static object Value(string text, Type type)
        {
            if (text.StartsWith("{StaticResource "))
                return Application.Current.Resources[text.Substring(16).TrimEnd('}').Trim()];
            type = Nullable.GetUnderlyingType(type) ?? type;
            double[] numbers = type == typeof(Thickness) || type == typeof(Size)
                ? text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray() : null;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            // Only a Colors property name is accepted here; Silverlight also reads #RRGGBB and
            // #AARRGGBB strings as brushes.
            if (type == typeof(Brush))
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(text).GetValue(null));
            if (type == typeof(Thickness))
                return numbers.Length == 1 ? new Thickness(numbers[0], numbers[0], numbers[0], numbers[0])
                    : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1], numbers[0], numbers[1])
                    : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            if (type == typeof(Size))
                return new Size(numbers[0], numbers[1]);
            // Only Auto, a bare * and a plain number are handled, so a weighted star such as 2*
            // fails in double.Parse, where Silverlight gives a Star length of 2.
            if (type == typeof(GridLength))
                return text == "Auto" ? new GridLength(1, GridUnitType.Auto)
                    : text == "*" ? new GridLength(1, GridUnitType.Star)
                    : new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            if (type == typeof(FontFamily))
                return new FontFamily(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
