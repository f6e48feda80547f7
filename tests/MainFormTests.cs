/*
 * Drives MainForm through the Ui helper: each test opens a Ui first, so the form starts in a fresh
 * empty folder that is also the current directory, and reads private controls by field name. One
 * test checks the lists a new form builds, one switches devices and checks how addresses, speed,
 * protocols, visible controls and file filter follow, and one closes and reopens forms in the same
 * folder to check that Firmware.xml carries the choices over. The Ui using is outermost so its
 * watcher thread outlives every form.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FirmwareApp.Tests
{
    /// <summary>
    /// The main window's lists, the device choice and the saved settings.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// The lookup is by private field name, so a misspelled name fails with a null reference
        /// instead of returning null.
        /// </summary>
        private static ComboBox Combo(MainForm form, string name)
        {
            return Ui.Get<ComboBox>(form, name);
        }

        /// <summary>
        /// Items are compared by their display text, so the asserts work whatever object type the
        /// combo holds.
        /// </summary>
        private static string[] Texts(ComboBox combo)
        {
            return combo.Items.Cast<object>().Select(it => it.ToString()).ToArray();
        }

        [Fact]
        public void StartFillsTheLists()
        {
            // A new Ui gives an empty folder, so no settings file from another test can change the
            // defaults checked here.
            using (new Ui())
            using (var form = new MainForm())
            {
                // The expected title is built from the assembly's own version, so the test does
                // not need changing when the version is raised.
                Assert.EndsWith(" Версия " + typeof(MainForm).Assembly.GetName().Version, form.Text);
                var devices = Texts(Combo(form, "device"));
                Assert.Equal("USB контроллер", devices[0]);
                Assert.Equal("USB контроллер", Combo(form, "device").SelectedItem.ToString());
                // The device list has 23 entries, and the "None" value must not be among them.
                Assert.Equal(23, devices.Length);
                Assert.DoesNotContain("None", devices);
                Assert.Equal("115200", Combo(form, "speed").SelectedItem.ToString());
                // With the default device, the first address list runs 0 to 15.
                Assert.Equal(Enumerable.Range(0, 16).Select(it => it.ToString()), Texts(Combo(form, "adress1")));
            }
        }

        [Fact]
        public void ChoosingADeviceSetsItsAddressesSpeedProtocolsAndMask()
        {
            using (new Ui())
            using (var form = new MainForm())
            {
                // Showing the form matters for the Visible asserts below, because a child control
                // reports Visible as false while its form is hidden.
                form.Show();
                Ui.Choose(form, "device", "Контроллер ALLATRO-ТРК Slave");
                // Range(1, 15) yields 1 through 15, so this device drops address 0 and has a
                // second address list of 1 to 4.
                Assert.Equal(Enumerable.Range(1, 15).Select(it => it.ToString()), Texts(Combo(form, "adress1")));
                Assert.Equal(new[] { "1", "2", "3", "4" }, Texts(Combo(form, "adress2")));
                Assert.True(Ui.Get<Label>(form, "label11").Visible);

                Ui.Choose(form, "device", "Контроллер ТРК Lanfeng");
                // Range(0, 32) yields 0 through 31, and the speed drops to 4800 for this device.
                Assert.Equal(Enumerable.Range(0, 32).Select(it => it.ToString()), Texts(Combo(form, "adress1")));
                Assert.Equal("4800", Combo(form, "speed").SelectedItem.ToString());

                Ui.Choose(form, "device", "Контроллер ТРК Технопроект");
                Assert.Equal(new[] { "CBootLoader", "CBootLoader172" }, Texts(Combo(form, "protocolCombo")));
                Assert.True(Ui.Get<Panel>(form, "panel1").Visible);

                Ui.Choose(form, "device", "Контроллер ТРК АСУ Весы");
                Assert.Equal(new[] { "CBootLoader", "CBootLoaderScales" }, Texts(Combo(form, "protocolCombo")));

                Ui.Choose(form, "device", "POS ALLATRO S380");
                Assert.Equal("Файлы прошивки (*.s380)|*.s380", Ui.Get<OpenFileDialog>(form, "openFileDialog").Filter);

                // Going back to the first device checks that nothing set by the earlier choices is
                // left behind: addresses, label, panel and the hex filter all return.
                Ui.Choose(form, "device", "USB контроллер");
                Assert.Equal(Enumerable.Range(0, 16).Select(it => it.ToString()), Texts(Combo(form, "adress1")));
                Assert.False(Ui.Get<Label>(form, "label11").Visible);
                Assert.False(Ui.Get<Panel>(form, "panel1").Visible);
                Assert.Contains("*.hex", Ui.Get<OpenFileDialog>(form, "openFileDialog").Filter);
            }
        }

        [Fact]
        public void ClosingSavesTheChoicesAndTheNextStartRestoresThem()
        {
            using (var ui = new Ui())
            {
                // Selected indexes, not texts, are set here; after the reload they read as texts:
                // index 4 in the 1 to 15 list is "5", index 2 in the 1 to 4 list is "3", and speed
                // index 3 is "9600".
                using (var form = new MainForm())
                {
                    form.Show();
                    Ui.Choose(form, "device", "Контроллер ALLATRO-ТРК Slave");
                    Combo(form, "speed").SelectedIndex = 3;
                    Combo(form, "adress1").SelectedIndex = 4;
                    Combo(form, "adress2").SelectedIndex = 2;
                    form.Close();
                }

                // The settings file is written by name into the current directory, which the Ui
                // constructor set to its folder.
                Assert.True(File.Exists(Path.Combine(ui.Folder, "Firmware.xml")));
                // This form is never shown, so the restored values below are already in place once
                // the constructor returns.
                using (var form = new MainForm())
                {
                    Assert.Equal("Контроллер ALLATRO-ТРК Slave", Combo(form, "device").SelectedItem.ToString());
                    Assert.Equal("9600", Combo(form, "speed").SelectedItem.ToString());
                    Assert.Equal("5", Combo(form, "adress1").SelectedItem.ToString());
                    Assert.Equal("3", Combo(form, "adress2").SelectedItem.ToString());
                }

                using (var form = new MainForm())
                {
                    form.Show();
                    Ui.Choose(form, "device", "Контроллер ТРК АСУ Весы");
                    // Index 1 in this device's protocol list is CBootLoaderScales.
                    Combo(form, "protocolCombo").SelectedIndex = 1;
                    form.Close();
                }

                using (var form = new MainForm())
                {
                    Assert.Equal("CBootLoaderScales", Combo(form, "protocolCombo").SelectedItem.ToString());
                }
            }
        }
    }
}
