/*
 * Builds plain-text reports in one StringBuilder. Callers append titles, star rules, indented list
 * items and tables with '+' and '|' borders in the order they should appear, then read Buffer
 * themselves. No method ends a line on its own except list items and the closing cell or border of
 * a table row. The width arithmetic in WriteTitle, WriteTableTitle, WriteHorizontalTableLine and
 * WriteTableColumn is kept in step so titles and borders line up with the cells.
 */
using System;
using System.Text;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public class AsciiWriter
    {
        /// <summary>
        /// Internal so callers can append raw text between formatted parts and take the finished
        /// text with ToString.
        /// </summary>
        internal StringBuilder Buffer = new StringBuilder();

        public void Reset()
        {
            Buffer.Clear();
        }

        public void NewLine(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Buffer.Append(Environment.NewLine);
            }
        }

        public void WriteTitle(String theTitle, int theLineLength)
        {
            // Centers the title between two runs of stars, with one space on each side. With
            // length 80 and a 20-character title: (60 / 2) - 1 = 29 stars per side, and 29 + 1 +
            // 20 + 1 + 29 = 80. An odd difference loses its remainder, so the line comes out one
            // character short.
            int aPadLength = ((theLineLength - theTitle.Length) / 2) - 1;

            // A title longer than the line gives a negative pad, which PadLeft would reject.
            // Clamping leaves just " title ".
            if (aPadLength < 0)
            {
                aPadLength = 0;
            }
            
            Buffer.Append("".PadLeft(aPadLength, '*'));
            Buffer.Append(' ');
            Buffer.Append(theTitle);
            Buffer.Append(' ');
            Buffer.Append("".PadLeft(aPadLength, '*'));
        }

        public void WriteHorizontalLine(int theLineLength)
        {
            Buffer.Append("".PadLeft(theLineLength, '*'));
        }

        public void WriteListItem(int theIndent, String theItem, Boolean theNewLine)
        {
            // Two spaces per indent level, so level 2 starts four spaces in.
            Buffer.Append("".PadLeft(theIndent * 2, ' '));
            Buffer.Append($"- {theItem}");

            if (theNewLine)
            {
                NewLine(1);
            }
        }

        public void WriteListItem(int theIndent, String theItem)
        {
            WriteListItem(theIndent, theItem, true);
        }

        public void WriteListItemWithKey(int theIndent, string theKey, string theItem, Boolean theNewLine)
        {
            WriteListItem(theIndent, $"{theKey}: {theItem}", theNewLine);
        }

        public void WriteListItemWithKey(int theIndent, string theKey, string theItem)
        {
            WriteListItemWithKey(theIndent, theKey, theItem, true);
        }

        public void WriteTableTitle(String theTitle, int theColumnCount, int theTotalColumnWidth)
        {
            // Each column is padded by two (one space before and after) and opens and closes with +
            int aTotalLength = theTotalColumnWidth + (theColumnCount * 2) + 1;

            // Example: widths 5 and 9 give 14 + 2 * 2 + 1 = 19, the length of
            // "+------+----------+" drawn by WriteHorizontalTableLine.
            WriteTitle(theTitle, aTotalLength);
        }

        public void WriteHorizontalTableLine(int theLength)
        {
            WriteHorizontalTableLine(theLength, false);
        }

        public void WriteHorizontalTableLine(int[] theColumnWidths)
        {
            for(int i = 0; i < theColumnWidths.Length; i++)
            {
                // Only the last segment gets the closing '+' and the newline, so the whole border
                // ends up on one line.
                WriteHorizontalTableLine(theColumnWidths[i], i + 1 == theColumnWidths.Length);
            }
        }

        public void WriteHorizontalTableLine(int theLength, Boolean theClose)
        {
            Buffer.Append('+');
            // One dash more than the pad length, plus the '+', matches the "| " plus padded text
            // of a cell with the same pad length. This keeps each '+' above a '|'.
            Buffer.Append("".PadLeft(theLength + 1, '-'));

            if (theClose)
            {
                Buffer.Append('+');
                NewLine(1);
            }
        }

        public void WriteTableColumn(String theHeader, int thePadLength)
        {
            WriteTableColumn(theHeader, thePadLength, false);
        }

        public void WriteTableColumn(String theHeader, int thePadLength, Boolean theClose)
        {
            Buffer.Append("| ");
            // PadRight never truncates, so the pad length must be at least the text length or
            // every later cell on the row shifts right.
            Buffer.Append(theHeader.PadRight(thePadLength));

            if (theClose)
            {
                Buffer.Append('|');
                NewLine(1);
            }
        }
    }
}
