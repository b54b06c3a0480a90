// Stand-in for the trading client platform's common library (CRootGUI.Common and its Helpers,
// Utils and Converters namespaces). The real library is not available; this holds only what the
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;

namespace CRootGUI.Common
{
    public abstract class NotifyObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    /// <summary>
    /// An observable collection whose changes are made under one lock, so readers and writers on
    /// several threads see whole changes.
    /// </summary>
    public class RWObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object sync = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (sync) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (sync) base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            lock (sync) base.ClearItems();
        }
    }

    /// <summary>
    /// An exact decimal number for money sums; RealValue is its value as a double.
    /// </summary>
    public struct ExDouble
    {
        private readonly decimal value;

        public ExDouble(double value)
        {
            this.value = (decimal)value;
        }

        private ExDouble(decimal value)
        {
            this.value = value;
        }

        public double RealValue
        {
            get { return (double)value; }
        }

        public static implicit operator ExDouble(double value) { return new ExDouble(value); }
        public static explicit operator double(ExDouble value) { return value.RealValue; }
        public static ExDouble operator +(ExDouble a, ExDouble b) { return new ExDouble(a.value + b.value); }
        public static ExDouble operator -(ExDouble a, ExDouble b) { return new ExDouble(a.value - b.value); }
        public static ExDouble operator *(ExDouble a, ExDouble b) { return new ExDouble(a.value * b.value); }
        public static ExDouble operator /(ExDouble a, ExDouble b) { return new ExDouble(a.value / b.value); }
        public static bool operator ==(ExDouble a, ExDouble b) { return a.value == b.value; }
        public static bool operator !=(ExDouble a, ExDouble b) { return a.value != b.value; }
        public static bool operator >(ExDouble a, ExDouble b) { return a.value > b.value; }
        public static bool operator <(ExDouble a, ExDouble b) { return a.value < b.value; }

        public override bool Equals(object obj) { return obj is ExDouble && ((ExDouble)obj).value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString("0.##"); }
    }
}

namespace CRootGUI.Common.Utils
{
    /// <summary>
    /// The platform writes a node's simple values as XML attributes; a property marked so is
    /// written as an element instead. XmlSerializer here writes every value as an element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotAttribute : Attribute
    {
    }

    /// <summary>
    /// One node of the platform's config tree.
    /// </summary>
    public abstract class ConfigNode : INotifyPropertyChanged
    {
        /// <summary>
        /// A new node starts from its defaults; a node read from the file then takes the values
        /// written there (XmlSerializer writes no value equal to its default).
        /// </summary>
        protected ConfigNode()
        {
            ApplyDefaults();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Finds the first node of type T in this node's subtree, this node included.
        /// </summary>
        public void GetNodeInAppConfig<T>(out T node) where T : ConfigNode
        {
            node = Find(this, typeof(T)) as T;
        }

        private static ConfigNode Find(ConfigNode from, Type type)
        {
            if (from == null)
                return null;
            if (type.IsInstanceOfType(from))
                return from;
            foreach (PropertyInfo property in from.GetType().GetProperties())
            {
                if (typeof(ConfigNode).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0)
                {
                    ConfigNode found = Find((ConfigNode)property.GetValue(from, null), type);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        private void ApplyDefaults()
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                var attribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
                if (attribute != null && property.CanWrite)
                    property.SetValue(this, Convert.ChangeType(attribute.Value, property.PropertyType), null);
            }
        }
    }

    /// <summary>
    /// The root of a plug-in's config, kept as one XML file.
    /// </summary>
    public abstract class AppConfigRoot : ConfigNode
    {
        [XmlIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// Reads the file, or gives a new config with its defaults when there is none.
        /// </summary>
        public static T Load<T>(string filePath) where T : AppConfigRoot, new()
        {
            T config;
            if (File.Exists(filePath))
            {
                using (var stream = File.OpenRead(filePath))
                    config = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            else
            {
                config = new T();
            }
            config.FilePath = filePath;
            return config;
        }

        public void Save()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(FilePath))
                new XmlSerializer(GetType()).Serialize(stream, this);
        }
    }
}

namespace CRootGUI.Common.Helpers
{
    public static class XamlHelper
    {
        /// <summary>
        /// A pack URI of a XAML file compiled into the calling assembly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Uri GetRelativeUri(string path, UriKind kind)
        {
            string assembly = Assembly.GetCallingAssembly().GetName().Name;
            return new Uri("/" + assembly + ";component/" + path.Replace('\\', '/'), kind);
        }
    }

    public static class DateTimeHelper
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// The platform's numeric times: yyyyMMdd or yyyyMMddHHmmss.
        /// </summary>
        public static DateTime ToDateTime(long value)
        {
            string text = value.ToString();
            return DateTime.ParseExact(text, text.Length == 8 ? "yyyyMMdd" : "yyyyMMddHHmmss", null);
        }

        public static long ToLong(DateTime value)
        {
            return long.Parse(value.ToString("yyyyMMddHHmmss"));
        }
    }

    public static class CommonDispatcher
    {
        /// <summary>
        /// The UI thread's dispatcher: the application's when there is one.
        /// </summary>
        public static System.Windows.Threading.Dispatcher Dispatcher
        {
            get
            {
                var application = System.Windows.Application.Current;
                return application != null ? application.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
            }
        }
    }
}

namespace CRootGUI.Common.Converters
{
    /// <summary>
    /// A converter that the platform's grouped views configure.
    /// </summary>
    public interface IConvertGroupItem
    {
        object Parameter { get; set; }

        Type FromType { get; set; }

        Type TargetType { get; set; }
    }
}
