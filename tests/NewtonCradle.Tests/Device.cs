/*
 * Runs every test on one background thread that owns the app, so tests that share a single
 * PhoneHost and the app's static state never overlap. Start resets that static state by reflection
 * and either deletes or keeps the per-process data folder. It then either builds the host and runs
 * a first frame, or restarts the host it already has. The other helpers act on whatever Start set
 * up: Frames and Touch drive the game loop, and Raise, Click, Named and Private reach into pages
 * and controls by name, including non-public fields.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NewtonCradle;
using Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts Newton's Cradle the way stubs/Phone does, on the one thread that owns the window, and drives it
/// as the phone would.</summary>
static class Device
{
    /// <summary>
    /// Matches non-public members, static or instance, which is how Start, Raise and Private reach
    /// fields that the app and stubs do not expose.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic;
    private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
    /// <summary>
    /// One folder per process under the temp path, so separate test processes do not share saved
    /// settings.
    /// </summary>
    private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "cradle-tests-" + Environment.ProcessId);
    private static PhoneHost _host;

    static Device()
    {
        // Points XDG_DATA_HOME at DataFolder for this process before any test runs; Start treats
        // that folder as the saved settings and deletes it for a first start.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        // The worker runs queued actions one at a time for the life of the process. As a
        // background thread it does not keep the process alive once the runner ends.
        new Thread(() => { foreach (Action work in Work.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
    }

    public static void Run(Action test)
    {
        // Written on the worker and read here only after done.Wait returns, so the wait orders the
        // write before the read.
        ExceptionDispatchInfo failure = null;
        using (var done = new ManualResetEventSlim())
        {
            Work.Add(() =>
            {
                try { test(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                // Set after the catch, so the waiting caller is released whether the test passed
                // or threw.
                done.Set();
            });
            done.Wait();
        }
        // Rethrows on the caller's thread with the original stack trace, so the runner reports the
        // failure as the test's own.
        failure?.Throw();
    }

    /// <summary>Starts the app as a new process finds it: with the settings of the last run, or none (a first start).</summary>
    public static GamePage Start(bool keepSettings = false, bool trial = true)
    {
        // With keepSettings the previous run's files stay in place, which is how SettingsTests
        // imitates closing and reopening the app.
        if (!keepSettings && Directory.Exists(DataFolder))
            Directory.Delete(DataFolder, true);
        // Nulling these fields, the settings cache and the started timers and sensors makes the
        // app build options, balls and trial state anew instead of keeping the previous test's
        // objects.
        foreach (string field in new[] { "_isTrialMode", "_balls", "_options" })
            typeof(App).GetField(field, Hidden).SetValue(null, null);
        typeof(IsolatedStorageSettings).GetField("_applicationSettings", Hidden).SetValue(null, null);
        ((IList)typeof(GameTimer).GetField("Started", Hidden).GetValue(null)).Clear();
        ((IList)typeof(Accelerometer).GetField("Started", Hidden).GetValue(null)).Clear();
        // Default reading (-1, 0, 0); tests that switch the sensor on set their own reading
        // afterwards.
        Accelerometer.Reading = new Vector3(-1, 0, 0);
        LicenseInformation.Trial = trial;
        // Gravity starts straight down, whatever a previous test tilted it to.
        Cradle.Gravity = Vector2.UnitY;
        // The host is built once per process and restarted after that, so frames and touches
        // always go to the same host across tests.
        if (_host == null)
        {
            _host = new PhoneHost();
            _host.RunOneFrame();
        }
        else
        {
            _host.Start();
        }
        // Read right after start-up, so the game page must already be in the frame when Start or
        // RunOneFrame returns.
        return (GamePage)Frame.Content;
    }

    public static PhoneApplicationFrame Frame { get { return _host.App.RootFrame; } }

    /// <summary>Runs frames of 25 ms, one game update each.</summary>
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PhoneHost.Frame(TimeSpan.FromMilliseconds(25));
    }

    public static void Touch(int id, TouchLocationState state, float x, float y)
    {
        PhoneHost.Touch(id, state, new Vector2(x, y));
    }

    /// <summary>Raises an element's event as the phone's input would.</summary>
    public static void Raise(object target, string name, EventArgs e)
    {
        FieldInfo field = null;
        // Walks up from the runtime type until some class declares a non-public field of that
        // name, the backing field of a field-like event. Its delegate is then invoked with the
        // target as sender.
        for (Type type = target.GetType(); field == null; type = type.BaseType)
            field = type.GetField(name, Hidden);
        ((Delegate)field.GetValue(target)).DynamicInvoke(target, e);
    }

    public static void Click(object button)
    {
        Raise(button, "Click", new RoutedEventArgs { OriginalSource = button });
    }

    public static T Named<T>(FrameworkElement page, string name)
    {
        return (T)page.FindName(name);
    }

    public static object Private(object owner, string name)
    {
        // Looks only at owner's runtime type, not its base classes, unlike Raise.
        return owner.GetType().GetField(name, Hidden).GetValue(owner);
    }

    public static Sphere Sphere(GamePage page, int index)
    {
        return ((System.Collections.Generic.List<Sphere>)Private(page, "Spheres"))[index];
    }

    /// <summary>What the phone's store and mail tasks were asked to show while the action ran.</summary>
    public static string Shown(Action action)
    {
        // Restored in finally, so an action that throws does not leave the console redirected for
        // later tests.
        TextWriter console = Console.Out;
        var shown = new StringWriter();
        Console.SetOut(shown);
        try { action(); }
        finally { Console.SetOut(console); }
        return shown.ToString();
    }
}
