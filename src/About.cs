/*
 * Builds a fixed-size modal dialog showing the program title, the executing assembly's version and
 * an OK button.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FirmwareApp
{
    /// <summary>
    /// О программе.
    /// </summary>
    public class About : Form
    {
        public About()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            var name = new Label
                           {
                               AutoSize = true,
                               Location = new Point(12, 12),
                               Text = "Загрузчик прошивки"
                           };
            var version = new Label
                              {
                                  AutoSize = true,
                                  Location = new Point(12, 36),
                                  Text = "Версия " + Assembly.GetExecutingAssembly().GetName().Version
                              };
            var ok = new Button
                         {
                             DialogResult = DialogResult.OK,
                             Location = new Point(197, 64),
                             Size = new Size(75, 23),
                             Text = "OK"
                         };
            this.AcceptButton = ok;
            this.ClientSize = new Size(284, 99);
            this.Controls.Add(name);
            this.Controls.Add(version);
            this.Controls.Add(ok);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "О программе";
        }
    }
}
