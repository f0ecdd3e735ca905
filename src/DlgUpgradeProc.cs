/*
 * Once shown, the dialog asks the server whether each listed module has a newer build. It saves a
 * newer build as ModuleID.dll in the program's folder, stores the version the server names in
 * ModuleInfo and appends one result line per module; one module's failure becomes its line and the
 * loop goes on. download also serves downloadLicense, which puts the licence into NTDownload,
 * where GlobalParam.loadLicense picks it up.
 */
namespace telberix
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;

    /// <summary>
    /// 模块升级：显示后向申报中心询问每个模块的新版本，下载并记录新版本号，每个模块一行结果
    /// </summary>
    public class DlgUpgradeProc : Form
    {
        public const int TYPE_UPGRADE = 1;
        private java.util.Vector modules;
        private int nType;
        private com.ms.wfc.data.Command stmt;
        private TextBox txtInfo;
        private Button btnClose;

        public DlgUpgradeProc(java.util.Vector modules, int nType)
        {
            InitializeComponent();
            this.modules = modules;
            this.nType = nType;
            stmt = new com.ms.wfc.data.Command();
            stmt.setActiveConnection(ClsDataBaseCert.getConn());
        }

        private void InitializeComponent()
        {
            this.txtInfo = new TextBox();
            this.btnClose = new Button();
            this.SuspendLayout();
            // txtInfo
            this.txtInfo.Location = new Point(8, 8);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ReadOnly = true;
            this.txtInfo.ScrollBars = ScrollBars.Vertical;
            this.txtInfo.Size = new Size(336, 150);
            this.txtInfo.TabIndex = 0;
            // btnClose
            this.btnClose.Location = new Point(256, 166);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(88, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "关闭(&C)";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // DlgUpgradeProc
            this.AutoScaleBaseSize = new Size(6, 14);
            this.ClientSize = new Size(352, 197);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtInfo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgUpgradeProc";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "模块升级";
            this.Shown += new EventHandler(this.DlgUpgradeProc_Shown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// GET strUrl：200时把内容存入strFile并返回应答头，其他应答返回null
        /// </summary>
        static WebHeaderCollection download(String strUrl, String strFile)
        {
            using (HttpWebResponse response = (HttpWebResponse) WebRequest.Create(strUrl).GetResponse())
            {
                // Error codes make GetResponse throw a WebException first; any other success code,
                // such as 204, gives null and leaves strFile untouched.
                if (response.StatusCode != HttpStatusCode.OK) return null;
                // File.Create replaces an existing file, so only a 200 overwrites the installed
                // DLL.
                using (Stream stream = File.Create(strFile)) response.GetResponseStream().CopyTo(stream);
                return response.Headers;
            }
        }

        private String upgrade(ModuleInfoStruct module)
        {
            try
            {
                WebHeaderCollection headers = download(GlobalFunc.getSetting("telberix", "ServerUrl", "") + "upgrade?module=" + module.ModuleID
                    + "&version=" + module.ModuleVersion, GlobalParam.getCurrentDir() + "\\" + module.ModuleID + ".dll");
                if (headers == null) return "已是最新版本 " + module.ModuleVersion;
                stmt.setCommandText("UPDATE ModuleInfo SET ModuleVersion = ? WHERE ModuleID = ?");
                // The stored version is the server's X-Version header, not the one asked with,
                // e.g. asking with 1.2 may store 1.5.
                stmt.addParameter(headers["X-Version"]);
                stmt.addParameter(module.ModuleID);
                stmt.executeUpdate();
                return "已升级到 " + headers["X-Version"];
            }
            catch (Exception e)
            {
                return "升级失败：" + e.Message;
            }
        }

        private void DlgUpgradeProc_Shown(object sender, EventArgs e)
        {
            // The loop runs on the UI thread and blocks painting until it ends, so Update draws
            // the dialog before the first download.
            Update();
            for (int i = 0; i < modules.size(); i++)
            {
                ModuleInfoStruct module = (ModuleInfoStruct) modules.elementAt(i);
                txtInfo.AppendText(module.ModuleID + "：" + upgrade(module) + "\r\n");
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 下载许可文件到 NTDownload\license.dat；得到许可返回0
        /// </summary>
        public static int downloadLicense()
        {
            String strDir = GlobalParam.getCurrentDir() + "\\NTDownload";
            Directory.CreateDirectory(strDir);
            try
            {
                String strUrl = GlobalFunc.getSetting("telberix", "ServerUrl", "") + "license?user=" + Uri.EscapeDataString(GlobalFunc.getSetting("telberix", "UserID", ""));
                // -1 covers both a non-200 success reply and any WebException, such as a 403
                // refusal; other exceptions, e.g. from writing the file, still propagate.
                return download(strUrl, strDir + "\\license.dat") == null ? -1 : 0;
            }
            catch (WebException)
            {
                return -1;
            }
        }
    }
}
