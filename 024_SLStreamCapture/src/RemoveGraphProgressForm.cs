/*
 * Deletes each scheduled task whose task name contains the base graph name followed by
 * GraphOperationHelper.SpecSymbol, one per timer tick, together with the server graph of the same
 * name. Load collects the matching schedule tasks once into scheduleTasksToDelete. onTimer then
 * removes them in order, using m_progressIndex both as the cursor and as the progress bar's value.
 * The timer is stopped when the form closes and is disposed with the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SLGraphClient;

namespace SLStreamCapture {
    public class RemoveGraphProgressForm : Form {
        /// <summary>
        /// Snapshot taken in Load; tasks added to the scheduler afterwards are not picked up.
        /// </summary>
        private List<SLGScheduleTask> scheduleTasksToDelete = new List<SLGScheduleTask>();
        private Timer m_timer = new Timer();
        private int m_progressIndex = 0;
        private string m_baseGraphName;
        private MainForm m_mainForm;
        private SLGServer m_server;

        private IContainer components = null;
        private Button btnCancel;
        private ProgressBar progressBar;

        public RemoveGraphProgressForm(MainForm mainForm, SLGServer server, string baseGraphName) {
            InitializeComponent();
            m_mainForm = mainForm;
            m_server = server;
            m_baseGraphName = baseGraphName;
        }

        private void onTimer(Object myObject, EventArgs myEventArgs) {
            if (m_progressIndex >= scheduleTasksToDelete.Count) {
                m_timer.Stop();
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }

            SLGScheduleTask taskToDelete = scheduleTasksToDelete[m_progressIndex];
            SLGTask task = taskToDelete.Task;
            // The schedule entry is removed first. The graph and the scheduler task are deleted
            // only if the server still returns a graph by the task's name.
            m_mainForm.Scheduler.Schedule.RemoveTask(taskToDelete);
            SLGGraph graphToDelete = null;
            m_server.GetGraphByName(task.Name, out graphToDelete);
            if (graphToDelete != null) {
                m_server.UpdateGraphs();
                // Polls for Stopped, refreshing the server's graphs every 500 ms. i runs from 1 to
                // 19, so there are at most 19 sleeps, about 9.5 seconds. The sleeps block the UI
                // thread. Deletion follows whether or not Stopped was reached.
                for (int i = 1; graphToDelete != null && graphToDelete.State != SLGGraphState.Stopped; i++) {
                    if (i >= 20) {
                        break;
                    }
                    System.Threading.Thread.Sleep(500);
                    m_server.UpdateGraphs();
                }

                m_server.DeleteGraph(task.Name);
                m_mainForm.Scheduler.DeleteTask(task.Name);
            }

            // The index advances whether or not a graph was found, and the timer keeps running
            // through this tick.
            progressBar.Value = m_progressIndex;
            m_progressIndex++;
        }

        private void RemoveGraphProgressForm_Load(object sender, EventArgs e) {
            // The base name must be non-empty; otherwise only SpecSymbol would be left as the text
            // to match.
            if (m_mainForm == null || String.IsNullOrEmpty(m_baseGraphName) || m_server == null) {
                throw new NullReferenceException();
            }

            IEnumerator<SLGScheduleTask> scheduleTaskEnumerator = m_mainForm.Scheduler.Schedule.GetTaskEnumerator();
            for (scheduleTaskEnumerator.Reset(); scheduleTaskEnumerator.MoveNext();) {
                // Uses Contains, not StartsWith, so a name holding base name + SpecSymbol anywhere
                // matches.
                if (scheduleTaskEnumerator.Current.Task.Name.Contains(m_baseGraphName + GraphOperationHelper.SpecSymbol)) {
                    scheduleTasksToDelete.Add(scheduleTaskEnumerator.Current);
                }
            }

            progressBar.Minimum = 0;
            // Same range rule as the bar value: the maximum is Count - 1, and an empty list gives
            // 0 and an immediate close on the first tick.
            progressBar.Maximum = scheduleTasksToDelete.Count - 1 < 0 ? 0 : scheduleTasksToDelete.Count - 1;

            m_timer.Tick += new EventHandler(onTimer);
            m_timer.Interval = 1500;
            this.FormClosed += delegate { m_timer.Stop(); };
            m_timer.Start();
        }

        private void btnCancel_Click_1(object sender, EventArgs e) {
            m_timer.Stop();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            if (disposing) {
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(106, 28);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click_1);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(1, 1);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(282, 23);
            this.progressBar.TabIndex = 2;
            // 
            // RemoveGraphProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 53);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoveGraphProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Removing graphs...";
            this.Load += new System.EventHandler(this.RemoveGraphProgressForm_Load);
            this.ResumeLayout(false);
        }
    }
}
