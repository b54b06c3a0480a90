using System.Windows;
using Cubic.Wizard;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The alert settings: the open and close rules with their sounds, and the combo error limits.
    /// Edits go straight to GlobalInfo.Config's nodes; OK saves them.
    /// </summary>
    public partial class ArbitragingSettingWindow : WindowBase
    {
        public ArbitragingSettingWindow()
        {
            InitializeComponent();
            // Missing nodes are created, so ArbitragingInfo and Combo find them from now on.
            ArbitragingConfig config = GlobalInfo.Config;
            config.ArbitragingSetting = config.ArbitragingSetting ?? new ArbitragingSetting();
            ArbitragingSetting setting = config.ArbitragingSetting;
            setting.ArbitragingTrade = setting.ArbitragingTrade ?? new ArbitragingTrade();
            setting.ComboSetting = setting.ComboSetting ?? new ComboSetting();
            ArbitragingTrade trade = setting.ArbitragingTrade;
            trade.OrderAudio = trade.OrderAudio ?? new OrderAudio();
            trade.OrderAudio.OpenOrderAudio = trade.OrderAudio.OpenOrderAudio ?? new OpenOrderAudio();
            trade.OrderAudio.CloseOrderAudio = trade.OrderAudio.CloseOrderAudio ?? new CloseOrderAudio();
            DataContext = setting;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            GlobalInfo.Config.Save();
            Window.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
        }
    }
}
