/*
 * Shows a modal message dialog with either one button or a yes/no pair, and reports the user's
 * choice through DialogResult. The static Show overloads build the window, make App.ActiveWindow
 * its owner when one is set, and fill in the text. They then block in ShowDialog until a click
 * handler sets DialogResult and closes the window. The button type passed to the constructor
 * decides which button grid is visible and what closing the window means.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Setup
{
    /// <summary>
    /// SelfMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class SelfMessageBox : Window
    {
        public enum MessageBoxType
        {
            Nomal = 0,
            YesAndNo = 1

        }
        /// <summary>
        /// Kept so Close_Click can tell whether closing the window counts as confirming (single
        /// button) or declining (yes/no).
        /// </summary>
        private MessageBoxType messageBoxType = MessageBoxType.Nomal;
        public SelfMessageBox(MessageBoxType defaultButtontype)
        {
            // InitializeComponent must run first, because it creates the grids, text block and
            // buttons used below.
            this.InitializeComponent();
            this.messageBoxType = defaultButtontype;
            switch (defaultButtontype)
            {
                case MessageBoxType.Nomal:
                    grid_onebutton.Visibility = Visibility.Visible;
                    // Hidden, unlike Collapsed, still reserves the grid's layout space.
                    grid_twobutton.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxType.YesAndNo:
                    grid_onebutton.Visibility = Visibility.Hidden;
                    grid_twobutton.Visibility = Visibility.Visible;
                    break;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // With the single button, closing counts as acknowledging the message and gives true;
            // with yes/no it counts as No and gives false.
            if (this.messageBoxType == MessageBoxType.Nomal)
                this.DialogResult = true;
            else
                this.DialogResult = false;
            this.Close();
        }
        private void button_yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        private void button_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        public static bool? Show(string message, MessageBoxType defaultButtontype = MessageBoxType.Nomal)
        {
            SelfMessageBox window = new SelfMessageBox(defaultButtontype);
            // Setting the owner keeps the dialog above the active window; when no window is
            // active, the dialog is shown without an owner.
            if (App.ActiveWindow != null)
                window.Owner = App.ActiveWindow;
            window.Message = message;
            // ShowDialog blocks until one of the click handlers sets DialogResult and closes the
            // window.
            return window.ShowDialog();
        }

        /// <summary>
        /// Works like the simpler overload, but also replaces the cancel and confirm captions after
        /// setting the message.
        /// </summary>
        public static bool? Show(string message, MessageBoxType defaultButtontype, string cancelText, string confirmText)
        {
            SelfMessageBox window = new SelfMessageBox(defaultButtontype);
            if (App.ActiveWindow != null)
                window.Owner = App.ActiveWindow;
            window.Message = message;
            window.CancelText = cancelText;
            window.ConfirmText = confirmText;
            return window.ShowDialog();
        }
        public string Message
        {
            get
            {
                return textBlock.Text;
            }
            set
            {
                textBlock.Text = value;
                // A null or empty message collapses the text block, so it takes no space in the
                // dialog.
                if (string.IsNullOrEmpty(value))
                {
                    textBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textBlock.Visibility = Visibility.Visible;
                }
            }
        }

        public string CancelText
        {
            get
            {
                return this.cancelButton.Content.ToString();
            }
            set
            {
                this.cancelButton.Content = value;
            }
        }
        public string ConfirmText
        {
            get
            {
                return this.confirmButton.Content.ToString();
            }
            set
            {
                this.confirmButton.Content = value;
            }
        }
    }
}
