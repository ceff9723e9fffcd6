// Stand-in for the DORTEVIK wireless HART pressure gauge on the other end of the HART channel: a
// plain device that keeps variable values (initial values from an editable XML data file) and
// answers the HART commands of the package's command definitions from that state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace DTMWPG.Stubs
{
    /// <summary>
    /// A HART device: a command's request data are decoded into its request parameters and stored
    /// (writes), and its reply data are encoded from the stored values (reads), both with the
    /// package's command definitions and the framework's HartEncoding.
    /// </summary>
    public class HartDevice : IHartChannel
    {
        private const byte TooFewDataBytes = 5;
        private const byte CommandNotImplemented = 64;

        private readonly HartConfiguration _Configuration;
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();
        private readonly HashSet<int> _Commands;

        /// <summary>
        /// Creates the device from the package's HART configuration and its data file.
        /// </summary>
        /// <param name="configuration">the package's HART configuration: the commands and their data</param>
        /// <param name="dataFile">XML file <c>&lt;HartDevice commands="…"&gt;&lt;Value name="…" value="…"/&gt;…</c> (see the package's HartDevice.xml)</param>
        public HartDevice(HartConfiguration configuration, string dataFile)
        {
            _Configuration = configuration;
            XmlDocument document = new XmlDocument();
            document.Load(dataFile);
            foreach (XmlElement value in document.DocumentElement.GetElementsByTagName("Value"))
                _Values[value.GetAttribute("name")] = value.GetAttribute("value");
            string commands = document.DocumentElement.GetAttribute("commands");
            if (commands.Length > 0)
                _Commands = new HashSet<int>(commands.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
        }

        /// <summary>
        /// Answers a command: response code 0 and the reply data, 64 for a command the device does
        /// not implement, 5 when the request data fit no transaction of the command.
        /// </summary>
        public byte[] SendCommand(int command, byte[] request)
        {
            lock (_Values)
            {
                HartCommandDefinition definition = _Commands != null && !_Commands.Contains(command) ? null
                    : _Configuration.Commands.FirstOrDefault(candidate => candidate.Number == command);
                if (definition == null)
                    return new byte[] { CommandNotImplemented, 0 };
                TransactionDefinition transaction = definition.Transactions
                    .FirstOrDefault(candidate => HartEncoding.Encode(Parameters<RequestDefinition>(candidate)).Length == request.Length);
                if (transaction == null)
                    return new byte[] { TooFewDataBytes, 0 };
                List<IParameter> requests = Parameters<RequestDefinition>(transaction);
                HartEncoding.Decode(request, requests);
                foreach (IParameter parameter in requests.Where(parameter => !parameter.IsConstantParam))
                    _Values[parameter.Name] = parameter.Value;
                List<IParameter> replies = Parameters<ReplyDefinition>(transaction);
                foreach (IParameter parameter in replies.Where(parameter => !parameter.IsConstantParam && _Values.ContainsKey(parameter.Name)))
                    parameter.Value = _Values[parameter.Name];
                return new byte[] { 0, 0 }.Concat(HartEncoding.Encode(replies)).ToArray();
            }
        }

        private static List<IParameter> Parameters<T>(TransactionDefinition transaction) where T : ParameterDefinition
        {
            return transaction.Children.OfType<T>().Select(definition => (IParameter)new Parameter(definition)).ToList();
        }
    }
}
