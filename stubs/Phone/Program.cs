// The start: a stand-in for the Windows Phone that hosts Newton's Cradle. It opens an 800x480 MonoGame window,
// hands its GraphicsDevice to SharedGraphicsDeviceManager, creates App, raises Launching and navigates the app's
// frame to the start page that Properties/WMAppManifest.xml names; every frame it gives the accelerometer its
// reading and ticks the started GameTimers. The mouse is one touch (handed to XNA's TouchPanel), Escape is the Back key, the left and right
// arrow keys tilt the phone, and closing the window closes the app.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using NewtonCradle;

namespace Phone
{
    public class PhoneHost : Game
    {
        /// <summary>
        /// MonoGame's TouchPanel.AddEvent is non-public, so touches are fed to it by reflection.
        /// This is the path the tests use through Touch.
        /// </summary>
        private static readonly MethodInfo AddTouchEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
        private KeyboardState _lastKeys;
        private bool _mouseDown;
        private float _tilt;

        public PhoneHost()
        {
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 800, PreferredBackBufferHeight = 480 };
            IsMouseVisible = true;
            Window.Title = "Newton's Cradle";
            Exiting += (sender, e) => PhoneApplicationService.Current.Close();
        }

        public App App { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            GraphicsDevice.PresentationParameters.DisplayOrientation = DisplayOrientation.LandscapeLeft;
            Start();
        }

        /// <summary>Starts the app as the phone does: App, Launching, then the manifest's start page.</summary>
        public void Start()
        {
            SharedGraphicsDeviceManager.Device = GraphicsDevice;
            App = new App();
            PhoneApplicationService.Current.Launch();
            XElement task = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties/WMAppManifest.xml"))
                .Descendants().First(e => e.Name.LocalName == "DefaultTask");
            App.RootFrame.Navigate(new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative));
        }

        /// <summary>One frame of the phone: the sensor's reading, then the app's timers.</summary>
        public static void Frame(TimeSpan elapsed)
        {
            Accelerometer.Frame();
            GameTimer.Frame(elapsed);
        }

        /// <summary>A finger on the screen, given to XNA's TouchPanel as the phone's touch input.</summary>
        public static void Touch(int id, TouchLocationState state, Vector2 position)
        {
            AddTouchEvent.Invoke(null, new object[] { id, state, position });
        }

        protected override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed && IsActive;
            if (down || _mouseDown)
                Touch(0, !_mouseDown ? TouchLocationState.Pressed : down ? TouchLocationState.Moved : TouchLocationState.Released, new Vector2(mouse.X, mouse.Y));
            _mouseDown = down;

            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.Escape) && _lastKeys.IsKeyUp(Keys.Escape) && !App.RootFrame.BackKey())
                Exit();
            _tilt += (keys.IsKeyDown(Keys.Right) ? 0.01f : 0) - (keys.IsKeyDown(Keys.Left) ? 0.01f : 0);
            // Unlike a real phone's sensor, this reading comes only from the arrow keys. It starts
            // at (-1, 0, 0), and each held key turns it by 0.01 rad per update.
            Accelerometer.Reading = new Vector3(-(float)Math.Cos(_tilt), -(float)Math.Sin(_tilt), 0);
            _lastKeys = keys;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Frame(gameTime.ElapsedGameTime);
            base.Draw(gameTime);
        }

        public static void Main()
        {
            using (var phone = new PhoneHost())
                phone.Run();
        }
    }
}
