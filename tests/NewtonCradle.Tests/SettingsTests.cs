/*
 * Checks what the app keeps after Close and a Start that keeps the data folder. It also checks
 * what survives Deactivate and Activate on PhoneApplicationService.Current, whose State dictionary
 * carries Options and Balls. A first start with no folder supplies the defaults.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Color = System.Windows.Media.Color;
using NewtonCradle;

/// <summary>Balls and options kept between runs and across deactivation.</summary>
public class SettingsTests
{
    [Fact]
    public void WhatWasChangedIsBackAfterClosingAndStartingAgain()
    {
        Device.Run(() =>
        {
            GamePage page = Device.Start();
            // Changes are made through the page's own controls and then on the balls directly,
            // before the app is closed.
            Device.Named<LoopingSelector>(page, "selBallCount").DataSource.SelectedItem = 3;
            Device.Named<ToggleSwitch>(page, "tglSensor").IsChecked = true;
            App.Balls[1].Mass = 9;
            App.Balls[1].SetBackground(new SolidColorBrush(Color.FromArgb(255, 0x12, 0x34, 0x56)));
            // Close comes before the next Start, which keeps the data folder instead of deleting
            // it.
            PhoneApplicationService.Current.Close();

            page = Device.Start(keepSettings: true);
            Assert.Equal(3, App.Options.BallCount);
            Assert.True(App.Options.UseSensor);
            Assert.True(Device.Named<ToggleSwitch>(page, "tglSensor").IsChecked);
            Assert.Equal(9, App.Balls[1].Mass);
            // A brush set through SetBackground is also kept as its #AARRGGBB text.
            Assert.Equal("#FF123456", App.Balls[1].BackgroundColor);
            Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), App.Balls[1].BallBackground.Color);
            Assert.Equal(3, ((System.Collections.IList)Device.Private(page, "Spheres")).Count);
            // Three balls centred on x 400 start at 336.
            Assert.Equal(new Vector2(336, 432), App.Balls[0].Position);
        });
    }

    [Fact]
    public void ActivationWithoutTheInstanceTakesTheSavedStateAndWithItKeepsItsOwn()
    {
        Device.Run(() =>
        {
            Device.Start();
            PhoneApplicationService.Current.Deactivate();
            var state = PhoneApplicationService.Current.State;
            // Deactivate puts the live Options object itself into State.
            Assert.Same(App.Options, state["Options"]);

            // What the phone gives back when it restores a tombstoned app
            var saved = new Options { BallCount = 2 };
            var balls = new ObservableCollection<Ball> { new Ball { Mass = 4 }, new Ball { Mass = 5 } };
            state["Options"] = saved;
            state["Balls"] = balls;
            Options own = App.Options;
            // With true the instance was kept, so the app keeps its own options and ignores State.
            PhoneApplicationService.Current.Activate(true);
            Assert.Same(own, App.Options);

            PhoneApplicationService.Current.Deactivate();
            state["Options"] = saved;
            state["Balls"] = balls;
            // With false the app adopts the objects in State, as after tombstoning.
            PhoneApplicationService.Current.Activate(false);
            Assert.Same(saved, App.Options);
            Assert.Same(balls, App.Balls);
        });
    }

    [Fact]
    public void AFirstStartHasTheDefaults()
    {
        Device.Run(() =>
        {
            Device.Start();
            // Seven balls exist although five are shown, which matches the selector's top count of
            // 7.
            Assert.Equal(7, App.Balls.Count);
            Assert.All(App.Balls, ball => Assert.Equal(1, ball.Mass));
            Assert.Equal(5, App.Options.BallCount);
            Assert.True(App.Options.PlaySounds);
            Assert.False(App.Options.UseSensor || App.Options.ShowMass || App.Options.ShowVectors);
            Assert.Equal(0.1f, App.Options.Gravity);
        });
    }
}
