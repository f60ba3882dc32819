/*
 * Info page whose pivot selection survives the app being deactivated. OnNavigatedFrom saves the
 * selected index in page State unless the page is being left backward, and OnNavigatedTo restores
 * it only on a fresh page instance. In the full version it also drops the first application-bar
 * button. The click handlers each open a platform task: a store page for this app or another
 * content identifier, a prefilled feedback email, a store search, or the review page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace NewtonCradle
{
    public partial class About : PhoneApplicationPage
    {
        /// <summary>
        /// True only between construction and the first OnNavigatedTo. This keeps the live pivot
        /// selection of a page still in memory instead of overwriting it with a stale saved one.
        /// </summary>
        private bool _isNewPageInstance;

        public About()
        {
            InitializeComponent();
            _isNewPageInstance = true;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State["About.SelectedIndex"] = AboutPivot.SelectedIndex;
            }
        }

        /// <summary>
        /// The restore casts the State entry directly, so any non-empty page State must hold the
        /// saved index under this key.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // If this is a new page we don't need to restore the state.
            if (_isNewPageInstance && State.Count > 0)
            {
                // Restore states
                AboutPivot.SelectedIndex = (int)State["About.SelectedIndex"];
            }

            // Remove the " Buy" button in the full version pf the app
            if (ApplicationBar.Buttons.Count == 4 && !App.IsTrialMode)
            {
                // Checking for exactly four buttons makes this run once per page instance, since
                // three remain after removal.
                ApplicationBar.Buttons.RemoveAt(0);
            }

            _isNewPageInstance = false;
        }

        private void btnBuy_Click(object sender, EventArgs e)
        {
            // Without a ContentIdentifier, the task opens this app's own store page.
            MarketplaceDetailTask task = new MarketplaceDetailTask();
            task.Show();
        }

        private void btnEmail_Click(object sender, EventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            // The recipient and subject are fixed, so the user only writes the message body.
            emailComposeTask.To = "feedback@cradle.example";
            emailComposeTask.Subject = "newton's cradle (v2.0): feedback";
            emailComposeTask.Show();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            var marketplaceSearchTask = new MarketplaceSearchTask();
            marketplaceSearchTask.SearchTerms = "zenvidor";
            marketplaceSearchTask.Show();
        }

        private void btnRate_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void DiceBag_Click(object sender, RoutedEventArgs e)
        {
            // This and the following handlers differ only in the content identifier passed to the
            // detail task.
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<DICE_BAG_CONTENT_ID>" };
            marketPlaceTask.Show();
        }

        private void Counter_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<COUNTER_CONTENT_ID>" };
            marketPlaceTask.Show();
        }

        private void BallPuzzle_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<BALL_PUZZLE_CONTENT_ID>" };
            marketPlaceTask.Show();
        }

        private void Snake_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<SNAKE_CONTENT_ID>" };
            marketPlaceTask.Show();
        }

        private void ChessClock_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<CHESS_CLOCK_CONTENT_ID>" };
            marketPlaceTask.Show();
        }

        private void KanjiTiles_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<KANJI_TILES_CONTENT_ID>" };
            marketPlaceTask.Show();
        }

        private void Soroban_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceTask = new MarketplaceDetailTask { ContentIdentifier = "<SOROBAN_CONTENT_ID>" };
            marketPlaceTask.Show();
        }
    }
}
