/*
 * Validates typed pressure entries against a digit-count format that depends on a device value.
 * InitializeValidator reads dial_primary_scale_variable asynchronously. When that read succeeds,
 * the callback picks a format, stores it in a static field shared by every instance, and only then
 * marks the validator initialized. isValid splits that format into a maximum number of digits
 * before and after the decimal point. It checks the entry against a regular expression built from
 * those limits, then compares the lengths of the entry's integer and fraction parts with them.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Util;
using SOLRELIO.Validators;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DTMWPGBL
{
    public class DialScalePressureEditFormatValidator : Validator
    {
        /// <summary>
        /// Holds the last parsed device value. It stays -1 until a read succeeds, and becomes 0 if
        /// parsing fails, because TryParse writes its out argument either way.
        /// </summary>
        int _dialPressurePrimaryValue = -1;
        private FormatValidatorDefinition _FormatValidatorDefn;
        /// <summary>
        /// Static, so one value is shared by all instances of this class, and the read that
        /// completes last sets the format every instance validates against. The format is integer
        /// digits, a dot, fraction digits and an optional trailing f, such as 12.6f.
        /// </summary>
        static string _stringFormat = string.Empty;
        public override ValidatorDefinition Definition
        {
            // The as cast leaves the field null when the definition is of any other type, instead
            // of throwing.
            set { _FormatValidatorDefn = value as FormatValidatorDefinition; }
        }

        public static string StringFormat 
        { 
            get { return _stringFormat; }
            set { _stringFormat = value; }
        }

        public DialScalePressureEditFormatValidator( IClientDevice device, ILogger logger)
             : base(device, logger)
        {

        }
        public override void InitializeValidator()
        {
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("dial_primary_scale_variable"));
            

             // The read is asynchronous, so this method returns before the format is chosen;
             // everything from here on runs in the callback.
             _Device.ReadAsync(new OperationContext { Priority = SOLRELIO.Core.Priorities.High },
                                              items,
                                              new DeviceReadCallback(readResponse =>
                                              {
                                                  // Each early return below leaves _IsInitialized
                                                  // false, skips OnValidatorInitialized and keeps
                                                  // whatever format was held before.
                                                  if (readResponse == null || readResponse.ResultCollection == null)
                                                  {
                                                      _Log.Error("InitializeValidator : readResponse or readResponse.ResultCollection is Null.");
                                                      return;
                                                  }
                                                  if (!StatusCode.IsGood(readResponse.Status))
                                                  {
                                                      _Log.Info(string.Format("InitializeValidator : Failed to read , response code is {0}.", readResponse.Status.Code));
                                                      return;
                                                  }
                                                  if (!readResponse.ResultCollection.Contains("dial_primary_scale_variable")
                                                       || readResponse.ResultCollection["dial_primary_scale_variable"].Value == null)
                                                  {
                                                      _Log.Error("InitializeValidator : readResponse.ResultCollection Module Range is Null.");
                                                      return;
                                                  }
                                                  if (!Int32.TryParse(readResponse.ResultCollection["dial_primary_scale_variable"].Value.ToString(), out _dialPressurePrimaryValue))
                                                  {
                                                      _Log.Error("LockUnlockGetFlow :: OnNext : Unable to get the value from object {0}");
                                                      return;
                                                  }
                                                  // A value of 2 reuses the format published by
                                                  // PressureEditFormatValidator. Any other value falls
                                                  // back to 12.6f, which isValid reads as up to 12
                                                  // integer digits and 6 fraction digits.
                                                  if (_dialPressurePrimaryValue == 2)
                                                  {
                                                      _stringFormat = PressureEditFormatValidator.StringFormat;
                                                  }
                                                  else
                                                  {
                                                      _stringFormat = "12.6f";
                                                  }
                                                  // Set only after the format is stored, so listeners
                                                  // notified on the next line see the chosen format.
                                                  _IsInitialized = true;
                                                  OnValidatorInitialized(true);
                                              }));
        }

        /// <summary>
        /// Returns false for null, for text that float.TryParse rejects, and for text that breaks
        /// the digit limits. Example with 12.6f: "-3.25" parses, matches
        /// ^[-+]?[0-9]{0,12}(\.[0-9]{0,6})?$, splits into "-3" and "25", and passes because 2 &lt;=
        /// 12 and 2 &lt;= 6. "1.2345678" fails the pattern because its fraction has 7 digits.
        /// </summary>
        public override bool isValid(object value)
        {
            bool Status = false;
            if (value == null)
            {
                _Log.Error("FloatFormatValidator::isValid: Failed to validate. value is Null");
                return Status;
            }

            string value1 = value.ToString().Trim();
            float primary = 0;
            if (!float.TryParse(value1, out primary))
            {
                _Log.Error(string.Format("DialScalePressureEditFormatValidator::isValid: Failed to validate. Value {0} is not able to convert to float type", value1));
                return Status;
            }

            string tempString = primary.ToString();

            string[] strs = _stringFormat.Split('.');
            string firstString = strs[0];
            string secondString = strs[1];

            // Strips the optional f suffix, so "6f" becomes "6"; only trailing f or F characters
            // are removed.
            secondString = secondString.TrimEnd('f', 'F');

            // With an empty fraction part the quantifier becomes {0,}, which has no upper bound,
            // so the dot check further down handles that case.
            string str = "^[-+]?[0-9]{0," + firstString + "}(\\.[0-9]{0," + secondString + "})?$";
            Regex ObjAlphaNumericPattern = new Regex(str);

            // The pattern is matched against the untrimmed value.ToString(), not value1, so
            // surrounding spaces make the match fail.
            Status = ObjAlphaNumericPattern.IsMatch(value.ToString());

            if (!Status)
            {
                _Log.Debug(string.Format("DialScalePressureEditFormatValidator::isValid: Validation Failed.Value {0} is not matching with Float Expression", value1));
                return Status;
            }

            // The integer part keeps any sign, so "-3" counts as two characters against the
            // integer limit.
            string[] tempStrs = value1.Split('.');
            string firstValue = tempStrs[0];
            string secondValue = string.Empty;

            if (value1.Contains("."))
            {
                // A format with no fraction digits rejects any entry that contains a decimal
                // point.
                if (secondString == "")
                {
                    return false;
                }
                secondValue = tempStrs[1];
            }

            int first = 0;
            int second = 0;

            // If the format's integer part is not a plain number, every entry is rejected here.
            Status = Int32.TryParse(firstString, out first);
            if (!Status)
            {
                _Log.Error(string.Format("DialScalePressureEditFormatValidator::isValid: Failed to validate. Paring the value failed for the value{0}", value1));
                return Status;
            }

            // If the format's fraction part is not a plain number, the checks below compare the
            // entry's fraction length with the number of characters in that part, not with a
            // numeric value.
            Status = Int32.TryParse(secondString, out second);
            if (!Status)
            {
                _Log.Error(string.Format("DialScalePressureEditFormatValidator::isValid: Failed to validate. Paring the value failed for the value{0}", value1));

                Status = (firstValue.Count() <= first) ? true : false;
                if (!Status)
                {
                    return Status;
                }
                Status = (secondValue.Count() <= secondString.Count()) ? true : false;
                if (!Status)
                {
                    return Status;
                }
                return true;
            }

            // The regex already bounds the digit counts, but the length here includes a sign. So
            // "+123456789012" matches the pattern with 12 digits yet fails this check, because 13
            // > 12.
            Status = (firstValue.Count() <= first) ? true : false;
            if (!Status)
            {
                return Status;
            }

            Status = (secondValue.Count() <= second) ? true : false;
            if (!Status)
            {
                return Status;
            }

            return Status;
        }
    }
}
