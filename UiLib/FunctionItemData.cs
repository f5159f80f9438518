using ToolLibrary;

namespace UiLibrary
{
    /// <summary>
    /// One entry of a function list: its id, the resource key of its text and of its normal and
    /// selected images, and whether it can be chosen.
    /// </summary>
    public class FunctionItemData : NotificationBase
    {
        private bool _isEnabled;

        public FunctionItemData(int id, string textKey, string normalImageKey, string selectedImageKey, bool isEnabled)
        {
            ID = id;
            TextKey = textKey;
            NormalImageKey = normalImageKey;
            SelectedImageKey = selectedImageKey;
            _isEnabled = isEnabled;
        }

        public int ID { get; }

        public string TextKey { get; }

        public string NormalImageKey { get; }

        public string SelectedImageKey { get; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetValue(ref _isEnabled, value); }
        }
    }
}
