/*
 * Shows a borderless, topmost result dialog for a check: Load turns the count given to the
 * constructor into the label text, the title label drags the window while the left button is held,
 * and both the close picture and the confirm button close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalreRex.UEnvironment.Forms {
    public partial class UF_End : Form {
        private Point mouseOff;     //鼠标移动位置变量
        private bool leftFlag;      //是否按下左键
        /// <summary>
        /// Stays -1 with the parameterless constructor, so Load then takes the problem-count
        /// branch.
        /// </summary>
        int message = -1;
        public UF_End() {

            InitializeComponent();
        }

        public UF_End(int msg) {
            InitializeComponent();
            message = msg;

        }

        private void close_pictureBox_Click(object sender, EventArgs e) {
            Close();
        }
        /// <summary>
        /// 鼠标按下
        /// </summary>
        private void ao_label_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // Negated press point; MouseMove adds it to the screen cursor, e.g. press at
                // (40,10) with the cursor at (500,300) gives Location (460,290).
                mouseOff = new Point(-e.X, -e.Y); //得到变量的值
                leftFlag = true;                  //点击左键按下时标注为true;
            }

        }
        /// <summary>
        /// 移动鼠标
        /// </summary>
        private void ao_label_MouseMove(object sender, MouseEventArgs e) {
            if (leftFlag) {
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);  //设置移动后的位置
                Location = mouseSet;
            }
        }

        private void ao_label_MouseUp(object sender, MouseEventArgs e) {
            if (leftFlag) {
                leftFlag = false;//释放鼠标后标注为false;
                Refresh();
            }
        }
        private void UF_End_Load(object sender, EventArgs e) {
            if (message == 0) {
                bool_label.Text = "检测通过";
            } else {
                bool_label.Text = "检测完成，发现" + message.ToString() + "个问题";
            }
        }
    }
}
