using System;
using SOLRELIO.Common;

namespace SOLRELIO.Core
{
    /// <summary>Which view a frame function call opens, and in which mode; crosses BO to UI as XML.</summary>
    [Serializable]
    public class ActiveXViewDefinition
    {
        public OperationMode Mode { get; set; }
        public string ApplicationID { get; set; }
        public string Menu { get; set; }
    }
}
