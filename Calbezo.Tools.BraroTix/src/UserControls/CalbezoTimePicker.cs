/*
 * Lets the user pick any set of the 24 hours of a day, stored as a 24-bit mask in which bit n
 * stands for hour n. SetTime takes a UTC mask, rotates it into local hours by the machine's
 * current UTC offset, and ticks the matching checkboxes, which sit in four stack panels of six
 * hours each. The checkbox handlers set or clear single bits, so the local mask always follows the
 * boxes. GetHourMaskUtc rotates the local mask back to UTC, and GetTime returns it unrotated.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for CalbezoTimePicker.xaml
    /// </summary>
    public partial class CalbezoTimePicker : UserControl
    {
        /// <summary>
        /// Hour mask in local time; every handler and query below reads or writes this single
        /// field.
        /// </summary>
        private int myTime = 0;

        public CalbezoTimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects a UTC hour mask, converts it to local hours and then refreshes every checkbox
        /// from the result.
        /// </summary>
        public void SetTime(int theTime)
        {
            // With a zero UTC offset the mask is stored as given, without being cut to 24 bits, so
            // higher bits can reach IsSet and GetTime.
            myTime = (int)GetLocalHour(theTime);
            UpdateUI();
        }

        /// <summary>
        /// kolla så att varje Hour är misnst de första 6 timmarna i midnatt, de andra 6 i förmiddag the tredje i eftermiddag och de fjärde 6 is på kvällen
        /// </summary>
        private void UpdateUI()
        {
            try
            {
                // Hours 0–5, 6–11, 12–17 and 18–23 go to the first, second, third and fourth
                // panel, each indexed from zero; every panel must hold six CheckBox children in
                // hour order.
                for (int value = 0; value < 24; value++)
                {
                    // Tests bit n; for example, with myTime 0x000005, hours 0 and 2 are ticked and
                    // all the others are cleared.
                    bool isChecked = (myTime & (int)Math.Pow(2, value)) == (int)Math.Pow(2, value);
                    CheckBox checkBox = null;

                    if (value < 6)
                    {
                        checkBox = (CheckBox)myFirstStackPanel.Children[value];
                    }
                    else if (value > 5 && value < 12)
                    {
                        checkBox = (CheckBox)mySecondStackPanel.Children[value - 6];
                    }
                    else if (value > 11 && value < 18)
                    {
                        checkBox = (CheckBox)myThirdStackPanel.Children[value - 12];
                    }
                    else
                    {
                        checkBox = (CheckBox)myForthStackPanel.Children[value - 18];
                    }

                    // A null child casts to null and only gets traced, so the loop goes on to the
                    // next hour.
                    if (checkBox != null)
                    {
                        checkBox.IsChecked = isChecked;
                    }
                    else
                    {
                        Trace.WriteLine("TimePicker - null checkBox for index:" + value);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed cast or a missing child ends the loop here, so the remaining hours keep
                // their old check state.
                Trace.WriteLine("[TimePicker::UpdateUI] " + ex);
            }
        }

        /// <summary>
        /// Returns the local-time mask, not the UTC one; use GetHourMaskUtc for the value that
        /// SetTime accepts.
        /// </summary>
        public int GetTime()
        {
            return myTime;
        }

        /// <summary>
        /// Sets the bit for the hour named by the sender's Tag, which must be the string "0" to
        /// "23"; any other tag changes nothing.
        /// </summary>
        private void OnChecked(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // A sender that is not a CheckBox gives a null reference, and a non-string Tag
                // gives a cast error; both are only traced.
                switch ((string)(theSender as CheckBox).Tag)
                {
                    case "0":
                        myTime |= 0x000001;
                        break;
                    case "1":
                        myTime |= 0x000002;
                        break;
                    case "2":
                        myTime |= 0x000004;
                        break;
                    case "3":
                        myTime |= 0x000008;
                        break;
                    case "4":
                        myTime |= 0x000010;
                        break;
                    case "5":
                        myTime |= 0x000020;
                        break;
                    case "6":
                        myTime |= 0x000040;
                        break;
                    case "7":
                        myTime |= 0x000080;
                        break;
                    case "8":
                        myTime |= 0x000100;
                        break;
                    case "9":
                        myTime |= 0x000200;
                        break;
                    case "10":
                        myTime |= 0x000400;
                        break;
                    case "11":
                        myTime |= 0x000800;
                        break;
                    case "12":
                        myTime |= 0x001000;
                        break;
                    case "13":
                        myTime |= 0x002000;
                        break;
                    case "14":
                        myTime |= 0x004000;
                        break;
                    case "15":
                        myTime |= 0x008000;
                        break;
                    case "16":
                        myTime |= 0x010000;
                        break;
                    case "17":
                        myTime |= 0x020000;
                        break;
                    case "18":
                        myTime |= 0x040000;
                        break;
                    case "19":
                        myTime |= 0x080000;
                        break;
                    case "20":
                        myTime |= 0x100000;
                        break;
                    case "21":
                        myTime |= 0x200000;
                        break;
                    case "22":
                        myTime |= 0x400000;
                        break;
                    case "23":
                        myTime |= 0x800000;
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[TimePicker::OnChecked] " + ex);
            }
        }

        /// <summary>
        /// Mirror of OnChecked: clears the Tag's hour bit and leaves the other bits untouched, so
        /// unchecking an unset hour is harmless.
        /// </summary>
        private void OnUnchecked(object theSender, RoutedEventArgs theE)
        {
            try
            {
                switch ((string)(theSender as CheckBox).Tag)
                {
                    case "0":
                        myTime &= ~0x000001;
                        break;
                    case "1":
                        myTime &= ~0x000002;
                        break;
                    case "2":
                        myTime &= ~0x000004;
                        break;
                    case "3":
                        myTime &= ~0x000008;
                        break;
                    case "4":
                        myTime &= ~0x00010;
                        break;
                    case "5":
                        myTime &= ~0x000020;
                        break;
                    case "6":
                        myTime &= ~0x000040;
                        break;
                    case "7":
                        myTime &= ~0x000080;
                        break;
                    case "8":
                        myTime &= ~0x000100;
                        break;
                    case "9":
                        myTime &= ~0x000200;
                        break;
                    case "10":
                        myTime &= ~0x000400;
                        break;
                    case "11":
                        myTime &= ~0x000800;
                        break;
                    case "12":
                        myTime &= ~0x001000;
                        break;
                    case "13":
                        myTime &= ~0x002000;
                        break;
                    case "14":
                        myTime &= ~0x004000;
                        break;
                    case "15":
                        myTime &= ~0x008000;
                        break;
                    case "16":
                        myTime &= ~0x010000;
                        break;
                    case "17":
                        myTime &= ~0x020000;
                        break;
                    case "18":
                        myTime &= ~0x040000;
                        break;
                    case "19":
                        myTime &= ~0x080000;
                        break;
                    case "20":
                        myTime &= ~0x100000;
                        break;
                    case "21":
                        myTime &= ~0x200000;
                        break;
                    case "22":
                        myTime &= ~0x400000;
                        break;
                    case "23":
                        myTime &= ~0x800000;
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[TimePicker::OnUnchecked] " + ex);
            }
        }

        /// <summary>
        /// Rotates a UTC mask to local hours. For example, at offset +2, UTC hour 23 (0x800000) is
        /// shifted left by 2, and the bit that passes bit 23 wraps around to bit 1, which is 01:00
        /// local.
        /// </summary>
        private uint GetLocalHour(int theHourMask)
        {
            int theShiftedMask = 0;
            // Only the whole-hour part of the offset is used, so +5:30 counts as 5, and the offset
            // is read anew for the current moment on each call.
            int anHours = TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ).Hours;
            if( anHours > 0 )
            {
                theShiftedMask = ShiftLeft( theHourMask, anHours );
            }
            else if( anHours < 0 )
            {
                theShiftedMask = ShiftRight( theHourMask, anHours * -1 );
            }
            else
            {
                theShiftedMask = theHourMask;
            }

            return (uint) theShiftedMask;
        }

        /// <summary>
        /// Inverse of GetLocalHour: rotates the local mask the other way, so local 01:00 at +2
        /// becomes UTC bit 23.
        /// </summary>
        public uint GetHourMaskUtc()
        {
            int theShiftedMask = 0;
            int anHours = TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ).Hours;
            if( anHours > 0 )
            {
                theShiftedMask = ShiftRight( myTime, anHours );
            }
            else if( anHours < 0 )
            {
                theShiftedMask = ShiftLeft( myTime, anHours * -1 );
            }
            else
            {
                theShiftedMask = myTime;
            }

            return (uint) theShiftedMask;
        }

        /// <summary>
        /// True when any bit is set, meaning at least one hour is picked.
        /// </summary>
        public bool IsSet
        {
            get { return myTime != 0; }
        }

        /// <summary>
        /// Rotates left within 24 bits: bits pushed past bit 23 come back in at bit 0. A shift of 0
        /// returns the value masked to 24 bits, because the right shift by 24 clears a 24-bit
        /// value.
        /// </summary>
        private int ShiftLeft(int theValue, int theShift)
        {
            return ( (theValue << theShift) | (theValue >> (24 - theShift )) ) & 0xffffff;
        }

        /// <summary>
        /// Rotates right within 24 bits: bits shifted out below bit 0 come back in from bit 23. It
        /// depends on the value fitting in 24 bits for the wrap to be right.
        /// </summary>
        private int ShiftRight(int theValue, int theShift)
        {
            return ( (theValue >> theShift) | (theValue << (24 - theShift )) ) & 0xffffff;
        }

        /// <summary>
        /// Passes all 24 bits through SetTime; at any whole-hour offset the rotation keeps every
        /// bit set, so every box ends up ticked.
        /// </summary>
        private void OnSetAll( object sender, RoutedEventArgs e )
        {
            SetTime( 0xffffff );
        }

        /// <summary>
        /// Empty mask: clears every box and makes IsSet false.
        /// </summary>
        private void OnClear( object sender, RoutedEventArgs e )
        {
            SetTime( 0 );
        }

    }
}
