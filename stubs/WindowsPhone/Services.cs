// Stand-in for the services of the Windows Phone 7.1 SDK that Newton's Cradle uses: the store and e-mail tasks
// (which print what they were asked to show: the store and mail apps are not here), the licence (always a trial
// unless a test's own call says otherwise), the ad control (shows nothing), the accelerometer (raised every frame
// with the reading the phone sets) and IsolatedStorageSettings (kept in a file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public void Show() { Console.WriteLine("Marketplace details: " + (ContentIdentifier ?? "this app")); }
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public void Show() { Console.WriteLine("Marketplace search: " + SearchTerms); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Console.WriteLine("Marketplace review: this app"); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public void Show() { Console.WriteLine("E-mail to " + To + ": " + Subject); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        /// <summary>Unpaid: only a test's own call may set it otherwise.</summary>
        internal static bool Trial = true;
        public bool IsTrial() { return Trial; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : FrameworkElement
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReading
    {
        public Vector3 Acceleration { get; internal set; }
    }

    public class SensorReadingEventArgs<T> : EventArgs
    {
        public T SensorReading { get; internal set; }
    }

    public class Accelerometer
    {
        private static readonly List<Accelerometer> Started = new List<Accelerometer>();

        /// <summary>The phone's part: what the device reads, in g; upright in landscape-left at first.</summary>
        public static Vector3 Reading = new Vector3(-1, 0, 0);

        public event EventHandler<SensorReadingEventArgs<AccelerometerReading>> CurrentValueChanged;

        public void Start()
        {
            if (!Started.Contains(this))
                Started.Add(this);
        }

        public void Stop() { Started.Remove(this); }

        /// <summary>The phone's part: every started sensor reports the reading, once a frame.</summary>
        public static void Frame()
        {
            foreach (Accelerometer sensor in Started.ToArray())
                sensor.CurrentValueChanged?.Invoke(sensor, new SensorReadingEventArgs<AccelerometerReading> { SensorReading = new AccelerometerReading { Acceleration = Reading } });
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>Values kept in a file under the user's data folder: Save() writes them (XmlSerializer), the first use reads them.</summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static IsolatedStorageSettings _applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Read()); }
        }

        private static string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IsolatedStorage",
                    Application.Current.GetType().Assembly.GetName().Name, "ApplicationSettings.xml");
            }
        }

        public bool Contains(string key) { return ContainsKey(key); }

        public void Save()
        {
            var settings = new XElement("Settings");
            foreach (KeyValuePair<string, object> setting in this)
            {
                var value = new XDocument();
                using (var writer = value.CreateWriter())
                    new XmlSerializer(setting.Value.GetType()).Serialize(writer, setting.Value);
                settings.Add(new XElement("Setting", new XAttribute("Key", setting.Key), new XAttribute("Type", setting.Value.GetType().AssemblyQualifiedName), value.Root));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            settings.Save(FilePath);
        }

        private static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            if (File.Exists(FilePath))
                foreach (XElement setting in XElement.Load(FilePath).Elements())
                    settings[(string)setting.Attribute("Key")] = new XmlSerializer(Type.GetType((string)setting.Attribute("Type"))).Deserialize(setting.Elements().Single().CreateReader());
            return settings;
        }
    }
}
