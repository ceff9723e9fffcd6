using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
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

        [Fact]
        public void TheViewOfTheOfflineParameterisationEditsTheDatasetWhileTheDtmIsOnline()
        {
            FdtFrame frame = DtmTests.StartDtm();
            Assert.True(frame.GoOnline());
            foreach (Tuple<string, OperationMode> application in new[] { Tuple.Create("fdtOfflineParameterize", OperationMode.Offline), Tuple.Create("fdtOnlineParameterize", OperationMode.Online) })
            {
                string view = ((IWPGDeviceDtm)frame.Dtm).GetDTMData("ActiveXViewDefinition", "<FunctionCall applicationId=\"" + application.Item1 + "\" />");
                Assert.Equal(application.Item2, ((ActiveXViewDefinition)Serializer<ActiveXViewDefinition>.Deserialize(view)).Mode);
            }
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
