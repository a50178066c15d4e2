/*
 * Runs four environment check stages on a BackgroundWorker and shows each stage's result panel in
 * a scrolling flow panel, with a progress bar and labels tracking which stage is running. The
 * worker walks stages 1 to 4 in order. Each stage builds its panel control and hands it to
 * Tool_ChangeCheckNum on the UI thread through Invoke, which sets the caption and adds the panel.
 * After the last stage, the button becomes a re-check button and a result dialog shows the static
 * PrNO problem count. Clicking the button then passes control to UC_CheckParent's delegate and
 * disposes that dialog.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Pridevio.Entities;
using TalreRex.UEnvironment.Forms;

namespace TalreRex.UEnvironment.Controls
{
    /// <summary>
    /// Class: UC_CheckIng 检查及报告
    /// </summary>
    public partial class UC_CheckIng : UserControl
    {
        #region 构造函数
        /// <summary>
        ///  构造函数
        /// </summary>
        public UC_CheckIng(Delegate_CheckBack cke)
        {
            // Turns off the WinForms check that throws when a control is touched from a non-UI
            // thread; DoWork clears the flow panel directly on the worker thread and relies on
            // this.
            CheckForIllegalCrossThreadCalls = false;

            Delegate_chkback = cke;

            InitializeComponent();

            // Must follow InitializeComponent, which creates the worker; progress reporting and
            // cancellation are switched on before Load starts it.
            InitializeBackgroundWorker();
        }
        #endregion

        /// <summary>
        ///  Field：Delegate_chkback
        /// </summary>
        internal Delegate_CheckBack Delegate_chkback;

        #region 属性

        //统计问题数
        internal static Int32 PrNO = 0;
        internal static ZalneLioParam param = new ZalneLioParam();

        //统计项目数量
        int progressCount = 4;
        Delegate_CheckAdd dcadd;

        /// <summary>
        /// Static so the button handler can dispose the dialog left over from the last run; null
        /// until one run has finished.
        /// </summary>
        internal static UF_End uf_end = null;

        UC_CheckIng_Drivers dr;
        UC_CheckIng_Win win;
        UC_CheckIng_Browser bs;
        UC_CheckIng_Office off;
        #endregion

        #region 事件
        /// <summary>
        ///  Handles    UC_CheckIng.Load
        /// </summary>
        private void UC_CheckIng_Load(object sender, EventArgs e)
        {
            UC_Load();
        }
        #endregion

        #region 方法
        /// <summary>
        ///  UC初始化方法
        /// </summary>
        private void UC_Load()
        {
            dcadd += Tool_ChangeCheckNum;

            // Guards against a second Load starting the worker while a run is still going;
            // RunWorkerAsync would throw in that case.
            if (allcheck_backgroundWorker.IsBusy) return;
            //初始化进度条
            checking_progressBar.Maximum = progressCount;

            allcheck_backgroundWorker.RunWorkerAsync("hello");//参数为开始前传递的
            //滚动条
            Utils.PanelScrollHelper.InitializePanelScroll(allworks_flowLayoutPanel);
        }

        /// <summary>
        /// Method: InitializeBackgroundWorker
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            allcheck_backgroundWorker.WorkerReportsProgress = true;
            allcheck_backgroundWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Handles    backgroundWorker1.DoWork
        /// </summary>
        private void allcheck_backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clears the panels of any earlier run before new ones are added.
            allworks_flowLayoutPanel.Controls.Clear();
            // PrNO is static, so it is shared by every instance; it is reset here so the count
            // shown after stage 4 covers only this run.
            PrNO = 0;

            // i serves as both the stage selector and the progress value; with progressCount 4 it
            // runs 1, 2, 3, 4.
            for (int i = 1; i <= progressCount; ++i)
            {
                // Cancellation is only seen between stages; a stage already started runs to its
                // end.
                if (allcheck_backgroundWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }

                // The raw stage number is reported rather than a percent; the bar's Maximum is 4,
                // so i = 2 shows it half full.
                allcheck_backgroundWorker.ReportProgress(i, "Working");

                switch (i)
                {
                    case 1:
                        // The stage control is constructed on the worker thread, but
                        // Tool_ChangeCheckNum runs through Invoke so the caption change and
                        // Controls.Add happen on the UI thread.
                        if (InvokeRequired)
                        {
                            dr = new UC_CheckIng_Drivers();
                            MethodInvoker mi = new MethodInvoker(delegate() {
                                Tool_ChangeCheckNum(dr);
                            });
                            Invoke(mi);
                        }
                        break;
                    case 2:
                        if (InvokeRequired)
                        {
                            win = new UC_CheckIng_Win();
                            MethodInvoker mi = new MethodInvoker(() => { Tool_ChangeCheckNum(win); });
                            Invoke(mi);
                        }
                        break;
                    case 3:
                        if (InvokeRequired)
                        {
                            bs = new UC_CheckIng_Browser();
                            MethodInvoker mi = new MethodInvoker(delegate() {
                                Tool_ChangeCheckNum(bs);
                            });
                            Invoke(mi);
                        }
                        break;
                    case 4:
                        if (InvokeRequired)
                        {
                            // Keeps the button disabled through the last stage, the label switch
                            // and the pause below, so the click handler cannot act mid-run.
                            Invoke(new MethodInvoker(delegate() { cancle_button.Enabled = false; }));
                            off = new UC_CheckIng_Office();
                            MethodInvoker mi = new MethodInvoker(delegate() {
                                Tool_ChangeCheckNum(off);
                            });
                            Invoke(mi);
                        }
                        Invoke(new MethodInvoker(delegate() {
                            cancle_button.Text = "重新检测";
                            checking_label.Text = "检测结束";
                            pm_label.Text = "已发现" + PrNO + "项问题";
                        }));
                        Thread.Sleep(500);//准备绑定事件时候时间太短结束会导致绑定不上，要缓一下
                        // Re-enabled only after the text became 重新检测, so both conditions in
                        // cancle_button_Click now hold.
                        Invoke(new MethodInvoker(delegate() { cancle_button.Enabled = true; }));

                        break;
                    default:
                        break;
                }
            }

            //显示结果窗口
            // ShowDialog blocks the worker thread until the dialog closes, so RunWorkerCompleted
            // fires only after that.
            Invoke(new MethodInvoker(delegate() {
                // The owner is the form hosting this control; the count passed is the final PrNO
                // for this run.
                uf_end = new UF_End(PrNO);
                uf_end.ShowDialog(FindForm());
            }));
        }

        /// <summary>
        ///  添加面板
        /// </summary>
        private void Tool_ChangeCheckNum(Control ctl)
        {
            // The first matching type picks the caption; a control of another type keeps the
            // previous caption but is still added.
            if (ctl is UC_CheckIng_Drivers)
                checking_label.Text = "正检检测：驱动";
            else if (ctl is UC_CheckIng_Win)
                checking_label.Text = "正检检测：系统环境";
            else if (ctl is UC_CheckIng_Browser)
                checking_label.Text = "正检检测：浏览器";
            else if (ctl is UC_CheckIng_Office)
                checking_label.Text = "正检检测：OFFICE";
            allworks_flowLayoutPanel.Controls.Add(ctl);
        }

        /// <summary>
        /// Handles    backgroundWorker1.ProgressChanged
        /// </summary>
        private void allcheck_backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Receives i from ReportProgress on the UI thread; values 1 to 4 stay within the
            // Maximum set in UC_Load.
            checking_progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Handles    backgroundWorker1.RunWorkerCompleted
        /// </summary>
        private void allcheck_backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Runs once the worker has finished and the dialog has closed; any exception from
                // these calls is swallowed by the empty catch.
                allcheck_backgroundWorker.CancelAsync();
                allcheck_backgroundWorker.Dispose();
            }
            catch { }
        }

        /// <summary>
        ///  重新检测按钮使用
        /// </summary>
        private void cancle_button_Click(object sender, EventArgs e)
        {
            // During a run the text is 正在检测 or the button is disabled, so clicks before stage 4
            // completes do nothing.
            if (cancle_button.Enabled && cancle_button.Text == "重新检测")
            {
                // This handler does not start the worker again; that is left to the delegate on
                // UC_CheckParent.
                UC_CheckParent.Delegate_chk(sender, e);
                // Disposes the result dialog kept from the finished run.
                if (uf_end != null) uf_end.Dispose();
            }
        }
        #endregion
    }
}
