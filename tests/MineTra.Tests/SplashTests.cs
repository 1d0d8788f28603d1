/*
 * Checks the splash text for three launcher states. It installs a fresh AppContext as
 * Program.appContext through reflection and drives its non-public SetState and its progress
 * setters.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MineTra.Tests
{
    public class SplashTests
    {
        private static string ShownText(Splash splash)
        {
            var label = splash.Controls.OfType<TransparentLabel>().Single();
            string text = label.Text;
            // Pumps messages for up to about one second, 50 rounds of 20 ms, until the timer
            // changes the text. If the text never changes, the current text is returned.
            for( int i = 0; i < 50 && text == label.Text; i++ )
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep( 20 );
            }
            return label.Text;
        }

        [Fact]
        public void SplashShowsTheLaunchersStepAndProgress()
        {
            TestServer.UseTemporaryCache();
            var appContext = new AppContext();
            typeof(AppContext).Assembly.GetType( "MineTra.Program" ).GetProperty( "appContext" ).SetValue( null, appContext );
            MethodInfo setState = typeof(AppContext).GetMethod( "SetState", BindingFlags.NonPublic | BindingFlags.Instance );

            using( var splash = new Splash() )
            {
                splash.Show();
                // A new AppContext is expected to be in its Initializing state.
                Assert.Equal( "Initializing...", ShownText(splash) );

                setState.Invoke( appContext, new object[] { AppContext.State.Downloading } );
                typeof(AppContext).GetProperty( "downloadProgress" ).SetValue( appContext, 0.5f );
                Assert.Equal( "Downloading... 50%", ShownText(splash) );

                setState.Invoke( appContext, new object[] { AppContext.State.Inflating } );
                typeof(AppContext).GetProperty( "extractProgress" ).SetValue( appContext, 0.25f );
                Assert.Equal( "Unpacking... 25%", ShownText(splash) );
            }
        }
    }
}
