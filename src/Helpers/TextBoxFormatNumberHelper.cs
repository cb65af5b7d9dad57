/*
 * Attaches live number formatting to a WPF TextBox. The constructor wires the focus, input and
 * text-changed handlers, and each edit goes through the same steps: strip the group separator,
 * reparse the text as a decimal, and write it back with separators inserted. A second decimal
 * point undoes the edit that added it. The getters strip separators and parse, falling back to
 * zero, while the setters write plain text that the TextChanged handler then reformats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TozinProject.Helpers
{
    public class TextBoxFormatNumberHelper
    {
        private TextBox myTextBoxControl;
        private string myGroupSeparator;
        private int myGroupSize;
        private int myDecimalPlaces;


        public TextBoxFormatNumberHelper(TextBox TextBoxControl, string GroupSeparator = ",", int GroupSize = 3, int DecimalPlaces = 0)
        {
            myTextBoxControl = TextBoxControl;
            myGroupSeparator = GroupSeparator;
            myDecimalPlaces = DecimalPlaces;
            myGroupSize = GroupSize;
            myTextBoxControl.TextChanged += TextBox_TextChanged;
            myTextBoxControl.PreviewTextInput += TextBox_PreviewTextInput;
            myTextBoxControl.GotFocus += MyTextBoxControl_GotFocus;
            // Forcing left-to-right keeps digits and separators in reading order even inside a
            // right-to-left layout.
            myTextBoxControl.FlowDirection = FlowDirection.LeftToRight;

        }

        private void MyTextBoxControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets the next typed value replace the old one.
            myTextBoxControl.SelectAll();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the composed input is tested, and setting Handled
            // cancels the input.
            if (!Char.IsDigit(e.Text, 0) && e.Text != ".")
            {
                e.Handled = true;
            }
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // More than one point means the latest edit made the text unparseable.
            int decimalCount = myTextBoxControl.Text.Count(c => c == '.');

            if (myTextBoxControl.Text != "")
            {
                if (decimalCount < 2)
                {
                    // For example, "1,234" becomes "1234". An empty separator is skipped because
                    // Replace throws on an empty search string.
                    string tempValue = myGroupSeparator==string.Empty ? myTextBoxControl.Text : myTextBoxControl.Text.Replace(myGroupSeparator, ""); // * When Clear Comma

                    // A trailing point cannot survive parsing, so the part before it is formatted
                    // and the point is appended again, e.g. "1234." becomes "1,234.". If that part
                    // does not parse, as with a lone ".", the text is left as typed.
                    if (tempValue[tempValue.Length - 1] == '.')  //Just add decimal point
                    {
                        if (decimal.TryParse(tempValue.Substring(0, tempValue.Length - 1), out decimal parsedValue))  //TempValue Except Last Character Is Number
                        {
                            myTextBoxControl.Text = FormatNumber(parsedValue) + ".";
                        }
                        return;
                    }
                    else   //Just Add Number Replace Formated Number
                    {
                        if (decimal.TryParse(tempValue, out decimal decimalValue))
                        { myTextBoxControl.Text = FormatNumber(decimalValue); }
                        // Assigning Text moves the caret, so it is put back at the end where
                        // typing continues.
                        myTextBoxControl.SelectionStart = myTextBoxControl.Text.Length;
                        return;
                    }
                }
                else
                {
                    string value = myTextBoxControl.Text;
                    // A second point makes the text invalid, so the text just added is removed
                    // again, wherever in the box it was typed.
                    TextChange change = e.Changes.First();
                    myTextBoxControl.Text = value.Remove(change.Offset, change.AddedLength);
                }
            }
        }
        /// <summary>
        /// Decimals shown are min(DecimalPlaces, digits actually present), so the N format never
        /// pads. For example, 12.5 with DecimalPlaces 2 gives "12.5". A decimal parsed from "1.50"
        /// keeps its scale, so that zero counts.
        /// </summary>
        private string FormatNumber(decimal number)
        {
            int decimalPartLength = Count_DecimalPart(number);
            int TextboxFormatDecimalPart = Math.Min(myDecimalPlaces, decimalPartLength);
            // Whole numbers set from code show no decimals, even when DecimalPlaces is above zero;
            // while the user types in the box, a zero typed after the point is kept.
            if (number % 1 == 0 && !myTextBoxControl.IsKeyboardFocused)
            {
                TextboxFormatDecimalPart = 0;
            }
            NumberFormatInfo nf = new NumberFormatInfo()
            {
                NumberGroupSeparator = myGroupSeparator,
                NumberDecimalDigits = TextboxFormatDecimalPart,
                NumberGroupSizes = new int[] { myGroupSize }  //This Code Set The Group Size To A Number You Wish.
            };

            return number.ToString("N", nf);  //Add Comma
        }
        public decimal getDecimalValue()
        {
            string value = myTextBoxControl.Text;
            if (myGroupSeparator != string.Empty) //For Clear Separator
                value = myTextBoxControl.Text.Replace(myGroupSeparator, "");
            if (decimal.TryParse(value, out decimal result))
                return result;
            else
                return 0;
        }
        /// <summary>
        /// Text with a fractional part fails int.TryParse and yields 0.
        /// </summary>
        public int getIntValue()
        {
            string value = myTextBoxControl.Text;
            if (myGroupSeparator != string.Empty) //For Clear Separator
                value = myTextBoxControl.Text.Replace(myGroupSeparator, "");
            if (int.TryParse(value, out int result))
                return result;
            else
                return 0;
        }
        public void setValue(decimal value)
        {
            // No separators are added here; the TextChanged handler formats the new text.
            myTextBoxControl.Text = value.ToString();
        }
        public void setValue(double value)
        {
            int decimalPartLength = Count_DecimalPart(Convert.ToDecimal(value));
            int TextboxFormatDecimalPart = Math.Min(myDecimalPlaces, decimalPartLength);
            // The value is cut down to two decimals before formatting. For example, 3.14159 with
            // DecimalPlaces 3 gives F3 of 3.14, which is "3.140".
            decimal result = (Math.Floor((decimal)(value) * 100) / 100);
            myTextBoxControl.Text = result.ToString("F" + TextboxFormatDecimalPart);
        }

        public void setValue(int value)
        {
            myTextBoxControl.Text = value.ToString();
        }
        private int Count_DecimalPart(decimal number)
        {
            // The G format keeps trailing zeros of a decimal, so 1.50m counts 2 digits and a whole
            // number counts 0.
            string value = number.ToString("G");
            int length = 0;
            if (value.Contains("."))
            {
                length = value.Split('.')[1].Length;
            }
            return length;
        }
    }
}
