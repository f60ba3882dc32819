/*
 * Drives the About page from the game page: Open starts the game with a chosen licence, clicks its
 * about button and returns the page the frame now shows. The tests check that Back returns to the
 * same game page, that the app bar's buttons depend on the licence, what each link shows, and that
 * the pivot's selected item lasts through leaving the app and coming back with an unpreserved
 * instance.
 */
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using NewtonCradle;

/// <summary>The About page: its app bar, its links to the store and mail, and its pivot's state.</summary>
public class AboutTests
{
    private static About Open(bool trial = true)
    {
        GamePage page = Device.Start(trial: trial);
        // The cast below fails if this click did not navigate to an About page.
        Device.Click(Device.Named<Button>(page, "btnAbout"));
        return (About)Device.Frame.Content;
    }

    [Fact]
    public void TheAboutButtonOpensThePageAndBackReturnsToTheGame()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Device.Click(Device.Named<Button>(page, "btnAbout"));
            Assert.IsType<About>(Device.Frame.Content);
            // Back answers true because the game page sits on the back stack under About.
            // Assert.Same then checks that the very same game page instance comes back, not a new
            // one.
            Assert.True(Device.Frame.BackKey());
            Assert.Same(page, Device.Frame.Content);
        });
    }

    [Fact]
    public void TheTrialHasABuyButtonForTheAppsStorePageAndTheFullVersionNot()
    {
        Device.Run(() =>
        {
            About about = Open();
            Assert.Equal(4, about.ApplicationBar.Buttons.Count);
            Assert.Equal("Marketplace details: this app\n", Device.Shown(() => Device.Click(about.ApplicationBar.Buttons[0])));

            // The full version drops the buy button, so the count falls from four to three and
            // e-mail moves up to the first button.
            about = Open(trial: false);
            Assert.Equal(3, about.ApplicationBar.Buttons.Count);
            Assert.Equal("e-mail", ((ApplicationBarIconButton)about.ApplicationBar.Buttons[0]).Text);
        });
    }

    [Fact]
    public void TheLinksOpenMailSearchReviewAndEachAppsStorePage()
    {
        Device.Run(() =>
        {
            About about = Open();
            var buttons = about.ApplicationBar.Buttons;
            Assert.Equal("E-mail to feedback@cradle.example: newton's cradle (v2.0): feedback\n", Device.Shown(() => Device.Click(buttons[1])));
            Assert.Equal("Marketplace search: zenvidor\n", Device.Shown(() => Device.Click(buttons[2])));
            Assert.Equal("Marketplace review: this app\n", Device.Shown(() => Device.Click(buttons[3])));

            // The second pivot item holds a panel of app links. Each click adds one store line, in
            // the order of the panel's children.
            var apps = (StackPanel)((PivotItem)Device.Named<Pivot>(about, "AboutPivot").Items[1]).Content;
            string shown = Device.Shown(() => { foreach (object app in apps.Children) Device.Click(app); });
            Assert.Equal(string.Concat(new[] { "DICE_BAG", "COUNTER", "BALL_PUZZLE", "SNAKE", "CHESS_CLOCK", "KANJI_TILES", "SOROBAN" }
                .Select(app => "Marketplace details: <" + app + "_CONTENT_ID>\n")), shown);
        });
    }

    [Fact]
    public void ThePivotsItemSurvivesThePageBeingLeftAndRestored()
    {
        Device.Run(() =>
        {
            Device.Named<Pivot>(Open(), "AboutPivot").SelectedIndex = 1;
            PhoneApplicationService.Current.Deactivate();
            // With the instance not preserved, the frame builds a new About page that keeps the
            // old page's State. The selected index can only come back through that State.
            PhoneApplicationService.Current.Activate(false);
            Assert.Equal(1, Device.Named<Pivot>((About)Device.Frame.Content, "AboutPivot").SelectedIndex);
        });
    }
}
