/*
 * Chooses a number format for a pressure edit box and checks typed values against it.
 * InitializeValidator reads module_range and pressure_units from the device in one asynchronous
 * request, maps the pair through a nested switch to a format such as "7.2f" (up to 7 integer
 * characters, up to 2 decimals), stores it in a static field shared by every instance, and then
 * signals initialization. isValid reads that shared format, so it follows whichever instance last
 * initialized successfully, or whatever was assigned through StringFormat. A value passes when it
 * parses as a float, matches a regex built from the format, and fits the character counts.
 */
using System;
using System.Linq;
using SOLRELIO.Device;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;
using System.Text.RegularExpressions;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Delegates;

namespace DTMWPGBL
{
    /// <summary>
    /// This Class is used for Pressure Edit Box validalidator
    /// </summary>
    public class PressureEditFormatValidator : SOLRELIO.Validators.Validator
    {
        #region Fields
        private FormatValidatorDefinition _FormatValidatorDefn;
        /// <summary>
        /// Static, so every instance shares one format. The format is the one set by the most
        /// recent successful initialization, and the StatusCode property exposes it to other code.
        /// </summary>
        private static string _stringFormat = string.Empty;
        #endregion

        #region Properties
        public override ValidatorDefinition Definition
        {
            set { _FormatValidatorDefn = value as FormatValidatorDefinition; }
        }

        /// <summary>
        /// Lets other code read the format chosen by the last successful read, or replace it. A
        /// value assigned here is used by isValid on every instance. isValid splits the text at
        /// '.', so an assigned format should keep the "N.Mf" or "N.f" shape.
        /// </summary>
        public static string StringFormat
        {
            get { return  _stringFormat; }
            set { _stringFormat = value;}
        }

        #endregion

        /// <summary>
        /// Both stay -1 until the device read succeeds.
        /// </summary>
        int _moduleRange = -1;
        int _pressureUnits = -1;
        #region Constructor
        /// <summary>
        /// Only the base is set up here. No format is chosen until InitializeValidator's read
        /// completes, so a new instance sees whatever format an earlier instance left in the static
        /// field.
        /// </summary>
        public PressureEditFormatValidator(IClientDevice device, ILogger logger)
            : base(device, logger)
        {
            
        }
        #endregion

