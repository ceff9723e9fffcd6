// The start of the frame stand-in (stands in for an FDT frame application's DTM commands): one job per
// command line argument, run in order on one DTM and its device stand-in.
using System;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace DTMWPG.Stubs
{
    public static class Program
    {
        private static readonly string[] Jobs = { "identify", "online", "upload", "compare", "download", "read", "write", "print" };

        /// <summary>
        /// Jobs: identify, online, upload, compare, download, read &lt;item…&gt;, write &lt;item&gt;=&lt;value&gt;…, print.
        /// Reads and writes go to the device while online, else to the DTM's dataset.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: FdtFrame.exe job…   jobs: identify online upload compare download read <item…> write <item>=<value>… print");
                return 1;
            }
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Type businessObject = FdtFrame.FindBusinessObject(Path.Combine(folder, "DTMWPGRev1.dll"));
            if (businessObject == null)
            {
                Console.WriteLine("DTMWPGRev1.dll holds no class with the ProgID " + FdtFrame.BusinessObjectProgId);
                return 2;
            }
            FdtFrame frame = new FdtFrame(folder) { Output = Console.Out };
            OperationMode mode = OperationMode.Offline;
            Console.WriteLine("start {0}: {1}", businessObject.FullName, frame.Start(Activator.CreateInstance(businessObject)));
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "identify":
                        foreach (Protocols protocol in new[] { Protocols.HART, Protocols.DORTEVIK })
                            Console.WriteLine("identify {0}: {1}", protocol, frame.Identify(EnumUtility.GetEnumDescription(protocol)));
                        break;
                    case "online":
                        Console.WriteLine("online: {0}", frame.GoOnline());
                        mode = frame.IsOnline ? OperationMode.Online : OperationMode.Offline;
                        break;
                    case "upload":
                        Console.WriteLine("upload: {0}", frame.Upload());
                        break;
                    case "compare":
                        Console.WriteLine("compare: {0}", frame.Compare());
                        break;
                    case "download":
                        Console.WriteLine("download: {0}", frame.Download());
                        break;
                    case "read":
                        string[] names = args.Skip(i + 1).TakeWhile(arg => !Jobs.Contains(arg)).ToArray();
                        i += names.Length;
                        ItemValueResultCollection values;
                        Console.WriteLine("read: {0}", frame.Read(mode, out values, names));
                        foreach (ItemValueResult value in values ?? new ItemValueResultCollection())
                            Console.WriteLine("  {0} = {1} ({2})", value.Name, value.Value, StatusCode.IsGood(value.StatusCode) ? "Good" : value.StatusCode.Classification);
                        break;
                    case "write":
                        for (; i + 1 < args.Length && args[i + 1].Contains("="); i++)
                        {
                            string[] pair = args[i + 1].Split(new[] { '=' }, 2);
                            Console.WriteLine("write {0} = {1}: {2}", pair[0], pair[1], frame.Write(mode, pair[0], pair[1]));
                        }
                        break;
                    case "print":
                        Console.WriteLine("print: {0}", frame.Print());
                        break;
                    default:
                        Console.WriteLine("unknown job {0}", args[i]);
                        return 1;
                }
            }
            return 0;
        }
    }
}
