using System;
using System.Reflection;
using System.Windows;
using CRootGUI.Common.Utils;
using Cubic.Wizard;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The alert settings: the open and close rules with their sounds, and the combo error limits.
    /// Edits are made on a copy; OK copies them into GlobalInfo.Config's nodes and saves them.
    /// </summary>
    public partial class ArbitragingSettingWindow : WindowBase
    {
        private readonly ArbitragingSetting edited = new ArbitragingSetting();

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
            CopyNode(setting, edited);
            DataContext = edited;
        }

        /// <summary>
        /// Copies every value of a node into another of its type, node by node, so the nodes that
        /// ArbitragingInfo and Combo listen to stay the same objects.
        /// </summary>
        private static void CopyNode(ConfigNode from, ConfigNode to)
        {
            foreach (PropertyInfo property in from.GetType().GetProperties())
            {
                object value = property.GetValue(from, null);
                if (value is ConfigNode)
                {
                    var node = (ConfigNode)property.GetValue(to, null) ?? (ConfigNode)Activator.CreateInstance(property.PropertyType);
                    CopyNode((ConfigNode)value, node);
                    value = node;
                }
                property.SetValue(to, value, null);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CopyNode(edited, GlobalInfo.Config.ArbitragingSetting);
            GlobalInfo.Config.Save();
            Window.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
        }
    }
}
