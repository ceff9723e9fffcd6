using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using DTMWPG.Stubs;
using DTMWPGRev1;
using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Core;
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
    }
}
