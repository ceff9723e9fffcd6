using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>Receives the status of a print item's read, once its value is set.</summary>
    public delegate void PrintItemReadDelegate(StatusCode status);

    /// <summary>
    /// An item of the printed report, named in the package's print section. The plain item prints
    /// the value of the variable of its name from the offline dataset (the text of its enumeration's
    /// item for a variable with an enumeration); business-logic classes
    /// derive from it and read, compute and set their value and unit themselves, then call back.
    /// </summary>
    public class PrintItem
    {
        protected string _Name;
        protected DeviceDTMBase _Dtm;
        protected ILogger _Log;
        protected VariableDefinition _VariableDefinition;
        protected string _Value = string.Empty;
        protected string _Unit = string.Empty;
        protected StatusCode _Status = StatusCode.Bad;

        /// <summary>
        /// Creates the print item.
        /// </summary>
        /// <param name="name">the item's name, usually a variable of the device configuration</param>
        /// <param name="dtm">the DTM it reads from</param>
        /// <param name="logger">logger</param>
        public PrintItem(string name, DeviceDTMBase dtm, ILogger logger)
        {
            _Name = name;
            _Dtm = dtm;
            _Log = logger;
            _VariableDefinition = dtm.GetVariableDefinition(name);
        }

        /// <summary>The item's name, its value as text and the status of its read, for the report.</summary>
        public string Name { get { return _Name; } }
        public string Value { get { return _Value; } }

        /// <summary>The unit, a resource key or a text.</summary>
        public string Unit { get { return _Unit; } }
        public StatusCode Status { get { return _Status; } }

        /// <summary>Reads the value; the callback is called once it is set (a failed read calls it with the bad status).</summary>
        public virtual void Read(PrintItemReadDelegate callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new Item(_Name));
            _Dtm.ReadAsync(new OperationContext(), items, readResponse =>
            {
                ItemValueResult result = readResponse.ResultCollection == null ? null : readResponse.ResultCollection[_Name];
                if (result != null && result.Value != null)
                {
                    string label = _Dtm.FDADeviceConfiguration.GetEnumLabel(_Name, result.Value.ToString());
                    SetValue(label == null ? result.Value.ToString() : _Dtm.ResourceProvider.GetString(label));
                }
                _Status = result == null ? StatusCode.Bad : result.StatusCode;
                callback(_Status);
            });
        }

        protected void SetValue(string value)
        {
            _Value = value;
        }

        protected void SetUnit(string unit)
        {
            _Unit = unit;
        }
    }
}
