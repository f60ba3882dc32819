/*
 * Holds one cradle ball's mass, position, velocity and optional custom color, and implements
 * INotifyPropertyChanged so bound UI can refresh. A custom color can be set as text through
 * BackgroundColor or as a brush through SetBackground. Either way the text and the cached brush
 * are kept in step, and both BallBackground and BallForeground are notified. With no custom brush,
 * the two brush getters fall back to the phone theme's accent and foreground resources.
 * BallForeground picks white or dark gray text from the background's weighted brightness.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows;
using Color = System.Windows.Media.Color;

namespace NewtonCradle
{
    /// <summary>
    /// A Ball that stores its own Position, Velocity and Mass.
    /// </summary>
    public class Ball : INotifyPropertyChanged
    {
        /// <summary>
        /// Cause the UI to re-display when data changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged only when a handler is attached, so with no subscribers a change
		/// is silent.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// The mass of the ball in grams
        /// </summary>
        private int _mass;
        public int Mass
        {
            get { return _mass; }
            set
            {
                // Assigning the current mass again raises no notification.
                if (_mass != value)
                {
                    _mass = value;
                    NotifyPropertyChanged("Mass");
                }
            }
        }

        /// <summary>
        /// The current Position of the ball, relative to its Start Position.
        /// </summary>
        private Vector2 _position;
        /// <summary>
        /// Position and Velocity raise no change notification, so bindings to them are not
        /// refreshed when they change.
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set
            {
                _position = value;                
            }
        }

        /// <summary>
        /// The current Velocity of the ball
        /// </summary>
        private Vector2 _velocity;
        public Vector2 Velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
            }
        }

        /// <summary>
        /// Users can customize the ball colors
        /// </summary>
        private SolidColorBrush _ballBackground;
        private string _backgroundColor;
        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                if (_backgroundColor != null)
                {
                    // "#ff3300ff"
                    Color newColor = new Color();
                    newColor.A = 255;
                    // Reads the text as "#aarrggbb": characters 3–4, 5–6 and 7–8 are hex red,
                    // green and blue. The alpha pair is skipped and alpha is forced to 255. For
                    // example, "#ff3300ff" gives R=0x33=51, G=0, B=0xff=255. Shorter or non-hex
                    // text makes Substring or Convert.ToByte throw.
                    newColor.R = Convert.ToByte(this._backgroundColor.Substring(3, 2), 16 );
                    newColor.G = Convert.ToByte(this._backgroundColor.Substring(5, 2), 16 );
                    newColor.B = Convert.ToByte(this._backgroundColor.Substring(7, 2), 16 );
                    this._ballBackground = new SolidColorBrush(newColor);
                }
                else
                {
                    // Null clears the custom color, so both brush getters return theme resources
                    // again.
                    _ballBackground = null;
                }
                // Both names are raised because the foreground is derived from the background.
                NotifyPropertyChanged("BallBackground");
                NotifyPropertyChanged("BallForeground");
            }
        }

        /// <summary>
        /// The brush must be non-null, since its Color is read immediately.
        /// </summary>
        public void SetBackground(SolidColorBrush brush)
        {
            _ballBackground = brush;
            // Keeps the text form in step with the brush, so BackgroundColor reflects the new
            // color.
            _backgroundColor = brush.Color.ToString();
            NotifyPropertyChanged("BallBackground");
            NotifyPropertyChanged("BallForeground");
        }

        public SolidColorBrush BallBackground
        {
            get 
            {
                // Get custom color on this ball
                if (_ballBackground != null)
                    return _ballBackground;

                SolidColorBrush retVal = null;
                try
                {
                    // Any exception from the resource lookup is swallowed and null is returned.
                    // The as-cast also yields null if the resource isn't a SolidColorBrush.
                    retVal = (Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush);
                }
                catch ( Exception ) { }
                // Return default theme color
                return retVal;
            }
        }

        /// <summary>
        /// XmlIgnore keeps this derived brush out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public Brush BallForeground
        {
            get
            {
                if (_ballBackground != null)
                {
                    // Choose foreground contrast
                    Color color = _ballBackground.Color;
                    // Weighted brightness uses 0.2126, 0.7152 and 0.0722. Pure blue (0,0,255)
                    // gives about 18 (below 170), so the text is white. Yellow (255,255,0) gives
                    // about 237, so the text is dark gray (31,31,31).
                    double intensity = 0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B;
                    if( intensity < 170 )
                        return new SolidColorBrush(Colors.White);
                    else
                        return new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
                }
                else
                {
                    Brush retVal = null;
                    try
                    {
                        retVal = (Application.Current.Resources["PhoneForegroundBrush"] as Brush);
                    }
                    catch (Exception) { }
                    // Return default theme foreground
                    return retVal;
                }
            }
        }

        /// <summary>
        /// New Ball constructor
        /// </summary>
        public Ball()
        {
        }

    }

}
