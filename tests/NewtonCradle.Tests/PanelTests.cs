/*
 * Tests the slide-out panel. Drag imitates a horizontal swipe on the MoreDots grid by raising its
 * ManipulationDelta and ManipulationCompleted handlers, and Left reads where the panel sits on its
 * Canvas. The tests check how the panel opens and closes, and what the pause, play and reset
 * buttons do to the balls. They also cover the ball-count selector, the switches bound to
 * App.Options, the accelerometer and pinch zoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NewtonCradle;

/// <summary>The slide-out panel of the game page, driven as the phone's input would drive it.</summary>
public class PanelTests
{
    private static double Left(GamePage page)
    {
        // The panel's Canvas.Left, which these tests show is 740 when closed and 50 when open.
        return (double)Device.Named<UIElement>(page, "UIPanel").GetValue(Canvas.LeftProperty);
    }

    private static void Drag(GamePage page, double x)
    {
        var dots = Device.Named<Grid>(page, "MoreDots");
        var translation = new ManipulationDelta { Translation = new System.Windows.Point(x, 0) };
        // The delta and the completion carry the same translation, as one uninterrupted swipe
        // would.
        Device.Raise(dots, "ManipulationDelta", new ManipulationDeltaEventArgs { OriginalSource = dots, DeltaManipulation = translation });
        Device.Raise(dots, "ManipulationCompleted", new ManipulationCompletedEventArgs { OriginalSource = dots, TotalManipulation = translation });
    }

    [Fact]
    public void DraggingTheDotsOpensThePanelAndATapClosesIt()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            // A swipe of 10 is too small to open the panel, so it stays at 740.
            Drag(page, -10);
            Assert.Equal(740, Left(page));

            Drag(page, -300);
            Assert.Equal(50, Left(page));
            Assert.Equal(1, Device.Named<UIElement>(page, "UIPanel").Opacity);
            Assert.True(App.Options.IsPaused);

            // A zero translation, which is what a tap gives, closes the open panel.
            Drag(page, 0);
            Assert.Equal(740, Left(page));
        });
    }

    [Fact]
    public void BackClosesAnOpenPanelAndTheAppStays()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            // -690 is the full distance from 740 to 50, while -300 in the previous test reaches
            // the same 50, so the panel snaps open.
            Drag(page, -690);
            // True: Back closed the panel instead of leaving the app.
            Assert.True(Device.Frame.BackKey());
            Assert.Equal(740, Left(page));
            Assert.Same(page, Device.Frame.Content);
        });
    }

    [Fact]
    public void PauseStopsTheSwingAndPlayResumesItWithGravityDown()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Device.Click(Device.Named<Button>(page, "btnPause"));
            // A velocity and a sideways gravity are set while paused, and five frames must move
            // nothing.
            App.Balls[0].Velocity = new Vector2(-300, 0);
            Cradle.Gravity = Vector2.UnitX;
            Device.Frames(5);
            Assert.Equal(new Vector2(272, 432), App.Balls[0].Position);

            Device.Click(Device.Named<Button>(page, "btnPlay"));
            Assert.False(App.Options.IsPaused);
            // Play puts gravity back to straight down, undoing the sideways value set while
            // paused.
            Assert.Equal(Vector2.UnitY, Cradle.Gravity);
            Device.Frames(5);
            // Five frames are 0.125 s; at -300 the ball moves left from 272 and must end below
            // 265.
            Assert.True(App.Balls[0].Position.X < 265);
        });
    }

    [Fact]
    public void ResetBringsEveryBallToRestUnderItsTether()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Device.Touch(1, TouchLocationState.Pressed, 272, 432);
            Device.Frames(1);
            // The release comes at a point other than the press, with no Moved between them; reset
            // must bring every ball back from whatever state that leaves.
            Device.Touch(1, TouchLocationState.Released, 100, 300);
            Device.Frames(30);
            Device.Click(Device.Named<Button>(page, "btnReset"));
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(new Vector2(272 + 64 * i, 432), App.Balls[i].Position);
                Assert.Equal(Vector2.Zero, App.Balls[i].Velocity);
            }
        });
    }

    [Fact]
    public void ChoosingABallCountRebuildsTheRowAndZoomsOutForSixOrSeven()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start(trial: false);
            // In the full version the selector offers counts up to 7.
            ILoopingSelectorDataSource count = Device.Named<LoopingSelector>(page, "selBallCount").DataSource;
            Assert.Equal(5, count.SelectedItem);
            Assert.Equal(7, count.GetNext(6));
            count.SelectedItem = 6;
            Assert.Equal(6, App.Options.BallCount);
            Assert.Equal(6, ((System.Collections.IList)Device.Private(page, "Spheres")).Count);
            // The row is centred on x 400 with 64 between balls. Six balls start at 240, so the
            // sixth is at 240 + 5 × 64 = 560, while five balls start at 272.
            Assert.Equal(new Vector2(560, 432), App.Balls[5].Position);
            // Six balls zoom out to 0.9 and seven to 0.8.
            Assert.Equal(0.9f, Device.Private(page, "_scale"));
            count.SelectedItem = 7;
            Assert.Equal(0.8f, Device.Private(page, "_scale"));
            Device.Frames(1);
            // One frame later the zoom is no longer animating.
            Assert.False((bool)Device.Private(page, "_animating"));

            // In the trial the selector goes up to 4 and round again.
            page = Device.Start();
            // A new Start with the trial default rebuilds the page, so the selector's data source
            // is read again.
            count = Device.Named<LoopingSelector>(page, "selBallCount").DataSource;
            Assert.Equal(1, count.GetNext(4));
            Assert.Equal(4, count.GetPrevious(1));
        });
    }

    [Fact]
    public void TheSwitchesAreBoundBothWaysToTheOptionsAndDrawn()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Device.Named<ToggleSwitch>(page, "tglPlaySounds").IsChecked = false;
            Device.Named<ToggleSwitch>(page, "tglShowMass").IsChecked = true;
            Device.Named<ToggleSwitch>(page, "tglShowVectors").IsChecked = true;
            // Setting a switch writes straight to App.Options.
            Assert.False(App.Options.PlaySounds);
            Assert.True(App.Options.ShowMass);
            Assert.True(App.Options.ShowVectors);
            App.Balls[0].Velocity = new Vector2(-300, 0);
            // Three frames draw a moving ball with mass and vectors on; this passes as long as
            // drawing does not throw.
            Device.Frames(3);

            App.Options.ShowMass = false;
            // The binding works the other way too: changing the option updates the switch.
            Assert.False(Device.Named<ToggleSwitch>(page, "tglShowMass").IsChecked);
        });
    }

    [Fact]
    public void TheSensorTurnsGravityWhileItIsOn()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            var sensor = Device.Named<ToggleSwitch>(page, "tglSensor");
            sensor.IsChecked = true;
            Assert.True(App.Options.UseSensor);
            // This reading gives gravity (0.5, 0.866), and Start's default (-1, 0, 0) gives (0,
            // 1); both fit gravity = (-reading.Y, -reading.X).
            Accelerometer.Reading = new Vector3(-0.866f, -0.5f, 0);
            Device.Frames(20);
            Assert.Equal(0.5f, Cradle.Gravity.X, 3);
            Assert.Equal(0.866f, Cradle.Gravity.Y, 3);
            // Gravity leaning right swings the row right, so ball 4 ends more than 20 right of its
            // rest at 528.
            Assert.True(App.Balls[4].Position.X > 528 + 20, "the balls hang toward gravity");

            sensor.IsChecked = false;
            Device.Frames(1);
            // With the sensor off, gravity is straight down again within one frame.
            Assert.Equal(Vector2.UnitY, Cradle.Gravity);
        });
    }

    [Fact]
    public void APinchZoomsBetweenEightTenthsAndOne()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            // Two fingers pinched together, then spread apart
            foreach (float[] pinch in new[] { new float[] { 200, 600, 300, 500, 0.8f }, new float[] { 300, 500, 100, 700, 1f } })
            {
                // Each array holds the two fingers' start x, their end x and the expected scale,
                // with y always x / 2. The first pinch, 200 and 600 closing to 300 and 500, halves
                // the distance between the fingers, yet the scale stops at 0.8. The spread, 300
                // and 500 to 100 and 700, triples it, and the scale stops at 1.
                Device.Touch(1, TouchLocationState.Pressed, pinch[0], pinch[0] / 2);
                Device.Touch(2, TouchLocationState.Pressed, pinch[1], pinch[1] / 2);
                Device.Frames(1);
                Device.Touch(1, TouchLocationState.Moved, pinch[2], pinch[2] / 2);
                Device.Touch(2, TouchLocationState.Moved, pinch[3], pinch[3] / 2);
                Device.Frames(1);
                Device.Touch(1, TouchLocationState.Released, pinch[2], pinch[2] / 2);
                Device.Touch(2, TouchLocationState.Released, pinch[3], pinch[3] / 2);
                Device.Frames(1);
                Assert.Equal(pinch[4], Device.Private(page, "_scale"));
            }
        });
    }
}
