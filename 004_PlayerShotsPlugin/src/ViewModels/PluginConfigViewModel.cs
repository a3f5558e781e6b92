/*
 * Holds the plug-in's settings as bindable properties with defaults. Each setter goes through Set,
 * which raises PropertyChanged only when the value really changes. Clone gives a copy that does
 * not carry the original's listeners. Load and Save find the properties by reflection, so every
 * public property with a setter is stored as an XML attribute, converted with the invariant
 * culture. Plugin has no setter, so it is never stored, and any new settable property must have a
 * type that Convert.ChangeType can build from a string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;

namespace PlayerShotsPlugin.ViewModels
{
    /// <summary>
    /// The plug-in's settings: template, database address, statistics file, the marker images of
    /// made and missed shots, the court size in statistics units, the court's four corners on the
    /// screen (upper/lower, left/right) and the marker's offset to its centre. Saved as attributes
    /// of the plug-in element.
    /// </summary>
    public class PluginConfigViewModel : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Shared by reference with every clone made by Clone.
        /// </summary>
        private readonly PlayerShotsPlugin _plugin;

        private string _xamlFile = string.Empty;
        private string _databaseAddr = "net.tcp://localhost:4765/SLSportDataBase/";
        private string _statFile = string.Empty;
        private string _madeFile = string.Empty;
        private string _missFile = string.Empty;
        /// <summary>
        /// Court size in statistics units, kept apart from the screen coordinates below.
        /// </summary>
        private int _courtWidth = 28;
        private int _courtHeight = 15;
        /// <summary>
        /// The defaults form a trapezoid: the upper edge runs from x 160 to 560 at y 300, and the
        /// wider lower edge from 60 to 660 at y 520.
        /// </summary>
        private double _ulx = 160, _uly = 300, _urx = 560, _ury = 300, _dlx = 60, _dly = 520, _drx = 660, _dry = 520;
        private double _ballDx = 8, _ballDy = 8;
        private bool _showPreview = true;

        public PluginConfigViewModel(PlayerShotsPlugin plugin)
        {
            _plugin = plugin;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PlayerShotsPlugin Plugin { get { return _plugin; } }

        public string XamlFile { get { return _xamlFile; } set { Set(ref _xamlFile, value); } }
        public string DatabaseAddr { get { return _databaseAddr; } set { Set(ref _databaseAddr, value); } }
        public string StatFile { get { return _statFile; } set { Set(ref _statFile, value); } }
        public string MadeFile { get { return _madeFile; } set { Set(ref _madeFile, value); } }
        public string MissFile { get { return _missFile; } set { Set(ref _missFile, value); } }
        public int CourtWidth { get { return _courtWidth; } set { Set(ref _courtWidth, value); } }
        public int CourtHeight { get { return _courtHeight; } set { Set(ref _courtHeight, value); } }
        public double ULX { get { return _ulx; } set { Set(ref _ulx, value); } }
        public double ULY { get { return _uly; } set { Set(ref _uly, value); } }
        public double URX { get { return _urx; } set { Set(ref _urx, value); } }
        public double URY { get { return _ury; } set { Set(ref _ury, value); } }
        public double DLX { get { return _dlx; } set { Set(ref _dlx, value); } }
        public double DLY { get { return _dly; } set { Set(ref _dly, value); } }
        public double DRX { get { return _drx; } set { Set(ref _drx, value); } }
        public double DRY { get { return _dry; } set { Set(ref _dry, value); } }
        public double BallDx { get { return _ballDx; } set { Set(ref _ballDx, value); } }
        public double BallDy { get { return _ballDy; } set { Set(ref _ballDy, value); } }
        public bool ShowPreview { get { return _showPreview; } set { Set(ref _showPreview, value); } }

        /// <summary>
        /// CallerMemberName fills name with the calling property, so setting ULX from 160 to 170
        /// raises PropertyChanged("ULX"). Setting it to 160 again raises nothing.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public object Clone()
        {
            // MemberwiseClone also copies the event's delegate field, so without the next line the
            // copy would notify the original's subscribers.
            PluginConfigViewModel copy = (PluginConfigViewModel)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        /// <summary>An attribute that is missing or does not parse keeps the current value.</summary>
        public void Load(XmlElement element)
        {
            if (element == null)
            {
                return;
            }
            foreach (var property in GetType().GetProperties())
            {
                // Properties without a setter, such as Plugin, and attributes that are absent are
                // skipped, so those values stay as they are.
                if (!property.CanWrite || !element.HasAttribute(Attribute(property.Name)))
                {
                    continue;
                }
                try
                {
                    // The invariant culture means "12.5" parses as a double on any machine. Only
                    // FormatException is swallowed; an int attribute outside int's range throws
                    // OverflowException, which reaches the caller.
                    property.SetValue(this, Convert.ChangeType(element.GetAttribute(Attribute(property.Name)), property.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                }
            }
        }

        public void Save(XmlElement element)
        {
            if (element == null)
            {
                return;
            }
            foreach (var property in GetType().GetProperties())
            {
                if (property.CanWrite)
                {
                    // Written with the invariant culture, so doubles use '.' and bools become
                    // "True" or "False", which Load parses back.
                    element.SetAttribute(Attribute(property.Name), Convert.ToString(property.GetValue(this), CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>The database address is saved as "DataBaseAddr", as the other plug-ins do.</summary>
        private static string Attribute(string propertyName)
        {
            // The same mapping is used when loading and when saving, so both directions use one
            // attribute name.
            return propertyName == "DatabaseAddr" ? "DataBaseAddr" : propertyName;
        }
    }
}
