// Stand-in for the phone's XNA/Silverlight interop (Microsoft.Xna.Framework.Interop): GameTimer, the shared
// graphics device, SetSharingMode and UIElementRenderer. XNA itself is MonoGame; the Silverlight elements are not
// drawn, so UIElementRenderer gives a transparent texture.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTimerEventArgs : EventArgs
    {
        internal GameTimerEventArgs(TimeSpan totalTime, TimeSpan elapsedTime)
        {
            TotalTime = totalTime;
            ElapsedTime = elapsedTime;
        }

        public TimeSpan TotalTime { get; }
        public TimeSpan ElapsedTime { get; }
    }

    public sealed class GameTimer
    {
        private static readonly List<GameTimer> Started = new List<GameTimer>();
        private TimeSpan _total, _pending;

        public TimeSpan UpdateInterval { get; set; } = TimeSpan.FromTicks(333333);
        public event EventHandler<GameTimerEventArgs> Update;
        public event EventHandler<GameTimerEventArgs> Draw;
        public event EventHandler<EventArgs> FrameAction;

        public void Start()
        {
            if (!Started.Contains(this))
                Started.Add(this);
        }

        public void Stop() { Started.Remove(this); }

        /// <summary>The phone's part: a frame of the given length. Each started timer gets FrameAction, an Update for
        /// every UpdateInterval that has passed, and Draw.</summary>
        public static void Frame(TimeSpan elapsed)
        {
            foreach (GameTimer timer in Started.ToArray())
            {
                timer.FrameAction?.Invoke(timer, EventArgs.Empty);
                for (timer._pending += elapsed; timer._pending >= timer.UpdateInterval && Started.Contains(timer); timer._pending -= timer.UpdateInterval)
                {
                    timer._total += timer.UpdateInterval;
                    timer.Update?.Invoke(timer, new GameTimerEventArgs(timer._total, timer.UpdateInterval));
                }
                if (Started.Contains(timer))
                    timer.Draw?.Invoke(timer, new GameTimerEventArgs(timer._total, elapsed));
            }
        }
    }

    /// <summary>Hands the host window's GraphicsDevice to the app.</summary>
    public class SharedGraphicsDeviceManager : IGraphicsDeviceService
    {
        /// <summary>The phone's part: the device of the window the app is shown in.</summary>
        public static GraphicsDevice Device;

        public SharedGraphicsDeviceManager()
        {
            Current = this;
            GraphicsDevice = Device;
        }

        public static SharedGraphicsDeviceManager Current { get; private set; }
        public GraphicsDevice GraphicsDevice { get; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public event EventHandler<EventArgs> DeviceCreated;
        public event EventHandler<EventArgs> DeviceDisposing;
        public event EventHandler<EventArgs> DeviceReset;
        public event EventHandler<EventArgs> DeviceResetting;
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public static class GraphicsDeviceExtensions
    {
        /// <summary>XNA always draws here: Silverlight has no renderer to share the screen with.</summary>
        public static void SetSharingMode(this GraphicsDevice device, bool enabled) { }
    }

    public class UIElementRenderer
    {
        public UIElementRenderer(UIElement rootElement, int textureWidth, int textureHeight)
        {
            Texture = new Texture2D(SharedGraphicsDeviceManager.Current.GraphicsDevice, textureWidth, textureHeight);
            Texture.SetData(new Color[textureWidth * textureHeight]);
        }

        public Texture2D Texture { get; }
        public void Render() { }
    }
}
