/*
 * Extends a menu entry with a checked and an enabled state, both of which store through the
 * inherited SetValue when changed.
 */
namespace UiLibrary
{
    /// <summary>
    /// Menu entry that can also be checked and disabled.
    /// </summary>
    public class MenuItemDataEx : MenuItemData
    {
        private bool _isChecked;
        private bool _isEnabled;

        /// <summary>
        /// Without the optional arguments the entry starts unchecked and enabled; the initial
        /// values are written to the fields directly, not through SetValue.
        /// </summary>
        public MenuItemDataEx(string icon, string text, int id, bool isChecked = false, bool isEnabled = true)
            : base(icon, text, id)
        {
            _isChecked = isChecked;
            _isEnabled = isEnabled;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetValue(ref _isChecked, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetValue(ref _isEnabled, value); }
        }
    }
}
