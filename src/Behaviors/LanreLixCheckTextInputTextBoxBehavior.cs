/*
 * Limits a text box to letters, digits and dashes, and formats typed input into dash-separated
 * groups of five characters. On attach, it hooks paste and keystroke previews on the text box.
 * Typed and pasted text go through the same character test, and a keystroke at a group boundary
 * inserts the dash itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace TalveTor.Behaviors
{
    public class LanreLixCheckTextInputTextBoxBehavior : Behavior<UIElement>
    { 
        /// <summary>
        /// Set only when the element the behavior is attached to is a TextBox; otherwise it stays
        /// null and nothing is hooked.
        /// </summary>
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();
            _textBox = AssociatedObject as TextBox;
            if (_textBox != null)
            {
                DataObject.AddPastingHandler(_textBox, OnPasteLicense);
                _textBox.PreviewTextInput += OnTextPreviewTextInput;
                _textBox.Focus();
            }
        }

        protected override void OnDetaching()
        {
            if (_textBox != null)
            {
                _textBox.PreviewTextInput -= OnTextPreviewTextInput;
            }
            base.OnDetaching();
        }

        #region Events
        void OnTextPreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Rejects the keystroke when any of its characters is not a letter, digit or dash.
            e.Handled = !TextBoxTextAllowed(e.Text);
            int textBoxLength = _textBox.Text.Length; 
            // At lengths 5, 11, 17 and 23, which fall after each five-character group and its
            // dash, a non-dash character gets a dash put in front of it. For example, with "ABCDE"
            // typing "f" gives "ABCDE-F". The text is written directly, so the event is marked
            // handled to keep the character from being inserted a second time.
            if (textBoxLength >= 5 && e.Text != "-")
            {
                switch (textBoxLength)
                {
                    case 5:
                        // falls through
                    case 11:
                        // falls through
                    case 17:
                        // falls through
                    case 23:
                        _textBox.Text = _textBox.Text + "-" + e.Text.ToUpper();
                        _textBox.CaretIndex = _textBox.Text.Length + 1;
                        e.Handled = true;
                        break;
                }
            }
        }

        private void OnPasteLicense(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));

                // Cancels the whole paste when any character fails the test, so nothing is partly
                // inserted.
                if (!TextBoxTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        #endregion
        
        #region Helper
        /// <summary>
        /// Is the given text allowed within the textbox
        /// </summary>
        bool TextBoxTextAllowed(String text)
        {
            // Array.TrueForAll returns true for an empty array, so an empty string passes.
            return Array.TrueForAll<char>(text.ToCharArray(),
                delegate(char c) { return c == '-' || Char.IsLetterOrDigit(c); });
        }
        #endregion
    }
}
