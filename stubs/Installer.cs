// Stand-in for the installer of a newer launcher: a window that shows that it ran.
// The update server's stand-in (server.py) builds it.
using System.Windows.Forms;

static class Installer
{
    static void Main()
    {
        Application.Run( new Form { Text = "MineTra installer stand-in " + Application.ProductVersion } );
    }
}
