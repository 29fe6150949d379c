/*
 * Buffers a file in 4096-char blocks and returns it line by line with carriage returns dropped,
 * keeping each line feed and ending the text with '\0'.
 */
using System.IO;

namespace CalvoTia.TE
{
	internal class OurStreamReader : StreamReader
	{
		char[] buf;
		int BufIdx, BufCount, BufMax;
		bool eof;

		internal OurStreamReader(string FileName) : base(FileName)
		{
			BufIdx = BufCount = 0; BufMax = 4096;
			buf = new char[BufMax + 1];
			eof = false;
		}

		// The count includes the line feed but not the '\0'...
		//
		internal int ReadLine(char[] line, int MaxChars)
		{
			int total = 0;

			while(total < MaxChars)
			{
				if(BufIdx >= BufCount)
				{
					if(eof)
						break;

					BufCount = Read(buf, 0, BufMax);

					// A short read marks end of file, so once this block is used up no further
					// Read is tried.
					if(BufCount < BufMax)  eof = true;
					BufIdx = 0;

					if(BufCount == 0)
						break;
				}

				if(buf[BufIdx] != '\r')
				{
					line[total] = buf[BufIdx];
					total++;
				}

				BufIdx++;

				if(total > 0 && line[total-1] == '\n')
					break;
			}

			// total can reach MaxChars, so the caller's line array needs room for MaxChars + 1
			// chars.
			line[total] = '\0';		// Add this, shouldn't hurt...
			return total;
		}
	}
}
