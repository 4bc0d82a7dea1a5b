/*
 * Modal box that reports a failed installation: ShowDlg creates it, parents it to App.ActiveWindow
 * when one is set, and blocks the caller until the button handler closes it.
 */
using System.Windows;

namespace EvriVio.Setup
{
    /// <summary>
    /// 安装失败提示框
    /// </summary>
    public partial class SelfErrorBox : Window
    {
        public SelfErrorBox()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public static void ShowDlg()
        {
            SelfErrorBox window = new SelfErrorBox();
            if (App.ActiveWindow != null)
                window.Owner = App.ActiveWindow;
            window.ShowDialog();
        }
    }
}
