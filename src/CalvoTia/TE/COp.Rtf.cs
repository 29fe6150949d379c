using System;

namespace CalvoTia.TE
{
    /// The RTF reader's tokenizer and dispatcher, fields, tags and bookmarks.
    internal partial class COp
    {
        /*****************************************************************************
            GetRtfWord:
            Read the next RTF token (group begin or end, control word, text); false at the end of input.
        ******************************************************************************/
        internal bool GetRtfWord(tc.ClsRtf rtf)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            ProcessRtfControl:
            Act on the current control word: 0 go on, 1 and 2 stop, 3 as RtfRead reads them.
        ******************************************************************************/
        internal int ProcessRtfControl(tc.ClsRtf rtf)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetTagSlot:
            A free slot in the tag table; -1 when none.
        ******************************************************************************/
        internal int GetTagSlot()
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            SetTag:
            Attach a tag to the character at a line and column.
        ******************************************************************************/
        internal bool SetTag(int line, int col, int type, string name, string text, int aux)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            TransferTags:
            Move the tags of a character that is being deleted to the next one.
        ******************************************************************************/
        internal bool TransferTags(int line, int col)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            GetDateString:
            Format the date or time of a DATE/TIME field after its picture.
        ******************************************************************************/
        internal bool GetDateString(string picture, out string result, int date)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            ExtractQuotedText:
            The text between the first pair of quotes.
        ******************************************************************************/
        internal string ExtractQuotedText(string text)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            StripSlashes:
            A field-code string with its escaping backslashes removed.
        ******************************************************************************/
        internal bool StripSlashes(string text, out string result)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            XlateRtfHex:
            A string with its RTF hex escapes (\'hh) decoded.
        ******************************************************************************/
        internal string XlateRtfHex(string text)
        {
            throw new NotImplementedException("#4");
        }
    }
}
