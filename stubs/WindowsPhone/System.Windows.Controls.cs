// Stand-in for the Silverlight controls of the Windows Phone 7.1 SDK (System.Windows.Controls) that Newton's
// Cradle names in its code and XAML: they hold their values and children; none is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        /// <summary>
        /// Adding an element that already has a parent raises no error here, unlike Silverlight,
        /// which throws.
        /// </summary>
        public Panel() { Children = new ChildList(this); }
        public IList Children { get; }
        public Brush Background { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty("Left", typeof(double), 0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty("Top", typeof(double), 0.0);
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty ColumnProperty = new DependencyProperty("Column", typeof(int), 0);
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;
        public UIElement Child { get { return _child; } set { _child = Adopt(value); } }
        public Thickness Padding { get; set; }
        public Brush Background { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text starts null in this stub, where Silverlight's TextBlock and TextBox start with an
        /// empty string.
        /// </summary>
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : FrameworkElement
    {
        private object _content;
        public object Content { get { return _content; } set { _content = Adopt(value); } }
    }

    public class ContentPresenter : ContentControl { }

    public class UserControl : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
    }

    [ContentProperty("Items")]
    public class ItemsControl : FrameworkElement
    {
        public ItemsControl() { Items = new ChildList(this); }
        public IList Items { get; }
        public DataTemplate ItemTemplate { get; set; }
    }

    public class ListBoxItem : ContentControl { }

    public class ListBox : ItemsControl
    {
        private IEnumerable _itemsSource;
        public ItemContainerGenerator ItemContainerGenerator { get; } = new ItemContainerGenerator();

        /// <summary>Each item is wrapped as on the phone: ListBoxItem > Border > ContentControl > ContentPresenter > the template's root.</summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                // Items here holds the ListBoxItem containers, not the data items as in
                // Silverlight. The list is built once, so later changes to the source are not
                // seen. A null source throws, and ItemTemplate must be set first.
                _itemsSource = value;
                Items.Clear();
                ItemContainerGenerator.Containers.Clear();
                foreach (object item in value)
                {
                    var presenter = new ContentPresenter { Content = ItemTemplate.LoadContent() };
                    var container = new ListBoxItem { Content = new Border { Child = new ContentControl { Content = presenter } } };
                    presenter.DataContext = item;
                    ItemContainerGenerator.Containers.Add(container);
                    Items.Add(container);
                }
            }
        }
    }

    public class ItemContainerGenerator
    {
        internal readonly List<DependencyObject> Containers = new List<DependencyObject>();
        public int IndexFromContainer(DependencyObject container) { return Containers.IndexOf(container); }
    }
}
