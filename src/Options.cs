using System;
using System.ComponentModel;

namespace NewtonCradle
{
    /// <summary>
    /// The game's options, kept between runs; the panel's switches bind to them.
    /// </summary>
    public class Options : INotifyPropertyChanged
    {
        /// <summary>
        /// Cause the UI to re-display when data changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Strength of gravity, as a share of the phone's
        /// </summary>
        private float _gravity;
        public float Gravity
        {
            get { return _gravity; }
            set
            {
                if (_gravity != value)
                {
                    _gravity = value;
                    NotifyPropertyChanged("Gravity");
                }
            }
        }

        /// <summary>
        /// Play a clack when balls collide
        /// </summary>
        private bool _playSounds;
        public bool PlaySounds
        {
            get { return _playSounds; }
            set
            {
                if (_playSounds != value)
                {
                    _playSounds = value;
                    NotifyPropertyChanged("PlaySounds");
                }
            }
        }

        /// <summary>
        /// Draw each ball's mass along its rope
        /// </summary>
        private bool _showMass;
        public bool ShowMass
        {
            get { return _showMass; }
            set
            {
                if (_showMass != value)
                {
                    _showMass = value;
                    NotifyPropertyChanged("ShowMass");
                }
            }
        }

        /// <summary>
        /// Draw the acceleration and velocity of each ball
        /// </summary>
        private bool _showVectors;
        public bool ShowVectors
        {
            get { return _showVectors; }
            set
            {
                if (_showVectors != value)
                {
                    _showVectors = value;
                    NotifyPropertyChanged("ShowVectors");
                }
            }
        }

        /// <summary>
        /// Let the accelerometer turn gravity
        /// </summary>
        private bool _useSensor;
        public bool UseSensor
        {
            get { return _useSensor; }
            set
            {
                if (_useSensor != value)
                {
                    _useSensor = value;
                    NotifyPropertyChanged("UseSensor");
                }
            }
        }

        /// <summary>
        /// How many balls hang in the cradle
        /// </summary>
        private int _ballCount;
        public int BallCount
        {
            get { return _ballCount; }
            set
            {
                if (_ballCount != value)
                {
                    _ballCount = value;
                    NotifyPropertyChanged("BallCount");
                }
            }
        }

        /// <summary>
        /// The simulation is stopped
        /// </summary>
        private bool _isPaused;
        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    NotifyPropertyChanged("IsPaused");
                }
            }
        }
    }
}