        /// <summary>
        /// Initialize validator
        /// </summary>
        public override void InitializeValidator()
        {
            // Both items are read together in a single immediate-priority request, because the
            // format depends on the pair.
            ItemCollection itemCollection = new ItemCollection();
            // These names are the keys the read callback looks up in ResultCollection, so a rename
            // must be made in both places.
            itemCollection.Add(new Item("module_range"));
            itemCollection.Add(new Item("pressure_units"));
            ((IDeviceBase)_Device).ReadAsync(new OperationContext() { Priority = Priorities.Immediate }, itemCollection, delegate(ReadResponse readResponse)
            {
                // Every failed check returns without raising OnValidatorInitialized, so the
                // validator stays uninitialized and the earlier format is kept.
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("InitializeValidator : readResponse or readResponse.ResultCollection is Null.", LogType.ANY);
                    return;
                }

                // A response with a bad status is logged at Info level, not Error, and it still
                // leaves the validator uninitialized.
                if (!StatusCode.IsGood(readResponse.Status))
                {
                    _Log.Info(string.Format("InitializeValidator : Failed to read , response code is {0}.", readResponse.Status.Code), LogType.ANY);
                    return;
                }

                // Contains is checked before the indexer is used, so a missing item is logged and
                // the indexer is never reached for it.
                if (!readResponse.ResultCollection.Contains("module_range") || readResponse.ResultCollection["module_range"].Value == null)
                {
                    _Log.Error("InitializeValidator : readResponse.ResultCollection Module Range is Null.", LogType.ANY);
                    return;
                }

                if (!readResponse.ResultCollection.Contains("pressure_units") || readResponse.ResultCollection["pressure_units"].Value == null)
                {
                    _Log.Error("InitializeValidator : readResponse.ResultCollection Pressure Units is Null.", LogType.ANY);
                    return;
                }


                // Both values must parse as ints before the lookup. A parse failure leaves the
                // validator uninitialized.
                if (!int.TryParse(readResponse.ResultCollection["module_range"].Value.ToString(), out _moduleRange))
                {
                    _Log.Error("LockUnlockGetFlow :: OnNext : Unable to get the value from object {0}", LogType.ANY);
                    return;
                }

                // When parsing fails, int.TryParse writes 0 to the field, so _pressureUnits can
                // then hold 0 rather than -1. The early return keeps that 0 away from the switch.
                // If module_range parsed and this one fails, _moduleRange keeps its parsed value.
                if (!int.TryParse(readResponse.ResultCollection["pressure_units"].Value.ToString(), out _pressureUnits))
                {
                    _Log.Error("LockUnlockGetFlow :: OnNext : Unable to get the value from object {0}", LogType.ANY);
                    return;
                }

                // To set the Editbox String Format
                switch (_moduleRange)
                {

                    // Each known module range from 1 to 5 has its own unit table. The same unit
                    // code can map to a different format in a different range. For example, unit 1
                    // gives "6.1f" here but "5.f" in range 2.
                    case 1:
                        switch (_pressureUnits)
                        {
                            case 1:
                                // Range 1 with unit 1 allows up to 6 integer characters and 1
                                // decimal. So "123456.7" passes, "12.34" fails on the regex, and
                                // ".5" passes because the integer part may be empty.
                                _stringFormat = "6.1f";
                                break;
                            case 2:
                                _stringFormat = "6.2f";
                                break;
                            case 3:
                                _stringFormat = "6.2f";
                                break;
                            case 4:
                                // A format ending in ".f" means no decimal digits are allowed, so
                                // isValid rejects any value with a point.
                                _stringFormat = "6.f";
                                break;
                            case 5:
                                _stringFormat = "7.1f";
                                break;
                            case 6:
                                _stringFormat = "6.2f";
                                break;
                            case 7:
                                _stringFormat = "7.4f";
                                break;
                            case 8:
                                _stringFormat = "7.1f";
                                break;
                            case 9:
                                _stringFormat = "7.1f";
                                break;
                            case 10:
                                _stringFormat = "7.4f";
                                break;
                            case 11:
                                // In every range, unit code 11 gets five decimal places.
                                _stringFormat = "11.5f";
                                break;
                            case 12:
                                _stringFormat = "7.2f";
                                break;
                            case 13:
                                _stringFormat = "7.1f";
                                break;
                            case 14:
                                _stringFormat = "7.4f";
                                break;
                            // Unit codes 237 to 239 are handled separately from the run 1 to 14
                            // and have their own formats in each range.
                            case 237:
                                _stringFormat = "7.5f";
                                break;
                            case 238:
                                _stringFormat = "6.1f";
                                break;
                            case 239:
                                _stringFormat = "6.f";
                                break;
                            // An unlisted unit code within a known range falls back to "12.6f",
                            // which is the same format used for an unknown range below.
                            default:
                                _stringFormat = "12.6f";
                                break;
                        }
                        break;

                    // Range 2 maps many units (1, 5, 8, 9, 13, 238) to formats with no decimal
                    // part, so isValid rejects any value containing a point for those units.
                    case 2:

                        switch (_pressureUnits)
                        {
                            case 1:
                                _stringFormat = "5.f";
                                break;
                            case 2:
                                _stringFormat = "6.1f";
                                break;
                            case 3:
                                _stringFormat = "6.1f";
                                break;
                            case 4:
                                _stringFormat = "11.4f";
                                break;
                            case 5:
                                _stringFormat = "5.f";
                                break;
                            case 6:
                                _stringFormat = "7.2f";
                                break;
                            case 7:
                                _stringFormat = "7.3f";
                                break;
                            case 8:
                                _stringFormat = "6.f";
                                break;
                            case 9:
                                _stringFormat = "6.f";
                                break;
                            case 10:
                                _stringFormat = "7.3f";
                                break;
                            case 11:
                                _stringFormat = "11.4f";
                                break;
                            case 12:
                                _stringFormat = "7.1f";
                                break;
                            case 13:
                                _stringFormat = "5.f";
                                break;
                            case 14:
                                _stringFormat = "7.3f";
                                break;
                            case 237:
                                _stringFormat = "7.4f";
                                break;
                            case 238:
                                _stringFormat = "5.f";
                                break;
                            case 239:
                                _stringFormat = "11.4f";
                                break;
                            default:
                                _stringFormat = "12.6f";
                                break;
                        }
                        break;

                    // Range 3 reuses "11.4f" for most of the remaining units. Only unit 12 here
                    // has the whole-number format "5.f".
                    case 3:

                        switch (_pressureUnits)
                        {
                            case 1:
                                _stringFormat = "6.f";
                                break;
                            case 2:
                                _stringFormat = "7.1f";
                                break;
                            case 3:
                                _stringFormat = "7.1f";
                                break;
                            case 4:
                                _stringFormat = "11.4f";
                                break;
                            case 5:
                                _stringFormat = "11.4f";
                                break;
                            case 6:
                                _stringFormat = "6.1f";
                                break;
                            case 7:
                                _stringFormat = "6.2f";
                                break;
                            case 8:
                                _stringFormat = "11.4f";
                                break;
                            case 9:
                                _stringFormat = "11.4f";
                                break;
                            case 10:
                                _stringFormat = "6.2f";
                                break;
                            case 11:
                                _stringFormat = "11.5f";
                                break;
                            case 12:
                                _stringFormat = "5.f";
                                break;
                            case 13:
                                _stringFormat = "11.4f";
                                break;
                            case 14:
                                _stringFormat = "6.2f";
                                break;
                            case 237:
                                _stringFormat = "7.3f";
                                break;
                            case 238:
                                _stringFormat = "6.f";
                                break;
                            case 239:
                                _stringFormat = "11.4f";
                                break;
                            default:
                                _stringFormat = "12.6f";
                                break;
                        }
                        break;

                    // Range 4 differs from range 5 only for units 2, 3 and 6, which get "5.f" here
                    // and "6.f" there. Every other unit code maps to the same format in both
                    // ranges.
                    case 4:

                        switch (_pressureUnits)
                        {
                            case 1:
                                _stringFormat = "11.4f";
                                break;
                            case 2:
                                _stringFormat = "5.f";
                                break;
                            case 3:
                                _stringFormat = "5.f";
                                break;
                            case 4:
                                _stringFormat = "11.4f";
                                break;
                            case 5:
                                _stringFormat = "11.4f";
                                break;
                            case 6:
                                _stringFormat = "5.f";
                                break;
                            case 7:
                                _stringFormat = "6.1f";
                                break;
                            case 8:
                                _stringFormat = "11.4f";
                                break;
                            case 9:
                                _stringFormat = "11.4f";
                                break;
                            case 10:
                                _stringFormat = "6.1f";
                                break;
                            case 11:
                                _stringFormat = "11.5f";
                                break;
                            case 12:
                                _stringFormat = "11.4f";
                                break;
                            case 13:
                                _stringFormat = "11.4f";
                                break;
                            case 14:
                                _stringFormat = "6.1f";
                                break;
                            case 237:
                                _stringFormat = "7.2f";
                                break;
                            case 238:
                                _stringFormat = "11.4f";
                                break;
                            case 239:
                                _stringFormat = "11.4f";
                                break;
                            default:
                                _stringFormat = "12.6f";
                                break;
                        }
                        break;

                    // Apart from units 2, 3 and 6 ("6.f"), this table repeats range 4 entry for
                    // entry, including "11.5f" for unit 11 and "7.2f" for unit 237.
                    case 5:

                        switch (_pressureUnits)
                        {
                            case 1:
                                _stringFormat = "11.4f";
                                break;
                            case 2:
                                _stringFormat = "6.f";
                                break;
                            case 3:
                                _stringFormat = "6.f";
                                break;
                            case 4:
                                _stringFormat = "11.4f";
                                break;
                            case 5:
                                _stringFormat = "11.4f";
                                break;
                            case 6:
                                _stringFormat = "6.f";
                                break;
                            case 7:
                                _stringFormat = "6.1f";
                                break;
                            case 8:
                                _stringFormat = "11.4f";
                                break;
                            case 9:
                                _stringFormat = "11.4f";
                                break;
                            case 10:
                                _stringFormat = "6.1f";
                                break;
                            case 11:
                                _stringFormat = "11.5f";
                                break;
                            case 12:
                                _stringFormat = "11.4f";
                                break;
                            case 13:
                                _stringFormat = "11.4f";
                                break;
                            case 14:
                                _stringFormat = "6.1f";
                                break;
                            case 237:
                                _stringFormat = "7.2f";
                                break;
                            case 238:
                                _stringFormat = "11.4f";
                                break;
                            case 239:
                                _stringFormat = "11.4f";
                                break;
                            default:
                                _stringFormat = "12.6f";
                                break;
                        }
                        break;
                    // Any module range outside 1 to 5 gets "12.6f", whatever the unit code.
                    default:
                        _stringFormat = "12.6f";
                        break;
                }
                // Initialization is flagged only here, after a format has been chosen.
                _IsInitialized = true;
                // Listeners are told only after _stringFormat has been replaced. Any isValid call
                // made after this notification therefore uses the newly chosen format.
                OnValidatorInitialized(true);
            });
        }

