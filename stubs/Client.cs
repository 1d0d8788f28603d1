// Stand-in for the game client that the launcher downloads and starts: a window that shows its version
// and the data file unpacked beside it. The update server's stand-in (server.py) builds it.
using System.IO;
using System.Windows.Forms;

static class Client
{
    static void Main()
    {
        var form = new Form { Text = "MineTra client stand-in " + Application.ProductVersion };
        form.Controls.Add( new Label { Dock = DockStyle.Fill, Text = form.Text + "\n" + File.ReadAllText(Path.Combine("data", "world.txt")) } );
        Application.Run( form );
    }
}
