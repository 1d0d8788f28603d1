using System;
using System.Drawing;
using System.Windows.Forms;
using MineTra.General;

namespace MineTra
{
    public class Splash : Form
    {
        private TransparentLabel    m_stateLabel;
        private Timer               m_refreshTimer;

        public Splash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size( 400, 120 );
            BackColor = Color.DarkSlateGray;
            Text = "MineTra";

            m_stateLabel = new TransparentLabel { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White };
            Controls.Add( m_stateLabel );

            m_refreshTimer = new Timer { Interval = 100 };
            m_refreshTimer.Tick += (sender, e) => RefreshState();
            m_refreshTimer.Start();
            RefreshState();
        }

        // Show the current step of the launcher and, while downloading or unpacking, its progress
        private void RefreshState()
        {
            AppContext appContext = Program.appContext;
            switch( appContext.state )
            {
                case AppContext.State.Downloading:
                    m_stateLabel.Text = String.Format( "Downloading... {0:0}%", appContext.downloadProgress * 100 );
                    break;
                case AppContext.State.Inflating:
                    m_stateLabel.Text = String.Format( "Unpacking... {0:0}%", appContext.extractProgress * 100 );
                    break;
                default:
                    m_stateLabel.Text = appContext.state + "...";
                    break;
            }
        }

        // A second start of the launcher asks the running one to come back
        protected override void WndProc(ref Message m)
        {
            if( m.Msg == NativeMethods.WM_SHOWME )
            {
                if( WindowState == FormWindowState.Minimized )
                {
                    WindowState = FormWindowState.Normal;
                }

                Activate();
            }

            base.WndProc( ref m );
        }
    }
}
