/*
 * Defines the tree of configuration nodes under ArbitragingSetting: trade options with open and
 * close flags and values, order audio with separate open and close sounds, and combo error
 * options. Below the root, each property setter stores the value and then calls
 * NotifyPropertyChanged with the property's own name, so bound views refresh after any assignment.
 * The setters do not compare old and new values, so assigning an unchanged value still raises a
 * notification.
 */
using System.ComponentModel;
using CRootGUI.Common;
using CRootGUI.Common.Utils;
using Cubic.Quotation;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The root node uses plain auto-properties, so replacing ArbitragingTrade or ComboSetting
    /// raises no change notification; only changes inside those nodes are announced.
    /// </summary>
    public class ArbitragingSetting : ConfigNode
    {
        public ArbitragingTrade ArbitragingTrade { get;set;}
        public ComboSetting ComboSetting { get; set; }
    }

    /// <summary>
    /// Open and close settings each pair a char flag with a double value; nothing here checks
    /// either, so any char and any double are kept as given.
    /// </summary>
    public class ArbitragingTrade : ConfigNode
    {
        private char openFlag;
        public char OpenFlag
        {
            get
            {
                return openFlag;
            }
            set
            {
                openFlag = value;
                // The string passed must equal the property name exactly, or listeners bound to
                // OpenFlag would not learn of the change; the same holds for every setter in this
                // file.
                NotifyPropertyChanged("OpenFlag");
            }
        }
        private double openValue;
        public double OpenValue
        {
            get
            {
                return openValue;
            }
            set
            {
                openValue = value;
                NotifyPropertyChanged("OpenValue");
            }
        }
        private char closeFlag;
        public char CloseFlag
        {
            get
            {
                return closeFlag;
            }
            set
            {
                closeFlag = value;
                NotifyPropertyChanged("CloseFlag");
            }
        }
        private double closeValue;
        public double CloseValue
        {
            get
            {
                return closeValue;
            }
            set
            {
                closeValue = value;
                NotifyPropertyChanged("CloseValue");
            }
        }
        /// <summary>
        /// Assigning a new OrderAudio announces only the OrderAudio name; listeners on the nested
        /// open or close audio nodes are not told that their parent was swapped.
        /// </summary>
        private OrderAudio orderAudio;
        public OrderAudio OrderAudio
        {
            get
            {
                return orderAudio;
            }
            set
            {
                orderAudio = value;
                NotifyPropertyChanged("OrderAudio");
            }
        }
    }

    /// <summary>
    /// Groups the open and close sound nodes; either may be null, as nothing here creates them.
    /// </summary>
    public class OrderAudio : ConfigNode
    {
        private OpenOrderAudio openOrderAudio;
        public OpenOrderAudio OpenOrderAudio
        {
            get
            {
                return openOrderAudio;
            }
            set
            {
                openOrderAudio = value;
                NotifyPropertyChanged("OpenOrderAudio");
            }
        }
        private CloseOrderAudio closeOrderAudio;
        public CloseOrderAudio CloseOrderAudio
        {
            get
            {
                return closeOrderAudio;
            }
            set
            {
                closeOrderAudio = value;
                NotifyPropertyChanged("CloseOrderAudio");
            }
        }
    }

    /// <summary>
    /// Sound settings for open orders: the chosen path, a default path, and an enabled switch whose
    /// declared default is false.
    /// </summary>
    public class OpenOrderAudio : ConfigNode
    {
        private string audioPath;
        public string AudioPath
        {
            get
            {
                return audioPath;
            }
            set
            {
                audioPath = value;
                NotifyPropertyChanged("AudioPath");
            }
        }

        private string defaultPath;
        /// <summary>
        /// DefaultPath carries NotAttribute while AudioPath does not, so code that reads that
        /// attribute can treat the two paths differently.
        /// </summary>
        [NotAttribute]
        public string DefaultPath
        {
            get
            {
                return defaultPath;
            }
            set
            {
                defaultPath = value;
                NotifyPropertyChanged("DefaultPath");
            }
        }
        private bool isEnabled;
        [DefaultValue(false)]
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }

    /// <summary>
    /// Same shape as OpenOrderAudio but a separate type, so open and close sounds can be configured
    /// and bound independently.
    /// </summary>
    public class CloseOrderAudio : ConfigNode
    {
        private string audioPath;
        public string AudioPath
        {
            get
            {
                return audioPath;
            }
            set
            {
                audioPath = value;
                NotifyPropertyChanged("AudioPath");
            }
        }

        private string defaultPath;

        [NotAttribute]
        public string DefaultPath
        {
            get
            {
                return defaultPath;
            }
            set
            {
                defaultPath = value;
                NotifyPropertyChanged("DefaultPath");
            }
        }
        private bool isEnabled;
        [DefaultValue(false)]
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }

    /// <summary>
    /// Combo error options: two switches, declared false by default, each paired with its own
    /// content string.
    /// </summary>
    public class ComboSetting : ConfigNode
    {
        private bool errorFlag;
        [DefaultValue(false)]
        public bool ErrorFlag
        {
            get
            {
                return errorFlag;
            }
            set
            {
                errorFlag = value;
                NotifyPropertyChanged("ErrorFlag");
            }
        }
        private bool errorRateFlag;
        [DefaultValue(false)]
        public bool ErrorRateFlag
        {
            get
            {
                return errorRateFlag;
            }
            set
            {
                errorRateFlag = value;
                NotifyPropertyChanged("ErrorRateFlag");
            }
        }
        /// <summary>
        /// The content fields start as empty strings rather than null, so readers get a string
        /// before any assignment; a later assignment of null is stored as is.
        /// </summary>
        private string errorContent = string.Empty;
        public string ErrorContent
        {
            get
            {
                return errorContent;
            }
            set
            {
                errorContent = value;
                NotifyPropertyChanged("ErrorContent");
            }
        }
        private string errorRateContent = string.Empty;
        public string ErrorRateContent
        {
            get
            {
                return errorRateContent;
            }
            set
            {
                errorRateContent = value;
                NotifyPropertyChanged("ErrorRateContent");
            }
        }
    }
}
