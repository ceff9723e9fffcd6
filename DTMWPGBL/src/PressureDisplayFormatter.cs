/*
 * Turns a pressure reading into display text whose number of decimals depends on two device
 * values, module_range and pressure_units. ReadFormatterValues asks the device for both values,
 * and its callback maps them through a nested switch to a composite format string. That string
 * goes into the shared static field and is also copied into the instance's own deviceFormat.
 * InitializeFormatter starts the first read and reports readiness at once. Format starts another
 * read on every call, then parses the value as a float, rounds it to five places and applies
 * deviceFormat; until a read has succeeded it returns the value's plain ToString() text.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Formatters;
using SOLRELIO.Util;
using System;
using System.Linq;

namespace DTMWPGBL
{
    /// <summary>
    /// Chooses the display format from module_range (1 to 5) and pressure_units. A module range
    /// outside 1 to 5, or a unit code not listed under its range, falls back to six decimals. For
    /// the same unit code the number of decimals never goes up from range 1 to range 5.
    /// </summary>
    public class PressureDisplayFormatter : FormatterBase
    {
        /// <summary>
        /// Starts at -1 and is written only as the out target of TryParse in the read callback. The
        /// field is never reset. If module_range parses but pressure_units does not, this field
        /// keeps the new range while the format stays as it was.
        /// </summary>
        private int moduleRange = -1;
        /// <summary>
        /// Only consulted when moduleRange is 1 to 5. For any other range the outer default picks
        /// six decimals, whatever unit was parsed.
        /// </summary>
        private int pressureUnit = -1;
        /// <summary>
        /// This field is static and read by other classes through StringFormat, including the
        /// secondary and tertiary dial formatters and the custom scale formatter. Every instance
        /// writes to the same field, so the last callback to finish sets the format everywhere.
        /// </summary>
        private static string stringFormat = string.Empty;
        /// <summary>
        /// One lock object shared by every instance, matching the static stringFormat. It is held
        /// only around the switch and the copy into deviceFormat, so another instance's callback
        /// cannot change stringFormat between this callback's write and its copy.
        /// </summary>
        private static readonly object formatLock = new object();
        /// <summary>
        /// Holds the format chosen by this instance's last successful read. Format uses this field
        /// rather than the static one. A format later written to the static field by another
        /// instance, or through the StringFormat setter, does not change what this instance
        /// displays.
        /// </summary>
        private string deviceFormat = string.Empty;
        /// <summary>
        /// Neither accessor takes formatLock. The getter returns an empty string until some
        /// instance has finished a read. A value assigned through the setter lasts only until any
        /// instance's next successful callback overwrites it.
        /// </summary>
        public static string StringFormat
        {
            get
            {
                return stringFormat;
            }
            set
            {
                stringFormat = value;
            }
        }

        /// <summary>
        /// Only passes its arguments to FormatterBase. No device read starts until
        /// InitializeFormatter or Format is called.
        /// </summary>
        public PressureDisplayFormatter(IDeviceBase device, FormatterDefinition definition, ILogger logger)
            : base(device, definition, logger)
        {

        }

        public override void InitializeFormatter()
        {
            // The read is asynchronous. Callers that see the formatter as initialized can still
            // find stringFormat empty or left over from an earlier read.
            ReadFormatterValues();
            // The flag is set before OnFormatterInitialized is called, so code run from there
            // already finds _IsInitialized true. Neither step waits for the read callback.
            _IsInitialized = true;
            OnFormatterInitialized();
        }

        /// <summary>
        /// Builds a new request on every call and passes it to ReadAsync. Every effect of a read,
        /// on moduleRange, pressureUnit, stringFormat and deviceFormat, comes from the callback
        /// below.
        /// </summary>
        private void ReadFormatterValues()
        {
            // These item names are the keys the callback looks up in ResultCollection. If one is
            // renamed here and not there, every read ends at the missing-value check and the
            // format never changes.
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("module_range"));
            items.Add(new SOLRELIO.Data.Item("pressure_units"));

            // Both items are read in one request. Both must be present and must parse as integers
            // before the format is changed. Any failure returns early and keeps the previous
            // format.
            _Device.ReadAsync(new OperationContext { Priority = SOLRELIO.Core.Priorities.High },
                                             items,
                                             new DeviceReadCallback(readResponse =>
                                             {
                                                 // A missing response or result collection ends the
                                                 // callback before any field is touched, so both
                                                 // parsed fields and both format fields keep their
                                                 // earlier values.
                                                 if (readResponse == null || readResponse.ResultCollection == null)
                                                 {
                                                     _Log.Error("InitializeValidator : readResponse or readResponse.ResultCollection is Null.");
                                                     return;
                                                 }
                                                 // A bad status is logged at Info level, while the
                                                 // other early exits log at Error. The effect is the
                                                 // same in each case: nothing is changed.
                                                 if (!StatusCode.IsGood(readResponse.Status))
                                                 {
                                                     _Log.Info(string.Format("InitializeValidator : Failed to read , response code is {0}.", readResponse.Status.Code));
                                                     return;
                                                 }
                                                 // Contains is checked first and || short-circuits,
                                                 // so the indexer and its Value are reached only for
                                                 // a key that is present.
                                                 if (!readResponse.ResultCollection.Contains("module_range")
                                                      || readResponse.ResultCollection["module_range"].Value == null)
                                                 {
                                                     _Log.Error("InitializeValidator : readResponse.ResultCollection Module Range is Null.");
                                                     return;
                                                 }
                                                 // Both keys are checked for presence before either
                                                 // value is parsed. A response that carries only
                                                 // module_range therefore leaves moduleRange
                                                 // untouched.
                                                 if (!readResponse.ResultCollection.Contains("pressure_units")
                                                      || readResponse.ResultCollection["pressure_units"].Value == null)
                                                 {
                                                     _Log.Error("InitializeValidator : readResponse.ResultCollection Pressure Units is Null.");
                                                     return;
                                                 }
                                                 // On failure TryParse sets moduleRange to 0, but the
                                                 // method returns before the switch, so that 0 is
                                                 // never used to choose a format.
                                                 if (!Int32.TryParse(readResponse.ResultCollection["module_range"].Value.ToString(), out moduleRange))
                                                 {
                                                     _Log.Error("InitializeValidator : readResponse.ResultCollection Pressure Units is Null.");
                                                     return;
                                                 }
                                                 // Reached only after moduleRange has already been
                                                 // overwritten. The value's ToString() text must be a
                                                 // plain integer, so text such as "7.0" fails here
                                                 // and the previous format is kept.
                                                 if (!Int32.TryParse(readResponse.ResultCollection["pressure_units"].Value.ToString(), out pressureUnit))
                                                 {
                                                     _Log.Error("InitializeValidator : readResponse.ResultCollection Pressure Units is Null.");
                                                     return;
                                                 }
                                                 // The outer switch is keyed on module range and the
                                                 // inner switches on the unit code. For example range
                                                 // 1 with unit 7 gives "{0:0.0000}", so 0.0123 shows
                                                 // as "0.0123". Range 5 with unit 7 gives "{0:0.0}",
                                                 // so the same reading shows as "0.0".
                                                 lock (formatLock)
                                                 {
                                                 // On every path through this switch stringFormat is
                                                 // assigned once, to a composite format with a single
                                                 // {0} placeholder that Format passes to
                                                 // string.Format. To add a unit code, add a case to
                                                 // each of the five inner switches; in any range
                                                 // where it is missing, the code falls to six
                                                 // decimals.
                                                 switch (moduleRange)
                                                 {
                                                     #region ModuleType 1-06
                                                     // Module range 1 carries the most decimals. It is
                                                     // the only range where unit 237 reaches five
                                                     // decimals.
                                                     case 1:
                                                         switch (pressureUnit)
                                                         {
                                                             // Units 1 and 12 follow the same ladder: two
                                                             // decimals in range 1, one in range 2, none in
                                                             // ranges 3 to 5. Here 14.696 is first rounded to
                                                             // 14.696 and then shown as "14.70".
                                                             case 1:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             // Units 2, 3, 177 and 178 are formatted alike in
                                                             // every range: two decimals in ranges 1 and 2, one
                                                             // in range 3, and none in ranges 4 and 5.
                                                             case 2:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 3:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             // Units 4, 11, 176 and 239 show whole numbers in
                                                             // every range from 1 to 5. For example 1013.25 shows
                                                             // as "1013".
                                                             case 4:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             // Units 5, 8, 9, 13, 170, 173 and 174 have one
                                                             // decimal only in range 1 and whole numbers in
                                                             // ranges 2 to 5. In range 3, unit 174 reaches that
                                                             // result through "{0:0.}".
                                                             case 5:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             // Units 6 and 171 share a ladder: three decimals
                                                             // here, two in range 2, one in ranges 3 and 4, none
                                                             // in range 5. Here 2.5 shows as "2.500".
                                                             case 6:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             // Units 7, 10 and 14 share one format in every
                                                             // range: four decimals here, then three, two, two
                                                             // and one in ranges 2 to 5.
                                                             case 7:
                                                                 stringFormat = "{0:0.0000}";
                                                                 break;
                                                             case 8:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 9:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 10:
                                                                 stringFormat = "{0:0.0000}";
                                                                 break;
                                                             case 11:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 12:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 13:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 14:
                                                                 stringFormat = "{0:0.0000}";
                                                                 break;
                                                             // Besides 1 to 14, each range lists unit codes 145,
                                                             // 170 to 174, 176 to 179 and 237 to 239. Code 175,
                                                             // and every code not listed, takes the default.
                                                             case 145:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 170:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 171:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             // Unit 172 starts like units 1 and 12, with two
                                                             // decimals and then one, but it keeps one decimal in
                                                             // range 3 and shows whole numbers only from range 4
                                                             // on.
                                                             case 172:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 173:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 174:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 176:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 177:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 178:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             // Unit 179 starts level with units 7, 10 and 14 at
                                                             // four decimals. It keeps three in range 3, where
                                                             // they drop to two, and then goes to two and one.
                                                             case 179:
                                                                 stringFormat = "{0:0.0000}";
                                                                 break;
                                                             // Unit 237 goes from five decimals here to four,
                                                             // three, three and two across ranges 2 to 5. Five
                                                             // decimals is the limit of the rounding in Format:
                                                             // 0.000123 shows as "0.00012".
                                                             case 237:
                                                                 stringFormat = "{0:0.00000}";
                                                                 break;
                                                             case 238:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 239:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             // An unlisted unit code gives six decimals, for
                                                             // example 1.5 shows as "1.500000".
                                                             default:
                                                                 stringFormat = "{0:0.000000}";
                                                                 break;
                                                         }
                                                         break;
                                                     #endregion
                                                     #region ModuleType 06-20000
                                                     // Module range 2: most units drop one decimal
                                                     // compared with range 1, and units 4, 11 and 176
                                                     // stay at no decimals.
                                                     case 2:
                                                         // Example for range 2: unit 1 shows 14.696 as
                                                         // "14.7", one decimal fewer than range 1 gives it.
                                                         switch (pressureUnit)
                                                         {
                                                             case 1:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 2:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 3:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 4:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 5:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 6:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 7:
                                                                 // Unit 7 in this range: 0.0123 shows as "0.012".
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             case 8:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 9:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 10:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             case 11:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 12:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 13:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 14:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             case 145:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 170:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 171:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 172:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 173:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 174:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 176:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 177:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 178:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 179:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             // Four decimals for unit 237 here, so 0.000123 shows
                                                             // as "0.0001".
                                                             case 237:
                                                                 stringFormat = "{0:0.0000}";
                                                                 break;
                                                             case 238:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 239:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             default:
                                                                 stringFormat = "{0:0.000000}";
                                                                 break;
                                                         }
                                                         break;
                                                     #endregion
                                                     #region ModuleType 10-100000
                                                     // Module range 3: most units show at most one
                                                     // decimal. Units 7, 10, 14, 179 and 237 keep two or
                                                     // three.
                                                     case 3:
                                                         // Example for range 3: unit 1 shows 14.696 as "15",
                                                         // and unit 2 shows it as "14.7".
                                                         switch (pressureUnit)
                                                         {
                                                             case 1:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 2:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 3:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 4:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 5:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 6:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 7:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 8:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 9:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 10:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 11:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 12:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 13:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 14:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 145:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 170:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 171:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 172:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 173:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 174:
                                                                 // "{0:0.}" has no digit placeholder after the point,
                                                                 // so .NET formats it like "{0:0}". For example 12.7
                                                                 // shows as "13".
                                                                 stringFormat = "{0:0.}";
                                                                 break;
                                                             case 176:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 177:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 178:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 179:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             // Three decimals for unit 237 here, so 0.000123
                                                             // shows as "0.000".
                                                             case 237:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             case 238:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 239:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             default:
                                                                 stringFormat = "{0:0.000000}";
                                                                 break;
                                                         }
                                                         break;
                                                     #endregion
                                                     #region ModuleType 25-250000
                                                     // Module range 4: almost every unit shows a whole
                                                     // number. Only units 6, 7, 10, 14, 171, 179 and 237
                                                     // keep decimals.
                                                     case 4:
                                                         // Example for range 4: unit 7 shows 2.3456 as
                                                         // "2.35", and unit 1 shows 14.696 as "15".
                                                         switch (pressureUnit)
                                                         {
                                                             case 1:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 2:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 3:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 4:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 5:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 6:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 7:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 8:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 9:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 10:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 11:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 12:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 13:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 14:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 145:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 170:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 171:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 172:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 173:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 174:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 176:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 177:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 178:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 179:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             // Unit 237 keeps three decimals in this range, the
                                                             // same as in range 3.
                                                             case 237:
                                                                 stringFormat = "{0:0.000}";
                                                                 break;
                                                             case 238:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 239:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             default:
                                                                 stringFormat = "{0:0.000000}";
                                                                 break;
                                                         }
                                                         break;
                                                     #endregion
                                                     #region ModuleType 50-500000
                                                     // Module range 5: whole numbers except units 7, 10,
                                                     // 14, 171 and 179, which get one decimal, and unit
                                                     // 237, which gets two.
                                                     case 5:
                                                         // Example for range 5: unit 7 shows 2.3456 as "2.3",
                                                         // and unit 237 shows it as "2.35".
                                                         switch (pressureUnit)
                                                         {
                                                             case 1:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 2:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 3:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 4:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 5:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 6:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 7:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 8:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 9:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 10:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 11:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 12:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 13:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 14:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 145:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 170:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             // Unit 171 shows a whole number in this range, so
                                                             // 2.3456 shows as "2".
                                                             case 171:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 172:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 173:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 174:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 176:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 177:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 178:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 179:
                                                                 stringFormat = "{0:0.0}";
                                                                 break;
                                                             case 237:
                                                                 stringFormat = "{0:0.00}";
                                                                 break;
                                                             case 238:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             case 239:
                                                                 stringFormat = "{0:0}";
                                                                 break;
                                                             default:
                                                                 stringFormat = "{0:0.000000}";
                                                                 break;
                                                         }
                                                         break;
                                                     #endregion
                                                     // Any module range other than 1 to 5 ignores the
                                                     // unit and uses six decimals.
                                                     default:
                                                         stringFormat = "{0:0.000000}";
                                                         break;
                                                 }
                                                 // The copy is made while the lock is still held, so
                                                 // deviceFormat gets exactly the format this callback
                                                 // chose, even if another instance's callback is
                                                 // waiting to write the shared field.
                                                 deviceFormat = stringFormat;
                                                 }
                                             }));
        }

        /// <summary>
        /// The caller's formatString is replaced by this instance's format. Each call starts a
        /// new read, but this call uses the format from an earlier one.
        /// </summary>
        public override string Format(object value, string formatString)
        {
            // This empty string is what a null value returns.
            string formatedValue = string.Empty;

            // The new read is started before anything else, even when value is null or cannot be
            // parsed.
            ReadFormatterValues();
            formatString = deviceFormat;

            // A null value returns an empty string instead of throwing. The read above has already
            // been started by this point.
            if (value == null)
            {
                _Log.Error("DynamicPrecisionFormatter::Format: Failed to format.value is Null");
                return formatedValue;
            }

            // For numeric values ToString() uses the current culture, and float.TryParse below
            // parses with the current culture too. A float or double value therefore round-trips
            // even where the decimal separator is a comma.
            formatedValue = value.ToString();

            // An empty format, before the first successful read, returns the raw ToString() text.
            if (String.IsNullOrEmpty(formatString))
            {
                _Log.Debug("DynamicPrecisionFormatter::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return formatedValue;
            }

            // Parsing into a float keeps about seven significant digits. A double 123456.789
            // becomes 123456.7890625, is rounded to 123456.78906, and under the six-decimal
            // default shows as "123456.789060".
            float primary = 0;
            // Text that is not a number is returned exactly as value.ToString() produced it, with
            // no formatting applied.
            if (!float.TryParse(formatedValue, out primary))
            {
                _Log.Error(string.Format("DynamicPrecisionFormatter::Format: Failed to format. Value {0} is not able to convert to float type", formatedValue));
                return formatedValue;
            }

            // The float is rounded to 5 places before formatting, so a six-decimal format always
            // ends in 0. For example 1.2345678 gives "1.234570".
            formatedValue = string.Format(formatString, Math.Round(Convert.ToDouble(primary), 5));

            // Every return path of Format gives a string and never null: empty for a null value,
            // otherwise raw or formatted text.
            return formatedValue;
        }
    }
}
