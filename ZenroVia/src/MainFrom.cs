/*
 * Builds a tray-resident window that shows collection status. Two labels hold the latest message
 * and notice, and a list keeps the newest entries on top. On load the form starts
 * DataCollect.RepairMainStart on a background thread and hands it this form, so the collector can
 * post text through the OutPut methods. A close by the user only hides the window, and
 * double-clicking the tray icon restores it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ZenroVia
{
    /// <summary>
    /// 고도몰 실시간 수집 트레이 화면
    /// </summary>
    class MainFrom : Form
    {
        private readonly NotifyIcon notifyIcon;
        private readonly Label lblMsg;
        private readonly Label lblNotice;
        private readonly ListBox lstMsg;
        private readonly bool m_bTrayStart;
        private DataCollect m_DataCollect = null;
        private Thread m_Thread = null;

        /// <param name="_bTrayStart">true : 트레이에 숨긴 채로 시작 (실행인자 99)</param>
        public MainFrom(bool _bTrayStart)
        {
            m_bTrayStart = _bTrayStart;

            this.Text = "ZenroVia - 고도몰 실시간 수집";
            this.ClientSize = new Size(420, 300);

            // Fill is added first and the Top labels after it, so docking places lblNotice
            // topmost, lblMsg below it, and the list in the space left over.
            lblNotice = new Label { Dock = DockStyle.Top, Height = 24 };
            lblMsg = new Label { Dock = DockStyle.Top, Height = 24 };
            lstMsg = new ListBox { Dock = DockStyle.Fill };
            this.Controls.Add(lstMsg);
            this.Controls.Add(lblMsg);
            this.Controls.Add(lblNotice);

            notifyIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = "ZenroVia", Visible = true };
            notifyIcon.DoubleClick += (s, e) => { this.Show(); this.ShowInTaskbar = true; this.WindowState = FormWindowState.Normal; this.Activate(); };

            // Starts out minimized and off the taskbar; the Load handler then hides the form
            // completely.
            if (m_bTrayStart)
            {
                this.ShowInTaskbar = false;
                this.WindowState = FormWindowState.Minimized;
            }

            this.Load += MainFrom_Load;
            this.FormClosing += MainFrom_FormClosing;
        }

        private void MainFrom_Load(object sender, EventArgs e)
        {
            if (m_bTrayStart)
            {
                // Hide is queued with BeginInvoke so that it runs after the form's first show has
                // completed, not during Load.
                this.BeginInvoke(new MethodInvoker(this.Hide));
            }

            m_DataCollect = new DataCollect(this);
            m_Thread = new Thread(m_DataCollect.RepairMainStart);
            // A background thread does not keep the process alive once the message loop ends.
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        /// <summary>
        /// 창을 닫으면 트레이로 숨김 (종료는 강제종료 옵션으로)
        /// </summary>
        private void MainFrom_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes started by the user are cancelled; other close reasons, such as
            // Application.Exit or a Windows shutdown, let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        public void OutPutMsg(string strMsg)
        {
            lblMsg.Text = strMsg;
        }

        public void OutPutNotice(string strMsg)
        {
            lblNotice.Text = strMsg;
        }

        public void OutPutMsg_List(string strMsg)
        {
            // Inserting at index 0 keeps the newest timestamped entry at the top of the list.
            lstMsg.Items.Insert(0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strMsg);
        }

        public void NotifyIconDispose(string strMsg)
        {
            notifyIcon.Visible = false;
            // The icon is hidden before it is disposed so that it leaves the tray at once.
            notifyIcon.Dispose();
        }
    }
}
