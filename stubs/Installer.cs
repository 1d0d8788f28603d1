// Stand-in for the installer of a newer launcher: a window that shows that it ran.
// The update server's stand-in (server.py) builds it.
using System.Windows.Forms;

static class Installer
{
    static void Main()
    {
        var form = new Form { Text = "MineTra installer stand-in " + Application.ProductVersion };
        form.Controls.Add( new Label { Dock = DockStyle.Fill, Text = form.Text + " ran" } );
        Application.Run( form );
    }
}
