/*
 * Starts from the device manager's current mux and demux names and types. The dropdowns list only
 * the input and output device types that match the demux and mux type and subtype constants. On
 * OK, each side's type is worked out from the chosen display name. The caller should read MuxType,
 * DemuxType, MuxName and DemuxName after a true DialogResult; otherwise they keep the values read
 * from the device manager.
 */
using System.Windows;
using SLGraphClient;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// Chooses the demultiplexer and the multiplexer of the working graph among the server's demux
    /// and mux device types (network or ASI boards). The saved choice is preselected.
    /// </summary>
    public partial class MuxTypeWindow : Window
    {
        private DeviceManager.eMuxDemuxType _muxType;
        private DeviceManager.eMuxDemuxType _demuxType;
        private string _muxName;
        private string _demuxName;

        public MuxTypeWindow(DeviceManager deviceMgr)
        {
            InitializeComponent();
            _muxType = deviceMgr.MuxType;
            _demuxType = deviceMgr.DemuxType;
            _muxName = deviceMgr.MuxName;
            _demuxName = deviceMgr.DemuxName;

            foreach (SLGDeviceType type in deviceMgr.InputDeviceTypes)
            {
                if (type.DeviceType == DeviceManager._cInputDemuxDeviceType && type.DeviceSubtype == DeviceManager._cInputDemuxDeviceSubtype)
                {
                    cmbDemux.Items.Add(type);
                    // The first matching type is selected as a fallback, and a type whose name
                    // equals the saved demux name, ignoring case, replaces it. If several match,
                    // the last one wins.
                    if (string.Compare(type.DisplayName, _demuxName, true) == 0 || cmbDemux.SelectedItem == null)
                    {
                        cmbDemux.SelectedItem = type;
                    }
                }
            }
            foreach (SLGDeviceType type in deviceMgr.OutputDeviceTypes)
            {
                if (type.DeviceType == DeviceManager._cOutputMuxDeviceType && type.DeviceSubtype == DeviceManager._cOutputMuxDeviceSubtype)
                {
                    cmbMux.Items.Add(type);
                    // Unlike the demux list, the saved mux name is compared case-sensitively.
                    if (type.DisplayName == _muxName || cmbMux.SelectedItem == null)
                    {
                        cmbMux.SelectedItem = type;
                    }
                }
            }
        }

        public DeviceManager.eMuxDemuxType MuxType
        {
            get { return _muxType; }
        }

        public DeviceManager.eMuxDemuxType DemuxType
        {
            get { return _demuxType; }
        }

        public string MuxName
        {
            get { return _muxName; }
        }

        public string DemuxName
        {
            get { return _demuxName; }
        }

        /// <summary>
        /// The network device types are NET; every other accepted type is an ASI board.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SLGDeviceType demux = cmbDemux.SelectedItem as SLGDeviceType;
            SLGDeviceType mux = cmbMux.SelectedItem as SLGDeviceType;
            // When either list is empty, OK does nothing and the window stays open.
            if (demux == null || mux == null)
            {
                return;
            }
            _demuxName = demux.DisplayName;
            // NET only when the name equals the NET demux device name, ignoring case; for example,
            // any other board name gives ASI.
            _demuxType = string.Compare(_demuxName, DeviceManager._cInputNETDemuxDeviceName, true) == 0
                ? DeviceManager.eMuxDemuxType.NET : DeviceManager.eMuxDemuxType.ASI;
            _muxName = mux.DisplayName;
            _muxType = string.Compare(_muxName, DeviceManager._cOutputNETMuxDeviceName, true) == 0
                ? DeviceManager.eMuxDemuxType.NET : DeviceManager.eMuxDemuxType.ASI;
            DialogResult = true;
        }
    }
}
