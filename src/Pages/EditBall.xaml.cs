using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace NewtonCradle
{
    public partial class EditBall : PhoneApplicationPage
    {
        /// <summary>
        /// The index in App.Balls of the ball this page edits
        /// </summary>
        public static int BallIndex;

        public EditBall()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            Ball ball = App.Balls[BallIndex];

            // Coming back from PickAColor with a color
            if (PickAColor.Brush != null)
            {
                ball.SetBackground(PickAColor.Brush);
                PickAColor.Brush = null;
            }

            txtTitle.Text = "ball " + (BallIndex + 1);
            txtTitle.Foreground = ball.BallBackground;
            txtMass.Text = ball.Mass.ToString();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only a positive whole number of grams changes the mass
            int mass;
            if (int.TryParse(txtMass.Text, out mass) && mass > 0)
            {
                App.Balls[BallIndex].Mass = mass;
            }
        }

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/PickAColor.xaml", UriKind.Relative));
        }
    }
}
