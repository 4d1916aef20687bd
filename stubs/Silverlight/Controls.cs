// Stand-in for the Silverlight 5 runtime's controls, media and animation: only what SelneVio
// calls. There is no renderer: the tree holds the values that would be drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public FrameworkElement Content { get; set; }
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();
    }

    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();
    }

    public class Grid : Panel
    {
        public RectangleGeometry Clip { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(typeof(double));
        public static readonly DependencyProperty TopProperty = new DependencyProperty(typeof(double));
        public static readonly DependencyProperty ZIndexProperty = new DependencyProperty(typeof(int));
    }

    public class Image : FrameworkElement
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private ImageSource imgSource;

        public Stretch Stretch { get; set; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        // Setting a BitmapImage loads its URI through the dispatcher.
        public ImageSource Source
        {
            get { return imgSource; }
            set { imgSource = value; Deployment.Current.Dispatcher.BeginInvoke(() => Load(((BitmapImage)value).UriSource)); }
        }

        private void Load(Uri uri)
        {
            try
            {
                // Reads the file or downloads the bytes synchronously on the dispatcher thread and
                // raises ImageOpened or ImageFailed in the same turn, whereas Silverlight
                // downloads in the background.
                byte[] data = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : httpClient.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                // Only the leading signature bytes are checked and nothing is decoded, so a
                // damaged file with a good header still opens, unlike Silverlight, which raises
                // ImageFailed.
                bool png = data.Length > 3 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
                bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
                if (!png && !jpeg) throw new InvalidDataException("Not a PNG or JPEG image: " + uri);
            }
            catch (Exception ex)
            {
                ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs { ErrorException = ex });
                return;
            }
            ImageOpened?.Invoke(this, new RoutedEventArgs());
        }
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color(a, r, g, b); }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class RectangleGeometry
    {
        public Rect Rect { get; set; }
    }

    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public interface IEasingFunction { }

    public class BounceEase : IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public class DoubleAnimation : DependencyObject
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public Duration Duration { get; set; }
        public IEasingFunction EasingFunction { get; set; }
    }

    public class Storyboard : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty = new DependencyProperty(typeof(string));
        public static readonly DependencyProperty TargetPropertyProperty = new DependencyProperty(typeof(DependencyProperty));
        private int iRun;

        public List<DoubleAnimation> Children { get; } = new List<DoubleAnimation>();
        public event EventHandler Completed;

        /// <summary>
        /// Sets each target to From now and to To when its Duration has passed, then raises
        /// Completed. A new Begin drops what the last one still had queued.
        /// </summary>
        public void Begin()
        {
            int run = ++iRun;
            TimeSpan end = TimeSpan.Zero;
            foreach (DoubleAnimation animation in Children)
            {
                var target = (DependencyObject)dictNames[(string)animation.GetValue(TargetNameProperty)];
                var property = (DependencyProperty)animation.GetValue(TargetPropertyProperty);
                if (animation.From.HasValue) target.SetValue(property, animation.From.Value);
                // The value jumps from From to To when Duration ends, and EasingFunction is never
                // read; Silverlight moves the value along the eased curve.
                Deployment.Current.Dispatcher.Post(animation.Duration.TimeSpan, () => { if (run == iRun) target.SetValue(property, animation.To.Value); });
                if (animation.Duration.TimeSpan > end) end = animation.Duration.TimeSpan;
            }
            Deployment.Current.Dispatcher.Post(end, () => { if (run == iRun) Completed?.Invoke(this, EventArgs.Empty); });
        }
    }
}
