/*
 * Validates integer edit-box values against the minimum and maximum taken from a
 * LengthValidatorDefinition. The Definition setter stores the definition, and InitializeValidator
 * marks the validator ready. isValid parses the value as an int and checks it against the range
 * through ValueComparer, failing on null or non-integer input.
 */
using System;
using SOLRELIO.Device;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;
using SOLRELIO.Validators;

namespace DTMWPGBL
{
    /// <summary>
    /// This Class is used for Integer Edit Box validalidator
    /// </summary>
    internal class IntRangeValidatorOne : SOLRELIO.Validators.Validator
    {
        #region Fields
        /// <summary>
        /// The as cast leaves this field null when the assigned definition is not a
        /// LengthValidatorDefinition.
        /// </summary>
        private LengthValidatorDefinition _RangeValidatorDefn;
        #endregion

        #region Properties
        public override ValidatorDefinition Definition
        {
            set { _RangeValidatorDefn = value as LengthValidatorDefinition; }
        }
        #endregion

        #region Constructor
        public IntRangeValidatorOne(IClientDevice device, ILogger logger)
            : base(device, logger)
        {
        }
        #endregion


        #region Methods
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
            bool bRetVal = false;
            if (value == null)
            {
                _Log.Error("IntRangeValidator::isValid: Failed to validate. value is Null", LogType.ANY);
                return bRetVal;
            }

            int iVal = -1;
            // The value is parsed as a 32-bit int, so text beyond the Int32 range fails here even
            // though the comparison itself uses Int64.
            if (!int.TryParse(value.ToString(), out iVal))
            {
                _Log.Error(string.Format("IntRangeValidator::isValid: Failed to validate. Value {0} is not able to convert to integer type", value.ToString()), LogType.ANY);
                return bRetVal;
            }

            // The int is widened to Int64 and compared with minLength and maxLength. Whether the
            // bounds are inclusive is decided by ValueComparer.
            bRetVal = ValueComparer.IsValueWithInRange<Int64>(iVal, _RangeValidatorDefn.minLength, _RangeValidatorDefn.maxLength);

            return bRetVal;
        }
        #endregion

    }

}
