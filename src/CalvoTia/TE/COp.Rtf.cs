using System;
using System.Globalization;
using System.Text;

namespace CalvoTia.TE
{
    /// Character tags, and the strings of fields: dates, quoted text, escapes and hex escapes.
    internal partial class COp
    {
        /*****************************************************************************
            GetTagSlot:
            A free slot in the tag table (from 1; 0 is "no tag"), reset to an unused tag that the
            caller fills and marks in use: the next one never handed out (e.TotalCharTags), or,
            when the table is full, one no longer in use; the table grows when full (tag ids are
            ushort in the lines). -1 when none.
        ******************************************************************************/
        internal int GetTagSlot()
        {
            int tag;

            // Slot 0 marks "no tag" in the ctid arrays, so handing out ids starts at 1.
            if (e.TotalCharTags < 1)
                e.TotalCharTags = 1;

            // When the count has reached the table's end, a slot freed earlier is reused before
            // the table grows.
            if (e.TotalCharTags >= e.CharTag.Length)
            {
                for (tag = 1; tag < e.CharTag.Length; tag++)
                {
                    if (!e.CharTag[tag].InUse)
                    {
                        e.CharTag[tag] = new tc.StrCharTag();
                        return tag;
                    }
                }
                // Tag ids are stored as ushort, so the table can never go beyond 65536 entries
                // (ids 0..65535).
                if (e.CharTag.Length >= 65536)
                    return -1;
                // The table grows by half plus 50, capped at 65536; for example, 100 entries
                // become 200.
                e.CharTag = ReAlloc(e.CharTag, Math.Min(65536, e.CharTag.Length + e.CharTag.Length / 2 + 50));
            }

            // Post-increment hands out the current count and moves the count past it.
            tag = e.TotalCharTags++;
            e.CharTag[tag] = new tc.StrCharTag();
            return tag;
        }

        /*****************************************************************************
            SetTag:
            Attach a tag (type, name, AuxText = text, AuxInt = aux) to the character at a line and
            column: a tag of that type and name already on the character takes the new text and
            number, otherwise a new tag joins the end of the character's chain (CharTag.next).
        ******************************************************************************/
        internal bool SetTag(int line, int col, int type, string name, string text, int aux)
        {
            ushort[] ctid;
            int tag, last = 0, step = 0;

            if (line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len)
                return false;

            if (name == null)
                name = "";

            ctid = OpenCtid(line);
            // The step limit stops the walk if a corrupted next chain loops back on itself.
            for (tag = ctid[col]; tag > 0 && tag < e.CharTag.Length && step < e.CharTag.Length; tag = e.CharTag[tag].next, step++)
            {
                // A null name on a stored tag compares as the empty string, matching the
                // null-to-empty rule applied to the new name.
                if (e.CharTag[tag].InUse && e.CharTag[tag].type == type && strcmpi(e.CharTag[tag].name ?? "", name) == 0)
                    break;
                last = tag;
            }

            // Reaching here without a match (end of chain, out-of-range id or step limit) adds a
            // new tag.
            if (tag <= 0 || tag >= e.CharTag.Length || step >= e.CharTag.Length)
            {
                if ((tag = GetTagSlot()) < 0)
                {
                    // Every path out must call CloseCtid to balance the OpenCtid above, including
                    // the failing one.
                    CloseCtid(line);
                    return false;
                }
                e.CharTag[tag].InUse = true;
                e.CharTag[tag].type = type;
                e.CharTag[tag].name = name;
                // A non-zero last means the character already has tags, so the new one goes at the
                // tail; otherwise it becomes the head.
                if (last > 0)
                    e.CharTag[last].next = tag;
                else
                    ctid[col] = (ushort)tag;
            }

            e.CharTag[tag].AuxText = text;
            e.CharTag[tag].AuxInt = aux;
            CloseCtid(line);
            return true;
        }

