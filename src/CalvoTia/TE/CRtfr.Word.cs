using System;
using System.Drawing;
using System.Text;

namespace CalvoTia.TE
{
    /// The RTF tokenizer: GetRtfWord and the group boundaries it handles.
    internal partial class CRtfr : COp
    {
        // Longest text word: a reader may push a whole word back (ReadRtfPicture),
        // and the push-back stack holds 1000 characters.
        internal const int MAX_RTF_TEXT_WORD = 250;

        /*****************************************************************************
            GetRtfWord:
            Read the next RTF token into rtf: a group begin or end (GroupBegin,
            GroupEnd), a control word (IsControlWord, CurWord = its letters, IntParam =
            its parameter or 1, param = the parameter as written) or a text word
            (CurWord, WordLen). False at the end of the input or when a group cannot
            be opened or closed.
        ******************************************************************************/
        internal bool GetRtfWord(tc.ClsRtf rtf)
        {
            char c;

            // Every field is reset so a call never returns parts of the previous token.
            rtf.GroupBegin = rtf.GroupEnd = rtf.IsControlWord = false;
            rtf.CurWord = "";
            rtf.WordLen = 0;
            rtf.IntParam = 0;
            rtf.param = "";
            rtf.IgnoreText = false;

            while (true)
            {
                if (!GetRtfChar(rtf))
                    return false;

                c = rtf.CurChar;

                if (c == '\r' || c == '\n')
                    continue;                               // line ends of the source are not text

                // With no file and a negative BufLen the input is a string with no length.
                if (c == '\0' && rtf.iFile == null && rtf.BufLen < 0)
                    return false;                           // a string without a length ends at its NUL

                if (c == '{')
                    return BeginRtfGroup(rtf);

                if (c == '}')
                    return EndRtfGroup(rtf);

                if (c != '\\')
                    return ReadRtfText(rtf, c);

                // control word or control symbol
                if (!GetRtfChar(rtf))
                    return false;

                c = rtf.CurChar;

                if (IsRtfLetter(c))
                    return ReadRtfControlWord(rtf, c);

                if (c == '*')
                {
                    // the next control word names a destination that may be skipped
                    rtf.IgnoreText = true;
                    // IgnoreText stays set for the control word read next in this same call; the
                    // next call clears it.
                    continue;
                }

                if (c == '\r' || c == '\n')
                {
                    // a backslash before a line end is a paragraph end
                    SetRtfControlWord(rtf, "par", "");
                    return true;
                }

                if (c == '\\' || c == '{' || c == '}' || c == '\'')
                {
                    // a character written with a backslash starts a text word
                    rtf.CurChar = c;
                    // The stack returns the last push first: the backslash is read again before c,
                    // so ReadRtfText sees the escape whole.
                    PushRtfChar(rtf);
                    rtf.CurChar = '\\';
                    PushRtfChar(rtf);
                    return ReadRtfText(rtf, '\0');
                }

                // another control symbol (\~ \- \_ \: \| ...): a control word of that one character
                SetRtfControlWord(rtf, new string(c, 1), "");
                return true;
            }
        }

