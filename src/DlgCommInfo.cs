/*
 * Shows a fixed dialog that runs one data exchange on a background Java thread and reports its
 * progress, task log and errors. The constructor binds a command to the certificate database
 * connection and starts a one-second timer, whose first tick calls execComm; the Continue button
 * calls it again. execComm starts InnerThread, which locks the buttons, sends and receives through
 * the object from CommFactory, may run a module upgrade and a license reload, then unlocks the
 * buttons. The worker calls back into the dialog, and the methods that touch controls move
 * themselves onto the UI thread through invoked. Task text and error text build up in two strings,
 * and the tab control switches the text box between them.
 */
namespace telberix
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    public class DlgCommInfo : Form
    {
        /// <summary>
        /// When true, the Close button first offers the received announcements before the dialog
        /// closes.
        /// </summary>
        public bool bPublicInfo = false;
        public int nShow = 0;
        public string CertInfo = "";
        public string strSN = "";
        public string strCN = "";
        private string strName = "";
        private int nDirectMode = 0;
        /// <summary>
        /// Task log shown on the first tab; showMessage and showWarning append to it and
        /// clearMessage empties it.
        /// </summary>
        private string strTask = "";
        /// <summary>
        /// Error log shown in red on the second tab; the showError overloads append to it.
        /// </summary>
        private string strError = "";
        /// <summary>
        /// Bound to the certificate database connection in the constructor and released when the
        /// dialog closes.
        /// </summary>
        private com.ms.wfc.data.Command stmt = null;
        private com.ms.wfc.data.Recordset rtst = null;
        private Button btnContinue;
        private ProgressBar pgbStatus;
        private TabPage tabPage2;
        private TabControl tabControl;
        private TabPage tabPage1;
        private TextBox txtInfo;
        private Button btnClose;
        private Label lblInfo;
        private Label lblTitle;
        private Timer timerShow;
        private IContainer components;

        public DlgCommInfo(string strTitle, int nDirectMode)
        {
            InitializeComponent();
            stmt = new com.ms.wfc.data.Command();
            stmt.setActiveConnection(ClsDataBaseCert.getConn());
            showTitle(strTitle);
            this.nDirectMode = nDirectMode;
            // The timer fires once after 1000 ms and its handler disables it, so the exchange
            // starts only after the dialog has had time to appear.
            timerShow.Enabled = true;
        }

        public virtual void execComm()
        {
            // Looks for a live thread with the worker's name and returns at once if one exists, so
            // a second click cannot start a parallel exchange; each thread name is printed to
            // standard output along the way.
            int nCount = java.lang.Thread.activeCount();
            java.lang.Thread[] threads = new java.lang.Thread[nCount];
            int nFound = java.lang.Thread.enumerate(threads);
            for (int i = 0; i < nFound; i++)
            {
                java.lang.System.@out.println(threads[i].getName());
                if (threads[i].getName() == "DlgCommInfo$InnerThread")
                {
                    return;
                }
            }
            // Runs on the UI thread (timer tick or button click), so the logs and the progress bar
            // are reset directly before the new worker starts.
            clearMessage();
            InnerThread thread = new InnerThread(this, this);
            thread.start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnContinue = new Button();
            this.btnClose = new Button();
            this.pgbStatus = new ProgressBar();
            this.tabControl = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.txtInfo = new TextBox();
            this.lblInfo = new Label();
            this.lblTitle = new Label();
            this.timerShow = new Timer(this.components);
            this.tabControl.SuspendLayout();
            this.SuspendLayout();
            // btnContinue
            this.btnContinue.Location = new Point(324, 5);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new Size(88, 23);
            this.btnContinue.TabIndex = 3;
            this.btnContinue.TabStop = false;
            this.btnContinue.Text = "继续(&T)";
            this.btnContinue.Click += new EventHandler(this.btnContinue_Click);
            // btnClose
            this.btnClose.Location = new Point(324, 34);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(88, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.TabStop = false;
            this.btnClose.Text = "关闭(&C)";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // pgbStatus
            this.pgbStatus.Location = new Point(8, 63);
            this.pgbStatus.Name = "pgbStatus";
            this.pgbStatus.Size = new Size(404, 16);
            this.pgbStatus.TabIndex = 5;
            // tabControl
            this.tabControl.Controls.AddRange(new Control[] { this.tabPage1, this.tabPage2 });
            this.tabControl.ItemSize = new Size(84, 25);
            this.tabControl.Location = new Point(4, 96);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(411, 40);
            this.tabControl.TabIndex = 6;
            this.tabControl.SelectedIndexChanged += new EventHandler(this.tabControl_SelectedIndexChanged);
            // tabPage1
            this.tabPage1.Location = new Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new Size(403, 7);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "  任务信息  ";
            // tabPage2
            this.tabPage2.Location = new Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new Size(403, 7);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "  错误信息  ";
            // txtInfo
            this.txtInfo.AutoSize = false;
            this.txtInfo.BackColor = SystemColors.Window;
            this.txtInfo.Location = new Point(4, 126);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ScrollBars = ScrollBars.Vertical;
            this.txtInfo.Size = new Size(411, 242);
            this.txtInfo.TabIndex = 7;
            this.txtInfo.Text = "";
            this.txtInfo.KeyPress += new KeyPressEventHandler(this.txtInfo_KeyPress);
            // lblInfo
            this.lblInfo.Location = new Point(11, 32);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(304, 23);
            this.lblInfo.TabIndex = 9;
            this.lblInfo.TextAlign = ContentAlignment.MiddleCenter;
            // lblTitle
            this.lblTitle.Location = new Point(11, 8);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(304, 23);
            this.lblTitle.TabIndex = 8;
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // timerShow
            this.timerShow.Interval = 1000;
            this.timerShow.Tick += new EventHandler(this.timerShow_Tick);
            // DlgCommInfo
            this.AutoScaleBaseSize = new Size(6, 14);
            this.ClientSize = new Size(419, 375);
            this.Controls.AddRange(new Control[] {
                this.lblInfo,
                this.lblTitle,
                this.txtInfo,
                this.tabControl,
                this.pgbStatus,
                this.btnClose,
                this.btnContinue });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgCommInfo";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "正在进行数据传输";
            this.Closing += new CancelEventHandler(this.DlgCommInfo_Closing);
            this.Closed += new EventHandler(this.DlgCommInfo_Closed);
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Called from the worker thread, runs the method on the dialog's own thread instead and
        /// returns true, so controls are only touched by the thread that made them.
        /// </summary>
        private bool invoked(MethodInvoker method)
        {
            if (!InvokeRequired) return false;
            Invoke(method);
            return true;
        }

        public virtual void setName(string strName)
        {
            this.strName = strName;
        }

        public virtual void setDirectMode(int nDirectMode)
        {
            this.nDirectMode = nDirectMode;
        }

        public virtual void LockForm()
        {
            // Both buttons stay disabled while the worker runs, and the Closing handler reads
            // btnContinue.Enabled to refuse closing during that time.
            if (invoked(delegate { LockForm(); })) return;
            btnContinue.Enabled = false;
            btnClose.Enabled = false;
        }

        public virtual void UnlockForm()
        {
            if (invoked(delegate { UnlockForm(); })) return;
            btnContinue.Enabled = true;
            btnClose.Enabled = true;
        }

        public virtual void showTitle(string strTitle)
        {
            lblTitle.Text = strTitle;
        }

        public virtual Label getLable()
        {
            return null;
        }

        public virtual void showMessage(string strInfo)
        {
            if (invoked(delegate { showMessage(strInfo); })) return;
            lblInfo.ForeColor = Color.Black;
            lblInfo.Text = strInfo;
            // A lone line break is appended as it is, to leave a blank line; other text becomes
            // one entry, e.g. "A" adds " >> A\r\n".
            if (strInfo == "\r\n")
            {
                strTask = strTask + strInfo;
            }
            else
            {
                strTask = strTask + " >> " + strInfo + "\r\n";
            }
            txtInfo.ForeColor = Color.Black;
            txtInfo.Text = strTask;
        }

        public virtual void showStatusMessage(string strInfo)
        {
            lblInfo.ForeColor = Color.Black;
            lblInfo.Text = strInfo;
        }

        public virtual void showWarning(string strInfo)
        {
            if (invoked(delegate { showWarning(strInfo); })) return;
            // Uses the same log format as showMessage; only the status label turns blue, and the
            // log text stays black.
            lblInfo.ForeColor = Color.Blue;
            lblInfo.Text = strInfo;
            if (strInfo == "\r\n")
            {
                strTask = strTask + strInfo;
            }
            else
            {
                strTask = strTask + " >> " + strInfo + "\r\n";
            }
            txtInfo.ForeColor = Color.Black;
            txtInfo.Text = strTask;
        }

        public virtual void showError(int errorCode, string errorDetail, string errorPos)
        {
            // Adds a block made of a blank line and then position, code and detail lines, each
            // prefixed " >> "; nothing is displayed until the second tab is shown.
            string strMsg = "\r\n >> 错误位置：" + errorPos + "\r\n"
                + " >> 错误代码：" + errorCode + "\r\n"
                + " >> 错误信息：" + errorDetail + "\r\n";
            strError = strError + strMsg;
        }

        public virtual void showError(string errorCode, string errorDetail, string errorPos)
        {
            string strMsg = "\r\n >> 错误位置：" + errorPos + "\r\n"
                + " >> 错误代码：" + errorCode + "\r\n"
                + " >> 错误信息：" + errorDetail + "\r\n";
            strError = strError + strMsg;
        }

        public virtual void setShowPos(int nPos)
        {
            if (invoked(delegate { setShowPos(nPos); })) return;
            int nIndex = tabControl.SelectedIndex;
            // Selecting a different tab lets tabControl_SelectedIndexChanged refresh the text box;
            // when the tab is already selected that event does not fire, so the text is refreshed
            // here.
            if (nIndex == nPos)
            {
                if (nIndex == 0)
                {
                    txtInfo.ForeColor = Color.Black;
                    txtInfo.Text = strTask;
                }
                else
                {
                    txtInfo.ForeColor = Color.Red;
                    txtInfo.Text = strError;
                }
            }
            else
            {
                tabControl.SelectedIndex = nPos;
            }
        }

        public virtual void clearMessage()
        {
            tabControl.SelectedIndex = 0;
            pgbStatus.Value = 0;
            txtInfo.Text = "";
            strTask = "";
            strError = "";
        }

        public virtual void showProgress(int nValue)
        {
            if (invoked(delegate { showProgress(nValue); })) return;
            // ProgressBar rejects a Value outside Minimum..Maximum, so setProgress should set the
            // maximum before values are reported.
            pgbStatus.Value = nValue;
        }

        public virtual void setProgress(int nValue)
        {
            if (invoked(delegate { setProgress(nValue); })) return;
            pgbStatus.Maximum = nValue;
        }

        public virtual void execUpgrade()
        {
            // Invoke waits for completion, so a worker calling this stays blocked until the
            // upgrade dialog closes.
            if (invoked(delegate { execUpgrade(); })) return;
            // Passes copies that hold only the ID and version of each current module to the
            // upgrade dialog.
            java.util.Vector moduleList = new java.util.Vector();
            java.util.Vector currentList = GlobalParam.getModuleList();
            int nSize = currentList.size();
            for (int i = 0; i < nSize; i++)
            {
                ModuleInfoStruct current = (ModuleInfoStruct) currentList.elementAt(i);
                ModuleInfoStruct module = new ModuleInfoStruct();
                module.ModuleID = current.ModuleID;
                module.ModuleVersion = current.ModuleVersion;
                moduleList.addElement(module);
            }
            DlgUpgradeProc dlg = new DlgUpgradeProc(moduleList, DlgUpgradeProc.TYPE_UPGRADE);
            dlg.ShowDialog();
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            execComm();
        }

        private void DlgCommInfo_Closing(object sender, CancelEventArgs e)
        {
            // Closing is refused while btnContinue is disabled, that is, between LockForm and
            // UnlockForm while a worker runs.
            e.Cancel = !btnContinue.Enabled;
        }

        private void DlgCommInfo_Closed(object sender, EventArgs e)
        {
            stmt = null;
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedIndex == 0)
            {
                txtInfo.ForeColor = Color.Black;
                txtInfo.Text = strTask;
            }
            else
            {
                txtInfo.ForeColor = Color.Red;
                txtInfo.Text = strError;
            }
        }

        private void txtInfo_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marks every key press as handled, so typed characters never reach the log box.
            e.Handled = true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            if (bPublicInfo)
            {
                MessageBox.Show(this, "收到新的公告信息，浏览公告", "公告提醒", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // If the connection cannot be opened, the dialog stays open and the announcements
                // are not shown.
                if (GlobalParam.openCommConn() != 0)
                {
                    return;
                }
                DlgPublicInfo dlg = new DlgPublicInfo(this, DlgPublicInfo.PUBLICINFO);
                dlg.ShowDialog();
            }
            Close();
        }

        private void timerShow_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick runs only once; Invalidate and Update repaint the dialog
            // before the exchange begins.
            timerShow.Enabled = false;
            Invalidate();
            Update();
            execComm();
        }

        /// <summary>
        /// Worker for one exchange; execComm passes the same dialog as both owner and frmParent.
        /// </summary>
        public class InnerThread : java.lang.Thread
        {
            private DlgCommInfo frmParent;
            private DlgCommInfo owner;

            public InnerThread(DlgCommInfo owner, DlgCommInfo frmParent)
            {
                this.owner = owner;
                // execComm detects a running worker by this exact name, so the name must match
                // that check.
                setName("DlgCommInfo$InnerThread");
                this.frmParent = frmParent;
            }

            public override void run()
            {
                frmParent.LockForm();
                CommInterface comm = CommFactory.Create(frmParent);
                // Form calls go through Invoke because this code runs off the UI thread.
                frmParent.Invoke(new MethodInvoker(frmParent.Show));
                frmParent.Invoke(new MethodInvoker(frmParent.Update));
                // If initialisation fails, the buttons are unlocked, the error tab is shown and no
                // data is sent.
                int nResult = comm.InitComm();
                if (nResult != 0)
                {
                    frmParent.UnlockForm();
                    frmParent.setShowPos(1);
                    return;
                }

                // Modes 1, 2 and 3 each send, and then receive only if sending returned 0; any
                // other mode skips both and goes straight to ClearComm. A nonzero result switches
                // to the error tab.
                int nMode = frmParent.nDirectMode;
                if (nMode == 1)
                {
                    nResult = comm.SendData();
                    if (nResult == 0)
                    {
                        nResult = comm.ReceiveData();
                    }
                    if (nResult != 0)
                    {
                        frmParent.setShowPos(1);
                    }
                }
                else if (nMode == 2)
                {
                    nResult = comm.SendData();
                    if (nResult == 0)
                    {
                        nResult = comm.ReceiveData();
                    }
                    if (nResult != 0)
                    {
                        frmParent.setShowPos(1);
                    }
                }
                else if (nMode == 3)
                {
                    nResult = comm.SendData();
                    if (nResult == 0)
                    {
                        nResult = comm.ReceiveData();
                    }
                    if (nResult != 0)
                    {
                        frmParent.setShowPos(1);
                    }
                }
                comm.ClearComm();

                string strCount = comm.Get_strRspCount();
                // An empty count is reported as 0.
                if (strCount == "")
                {
                    strCount = "0";
                }
                string strMsg = "收到" + strCount + "条回执信息";
                frmParent.showMessage(strMsg);

                // When an upgrade is pending, the upgrade dialog runs if the UUG_CTL switch is on;
                // otherwise it runs only if the error file exists, and that file is deleted
                // afterwards.
                if (GlobalParam.getNeedUpgrade())
                {
                    frmParent.showMessage("\r\n");
                    strMsg = "共收到：" + strCount + "条回执";
                    frmParent.showWarning(strMsg);
                    string strErrFile = GlobalParam.getCurrentDir() + "\\NTDownload\\errtemp.xml";
                    if (GlobalFunc.getSwitchState("telberix", "UUG_CTL", false))
                    {
                        owner.execUpgrade();
                    }
                    else if (File.Exists(strErrFile))
                    {
                        owner.execUpgrade();
                        File.Delete(strErrFile);
                    }
                    // The pending flag is cleared whatever the license download returns.
                    GlobalParam.setNeedUpgrade(false);
                    try
                    {
                        // An exception counts as a failed download (-1); a success marks the
                        // license for upgrade, and a license marked so has its file deleted before
                        // loadLicense runs.
                        nResult = DlgUpgradeProc.downloadLicense();
                    }
                    catch (Exception)
                    {
                        nResult = -1;
                    }
                    if (nResult == 0)
                    {
                        GlobalParam.setLicenseNeedUpgrade(true);
                    }
                    if (GlobalParam.getLicenseNeedUpgrade())
                    {
                        File.Delete(GlobalParam.strLicenseFile);
                    }
                    GlobalParam.loadLicense();
                }

                frmParent.UnlockForm();
                // After an upgrade, nResult holds the license download result rather than the send
                // and receive result, so a failed download also shows the error tab.
                if (nResult != 0)
                {
                    frmParent.setShowPos(1);
                }
            }
        }
    }
}
