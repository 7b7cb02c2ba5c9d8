// Stand-in for System.Diagnostics.Eventing.Reader, which Mono lacks (see EventLogReader.cs): one Event
// element of a channel file in Windows event XML.
using System.Globalization;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public class EventRecord
    {
        private static readonly XNamespace Events = "http://schemas.microsoft.com/win/2004/08/events/event";
        private readonly XElement element;

        internal EventRecord(XElement element)
        {
            this.element = element;
        }

        private XElement SystemElement
        {
            get { return element.Element(Events + "System"); }
        }

        public string ProviderName
        {
            get { return (string)SystemElement?.Element(Events + "Provider")?.Attribute("Name"); }
        }

        public byte? Level
        {
            get { return (byte?)(int?)SystemElement?.Element(Events + "Level"); }
        }

        /// <summary>
        /// SystemTime is UTC; like Windows, this gives it in local time.
        /// </summary>
        public DateTime? TimeCreated
        {
            get
            {
                string time = (string)SystemElement?.Element(Events + "TimeCreated")?.Attribute("SystemTime");
                if (time == null)
                {
                    return null;
                }
                return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime();
            }
        }

        /// <summary>
        /// Returns the Message already rendered into the element's RenderingInfo, or null without
        /// one; on Windows the description is formatted from the provider's message resources.
        /// </summary>
        public string FormatDescription()
        {
            return (string)element.Element(Events + "RenderingInfo")?.Element(Events + "Message");
        }

        public string ToXml()
        {
            return element.ToString(SaveOptions.DisableFormatting);
        }
    }
}
