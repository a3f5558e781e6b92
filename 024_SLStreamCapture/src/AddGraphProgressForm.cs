/*
 * Walks a list of files one per timer tick. For each file it asks MainForm to create a sub-graph
 * of the base graph, then adds that graph's task to the scheduler between the file's start and
 * stop times. The caller constructs the form, sets FilesNames, StartDateTimes and StopDateTimes,
 * then shows it; Load checks those lists and starts the timer. The three lists are read in step
 * through m_progressIndex, and the progress bar follows that index. Each path in the code that
 * closes the form sets DialogResult.Cancel, including reaching the end of the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SLGraphClient;

namespace SLStreamCapture {
    public class AddGraphProgressForm : Form {
        private Timer m_timer = new Timer();
        private MainForm m_mainForm;
        private SLGServer m_server;
        private SLGGraph m_baseGraph;
        private List<string> m_filesNames;
        private List<DateTime> m_startDateTimes;
        private List<DateTime> m_stopDateTimes;
        /// <summary>
        /// Position in the three parallel lists of the file the next tick handles; it moves on
        /// after a success and after a failure the user chose to skip.
        /// </summary>
        private int m_progressIndex;

        private IContainer components = null;
        private ProgressBar progressBar;
        private Button btnCancel;

        public MainForm MainForm {
            get { return m_mainForm; }
        }

        public SLGServer Server {
            get { return m_server; }
        }

        public SLGGraph BaseGraph {
            get { return m_baseGraph; }
        }

        /// <summary>
        /// Must be set before the form loads, like StartDateTimes and StopDateTimes; Load throws if
        /// any of them is still null.
        /// </summary>
        public List<string> FilesNames {
            set { m_filesNames = value; }
        }

        public List<DateTime> StartDateTimes {
            set { m_startDateTimes = value; }
        }

        public List<DateTime> StopDateTimes {
            set { m_stopDateTimes = value; }
            get { return m_stopDateTimes; }
        }

        public AddGraphProgressForm(MainForm mainForm, SLGServer server, SLGGraph graph) {
            InitializeComponent();
            m_server = server;
            m_baseGraph = graph;
            m_mainForm = mainForm;
        }

        /// <summary>
        /// Handles one file per tick. Example with three files: ticks handle indexes 0, 1 and 2 and
        /// set the bar to 0, 1 and 2, its maximum. The fourth tick finds the index equal to Count
        /// and closes the form.
        /// </summary>
        private void onTimer(Object myObject, EventArgs myEventArgs) {
            if (m_progressIndex >= m_filesNames.Count) {
                m_timer.Stop();
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }

            // Stopped while the file is processed because a message box runs its own message loop,
            // and a running timer would fire more ticks inside it; each path that carries on
            // restarts it.
            m_timer.Stop();
            SLGGraph createdGraph;
            // A nonzero return from createSubGraph or a null graph counts as failure. The user
            // then chooses to skip this file and go on (Yes) or to stop the whole run (No).
            if (m_mainForm.createSubGraph(m_server, m_baseGraph,  m_filesNames[m_progressIndex], out createdGraph) != 0 || createdGraph == null) {
                if (MessageBox.Show(String.Format(Properties.Resources.Err_Graph_CreateForFile_Qst, m_filesNames[m_progressIndex]), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.No) {
                    m_timer.Stop();
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
                // Skipping still advances the bar and the index, so the failed file is not
                // retried.
                progressBar.Value = m_progressIndex;
                m_progressIndex++;
                m_timer.Start();
                return;
            }
            
            SLGScheduleTask scheduleTask = null;
            if (m_mainForm.Scheduler.Schedule.AddTask(createdGraph.Task, m_startDateTimes[m_progressIndex], m_stopDateTimes[m_progressIndex], false, out scheduleTask) != 0 || scheduleTask == null) {
                // Scheduling failed, so the scheduler task and the server graph named after the
                // created graph are deleted before the user is asked. On Yes, control falls
                // through to the shared advance below.
                m_mainForm.Scheduler.DeleteTask(createdGraph.Name);
                m_server.DeleteGraph(createdGraph.Name);
                if (MessageBox.Show(String.Format(Properties.Resources.Err_Graph_CreateForFile_Qst, m_filesNames[m_progressIndex]), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.No) {
                    m_timer.Stop();
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
            }

            progressBar.Value = m_progressIndex;
            m_progressIndex++;
            m_timer.Start();
        }

        private void AddGraphProgressForm_Load(object sender, EventArgs e) {
            // The constructor arguments must be non-null and the caller must have set all three
            // lists; otherwise Load throws before the timer starts.
            if (m_startDateTimes == null || m_stopDateTimes == null || m_filesNames == null || m_baseGraph == null || m_server == null || m_mainForm == null) {
                throw new NullReferenceException();
            }

            // The lists are indexed together, so their counts must be equal.
            if (m_startDateTimes.Count != m_stopDateTimes.Count || m_stopDateTimes.Count != m_filesNames.Count) {
                throw new ArgumentException();
            }

            progressBar.Minimum = 0;
            // The maximum is Count - 1 because the bar is set to the index of the file just
            // handled. An empty list gives 0, and the first tick closes the form.
            progressBar.Maximum = m_filesNames.Count - 1 < 0 ? 0 : m_filesNames.Count - 1;

            m_timer.Tick += new EventHandler(onTimer);
            // Ticks are 1.5 seconds apart, so each file waits at least that long before it is
            // processed.
            m_timer.Interval = 1500;
            m_timer.Start();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            m_timer.Stop();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Stops the timer however the form is closed, so no tick runs against a closed form.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) {
            m_timer.Stop();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(2, 1);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(282, 23);
            this.progressBar.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(106, 28);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AddGraphProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 53);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddGraphProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Adding graphs...";
            this.Load += new System.EventHandler(this.AddGraphProgressForm_Load);
            this.ResumeLayout(false);
        }
    }
}
