/*
 * Collects a five-character one-time code in five separate boxes. The key and paste handlers put a
 * single upper-cased letter or digit into a box and move focus by the number at the end of each
 * box's name. Submitting, by button or Enter, joins the boxes and sends the code to
 * OtacChallenges. On success the code and challenge response go onto the enclosing
 * LoginStackWindow's view model and the window switches to ConfirmEmail. Failures either show a
 * message or switch to InvalidCode.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Utils;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for CodeLoginControl.xaml
    /// </summary>
    public partial class CodeLoginControl : UserControl
    {
        public LoginStackWindow.Vm ViewModel { get { return DataContext as LoginStackWindow.Vm; } set { DataContext = value; } }
        public CodeLoginControl()
        {
            InitializeComponent();
            // Paste is intercepted on the first box only, where PasteText spreads the clipboard
            // text across all five boxes.
            DataObject.AddPastingHandler(txtLetter1, OnPaste);
            this.Loaded += CodeLoginControl_Loaded;
            // Handled at control level so Enter is seen whichever letter box has focus, before the
            // box itself receives the key.
            this.PreviewKeyDown += CodeLoginControl_PreviewKeyDown;
        }

        private void CodeLoginControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A disabled login button means a request is already running, so Enter is ignored then
            // rather than starting a second one.
            bool disable = !btnLogin.IsEnabled;
            if (e.Key == Key.Return)
            {
                if (!disable
                     && !string.IsNullOrEmpty(txtLetter1.Text)
                     && !string.IsNullOrEmpty(txtLetter2.Text)
                     && !string.IsNullOrEmpty(txtLetter3.Text)
                     && !string.IsNullOrEmpty(txtLetter4.Text)
                     && !string.IsNullOrEmpty(txtLetter5.Text))
                {
                    // Calls the click handler directly, so Enter goes through the same validation
                    // and request path as the button.
                    btnLogin_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Used when the control loads and after a successful challenge, so a returning user starts
        /// with blank boxes.
        /// </summary>
        public void ClearCode()
        {
            txtLetter1.Text = string.Empty;
            txtLetter2.Text = string.Empty;
            txtLetter3.Text = string.Empty;
            txtLetter4.Text = string.Empty;
            txtLetter5.Text = string.Empty;
        }

        /// <summary>
        /// Runs each time the control is loaded into the visual tree, so every visit to this screen
        /// starts empty, without error text and with focus in the first box.
        /// </summary>
        private void CodeLoginControl_Loaded(object sender, RoutedEventArgs e)
        {
            ClearCode();
            txtError.Text = "";
            txtLetter1.Focus();
        }

        private void TxtLetter_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt != null)
            {
                var name = txt.Name;
                var newText = e.Text;
            }
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Invoke(() => btnLogin.IsEnabled = false);

                // Code joins the five boxes. For example, boxes A, B, empty, 1, 2 give AB12, which
                // fails the length check below, so no request is sent and the button is simply
                // re-enabled.
                var codeText = Code;
                var window = TreeHelper.TryFindParent<LoginStackWindow>(this);
                txtError.Text = "";

                if (!string.IsNullOrEmpty(codeText) && codeText.Length == 5)
                {
                    var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                    var response = await api.OtacChallenges(codeText);
                    if (response.Ok)
                    {
                        // Kept on the parent window's view model for the ConfirmEmail step that
                        // follows.
                        window.ViewModel.Code = Code;
                        window.ViewModel.ChallengesResponse = response.Data;
                        ClearCode();
                        window.ChangeState(LoginStackWindow.LoginState.ConfirmEmail);
                    }
                    else
                    {
                        // An invalid code only shows a message and stays on this screen. An
                        // already used code is stored and moves the window to the InvalidCode
                        // screen.
                        if (response.ApiResponseCode == "api.otac_invalid_code")
                        {
                            MessageBox.Show(window, "The authentication code entered is not valid.", "Invalid Code.", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else if (response.ApiResponseCode == "api.otac_code_already_used")
                        {
                            window.ViewModel.Code = Code;
                            window.ChangeState(LoginStackWindow.LoginState.InvalidCode);
                        }
                        else
                        {
                            MessageBox.Show(window, $"Something went wrong. {response.Message}", "Unknown error.", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            finally
            {
                this.Invoke(() => btnLogin.IsEnabled = true);
            }
        }

        private void lblUsernameLogin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var window = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
            if (window != null)
            {
                window.ChangeState(LoginStackWindow.LoginState.ManualLogin);
            }
        }

        /// <summary>
        /// When the clipboard offers Unicode text (autoConvert also accepts formats convertible to
        /// it), PasteText distributes it. The event is marked handled either way.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                PasteText(text);
            }

            e.Handled = true;
        }

        private string Code
        {
            get
            {
                return txtLetter1.Text + txtLetter2.Text + txtLetter3.Text + txtLetter4.Text + txtLetter5.Text;
            }
        }

        /// <summary>
        /// Writes character i into box i+1 for the first five characters and ignores the rest,
        /// focusing each box it writes. Letters and digits are upper-cased, anything else blanks
        /// that box, and boxes past the end of a shorter text keep their old content. Example:
        /// ab-12x gives A, B, empty, 1, 2; x is dropped and focus ends on box 5.
        /// </summary>
        private void PasteText(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (i < 5)
                {

                    char c = text[i];
                    string name = string.Format("txtLetter{0}", i + 1);
                    var t = GetLetterTextBoxByName(name);
                    if (t != null)
                    {
                        if (char.IsLetterOrDigit(c))
                        {
                            t.Text = c.ToString().ToUpper();
                        }
                        else
                        {
                            t.Text = string.Empty;
                        }
                        t.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Unknown names return null. This includes txtLetter0 and txtLetter6, which the focus
        /// helpers produce when stepping past either end, so null marks the edge of the row.
        /// </summary>
        private TextBox GetLetterTextBoxByName(string name)
        {
            switch (name)
            {
                case "txtLetter1": return this.txtLetter1;
                case "txtLetter2": return this.txtLetter2;
                case "txtLetter3": return this.txtLetter3;
                case "txtLetter4": return this.txtLetter4;
                case "txtLetter5": return this.txtLetter5;
            }
            return null;
        }

        /// <summary>
        /// Takes the digits after the nine-character txtLetter prefix and focuses the previous box,
        /// with the caret after its text. For txtLetter3 the target is txtLetter2. For txtLetter1
        /// the target is txtLetter0, which does not exist, so focus stays put.
        /// </summary>
        private void LettersFocusBack(TextBox txt)
        {
            string name = txt.Name;
            if (!string.IsNullOrEmpty(name))
            {
                if (name.Length > 9)
                {
                    string number = name.Substring(9);
                    int n = 1;
                    if (int.TryParse(number, out n))
                    {
                        n = n - 1;
                        string letterBoxName = string.Format("txtLetter{0}", n);
                        var t = GetLetterTextBoxByName(letterBoxName);
                        if (t != null)
                        {
                            t.Focus();
                            t.Select(t.Text.Length, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same name arithmetic one step forward. From txtLetter5 the target txtLetter6
        /// does not exist, so the caret moves to the end of the current box instead.
        /// </summary>
        private void LettersFocusForward(TextBox txt)
        {
            string name = txt.Name;
            if (!string.IsNullOrEmpty(name))
            {
                if (name.Length > 9)
                {
                    string number = name.Substring(9);
                    int n = 1;
                    if (int.TryParse(number, out n))
                    {
                        n = n + 1;
                        string letterBoxName = string.Format("txtLetter{0}", n);
                        var t = GetLetterTextBoxByName(letterBoxName);
                        if (t != null)
                        {
                            t.Focus();
                        }
                        else
                        {
                            if (txt != null)
                                txt.Select(txt.Text.Length, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys are handled here instead of letting the TextBox insert text, so a box fed through
        /// this handler holds at most one character.
        /// </summary>
        private void LetterBox_keyDown(object sender, KeyEventArgs e)
        {
            var txt = sender as TextBox;

            // Ctrl+V with either Control key is left unhandled so that the normal paste command
            // still runs.
            if (e.Key == Key.V && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                return;
            }

            if (e.Key == Key.V && Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            if (txt != null)
            {
                if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    LettersFocusBack(txt);
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    LettersFocusForward(txt);
                }
                else if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    // Backspace, Delete and Space all clear the current box and step back one, so
                    // repeated presses erase the code from right to left.
                    txt.Text = string.Empty;
                    e.Handled = true;
                    LettersFocusBack(txt);
                }
                else if (e.Key == Key.Space)
                {
                    txt.Text = string.Empty;
                    e.Handled = true;
                    LettersFocusBack(txt);
                }
                else
                {
                    // Only letters and digits are stored, upper-cased, and only they move focus
                    // forward.
                    char character = KeyboardUtil.GetCharFromKey(e.Key);
                    if (char.IsLetterOrDigit(character))
                    {
                        txt.Text = character.ToString().ToUpper();
                        LettersFocusForward(txt);
                    }
                    // Marked handled for every other key too, so punctuation and similar input
                    // never reaches the box.
                    e.Handled = true;
                }
            }
        }
    }
}
