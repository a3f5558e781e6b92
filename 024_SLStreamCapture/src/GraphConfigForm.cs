/*
 * Lets the user pick an input and an output device type of one server and edit each one's
 * configuration in a property grid. The caller sets Scheduler, Server and, if wanted, the device
 * names and configurations before showing the form. On load the server's device types fill both
 * combo boxes and the named ones are selected. Changing a selection replaces the grid with that
 * type's default configuration. OK copies the selected display names and the grids' XML back into
 * the same properties, so after Cancel they still hold what the caller set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SLGraphClient;
using SLStreamCapture.PropertyGrid;

namespace SLStreamCapture
{
    /// <summary>
    /// Picks the input and the output device of a capture graph among the server's device types
    /// and edits their settings in property grids. A device set before the form is shown keeps its
    /// configuration; choosing another type starts from that type's default configuration.
    /// </summary>
    public class GraphConfigForm : Form
    {
        /// <summary>
        /// Passed as the second ObjectClass argument for every grid object built here, for both
        /// devices.
        /// </summary>
        private const string SectionTag = "Settings";

        private ComboBox cmbInputDevice;
        private ComboBox cmbOutputDevice;
        private System.Windows.Forms.PropertyGrid gridInputDevice;
        private System.Windows.Forms.PropertyGrid gridOutputDevice;
        private SLGScheduler m_scheduler;
        private string m_server;
        private string m_inputDeviceName;
        private string m_inputDeviceConfig;
        private string m_outputDeviceName;
        private string m_outputDeviceConfig;

        public GraphConfigForm()
        {
            Text = "Graph configuration";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(640, 440);

            GroupBox grpInput = createDevicePanel(Properties.Resources.Title_InputDevice, new Point(12, 12), out cmbInputDevice, out gridInputDevice);
            cmbInputDevice.Name = "cmbInputDevice";
            GroupBox grpOutput = createDevicePanel(Properties.Resources.Title_OutputDevice, new Point(326, 12), out cmbOutputDevice, out gridOutputDevice);
            cmbOutputDevice.Name = "cmbOutputDevice";
            // Selecting an item, by the user or by fillDevices during Load, shows that type's
            // default configuration; fillDevices relies on this running first and then overrides
            // it.
            cmbInputDevice.SelectedIndexChanged += delegate { showDefaultConfig(cmbInputDevice, gridInputDevice); };
            cmbOutputDevice.SelectedIndexChanged += delegate { showDefaultConfig(cmbOutputDevice, gridOutputDevice); };

            Controls.AddRange(new Control[] { grpInput, grpOutput });
            // The casts below rely on AddOkCancel having set AcceptButton and CancelButton; Bottom
            // and Right anchoring keeps both buttons in the corner when the form is resized.
            DialogLayout.AddOkCancel(this, 472, 406, new EventHandler(btnOk_Click));
            ((Control)AcceptButton).Anchor = ((Control)CancelButton).Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // no default button: Enter stays with the property grids
            AcceptButton = null;
            Load += new EventHandler(GraphConfigForm_Load);
        }

        /// <summary>
        /// Must be set before the form is shown: Load asks it for the server and shows an error
        /// when it is null.
        /// </summary>
        public SLGScheduler Scheduler
        {
            get { return m_scheduler; }
            set { m_scheduler = value; }
        }

        /// <summary>Name of the server whose device types are offered.</summary>
        public string Server
        {
            get { return m_server; }
            set { m_server = value; }
        }

        /// <summary>
        /// Matched against each device type's DisplayName on load; after OK it holds the selected
        /// type's DisplayName.
        /// </summary>
        public string InputDeviceName
        {
            get { return m_inputDeviceName; }
            set { m_inputDeviceName = value; }
        }

        /// <summary>
        /// XML shown in the input grid when the named type is found; after OK it is the grid's XML,
        /// or null when the grid holds no ObjectClass.
        /// </summary>
        public string InputDeviceConfig
        {
            get { return m_inputDeviceConfig; }
            set { m_inputDeviceConfig = value; }
        }

        public string OutputDeviceName
        {
            get { return m_outputDeviceName; }
            set { m_outputDeviceName = value; }
        }

        public string OutputDeviceConfig
        {
            get { return m_outputDeviceConfig; }
            set { m_outputDeviceConfig = value; }
        }

        /// <summary>
        /// Builds a 302 by 384 group with a combo box and, below it at y 50, a grid filling the
        /// rest; the group stretches only vertically, and the grid follows it.
        /// </summary>
        private static GroupBox createDevicePanel(string title, Point location, out ComboBox cmbDevice, out System.Windows.Forms.PropertyGrid grid)
        {
            GroupBox group = new GroupBox();
            group.Text = title;
            group.Location = location;
            group.Size = new Size(302, 384);
            group.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            cmbDevice = new ComboBox();
            // DropDownList allows no typed text, so SelectedItem is one of the added device types
            // or null; DisplayMember lists them by DisplayName.
            cmbDevice.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbDevice.DisplayMember = "DisplayName";
            cmbDevice.Location = new Point(8, 20);
            cmbDevice.Size = new Size(286, 21);
            grid = new System.Windows.Forms.PropertyGrid();
            grid.Location = new Point(8, 50);
            grid.Size = new Size(286, 326);
            grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            group.Controls.Add(cmbDevice);
            group.Controls.Add(grid);
            return group;
        }

        private void GraphConfigForm_Load(object sender, EventArgs e)
        {
            SLGServer server = null;
            // Any failure here leaves both combo boxes empty, so OK can only report the missing
            // input device.
            if (m_scheduler == null || m_scheduler.GetServer(m_server, out server) != 0 || server == null)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, m_server), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IEnumerator types = null;
            server.GetInputDevicesEnumenator(out types);
            fillDevices(cmbInputDevice, gridInputDevice, types, m_inputDeviceName, m_inputDeviceConfig);
            types = null;
            server.GetOutputDevicesEnumenator(out types);
            fillDevices(cmbOutputDevice, gridOutputDevice, types, m_outputDeviceName, m_outputDeviceConfig);
        }

        private void fillDevices(ComboBox cmbDevice, System.Windows.Forms.PropertyGrid grid, IEnumerator types, string name, string config)
        {
            while (types != null && types.MoveNext())
            {
                SLGDeviceType type = types.Current as SLGDeviceType;
                if (type != null)
                {
                    cmbDevice.Items.Add(type);
                    if (type.DisplayName == name)
                    {
                        // Setting SelectedItem raises SelectedIndexChanged, which puts the type's
                        // default configuration in the grid; the saved config assigned next
                        // replaces it, and a null config keeps the default. With two types of the
                        // same DisplayName the last one ends up selected.
                        cmbDevice.SelectedItem = type;
                        if (config != null)
                        {
                            grid.SelectedObject = new ObjectClass(config, SectionTag, false);
                        }
                    }
                }
            }
        }

        private void showDefaultConfig(ComboBox cmbDevice, System.Windows.Forms.PropertyGrid grid)
        {
            SLGDeviceType type = cmbDevice.SelectedItem as SLGDeviceType;
            string config = null;
            if (type != null)
            {
                // A type whose GetConfiguration gives null leaves the grid empty.
                type.GetConfiguration(out config);
            }
            grid.SelectedObject = config == null ? null : new ObjectClass(config, SectionTag, false);
        }

        private static string getConfig(System.Windows.Forms.PropertyGrid grid)
        {
            ObjectClass settings = grid.SelectedObject as ObjectClass;
            return settings == null ? null : settings.GetXml();
        }

        /// <summary>
        /// Both devices must be chosen before anything is copied; when a check fails the form stays
        /// open and the properties are unchanged. Setting DialogResult closes the modal form.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (cmbInputDevice.SelectedItem == null)
            {
                MessageBox.Show(Properties.Resources.Err_NoInputDevice, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (cmbOutputDevice.SelectedItem == null)
            {
                MessageBox.Show(Properties.Resources.Err_NoOutputDevice, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_inputDeviceName = ((SLGDeviceType)cmbInputDevice.SelectedItem).DisplayName;
            m_inputDeviceConfig = getConfig(gridInputDevice);
            m_outputDeviceName = ((SLGDeviceType)cmbOutputDevice.SelectedItem).DisplayName;
            m_outputDeviceConfig = getConfig(gridOutputDevice);
            DialogResult = DialogResult.OK;
        }
    }
}
