/*
 * Settings window for the DCS-BIOS connection. It shows the receive and send addresses and ports
 * and the definitions folder from Definitions.Instance, and writes them back only on a successful
 * Save. Cancel closes without copying anything, and clicking the folder box opens a folder picker.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace AaoDcsBridge.Settings
{
    /// <summary>
    /// Interaction logic for profile.xaml
    /// </summary>
    public partial class Profile : Window
    {
        public Profile()
        {
            InitializeComponent();
            // Appending an empty string turns each value, including a null address or path, into
            // text for its box.
            tbReceiveAddress.Text = Definitions.Instance.DcsReceiveIp + "";
            tbReceivePort.Text = Definitions.Instance.DcsReceivePort + "";
            tbSendAddress.Text = Definitions.Instance.DcsSendIp + "";
            tbSendPort.Text = Definitions.Instance.DcsSendPort + "";
            tbDocPath.Text = Definitions.Instance.DcsDocPath + "";
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both ports are parsed before any field is copied, so a port that fails int.Parse changes
        /// nothing; the user is told and the window stays open.
        /// </summary>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int receivePort = int.Parse(tbReceivePort.Text);
                int sendPort = int.Parse(tbSendPort.Text);
                // Addresses and the folder path are copied as typed, without checking.
                Definitions.Instance.DcsReceiveIp = tbReceiveAddress.Text;
                Definitions.Instance.DcsReceivePort = receivePort;
                Definitions.Instance.DcsSendIp = tbSendAddress.Text;
                Definitions.Instance.DcsSendPort = sendPort;
                Definitions.Instance.DcsDocPath = tbDocPath.Text;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title);
            }
        }

        /// <summary>
        /// Rejects a typed chunk unless int.Parse accepts it, so digits pass while letters, spaces
        /// and a lone minus sign are blocked by marking the input handled.
        /// </summary>
        private void tbWebPort_TextChanged(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int.Parse(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        private void tbDocPath_MouseUp(object sender, MouseButtonEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.Description = "Select the folder with the DCS-BIOS jsonp definition files (Saved Games\\DCS\\Scripts\\DCS-BIOS\\doc\\json)";
                // The picker opens in the Saved Games folder under the user profile; cancelling
                // keeps the current path.
                fbd.SelectedPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games");

                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tbDocPath.Text = fbd.SelectedPath;
                }
            }
        }
    }
}