        /*****************************************************************************
            TransferTags:
            Move the tags of a character that is being deleted to the next character (the first
            of a following line at the end of its line; the one before it at the end of the text),
            after the tags that character already has. With no other character they are freed.
        ******************************************************************************/
        internal bool TransferTags(int line, int col)
        {
            ushort[] ctid;
            int tag, ToLine, ToCol, last, step;

            if (line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len)
                return false;
            // With no tags on the character there is nothing to move; ctid is not opened.
            if (e.text[line].ctid == null || col >= e.text[line].ctid.Length || e.text[line].ctid[col] == 0)
                return true;

            ctid = OpenCtid(line);
            tag = ctid[col];
            // The source entry is cleared and closed before the target line is opened; the target
            // may be the same line.
            ctid[col] = 0;
            CloseCtid(line);

            // the character that takes them
            ToLine = line;
            ToCol = col + 1;
            if (ToCol >= e.text[line].len)
            {
                // Empty lines are skipped, because they have no character to carry tags.
                for (ToLine = line + 1; ToLine < e.TotalLines && e.text[ToLine].len == 0; ToLine++)
                    ;
                ToCol = 0;
                if (ToLine >= e.TotalLines)
                {
                    ToLine = line;
                    // At the end of the text, the character before the deleted one takes the tags
                    // instead.
                    ToCol = col - 1;
                    if (ToCol < 0)
                    {
                        for (ToLine = line - 1; ToLine >= 0 && e.text[ToLine].len == 0; ToLine--)
                            ;
                        ToCol = (ToLine >= 0) ? e.text[ToLine].len - 1 : -1;
                    }
                }
            }

            if (ToLine < 0 || ToCol < 0)
            {
                // With no character left, the whole chain is only marked unused, and GetTagSlot
                // reuses these slots later.
                for (step = 0; tag > 0 && tag < e.CharTag.Length && step < e.CharTag.Length; step++)
                {
                    e.CharTag[tag].InUse = false;
                    tag = e.CharTag[tag].next;
                }
                return true;
            }

            ctid = OpenCtid(ToLine);
            if (ctid[ToCol] == 0)
                ctid[ToCol] = (ushort)tag;
            else
            {
                // Walk to the tail of the target's chain, so the moved chain keeps its order after
                // the existing tags.
                for (last = ctid[ToCol], step = 0; e.CharTag[last].next > 0 && step < e.CharTag.Length; step++)
                    last = e.CharTag[last].next;
                e.CharTag[last].next = tag;
            }
            CloseCtid(ToLine);
            return true;
        }

        /*****************************************************************************
            GetDateString:
            Format a date (-1: now; else an OLE date, days since 30 Dec 1899) after the date-time
            picture of a Word DATE/TIME field (\@ "dddd, MMMM d, yyyy", "h:mm am/pm" ...): d dd ddd
            dddd day, M MM MMM MMMM month, yy yyyy year, h hh 12-hour, H HH 24-hour, m mm minute,
            s ss second, AM/PM am/pm A/P a/p, 'quoted' literal text, other characters as they are;
            each part is formatted by .NET in the current culture. No picture: the short date.
        ******************************************************************************/
        internal bool GetDateString(string picture, out string result, int date)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            StringBuilder text = new StringBuilder();
            // An int date carries whole days only, so the time is midnight; for example, 2 gives 1
            // Jan 1900.
            DateTime when = (date == -1) ? DateTime.Now : DateTime.FromOADate(date);
            int i, j, n;
            char c;
            string part;

            if (string.IsNullOrEmpty(picture) || picture.Trim().Length == 0)
            {
                result = when.ToString("d", culture);
                return true;
            }