        /// <summary>
        /// Used to check wthether the value is Within the limits
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool isValid(object value)
        {
            bool bRetValue = false;

            // A null value is rejected before any use of the format.
            if (value == null)
            {
                _Log.Error("FloatFormatValidator::isValid: Failed to validate. value is Null", LogType.ANY);
                return bRetValue;
            }
            // The rules that follow are the same as FloatEditFormatValidator's, but the format is
            // the shared static one and not a definition.
            string Item = value.ToString().Trim();
            float fa = 0;
            // Text that is not a number, such as "abc", stops here. Some text that parses as a
            // float, such as "1e5", still fails the regex below.
            if (!float.TryParse(Item, out  fa))
            {
                _Log.Error(string.Format("PressureEditFormatValidator::isValid: Failed to validate. Value {0} is not able to convert to float type", Item), LogType.ANY);
                return bRetValue;
            }

            // For "11.4f", left is "11" and right is "4". The value "1234.56789" then fails on the
            // 5 decimal digits.
            string[] temparry = _stringFormat.Split('.');
            string left = temparry[0];
            string right = temparry[1];

            right = right.TrimEnd('f', 'F');


            // With "6.1f" the pattern is ^[-+]?[0-9]{0,6}(\.[0-9]{0,1})?$. With a ".f" format,
            // right is empty and the quantifier becomes {0,}, so the regex sets no limit on
            // decimals and the point check below does the rejecting. The regex counts only digits,
            // so "-123456" matches "6.1f" but fails the length check below because it has 7
            // characters.
            string strRegex = @"^[-+]?[0-9]{0," + left + @"}(\.[0-9]{0," + right + @"})?$";
            Regex re = new Regex(strRegex);
            // The match runs on the untrimmed text. The anchors allow no spaces, so surrounding
            // whitespace that passed the float parse makes the match fail here.
            bRetValue = re.IsMatch(value.ToString());

            if (!bRetValue)
            {
                _Log.Debug(String.Format("PressureEditFormatValidator::isValid: Validation Failed.Value {0} is not matching with Float Expression", Item), LogType.ANY);
                return bRetValue;
            }

            // The regex has already allowed at most one point, so the split gives one or two
            // parts. leftNum keeps any leading sign.
            string[] temp = Item.Split('.');
            string leftNum = temp[0];
            string rightNum = string.Empty;
            // Any point counts here, even a trailing one. Under "6.1f", "12." passes with an empty
            // decimal part, while under "6.f" it is rejected.
            if (Item.Contains("."))
            {
                // Formats such as "5.f" permit whole numbers only.
                if (right == "")
                {
                    return false;
                }
                rightNum = temp[1];
            }

            int value1;
            int value2;

            // left is the integer-character limit. For every format in the switch above it is a
            // plain number from 5 to 12.
            bRetValue = int.TryParse(left, out value1);
            if (!bRetValue)
            {
                _Log.Error(string.Format("PressureEditFormatValidator::isValid: Failed to validate. Paring the value failed for the value{0}", Item), LogType.ANY);
                return bRetValue;
            }

            // An empty right part, as from "6.f", lands here. Only the integer-part length is
            // checked, and rightNum is always empty on this path.
            bRetValue = int.TryParse(right, out value2);
            // right is empty only for ".f" formats. Because values with a point were already
            // rejected, rightNum is empty here and right.Count() is 0, so the second check always
            // passes.
            if (!bRetValue)
            {
                _Log.Error(string.Format("PressureEditFormatValidator::isValid: Failed to validate. Paring the value failed for the value{0}", Item), LogType.ANY);
                // For "5.f", "12345" passes with 5 characters, while "123456" fails with 6 > 5.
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

            // The count includes any sign. With "5.f", "-1234" uses 5 of 5 characters and passes,
            // while "123456" fails.
            bRetValue = leftNum.Count() > value1 ? false : true;
            if (!bRetValue)
            {
                return bRetValue;
            }

            // The regex already caps the decimal digits, so this check mainly repeats it. For
            // "7.2f", "1234.56" passes with 2 ≤ 2.
            bRetValue = rightNum.Count() > value2 ? false : true;
            if (!bRetValue)
            {
                return bRetValue;
            }

            // Reaching here means the value parsed, matched the pattern, and fit both the integer
            // and decimal character limits.
            return bRetValue;
        }
    }
}
