/*
 * Helpers for MBN device work: turning an array into bytes, formatting bytes as a hex dump, and
 * sending a device-service set command. The two HexDump overloads share one layout and differ only
 * in how they read elements. Each fills a reused line buffer per row and appends it to a
 * StringBuilder sized in advance. MbnSetCommand.invoke checks the service and its command session
 * before sending, and maps failures to ENUM_ERROR_REASON values.
 */
using MbnApi;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RenbeLia.MBN
{
    class Utils
    {
        /// <summary>This method converts the 
        /// given array into an array of bytes.</summary>
        public static byte[] ConvertToBytes(Array myArray)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);

            // Writes each element's text form through a StreamWriter with its default UTF-8
            // encoding, not the element's raw bytes; an int array {1, 23} becomes the characters
            // "123", giving bytes 0x31 0x32 0x33.
            foreach (object obj in myArray)
                sw.Write(obj);

            // Flush pushes the buffered text into the stream; without it ToArray could return
            // fewer bytes.
            sw.Flush();
            return ms.ToArray();
        }

        //
        // Hexadecimal Debugging
        //

        public static string HexDump(Array bytes, Int32 bytesPerLine = 16)
        {
            // Each element must be a boxed byte, since GetValue's result is unboxed with a byte
            // cast, and other element types throw InvalidCastException. Null input returns
            // "<null>", and an empty array returns an empty string.
            if (bytes == null)
                return "<null>";
            Int32 bytesLength = bytes.Length;

            char[] HEXCHARS = "0123456789ABCDEF".ToCharArray();
            Int32 firstHexColumn =
                  8                   // 8 characters for the address
                + 3;                  // 3 spaces

            // With the default 16 bytes per line, hex starts at column 11 and takes 48 columns
            // plus 1 extra gap before the ninth byte, then 2 spaces. Text therefore starts at
            // column 62, and a line is 78 characters plus the newline.
            Int32 firstCharColumn = firstHexColumn
                + bytesPerLine * 3       // - 2 digit for the hexadecimal value and 1 space
                + (bytesPerLine - 1) / 8 // - 1 extra space every 8 characters from the 9th
                + 2;                  // 2 spaces 

            Int32 lineLength = firstCharColumn
                + bytesPerLine           // - characters to show the ascii value
                + Environment.NewLine.Length; // Carriage return and line feed (should normally be 2)

            char[] line = (new String(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
            // Rounds up: 20 bytes at 16 per line gives (20 + 15) / 16 = 2 lines, used only to size
            // the StringBuilder.
            Int32 expectedLines = (bytesLength + bytesPerLine - 1) / bytesPerLine;
            StringBuilder result = new StringBuilder(expectedLines * lineLength);

            for (Int32 i = 0; i < bytesLength; i += bytesPerLine)
            {
                // Writes the row's starting offset as eight hex digits, most significant first;
                // offset 32 gives 00000020.
                line[0] = HEXCHARS[(i >> 28) & 0xF];
                line[1] = HEXCHARS[(i >> 24) & 0xF];
                line[2] = HEXCHARS[(i >> 20) & 0xF];
                line[3] = HEXCHARS[(i >> 16) & 0xF];
                line[4] = HEXCHARS[(i >> 12) & 0xF];
                line[5] = HEXCHARS[(i >> 8) & 0xF];
                line[6] = HEXCHARS[(i >> 4) & 0xF];
                line[7] = HEXCHARS[(i >> 0) & 0xF];

                Int32 hexColumn = firstHexColumn;
                Int32 charColumn = firstCharColumn;

                for (Int32 j = 0; j < bytesPerLine; j++)
                {
                    // Adds the extra gap before bytes 8, 16 and so on within a row, matching the
                    // (bytesPerLine - 1) / 8 term in the layout.
                    if (j > 0 && (j & 7) == 0) hexColumn++;
                    // On the last, partial row the unused cells are blanked, since the buffer
                    // still holds the previous row's characters.
                    if (i + j >= bytesLength)
                    {
                        line[hexColumn] = ' ';
                        line[hexColumn + 1] = ' ';
                        line[charColumn] = ' ';
                    }
                    else
                    {
                        byte b = (byte)bytes.GetValue(i + j);
                        line[hexColumn] = HEXCHARS[(b >> 4) & 0xF];
                        line[hexColumn + 1] = HEXCHARS[b & 0xF];
                        // Bytes below 32 show as char 183, the middle dot; others map straight to
                        // the char with the same code, so 0x41 shows as A.
                        line[charColumn] = (b < 32 ? (char)183 : (char)b);
                    }
                    hexColumn += 3;
                    charColumn++;
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// Same layout as the Array overload, but reads the byte array directly, so no cast is
        /// needed.
        /// </summary>
        public static string HexDump(byte[] bytes, Int32 bytesPerLine = 16)
        {
            if (bytes == null)
                return "<null>";
            Int32 bytesLength = bytes.Length;

            char[] HEXCHARS = "0123456789ABCDEF".ToCharArray();
            Int32 firstHexColumn =
                  8                   // 8 characters for the address
                + 3;                  // 3 spaces

            Int32 firstCharColumn = firstHexColumn
                + bytesPerLine * 3       // - 2 digit for the hexadecimal value and 1 space
                + (bytesPerLine - 1) / 8 // - 1 extra space every 8 characters from the 9th
                + 2;                  // 2 spaces 

            Int32 lineLength = firstCharColumn
                + bytesPerLine           // - characters to show the ascii value
                + Environment.NewLine.Length; // Carriage return and line feed (should normally be 2)

            char[] line = (new String(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
            Int32 expectedLines = (bytesLength + bytesPerLine - 1) / bytesPerLine;
            StringBuilder result = new StringBuilder(expectedLines * lineLength);

            for (Int32 i = 0; i < bytesLength; i += bytesPerLine)
            {
                line[0] = HEXCHARS[(i >> 28) & 0xF];
                line[1] = HEXCHARS[(i >> 24) & 0xF];
                line[2] = HEXCHARS[(i >> 20) & 0xF];
                line[3] = HEXCHARS[(i >> 16) & 0xF];
                line[4] = HEXCHARS[(i >> 12) & 0xF];
                line[5] = HEXCHARS[(i >> 8) & 0xF];
                line[6] = HEXCHARS[(i >> 4) & 0xF];
                line[7] = HEXCHARS[(i >> 0) & 0xF];

                Int32 hexColumn = firstHexColumn;
                Int32 charColumn = firstCharColumn;

                for (Int32 j = 0; j < bytesPerLine; j++)
                {
                    if (j > 0 && (j & 7) == 0) hexColumn++;
                    if (i + j >= bytesLength)
                    {
                        line[hexColumn] = ' ';
                        line[hexColumn + 1] = ' ';
                        line[charColumn] = ' ';
                    }
                    else
                    {
                        byte b = bytes[i + j];
                        line[hexColumn] = HEXCHARS[(b >> 4) & 0xF];
                        line[hexColumn + 1] = HEXCHARS[b & 0xF];
                        line[charColumn] = (b < 32 ? (char)183 : (char)b);
                    }
                    hexColumn += 3;
                    charColumn++;
                }
                result.Append(line);
            }
            return result.ToString();
        }
    }
    public static class MbnSetCommand
    {
        public static ENUM_ERROR_REASON invoke(IMbnDeviceService m_mbnDeviceService, byte[] arrData, out uint nRequestID)
        {
            ENUM_ERROR_REASON enumRe = ENUM_ERROR_REASON.NONE;
            nRequestID = 0;
            // Refuses to send unless the service exists and its command session is open
            // (IsCommandSessionOpen nonzero), returning ERR_NULL_POINT with nRequestID left at 0.
            if (m_mbnDeviceService == null || m_mbnDeviceService.IsCommandSessionOpen == 0)
            {
                enumRe = ENUM_ERROR_REASON.ERR_NULL_POINT;
                return enumRe;
            }
            try
            {
                // On success, the device's request ID comes back in nRequestID and the result is
                // NONE; an exception from the call becomes ERR_TRY_CATCH_EXCEPTION.
                m_mbnDeviceService.SetCommand(1u, arrData, out nRequestID); 
            }
            catch (Exception e)
            {
                Marshal.GetHRForException(e);
                enumRe = ENUM_ERROR_REASON.ERR_TRY_CATCH_EXCEPTION;
                return enumRe;
            }
            return enumRe;
        }

    }
}
