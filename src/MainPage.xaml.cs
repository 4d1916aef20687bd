/*
 * Shows a looping slideshow of images inside a bordered frame, configured from XML read out of a
 * page element's value attribute. The constructor parses the first ControlInfo record, clamps size
 * and border, applies colors and stretch mode, loads the first URL into imgOne and creates the
 * timer. When imgOne first opens or fails, its storyboard begins and the timer starts. Each tick
 * begins the storyboard of the image not currently shown. Each storyboard's completion loads the
 * next URL into the other image, parks it above the frame and raises its ZIndex, so the two images
 * alternate around the shared iImageIndex.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using System.Xml.Linq;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;

namespace SelneVio
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Index into sImageUrls of the URL the next storyboard completion loads; it wraps to zero
        /// past the end.
        /// </summary>
        private int iImageIndex = 0;
        /// <summary>
        /// Which image, 1 or 2, had its storyboard begun last; SetNextImage uses it to begin the
        /// other one.
        /// </summary>
        private int iImageDisplayed = 1;
        /// <summary>
        /// These values stay at their defaults when the constructor returns before reading the
        /// configuration.
        /// </summary>
        private int dataWidth = 25;
        private int dataHeight = 25;
        private string dataBackgroundColor = "#FF000000";
        private string dataBorderColor = "#FF333333";
        private int dataBorderWidth = 3;
        private string dataSizeMode = "Fill";
        private int dataSlideDuration = 7;

        private string[] sImageUrls; 

        /// <summary>
        /// True until imgOne's first load either opens or fails, so the first storyboard and the
        /// timer are started only once.
        /// </summary>
        private bool bStart = true;

        private DispatcherTimer imgTimer;

        public MainPage()
        {
            // A setup failure is reported to the page. The timer is created last, so an earlier
            // failure also leaves the slideshow never advancing.
            try
            {             
                InitializeComponent();
                Loaded += MainPage_Loaded;

                imgOne.ImageFailed += imgOne_ImageFailed;
                imgTwo.ImageFailed += imgTwo_ImageFailed;
                imgOne.ImageOpened += imgOne_ImageOpened;

                sbImageOne.Completed += sbImageOne_Completed;
                sbImageTwo.Completed += sbImageTwo_Completed;

                HtmlDocument doc = HtmlPage.Document;

                HtmlElement element;
                string data;
                XDocument xmlDoc;

                // get config values from web page as source
                element = doc.GetElementById("txtSelneVioxml");
                // Without the element, or with an empty value, the control stays blank.
                if (element == null) return;
                data = element.GetAttribute("value");
                if (string.IsNullOrEmpty(data)) return;

                // XDocument.Parse throws on malformed XML, which ends in the outer catch.
                xmlDoc = XDocument.Parse(data);

                // The query is lazy and runs at ToList. A missing child element makes Element
                // return null and Value throw, and non-numeric text makes Convert.ToInt32 throw;
                // both end in the outer catch.
                var xconfigs = from xconfig in xmlDoc.Descendants("ControlInfo")
                               select new ControlInfo
                               {
                                   Width = Convert.ToInt32(xconfig.Element("width").Value),
                                   Height = Convert.ToInt32(xconfig.Element("height").Value),
                                   BackgroundColor = xconfig.Element("backgroundcolor").Value,
                                   BorderColor = xconfig.Element("bordercolor").Value,
                                   BorderWidth = Convert.ToInt32(xconfig.Element("borderwidth").Value),
                                   SizeMode = xconfig.Element("sizemode").Value,
                                   SlideDuration = Convert.ToInt32(xconfig.Element("slideduration").Value),
                                   ImageURLs = xconfig.Element("imageurls").Value,
                               };
                List<ControlInfo> configs = xconfigs.ToList();

                // Only the first ControlInfo record is used; with none, configs[0] throws and
                // setup stops here.
                dataWidth = configs[0].Width;
                dataHeight = configs[0].Height;
                dataBackgroundColor = configs[0].BackgroundColor;
                dataBorderColor = configs[0].BorderColor;
                dataBorderWidth = configs[0].BorderWidth;
                dataSizeMode = configs[0].SizeMode;
                dataSlideDuration = configs[0].SlideDuration;

                // min max of widget dimensions.
                if (dataWidth < 25) dataWidth = 25;
                if (dataHeight < 25) dataHeight = 25;
                if (dataWidth > 2000) dataWidth = 2000;
                if (dataHeight > 2000) dataHeight = 2000;

                // min max of borders.
                if (dataBorderWidth < 0) dataBorderWidth = 0;
                // The border is limited to a quarter of each dimension. Example: width 100, height
                // 60, border 20 passes the width limit of 25 but not the height limit of 15, so it
                // becomes 15.
                if (dataBorderWidth > dataWidth * 0.25) dataBorderWidth = System.Convert.ToInt32(dataWidth * 0.25);
                if (dataBorderWidth > dataHeight * 0.25) dataBorderWidth = System.Convert.ToInt32(dataHeight * 0.25);               

                // update widget dimensions
                LayoutRoot.Width = dataWidth;
                LayoutRoot.Height = dataHeight;

                // update inside border dimensions
                gridMain.Width = dataWidth - (dataBorderWidth * 2);
                gridMain.Height = dataHeight - (dataBorderWidth * 2);               

                // update inside border color
                try
                {
                    // The color string is read as #AARRGGBB, two hex digits each at offsets 1, 3,
                    // 5 and 7. A shorter string or non-hex text throws, and the catch falls back
                    // to opaque black.
                    byte a = System.Convert.ToByte(int.Parse(configs[0].BackgroundColor.Substring(1, 2), System.Globalization.NumberStyles.HexNumber));
                    byte r = System.Convert.ToByte(int.Parse(configs[0].BackgroundColor.Substring(3, 2), System.Globalization.NumberStyles.HexNumber));
                    byte g = System.Convert.ToByte(int.Parse(configs[0].BackgroundColor.Substring(5, 2), System.Globalization.NumberStyles.HexNumber));
                    byte b = System.Convert.ToByte(int.Parse(configs[0].BackgroundColor.Substring(7, 2), System.Globalization.NumberStyles.HexNumber));

                    Color color = Color.FromArgb(a, r, g, b);
                    gridMain.Background = new SolidColorBrush(color);
                }
                catch
                {
                    gridMain.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                }                

                // update image dimensions
                imgOne.Width = gridMain.Width;
                imgOne.MinWidth = gridMain.Width;
                imgOne.Height = gridMain.Height;
                imgOne.MinHeight = gridMain.Height;

                
                imgTwo.Width = gridMain.Width;
                imgTwo.MinWidth = gridMain.Width;
                imgTwo.Height = gridMain.Height;
                imgTwo.MinHeight = gridMain.Height;

                // update outside border color
                try
                {
                    // Same #AARRGGBB parsing as for the background, with an opaque dark grey
                    // fallback.
                    byte a = System.Convert.ToByte(int.Parse(configs[0].BorderColor.Substring(1, 2), System.Globalization.NumberStyles.HexNumber));
                    byte r = System.Convert.ToByte(int.Parse(configs[0].BorderColor.Substring(3, 2), System.Globalization.NumberStyles.HexNumber));
                    byte g = System.Convert.ToByte(int.Parse(configs[0].BorderColor.Substring(5, 2), System.Globalization.NumberStyles.HexNumber));
                    byte b = System.Convert.ToByte(int.Parse(configs[0].BorderColor.Substring(7, 2), System.Globalization.NumberStyles.HexNumber));

                    Color color = Color.FromArgb(a, r, g, b);
                    LayoutRoot.Background = new SolidColorBrush(color);
                }
                catch
                {
                    LayoutRoot.Background = new SolidColorBrush(Color.FromArgb(255, 50, 50, 50));
                }

                // update image mode
                if (configs[0].SizeMode.ToLower() == "fill")
                {
                    imgOne.Stretch = Stretch.Fill;
                    imgTwo.Stretch = Stretch.Fill;
                }
                else if (configs[0].SizeMode.ToLower() == "uniform")
                {
                    imgOne.Stretch = Stretch.Uniform;
                    imgTwo.Stretch = Stretch.Uniform;
                }
                else if (configs[0].SizeMode.ToLower() == "none")
                {
                    imgOne.Stretch = Stretch.None;
                    imgTwo.Stretch = Stretch.None;
                }
                else if (configs[0].SizeMode.ToLower() == "uniformtofill")
                {
                    imgOne.Stretch = Stretch.UniformToFill;
                    imgTwo.Stretch = Stretch.UniformToFill;
                }
                else
                {
                    imgOne.Stretch = Stretch.Fill;
                    imgTwo.Stretch = Stretch.Fill;
                }

                // update images

                sImageUrls = configs[0].ImageURLs.Split('|');
                if (sImageUrls != null && sImageUrls.Length > 0)
                {
                    iImageIndex = 0;
                    iImageDisplayed = 1;
                    imgOne.Source = new BitmapImage(new Uri(sImageUrls[iImageIndex]));
                                       
                    if (sImageUrls.Length > 1)
                        iImageIndex = 1;
                    else
                        iImageIndex = 0;
                }

                // update rect geometry
                // Clips to the inner area so images parked above the frame are not drawn over the
                // border.
                rgGrid.Rect = new Rect(0, 0, imgOne.Width, imgOne.Height);

                // update slide duration
                if (configs[0].SlideDuration < 5) dataSlideDuration = 5;

                // setup animations

                daImageOne.From = -dataHeight;
                daImageOne.To = 0;

                daImageTwo.From = -dataHeight;
                daImageTwo.To = 0;
                
                // assign timer for image display
                imgTimer = new DispatcherTimer();
                imgTimer.Tick += imgTimer_Tick;
                // Interval in whole seconds from the clamped duration; the timer is started by
                // imgOne's first open or failure, not here.
                imgTimer.Interval = TimeSpan.FromSeconds(dataSlideDuration);

            }
            catch (Exception ex)
            {
                // Rethrown on the dispatcher, so Application.UnhandledException reports it.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { throw ex; });
            }
        }

        /// <summary>
        /// Fires on every imgOne load, but bStart limits the action to the first one.
        /// </summary>
        private void imgOne_ImageOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                if (bStart)
                {
                    sbImageOne.Begin();
                    bStart = false;
                    imgTimer.Start();
                }
            }
            catch { }
        }             

        // animation finished one
        private void sbImageOne_Completed(Object sender, EventArgs e)
        {
            try
            {
                // Loads the URL at iImageIndex into imgTwo while imgOne is shown, then parks
                // imgTwo one widget height up and gives it the higher ZIndex so its slide covers
                // imgOne. With three URLs, after the first slide iImageIndex is 1, so imgTwo gets
                // the second URL.
                imgTwo.Source = new BitmapImage(new Uri(sImageUrls[iImageIndex]));

                imgTwo.SetValue(Canvas.TopProperty, (double)(0 - dataHeight));

                imgTwo.SetValue(Canvas.ZIndexProperty, 100);
                imgOne.SetValue(Canvas.ZIndexProperty, 99);                
            }
            catch (Exception ex)
            {
                // A relative URL is reported as in the constructor.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { throw ex; });
            }
        }

        // animation finished two
        private void sbImageTwo_Completed(Object sender, EventArgs e)
        {
            try
            {
                // Mirror of the handler above with the images swapped. Continuing with three URLs:
                // the tick that began sbImageTwo moved iImageIndex to 2, so imgOne gets the third
                // URL, and the next tick wraps the index to 0.
                imgOne.Source = new BitmapImage(new Uri(sImageUrls[iImageIndex]));

                imgOne.SetValue(Canvas.TopProperty, (double)(0 - dataHeight));
                
                imgOne.SetValue(Canvas.ZIndexProperty, 100);
                imgTwo.SetValue(Canvas.ZIndexProperty, 99);                
            }
            catch (Exception ex)
            {
                // A relative URL is reported as in the constructor.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { throw ex; });
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch { }
        }       

        private void imgTimer_Tick(object sender, EventArgs e)
        {
            SetNextImage();
        }

        /// <summary>
        /// A failed first load still starts the first slide and the timer, so the show goes on past
        /// an image that cannot be loaded.
        /// </summary>
        private void imgOne_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            try
            {
                if (bStart)
                {
                    sbImageOne.Begin();
                    bStart = false;
                    imgTimer.Start();
                }
            }
            catch { }
        }

        private void imgTwo_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        private void SetNextImage()
        {
            try
            {
                // Stopping here and restarting at the end measures each interval from this step;
                // if anything throws in between, the catch swallows it and the timer stays
                // stopped.
                imgTimer.Stop();

                if (sImageUrls != null && sImageUrls.Length > 0)
                {
                    // Begins the storyboard of the image not shown, which the previous completion
                    // handler loaded and parked.
                    if (iImageDisplayed == 1)
                    {
                        sbImageTwo.Begin();
                        iImageDisplayed = 2;
                    }
                    else
                    {
                        sbImageOne.Begin();
                        iImageDisplayed = 1;
                    }

                    // Advances the next-URL index with wraparound: with three URLs it goes 0, 1,
                    // 2, then back to 0.
                    if (iImageIndex + 1 < sImageUrls.Length)
                        iImageIndex++;
                    else
                        iImageIndex = 0;

                }             

                imgTimer.Start();
            }
            catch { }
        }
    }
}
