/*
 * Asks the user to edit a registration number, starting from the number passed in. OK accepts the
 * trimmed text if it is non-empty and at most 10 characters, sets nResult to 1 when the text
 * differs from the original or to 0 when it is equal, and closes the dialog. Cancel restores the
 * original number and sets nResult to 0. strRegNo and nResult are public so the caller can read
 * them after the dialog closes.
 */
namespace telberix
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class DlgModiRegNo : Form
    {
        private GroupBox groupBox1;
        private TextBox txtRegNo;
        private Label label1;
        private Button btnOk;
        private Button btnCancel;
        public string strRegNo = "";
        public string strOldNo = "";
        public int nCount = 0;
        public int nResult = 0;
        private Container components = null;

        public DlgModiRegNo(string strNo, int nNum)
        {
            InitializeComponent();
            strRegNo = strNo;
            strOldNo = strNo;
            nCount = nNum;
            initData();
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
            this.groupBox1 = new GroupBox();
            this.label1 = new Label();
            this.txtRegNo = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // groupBox1
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtRegNo);
            this.groupBox1.Location = new Point(5, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(283, 59);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 26);
            this.label1.Name = "label1";
            this.label1.Size = new Size(79, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "产地证注册号";
            // txtRegNo
            this.txtRegNo.ImeMode = ImeMode.Off;
            this.txtRegNo.Location = new Point(96, 22);
            this.txtRegNo.MaxLength = 10;
            this.txtRegNo.Name = "txtRegNo";
            this.txtRegNo.Size = new Size(176, 21);
            this.txtRegNo.TabIndex = 0;
            this.txtRegNo.Text = "";
            // btnOk
            this.btnOk.Location = new Point(65, 73);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "确定";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // btnCancel
            this.btnCancel.Location = new Point(153, 73);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // DlgModiRegNo
            this.AutoScaleBaseSize = new Size(6, 14);
            this.ClientSize = new Size(292, 103);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgModiRegNo";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "修改";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public virtual void initData()
        {
            txtRegNo.Text = strRegNo;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            strRegNo = txtRegNo.Text.Trim();
            // Trimming happens first, so input made only of spaces counts as empty and keeps the
            // dialog open; a rejected value gives way to the original number again.
            if (strRegNo == "")
            {
                strRegNo = strOldNo;
                MessageBox.Show(this, "注册号码不能为空！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (strRegNo.Length > 10)
            {
                strRegNo = strOldNo;
                MessageBox.Show(this, "注册号码长度不符！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Example: an original of "A1" and an input of " A1 " are equal after trimming, so
                // nResult is 0.
                if (strRegNo == strOldNo)
                {
                    nResult = 0;
                }
                else
                {
                    nResult = 1;
                }
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel keeps no edit, whatever was typed.
            strRegNo = strOldNo;
            nResult = 0;
            Close();
        }
    }
}
