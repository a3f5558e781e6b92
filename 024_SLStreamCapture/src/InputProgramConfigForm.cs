/*
 * Dialog that lets the user pick one input program of a graph and choose which of its streams to
 * use. The caller sets Graph, ProgramIndex and optionally InputProgram before showing it. On load
 * the graph's programs are parsed into the combo box and the one matching ProgramIndex is
 * preselected. Choosing a program lists its streams by PID and type, with a check box for each
 * usage flag. OK copies every row into the parallel Pids and UsageFlags lists and requires at
 * least one checked video stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using SLGraphClient;

namespace SLStreamCapture
{
	public partial class InputProgramConfigForm : Form
	{
		/// <summary>
		/// Compared with the text of the type column in btnOk_Click.
		/// </summary>
		const string cMajorTypeVideo = "Video";
		
		private SLGInputProgram m_inputProgram;
		public SLGInputProgram InputProgram
		{
			get { return m_inputProgram; }
			set { m_inputProgram = value; }
		}
		private uint m_programIndex = 0;
		public uint ProgramIndex
		{
			get { return m_programIndex; }
			set { m_programIndex = value; }
		}
		
		/// <summary>
		/// Holds one PID per list row, including unchecked rows; the entry at the same index in
		/// m_usageFlags holds its check state.
		/// </summary>
		private List<uint> m_pids = new List<uint>();
		public List<uint> Pids
		{
			get { return m_pids; }
		}
		
		private List<bool> m_usageFlags = new List<bool>();
		public List<bool> UsageFlags
		{
			get { return m_usageFlags; }
		}
		
		private SLGGraph m_graph = null;
		public SLGGraph Graph
		{
			get { return m_graph; }
			set { m_graph = value; }
		}
		private SLGInputDevice m_inputDevice = null;
		public SLGInputDevice InputDevice
		{
			get { return m_inputDevice; }
			set { m_inputDevice = value; }
		}
		
		public InputProgramConfigForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			
			initCtrls();
		}
		 /// <summary>
		 /// Column 0 holds the PID and column 1 the stream type; btnOk_Click reads the type through
		 /// SubItems[1].
		 /// </summary>
		 void initCtrls()
		{
			this.pidView.Columns.Add(Properties.Resources.ResourceManager.GetString("InputProgramPIDColumn"));
			this.pidView.Columns.Add(Properties.Resources.ResourceManager.GetString("InputProgramTypeColumn"));
		}
		void InputProgramConfigForm_Load(object sender, EventArgs e)
		{
			// Without a graph there is nothing to list, so the dialog closes as cancelled.
			if (null == m_graph)
			{
				DialogResult = System.Windows.Forms.DialogResult.Cancel;
				Close();
				return;
			}
			if (0 != m_graph.ParseProgram())
			{
				MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_InputProgram_Parse"),
			               	this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				DialogResult = System.Windows.Forms.DialogResult.Cancel;
				Close();
				return;
			}
			var enumer = m_graph.GetProgramsEnumerator();
			enumer.Reset();
			SLGProgram selectedProg = null;
			int progCount = 0;
			while (enumer.MoveNext())
			{
				progCount++;
				cmbBoxProgNumber.Items.Add(enumer.Current);
				if (enumer.Current.Index == this.ProgramIndex)
				{
					selectedProg = enumer.Current;
				}
			}
			// If no program has Index equal to ProgramIndex, this is null, nothing is selected and
			// the stream list stays empty.
			cmbBoxProgNumber.SelectedItem = selectedProg;
			// No programs: the user is told and the dialog closes as cancelled.
			if (0 == progCount)
			{
				MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_NoInputPrograms"),
			               	this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				DialogResult = System.Windows.Forms.DialogResult.Cancel;
				Close();
			}
		}
		
		void cmbBoxProgNumber_SelectedValueChanged(object sender, EventArgs e)
		{
			SLGProgram selectedProg = cmbBoxProgNumber.SelectedItem as SLGProgram;
			pidView.Items.Clear();
			if (null != selectedProg)
			{
				IEnumerator<SLGStream> enumer = null;
				// When the chosen program is the caller's InputProgram, its streams are listed
				// with their current usage flags; any other program shows the parsed program's own
				// streams.
				if (this.InputProgram != null && this.InputProgram.Index == selectedProg.Index)
				{
					this.ProgramIndex = selectedProg.Index;
					enumer = this.InputProgram.GetStreamsEnumerator();
				}
				else
				{
					this.ProgramIndex = selectedProg.Index;
					enumer = selectedProg.GetStreamsEnumerator();
				}
				enumer.Reset();
				while (enumer.MoveNext())
				{
					ListViewItem lvi = new ListViewItem();
					lvi.Text = enumer.Current.PID.ToString();
					lvi.Checked = enumer.Current.UsageFlag;
					lvi.SubItems.Add(enumer.Current.MajorType);
					pidView.Items.Add(lvi);
				}
			}
		}
		void btnOk_Click(object sender, EventArgs e)
		{
			m_pids.Clear();
			m_usageFlags.Clear();
			bool bVideoStream = false;
			foreach (ListViewItem lvi in pidView.Items)
			{
				// The PID text came from PID.ToString, so it parses back to the same value.
				m_pids.Add(uint.Parse(lvi.Text));
				if (lvi.Checked && lvi.SubItems[1].Text == cMajorTypeVideo)
				{
					bVideoStream = true;
				}
				m_usageFlags.Add(lvi.Checked);
			}
			// With no checked video stream the dialog stays open, although Pids and UsageFlags
			// already hold this attempt's rows.
			if(!bVideoStream)
			{
				MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_Pid_NoSelected"),
			               	this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}
	}
}
