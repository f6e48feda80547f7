/*
 * Drives MainForm the way a user would, against a Ui.StandIn opened on a fixed port with option
 * strings, whose Lines are checked afterwards. Switch opens the form with a firmware file, picks
 * port, device, addresses and protocol by their shown text, and presses the switch button. Program
 * then presses the program button and waits for the loading thread to end. Assertions read
 * ui.Messages, form controls and private fields by name, and the image written to device.bin.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FirmwareApp.Tests
{
    /// <summary>
    /// Switching a device into programming mode and programming it, against the stand-in device.
    /// </summary>
    public class DeviceTests
    {
        private const string Port = "/dev/ttyUSB90";

        /// <summary>
        /// Starts the program with the firmware file, chooses the port and the device's settings,
        /// and presses the switch button.
        /// </summary>
        private static MainForm Switch(string file, string device, string address1, string address2 = null, string protocol = null)
        {
            // The file is passed in as the form's argument array, as when the program is started
            // with it.
            var form = new MainForm(new[] { file });
            form.Show();
            Ui.Get<Button>(form, "button3").PerformClick();
            Ui.Choose(form, "ports", Port);
            Ui.Choose(form, "device", device);
            Ui.Choose(form, "adress1", address1);
            // The second address and protocol selectors are only touched when a test names a value
            // for them.
            if (address2 != null)
            {
                Ui.Choose(form, "adress2", address2);
            }

            if (protocol != null)
            {
                Ui.Choose(form, "protocolCombo", protocol);
            }

            Ui.Get<Button>(form, "button4").PerformClick();
            return form;
        }

        /// <summary>
        /// Presses the program button and waits for the load to end.
        /// </summary>
        private static void Program(MainForm form)
        {
            Ui.Get<Button>(form, "button2").PerformClick();
            // The condition is true only after _thread has been set and that thread has finished.
            // The null check keeps it false before the click has started a thread.
            Ui.Pump(() => Ui.Get<Thread>(form, "_thread") != null && !Ui.Get<Thread>(form, "_thread").IsAlive);
            // Handles window messages still queued from the thread's end, so labels and buttons
            // hold their final state before the assertions.
            Application.DoEvents();
        }

        private static string Bin(Ui ui, byte[] image)
        {
            // Every test writes its binary under the same name inside its own folder.
            var path = Path.Combine(ui.Folder, "firmware.bin");
            File.WriteAllBytes(path, image);
            return path;
        }

        [Fact]
        public void SwitchingReadsThePageSizeFromTheBootLoader()
        {
            using (var ui = new Ui())
            using (var device = new Ui.StandIn(Port, "--address 3 --size-code 7"))
            using (var form = Switch(Bin(ui, OpenFileTests.Image(1000, 0x11)), "USB концентратор Master", "3"))
            {
                Assert.Equal(new[] { "Устройство готово к программированию" }, ui.Messages);
                // The second logged line is the switch command carrying address 3 from the address
                // selector.
                Assert.Equal("normal switch 0x03", device.Lines[1]);
                Assert.Equal("128", Ui.Get<Label>(form, "pagesSize").Text);
                // 1000 bytes at 128 per page is 7.8, rounded up to 8 pages.
                Assert.Equal("8", Ui.Get<Label>(form, "pagesCount").Text);
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerIsReportedAndTheButtonsComeBack()
        {
            using (var ui = new Ui())
            using (var device = new Ui.StandIn(Port, "--address 5"))
            using (var form = Switch(Bin(ui, OpenFileTests.Image(64, 0x31)), "Контроллер ALLATRO-ТРК Slave", "2", "3"))
            {
                // The device side is started with --address 5, unlike the chosen addresses, and
                // the form reports that the device does not answer.
                Assert.Equal(new[] { "Устройство не отвечает!" }, ui.Messages);
                Assert.Equal("normal switch 0x32", device.Lines[1]);
                // After the failed switch, both the switch and program buttons are enabled again.
                Assert.True(Ui.Get<Button>(form, "button4").Enabled);
                Assert.True(Ui.Get<Button>(form, "button2").Enabled);
            }
        }

        [Theory]
        [InlineData("USB концентратор Master", null, "raw", 0x11, false)]
        [InlineData("Контроллер ТРК Технопроект", "CBootLoader172", "172", 0x28, true)]
        [InlineData("Контроллер ТРК АСУ Весы", "CBootLoaderScales", "scales", 0x29, true)]
        public void ProgrammingWritesTheFirmwarePageByPage(string name, string protocol, string frames, byte type, bool hex)
        {
            using (var ui = new Ui())
            using (var device = new Ui.StandIn(Port, "--size-code 7 --out device.bin --protocol " + frames + " --type " + type))
            {
                var image = OpenFileTests.Image(1000, type);
                // Only the first case goes through a .bin file; the other two write the same image
                // as Intel HEX.
                var file = hex ? OpenFileTests.WriteHex(ui.Folder, image) : Bin(ui, image);
                using (var form = Switch(file, name, "0", null, protocol))
                // Another program reading the file and sharing it for reading only, as with a
                // read-only file, still lets it be loaded.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Program(form);
                    Assert.Equal(new[] { "Устройство готово к программированию", "Прошивка успешно загружена." }, ui.Messages);
                    Assert.Equal("Загружено страниц: 8 из 8", Ui.Get<Label>(form, "label9").Text);
                    // 1000 bytes plus 24 bytes of 0xFF make 1024, eight full 128-byte pages, so
                    // the last page is padded.
                    Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 24)), File.ReadAllBytes(Path.Combine(ui.Folder, "device.bin")));
                }
            }
        }

        [Theory]
        [InlineData("--type 0x12", "USB концентратор Master", null, 0x11, "Неверный тип программируемого устройства. - 12 - 11")]
        [InlineData("--type 0x28 --refuse-type --protocol 172", "Контроллер ТРК Технопроект", "CBootLoader172", 0x28, "Неверный ответ на команду [0x06].")]
        public void ADeviceOfAnotherOrUnconfirmedTypeIsNotProgrammed(string options, string name, string protocol, byte type, string message)
        {
            using (var ui = new Ui())
            using (var device = new Ui.StandIn(Port, options + " --out device.bin"))
            using (var form = Switch(Bin(ui, OpenFileTests.Image(300, type)), name, "0", null, protocol))
            {
                Program(form);
                // For a type mismatch the message shows the device's type and then the file's
                // type, 12 and 11.
                Assert.Equal(message, ui.Messages.Last());
                // A rejected or unconfirmed type must stop the load before any page is sent, so
                // nothing reaches the output file.
                Assert.DoesNotContain(device.Lines, l => l.Contains("page"));
                Assert.False(File.Exists(Path.Combine(ui.Folder, "device.bin")));
            }
        }

        [Fact]
        public void APortLostWhileProgrammingIsReportedAndTheButtonsComeBack()
        {
            using (var ui = new Ui())
            using (var device = new Ui.StandIn(Port, "--type 0x28 --protocol 172 --hang-up-after type"))
            using (var form = Switch(Bin(ui, OpenFileTests.Image(300, 0x28)), "Контроллер ТРК Технопроект", "0", null, "CBootLoader172"))
            {
                Program(form);
                // The device side hangs up after the type step. The form still ends with two
                // messages, the program button back and the port closed.
                Assert.Contains("bootloader hang up", device.Lines);
                Assert.Equal(2, ui.Messages.Length);
                Assert.True(Ui.Get<Button>(form, "button2").Enabled);
                Assert.False(Ui.Get<System.IO.Ports.SerialPort>(form, "_port").IsOpen);
            }
        }

        [Fact]
        public void ARefusedPageStopsTheLoadBeforeTheChecksum()
        {
            using (var ui = new Ui())
            using (var device = new Ui.StandIn(Port, "--refuse-page 2 --out device.bin"))
            using (var form = Switch(Bin(ui, OpenFileTests.Image(1000, 0x11)), "USB концентратор Master", "0"))
            {
                Program(form);
                Assert.Equal("Ошибка загрузки прошивки.", ui.Messages.Last());
                Assert.Contains("bootloader data refused for page 2", device.Lines);
                // Stopping at page 2 means the checksum step never runs.
                Assert.DoesNotContain(device.Lines, l => l.Contains("crc"));
                Assert.False(File.Exists(Path.Combine(ui.Folder, "device.bin")));
                Assert.True(Ui.Get<Button>(form, "button2").Enabled);
                Assert.False(Ui.Get<System.IO.Ports.SerialPort>(form, "_port").IsOpen);
            }
        }
    }
}
