using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NewtonCradle
{
    /// <summary>
    /// Picks a color from the hex text the user enters (#RRGGBB or #AARRGGBB).
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        public event EventHandler ColorPicked;

        public Color SelectedColor { get; private set; }

        public ColorPicker()
        {
            InitializeComponent();
        }

        private void Pick_Click(object sender, RoutedEventArgs e)
        {
            string hex = (HexColor.Text ?? "").Trim().TrimStart('#');
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }

            // A text that is no color picks nothing
            uint argb;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                return;
            }

            SelectedColor = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            if (ColorPicked != null)
            {
                ColorPicked(this, EventArgs.Empty);
            }
        }
    }
}
