// Stand-in for the phone's own parts of the Windows Phone 7.1 SDK and its toolkit: pages and the navigating
// frame (Microsoft.Phone.Controls, System.Windows.Navigation), the toolkit's ToggleSwitch and LoopingSelector,
// the application service and shell (Microsoft.Phone.Shell). Members marked "the phone's part" are what the phone
// itself does; the host (stubs/Phone) and the tests call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }
    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Uri;
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public NavigationService NavigationService { get; internal set; }
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void PressBack(CancelEventArgs e) { BackKeyPress?.Invoke(this, e); }
    }

    /// <summary>Shows one page at a time and keeps the back stack; pages are 800x480, the screen's size.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public bool CanGoBack { get { return _backStack.Count > 0; } }
        private PhoneApplicationPage Page { get { return (PhoneApplicationPage)Content; } }

        /// <summary>Opens /Path/Page.xaml as a new instance of the class named by that XAML's x:Class.</summary>
        public bool Navigate(Uri source)
        {
            Assembly app = Application.Current.GetType().Assembly;
            XAttribute cls = XamlLoader.Read(app, source.OriginalString.TrimStart('/')).Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(cls.Value));
            page.Uri = source;
            if (Page != null)
            {
                Page.NavigatedFrom(new NavigationEventArgs(source, NavigationMode.New));
                _backStack.Push(Page);
            }
            Show(page, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            PhoneApplicationPage page = _backStack.Pop();
            Page.NavigatedFrom(new NavigationEventArgs(page.Uri, NavigationMode.Back));
            Show(page, NavigationMode.Back);
        }

        private void Show(PhoneApplicationPage page, NavigationMode mode)
        {
            var e = new NavigationEventArgs(page.Uri, mode);
            page.NavigationService = new NavigationService(this);
            Content = page;
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
            page.Show(800, 480);
        }

        /// <summary>The phone's part: the Back key. The page may cancel it; else the frame goes back, or,
        /// on the first page, answers false: the app is left.</summary>
        public bool BackKey()
        {
            var e = new CancelEventArgs();
            Page.PressBack(e);
            if (e.Cancel)
                return true;
            if (!CanGoBack)
                return false;
            GoBack();
            return true;
        }

        internal void Deactivate()
        {
            Page.NavigatedFrom(new NavigationEventArgs(new Uri("app://external/"), NavigationMode.New));
        }

        /// <summary>Back from outside the app; an instance that was not preserved gets a new page with the old State.</summary>
        internal void Activate(bool preserved)
        {
            PhoneApplicationPage page = Page;
            if (!preserved)
            {
                var restored = (PhoneApplicationPage)Activator.CreateInstance(page.GetType());
                restored.Uri = page.Uri;
                restored.State = page.State;
                page = restored;
            }
            Show(page, NavigationMode.Back);
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    /// <summary>Raises Checked/Unchecked when IsChecked changes once its template is applied (the page is shown).</summary>
    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = new DependencyProperty("IsChecked", typeof(bool?), false);
        private bool _applied;
        public object Header { get; set; }
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public override void OnApplyTemplate()
        {
            if (!_applied && IsChecked == true)
                Checked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            _applied = true;
        }

        internal override void OnValueChanged(string name)
        {
            base.OnValueChanged(name);
            if (_applied && name == "IsChecked")
                (IsChecked == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Pivot : ItemsControl
    {
        public string Title { get; set; }
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        object GetNext(object relativeTo);
        object GetPrevious(object relativeTo);
        object SelectedItem { get; set; }
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    /// <summary>A new selection starts its scroll (StartAnimation); Balance() brings it to rest at once (EndAnimation).</summary>
    public class LoopingSelector : FrameworkElement
    {
        private ILoopingSelectorDataSource _dataSource;
        public Size ItemSize { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler StartAnimation;
        public event EventHandler EndAnimation;

        public ILoopingSelectorDataSource DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _dataSource.SelectionChanged += (sender, e) => StartAnimation?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Balance() { EndAnimation?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Microsoft.Phone.Shell
{
    using Microsoft.Phone.Controls;

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { public bool IsApplicationInstancePreserved { get; internal set; } }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>The app's lifetime events; State lives in memory.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        private static PhoneApplicationFrame Frame { get { return (PhoneApplicationFrame)Application.Current.RootVisual; } }

        /// <summary>The phone's part: started from the Start screen.</summary>
        public void Launch() { Launching?.Invoke(this, new LaunchingEventArgs()); }

        /// <summary>The phone's part: left for another app; the page is told first.</summary>
        public void Deactivate()
        {
            Frame.Deactivate();
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        /// <summary>The phone's part: back to the app, its instance kept (preserved) or not.</summary>
        public void Activate(bool preserved)
        {
            Activated?.Invoke(this, new ActivatedEventArgs { IsApplicationInstancePreserved = preserved });
            Frame.Activate(preserved);
        }

        /// <summary>The phone's part: the app is closed.</summary>
        public void Close() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = new DependencyProperty("IsVisible", typeof(bool), true);
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public event EventHandler Click;
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
    }

    public class NavigationFailedEventArgs : EventArgs { }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
    }
}