        /*****************************************************************************
            BeginRtfGroup:
            '{': send the pending text, open the next group level as a copy of the
            current one (its arrays copied, the font, colour and style tables shared)
            and start a style definition when the group is opened in the stylesheet.
        ******************************************************************************/
        internal bool BeginRtfGroup(tc.ClsRtf rtf)
        {
            int level = rtf.GroupLevel;

            if (!FlushRtfText(rtf))
                return false;

            // group[level + 1] must exist; the deepest level is group.Length - 1.
            if (level + 1 >= rtf.group.Length)
                return PrintError(39, "GetRtfWord: more than " + rtf.group.Length + " nested groups");

            // The copy is made before GroupLevel moves, from the level being left.
            rtf.group[level + 1] = CopyRtfGroup(rtf.group[level]);
            rtf.GroupLevel = level + 1;

            // The flags tested are the enclosing level's: only a group opened directly in the
            // stylesheet, not one already inside a style definition, starts a new style.
            if (True(rtf.group[level].gflags & tc.RGFLAGS_STYLESHEET) && False(rtf.group[level].gflags & tc.RGFLAGS_STYLEDEF))
            {
                // a style definition: its properties start from nothing, its text is the style name
                InitGroupForStyle(rtf);

                // The new level is a style definition and no longer the stylesheet, so
                // FlushRtfText keeps its text (the style name) instead of dropping it.
                rtf.group[level + 1].gflags &= ~(tc.RGFLAGS_STYLESHEET | 8);
                rtf.group[level + 1].gflags |= tc.RGFLAGS_STYLEDEF;
                rtf.group[level + 1].NextStyId = 0;
                rtf.group[level + 1].pflags = 0;
                rtf.group[level + 1].RtfLs = 0;
                rtf.group[level + 1].ListLvl = 0;
                rtf.group[level + 1].OutlineLevel = -1;
                rtf.group[level + 1].StyleOff = 0;
                rtf.group[level + 1].expand = 0;
                rtf.group[level + 1].offset = 0;
            }

            rtf.GroupBegin = true;

            return true;
        }

        /*****************************************************************************
            EndRtfGroup:
            '}': send the pending text, close a field instruction, a header/footer
            block and a style definition that end here, release the tables the
            group owns, and return to the enclosing level. False for a '}' outside
            every group.
        ******************************************************************************/
        internal bool EndRtfGroup(tc.ClsRtf rtf)
        {
            int level = rtf.GroupLevel;

            // Level 0 is outside every group; a '}' there ends the reading.
            if (level <= 0)
                return false;

            // Pending text is sent while this level's formatting is still current.
            if (!FlushRtfText(rtf))
                return false;

            // end of a field instruction: the invisible '}' that matches ReadRtfField's '{'
            if (rtf.group[level].FieldId == 6 && rtf.group[level - 1].FieldId != 6)
            {
                int style = rtf.group[level].style;
                bool ok;

                // The brace goes out with the extra style bit. The saved style is restored before
                // ok is checked, so a failed send still leaves the level unchanged.
                rtf.group[level].style |= 512;
                rtf.OutBuf = "}";
                rtf.OutBufLen = 1;
                ok = SendRtfText(rtf);
                rtf.group[level].style = style;

                if (!ok)
                    return false;
            }

            // A header or footer ends with the group level it started at.
            if (rtf.HdrFtrLevel == level && !EndRtfHdrFtr(rtf))
                return false;

            // Only the outermost level of a style definition updates the stylesheet; groups nested
            // in it inherit STYLEDEF and end without doing so.
            if (True(rtf.group[level].gflags & tc.RGFLAGS_STYLEDEF) && False(rtf.group[level - 1].gflags & tc.RGFLAGS_STYLEDEF))
                UpdateRtfStylesheet(rtf);

            // The level's tables are released before GroupLevel drops to the enclosing level.
            ExitRtfGroup(rtf, level);

            rtf.GroupLevel = level - 1;
            rtf.GroupEnd = true;

            return true;
        }

        /*****************************************************************************
            CopyRtfGroup:
            A copy of a group level with its own border and tab arrays; the font,
            colour and style tables stay shared with the level that owns them.
        ******************************************************************************/
        internal tc.StrRtfGroup CopyRtfGroup(tc.StrRtfGroup group)
        {
            tc.StrRtfGroup copy = group;

            // Arrays are cloned so settings changed in the inner group do not reach the enclosing
            // level; a null array stays null.
            if (group.BorderWidth != null)
                copy.BorderWidth = (int[])group.BorderWidth.Clone();
            if (group.BorderColor != null)
                copy.BorderColor = (Color[])group.BorderColor.Clone();
            if (group.BorderSpace != null)
                copy.BorderSpace = (int[])group.BorderSpace.Clone();

            // The copy always has a tab table, an empty one when the source has none.
            copy.tab = (group.tab != null) ? group.tab.Copy() : new tc.StrTab();

            return copy;
        }

