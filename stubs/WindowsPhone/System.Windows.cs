// Stand-in for the Silverlight core of the Windows Phone 7.1 SDK (System.Windows and its namespaces): the
// application, dependency objects, the element tree with DataContext bindings, and the media, animation, input,
// navigation and data types that Newton's Cradle uses. Nothing is drawn and no input is read: the phone's
// renderer and input system are not rebuilt.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            // The phone theme's resources that the app names (dark theme, blue accent).
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2));
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["PhoneBackgroundColor"] = Color.FromArgb(255, 0, 0, 0);
            Resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1F, 0x1F, 0x1F));
            Resources["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            Resources["PhoneFontSizeNormal"] = 20.0;
            Resources["PhoneFontSizeExtraLarge"] = 42.667;
            Resources["PhoneTextSubtleStyle"] = new Style();
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string uri = resourceLocator.OriginalString;
            XamlLoader.Load(component, uri.Substring(uri.IndexOf(";component/") + 11));
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class DependencyProperty
    {
        internal readonly string Name;
        internal readonly Type PropertyType;
        internal readonly object DefaultValue;

        internal DependencyProperty(string name, Type propertyType, object defaultValue)
        {
            Name = name;
            PropertyType = propertyType;
            DefaultValue = defaultValue;
        }
    }

    public class PropertyPath
    {
        internal readonly DependencyProperty Property;
        public PropertyPath(object parameter) { Property = (DependencyProperty)parameter; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Any value is stored without the type check Silverlight makes, which throws
            // ArgumentException on a wrong type.
            bool changed = !Equals(GetValue(dp), value);
            _values[dp] = value;
            if (changed)
                OnValueChanged(dp.Name);
        }

        internal virtual void OnValueChanged(string name) { }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = new DependencyProperty("Opacity", typeof(double), 1.0);
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        /// <summary>
        /// IsHitTestVisible starts false here, while Silverlight's default is true.
        /// </summary>
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; }
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
    }

    /// <summary>An element of the tree: its parent and children, name scope, DataContext and bindings.</summary>
    public class FrameworkElement : UIElement
    {
        internal readonly List<FrameworkElement> Kids = new List<FrameworkElement>();
        internal readonly List<XamlBinding> Bindings = new List<XamlBinding>();
        internal Dictionary<string, object> Names;
        private object _dataContext;
        private INotifyPropertyChanged _source;
        private bool _pushing;

        /// <summary>
        /// Width and Height start at 0 here, not NaN as in Silverlight. HorizontalAlignment and
        /// VerticalAlignment start at Left and Top rather than Stretch.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Style Style { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public DependencyObject Parent { get; private set; }
        public event EventHandler LayoutUpdated;

        public object DataContext
        {
            // A DataContext set to null falls back to the parent's here, while in Silverlight a
            // local null value is kept.
            get { return _dataContext ?? (Parent as FrameworkElement)?.DataContext; }
            set { _dataContext = value; Refresh(); }
        }

        public object FindName(string name)
        {
            object element;
            return Names != null && Names.TryGetValue(name, out element) ? element : null;
        }

        public virtual void OnApplyTemplate() { }

        internal T Adopt<T>(T child)
        {
            var element = child as FrameworkElement;
            if (element != null && element.Parent != this)
            {
                element.Parent = this;
                Kids.Add(element);
                element.Refresh();
            }
            return child;
        }

        /// <summary>Re-reads the bindings of this element and of those below it from their DataContext.</summary>
        internal void Refresh()
        {
            Push();
            foreach (FrameworkElement kid in Kids)
                kid.Refresh();
        }

        internal void Push()
        {
            if (Bindings.Count == 0)
                return;
            object source = DataContext;
            var notifier = source as INotifyPropertyChanged;
            if (_source != notifier)
            {
                if (_source != null)
                    _source.PropertyChanged -= Source_PropertyChanged;
                _source = notifier;
                if (_source != null)
                    _source.PropertyChanged += Source_PropertyChanged;
            }
            _pushing = true;
            foreach (XamlBinding binding in Bindings)
                binding.Target.SetValue(this, binding.Path == null || source == null ? source : source.GetType().GetProperty(binding.Path).GetValue(source));
            _pushing = false;
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e) { Push(); }

        /// <summary>
        /// Write-back happens only for properties set through SetValue. A two-way binding on a
        /// plain property such as TextBox.Text never updates its source here, whereas Silverlight's
        /// TextBox writes back when it loses focus.
        /// </summary>
        internal override void OnValueChanged(string name)
        {
            object source = DataContext;
            if (_pushing || source == null)
                return;
            foreach (XamlBinding binding in Bindings)
                if (binding.TwoWay && binding.Target.Name == name)
                    source.GetType().GetProperty(binding.Path).SetValue(source, binding.Target.GetValue(this));
        }

        /// <summary>The page is shown: templates are applied below it and its layout is updated.</summary>
        internal void Show(double width, double height)
        {
            // Only the element shown gets an actual size; elements below keep 0, while
            // Silverlight's layout sizes each of them.
            ActualWidth = width;
            ActualHeight = height;
            ApplyTemplates();
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyTemplates()
        {
            OnApplyTemplate();
            foreach (FrameworkElement kid in Kids)
                kid.ApplyTemplates();
        }
    }

    /// <summary>A {Binding Path, Mode=TwoWay} of an element's property to its DataContext.</summary>
    internal class XamlBinding
    {
        internal PropertyInfo Target;
        internal string Path;
        internal bool TwoWay;
    }

    /// <summary>A list whose elements become children of its owner.</summary>
    internal class ChildList : Collection<object>
    {
        private readonly FrameworkElement _owner;
        internal ChildList(FrameworkElement owner) { _owner = owner; }
        protected override void InsertItem(int index, object item) { base.InsertItem(index, _owner.Adopt(item)); }
    }

    public class DataTemplate
    {
        internal System.Xml.Linq.XElement Xaml;
        internal object Root;
        public DependencyObject LoadContent() { return (DependencyObject)XamlLoader.Create(Xaml, Root, new Dictionary<string, object>()); }
    }

    public class Style { }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
    }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// This returns the Parent that Adopt set, and anything that is not a FrameworkElement
        /// throws InvalidCastException; Silverlight walks the visual tree instead.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject reference) { return ((FrameworkElement)reference).Parent; }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public class ExponentialEase
    {
        public EasingMode EasingMode { get; set; }
        public double Exponent { get; set; }
    }

    public class Timeline
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;
        public TimeSpan Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
        public ExponentialEase EasingFunction { get; set; }
    }

    /// <summary>Begin() sets each animation's To at once: nothing is drawn in between.</summary>
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { timeline.TargetProperty = path; }

        public void Begin()
        {
            // Every child must be a DoubleAnimation or the cast throws. To is stored as a plain
            // local value that later SetValue calls replace, whereas a Silverlight animation holds
            // its value above local values until stopped.
            foreach (DoubleAnimation animation in Children)
                if (animation.To.HasValue)
                    (animation.Target ?? Target).SetValue(animation.TargetProperty.Property, animation.To.Value);
        }
    }
}

namespace System.Windows.Input
{
    public class ManipulationDelta
    {
        public Point Translation { get; set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}
