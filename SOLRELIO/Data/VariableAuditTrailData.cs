namespace SOLRELIO.Data
{
    /// <summary>One variable written by the user, for the audit trail.</summary>
    public class VariableAuditTrailData
    {
        public VariableAuditTrailData(string variableName, object newValue, object oldValue)
        {
            VariableName = variableName;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public string VariableName { get; private set; }
        public object NewValue { get; private set; }
        public object OldValue { get; private set; }
    }
}
