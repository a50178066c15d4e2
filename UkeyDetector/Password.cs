/*
 * A dialog for changing a key's PIN. It has three password boxes that refuse clipboard operations.
 * OK validates the input in a fixed order, then asks the owner form's detector to change the PIN
 * of the selected key. Success closes the dialog with OK; failure clears the old password and
 * keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ukeydetector
{
    /// <summary>
    /// 修改密码：旧密码、新密码、确认新密码，经 UkeyDetector.ChangePwd 改所选钥匙的 PIN
    /// </summary>
    public class Password : Form
    {
        /// <summary>
        /// 密码框最多可输入的字符数
        /// </summary>
        public static int maxpassword = 16;

        /// <summary>
        /// 不能复制、剪切、粘贴的文本框
        /// </summary>
        public class NoCopyTextBox : TextBox
        {
            /// <summary>
            /// These are the Windows clipboard messages a text box normally acts on.
            /// </summary>
            private const int WM_CUT = 0x0300;
            private const int WM_COPY = 0x0301;
            private const int WM_PASTE = 0x0302;

            public NoCopyTextBox()
            {
                // This stops the keyboard shortcuts. The message filter below also catches cut,
                // copy and paste requests sent to the control by other routes.
                this.ShortcutsEnabled = false;
            }

            protected override void WndProc(ref Message m)
            {
                // Returning without calling base means the text box never performs the clipboard
                // operation.
                if (m.Msg == WM_CUT || m.Msg == WM_COPY || m.Msg == WM_PASTE)
                {
                    return;
                }
                base.WndProc(ref m);
            }
        }

        private CheckUkeyForm mainform;
        private NoCopyTextBox oldpwd = new NoCopyTextBox();
        private NoCopyTextBox newpwd = new NoCopyTextBox();
        private NoCopyTextBox newpwd2 = new NoCopyTextBox();
        private Label msglabel = new Label();
        private Button okbtn = new Button();
        private Button cancelbtn = new Button();

        public Password(Form form)
        {
            // The owner must be a CheckUkeyForm. Any other form leaves this null, and OK then
            // reports that no key is selected.
            mainform = form as CheckUkeyForm;
            this.Text = "修改密码";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.BackColor = Color.White;
            this.ClientSize = new Size(360, 230);
            this.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);

            AddRow("原密码", oldpwd, 20);
            AddRow("新密码", newpwd, 60);
            AddRow("确认新密码", newpwd2, 100);

            msglabel.Name = "msglabel";
            msglabel.ForeColor = Color.Red;
            msglabel.Location = new Point(20, 140);
            msglabel.Size = new Size(320, 20);
            msglabel.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(msglabel);

            okbtn.Name = "okbtn";
            okbtn.Text = "确定";
            okbtn.FlatStyle = FlatStyle.Flat;
            okbtn.FlatAppearance.BorderSize = 0;
            okbtn.ForeColor = Color.White;
            okbtn.BackColor = Color.FromArgb(0, 200, 83);
            okbtn.Location = new Point(70, 175);
            okbtn.Size = new Size(100, 32);
            okbtn.Click += new EventHandler(okbtn_Click);
            this.Controls.Add(okbtn);

            cancelbtn.Name = "cancelbtn";
            cancelbtn.Text = "取消";
            cancelbtn.FlatStyle = FlatStyle.Flat;
            cancelbtn.Location = new Point(190, 175);
            cancelbtn.Size = new Size(100, 32);
            // A button with a DialogResult closes a modal dialog without a click handler.
            cancelbtn.DialogResult = DialogResult.Cancel;
            this.Controls.Add(cancelbtn);

            this.AcceptButton = okbtn;
            this.CancelButton = cancelbtn;
        }

        private void AddRow(string text, NoCopyTextBox box, int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(20, top + 4);
            label.Size = new Size(100, 20);
            this.Controls.Add(label);

            // The box's Name is set to its label text.
            box.Name = text;
            box.PasswordChar = '*';
            // Typed input is capped at maxpassword characters, 16 by default; the OK handler
            // separately requires the new password to have at least 6.
            box.MaxLength = maxpassword;
            box.Location = new Point(130, top);
            box.Size = new Size(200, 26);
            this.Controls.Add(box);
        }

        private void okbtn_Click(object sender, EventArgs e)
        {
            // The checks run in this order: empty fields, mismatch, length, then key choice. Only
            // the first failure is shown. For example, "abc" typed twice passes the match check
            // and stops at the length check.
            if (oldpwd.Text.Length == 0 || newpwd.Text.Length == 0 || newpwd2.Text.Length == 0)
            {
                msglabel.Text = "请输入密码";
                return;
            }
            if (newpwd.Text != newpwd2.Text)
            {
                msglabel.Text = "两次输入的新密码不一致，请确认后输入";
                return;
            }
            if (newpwd.Text.Length < 6)
            {
                msglabel.Text = "密码不得小于6位字符，请确认后输入";
                return;
            }
            // An indexkey below zero means no key has been chosen in the owner form.
            if (mainform == null || mainform.indexkey < 0)
            {
                msglabel.Text = "请选择电子签章";
                return;
            }

            // ChangePwd runs on the UI thread, so the wait cursor stays up while it blocks.
            this.Cursor = Cursors.WaitCursor;
            bool changed = mainform.mydetector.ChangePwd(oldpwd.Text, newpwd.Text, mainform.indexkey);
            this.Cursor = Cursors.Default;
            if (changed)
            {
                MessageBox.Show(this, "修改密码成功", "修改密码");
                // Setting DialogResult lets the code that called ShowDialog tell success from
                // cancel.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // Only the old password is cleared on failure; the new entries stay for a retry.
                oldpwd.Text = "";
                msglabel.Text = "修改密码失败，请确认原密码后输入";
            }
        }
    }
}
