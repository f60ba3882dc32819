/*
 * Feeds a LoopingSelector a ring of whole numbers. GetNext and GetPrevious step one from the given
 * boxed int and wrap past either end. SelectedItem raises SelectionChanged only when the value
 * really changes.
 */
using System;
using System.Windows.Controls;
using Microsoft.Phone.Controls.Primitives;

namespace NewtonCradle
{
    /// <summary>
    /// The whole numbers from MinValue to MaxValue for a LoopingSelector, wrapping around at both ends.
    /// </summary>
    public class IntLoopingDataSource : ILoopingSelectorDataSource
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public object GetNext(object relativeTo)
        {
            // The cast needs a boxed int. With MinValue 1 and MaxValue 5, GetNext(5) gives 1 and
            // GetPrevious(1) gives 5.
            int next = (int)relativeTo + 1;
            return next > MaxValue ? MinValue : next;
        }

        public object GetPrevious(object relativeTo)
        {
            int previous = (int)relativeTo - 1;
            return previous < MinValue ? MaxValue : previous;
        }

        private object _selectedItem;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Equals compares boxed numbers by value, so setting the same int again raises
                // nothing.
                if (!Equals(_selectedItem, value))
                {
                    object oldItem = _selectedItem;
                    _selectedItem = value;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionChangedEventArgs(new object[] { oldItem }, new object[] { value }));
                    }
                }
            }
        }
    }
}
