using LangLibrary;
using System.Windows;

namespace OEMDriver
{
    /// <summary>
    /// PageSettingsAbout.xaml 的交互逻辑: the program's name and version.
    /// </summary>
    public partial class PageSettingsAbout : NavigationPage
    {
        public override PageIndex PageId { get { return PageIndex.Settings; } }

        public PageSettingsAbout()
        {
            this.InitializeComponent();

            this.Loaded += PageSettingsAbout_Loaded;
        }

        /// <summary>
        /// Filled on every load, so the texts follow a language switch made on the general page.
        /// </summary>
        private void PageSettingsAbout_Loaded(object sender, RoutedEventArgs e)
        {
            lbName.Content = Global.MainWnd != null ? Global.MainWnd.Title : string.Empty;
            // Global.SwVersion packs the four version parts one per byte, most significant first.
            lbVersion.Content = string.Format("{0} : {1:D}.{2:D}.{3:D}.{4:D}", LangLibrary.Language.GetText(LangKey.Version),
                (Global.SwVersion >> 24) & 0xFF, (Global.SwVersion >> 16) & 0xFF, (Global.SwVersion >> 8) & 0xFF, Global.SwVersion & 0xFF);
        }
    }
}
