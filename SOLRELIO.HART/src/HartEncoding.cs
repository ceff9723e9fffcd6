/*
 * Lays HART parameters out in a byte array and converts each value to or from its field according
 * to the field's data type. Layout assigns the offsets, chaining each field that gives none to the
 * end of the previous field. Encode sizes a zeroed buffer to the furthest field end and writes
 * each field into it; Decode reads back only the fields that fit in the data received. Write and
 * Read dispatch on the data type string, and ReadUnsigned and WriteUnsigned do the big-endian
 * integer work that the numeric and bit types share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Converts parameter values to and from HART command data bytes: integers and floats big
    /// endian, bit flags under a mask, 6-bit packed ASCII padded with spaces, ISO Latin-1 strings
    /// padded with NUL, and dates (day, month, year - 1900; read as text yyyy-MM-dd, written from
    /// a date text of the current culture). A value that does not convert to its field's data type
    /// and size throws a FormatException, OverflowException or InvalidCastException.
    /// </summary>
    public static class HartEncoding
    {
        /// <summary>
        /// Latin-1 maps each byte 0 to 255 to the character with the same code, so a byte round
        /// trip is exact; Write relies on this to detect text that will not fit.
        /// </summary>
        private static readonly Encoding _Latin1 = Encoding.GetEncoding("iso-8859-1");

        #region Public Methods

        /// <summary>
        /// The data bytes that carry the parameters' values.
        /// </summary>
        public static byte[] Encode(IEnumerable<IParameter> parameters)
        {
            List<KeyValuePair<IParameter, int>> layout = Layout(parameters).ToList();
            // Example: fields of size 1 and 4 with no offsets land at 0 and 1, giving 5 bytes, and
            // a Bit field at offset 0 adds nothing; no fields give an empty array. The new buffer
            // is zeroed, which Bit and PackedASCII rely on because they only set bits.
            byte[] data = new byte[layout.Select(field => field.Value + field.Key.Definition.Size).DefaultIfEmpty(0).Max()];
            foreach (KeyValuePair<IParameter, int> field in layout)
                Write(data, field.Value, field.Key.Definition, field.Key.Value);
            return data;
        }

        /// <summary>
        /// Sets the parameters' values from the data bytes; a parameter beyond the data keeps its value.
        /// </summary>
        public static void Decode(byte[] data, IEnumerable<IParameter> parameters)
        {
            foreach (KeyValuePair<IParameter, int> field in Layout(parameters))
            {
                // A field is read only if it ends inside the data: a 4-byte field at offset 3
                // needs at least 7 bytes.
                if (field.Value + field.Key.Definition.Size <= data.Length)
                    field.Key.Value = Read(data, field.Value, field.Key.Definition);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each parameter with its byte offset: the given one, or the end of the previous field.
        /// </summary>
        private static IEnumerable<KeyValuePair<IParameter, int>> Layout(IEnumerable<IParameter> parameters)
        {
            // Layout is lazy and runs again on each enumeration. Example: two Bit fields at offset
            // 3 with size 1 share byte 3, and a following field with offset -1 goes to offset 4;
            // an explicit offset restarts the chain.
            int next = 0;
            foreach (IParameter parameter in parameters)
            {
                int offset = parameter.Definition.Offset < 0 ? next : parameter.Definition.Offset;
                yield return new KeyValuePair<IParameter, int>(parameter, offset);
                next = offset + parameter.Definition.Size;
            }
        }

        private static void Write(byte[] data, int offset, ParameterDefinition definition, object value)
        {
            switch (definition.DataType)
            {
                case "Unsigned":
                case "Enum":
                    ulong number = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                    // For size 2, 70000 >> 16 is 1, so it overflows, while 65535 passes. Size 8
                    // skips the check because C# masks a ulong shift count to 6 bits, so a shift
                    // by 64 shifts by 0. A negative value already throws in Convert.ToUInt64.
                    if (definition.Size < 8 && number >> (8 * definition.Size) != 0)
                        throw new OverflowException(string.Format("HartEncoding: {0} does not fit the {1} bytes of {2}", number, definition.Size, definition.Name));
                    WriteUnsigned(data, offset, definition.Size, number);
                    break;
                case "Float":
                    // A double beyond float range converts to infinity, which is rejected; the
                    // field always takes 4 bytes, whatever Size says.
                    float real = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    if (float.IsInfinity(real))
                        throw new OverflowException(string.Format("HartEncoding: {0} is no float for {1}", value, definition.Name));
                    // GetBytes and ToUInt32 use the same host byte order, so the uint holds the
                    // IEEE bit pattern unchanged, and WriteUnsigned writes it most significant
                    // byte first.
                    WriteUnsigned(data, offset, 4, BitConverter.ToUInt32(BitConverter.GetBytes(real), 0));
                    break;
                case "Bit":
                    // False writes nothing; true ORs the mask into the current bytes, so flags
                    // that share an offset combine.
                    if (Convert.ToBoolean(value, CultureInfo.InvariantCulture))
                        WriteUnsigned(data, offset, definition.Size, ReadUnsigned(data, offset, definition.Size) | (uint)definition.Mask);
                    break;
                case "PackedASCII":
                    string text = Convert.ToString(value, CultureInfo.InvariantCulture).ToUpperInvariant();
                    // Each character takes 6 bits, so a 3-byte field holds 4 characters; only
                    // codes 0x20 to 0x5F have a 6-bit form, checked after upper-casing.
                    if (text.Length > definition.Size * 8 / 6 || text.Any(character => character < 0x20 || character > 0x5F))
                        throw new FormatException(string.Format("HartEncoding: {0} is no packed ASCII of {1} characters for {2}", text, definition.Size * 8 / 6, definition.Name));
                    for (int bit = 0; bit < definition.Size * 8; bit++)
                    {
                        // Data bit i carries bit 5 - i % 6 of character i / 6, most significant
                        // first: 'A' (0x41) gives its low six bits 000001. Positions past the text
                        // take the space pattern.
                        int character = bit / 6 < text.Length ? text[bit / 6] : ' ';
                        if ((character & (0x20 >> (bit % 6))) != 0)
                            data[offset + bit / 8] |= (byte)(0x80 >> (bit % 8));
                    }
                    break;
                case "Latin1":
                    string latin1 = Convert.ToString(value, CultureInfo.InvariantCulture);
                    byte[] bytes = _Latin1.GetBytes(latin1);
                    // Characters outside Latin-1 come back changed after the round trip and are
                    // rejected; shorter text leaves trailing zero bytes, which Read trims.
                    if (bytes.Length > definition.Size || _Latin1.GetString(bytes) != latin1)
                        throw new FormatException(string.Format("HartEncoding: {0} is no Latin-1 text of {1} bytes for {2}", latin1, definition.Size, definition.Name));
                    Array.Copy(bytes, 0, data, offset, bytes.Length);
                    break;
                case "Date":
                    // no value leaves the date's bytes 0, as it does a number's
                    if (value == null)
                        break;
                    DateTime date = DateTime.Parse(Convert.ToString(value, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture);
                    // The year is stored as year - 1900 in one byte, hence the range 1900 to 2155;
                    // the year 2000 is stored as 100.
                    if (date.Year < 1900 || date.Year > 2155)
                        throw new OverflowException(string.Format("HartEncoding: {0} is no HART date for {1}", value, definition.Name));
                    data[offset] = (byte)date.Day;
                    data[offset + 1] = (byte)date.Month;
                    data[offset + 2] = (byte)(date.Year - 1900);
                    break;
                default:
                    throw new NotSupportedException(string.Format("HartEncoding: data type {0} of {1}", definition.DataType, definition.Name));
            }
        }

        private static object Read(byte[] data, int offset, ParameterDefinition definition)
        {
            switch (definition.DataType)
            {
                case "Unsigned":
                case "Enum":
                    return (uint)ReadUnsigned(data, offset, definition.Size);
                case "Float":
                    return BitConverter.ToSingle(BitConverter.GetBytes((uint)ReadUnsigned(data, offset, 4)), 0);
                case "Bit":
                    return (ReadUnsigned(data, offset, definition.Size) & (uint)definition.Mask) != 0;
                case "PackedASCII":
                    StringBuilder text = new StringBuilder();
                    for (int character = 0; character < definition.Size * 8 / 6; character++)
                    {
                        int code = 0;
                        for (int bit = character * 6; bit < character * 6 + 6; bit++)
                            code = (code << 1) | ((data[offset + bit / 8] >> (7 - bit % 8)) & 1);
                        // Codes below 0x20 are restored by adding 0x40, so code 0x01 gives 'A';
                        // codes 0x20 to 0x3F, space among them, stand for themselves.
                        text.Append((char)(code < 0x20 ? code + 0x40 : code));
                    }
                    return text.ToString().TrimEnd(' ');
                case "Latin1":
                    return _Latin1.GetString(data, offset, definition.Size).TrimEnd('\0');
                case "Date":
                    // The text is always built with the invariant culture in the form yyyy-MM-dd:
                    // a year byte of 100 gives the year 2000.
                    return string.Format(CultureInfo.InvariantCulture, "{0:0000}-{1:00}-{2:00}", 1900 + data[offset + 2], data[offset + 1], data[offset]);
                default:
                    throw new NotSupportedException(string.Format("HartEncoding: data type {0} of {1}", definition.DataType, definition.Name));
            }
        }

        private static ulong ReadUnsigned(byte[] data, int offset, int size)
        {
            ulong value = 0;
            // Big-endian: the bytes 0x01 0x02 give 0x0102.
            for (int i = 0; i < size; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }

        private static void WriteUnsigned(byte[] data, int offset, int size, ulong value)
        {
            // The least significant byte goes last, and bytes above size are dropped; for Unsigned
            // and Enum, Write's overflow check keeps them zero.
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                data[offset + i] = (byte)value;
        }

        #endregion
    }
}
