/*
 * A borderless splash window polls the launcher's shared state every 100 ms and shows its step as
 * text, with a rounded percentage while downloading or unpacking. It also answers the WM_SHOWME
 * message by restoring itself if minimized and activating itself.
 */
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

            // This is a Windows Forms timer, so Tick runs on the UI thread and RefreshState may
            // touch the label directly.
            m_refreshTimer = new Timer { Interval = 100 };
            m_refreshTimer.Tick += (sender, e) => RefreshState();
            m_refreshTimer.Start();
        }

        // Show the current step of the launcher and, while downloading or unpacking, its progress
        private void RefreshState()
        {
            AppContext appContext = Program.appContext;
            string text;
            switch( appContext.state )
            {
                case AppContext.State.Downloading:
                    // Progress is a fraction that {0:0} turns into a whole percentage: a
                    // downloadProgress of 0.5 gives "Downloading... 50%".
                    text = String.Format( "Downloading... {0:0}%", appContext.downloadProgress * 100 );
                    break;
                case AppContext.State.Inflating:
                    text = String.Format( "Unpacking... {0:0}%", appContext.extractProgress * 100 );
                    break;
                default:
                    // Any other state shows its enum name, so Initializing gives
                    // "Initializing...".
                    text = appContext.state + "...";
                    break;
            }

            // The old text is cleared only when the text changes, and only once the label has a
            // window handle, which it lacks before the form is shown.
            if( text != m_stateLabel.Text && m_stateLabel.IsHandleCreated )
            {
                // The label paints no background: clear the old text first
                using( Graphics graphics = m_stateLabel.CreateGraphics() )
                {
                    graphics.Clear( BackColor );
                }
            }

            m_stateLabel.Text = text;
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

            // Every message, WM_SHOWME included, still reaches the base handler.
            base.WndProc( ref m );
        }
    }
}
