/*
 * Opens a ball's edit page from the game panel's list and edits the ball's mass and colour. Each
 * test checks that the change reaches App.Balls and the matching Sphere once Back returns to the
 * game. OpenBall, OpenPicker and Pick click a control and then read Device.Frame.Content at once,
 * so they rely on navigation being complete when the click returns. Invalid input and a picker
 * page that is deactivated and restored are covered too.
 */
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using NewtonCradle;

/// <summary>Editing a ball's mass and color from the game's ball list.</summary>
public class EditBallTests
{
    /// <summary>Taps a ball's button in the panel's list: ListBoxItem > Border > ContentControl > ContentPresenter > Button.</summary>
    private static EditBall OpenBall(GamePage page, int index)
    {
        var item = (ListBoxItem)Device.Named<ListBox>(page, "lbBalls").Items[index];
        var presenter = (ContentPresenter)((ContentControl)((Border)item.Content).Child).Content;
        Device.Click(presenter.Content);
        // Cast at once: a click that did not navigate fails here with an InvalidCastException.
        return (EditBall)Device.Frame.Content;
    }

    private static PickAColor OpenPicker(EditBall edit)
    {
        Device.Click(Device.Named<Button>(edit, "btnColor"));
        return (PickAColor)Device.Frame.Content;
    }

    private static TextBox Hex(PickAColor picker)
    {
        return Device.Named<TextBox>(Device.Named<ColorPicker>(picker, "Picker"), "HexColor");
    }

    private static void Pick(PickAColor picker, string hex)
    {
        // The text is set before the click. The tests show that a valid hex then returns to
        // EditBall, while an invalid one leaves the picker showing.
        Hex(picker).Text = hex;
        Device.Click(((StackPanel)Device.Named<ColorPicker>(picker, "Picker").Content).Children[2]);
    }

    [Fact]
    public void TappingTheThirdBallsButtonEditsTheThirdBall()
    {
        Device.Run(() =>
        {
            EditBall edit = OpenBall(Device.Start(), 2);
            // The index is zero-based but the title counts from one, so index 2 is "ball 3".
            Assert.Equal(2, EditBall.BallIndex);
            Assert.Equal("ball 3", Device.Named<TextBlock>(edit, "txtTitle").Text);
        });
    }

    [Fact]
    public void ANewMassIsTheSpheresMassBackInTheGame()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            EditBall edit = OpenBall(page, 2);
            Device.Named<TextBox>(edit, "txtMass").Text = "3";
            // True means the app handled Back by returning to the game rather than leaving.
            Assert.True(Device.Frame.BackKey());

            Assert.Same(page, Device.Frame.Content);
            Assert.Equal(3, App.Balls[2].Mass);
            // The mass reaches the sphere as a float field.
            Assert.Equal(3f, Device.Private(Device.Sphere(page, 2), "_mass"));
            // Draws one frame with masses shown; this passes as long as drawing the new mass does
            // not throw.
            App.Options.ShowMass = true;
            Device.Frames(1);
        });
    }

    [Fact]
    public void APickedColorColorsTheBallAndItsSphere()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Pick(OpenPicker(OpenBall(page, 2)), "#FF3300");
            Assert.IsType<EditBall>(Device.Frame.Content);
            Device.Frame.BackKey();

            // A six-digit hex is stored with an FF alpha put in front.
            Assert.Equal("#FFFF3300", App.Balls[2].BackgroundColor);
            // 0x33 is 51, so #FF3300 reaches the sphere as (255, 51, 0).
            Assert.Equal(new Microsoft.Xna.Framework.Color(255, 51, 0), Device.Private(Device.Sphere(page, 2), "_color"));
            Assert.Equal(System.Windows.Media.Colors.White, ((System.Windows.Media.SolidColorBrush)App.Balls[2].BallForeground).Color);

            // A colour set again replaces the picked one.
            App.Balls[2].BackgroundColor = "#FF00FF00";
            // The sphere follows BackgroundColor even when it is set directly on the ball rather
            // than through the picker.
            Assert.Equal(new Microsoft.Xna.Framework.Color(0, 255, 0), Device.Private(Device.Sphere(page, 2), "_color"));
        });
    }

    [Fact]
    public void AWrongMassOrHexChangesNothing()
    {
        Device.Run(() =>
        {
            EditBall edit = OpenBall(Device.Start(), 1);
            // Each bad mass is paired with one hex that has non-hex digits and one that is too
            // short. The same EditBall page serves every pass, because Back from the picker
            // returns to it.
            foreach (string mass in new[] { "-2", "0", "heavy" })
            {
                Device.Named<TextBox>(edit, "txtMass").Text = mass;
                PickAColor picker = OpenPicker(edit);
                Pick(picker, "#GG3300");
                Pick(picker, "#FF33");
                Assert.Same(picker, Device.Frame.Content);
                Device.Frame.BackKey();
                Assert.Equal(1, App.Balls[1].Mass);
                Assert.Null(App.Balls[1].BackgroundColor);
            }
        });
    }

    [Fact]
    public void ThePickersHexTextSurvivesThePageBeingLeftAndRestored()
    {
        Device.Run(() =>
        {
            PickAColor picker = OpenPicker(OpenBall(Device.Start(), 0));
            Hex(picker).Text = "#123456";
            // Activate(false) gives the frame a new PickAColor, and the assertions show it takes
            // back the hex text typed before deactivation.
            PhoneApplicationService.Current.Deactivate();
            PhoneApplicationService.Current.Activate(false);

            var restored = (PickAColor)Device.Frame.Content;
            Assert.NotSame(picker, restored);
            Assert.Equal("#123456", Hex(restored).Text);
        });
    }
}