        /*****************************************************************************
            FlushRtfText:
            Send the text waiting in OutBuf with the current group's formatting.
            Text between style definitions and in the list tables is not document
            text: it is dropped. (In a style definition SendRtfText keeps it: it is
            the style's name.)
        ******************************************************************************/
        internal bool FlushRtfText(tc.ClsRtf rtf)
        {
            int gflags = rtf.group[rtf.GroupLevel].gflags;

            if (rtf.OutBufLen == 0)
                return true;

            // Text in the stylesheet or list tables outside a style definition is dropped here.
            if (False(gflags & tc.RGFLAGS_STYLEDEF) && True(gflags & (tc.RGFLAGS_STYLESHEET | tc.RGFLAGS_LISTTABLE)))
            {
                rtf.OutBuf = "";
                rtf.OutBufLen = 0;
                return true;
            }

            return SendRtfText(rtf);
        }

        /*****************************************************************************
            ReadRtfControlWord:
            Read the rest of a control word whose first letter is read: its letters,
            an optional signed number, and the delimiter (a space is part of the
            word, any other character is pushed back).
        ******************************************************************************/
        internal bool ReadRtfControlWord(tc.ClsRtf rtf, char first)
        {
            StringBuilder word = new StringBuilder(16);
            StringBuilder param = new StringBuilder(8);
            bool more;
            // Assigned so that c is defined when the first read after the letters fails.
            char c = '\0';

            word.Append(first);

            // the letters
            while ((more = GetRtfChar(rtf)))
            {
                c = rtf.CurChar;
                if (IsRtfLetter(c))
                    word.Append(c);
                else if ((c == '\r' || c == '\n') && rtf.IgnoreCrLfInControlWord)
                    continue;
                else
                    break;
            }

            // the parameter
            if (more && c == '-')
            {
                if ((more = GetRtfChar(rtf)) && IsRtfDigit(rtf.CurChar))
                {
                    param.Append('-');
                    c = rtf.CurChar;
                }
                else
                {
                    // a '-' that is no sign belongs to what follows
                    if (more)
                        PushRtfChar(rtf);
                    // The character after the '-' is pushed first so the '-' is read before it.
                    // Clearing more skips the parameter and the delimiter, and the '-' is read
                    // again as the next token.
                    rtf.CurChar = '-';
                    PushRtfChar(rtf);
                    more = false;
                }
            }

            if (more && IsRtfDigit(c))
            {
                param.Append(c);
                while ((more = GetRtfChar(rtf)))
                {
                    c = rtf.CurChar;
                    if (IsRtfDigit(c))
                        param.Append(c);
                    else if ((c == '\r' || c == '\n') && rtf.IgnoreCrLfInControlWord)
                        continue;
                    else
                        break;
                }
            }

            // the delimiter: a space is consumed, a line end dropped, anything else read again
            if (more && c != ' ' && c != '\r' && c != '\n')
            {
                rtf.CurChar = c;
                PushRtfChar(rtf);
            }

            SetRtfControlWord(rtf, word.ToString(), param.ToString());

            return true;
        }

        /*****************************************************************************
            SetRtfControlWord:
            Store a control word and its parameter (IntParam 1 when there is none).
        ******************************************************************************/
        internal void SetRtfControlWord(tc.ClsRtf rtf, string word, string param)
        {
            rtf.IsControlWord = true;
            rtf.CurWord = word;
            rtf.WordLen = word.Length;
            rtf.param = param;
            // "\b" gives IntParam 1 and "\b0" gives 0; "\fs-24 " gives CurWord "fs", param "-24",
            // IntParam -24, with the space consumed.
            rtf.IntParam = (param.Length == 0) ? 1 : ToInt(param);
        }

