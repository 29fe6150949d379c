using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Small helpers of the op classes: truth tests, strings, numbers, arrays, messages.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Truth tests in the manner of C: non-zero, non-null, non-empty.
        //---------------------------------------------------------------------------

        /*****************************************************************************
            True:
            A number is true when it is not zero.
        ******************************************************************************/
        internal bool True(int value)
        {
            return value != 0;
        }

        /*****************************************************************************
            True:
            A bool is itself.
        ******************************************************************************/
        internal bool True(bool value)
        {
            return value;
        }

        /*****************************************************************************
            True:
            A handle is true when it is not zero.
        ******************************************************************************/
        internal bool True(IntPtr value)
        {
            return value != IntPtr.Zero;
        }

        /*****************************************************************************
            True:
            A string is true when it holds text.
        ******************************************************************************/
        internal bool True(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /*****************************************************************************
            True:
            An object (array, record, pen, cursor ...) is true when it exists.
        ******************************************************************************/
        internal bool True(object value)
        {
            return value != null;
        }

        /*****************************************************************************
            False:
            A number is false when it is zero.
        ******************************************************************************/
        internal bool False(int value)
        {
            return !True(value);
        }

        /*****************************************************************************
            False:
            The negation of a bool.
        ******************************************************************************/
        internal bool False(bool value)
        {
            return !value;
        }

        /*****************************************************************************
            False:
            A handle is false when it is zero.
        ******************************************************************************/
        internal bool False(IntPtr value)
        {
            return !True(value);
        }

        /*****************************************************************************
            False:
            A string is false when it is null or empty.
        ******************************************************************************/
        internal bool False(string value)
        {
            return !True(value);
        }

        /*****************************************************************************
            False:
            An object is false when it is null.
        ******************************************************************************/
        internal bool False(object value)
        {
            return !True(value);
        }

        //---------------------------------------------------------------------------
        // Strings
        //---------------------------------------------------------------------------

        /*****************************************************************************
            strcmpi:
            Compare two strings ignoring case: 0 when equal, <0 or >0 as they sort.
        ******************************************************************************/
        internal int strcmpi(string s1, string s2)
        {
            return string.Compare(s1 ?? "", s2 ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /*****************************************************************************
            lstrchr:
            True when the string contains the character.
        ******************************************************************************/
        internal bool lstrchr(string str, char c)
        {
            return str != null && str.IndexOf(c) >= 0;
        }

        /*****************************************************************************
            ToInt:
            The integer at the start of a string (as atoi: leading blanks, a sign,
            digits up to the first other character); 0 when there is none.
        ******************************************************************************/
        internal int ToInt(string str)
        {
            if (str == null)
                return 0;

            int i = 0;
            int len = str.Length;
            while (i < len && char.IsWhiteSpace(str[i]))
                i++;

            bool negative = false;
            if (i < len && (str[i] == '-' || str[i] == '+'))
            {
                negative = str[i] == '-';
                i++;
            }

            long value = 0;
            while (i < len && str[i] >= '0' && str[i] <= '9')
            {
                value = value * 10 + (str[i] - '0');
                if (value > int.MaxValue)
                    return negative ? int.MinValue : int.MaxValue;
                i++;
            }

            return (int)(negative ? -value : value);
        }

        /*****************************************************************************
            romanize:
            A number in roman numerals, lower case when 'lower' is true
            (1 -> "i"/"I", 4 -> "iv"/"IV"); empty for numbers below 1.
        ******************************************************************************/
        internal string romanize(int number, bool lower)
        {
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] digits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            string result = "";

            if (number < 1)
                return result;

            for (int i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    result += digits[i];
                    number -= values[i];
                }
            }

            return lower ? result.ToLower() : result;
        }

        /*****************************************************************************
            AlphaFormat:
            A number as list letters, lower case when 'lower' is true:
            1..26 -> a..z, 27..52 -> aa..zz, and so on; empty for numbers below 1.
        ******************************************************************************/
        internal string AlphaFormat(int number, bool lower)
        {
            if (number < 1)
                return "";

            char letter = (char)((lower ? 'a' : 'A') + (number - 1) % 26);
            return new string(letter, (number - 1) / 26 + 1);
        }

        //---------------------------------------------------------------------------
        // Numbers
        //---------------------------------------------------------------------------

        /*****************************************************************************
            MulDiv:
            Multiply two numbers and divide by a third, rounding to the nearest;
            -1 when the divisor is zero or the result does not fit (as Win32 MulDiv).
        ******************************************************************************/
        internal int MulDiv(int number, int numerator, int denominator)
        {
            if (denominator == 0)
                return -1;

            long product = (long)number * numerator;
            long result = product / denominator;
            long remainder = product % denominator;

            if (2 * Math.Abs(remainder) >= Math.Abs((long)denominator))
                result += ((product < 0) == (denominator < 0)) ? 1 : -1;

            if (result > int.MaxValue || result < int.MinValue)
                return -1;

            return (int)result;
        }

        /*****************************************************************************
            SwapInts:
            Exchange two integers.
        ******************************************************************************/
        internal void SwapInts(ref int a, ref int b)
        {
            int temp = a;
            a = b;
            b = temp;
        }

        /*****************************************************************************
            RoundInt:
            Round a number to the nearest multiple of a unit (halves away from zero).
        ******************************************************************************/
        internal int RoundInt(int value, int unit)
        {
            if (unit <= 0)
                return value;

            int quotient = value / unit;
            int remainder = value % unit;

            if (2 * Math.Abs(remainder) >= unit)
                quotient += (value < 0) ? -1 : 1;

            return quotient * unit;
        }

        /*****************************************************************************
            LOWORD:
            The low 16 bits of a message parameter.
        ******************************************************************************/
        internal int LOWORD(int value)
        {
            return value & 0xFFFF;
        }

        /*****************************************************************************
            HIWORD:
            The high 16 bits of a message parameter.
        ******************************************************************************/
        internal int HIWORD(int value)
        {
            return (value >> 16) & 0xFFFF;
        }

        //---------------------------------------------------------------------------
        // Arrays
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ReAlloc:
            A copy of an array with a new size, keeping the leading elements
            (a new array when there was none).
        ******************************************************************************/
        internal T[] ReAlloc<T>(T[] array, int size)
        {
            if (size < 0)
                size = 0;

            T[] result = new T[size];
            if (array != null)
                Array.Copy(array, result, Math.Min(array.Length, size));

            return result;
        }

        /*****************************************************************************
            CopyArray:
            The elements of an array from a start index to its end, as a new array.
        ******************************************************************************/
        internal T[] CopyArray<T>(T[] array, int start)
        {
            if (array == null)
                return null;

            return CopyArray(array, start, array.Length - start);
        }

        /*****************************************************************************
            CopyArray:
            'count' elements of an array from a start index, as a new array
            (elements past the end of the source stay default).
        ******************************************************************************/
        internal T[] CopyArray<T>(T[] array, int start, int count)
        {
            if (array == null)
                return null;

            if (count < 0)
                count = 0;

            T[] result = new T[count];
            if (start >= 0 && start < array.Length)
                Array.Copy(array, start, result, 0, Math.Min(count, array.Length - start));

            return result;
        }

        /*****************************************************************************
            FarMove:
            Copy 'count' characters from the start of one array to the start of another.
        ******************************************************************************/
        internal void FarMove(char[] source, char[] dest, int count)
        {
            if (source == null || dest == null || count <= 0)
                return;

            Array.Copy(source, dest, Math.Min(count, Math.Min(source.Length, dest.Length)));
        }

        //---------------------------------------------------------------------------
        // Operation flags
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ResetTerOpFlag:
            Clear bits of the editor's operation flags; returns the new flags.
        ******************************************************************************/
        internal int ResetTerOpFlag(int flags)
        {
            e.TerOpFlags &= ~flags;
            return e.TerOpFlags;
        }

        /*****************************************************************************
            ResetTerOpFlag2:
            Clear bits of the editor's second operation flags; returns the new flags.
        ******************************************************************************/
        internal int ResetTerOpFlag2(int flags)
        {
            e.TerOpFlags2 &= ~flags;
            return e.TerOpFlags2;
        }

        //---------------------------------------------------------------------------
        // Diagnostics and messages
        //---------------------------------------------------------------------------

        /*****************************************************************************
            dm:
            Debug trace: the name of the routine being entered.
        ******************************************************************************/
        internal void dm(string name)
        {
            Debug.WriteLine(name, "TE");
        }

        /*****************************************************************************
            PrintError:
            Report an error code and its text to the user; always false, so that
            callers can return its result.
        ******************************************************************************/
        internal bool PrintError(int code, string info)
        {
            string text = "Error " + code;
            if (code >= 0 && code < e.MsgString.Length && !string.IsNullOrEmpty(e.MsgString[code]))
                text += ": " + e.MsgString[code];
            if (!string.IsNullOrEmpty(info))
                text += " (" + info + ")";

            ShowMessage(text, "TE Edit Control", MessageBoxButtons.OK);
            return false;
        }

        /*****************************************************************************
            ShowMessage:
            Show a message box when the control's form is on screen; otherwise write
            the message to the trace output, so that no run waits on an unseen box.
        ******************************************************************************/
        internal DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
        {
            Form form = e.FindForm();
            if (form != null && form.Visible)
                return MessageBox.Show(form, text, caption, buttons);

            Trace.WriteLine(text, caption);
            return DialogResult.None;
        }
    }
}
