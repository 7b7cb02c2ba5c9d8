// Stand-in for System.Diagnostics.Eventing.Reader, which Mono lacks. There is no Windows event log
// service here: a channel is read from <folder>/<channel>.xml, <folder> being the environment variable
// EVENTLOG_CHANNELS (a '/' in the channel name makes a subfolder). The file holds Event elements one after
// another, as `wevtutil qe <channel> /f:RenderedXml` prints them. A missing file throws, as a missing
// channel does.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> records = new Queue<EventRecord>();

        public EventLogReader(EventLogQuery eventQuery)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("EVENTLOG_CHANNELS") ?? "", eventQuery.Path + ".xml");
            XmlReaderSettings settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlReader reader = XmlReader.Create(file, settings))
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        records.Enqueue(new EventRecord((XElement)XNode.ReadFrom(reader)));
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
        }

        /// <summary>
        /// The next event of the channel, or null after the last.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return records.Count > 0 ? records.Dequeue() : null;
        }

        public void Dispose()
        {
            records.Clear();
        }
    }
}
