/*
 * Validates float edit-box text against a format such as "left.right" taken from a
 * FormatValidatorDefinition. The Definition setter stores the definition, and InitializeValidator
 * marks the validator ready. isValid parses the value as a float and builds a regex that limits
 * the digits before and after the decimal point from the two parts of the format. It then compares
 * digit counts against those parts. A null value, non-numeric text or a missing definition fails,
 * while an empty format accepts any parseable float.
 */
using System;
using System.Linq;
using SOLRELIO.Device;
using SOLRELIO.Common;
using System.Text.RegularExpressions;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// This Class is used for Float Edit Box validalidator
    /// </summary>
    public class FloatEditFormatValidator : SOLRELIO.Validators.Validator
    {
        #region Fields
        /// <summary>
        /// This field is null when the assigned definition is not a FormatValidatorDefinition, and
        /// isValid then returns false.
        /// </summary>
        private FormatValidatorDefinition _FormatValidatorDefn;
        #endregion

        #region Properties
        public override ValidatorDefinition Definition
        {
            set { _FormatValidatorDefn = value as FormatValidatorDefinition; }
        }
        #endregion

        #region Constructor
        public FloatEditFormatValidator(IClientDevice device, ILogger logger)
            : base(device, logger)
        {
        }
        #endregion
 
        #region Validator Methods
        public override void InitializeValidator()
        {
            _IsInitialized = true;
            OnValidatorInitialized(true);
        }

        /// <summary>
        /// Used to check wthether the value is Within the limits
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool isValid(object value)
        {
            bool bRetValue = false;

           
            if (value == null)
            {
                _Log.Error("FloatFormatValidator::isValid: Failed to validate. value is Null", LogType.ANY);
                return bRetValue;
            }

            // The trimmed text is used for float parsing and digit counting, but the regex step
            // tests the value's untrimmed text.
            string Item = value.ToString().Trim();
            float fa = 0;
            if (!float.TryParse(Item, out  fa))
            {
                _Log.Error(string.Format("FloatFormatValidator::isValid: Failed to validate. Value {0} is not able to convert to float type", Item), LogType.ANY);
                return bRetValue;
            }

            if (_FormatValidatorDefn == null)
            {
                _Log.Error(string.Format("FloatFormatValidator::isValid: Failed to validate. Format Validator Definition is Null for Value {0}", Item), LogType.ANY);
                return bRetValue;
            }
            
            if (string.IsNullOrEmpty(_FormatValidatorDefn.format))
            {
                _Log.Debug(string.Format("FloatFormatValidator::isValid: Failed to validate. Float Format is Empty for Value {0}", Item), LogType.ANY);
                return true;
            }

            // Example: format "3.2f" splits into left "3" and right "2f", and right is trimmed to
            // "2". The regex becomes ^[-+]?[0-9]{0,3}(\.[0-9]{0,2})?$, so "12.34" matches, while
            // "1234" and "1.234" do not.
            string[] temparry = _FormatValidatorDefn.format.Split('.');
            string left = temparry[0];
            string right = temparry[1];

            // The trailing f or F suffix is removed so that right holds only the digit limit.
            right = right.TrimEnd('f', 'F');
            

            string strRegex = @"^[-+]?[0-9]{0," + left + @"}(\.[0-9]{0," + right + @"})?$";
            Regex re = new Regex(strRegex);
            bRetValue = re.IsMatch(value.ToString());

            if (!bRetValue)
            {
                _Log.Debug(String.Format("FloatFormatValidator::isValid: Validation Failed.Value {0} is not matching with Float Expression", Item), LogType.ANY);
                return bRetValue;
            }

            // leftNum keeps any sign, so "-12.5" gives leftNum "-12" with a count of 3 and
            // rightNum "5".
            string[] temp = Item.Split('.');
            string leftNum = temp[0];
            string rightNum = string.Empty;
            if (Item.Contains("."))
            {
                // With a format like "3.f", right is empty, so any value containing a decimal
                // point is rejected.
                if (right == "")
                {
                    return false;
                }
                rightNum = temp[1];
            }

            int value1;
            int value2;

            bRetValue = int.TryParse(left, out value1);
            if (!bRetValue)
            {
                _Log.Error(string.Format("PressureEditFormatValidator::isValid: Failed to validate. Paring the value failed for the value{0}", Item), LogType.ANY);
                return bRetValue;
            }

            // If right is not an integer, for example empty, the counts are checked against value1
            // and against right's length instead. With format "3.f", value "123" passes, since 3 ≤
            // 3 and the empty rightNum has length 0.
            bRetValue = int.TryParse(right, out value2);
            if (!bRetValue)
            {
                _Log.Error(string.Format("PressureEditFormatValidator::isValid: Failed to validate. Paring the value failed for the value{0}", Item), LogType.ANY);
                bRetValue = leftNum.Count() > value1 ? false : true;
                if (!bRetValue)
                {
                    return bRetValue;
                }
                bRetValue = rightNum.Count() > right.Count() ? false : true;
                if (!bRetValue)
                {
                    return bRetValue;
                }
                return true;
            }

            // With format "3.2", "-12.5" passes: leftNum "-12" has 3 characters (≤ 3) and rightNum
            // "5" has 1 (≤ 2).
            bRetValue = leftNum.Count() > value1 ? false : true;
            if (!bRetValue)
            {
                return bRetValue;
            }

            bRetValue = rightNum.Count() > value2 ? false : true;
            if (!bRetValue)
            {
                return bRetValue;
            }

            return bRetValue;
        }
        #endregion
    }
}
