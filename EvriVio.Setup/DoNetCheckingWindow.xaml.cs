/*
 * A plain modal notice whose only button closes it; MainWindow shows it with ShowDialog, then
 * opens a download page and exits.
 */
using System.Windows;

namespace EvriVio.Setup
{
    /// <summary>
    /// 缺少 .NET Framework 4.5 及以上版本时的提示窗口
    /// </summary>
    public partial class DoNetCheckingWindow : Window
    {
        public DoNetCheckingWindow()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
