/*
 * A fixed dialog with only a wait message: no control box, no buttons and no taskbar entry.
 */
namespace telberix
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 更新数据库时显示的等待窗口
    /// </summary>
    public class DlgWait : Form
    {
        private Label lblInfo;

        public DlgWait()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.SuspendLayout();
            // lblInfo
            this.lblInfo.Location = new Point(8, 8);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(276, 40);
            this.lblInfo.Text = "正在更新数据库，请稍候……";
            this.lblInfo.TextAlign = ContentAlignment.MiddleCenter;
            // DlgWait
            this.AutoScaleBaseSize = new Size(6, 14);
            this.ClientSize = new Size(292, 56);
            this.Controls.Add(this.lblInfo);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "DlgWait";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "请稍候";
            this.ResumeLayout(false);
        }
    }
}
