using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Marketplace;
using Microsoft.Devices.Sensors;

namespace NewtonCradle
{
    public partial class App : Application
    {
        #region Singletons
        private static bool? _isTrialMode;
        /// <summary>
        /// When Marketplace purchase is complete, call this so the Properties for trial mode and balls will be refreshed.
        /// </summary>
        public static bool IsTrialMode
        {
            get
            {
                // Cached after the first license query. Application_Activated resets the cache to
                // null, so a purchase made while the app was in the background is picked up on
                // resume.
                if (!_isTrialMode.HasValue)
                {
                    _isTrialMode = new LicenseInformation().IsTrial();
                }
                return _isTrialMode.Value;
            }
        }

        private static SoundEffect _clackSound = null;
        public static SoundEffect Clack
        {
            get
            {
                // Loaded from the title container on first access and reused for every later
                // clack.
                if (_clackSound == null)
                    _clackSound = SoundEffect.FromStream(TitleContainer.OpenStream("Sounds/ball2ball.wav"));
                return _clackSound;
            }
        }

        private static ObservableCollection<Ball> _balls;
        public static ObservableCollection<Ball> Balls
        {
            get
            {
                if (_balls == null)
                {
                    // Saved settings take priority over the defaults. A missing key, or a stored
                    // value that is not an ObservableCollection<Ball>, leaves _balls null and
                    // falls through to the defaults.
                    if (IsolatedStorageSettings.ApplicationSettings.Contains("Balls"))
                        _balls = IsolatedStorageSettings.ApplicationSettings["Balls"] as ObservableCollection<Ball>;
                }
                // Reached on first run or when settings held nothing usable. The getter therefore
                // never returns null.
                if (_balls == null)
                {
                    // Default 7 balls
                    _balls = new ObservableCollection<Ball>();
                    _balls.Add(new Ball { Mass = 1 });
                    _balls.Add(new Ball { Mass = 1 });
                    _balls.Add(new Ball { Mass = 1 });
                    _balls.Add(new Ball { Mass = 1 });
                    _balls.Add(new Ball { Mass = 1 });
                    _balls.Add(new Ball { Mass = 1 });
                    _balls.Add(new Ball { Mass = 1 });
                }
                return _balls;
            }
        }

        private static Options _options;
        public static Options Options
        {
            get
            {
                if (_options == null)
                {
                    // Same pattern as Balls: use the stored Options first, and fall back to the
                    // defaults only when the key is absent or the value has the wrong type.
                    if (IsolatedStorageSettings.ApplicationSettings.Contains("Options"))
                        _options = IsolatedStorageSettings.ApplicationSettings["Options"] as Options;
                }
                if (_options == null)
                {
                    _options = new Options
                    {
                        Gravity = 0.1f,
                        PlaySounds = true,
                        ShowMass = false,
                        ShowVectors = false,
                        UseSensor = false,
                        BallCount = 5
                    };
                }
                return _options;
            }
        }
        #endregion

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public TransitionFrame RootFrame { get; private set; }

        /// <summary>
        /// Static so that code outside the App instance can reach the device. It is set in
        /// InitializeXnaApplication and stays null if no lifetime object provides
        /// IGraphicsDeviceService.
        /// </summary>
        public static GraphicsDevice GraphicsDevice;
        public ContentManager Content { get; private set; }
        public GameTimer FrameworkDispatcherTimer { get; private set; }
        public AppServiceProvider Services { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // XNA Initialization
            InitializeXnaApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Check to see how the application was activated.
            _isTrialMode = null;

            // The process stayed in memory, so the static fields still hold current values and
            // must not be overwritten from State. The trial flag above was already reset before
            // this return.
            if (e.IsApplicationInstancePreserved)
                return;

            // Load values from state
            if (PhoneApplicationService.Current.State.ContainsKey("Balls"))
                _balls = PhoneApplicationService.Current.State["Balls"] as ObservableCollection<Ball>;
            // After tombstoning, the static fields are empty. Values saved in State by
            // Application_Deactivated replace whatever the getters would otherwise load from
            // settings.
            if (PhoneApplicationService.Current.State.ContainsKey("Options"))
                _options = PhoneApplicationService.Current.State["Options"] as Options;
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Save state values for fast resume until app closes
            SaveToDictionary(PhoneApplicationService.Current.State);

            // Save settings for when app restarts or is paused for a longer time
            SaveToDictionary(IsolatedStorageSettings.ApplicationSettings);
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Save state values
            SaveToDictionary(IsolatedStorageSettings.ApplicationSettings);
            // Must call this explicitly to permanently store settings
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Reads through the properties rather than the fields. A collection or Options that was
        /// never loaded is first created with defaults, so the stored values are never null.
        /// </summary>
        private void SaveToDictionary(IDictionary<string, object> state)
        {
            state["Balls"] = Balls;
            state["Options"] = Options;
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization
        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion

        #region XNA Application initialization
        private void InitializeXnaApplication()
        {
            Services = new AppServiceProvider();

            // Find the game's graphics device service.
            foreach (var service in ApplicationLifetimeObjects)
            {
                // If several lifetime objects provide the service, the last one's GraphicsDevice
                // is kept. If none does, the ContentManager gets no device service to load
                // graphics with.
                if (service is IGraphicsDeviceService)
                {
                    // Add it to our services list so the Content Manager can use it.
                    Services.AddService(typeof(IGraphicsDeviceService), service);
                    GraphicsDevice = ((IGraphicsDeviceService)service).GraphicsDevice;
                }
            }

            // Asset names passed to Content are resolved under the package's "Content" folder.
            Content = new ContentManager(Services, "Content");

            FrameworkDispatcherTimer = new GameTimer();
            // XNA audio in a Silverlight app depends on FrameworkDispatcher.Update being called
            // regularly. Without this per-frame call, SoundEffect playback such as Clack does not
            // work reliably.
            FrameworkDispatcherTimer.FrameAction += FrameworkDispatcherFrameAction;
            FrameworkDispatcherTimer.Start();
        }

        private void FrameworkDispatcherFrameAction(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }
        #endregion
    }
}
