using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// This data item can be added to Widgets that provides Date Support ,
    /// e.g Trending Chart.
    /// </summary>
    public class DateDataItem : DataItem
    {
        private DateTime _CurrentDate;
        private string _Format = string.Empty;
        #region Constructors
        public DateDataItem(
            VariableDefinition dataItemDefinition, 
            IClientDevice device, 
            IResourceProvider stringProvider, 
            ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
            if (dataItemDefinition == null)
                return;
            _Format = dataItemDefinition.FormatString;
        }
        #endregion


        /// <summary>
        /// THis API is used by the Chart Widget Only. this API sets the current Data Item.
        /// This is required to populate the parent Date DataItem..
        /// </summary>
        /// <param name="date"></param>
        public void SetCurrentDataItem(DateTime date)
        {
            _CurrentDate = date;
        }


        /// <summary>
        /// Gets formatted Date Text.
        /// </summary>
        public override void GetFormatedText()
        {
            if (Value == null)
            {
                _Log.Debug("DateDataItem :: GetFormatedText : Value is Null.", LogType.FILE);
                return;
            }
            if (Value is DateTime)
            {
                DateTime date;
                bool converted = DateTime.TryParse(Value.ToString(), out date);
                if (converted)
                    _Text = date.Date.ToString();
            }
            else
            {
                //Convert Seconds to TimeSpan.
                double iSeconds;
                bool parsed = double.TryParse(Value.ToString(), out iSeconds);

                if (parsed)
                {
                    // Numbers are seconds added to 1 January 1996; for example 90061 gives 2
                    // January 1996 01:01:01.
                    TimeSpan span = TimeSpan.FromSeconds(iSeconds);
                    int hour ;
                    // A value that is zero, or that does not parse as an integer such as 1.5, sets
                    // "None", which is then overwritten whenever a format is configured.
                    int.TryParse(Value.ToString(), out hour);
                    if (hour == 0)
                    {
                        _Text = "None";
                    }
                    DateTime value2 = new DateTime(1996, 1, 1);
                    DateTime date = value2 + span;
                    // Get text for DateTime with format.
                    if (String.IsNullOrEmpty(_Format))
                        return;

                    // _Format is a composite format with the date as argument {0}, not a bare date
                    // pattern.
                    _Text = String.Format(_Format, date);
                }
            }
        }

        /// <summary>
        /// If no DateTime is set currently for this Data Item, Default Date Object will be returned.
        /// </summary>
        /// <returns>Currently selected Date Value</returns>
        public DateTime GetCurrentDataItem()
        {
            return _CurrentDate;
        }

        /// <summary>
        /// Sets or Gets the UserValue. [Warning:This should be of the similar formatete as specified in the "DataFormat" attribute
        /// of the definition file]
        /// </summary>
        public override void SetUserValue(object value)
        {
            if (value == null)
            {
                _Log.Info("DateDataItem :: SetUserValue : value is Null.", LogType.FILE);
                return;
            }
            // The parsed date is kept as the current date for GetCurrentDataItem; a failed parse
            // resets it to DateTime.MinValue and the user value is left unchanged.
            bool success = DateTime.TryParse(value.ToString(), out _CurrentDate);
            if (success)
            {
                base.SetUserValue(_CurrentDate);
                OnPropertyChanged("Value");
            }
        }
    }
}
