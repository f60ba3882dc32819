/*
 * Plays the game through Device: it starts the app, drags balls with touches, lets 25 ms frames
 * run the swing, and checks ball positions, the collision sound and how many touches the trial
 * accepts. Each test begins with Device.Start, so every position follows from the default row of
 * five balls on ropes of 200.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using NewtonCradle;

/// <summary>The start, dragging and swinging the balls, the clack, trial touches and leaving the app.</summary>
public class GameTests
{
    [Fact]
    public void StartShowsFiveAccentBallsHangingInARowWithTheTrialBannerAndAdSlot()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Device.Frames(2);

            var accent = ((SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"]).Color;
            for (int i = 0; i < 5; i++)
            {
                Sphere sphere = Device.Sphere(page, i);
                // Balls sit 64 apart starting at x 272, so the fifth is at 528; each tether is 200
                // above its ball.
                Assert.Equal(new Vector2(272 + 64 * i, 432), sphere.Position);
                Assert.Equal(sphere.Position - new Vector2(0, 200), sphere.TetherPosition);
                // The sphere takes only the accent's RGB, so the comparison leaves out the alpha.
                Assert.Equal(new Microsoft.Xna.Framework.Color(accent.R, accent.G, accent.B), Device.Private(sphere, "_color"));
            }
            Assert.Equal(5, ((System.Collections.IList)Device.Private(page, "Spheres")).Count);
            // Device.Start defaults to the trial, which shows both the banner and the ad slot.
            Assert.Equal(Visibility.Visible, Device.Named<UIElement>(page, "TrialBanner").Visibility);
            Assert.Equal(Visibility.Visible, Device.Named<UIElement>(page, "AdBlock").Visibility);
        });
    }

    [Fact]
    public void ADraggedBallIsHeldAtItsRopesReachAndItsSwingPassesThroughTheRow()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            Device.Touch(1, TouchLocationState.Pressed, 272, 432);
            Device.Frames(1);
            Device.Touch(1, TouchLocationState.Moved, 0, 232);
            Device.Frames(3);
            // The finger at (0, 232) is level with the tether at (272, 232) and 272 away from it,
            // so the ball stops at the rope's 200 and sits at x 72.
            Assert.Equal(new Vector2(72, 232), App.Balls[0].Position);

            Device.Touch(1, TouchLocationState.Released, 0, 232);
            // 36 frames of 25 ms make 0.9 s, enough here for the swing to pass through the row to
            // the far ball.
            Device.Frames(36);
            // 528 + 40 places the far ball well past its resting x.
            Assert.True(App.Balls[4].Position.X > 528 + 40, "the far ball swings out");
            Assert.InRange(App.Balls[0].Position.X, 271, 273);
            Assert.True(App.Balls[0].Velocity.Length() < 50, "the first ball comes to rest");
        });
    }

    [Fact]
    public void ACollisionClacksAtAVolumeFromItsSpeedOnlyWithSoundsOn()
    {
        // Each pass is a separate Run with its own Start, so the sound setting of one pass does
        // not carry into the next.
        foreach (bool sounds in new[] { true, false })
            Device.Run(() =>
            {
                Device.Start();
                App.Options.PlaySounds = sounds;
                Device.Touch(1, TouchLocationState.Pressed, 272, 432);
                Device.Frames(1);
                // (172, 259) is 100 left of and 27 below the first tether, well within the rope.
                Device.Touch(1, TouchLocationState.Moved, 172, 259);
                Device.Frames(1);
                Device.Touch(1, TouchLocationState.Released, 172, 259);
                // Frames run until the far ball moves, which shows the hit has passed through the
                // row, with 60 frames as the limit.
                for (int i = 0; i < 60 && App.Balls[4].Velocity == Vector2.Zero; i++)
                    Device.Frames(1);

                Assert.NotEqual(Vector2.Zero, App.Balls[4].Velocity);
                Assert.Equal(sounds ? SoundState.Playing : SoundState.Stopped, Cradle.Clack.State);
                // PhysicsTests shows a hit at 300 giving a volume of 300 / 500. If volume stays
                // speed / 500, this range fits speeds from 100 to 400.
                if (sounds)
                    Assert.InRange(Cradle.Clack.Volume, 0.2f, 0.8f);
            });
    }

    [Fact]
    public void TheTrialTakesOneTouchAtATimeAndTheFullVersionAll()
    {
        foreach (bool trial in new[] { true, false })
            Device.Run(() =>
            {
                Device.Start(trial: trial);
                Device.Touch(1, TouchLocationState.Pressed, 272, 432);
                // Touch 1 presses ball 0 and touch 2 presses ball 4 in the same frame.
                Device.Touch(2, TouchLocationState.Pressed, 528, 432);
                Device.Frames(1);
                Device.Touch(1, TouchLocationState.Moved, 200, 400);
                Device.Touch(2, TouchLocationState.Moved, 600, 400);
                Device.Frames(1);

                Assert.Equal(new Vector2(200, 400), App.Balls[0].Position);
                // In the trial the second touch is ignored and ball 4 stays at rest; the full
                // version drags ball 4 to the finger.
                Assert.Equal(trial ? new Vector2(528, 432) : new Vector2(600, 400), App.Balls[4].Position);
                // Both touches are released and a frame is run, so no touch is still down in the
                // host that the next pass reuses.
                Device.Touch(1, TouchLocationState.Released, 200, 400);
                Device.Touch(2, TouchLocationState.Released, 600, 400);
                Device.Frames(1);
            });
    }

    [Fact]
    public void BackWithThePanelClosedLeavesTheApp()
    {
        Device.Run(() =>
        {
            Device.Start();
            // False means the app did not handle Back, so the phone leaves it.
            Assert.False(Device.Frame.BackKey());
        });
    }
}