        /*****************************************************************************
            ReadRtfText:
            Read a text word. It ends after a space or a ';' (which stay in the
            word), before a brace or a control word (pushed back), at the end of the
            input, or when it is MAX_RTF_TEXT_WORD long. \'hh gives the byte hh,
            \{ \} give the braces; \\ is a word of its own. Line ends are dropped.
            first is the word's first character ('\0': none read yet).
        ******************************************************************************/
        internal bool ReadRtfText(tc.ClsRtf rtf, char first)
        {
            StringBuilder word = new StringBuilder(32);
            char c, c2;
            int hex;

            if (first != '\0')
                AppendRtfTextChar(word, first);

            // Words longer than the limit are split; the next call continues with the rest.
            while (word.Length < MAX_RTF_TEXT_WORD)
            {
                // A space or ';' ends the word after it is added: "Hello world" gives "Hello " and
                // then "world".
                if (word.Length > 0)
                {
                    c = word[word.Length - 1];
                    if (c == ' ' || c == ';')
                        break;
                }

                if (!GetRtfChar(rtf))
                    break;

                c = rtf.CurChar;

                if (c == '\r' || c == '\n')
                    continue;

                // Pushed back so the following GetRtfWord reads the NUL again and reports the end.
                if (c == '\0' && rtf.iFile == null && rtf.BufLen < 0)
                {
                    PushRtfChar(rtf);
                    break;
                }

                if (c == '{' || c == '}')
                {
                    PushRtfChar(rtf);
                    break;
                }

                if (c != '\\')
                {
                    AppendRtfTextChar(word, c);
                    continue;
                }

                // a backslash: an escaped character belongs to the word, anything else ends it
                if (!GetRtfChar(rtf))
                    break;

                c2 = rtf.CurChar;

                if (c2 == '\'')
                {
                    if ((hex = ReadRtfHexByte(rtf)) >= 0)
                        word.Append((char)hex);
                    continue;
                }

                if (c2 == '{' || c2 == '}')
                {
                    word.Append(c2);
                    continue;
                }

                // Inside a word, \\ falls through and ends the word, so the next call returns it
                // as a word of its own.
                if (c2 == '\\' && word.Length == 0)
                {
                    // \\ as a word of its own (field instructions look for it)
                    word.Append('\\');
                    break;
                }

                // end of the word: read the backslash and what follows it again
                rtf.CurChar = c2;
                PushRtfChar(rtf);
                rtf.CurChar = '\\';
                PushRtfChar(rtf);
                break;
            }

            rtf.CurWord = word.ToString();
            rtf.WordLen = rtf.CurWord.Length;

            // The word is also empty when only dropped control characters or a \' without hex
            // digits came before a brace or a control word.
            if (rtf.WordLen == 0)
                return GetRtfWord(rtf);                     // nothing but line ends: the next token

            return true;
        }

        /*****************************************************************************
            ReadRtfHexByte:
            The byte written as \'hh (the \' is read); -1 when no hex digit follows.
            A character that is not a hex digit is read again as text.
        ******************************************************************************/
        internal int ReadRtfHexByte(tc.ClsRtf rtf)
        {
            int value = 0;
            int i, digit;

            // At most two digits: \'e9 gives 14 * 16 + 9 = 233; \'a followed by x gives 10, and
            // the x is read again.
            for (i = 0; i < 2; i++)
            {
                if (!GetRtfChar(rtf))
                    break;

                digit = HexDigit(rtf.CurChar);
                if (digit < 0)
                {
                    PushRtfChar(rtf);
                    break;
                }

                value = value * 16 + digit;
            }

            return (i == 0) ? -1 : value;
        }

        /*****************************************************************************
            AppendRtfTextChar:
            Add a character of the source to a text word: tabs and printable
            characters are kept, other control characters are dropped.
        ******************************************************************************/
        internal void AppendRtfTextChar(StringBuilder word, char c)
        {
            // Every character from space up is kept, including non-ASCII ones.
            if (c >= ' ' || c == '\t')
                word.Append(c);
        }

        /*****************************************************************************
            IsRtfLetter:
            True for the letters of a control word (ASCII letters only).
        ******************************************************************************/
        internal bool IsRtfLetter(char c)
        {
            // Digits, '-' and other characters end the letters of a control word.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /*****************************************************************************
            IsRtfDigit:
            True for the digits of a control word's parameter.
        ******************************************************************************/
        internal bool IsRtfDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
