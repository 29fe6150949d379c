using System;
using static CalvoTia.TE.tc;

//---------------------------------------------------------------------------
//---------------------------------------------------------------------------
namespace CalvoTia.TE
{
internal partial class CRtfr: COp{

//*********************************************************************
//ReadRtfGroupText: the text of the current group, trimmed
//*********************************************************************
internal bool ReadRtfGroupText(ClsRtf rtf, out string str){//stops at group end
    int plevel = rtf.GroupLevel;
    str = "";
    while(GetRtfWord(rtf)) {
        if(rtf.GroupBegin)
            continue;
        if(rtf.GroupEnd){
            // A nested group closing keeps reading; only leaving the group we started in ends the
            // loop, so nested text is included and control words are dropped.
            if(rtf.GroupLevel < plevel)
                break;
            else continue;
            }
        if(!rtf.IsControlWord)
            str += rtf.CurWord;
        }
    str = str.Trim();
    return true;
    }
//*********************************************************************
//SetRtfFootnote: give the characters of a footnote line a footnote font
//*********************************************************************
internal bool SetRtfFootnote(ref StrRtfGroup pGroup, int line){

    int n;
    if(e.text[line].len == 0)
        return true;

    //in footnote, but no real footnote was read by text reader, so check current font to see whether it can be used
    int len = e.text[line].len;

    ushort[] pfonts = OpenCfmt(line);
    // The last character's font decides for the whole line; the empty-line return above keeps
    // len-1 from being negative.
    int nfnfont = pfonts[len-1];

    if(False(e.TerFont[nfnfont].style & FNOTEALL)){

        e.InputFontId = nfnfont;
        e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;
        e.SetTerCharStyle(efFootnote, true, false);//only change fnote font
        //copy resulting font id to the line's characters
        for(n = 0; n < len; n++)
            pfonts[n] = (ushort)e.InputFontId;
        //for resumption of normal text
        e.FootnoteRestFont = e.InputFontId;

        e.InputFontId = -1;

        //put real endnote marker into the text
        if(True((int)pGroup.EndnoteMarker) && len == 1){
            char[] newtext = e.text[line].txt ;
            newtext[0] = pGroup.EndnoteMarker;  //paragraph[] and text[] types are ref types and index into their txt[] prop
            }
        }

    // Pairs with OpenCfmt and runs whether or not the font was changed.
    CloseCfmt(line);


    // The marker is used at most once, so it is cleared even when it was not written.
    pGroup.EndnoteMarker = '\0';

    return true;
    }
//*********************************************************************
//FmtRtfFootnoteNbr: a footnote number in the given number format
//*********************************************************************
internal bool FmtRtfFootnoteNbr(ClsRtf rtf, out string str, int nbr, int NumFmt)
    {

    str = "";
    // Any other value, including 0, gives arabic, e.g. 12 gives "12".
    if (NumFmt == 1)	//Alph
        str = AlphaFormat(nbr, true);
    else
        if (NumFmt == 2)	//ALPH
            str = AlphaFormat(nbr, false);
        else
            if (NumFmt == 3)	//roman
                str = romanize(nbr, true);
            else
                if (NumFmt == 4)	//ROMAN
                    str = romanize(nbr, false);
                else		//arabic
                    str = nbr.ToString();

    return true;
    }
	}
}