            for (i = 0; i < picture.Length; i += n)
            {
                c = picture[i];
                if (c == '\'')
                {
                    // An unclosed quote runs to the end; n then passes the end and ends the loop.
                    j = picture.IndexOf('\'', i + 1);
                    if (j < 0)
                        j = picture.Length;
                    text.Append(picture, i + 1, j - i - 1);
                    n = j + 1 - i;
                    continue;
                }
                // AM/PM and A/P are tested before run counting and ignore case; the output is
                // lower case when the picture's first letter is.
                if (string.Compare(picture, i, "AM/PM", 0, 5, StringComparison.OrdinalIgnoreCase) == 0
                    || string.Compare(picture, i, "A/P", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    n = (string.Compare(picture, i, "AM/PM", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) ? 5 : 3;
                    part = (when.Hour < 12) ? "AM" : "PM";
                    if (n == 3)
                        part = part.Substring(0, 1);
                    text.Append(char.IsLower(c) ? part.ToLower() : part);
                    continue;
                }

                // n is the length of the run of one exact character; for example, "dddd" gives 4.
                // "dD" makes two runs.
                for (n = 1; i + n < picture.Length && picture[i + n] == c; n++)
                    ;
                switch (c)
                {
                    case 'd':
                    case 'D':
                        // A lone specifier takes a % prefix, because "d" alone is the .NET
                        // short-date standard format. Runs longer than 4 act as 4.
                        part = (n == 1) ? "%d" : ((n == 2) ? "dd" : ((n == 3) ? "ddd" : "dddd"));
                        break;
                    // Only upper-case M is month; lower-case m is minute.
                    case 'M':
                        part = (n == 1) ? "%M" : ((n == 2) ? "MM" : ((n == 3) ? "MMM" : "MMMM"));
                        break;
                    case 'y':
                    case 'Y':
                        // A run of 1 or 2 gives two digits; a run of 3 or more gives four.
                        part = (n <= 2) ? "yy" : "yyyy";
                        break;
                    case 'h':
                        part = (n == 1) ? "%h" : "hh";
                        break;
                    case 'H':
                        part = (n == 1) ? "%H" : "HH";
                        break;
                    case 'm':
                        part = (n == 1) ? "%m" : "mm";
                        break;
                    case 's':
                    case 'S':
                        part = (n == 1) ? "%s" : "ss";
                        break;
                    default:
                        part = null;
                        break;
                }
                if (part != null)
                    text.Append(when.ToString(part, culture));
                else
                    text.Append(c, n);
            }

            result = text.ToString();
            return true;
        }

        /*****************************************************************************
            ExtractQuotedText:
            The text between the first pair of double quotes of a field instruction (a quote
            escaped with a backslash does not end it; the escapes stay for StripSlashes); the
            whole text, trimmed, when it has no quote.
        ******************************************************************************/
        internal string ExtractQuotedText(string text)
        {
            StringBuilder result = new StringBuilder();
            int i, start;

            if (text == null)
                return "";
            if ((start = text.IndexOf('"')) < 0)
                return text.Trim();

            for (i = start + 1; i < text.Length && text[i] != '"'; i++)
            {
                // The backslash is kept and the next character is taken with it, so \" does not
                // close the text.
                if (text[i] == '\\' && i + 1 < text.Length)
                    result.Append(text[i++]);
                result.Append(text[i]);
            }
            return result.ToString();
        }

        /*****************************************************************************
            StripSlashes:
            A field-code string with its escapes undone: a doubled backslash becomes one, a
            backslash before a double quote goes; any other backslash stays (a path written with
            single backslashes). False when there was nothing to undo.
        ******************************************************************************/
        internal bool StripSlashes(string text, out string result)
        {
            StringBuilder stripped = new StringBuilder();
            bool found = false;
            int i;

            if (text == null)
                text = "";

            for (i = 0; i < text.Length; i++)
            {
                // A lone trailing backslash, or one before any other character, is kept.
                if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '\\' || text[i + 1] == '"'))
                {
                    // Skip the backslash and keep the escaped character; for example, a\\b\"
                    // becomes a\b".
                    i++;
                    found = true;
                }
                stripped.Append(text[i]);
            }

            result = stripped.ToString();
            return found;
        }

        /*****************************************************************************
            XlateRtfHex:
            A string with its RTF hex escapes (\'hh) decoded, each to the character of that code.
        ******************************************************************************/
        internal string XlateRtfHex(string text)
        {
            StringBuilder result = new StringBuilder();
            int i, hi, lo;

            if (text == null)
                return "";

            for (i = 0; i < text.Length; i++)
            {
                // All four characters must be present; for example, "\'4" at the end stays as it
                // is.
                if (text[i] == '\\' && i + 3 < text.Length && text[i + 1] == '\''
                    && (hi = HexDigit(text[i + 2])) >= 0 && (lo = HexDigit(text[i + 3])) >= 0)
                {
                    // The code maps straight to a UTF-16 unit with no code page; for example, \'4a
                    // gives 4*16+10 = 74, 'J'.
                    result.Append((char)(hi * 16 + lo));
                    i += 3;
                }
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }

        /*****************************************************************************
            HexDigit:
            The value of a hex digit; -1 for another character.
        ******************************************************************************/
        internal static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9')
                return c - '0';
            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            return -1;
        }
    }
}
