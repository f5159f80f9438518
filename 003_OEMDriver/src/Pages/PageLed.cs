/*
 * Holds the state of an LED settings page: the selected region and color, the color picker, effect
 * and region sub-pages, and a list of custom colors. The device is reached as an LED through a
 * cast, and the color text raises a change notice for bindings.
 */
namespace OEMDriver.Pages
{
    using BelteTor;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using UiLibrary;

    using LangLib;

    using OEMDriver.Pages.PageModule;

    public class PageLed : NavigationPage
    {
        public override PageIndex PageId => PageIndex.Led;

        protected int _currentRegionId;
        protected PageColorPicker _pageColorPicker;
        protected double _normalWidth;
        protected PageLedEffect _pageLedEffect;
        protected PageLedRegion[] _pageRegions;

        protected enum ColorChangeCause { ClickColorBlock, PickColor, SelectCustomColor, AddCustomColor, DeleteCustomColor };

        /// <summary>
        /// None is -1 so it sits apart from the 0-based values Random (0) and Custom (1).
        /// </summary>
        protected enum ColorSelecteMode { None = -1, Random,Custom };
        protected int _currentColorId;
        private Color _currentColor; 
        protected Color _customColor;
        protected ObservableCollection<Color> _obscCustomColor = new ObservableCollection<Color>();

        private String _currentColorString = Global.COLOR_THEME.ToString();

        public PageLed() { }

        protected BelteTor.ILed _currentLed
        {
            // The as cast gives null when the device does not implement ILed, so callers must
            // check for null.
            get => _device as BelteTor.ILed;
        }

        public Color CurrentColor
        {
            get => _currentColor;
            set => _currentColor = value;
        }

        public String CurrentColorString
        {
            get => _currentColorString;
            set
            {
                // Setting the same text again sends no notice, so bindings refresh only on a real
                // change.
                if (value != _currentColorString)
                {
                    _currentColorString = value;
                    NotifyPropertyChanged("CurrentColorString");
                }
            }
        }
    }
}
