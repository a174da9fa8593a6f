/*
 * Builds a WPF TextBlock out of differently styled runs. Text is buffered in a StringBuilder under
 * the current font settings, and when a call brings different settings the buffer is first flushed
 * as one Run in the old style, then the new style is adopted. Callers chain the Append calls and
 * must call Flush once at the end, or the last buffered text never reaches the block. The starting
 * style is the block's own weight, black on white.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    class MultiFontTextBlockBuilder
    {
        /// <summary>
        /// Holds the weight, foreground and background of one run; Equals compares all three
        /// fields.
        /// </summary>
        public class FontSettings
        {
            public FontWeight weight;
            public Color color;
            public Color background;

            public bool Equals(FontSettings theOther)
            {
                return weight == theOther.weight && color == theOther.color && background == theOther.background;
            }

            public FontSettings Copy()
            {
                return new FontSettings() { weight = weight, color = color, background = background };
            }
        }

        private TextBlock myTextBlock;
        private FontSettings myPreviousSettings;
        private StringBuilder myStringBuilder;

        public MultiFontTextBlockBuilder(TextBlock theTextBlock)
        {
            myTextBlock = theTextBlock;
            myPreviousSettings = new FontSettings()
            {
                weight = theTextBlock.FontWeight,
                color = Colors.Black,
                background = Colors.White
            };
            myStringBuilder = new StringBuilder();
        }

        /// <summary>
        /// Null settings keep the current style. New settings are copied so that later changes to
        /// the caller's object cannot restyle text that is already buffered. A Run is added even
        /// when the buffer is empty, for example when the style changes before any text.
        /// </summary>
        private void CommitToTextBlock(FontSettings theNewSettings)
        {
            if (theNewSettings == null)
                return;
            if (!myPreviousSettings.Equals(theNewSettings))
            {
                Flush();
                myPreviousSettings = theNewSettings.Copy();
            }
        }

        public void Flush()
        {
            myTextBlock.Inlines.Add(new Run()
            {
                Text = myStringBuilder.ToString(),
                Foreground = new SolidColorBrush(myPreviousSettings.color),
                FontWeight = myPreviousSettings.weight,
                Background = new SolidColorBrush(myPreviousSettings.background)
            });
            myStringBuilder.Clear();
        }

        public MultiFontTextBlockBuilder AppendFormat(string theFormat, object theArg0, FontSettings theFontSettings = null)
        {
            CommitToTextBlock(theFontSettings);
            myStringBuilder.AppendFormat(theFormat, theArg0);
            return this;
        }

        public MultiFontTextBlockBuilder Append(string theValue, FontSettings theFontSettings = null)
        {
            CommitToTextBlock(theFontSettings);
            myStringBuilder.AppendFormat(theValue);
            return this;
        }

        public MultiFontTextBlockBuilder Append(char theValue, FontSettings theFontSettings = null)
        {
            CommitToTextBlock(theFontSettings);
            myStringBuilder.Append(theValue);
            return this;
        }

        /// <summary>
        /// Clears the block's text but keeps the buffered text and the current style.
        /// </summary>
        public MultiFontTextBlockBuilder Clear()
        {
            myTextBlock.Text = "";
            return this;
        }
    }
}
