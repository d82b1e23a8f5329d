using System;
using System.Collections.Generic;
using log4net;

namespace TorteTro
{
    /// <summary>
    /// Provides a NetFlow packet parser.
    /// </summary>
    public sealed class Parser
    {
        /// <summary>
        /// Initializes a new instance of Parser class.
        /// </summary>
        public Parser()
        {
            this.templates = new TemplateDictionary();
        }

        /// <summary>
        /// This event is triggered when a new template is added to the collection.
        /// </summary>
        public event EventHandler<TemplateAddedEventArgs> TemplateAdded;

        /// <summary>
        /// Gets the template collection.
        /// </summary>
        public TemplateDictionary Templates
        {
            // This is the live cache Parse updates, not a copy; changes made through it are seen
            // by later Parse calls.
            get { return this.templates; }
        }

        /// <summary>
        /// Parses NetFlow Header.
        /// </summary>
        /// <param name="packetReader">The IPacketReader implementation to use when reading the raw packet.</param>
        public Packet Parse(IPacketReader packetReader)
        {
            if (packetReader == null)
            {
                throw new ArgumentNullException("packetReader");
            }

            // Parse the header
            var header = packetReader.ReadHeader();

            // The header is read first so the reader sits right after it, which the two-argument
            // overload requires.
            return Parse(header, packetReader);
        }

        /// <summary>
        /// Reads the specified packet and parses the flow sets.
        /// </summary>
        /// <param name="header">The packet header associated with the raw packet.</param>
        /// <param name="packetReader">The IPacketReader implementation to use when reading the raw packet.</param>
        public Packet Parse(Header header, IPacketReader packetReader)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            if (packetReader == null)
            {
                throw new ArgumentNullException("packetReader");
            }

            // Flowsets are read from the current position, so a reader anywhere else would misread
            // every flowset.
            if (packetReader.Position != header.Size)
            {
                throw new InvalidOperationException("The reader position is not immediately after the header.");
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("=====================================================================");
                log.Debug(header);
            }

            var flowSets = new List<FlowSet>();
            // Keep reading the reader until the stream is empty.
            while (!packetReader.IsEndOfStream)
            {
                log.Debug("---------------------------------------------------------------------");
                // The same dictionary goes to every flowset and template sets update it before the
                // next read, so a data set can use templates defined earlier in the same packet
                // but not later ones.
                var flowSet = packetReader.ReadFlowSet(header, templates);

                flowSets.Add(flowSet);

                // Look for template flow sets and update the template collection.
                var flowSetType = flowSet.Header.FlowSetType;
                switch (flowSetType)
                {
                    case FlowSetType.Template:
                        UpdateTemplates((TemplateFlowSet)flowSet);
                        break;
                    case FlowSetType.OptionsTemplate:
                        UpdateTemplates((OptionsTemplateFlowSet)flowSet);
                        break;
                    case FlowSetType.Data:
                        // No need to do anything since PacketReader handles adding DataRecords
                        break;
                    default:
                        // Parsing ends with an exception here; the flowsets already read are not
                        // returned.
                        throw new NotSupportedException("The flow set type is not supported: " + flowSet.Header.FlowSetType);

                }
            }
            return new Packet(header, flowSets);
        }

        /// <summary>
        /// Raises the event <see cref="TemplateAdded"/> event. If there are no handlers
        /// attached to the event then nothing will be done.
        /// </summary>
        /// <param name="template">The template that was added to the collection.</param>
        private void OnTemplateAdded(Template template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            this.OnTemplateAdded(new TemplateAddedEventArgs(template));
        }

        /// <summary>
        /// Raises the event <see cref="TemplateAdded"/> event. If there are no handlers
        /// attached to the event then nothing will be done.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        private void OnTemplateAdded(TemplateAddedEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                throw new ArgumentNullException("eventArgs");
            }

            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a call on null.
            var handler = this.TemplateAdded;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Reads over a template flowset and updates the current template collection.
        /// </summary>
        /// <param name="templateFlowset">The template flow set.</param>
        private void UpdateTemplates(IEnumerable<Template> templateFlowset)
        {
            // Update the templates and fire the template added event for each added template.
            foreach (var template in templateFlowset)
            {
                // Options and data templates share one ID space. The indexer replaces any template
                // with the same ID, and the event fires for replacements as well as new IDs.
                this.templates[template.Id] = template;
                this.OnTemplateAdded(template);
            }
        }

        /// <summary>
        /// The template collection used to cache flow templates.
        /// </summary>
        private readonly TemplateDictionary templates;

        /// <summary>
        /// Logs important information.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

}
