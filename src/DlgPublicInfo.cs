/*
 * Lists the stored records of one status, newest receive time first. Each entry is the time and
 * subject on one line, then the text of the file that SendContent names (nothing when that file is
 * missing), with a blank line between entries. The text is built once in the constructor over the
 * shared connection and does not refresh while the dialog is open.
 */
namespace telberix
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// 显示收到的公告：接收时间、主题和公告文件的内容
    /// </summary>
    public class DlgPublicInfo : Form
    {
        public const int PUBLICINFO = 3;
        private TextBox txtInfo;
        private Button btnClose;

        public DlgPublicInfo(DlgCommInfo owner, int nType)
        {
            InitializeComponent();
            com.ms.wfc.data.Command stmt = new com.ms.wfc.data.Command();
            stmt.setActiveConnection(ClsDataBaseCert.getConn());
            stmt.setCommandText("SELECT X_RecvTime, Subject, SendContent FROM CommInfo WHERE StatusFlag = ? ORDER BY X_RecvTime DESC");
            // The status fills the query's single ? placeholder, e.g. PUBLICINFO.
            stmt.addParameter(nType);
            String strText = "";
            for (com.ms.wfc.data.Recordset rtst = stmt.execute(); !rtst.getEOF(); rtst.moveNext())
            {
                String strFile = rtst.getString("SendContent");
                strText = strText + rtst.getString("X_RecvTime") + "  " + rtst.getString("Subject") + "\r\n"
                    + (File.Exists(strFile) ? File.ReadAllText(strFile) : "") + "\r\n\r\n";
            }
            txtInfo.Text = strText;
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
            this.txtInfo.Size = new Size(404, 260);
            this.txtInfo.TabIndex = 0;
            // btnClose
            this.btnClose.Location = new Point(324, 276);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(88, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "关闭(&C)";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // DlgPublicInfo
            this.AutoScaleBaseSize = new Size(6, 14);
            this.ClientSize = new Size(419, 307);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtInfo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgPublicInfo";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "公告信息";
            this.ResumeLayout(false);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
