// Stand-in for the Silverlight 5 runtime's browser bridge: the page is an XHTML file that the
// host opens, and there is no script engine, so Eval writes its script to standard error.
using System;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlDocument Document { get; private set; }
        public static HtmlWindow Window { get; } = new HtmlWindow();

        // The host's call: opens the page that holds the control.
        public static void Open(string path) { Document = new HtmlDocument { xDocument = XDocument.Load(path) }; }
    }

    public class HtmlDocument
    {
        internal XDocument xDocument;

        public HtmlElement GetElementById(string id)
        {
            XElement found = xDocument.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id);
            return found == null ? null : new HtmlElement { xElement = found };
        }
    }

    public class HtmlElement
    {
        internal XElement xElement;

        public string GetAttribute(string name) { return (string)xElement.Attribute(name); }
    }

    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}
