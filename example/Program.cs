// The host's part, done by the browser and the Silverlight plug-in: opens the page, starts
// SelneVio.App, runs the slideshow for a time and prints what is on screen.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SelneVioHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // args[0] is the page path, and args[1], when given, is the run time in seconds, read
            // with the invariant culture so "7.5" parses the same everywhere; without it the show
            // runs for 20 seconds.
            double seconds = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 20;
            HtmlPage.Open(args[0]);
            try
            {
                new SelneVio.App();
            }
            catch (Exception ex)
            {
                // A constructor failure goes to the same UnhandledException handlers as dispatcher
                // work; unless one of them sets Handled, it is thrown again here and Main stops.
                Application.Current.RaiseUnhandledException(ex);
            }
            // Startup handlers attached during construction run here, before RootVisual and its
            // named elements are read below.
            Application.Current.RaiseStartup();

            FrameworkElement page = Application.Current.RootVisual;
            Grid layoutRoot = (Grid)page.FindName("LayoutRoot");
            Grid gridMain = (Grid)page.FindName("gridMain");
            Image imgOne = (Image)page.FindName("imgOne");
            Image imgTwo = (Image)page.FindName("imgTwo");
            Console.WriteLine("LayoutRoot {0}x{1} {2}, gridMain {3}x{4} {5}, Stretch {6}/{7}, clip {8}",
                layoutRoot.Width, layoutRoot.Height, ((SolidColorBrush)layoutRoot.Background).Color,
                gridMain.Width, gridMain.Height, ((SolidColorBrush)gridMain.Background).Color,
                imgOne.Stretch, imgTwo.Stretch, ((RectangleGeometry)page.FindName("rgGrid")).Rect);

            DateTime start = DateTime.UtcNow;
            EventHandler dropped = (sender, e) =>
            {
                // The image whose Canvas.Top is 0 is the one in the frame; the other one is
                // reported as parked above.
                bool oneShown = (double)imgOne.GetValue(Canvas.TopProperty) == 0;
                Console.WriteLine("{0,5:F1}s  in the frame: {1}  parked above: {2}", (DateTime.UtcNow - start).TotalSeconds,
                    Url(oneShown ? imgOne : imgTwo), Url(oneShown ? imgTwo : imgOne));
            };
            ((Storyboard)page.FindName("sbImageOne")).Completed += dropped;
            ((Storyboard)page.FindName("sbImageTwo")).Completed += dropped;

            // Blocks in real time; work that is still queued when the run time ends is left unrun
            // when Exit is raised.
            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(seconds));
            Application.Current.RaiseExit();
        }

        private static Uri Url(Image image)
        {
            return image.Source == null ? null : ((BitmapImage)image.Source).UriSource;
        }
    }
}
