/*
 * Drives SelneVio.App end to end the way the example host does. A test writes a temporary page
 * whose hidden input carries the settings XML, plus a fixed image file for each slide, then opens
 * the page, constructs the app, raises Startup and runs the dispatcher for a set real time.
 * Results are read back through FindName on the root visual and from standard error, where the
 * stub's Eval writes each script the app sends to the page. The slide in the frame is the image
 * whose Canvas.Top is 0, and the Completed events of the two storyboards mark each drop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Xunit;

// The host's state (page, application, dispatcher) is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelneVio.Tests
{
    /// <summary>
    /// Each test writes its own page and images, starts SelneVio.App as the host does, runs the
    /// dispatcher and reads the tree through FindName.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary folder,
        /// which Dispose deletes with its contents.
        /// </summary>
        private readonly string sFolder = Directory.CreateTempSubdirectory("selnevio").FullName;
        private readonly StringWriter swError = new StringWriter();
        /// <summary>
        /// The real standard error is kept so that Dispose can restore it after swError has
        /// captured Eval's scripts.
        /// </summary>
        private readonly TextWriter twError = Console.Error;

        public AppTests() { Console.SetError(swError); }

        public void Dispose()
        {
            Console.SetError(twError);
            Directory.Delete(sFolder, true);
        }

        // A page with the hidden input holding xml, or without the input when xml is null.
        private FrameworkElement Start(string xml)
        {
            string page = Path.Combine(sFolder, "page.html");
            // A null xml gives no input element at all, while an empty string still gives an input
            // whose value is empty; the blank-control test checks both cases.
            var input = xml == null ? null : new XElement("input", new XAttribute("type", "hidden"), new XAttribute("id", "txtSelneVioxml"), new XAttribute("value", xml));
            new XElement("html", new XElement("body", input)).Save(page);
            HtmlPage.Open(page);
            new App();
            Application.Current.RaiseStartup();
            return Application.Current.RootVisual;
        }

        // Settings that meet every rule, less the slide duration and the image URLs.
        private const string sPlain = "<width>200</width><height>100</height><backgroundcolor>#FF000000</backgroundcolor>"
            + "<bordercolor>#FFFFFFFF</bordercolor><borderwidth>2</borderwidth><sizemode>fill</sizemode>";

        private static string Settings(string values, string urls)
        {
            return "<ControlInfo>" + values + "<imageurls>" + urls + "</imageurls></ControlInfo>";
        }

        private string Images(params string[] names)
        {
            var urls = new List<string>();
            foreach (string name in names)
            {
                string path = Path.Combine(sFolder, name);
                File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
                // Absolute file URIs make the stub Image read the bytes from disk; every slide has
                // the same bytes, so slides differ only by URL.
                urls.Add(new Uri(path).AbsoluteUri);
            }
            return string.Join("|", urls);
        }

        private static string Shown(FrameworkElement page, string image)
        {
            var img = (Image)page.FindName(image);
            // Gives the image's URL only while the image sits at Canvas.Top 0, the frame;
            // otherwise it gives null.
            return (double)img.GetValue(Canvas.TopProperty) == 0 ? ((BitmapImage)img.Source).UriSource.AbsoluteUri : null;
        }

        [Fact]
        public void SettingsAreClampedAndApplied()
        {
            FrameworkElement page = Start(Settings("<width>3000</width><height>10</height><backgroundcolor>black</backgroundcolor>"
                + "<bordercolor>#80102030</bordercolor><borderwidth>50</borderwidth><sizemode>UNIFORMtoFILL</sizemode><slideduration>5</slideduration>", Images("a.png")));

            var layoutRoot = (Grid)page.FindName("LayoutRoot");
            var gridMain = (Grid)page.FindName("gridMain");
            // A width of 3000 and a height of 10 are held to 2000 and 25.
            Assert.Equal((2000.0, 25.0), (layoutRoot.Width, layoutRoot.Height));
            // The border of 50 takes 12 off each dimension (2000 to 1988, 25 to 13), not 100.
            Assert.Equal((1988.0, 13.0), (gridMain.Width, gridMain.Height));
            // The border color shows as LayoutRoot's background and keeps its 0x80 alpha, while
            // gridMain is opaque black after the named "black".
            Assert.Equal(Color.FromArgb(0x80, 0x10, 0x20, 0x30), ((SolidColorBrush)layoutRoot.Background).Color);
            Assert.Equal(Color.FromArgb(255, 0, 0, 0), ((SolidColorBrush)gridMain.Background).Color);
            // The size mode matches whatever its letter case.
            Assert.Equal(Stretch.UniformToFill, ((Image)page.FindName("imgTwo")).Stretch);
            Assert.Equal(new Rect(0, 0, 1988, 13), ((RectangleGeometry)page.FindName("rgGrid")).Rect);
        }

        [Fact]
        public void ImagesDropInTurnAtLeastFiveSecondsApart()
        {
            string urls = Images("a.png", "b.png", "c.png");
            FrameworkElement page = Start(Settings(sPlain + "<slideduration>1</slideduration>", urls));
            var drops = new List<string>();
            var times = new List<DateTime>();
            EventHandler dropped = (sender, e) =>
            {
                drops.Add(Shown(page, "imgOne") ?? Shown(page, "imgTwo"));
                times.Add(DateTime.UtcNow);
            };
            ((Storyboard)page.FindName("sbImageOne")).Completed += dropped;
            ((Storyboard)page.FindName("sbImageTwo")).Completed += dropped;

            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(16.5));

            string[] expected = urls.Split('|');
            // Four drops five seconds apart span 15 seconds, so 16.5 seconds leaves 1.5 for the
            // first drop; the fourth drop wraps from the third URL back to the first.
            Assert.Equal(new[] { expected[0], expected[1], expected[2], expected[0] }, drops);
            for (int i = 1; i < times.Count; i++)
                Assert.True((times[i] - times[i - 1]).TotalSeconds > 4.9);
        }

        [Fact]
        public void FailedFirstImageStillStartsTheShow()
        {
            // The first URL names a file that is never written, so its load fails.
            string urls = new Uri(Path.Combine(sFolder, "missing.png")).AbsoluteUri + "|" + Images("b.png");
            FrameworkElement page = Start(Settings(sPlain + "<slideduration>5</slideduration>", urls));

            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(6.5));

            // By 6.5 seconds, with five-second slides, the second image is in the frame through
            // imgTwo.
            Assert.Equal(urls.Split('|')[1], Shown(page, "imgTwo"));
        }

        [Fact]
        public void MissingSettingsLeaveTheControlBlankAndBadOnesAreReported()
        {
            foreach (string xml in new[] { null, "" })
            {
                FrameworkElement page = Start(xml);
                Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(0.2));
                Assert.Null(((Image)page.FindName("imgOne")).Source);
            }
            Assert.Equal("", swError.ToString());

            // No slide duration, then a relative URL that the first drop's end loads.
            Start(Settings(sPlain, Images("a.png")));
            // These settings lack a slide duration, and the report this causes carries the
            // null-reference message checked below.
            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(0.2));
            Start(Settings(sPlain + "<slideduration>5</slideduration>", Images("a.png") + "|b.png"));
            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(1.5));
            // Each report takes one line, so counting lines counts reports.
            string[] scripts = swError.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, scripts.Length);
            Assert.Contains("Object reference not set", scripts[0]);
            Assert.Contains("Invalid URI", scripts[1]);
        }

        [Fact]
        public void EscapedErrorIsReportedToThePage()
        {
            Start(null);
            Deployment.Current.Dispatcher.BeginInvoke(() => throw new InvalidOperationException("say \"hi\" to C:\\temp\r\nnow"));

            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(0.2));

            string script = swError.ToString();
            // Traced: the quotes become apostrophes, the backslash is doubled, and the CR LF
            // becomes the two characters \n, so the script stays on one line.
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application say 'hi' to C:\\\\temp\\nnow", script);
            Assert.EndsWith("\");" + Environment.NewLine, script);
            Assert.Single(script.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
