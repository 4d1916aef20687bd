/*
 * Holds one slideshow configuration record: size, colors as strings, border width, size mode name,
 * slide duration and a single string of image URLs. The properties only store and return their
 * backing fields, and nothing is checked or clamped here.
 */
namespace SelneVio
{
    public class ControlInfo
    {
        private int iWidth = 0;
        private int iHeight = 0;
        /// <summary>
        /// These defaults apply only to properties left unset; the page's query sets every property
        /// from the XML.
        /// </summary>
        private string sBackgroundColor = "#FF000000";
        private string sBorderColor = "#FFFFFFFF";
        private int iBorderWidth = 0;
        private string sSizeMode = "Fill";
        private int iSlideDuration = 5;
        private string sImageURLs = "";

        public ControlInfo()
        {
        }

        public int Width { get { return iWidth; } set { iWidth = value; } }
        public int Height { get { return iHeight; } set { iHeight = value; } }
        public string BackgroundColor { get { return sBackgroundColor; } set { sBackgroundColor = value; } }
        public string BorderColor { get { return sBorderColor; } set { sBorderColor = value; } }
        public int BorderWidth { get { return iBorderWidth; } set { iBorderWidth = value; } }
        public string SizeMode { get { return sSizeMode; } set { sSizeMode = value; } }
        public int SlideDuration { get { return iSlideDuration; } set { iSlideDuration = value; } }
        public string ImageURLs { get { return sImageURLs; } set { sImageURLs = value; } }
    }
}
