using ToolLibrary;

namespace UiLibrary
{
    /// <summary>
    /// One entry of a menu list: an icon name, the shown text and the entry's id.
    /// </summary>
    public class MenuItemData : NotificationBase
    {
        public MenuItemData(string icon, string text, int id)
        {
            Icon = icon;
            Text = text;
            ID = id;
        }

        public string Icon { get; }

        public string Text { get; }

        public int ID { get; }

        /// <summary>
        /// A list without an item template shows the text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
