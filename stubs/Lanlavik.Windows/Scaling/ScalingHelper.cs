// Stand-in for the maker's framework class Lanlavik.Windows.Scaling.ScalingHelper: the physical size of the screen, which
// the map's scale rests on, and the zoom of the screens. Windows gives no physical size here: it is the screen's diagonal at 96 pixels an inch until set.
using System;
using System.ComponentModel;
using System.Windows;

namespace Lanlavik.Windows.Scaling
{
    public class ScalingHelper : INotifyPropertyChanged
    {
        private static double _scaleFactor = 100d;

        /// <summary>The one instance, which tells of the changes of the screen size and zoom.</summary>
        public static ScalingHelper Instance { get; } = new ScalingHelper();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Diagonal of the primary screen, in inches.</summary>
        public static double ScreenSize
        {
            get => _screenSize;
            set
            {
                if (_screenSize == value)
                    return;
                _screenSize = value;
                Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs(nameof(ScreenSize)));
            }
        }

        private static double _screenSize =
            Math.Sqrt(SystemParameters.PrimaryScreenWidth * SystemParameters.PrimaryScreenWidth + SystemParameters.PrimaryScreenHeight * SystemParameters.PrimaryScreenHeight) / 96d;

        /// <summary>The zoom of the application's screens, in percent (100: none).</summary>
        public static double ScaleFactor
        {
            get => _scaleFactor;
            set
            {
                if (_scaleFactor == value)
                    return;
                _scaleFactor = value;
                Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs(nameof(ScaleFactor)));
                // The total zoom the map controls undo (see InverseTotalScaleFactor) changes with it.
                Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs("TotalScaleFactor"));
            }
        }

        /// <summary>The inverse of the screens' zoom: the map controls are laid out with it, so that they are not zoomed a
        /// second time (0.8 at a zoom of 125 %).</summary>
        public static double InverseTotalScaleFactor => 100d / ScaleFactor;
    }
}
