/*
 * A WPF hex viewer and editor over a caller-supplied byte list. It draws row offsets, hex bytes
 * and printable characters into three TextBlocks, for the rows currently visible in the
 * ScrollViewer only. Sections color the bytes, and one highlighted section is drawn as blue Canvas
 * overlays placed in myRoot. Clicks turn a pointer position into a byte index, select the section
 * holding it and raise SelectionChanged; hex keys then rewrite that byte one nibble at a time,
 * mark it dirty and raise ValueChanged. Every change and every scroll ends in Refresh, which
 * resizes, redraws the visible rows and rebuilds the overlays, using a 16-byte row layout whose
 * character arithmetic must agree between drawing, hit testing and highlighting.
 */
using Calbezo.Tools.BraroTix.Classes.EnvelopeParser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// Not added to any visual tree itself; it drives the TextBlocks, Grid and ScrollViewer passed
    /// to its constructor and keeps them in step.
    /// </summary>
    public class ByteViewer : UserControl
    {
        /// <summary>
        /// Raised with the inclusive start and end index of the section under a click.
        /// </summary>
        public delegate void SelectionChangedEventHandler(uint theBinStart, uint theBinEnd);
        /// <summary>
        /// Raised after a hex key edit with the byte's index and its value after the edit.
        /// </summary>
        public delegate void ValueChangedEventHandler(uint theBinIndex, byte theValue);

        /// <summary>
        /// Records which pane was clicked last; only BYTE lets key presses edit.
        /// </summary>
        private enum FocusedSection
        {
            NONE,
            BYTE,
            CHAR
        }

        /// <summary>
        /// Held by reference, so edits, SetBytes and RemoveOrphanedBytes change the caller's list
        /// directly.
        /// </summary>
        private List<byte> myBytes;
        /// <summary>
        /// AddByteText and AddCharacterText walk this list forward only once, so bytes get the
        /// right style only when sections are sorted by start and do not overlap.
        /// </summary>
        private List<Section> mySections = new List<Section>();
        /// <summary>
        /// Only the presence of a key matters, since SetByteFontSettings checks ContainsKey;
        /// nothing in this class removes entries.
        /// </summary>
        private Dictionary<uint, bool> myDirtyByteIndices = new Dictionary<uint, bool>();
        /// <summary>
        /// Remembered so that Refresh can redraw the overlay at the new scroll position;
        /// SetSections sets it to null.
        /// </summary>
        private Section myHighlightedSection;
        private TextBlock myRowNumberSection;
        private TextBlock myByteSection;
        private TextBlock myCharacterSection;
        private Grid myRoot;
        private ScrollViewer myScroller;
        /// <summary>
        /// Overlay canvases that were added to myRoot, kept so RemoveHighlight can take exactly
        /// these out again.
        /// </summary>
        private List<Canvas> myByteHighlights = new List<Canvas>();
        private List<Canvas> myCharacterHighlights = new List<Canvas>();
        private FocusedSection myFocus;
        /// <summary>
        /// Minus one means nothing is selected; OnKeyPress ignores any index outside the list.
        /// </summary>
        private int mySelectedByteIndex;
        /// <summary>
        /// False means the next hex key writes the high nibble and true means it writes the low
        /// one; every click sets it back to false.
        /// </summary>
        private bool myIsEditingByte;
        /// <summary>
        /// Cell height and width of one character. All row and column arithmetic in this class
        /// multiplies by these two values.
        /// </summary>
        private double myLineHeight;
        private double myCharWidth;
        

        public SelectionChangedEventHandler SelectionChanged { get; set; }
        public ValueChangedEventHandler ValueChanged { get; set; }

        /// <summary>
        /// Draws the three panes once and hooks the input handlers. Key presses are taken from the
        /// scroller, so it must have keyboard focus for editing to work.
        /// </summary>
        public ByteViewer(List<byte> theBytes, TextBlock theRowNumberSection, TextBlock theByteSection, TextBlock theCharacterSection, Grid theRoot, ScrollViewer theScroller)
        {
            myBytes = theBytes;
            myRowNumberSection = theRowNumberSection;
            myByteSection = theByteSection;
            myCharacterSection = theCharacterSection;
            myRoot = theRoot;
            myScroller = theScroller;
            myFocus = FocusedSection.NONE;
            mySelectedByteIndex = -1;
            myIsEditingByte = false;

            AddRowNumbers();
            AddByteText();
            AddCharacterText();

            myByteSection.MouseLeftButtonUp += OnClickByteSection;
            myCharacterSection.MouseLeftButtonUp += OnClickCharacterSection;
            myScroller.KeyDown += OnKeyPress;
            myScroller.MouseLeftButtonUp += OnClickAny;
            myScroller.ScrollChanged += OnScrollChanged;

            // A lone space in the character pane's font is measured and arranged outside the
            // visual tree, so ActualHeight and ActualWidth hold real values and give the cell
            // size.
            var tmp = new TextBlock() {Text = " ", FontSize = myCharacterSection.FontSize, FontFamily = myCharacterSection.FontFamily};
            tmp.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            tmp.Arrange(new Rect(tmp.DesiredSize));
            myLineHeight = tmp.ActualHeight;
            myCharWidth = tmp.ActualWidth;
        }

        /// <summary>
        /// Copies the entries into the class's own list. It drops the highlight, since the old
        /// highlighted section may not be among the new sections, and then redraws.
        /// </summary>
        public void SetSections(List<Section> theSections)
        {
            myHighlightedSection = null;
            mySections.Clear();
            mySections.AddRange(theSections);
            Refresh();
        }

        /// <summary>
        /// Sizes the parent Grid to the full data height so the scroller's extent covers every row.
        /// For example, 100 bytes give 100 / 16 + 1 = 7 rows. myRoot is then made one viewport tall
        /// and shifted down by VerticalOffset, so it stays in view while only the visible rows are
        /// drawn into it. This needs myRoot.Parent to be a Grid.
        /// </summary>
        public void Refresh()
        {
            ((myRoot.Parent as Grid)).Height = myLineHeight * (myBytes.Count() / 16 + 1);
            myRoot.Height = myScroller.ViewportHeight;
            AddRowNumbers();
            AddByteText();
            AddCharacterText();
            // Passing false redraws the overlay without moving the view.
            SetHighlightedSection(myHighlightedSection, false);
            myRoot.Margin = new Thickness(0, myScroller.VerticalOffset, 0, 0);
        }

        /// <summary>
        /// A left click anywhere in the scroller ends a half-typed byte, so the next key starts
        /// again at the high nibble.
        /// </summary>
        private void OnClickAny(object theSender, MouseButtonEventArgs theE)
        {
            try
            {
                theE.Handled = true;
                myIsEditingByte = false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ByteViewer::OnClickAny] " + e);
            }
        }

        /// <summary>
        /// Every change of offset or viewport size rebuilds the visible rows, because only those
        /// rows are ever drawn.
        /// </summary>
        private void OnScrollChanged(object theSender, ScrollChangedEventArgs theE)
        {
            try
            {
                theE.Handled = true;
                Refresh();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ByteViewer::OnScrollChanged] " + e);
            }
        }

        /// <summary>
        /// Maps only the top-row digit keys and the letters A to F to the values 0 to 15; every
        /// other key, the number pad included, gives null.
        /// </summary>
        private byte? KeyToByte(Key theKey)
        {
            switch (theKey)
            {
                case Key.D0: return 0x0;
                case Key.D1: return 0x1;
                case Key.D2: return 0x2;
                case Key.D3: return 0x3;
                case Key.D4: return 0x4;
                case Key.D5: return 0x5;
                case Key.D6: return 0x6;
                case Key.D7: return 0x7;
                case Key.D8: return 0x8;
                case Key.D9: return 0x9;
                case Key.A: return 0xa;
                case Key.B: return 0xb;
                case Key.C: return 0xc;
                case Key.D: return 0xd;
                case Key.E: return 0xe;
                case Key.F: return 0xf;
            }

            return null;
        }

        /// <summary>
        /// Every key is marked handled, even one that does nothing. Editing needs a valid selected
        /// index and a click on the hex pane.
        /// </summary>
        private void OnKeyPress(object theSender, KeyEventArgs theE)
        {
            try
            {
                theE.Handled = true;
                if (mySelectedByteIndex >= myBytes.Count || mySelectedByteIndex < 0)
                {
                    return;
                }

                switch (myFocus)
                {
                    case FocusedSection.BYTE:
                        var newG = KeyToByte(theE.Key);
                        byte oldG, newG2, mask;

                        if (!newG.HasValue || !newG.HasValue)
                        {
                            return;
                        }

                        oldG = myBytes[mySelectedByteIndex];

                        // Worked example: for the byte 0x3C, a first key A keeps the low nibble
                        // with mask 0x0F and ORs in 0xA << 4, giving 0xAC. A second key 5 keeps
                        // 0xA0 with mask 0xF0 and ORs in 5, giving 0xA5. The selection does not
                        // move on to the next byte afterwards.
                        if (myIsEditingByte)
                        {
                            mask = (byte)(0xF0);
                            newG2 = (byte)(oldG & mask);
                            newG2 |= (byte)(newG.Value);
                            myIsEditingByte = false;
                        }
                        else
                        {
                            mask = (byte)(0xF);
                            newG2 = (byte)(oldG & mask);
                            newG2 |= (byte)(newG.Value << 4);
                            myIsEditingByte = true;
                        }

                        // The byte is marked dirty only when its value really changes, so typing
                        // the same digit leaves its style as it was.
                        if ((byte)(myBytes[mySelectedByteIndex]) != newG2)
                        {
                            myDirtyByteIndices[(uint)mySelectedByteIndex] = true;
                            myBytes[mySelectedByteIndex] = newG2;
                        }

                        // The redraw comes first so the new value and caret are on screen;
                        // ValueChanged is raised even when the value did not change.
                        Refresh();
                        ValueChanged?.Invoke((uint)mySelectedByteIndex, newG2);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ByteViewer::OnKeyPress] " + e);
            }
        }

        /// <summary>
        /// Overwrites bytes in place starting at theBinIndex and never makes the list longer. For
        /// example, with 10 bytes, index 8 and a 4-byte input, count = min(4, 10 - 8) = 2, so only
        /// bytes 8 and 9 are written. A start at or past the end does nothing.
        /// </summary>
        public void SetBytes(byte[] theBin, uint theBinIndex)
        {
            if (theBinIndex >= myBytes.Count)
            {
                return;
            }

            uint count = (uint)(Math.Min(theBin.Length, myBytes.Count - theBinIndex));
            for (uint i = 0, j = theBinIndex; i < count; ++i, ++j)
            {
                if (myBytes[(int)j] != theBin[i])
                {
                    myDirtyByteIndices[j] = true;
                }
                myBytes[(int)j] = theBin[i];
            }
            Refresh();
        }

        /// <summary>
        /// Removes only sections lying wholly inside the inclusive range [theStart, theEnd]; a
        /// section that only partly overlaps it stays. A redraw happens only if something was
        /// removed.
        /// </summary>
        public void RemoveSection(uint theStart, uint theEnd)
        {
            if (mySections.RemoveAll(theSection => theSection.start >= theStart && theSection.end <= theEnd) != 0)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Deletes the bytes from theStart up to but not including theEnd that no section covers.
        /// Sections are visited from last to first, so each RemoveRange only shifts bytes that were
        /// already checked. Section bounds are not shifted afterwards, and no Refresh is done here.
        /// </summary>
        public void RemoveOrphanedBytes(uint theStart, uint theEnd)
        {
            // With no sections every byte counts as orphaned; byteIndex then becomes -1 and the
            // rest does nothing.
            if (mySections.Count == 0)
            {
                myBytes.Clear();
            }

            int byteIndex = Math.Min(myBytes.Count, (int)theEnd) - 1;

            // byteIndex is an int and theStart is a uint, so the comparison is done as long and -1
            // correctly ends the loop. Worked example: 20 bytes, sections [0..3] and [8..11],
            // range (0, 20). Bytes 12 to 19 are removed, byteIndex drops to 7, bytes 4 to 7 are
            // removed and byteIndex becomes -1, leaving 8 bytes.
            for (int i = mySections.Count - 1; byteIndex >= theStart && i >= 0; --i)
            {
                var s = mySections[i];

                if (byteIndex > s.end)
                {
                    myBytes.RemoveRange(Math.Max(s.end + 1, (int)theStart), byteIndex + 1 - Math.Max(s.end + 1, (int)theStart));
                }

                // Moves below the current section so that its own bytes are never removed.
                byteIndex = Math.Min(byteIndex, s.start - 1);
            }

            // Removes any uncovered bytes below the first section.
            if (byteIndex >= theStart)
            {
                myBytes.RemoveRange((int)theStart, byteIndex + 1 - (int)theStart);
            }
        }

        /// <summary>
        /// Bounds are inclusive at both ends; a null section contains nothing.
        /// </summary>
        private bool IsParentSection(Section theSection, uint theByteIndex)
        {
            return theSection != null && theByteIndex >= theSection.start && theByteIndex <= theSection.end;
        }

        private Section FindSection(uint theByteIndex)
        {
            var i = FindSectionIndex(theByteIndex);

            if (i != uint.MaxValue)
            {
                return mySections[(int)i];
            }

            return null;
        }

        /// <summary>
        /// Linear search that returns the first section containing the index. uint.MaxValue means
        /// no section was found, and FindSection turns that into null.
        /// </summary>
        private uint FindSectionIndex(uint theByteIndex)
        {
            for (uint i = 0; i < mySections.Count; ++i)
            {
                if (IsParentSection(mySections[(int)i], theByteIndex))
                {
                    return i;
                }
            }

            return uint.MaxValue;
        }

        /// <summary>
        /// Each hex row is two leading spaces, then "xx " for each byte, with four extra spaces
        /// after byte 7. So byte k of the left half starts at character 2 + 3k, and byte k of the
        /// right half at character 6 + 3k.
        /// </summary>
        private void OnClickByteSection(object theSender, MouseButtonEventArgs theE)
        {
            try
            {
                myIsEditingByte = false;
                var point = theE.GetPosition(myByteSection);
                // Adding the offset of the first rendered row turns Y into a position in the full
                // data, so the row can be found.
                point.Y += myLineHeight * (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);

                // Rejects the left margin, the four-space gap between the halves (characters 25.5
                // to 29.5) and everything to the right of the last byte.
                if (point.X < 1.5 * myCharWidth || (point.X > 25.5 * myCharWidth && point.X < 29.5 * myCharWidth) || point.X > 53.5 * myCharWidth)
                {
                    return;
                }

                var col = point.X / (myCharWidth * 3);
                // The threshold 27.5 / 3 is the middle of the gap. Worked examples: X = 5
                // characters gives 5 / 3 - 1.5 = 0.17, rounded up to byte 1. X = 31 characters
                // gives 10.33 - 1.5 - 1.33 = 7.5, rounded up to byte 8, because the right half
                // also subtracts the gap of 4 characters counted in 3-character units.
                col = col <= 9.16666666666666666666667 ? col - 1.5 : col - 1.5 - 4.0 / 3.0;
                col = Math.Ceiling(col);
                var row = Math.Floor(point.Y / myLineHeight);

                var byteIndex = (int)(col + row * 16);
                if (byteIndex >= myBytes.Count() || byteIndex < 0)
                {
                    return;
                }

                // Focus and selection are set even when the byte lies outside every section; in
                // that case no highlight is drawn and no event is raised.
                myFocus = FocusedSection.BYTE;
                mySelectedByteIndex = byteIndex;

                var section = FindSection((uint)byteIndex);
                if (section == null)
                {
                    return;
                }

                SetHighlightedSection(section);
                SelectionChanged?.Invoke((uint)myHighlightedSection.start, (uint)myHighlightedSection.end);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ByteViewer::OnClickByteSection] " + e);
            }
        }

        /// <summary>
        /// Each character row is one leading space, then 8 characters, 4 spaces and 8 characters,
        /// so byte k sits at character 1 + k on the left and at character 5 + k on the right.
        /// </summary>
        private void OnClickCharacterSection(object theSender, MouseButtonEventArgs theE)
        {
            try
            {
                myIsEditingByte = false;
                var point = theE.GetPosition(myCharacterSection);
                point.Y += myLineHeight * (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);

                if (point.X < 1.0 * myCharWidth || (point.X > 9 * myCharWidth && point.X < 13 * myCharWidth))
                {
                    return;
                }

                var col = point.X / myCharWidth;
                // Worked examples: X = 1.5 characters gives -0.5, rounded up to byte 0. X = 13.5
                // characters gives 13.5 - 6 = 7.5, rounded up to byte 8.
                col = col <= 9.0 ? col - 2.0 : col - 6.0;
                col = Math.Ceiling(col);
                var row = Math.Floor(point.Y / myLineHeight);

                var byteIndex = (int)(col + row * 16);
                if (byteIndex >= myBytes.Count() || byteIndex < 0)
                {
                    return;
                }

                myFocus = FocusedSection.CHAR;
                mySelectedByteIndex = byteIndex;

                var section = FindSection((uint)byteIndex);
                if (section == null)
                {
                    return;
                }

                SetHighlightedSection(section);
                SelectionChanged?.Invoke((uint)myHighlightedSection.start, (uint)myHighlightedSection.end);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ByteViewer::OnClickCharacterSection] " + e);
            }
        }

        /// <summary>
        /// The pad width is ceil(log16(Count)). For example, 300 bytes give 2.06, so 3 hex digits,
        /// while 256 bytes give exactly 2.
        /// </summary>
        private void AddRowNumbers()
        {
            int padLength = (int)Math.Ceiling(Math.Log(myBytes.Count(), 16.0));

            StringBuilder builder = new StringBuilder();
            builder.Append("  ");
            // The first and last visible rows are found by rounding the scroll position to whole
            // lines. Rows from minIndex through maxIndex inclusive are drawn, stopping at the end
            // of the data.
            var minIndex = (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);
            var maxIndex = (uint)((myScroller.VerticalOffset + myScroller.ViewportHeight) / myLineHeight + 0.5);
            for (int i = (int)(minIndex) * 16; i < Math.Min(myBytes.Count(), (maxIndex + 1) * 16); i += 16)
            {
                // Each offset is the row's first byte index (a multiple of 16), written in
                // uppercase hex.
                builder.Append(i.ToString("X").PadLeft(padLength, '0'));
                builder.Append("  ");
                builder.Append("\n  ");
            }

            myRowNumberSection.Text = builder.ToString();
        }

        /// <summary>
        /// Picks one of three styles. Bytes outside every section are light gray. Dirty bytes
        /// inside a section are bold on gray. All other bytes are plain black. Because the null
        /// check comes first, a dirty byte outside every section still shows the light-gray style.
        /// </summary>
        private void SetByteFontSettings(uint theByteIndex, Section theSection, MultiFontTextBlockBuilder.FontSettings theFontSettings)
        {
            if (theSection == null)
            {
                theFontSettings.weight = FontWeights.Normal;
                theFontSettings.color = Colors.LightGray;
                theFontSettings.background = Colors.White;
            }
            else if (myDirtyByteIndices.ContainsKey(theByteIndex))
            {
                theFontSettings.weight = FontWeights.Bold;
                theFontSettings.color = Colors.Black;
                theFontSettings.background = Colors.LightGray;
            }
            else
            {
                theFontSettings.weight = myByteSection.FontWeight;
                theFontSettings.color = Colors.Black;
                theFontSettings.background = Colors.White;
            }
        }

        /// <summary>
        /// Rebuilds the hex pane for the visible rows. Bytes are written as lowercase two-digit
        /// hex, with the same spacing that OnClickByteSection and AddHighlightToByteSection assume.
        /// </summary>
        private void AddByteText()
        {
            var builder = new MultiFontTextBlockBuilder(myByteSection);
            var fontSettings = new MultiFontTextBlockBuilder.FontSettings();
            fontSettings.color = Colors.Black;
            builder.Clear();
            builder.Append("  ");

            Section s;
            int i;
            if (mySections.Count > 0)
            {
                s = mySections[0];
                i = 0;
            }
            else
            {
                // With no sections, this dummy section ends at -1, so the first byte at once
                // advances i to 0. That is past the empty list, which yields the end marker below,
                // so every byte is styled as outside.
                s = new Section();
                s.start = -1;
                s.end = -1;
                i = -1;
            }

            var minIndex = (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);
            var maxIndex = (uint)((myScroller.VerticalOffset + myScroller.ViewportHeight) / myLineHeight + 0.5);
            for (uint j = minIndex * 16; j < Math.Min(myBytes.Count, (maxIndex + 1) * 16); ++j)
            {
                // Skips sections that end before byte j, including those above the first visible
                // row. Once the list runs out, a marker section starting after the last byte stops
                // further advancing.
                while (j > s.end)
                {
                    ++i;
                    if (i >= mySections.Count)
                    {
                        s = new Section();
                        s.start = myBytes.Count + 1;
                        s.end = s.start;
                    }
                    else
                    {
                        s = mySections[i];
                    }
                }

                if (j < s.start || j > s.end)
                {
                    SetByteFontSettings(j, null, fontSettings);
                }
                else
                {
                    SetByteFontSettings(j, s, fontSettings);
                }

                builder.AppendFormat("{0:x2} ", myBytes[(int)j], fontSettings);
                // After column 7 the four-space gap is added. After column 15 the newline is
                // followed by two spaces, matching the leading two spaces of the first row.
                if (j % 16 == 7)
                {
                    builder.Append("    ");
                }
                else if (j % 16 == 15)
                {
                    builder.Append(" \n  ");
                }
            }

            builder.Flush();
        }

        /// <summary>
        /// Same section walk as AddByteText, but it writes one character per byte with a single
        /// leading space and the same four-space gap in the middle.
        /// </summary>
        private void AddCharacterText()
        {
            var builder = new MultiFontTextBlockBuilder(myCharacterSection);
            var fontSettings = new MultiFontTextBlockBuilder.FontSettings();
            fontSettings.color = Colors.Black;
            builder.Clear();
            builder.Append(" ");

            Section s;
            int i;
            if (mySections.Count > 0)
            {
                s = mySections[0];
                i = 0;
            }
            else
            {
                s = new Section();
                s.start = -1;
                s.end = -1;
                i = -1;
            }

            var minIndex = (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);
            var maxIndex = (uint)((myScroller.VerticalOffset + myScroller.ViewportHeight) / myLineHeight + 0.5);
            for (uint j = minIndex * 16; j < Math.Min(myBytes.Count, (maxIndex + 1) * 16); ++j)
            {
                while (j > s.end)
                {
                    ++i;
                    if (i >= mySections.Count)
                    {
                        s = new Section();
                        s.start = myBytes.Count + 1;
                        s.end = s.start;
                    }
                    else
                    {
                        s = mySections[i];
                    }
                }

                if (j < s.start || j > s.end)
                {
                    SetByteFontSettings(j, null, fontSettings);
                }
                else
                {
                    SetByteFontSettings(j, s, fontSettings);
                }

                var c = (char)(myBytes[(int)j]);
                // Only printable ASCII from space to tilde is shown; every other value appears as
                // a dot.
                if (c < ' ' || c > '~')
                {
                    c = '.';
                }

                builder.Append(c, fontSettings);
                if (j % 16 == 7)
                {
                    builder.Append("    ");
                }
                else if (j % 16 == 15)
                {
                    builder.Append("\n ");
                }
            }

            builder.Flush();
        }

        /// <summary>
        /// Takes every overlay canvas that was added out of myRoot and forgets it, so overlays
        /// never pile up between redraws.
        /// </summary>
        private void RemoveHighlight()
        {
            foreach (var h in myByteHighlights)
            {
                myRoot.Children.Remove(h);
            }
            myByteHighlights.Clear();

            foreach (var h in myCharacterHighlights)
            {
                myRoot.Children.Remove(h);
            }
            myCharacterHighlights.Clear();
        }

        private void AddHighlightToByteSection()
        {
            var minIndex = (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);
            var maxIndex = (uint)((myScroller.VerticalOffset + myScroller.ViewportHeight) / myLineHeight + 0.5);
            // Visits only the rows that both lie within the section and are visible. On its first
            // and last rows the section's columns are clipped by start % 16 and end % 16.
            for (int r = (int)Math.Max(myHighlightedSection.start / 16, minIndex); r <= Math.Min(myHighlightedSection.end / 16, maxIndex); ++r)
            {
                int firstByteColumn = (r * 16 <= myHighlightedSection.start) ? myHighlightedSection.start % 16 : 0;
                int lastByteColumn = ((r + 1) * 16 > myHighlightedSection.end) ? myHighlightedSection.end % 16 : 15;

                // Positions are in character units, with 3 per byte, starting half a character
                // before the first digit. Worked example for the section 5..20: row 0 covers
                // columns 5 to 15, so x = 16.5 and width = 33 + 4 for the gap; row 1 covers
                // columns 0 to 4, so x = 1.5 and width = 15.
                double x = 1.5 + 3 * firstByteColumn;
                double width = (lastByteColumn - firstByteColumn + 1) * 3;

                if (firstByteColumn <= 7 && lastByteColumn >= 8)
                {
                    width += 4;
                }
                else if (firstByteColumn > 7)
                {
                    x += 4;
                }

                Canvas canvas = new Canvas
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(x * myCharWidth, r * myLineHeight - 1 - myLineHeight * ((uint)(myScroller.VerticalOffset / myLineHeight + 0.5)), 0, 0),
                    Height = myLineHeight + 2,
                    Width = width * myCharWidth,
                    Background = new SolidColorBrush(Colors.DodgerBlue),
                };

                var builder = new StringBuilder();
                for (int c = firstByteColumn; c <= lastByteColumn; ++c)
                {
                    builder.AppendFormat("{0:x2} ", myBytes[r * 16 + c]);
                    if (c == 7 && c < lastByteColumn)
                    {
                        builder.Append("    ");
                    }
                }

                var textBlock = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontFamily = myByteSection.FontFamily,
                    FontSize = myByteSection.FontSize,
                    Foreground = new SolidColorBrush(Colors.White),
                    Text = builder.ToString(),
                };

                builder.Clear();
                // Builds a caret layer that puts an underscore under the high digit of the
                // selected byte, or under its low digit while a byte is half typed. This marks the
                // nibble that the next key will write.
                for (int c = firstByteColumn; c <= lastByteColumn; ++c)
                {
                    if (r * 16 + c == mySelectedByteIndex)
                    {
                        if (myIsEditingByte)
                        {
                            builder.Append(" _");
                        }
                        else
                        {
                            builder.Append("_ ");
                        }
                    }
                    else
                    {
                        builder.Append("   ");
                    }
    
                    if (c == 7 && c < lastByteColumn)
                    {
                        builder.Append("    ");
                    }
                }

                var textBlock2 = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontFamily = myByteSection.FontFamily,
                    FontSize = myByteSection.FontSize,
                    Foreground = new SolidColorBrush(Colors.White),
                    Text = builder.ToString(),
                };
                
                canvas.Children.Add(textBlock2);
                canvas.Children.Add(textBlock);
                // Clicks on the overlay are sent to the same handler, so highlighted bytes can
                // still be selected.
                canvas.MouseLeftButtonUp += OnClickByteSection;

                Grid.SetColumn(canvas, Grid.GetColumn(myByteSection));
                // The text is moved half a character right because the box starts at x = 1.5 while
                // the digits start at character 2.
                Canvas.SetLeft(textBlock, 0.5 * myCharWidth);
                Canvas.SetTop(textBlock, 1);
                Canvas.SetLeft(textBlock2, 0.5 * myCharWidth);
                Canvas.SetTop(textBlock2, 1);
                myRoot.Children.Add(canvas);
                myByteHighlights.Add(canvas);
            }
        }

        /// <summary>
        /// Same as the hex overlay, but with one character per byte, starting at character 1 and
        /// with the same four-character gap.
        /// </summary>
        private void AddHighlightToCharacterSection()
        {
            var minIndex = (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);
            var maxIndex = (uint)((myScroller.VerticalOffset + myScroller.ViewportHeight) / myLineHeight + 0.5);

            for (int r = (int)Math.Max(myHighlightedSection.start / 16, minIndex); r <= Math.Min(myHighlightedSection.end / 16, maxIndex); ++r)
            {
                int firstByteColumn = (r * 16 <= myHighlightedSection.start) ? myHighlightedSection.start % 16 : 0;
                int lastByteColumn = ((r + 1) * 16 > myHighlightedSection.end) ? myHighlightedSection.end % 16 : 15;

                double x = 1 + firstByteColumn;
                double width = lastByteColumn - firstByteColumn + 1;

                if (firstByteColumn <= 7 && lastByteColumn >= 8)
                {
                    width += 4;
                }
                else if (firstByteColumn > 7)
                {
                    x += 4;
                }

                Canvas canvas = new Canvas
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(x * myCharWidth, r * myLineHeight - 1 - myLineHeight * ((uint)(myScroller.VerticalOffset / myLineHeight + 0.5)), 0, 0),
                    Height = myLineHeight + 2,
                    Width = width * myCharWidth,
                    Background = new SolidColorBrush(Colors.DodgerBlue),
                };

                var builder = new StringBuilder();
                for (int c = firstByteColumn; c <= lastByteColumn; ++c)
                {
                    var tmp = (char)myBytes[r * 16 + c];
                    if (tmp < ' ' || tmp > '~')
                    {
                        tmp = '.';
                    }
                    builder.Append(tmp);
                    if (c == 7 && c < lastByteColumn)
                    {
                        builder.Append("    ");
                    }
                }

                var textBlock = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontFamily = myCharacterSection.FontFamily,
                    FontSize = myCharacterSection.FontSize,
                    Foreground = new SolidColorBrush(Colors.White),
                    Text = builder.ToString(),
                };
                
                canvas.Children.Add(textBlock);
                canvas.MouseLeftButtonUp += OnClickCharacterSection;

                Grid.SetColumn(canvas, Grid.GetColumn(myCharacterSection));
                Canvas.SetLeft(textBlock, 0);
                Canvas.SetTop(textBlock, 1);
                myRoot.Children.Add(canvas);
                myCharacterHighlights.Add(canvas);
            }
        }

        /// <summary>
        /// A start past the data clears the highlight, and an end past the data is clamped to the
        /// last byte. The new Section is not added to mySections.
        /// </summary>
        public void SetHighlightedSection(uint theByteIndexStart, uint theByteIndexEnd, bool theDoScroll = true)
        {
            if (theByteIndexStart >= myBytes.Count)
            {
                SetHighlightedSection(null);
                return;
            }

            if (theByteIndexEnd >= myBytes.Count)
            {
                theByteIndexEnd = (uint)(myBytes.Count - 1);
            }

            Section s = new Section();
            s.start = (int)theByteIndexStart;
            s.end = (int)theByteIndexEnd;
            SetHighlightedSection(s, theDoScroll);
        }

        /// <summary>
        /// Old overlays are always removed first, even if the new section is rejected. A section
        /// ending past the data or starting below zero gets no overlay.
        /// </summary>
        public void SetHighlightedSection(Section theS, bool theDoScroll = true)
        {
            RemoveHighlight();

            if (theS == null || theS.end >= myBytes.Count() || theS.start < 0)
            {
                return;
            }

            myHighlightedSection = theS;
            if (theDoScroll)
            {
                var minIndex = (uint)(myScroller.VerticalOffset / myLineHeight + 0.5);
                var maxIndex = (uint)((myScroller.VerticalOffset + myScroller.ViewportHeight) / myLineHeight + 0.5);
                // Integer division gives the row, so start 40 lands on row 2.
                uint firstRow = (uint)(theS.start / 16 + 0.5);
                uint lastRow = (uint)(theS.end / 16 + 0.5);
                // The view scrolls only when the section lies wholly outside the visible rows, and
                // then its first row is placed at the top.
                if (firstRow > maxIndex || lastRow < minIndex)
                {
                    myScroller.ScrollToVerticalOffset(firstRow * myLineHeight);
                }
            }
            AddHighlightToByteSection();
            AddHighlightToCharacterSection();
        }
    }
}
