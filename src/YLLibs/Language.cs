using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace YLLibs
{
    /// <summary>
    /// The strings of one language file in the lang folder: plain strings by key, and the texts of
    /// the named controls of each window and page, by class name.
    /// </summary>
    public class Language
    {
        Dictionary<string, string> Strings = new Dictionary<string, string>();
        Dictionary<string, XElement> Windows = new Dictionary<string, XElement>();

        public Language(string fileName)
        {
            XElement root = XElement.Load(Global.ModulePath + "\\lang\\" + fileName);
            foreach (XElement e in root.Elements("string"))
            {
                Strings[(string)e.Attribute("key")] = e.Value;
            }
            foreach (XElement e in root.Elements("window"))
            {
                Windows[(string)e.Attribute("class")] = e;
            }
        }

        /// <summary>
        /// The string for key, or the key itself where the file lacks it.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                return Strings.TryGetValue(key, out value) ? value : key;
            }
        }

        /// <summary>
        /// Sets the title of a window and the texts of its named controls from the entries for its
        /// class.
        /// </summary>
        public void ReplaceWindowStrings(FrameworkElement target)
        {
            XElement entries;
            if (!Windows.TryGetValue(target.GetType().Name, out entries)) return;

            Window window = target as Window;
            if (window != null && entries.Attribute("title") != null)
            {
                window.Title = (string)entries.Attribute("title");
            }
            foreach (XElement e in entries.Elements("control"))
            {
                object control = target.FindName((string)e.Attribute("name"));
                if (control is HeaderedContentControl)
                    ((HeaderedContentControl)control).Header = e.Value;
                else if (control is HeaderedItemsControl)
                    ((HeaderedItemsControl)control).Header = e.Value;
                else if (control is ContentControl)
                    ((ContentControl)control).Content = e.Value;
                else if (control is TextBlock)
                    ((TextBlock)control).Text = e.Value;
            }
        }
    }
}
