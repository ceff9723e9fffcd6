using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using DTMWPG.Stubs;
using DTMWPGRev1;
using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.DTM;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// How the frame reaches the DTM's user interface through the business object, as the frame stand-in
    /// starts it; the UI class is inspected as metadata (it embeds WPF, which Mono lacks).
    /// </summary>
    public class DtmUITests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void TheProgIdTheBusinessObjectGivesIsAUIThatTakesTheFramesInit()
        {
            FdtFrame frame = DtmTests.StartDtm();
            string progId = ((IDtmActiveXInformation)frame.Dtm).GetActiveXProgId("<FunctionCall applicationId=\"fdtOnlineParameterize\" />");
            string[] paths = Directory.GetFiles(Folder, "*.dll").Concat(Directory.GetFiles(Path.GetDirectoryName(typeof(object).Assembly.Location), "*.dll")).ToArray();
            using (MetadataLoadContext metadata = new MetadataLoadContext(new PathAssemblyResolver(paths), typeof(object).Assembly.GetName().Name))
            {
                Type control = metadata.LoadFromAssemblyName("DTMWPGRev1").GetTypes().Single(type => type.GetCustomAttributesData()
                    .Any(attribute => attribute.Constructor.DeclaringType.Name == nameof(ProgIdAttribute) && (string)attribute.ConstructorArguments[0].Value == progId));
                Assert.Contains(typeof(IDtmActiveXControl).FullName, control.GetInterfaces().Select(type => type.FullName));
            }
        }

        /// <summary>The frame calls each function the DTM lists with its applicationId or functionId; the view of the offline one edits the dataset while online.</summary>
        [Fact]
        public void EachFunctionTheDtmListsOpensItsView()
        {
            FdtFrame frame = DtmTests.StartDtm();
            Assert.True(frame.GoOnline());
            Dictionary<string, string> views = new Dictionary<string, string>();
            foreach (XAttribute function in XElement.Parse(((IDtm)frame.Dtm).GetFunctions("")).Elements().Select(element => element.Attributes().Single()))
            {
                string view = ((IWPGDeviceDtm)frame.Dtm).GetDTMData("ActiveXViewDefinition", new XElement("FunctionCall", function).ToString());
                ActiveXViewDefinition definition = (ActiveXViewDefinition)Serializer<ActiveXViewDefinition>.Deserialize(view);
                views[function.Name + " " + function.Value] = definition.ApplicationID + " " + definition.Mode;
            }
            Assert.Equal(new Dictionary<string, string>
            {
                { "applicationId fdtOnlineParameterize", "fdtOnlineParameterize Online" },
                { "applicationId fdtOfflineParameterize", "fdtOfflineParameterize Offline" },
                { "functionId About", "About Offline" }
            }, views);
        }

        /// <summary>Its client device is online only once told so (the wizards wait for it); a UI opened on an online DTM missed the event.</summary>
        [Fact]
        public void AUIOpenedOnAnOnlineDtmIsToldItIsOnline()
        {
            FdtFrame frame = DtmTests.StartDtm();
            GenericDeviceDTM2 dtm = (GenericDeviceDTM2)frame.Dtm;
            UI offline = new UI();
            dtm.RegisterActiveX("1", offline);
            // (the business object's own event goes to its UI class only, which touches WPF)
            dtm.UnRegisterActiveX("1");
            Assert.True(frame.GoOnline());
            UI online = new UI();
            dtm.RegisterActiveX("2", online);
            Assert.Empty(offline.Events);
            Assert.Equal(new[] { "OnlineStateChanged True" }, online.Events);
        }

        private class UI : IDeviceDTMActiveXControl
        {
            public readonly List<string> Events = new List<string>();

            public void NotifyDTMBOEvent(string eventName, string eventParameter)
            {
                Events.Add(eventName + " " + eventParameter);
            }
        }
    }
}
