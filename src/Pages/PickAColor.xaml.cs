/*
 * Color-picking page that returns its result through a static brush. Color_Picked stores the
 * picker's SelectedColor in Brush and navigates back, where another page can read it. The hex text
 * is saved to page State and restored only on a fresh page instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace NewtonCradle
{
    public partial class PickAColor : PhoneApplicationPage
    {
        /// <summary>
        /// Shared across the app and null until a color is first picked; each pick replaces it.
        /// </summary>
        public static SolidColorBrush Brush;

        // Constructor
        public PickAColor()
        {
            InitializeComponent();
            _isNewPageInstance = true;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                //Save most recent hex
                State["PickAColor.HexColor"] = Picker.HexColor.Text;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // If this is a new page we don't need to restore the state.
            if (_isNewPageInstance && State.Count > 0)
            {
                // Restore states
                Picker.HexColor.Text = (string)State["PickAColor.HexColor"];
            }

            _isNewPageInstance = false;
        }

        private bool _isNewPageInstance;

        private void Color_Picked(object sender, EventArgs e)
        {
            // The sender is assumed to be the ColorPicker raising this event.
            Brush = new SolidColorBrush((sender as ColorPicker).SelectedColor);
            NavigationService.GoBack();
        }
    }
}
