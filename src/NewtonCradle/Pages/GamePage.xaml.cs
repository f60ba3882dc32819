/*
 * Runs the cradle simulation on a phone page that mixes Silverlight controls with XNA drawing.
 * OnNavigatedTo loads textures, the font and the clack sound into the shared Cradle settings,
 * builds the spheres, and starts a GameTimer whose Update and Draw events drive OnUpdate and
 * OnDraw. OnUpdate reads touches only while the side panel is collapsed. It then advances the
 * spheres in sub-steps bounded by time of impact, resolves collisions until they settle, and may
 * play a sound. OnDraw captures the Silverlight layer as a texture and lays it over spheres drawn
 * through a zoomable view matrix. A slide-out panel, dragged or tapped through MoreDots, pauses
 * play and holds the settings, and an enabled accelerometer replaces the downward gravity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace NewtonCradle
{
    public partial class GamePage : PhoneApplicationPage
    {
        /// <summary>
        /// These are UIPanel's Canvas.Left values when collapsed and when slid in. IsPanelCollapsed
        /// compares exactly against the collapsed value, so only a panel resting exactly at 740
        /// counts as closed.
        /// </summary>
        private const double c_xCollapsed = 740;
        private const double c_xExpanded = 50;
        /// <summary>
        /// This is the opacity the panel fades to while the simulation runs. OnUpdate also reuses
        /// it as the collision strength a clack must exceed before it plays.
        /// </summary>
        private const double c_panelOpacity = 0.1;

        /// <summary>
        /// The flag lets OnNavigatedTo do its one-time setup on the first arrival only.
        /// LayoutUpdated creates the UI renderer once the page has a real size.
        /// </summary>
        public GamePage()
        {
            InitializeComponent();
            _isNewPageInstance = true;
            LayoutUpdated += GamePage_LayoutUpdated;
            BackKeyPress += GamePage_BackKeyPress;
        }

        /// <summary>
        /// When the panel is open, Back closes it instead of leaving the page, and cancelling the
        /// event stops the navigation. With the panel collapsed, the default back behaviour runs.
        /// </summary>
        void GamePage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsPanelCollapsed)
            {
                ClosePanel();
                e.Cancel = true;
            }
        }

        bool IsPanelCollapsed
        {
            get
            {
                // This reads the live property. While a ClosePanel animation is still moving
                // toward 740 it stays false, so touch input stays off until the slide ends.
                return (double)UIPanel.GetValue(Canvas.LeftProperty) == c_xCollapsed;
            }
        }

        void ClosePanel()
        {
            // Slides UIPanel to the collapsed position and fades it over 200 ms with the same
            // easing. Opacity goes to 1 while paused and to the faint c_panelOpacity while
            // running, so a paused simulation keeps its panel edge fully visible.
            Storyboard animation = new Storyboard();
            Storyboard.SetTarget(animation, UIPanel);
            animation.Children.Add(new DoubleAnimation
            {
                To = c_xCollapsed,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut, Exponent = 3 }
            });
            animation.Children.Add(new DoubleAnimation
            {
                To = App.Options.IsPaused ? 1 : c_panelOpacity,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut, Exponent = 3 }
            });
            // Property paths are assigned by index, so they must follow the order the animations
            // were added: the first animates Canvas.Left, the second Opacity.
            Storyboard.SetTargetProperty(animation.Children[0], new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetProperty(animation.Children[1], new PropertyPath(OpacityProperty));
            animation.Begin();
        }

        void OpenPanel()
        {
            // Mirrors ClosePanel, sliding to c_xExpanded at full opacity. Opening always pauses
            // the simulation, and the local Opacity is also set to 1 besides the animated value.
            Storyboard animation = new Storyboard();
            Storyboard.SetTarget(animation, UIPanel);
            animation.Children.Add(new DoubleAnimation
            {
                To = c_xExpanded,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut, Exponent = 3 }
            });
            animation.Children.Add(new DoubleAnimation
            {
                To = 1,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut, Exponent = 3 }
            });
            Storyboard.SetTargetProperty(animation.Children[0], new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetProperty(animation.Children[1], new PropertyPath(OpacityProperty));
            animation.Begin();
            UIPanel.Opacity = 1;
            App.Options.IsPaused = true;
        }

        /// <summary>
        /// Flips the pause flag. Resuming collapses the panel and, when the sensor toggle is off or
        /// unset, resets gravity to straight down. Pausing only fades the panel to full opacity
        /// where it stands, without moving it.
        /// </summary>
        void TogglePause()
        {
            App.Options.IsPaused = !App.Options.IsPaused;
            if (!App.Options.IsPaused)
            {
                ClosePanel();
                if (!tglSensor.IsChecked.GetValueOrDefault(false))
                {
                    Cradle.Gravity = Vector2.UnitY;
                }
            }
            else
            {
                Storyboard animation = new Storyboard();
                Storyboard.SetTarget(animation, UIPanel);
                // IsPaused is already true on this branch, so the target evaluates to 1.
                animation.Children.Add(new DoubleAnimation
                {
                    To = App.Options.IsPaused ? 1 : c_panelOpacity,
                    Duration = TimeSpan.FromMilliseconds(200),
                    EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseInOut, Exponent = 3 }
                });
                Storyboard.SetTargetProperty(animation.Children[0], new PropertyPath(OpacityProperty));
                animation.Begin();
            }
        }

        void GamePage_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires repeatedly. The size check waits for a laid-out page, and the
            // null check builds the 800 by 480 renderer only once, matching the preferred back
            // buffer so the captured UI covers the whole screen.
            if (ActualWidth > 0 && ActualHeight > 0)
            {
                SharedGraphicsDeviceManager.Current.PreferredBackBufferWidth = 800;
                SharedGraphicsDeviceManager.Current.PreferredBackBufferHeight = 480;
                if (_elementRenderer == null)
                {
                    _elementRenderer = new UIElementRenderer(this, 800, 480);
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Sharing mode has to be on before XNA draws on this page, and OnNavigatedFrom
            // switches it off again.
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(true); // for XNA interop

            // Setup runs only on the first arrival. Coming back from EditBall or About reuses the
            // loaded content, timer and spheres, and only restarts the timer and sensor below.
            if (_isNewPageInstance)
            {
                DataContext = App.Options;
                lbBalls.ItemsSource = App.Balls;
                selBallCount.DataSource.SelectedItem = App.Options.BallCount;
                // While the ball count selector animates, OnDraw calls its Balance on every frame.
                selBallCount.StartAnimation += (object o, EventArgs ea) => { _animating = true; };
                selBallCount.EndAnimation += (object o, EventArgs ea) => { _animating = false; };

                // Trial mode shows the ad and banner and caps the ball count selector at 4.
                if (App.IsTrialMode)
                {
                    AdBlock.Visibility = Visibility.Visible;
                    TrialBanner.Visibility = Visibility.Visible;
                    (selBallCount.DataSource as IntLoopingDataSource).MaxValue = 4;
                }

                // The theme background colour is turned into an opaque XNA colour, which clears
                // the screen each frame.
                System.Windows.Media.Color bgColor = (System.Windows.Media.Color)System.Windows.Application.Current.Resources["PhoneBackgroundColor"];
                _backgroundColor = Color.FromNonPremultiplied(bgColor.R, bgColor.G, bgColor.B, 255);

                _contentManager = (System.Windows.Application.Current as App).Content;

                _gameTimer = new GameTimer();

                // 250000 ticks is 25 ms, so Update is requested 40 times a second. OnUpdate still
                // steps by the measured ElapsedTime.
                _gameTimer.UpdateInterval = TimeSpan.FromTicks(250000);
                _gameTimer.Update += OnUpdate;
                _gameTimer.Draw += OnDraw;

                // The sensor is created here but only started when UseSensor is set or the toggle
                // is checked.
                _accelerometer = new Accelerometer();
                _accelerometer.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<AccelerometerReading>>(_accelerometer_CurrentValueChanged);

                _spriteBatch = new SpriteBatch(SharedGraphicsDeviceManager.Current.GraphicsDevice);

                Cradle.BallTexture = _contentManager.Load<Texture2D>("small_ball");
                Cradle.BallTextureMask = _contentManager.Load<Texture2D>("small_ball_mask");
                // Centre origins make sphere positions refer to ball centres. The wire and shaft
                // origins sit at their left edge, centred vertically.
                Cradle.SphereOrigin = new Vector2(Cradle.BallTexture.Width / 2.0f, Cradle.BallTexture.Height / 2.0f);

                Cradle.Wire = _contentManager.Load<Texture2D>("wire");
                Cradle.WireOrigin = new Vector2(0, Cradle.Wire.Height / 2.0f);

                Cradle.BlueArrow = _contentManager.Load<Texture2D>("bluearrow");
                Cradle.BlueShaft = _contentManager.Load<Texture2D>("blueshaft");

                Cradle.RedArrow = _contentManager.Load<Texture2D>("redarrow");
                Cradle.RedShaft = _contentManager.Load<Texture2D>("redshaft");

                Cradle.SegoeWPBlack = _contentManager.Load<SpriteFont>("segoewpblack");

                Cradle.ShaftOrigin = new Vector2(0, Cradle.BlueShaft.Height / 2.0f);
                Cradle.ShaftLength = Cradle.BlueShaft.Width;

                Cradle.ArrowOrigin = new Vector2(Cradle.BlueArrow.Width / 2.0f, Cradle.BlueArrow.Height / 2.0f);

                // Floor is the Y of a resting ball centre: two tether lengths plus half a ball
                // width. InitSpheres hangs each ball from a tether point one tether length above
                // it.
                Cradle.Floor = Cradle.TetherLength * 2 + Cradle.BallTexture.Width / 2;

                // Only one sound instance exists, so clacks cannot overlap; OnUpdate skips a new
                // one while the last is still playing.
                Cradle.Clack = _contentManager.Load<SoundEffect>("ball2ball").CreateInstance();
                
                InitSpheres();
                // Only pinch gestures are enabled, for zooming in OnTouchInput. Dragging comes
                // through the raw touch state instead.
                TouchPanel.EnabledGestures = GestureType.Pinch | GestureType.PinchComplete;
            }

            _isNewPageInstance = false;

            // The timer restarts on every arrival, so OnNavigatedFrom must stop it.
            _gameTimer.Start();
            if (App.Options.UseSensor)
            {
                _accelerometer.Start();
            }
        }

        /// <summary>
        /// Turns device acceleration into a 2D screen gravity direction. When Z dominates, the
        /// default (0, -1) is kept. Otherwise device Y and X become screen x and y, and a |Y| up to
        /// 0.08 becomes zero, so near-level tilts give no sideways pull. Example: (-1, 0.05, 0.1)
        /// enters the branch and gives x 0, y -1.
        /// </summary>
        void _accelerometer_CurrentValueChanged(object sender, SensorReadingEventArgs<AccelerometerReading> e)
        {
            float x = 0.0f;
            float y = -1.0f;

            Vector3 gravity = e.SensorReading.Acceleration;
            if (Math.Abs(gravity.Z) < Math.Abs(gravity.X) + Math.Abs(gravity.Y))
            {
                // x is flipped as per accelerometer coordinate matrix: http://msdn.microsoft.com/en-us/library/hh202969.aspx
                if (Math.Abs(gravity.Y) > 0.08f)
                {
                    x = gravity.Y;
                }
                y = gravity.X;
            }

            Vector2 direction = new Vector2(x, y);
            // In LandscapeLeft the whole vector is negated, so the example above becomes (0, 1),
            // the same direction as the default Vector2.UnitY.
            if (SharedGraphicsDeviceManager.Current.GraphicsDevice.PresentationParameters.DisplayOrientation == DisplayOrientation.LandscapeLeft)
            {
                direction *= -1;
            }
            // Normalizing gives Gravity a length of one, so tilt changes only the direction of the
            // pull, not its strength.
            direction.Normalize();
            Cradle.Gravity = direction;
        }

        /// <summary>
        /// Leaving the page stops the timer and sensor and restores downward gravity, so a later
        /// OnNavigatedTo starts from a consistent state.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            _gameTimer.Stop();
            _accelerometer.Stop();
            Cradle.Gravity = Vector2.UnitY;
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false); // for XNA interop
        }

        /// <summary>
        /// Maps each touch id to the sphere that finger holds and is created on first use.
        /// SphereDeltas keeps, under the same id, the offset from finger to sphere centre, so a
        /// grabbed ball does not jump onto the finger.
        /// </summary>
        public Dictionary<int, Sphere> TouchedSpheres
        {
            get
            {
                if (_touchedSpheres == null)
                {
                    _touchedSpheres = new Dictionary<int, Sphere>(5);
                }
                return _touchedSpheres;
            }
        }

        public Dictionary<int, Vector2> SphereDeltas
        {
            get
            {
                if (_sphereDelta == null)
                {
                    _sphereDelta = new Dictionary<int, Vector2>(5);
                }
                return _sphereDelta;
            }
        }

        /// <summary>
        /// Advances the simulation by one timer tick. Dragging is ignored unless the panel sits
        /// exactly at the collapsed position.
        /// </summary>
        void OnUpdate(object sender, GameTimerEventArgs e)
        {
            if (IsPanelCollapsed)
            {
                OnTouchInput();
            }

            // try to move each pair of spheres by the smallest interval of time to impact 

            float collisionVelocity = 0.0f;
            float dt = (float)e.ElapsedTime.TotalSeconds;
            // The frame is cut into sub-steps. Each one is the earliest time of impact any pair
            // reports within the remaining time, capped at one thirtieth of the frame. Example:
            // with dt 0.025 and no earlier impact reported, each sub-step is about 0.00083 s,
            // giving about 30 sub-steps.
            float time_remaining = dt;
            while (time_remaining > 0)
            {
                float deltaTime = time_remaining;
                for (int i = 0; i < Spheres.Count; i++)
                {
                    for (int j = i + 1; j < Spheres.Count; j++)
                    {
                        deltaTime = Math.Min(deltaTime, Spheres[i].SolveTOI(Spheres[j], deltaTime));
                    }
                }

                // A zero time of impact would stall the loop, so the whole remainder is used
                // instead, and the cap below then bounds it.
                if (deltaTime == 0)
                {
                    deltaTime = time_remaining;
                }

                deltaTime = Math.Min(deltaTime, (dt / 30));
                if (deltaTime > 0)
                {
                    time_remaining -= deltaTime;
                    // While paused, time still runs down and collisions are still resolved below,
                    // but the spheres are not advanced.
                    if (App.Options.IsPaused == false)
                    {
                        foreach (Sphere sphere in Spheres)
                        {
                            sphere.Update(deltaTime);
                        }
                    }
                }

                // Bit i marks sphere i as needing its collisions checked, and the mask starts with
                // all bits set, e.g. 0b111 for three spheres. Each checked sphere clears its bit
                // and is tested against every other sphere. A pair whose Collision result exceeds
                // 0.01 sets both bits again, so the loop repeats until no pair returns more than
                // that.
                int mask = (1 << Spheres.Count) - 1;
                while (mask != 0)
                {
                    for (int i = 0; i < Spheres.Count; i++)
                    {
                        if ((mask & (1 << i)) != 0)
                        {
                            mask &= ~(1 << i);
                            for (int j = 0; j < Spheres.Count; j++)
                            {
                                if (i != j)
                                {
                                    float volume = Spheres[i].Collision(Spheres[j]);
                                    if (volume > 0.01f)
                                    {
                                        mask |= (1 << j);
                                        mask |= (1 << i);
                                    }
                                    // The largest Collision result of the frame, small ones
                                    // included, becomes the candidate clack volume.
                                    collisionVelocity = Math.Max(volume, collisionVelocity);
                                }
                            }
                        }
                    }
                }
            }

            // A clack plays only while running with sounds enabled, and only when the strongest
            // result exceeds 0.1. That same value becomes its volume.
            if (!App.Options.IsPaused && collisionVelocity > c_panelOpacity && App.Options.PlaySounds)
            {
                if (Cradle.Clack.State != SoundState.Playing)
                {
                    Cradle.Clack.Volume = collisionVelocity;
                    Cradle.Clack.Play();
                }
            }
        }

        /// <summary>
        /// Handles finger dragging of spheres and pinch zoom. Each touch position is mapped through
        /// the inverted view matrix, so it compares with sphere positions in world space at any
        /// zoom.
        /// </summary>
        private void OnTouchInput()
        {
            // process the TouchCollection
            TouchCollection touches = TouchPanel.GetState();

            if (touches.Count == 0)
            {
                return;
            }

            foreach (TouchLocation touch in touches)
            {
                Matrix inverted = Matrix.Invert(_viewMatrix);

                int id = touch.Id;
                Vector2 position = Vector2.Transform(touch.Position, inverted);

                switch (touch.State)
                {
                    case TouchLocationState.Moved:
                    // Pressed and Moved share one path. A finger already holding a sphere moves it
                    // to the finger plus its stored offset. Otherwise the first sphere whose
                    // centre lies within Radius of the finger is grabbed, and its Fixed flag is
                    // set.
                    case TouchLocationState.Pressed:
                        if (TouchedSpheres.Keys.Contains(id))
                        {
                            TouchedSpheres[id].Position = position + SphereDeltas[id];
                        }
                        else
                        {
                            foreach (Sphere sphere in Spheres)
                            {
                                if ((sphere.Position - position).Length() <= sphere.Radius)
                                {
                                    TouchedSpheres[id] = sphere;
                                    SphereDeltas[id] = sphere.Position - position;
                                    sphere.Fixed = true;
                                    break;
                                }
                            }
                        }
                        break;
                    // Releasing clears Fixed and drops the id from both maps; ids that never
                    // grabbed a sphere are ignored.
                    case TouchLocationState.Released:
                        if (TouchedSpheres.Keys.Contains(id))
                        {
                            TouchedSpheres[id].Fixed = false;
                            TouchedSpheres.Remove(id);
                            SphereDeltas.Remove(id);
                        }
                        break;
                    default:
                        break;
                }

                // In trial mode only the first touch in the collection is handled each update.
                if (App.IsTrialMode)
                {
                    break;
                }
            }

            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gestureSample = TouchPanel.ReadGesture();
                // Pinch zoom applies only while no sphere is held. The finger spacing now and one
                // delta earlier are compared per axis, and the larger ratio multiplies _scale.
                // Example: fingers 200 px apart that were 100 px apart give 2, which
                // UpdateViewMatrix clamps to 1. A NaN ratio, possible when a spacing component is
                // zero, leaves the scale unchanged.
                if (gestureSample.GestureType == GestureType.Pinch && TouchedSpheres.Count <= 0)
                {
                    Vector2 pending = gestureSample.Position - gestureSample.Position2;
                    Vector2 current = gestureSample.Position - gestureSample.Delta - (gestureSample.Position2 - gestureSample.Delta2);

                    float scaleDelta = Math.Max(Math.Abs(pending.X / current.X), Math.Abs(pending.Y / current.Y));
                    if (!float.IsNaN(scaleDelta))
                    {
                        _scale *= scaleDelta;
                    }
                    UpdateViewMatrix();
                }
            }
        }

        /// <summary>
        /// Clamps zoom to 0.8 through 1 and builds a scale-then-translate matrix that keeps the
        /// scene centred across the 800 px width and anchored to the bottom edge. Example: at 0.9
        /// the offsets are 40 and 48, so world (0, 480) maps to (40, 480) and (800, 480) to (760,
        /// 480).
        /// </summary>
        void UpdateViewMatrix()
        {
            _scale = Math.Min(_scale, 1.0f);
            _scale = Math.Max(_scale, 0.8f);

            float width = (1 - _scale) * 800 / 2;
            float height = (1 - _scale) * 480;

            _viewMatrix =
                Matrix.Multiply(
                    Matrix.CreateScale(_scale),
                    Matrix.CreateTranslation(width, height, 0));
        }

        /// <summary>
        /// Clears to the theme colour and draws the spheres through the view matrix. It then draws
        /// the captured Silverlight UI on top without the zoom, plus a frame-rate counter when a
        /// debugger is attached.
        /// </summary>
        void OnDraw(object sender, GameTimerEventArgs e)
        {
            SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(_backgroundColor);

            if (_animating)
            {
                selBallCount.Balance();
            }

            // _frames counts draw calls and resets at 20, so this parity test alternates frames
            // within that cycle.
            if ((this._frames & 0x01) == 0 || App.Options.IsPaused)
            {
                // The UI is rendered every other frame, or every frame while paused.
                _elementRenderer.Render();
            }

            // BackToFront orders sprites by the layer depth given in each Draw call, and the view
            // matrix applies the current zoom.
            _spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null, _viewMatrix);
            foreach (Sphere sphere in Spheres)
            {
                sphere.Draw(_spriteBatch);
            }
            _spriteBatch.End();

            _spriteBatch.Begin();
            // The UI texture is drawn unscaled at the origin over the spheres, so the panel and
            // controls stay full size at any zoom.
            _spriteBatch.Draw(_elementRenderer.Texture, Vector2.Zero, Color.White);

            if (++_frames == 20)
            {
                if (_fDebugger)
                {
                    // The frame rate is averaged over 20 frames: 20 divided by the seconds since
                    // the last reset. _lastFrame starts at zero, so the first reading spans
                    // everything since the timer started.
                    _frameRate = (int)(_frames / (e.TotalTime - _lastFrame).TotalSeconds);
                    _lastFrame = e.TotalTime;
                }
                _frames = 0;
            }

            if (_fDebugger)
            {
                _spriteBatch.DrawString(Cradle.SegoeWPBlack, _frameRate.ToString(), Vector2.Zero, Color.White);
            }

            _spriteBatch.End();
        }

        /// <summary>
        /// Dragging the MoreDots handle pauses a running simulation and moves the panel with the
        /// finger, clamped between the expanded and collapsed positions. Events raised from child
        /// elements are ignored.
        /// </summary>
        void MoreDots_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            if (e.OriginalSource != MoreDots)
            {
                return;
            }

            if (!App.Options.IsPaused)
            {
                TogglePause();
            }

            double left = (double)UIPanel.GetValue(Canvas.LeftProperty);
            left += e.DeltaManipulation.Translation.X;
            left = Math.Max(left, c_xExpanded);
            left = Math.Min(left, c_xCollapsed);
            UIPanel.SetValue(Canvas.LeftProperty, left);
        }

        /// <summary>
        /// Settles the panel after a drag or tap. A tap closes it from exactly expanded and opens
        /// it from anywhere else. A leftward drag opens unless the panel is within 16 px of
        /// collapsed, and a rightward drag closes unless it is within 16 px of expanded. Example: a
        /// leftward drag to 730 gives 10 px from 740, so the panel closes.
        /// </summary>
        void MoreDots_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            if (e.OriginalSource != MoreDots)
            {
                return;
            }

            double totalX = e.TotalManipulation.Translation.X;
            double left = (double)UIPanel.GetValue(Canvas.LeftProperty);
            if (e.TotalManipulation.Translation.X == 0 && e.TotalManipulation.Translation.Y == 0)
            {
                left = (left == c_xExpanded ? c_xCollapsed : c_xExpanded);
            }
            else if (totalX <= 0)
            {
                left = (Math.Abs(left - c_xCollapsed) <= 16 ? c_xCollapsed : c_xExpanded);
            }
            else
            {
                left = (Math.Abs(left - c_xExpanded) <= 16 ? c_xExpanded : c_xCollapsed);
            }

            if (left == c_xCollapsed)
            {
                ClosePanel();
            }
            else
            {
                OpenPanel();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked button to the list item container, whose index
        /// tells EditBall which ball to edit. The number of parent steps has to match the item
        /// template's nesting.
        /// </summary>
        void BallButton_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = (sender as Button);
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            EditBall.BallIndex = lbBalls.ItemContainerGenerator.IndexFromContainer(System.Windows.Media.VisualTreeHelper.GetParent(parent));

            NavigationService.Navigate(new Uri("/Pages/EditBall.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Stores the new count first. The null check skips the rebuild when the selection changes
        /// before InitSpheres has built the list, as during first setup, where the selection is set
        /// earlier.
        /// </summary>
        void IntLoopingDataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {     
            App.Options.BallCount = (int)e.AddedItems[0];

            if (Spheres == null)
            {
                return;
            }

            StopAll();
            InitSpheres();
        }

        void btnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            TogglePause();
        }

        /// <summary>
        /// Rebuilds the spheres from the first BallCount entries of App.Balls, in a touching row
        /// centred at x 400, each hanging straight down from its tether point. Example: three balls
        /// of radius 20 get x 360, 400 and 440.
        /// </summary>
        void InitSpheres()
        {
            Spheres = new List<Sphere>();
            for (int i = 0; i < App.Options.BallCount; i++)
            {
                Sphere sphere = new Sphere(App.Balls[i]);
                sphere.Radius = Cradle.BallTexture.Width / 2.0f;
                sphere.Velocity = Vector2.Zero;

                Vector2 spherePosition = Vector2.Zero;
                spherePosition.X = 400.0f - (App.Options.BallCount - 1) * sphere.Radius + 2 * i * sphere.Radius;
                spherePosition.Y = Cradle.Floor;
                sphere.TetherPosition.X = spherePosition.X;
                sphere.TetherPosition.Y = spherePosition.Y - Cradle.TetherLength;
                sphere.Position = spherePosition;

                Spheres.Add(sphere);
            }

            // Six and seven balls start zoomed out to 0.9 and 0.8 so the wider row fits; any other
            // count resets the zoom to 1.
            if (App.Options.BallCount == 6)
            {
                _scale = 0.9f;
            }
            else if (App.Options.BallCount == 7)
            {
                _scale = 0.8f;
            }
            else
            {
                _scale = 1.0f;
            }
            UpdateViewMatrix();
        }

        /// <summary>
        /// Puts each ball back at rest directly under its tether, clears velocity and acceleration,
        /// and clears Fixed.
        /// </summary>
        void StopAll()
        {
            if (Spheres == null)
            {
                return;
            }

            foreach (Sphere sphere in Spheres)
            {
                sphere.Position = sphere.TetherPosition + Cradle.TetherLength * Vector2.UnitY;
                sphere.Velocity = Vector2.Zero;
                sphere.Acceleration = Vector2.Zero;
                sphere.Fixed = false;
            }
        }

        void btnReset_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
        }

        void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/About.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The sensor toggle starts and stops the accelerometer. Turning it off also restores
        /// straight-down gravity, since the last reading would otherwise stay in effect.
        /// </summary>
        void tglSensor_Checked(object sender, RoutedEventArgs e)
        {
            _accelerometer.Start();
        }

        void tglSensor_Unchecked(object sender, RoutedEventArgs e)
        {
            _accelerometer.Stop();
            Cradle.Gravity = Vector2.UnitY;
        }

        /// <summary>
        /// Spheres stays null until the first InitSpheres, and StopAll and the ball count handler
        /// both check for that.
        /// </summary>
        List<Sphere> Spheres;
        Dictionary<int, Sphere> _touchedSpheres;
        Dictionary<int, Vector2> _sphereDelta;

        /// <summary>
        /// _viewMatrix maps world to screen, and OnTouchInput inverts it for each touch.
        /// UpdateViewMatrix keeps _scale within 0.8 to 1.
        /// </summary>
        Matrix _viewMatrix = Matrix.Identity;
        float _scale = 1.0f;

        bool _animating;

        ContentManager _contentManager;
        GameTimer _gameTimer;
        SpriteBatch _spriteBatch;
        UIElementRenderer _elementRenderer;
        Color _backgroundColor;

        TimeSpan _lastFrame = TimeSpan.Zero;
        int _frames;
        /// <summary>
        /// Read once when the page is created; it switches on the frame-rate measurement and
        /// counter in OnDraw.
        /// </summary>
        bool _fDebugger = System.Diagnostics.Debugger.IsAttached;
        int _frameRate;
        Accelerometer _accelerometer;
        bool _isNewPageInstance;
    }
}
