/*
 * Tests opening firmware files, both through HexToBin alone and through MainForm's open button.
 * Record builds each Intel HEX line with a correct checksum and WriteHex turns a byte image into a
 * file, so broken lines are made by editing a good one. Image fills bytes with a known pattern and
 * puts a type code at index 4; the form tests expect that code to pick the device. Because
 * PerformClick on the open button opens a modal dialog, each form test sets ui.OpenFile before
 * clicking, so the Ui watcher can fill in the name and accept, and reads any message boxes from
 * ui.Messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FirmwareApp.Tests
{
    /// <summary>
    /// Opening a firmware file: the hex conversion, the dump and the device read from the file.
    /// </summary>
    public class OpenFileTests
    {
        /// <summary>
        /// One Intel HEX record with its checksum.
        /// </summary>
        internal static string Record(int type, int address, params byte[] data)
        {
            // Fields in record order: byte count, address high and low byte, record type, then the
            // data; the address is cut to 16 bits by the byte casts.
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToList();
            // The checksum makes all bytes sum to 0 modulo 256: Record(0, 0x10, 0x01) sums
            // 01+00+10+00+01 = 0x12, so its checksum is 0xEE and the line is ":0100100001EE".
            bytes.Add((byte)-bytes.Sum(b => b));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A .hex file of the image, 16 bytes a record.
        /// </summary>
        internal static string WriteHex(string folder, byte[] image)
        {
            var path = Path.Combine(folder, "firmware.hex");
            // The record count rounds up: 300 bytes give 19 data records, the last with 12 bytes,
            // followed by the end record ":00000001FF".
            var lines = Enumerable.Range(0, (image.Length + 15) / 16)
                .Select(i => Record(0, i * 16, image.Skip(i * 16).Take(16).ToArray()))
                .Concat(new[] { Record(1, 0) });
            File.WriteAllLines(path, lines);
            return path;
        }

        internal static byte[] Image(int length, byte type)
        {
            // Byte i is i*7 modulo 256, so byte 0x20 (32*7 = 224) is E0; index 4 would be 0x1C but
            // holds the type code instead.
            var image = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
            image[4] = type;
            return image;
        }

        private static byte[] Convert(params string[] lines)
        {
            // Each call gets its own folder, so the output file of one conversion cannot leak into
            // the next.
            var folder = Path.Combine(Path.GetTempPath(), "fwhex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "a.hex");
            File.WriteAllLines(path, lines);
            var convert = new HexToBin(path, folder + "/");
            // Null marks a refused file, which keeps a refusal distinct from an empty result.
            return convert.ConvertFile() ? File.ReadAllBytes(convert.TempBinFile) : null;
        }

        /// <summary>
        /// In the linear case the base 0x0001 puts AA BB at 0x1FFFE, and base 0x0002 puts CC at
        /// 0x20002, so the output starts at the lowest address and is five bytes long. In the
        /// segment case 0x0002 times 16 puts 02 at 0x20, seventeen bytes after the 01 at 0x10.
        /// </summary>
        [Fact]
        public void HexConversionFollowsTheRecordsAndRefusesBadLines()
        {
            // Data across an extended linear address record, with a gap filled with 0xFF.
            Assert.Equal(
                new byte[] { 0xAA, 0xBB, 0xFF, 0xFF, 0xCC },
                Convert(Record(4, 0, 0x00, 0x01), Record(0, 0xFFFE, 0xAA, 0xBB), Record(4, 0, 0x00, 0x02), Record(0, 2, 0xCC), Record(1, 0)));
            // An extended segment address record moves the data by 16 times its value.
            Assert.Equal(
                new byte[] { 0x01 }.Concat(Enumerable.Repeat((byte)0xFF, 15)).Concat(new byte[] { 0x02 }),
                Convert(Record(0, 0x10, 0x01), Record(2, 0, 0x00, 0x02), Record(0, 0, 0x02), Record(1, 0)));
            // Records after the end record and of other types are not data.
            Assert.Equal(new byte[] { 0x01 }, Convert(Record(5, 0, 1, 2, 3, 4), Record(0, 0, 0x01), Record(1, 0), Record(0, 1, 0x02)));

            // A good record here is ":020000000102FB"; its bytes sum to 5, so the right checksum
            // is FB.
            var bad = Record(0, 0, 0x01, 0x02);
            // Replacing FB with 00 breaks the checksum.
            Assert.Null(Convert(bad.Substring(0, bad.Length - 2) + "00", Record(1, 0)));
            // Dropping the leading colon is refused as well.
            Assert.Null(Convert(bad.Substring(1), Record(1, 0)));
        }

        [Fact]
        public void OpeningAHexFileShowsTheDumpAndSelectsItsDevice()
        {
            using (var ui = new Ui())
            using (var form = new MainForm())
            {
                form.Show();
                // The name must be set before the click, because the watcher answers the dialog
                // with whatever OpenFile holds when it appears.
                ui.OpenFile = WriteHex(ui.Folder, Image(300, 0x26));
                Ui.Get<Button>(form, "button1").PerformClick();

                var dump = Ui.Get<RichTextBox>(form, "data").Lines;
                // A dump line is a four-digit hex offset, a colon and sixteen tab-separated bytes
                // with a trailing tab; byte 4 shows the type code 26 in place of 1C.
                Assert.Equal("0000:\t00\t07\t0E\t15\t26\t23\t2A\t31\t38\t3F\t46\t4D\t54\t5B\t62\t69\t", dump[0]);
                // 0x120 is 288, and 288*7 modulo 256 is 224, hence E0 and then E7.
                Assert.StartsWith("0120:\tE0\tE7", dump.Single(l => l.StartsWith("0120:")));
                Assert.Equal("256", Ui.Get<Label>(form, "pagesSize").Text);
                // 300 bytes in 256-byte pages round up to 2 pages.
                Assert.Equal("2", Ui.Get<Label>(form, "pagesCount").Text);
                Assert.Equal("Эмулятор ТРК Искра 1.72", Ui.Get<ComboBox>(form, "device").SelectedItem.ToString());
                // The converted image lands as temp.bin in the current folder and must match the
                // image byte for byte.
                Assert.Equal(Image(300, 0x26), File.ReadAllBytes(Path.Combine(ui.Folder, "temp.bin")));
                Assert.True(Ui.Get<Button>(form, "button2").Enabled);
                Assert.Empty(ui.Messages);

                // The firmware is for one device type: another is refused and the choice goes back.
                var device = Ui.Get<ComboBox>(form, "device");
                Ui.Choose(form, "device", "TK Master");
                // The message box comes up after the selection change, so the test pumps messages
                // until the watcher has seen and closed it.
                Ui.Pump(() => ui.Messages.Length == 1);
                Assert.Equal("Версия прошивки не для данного вида устройства.", ui.Messages[0]);
                Assert.Equal("Эмулятор ТРК Искра 1.72", device.SelectedItem.ToString());
            }
        }

        [Fact]
        public void ABinFileIsShownAsItIsAndAnUnknownCodeKeepsTheChoice()
        {
            using (var ui = new Ui())
            using (var form = new MainForm())
            {
                form.Show();
                ui.OpenFile = Path.Combine(ui.Folder, "firmware.bin");
                File.WriteAllBytes(ui.OpenFile, Image(40, 0x40));
                Ui.Get<Button>(form, "button1").PerformClick();
                // The third line starts at 0x20; a 40-byte file ends after eight bytes there (0x27
                // is 39*7 modulo 256 = 0x11), and the rest of the line reads FF.
                Assert.StartsWith("0020:\tE0\tE7\tEE\tF5\tFC\t03\t0A\t11\tFF\tFF", Ui.Get<RichTextBox>(form, "data").Lines[2]);
                // Type code 0x40 picks no device, so the default choice stays.
                Assert.Equal("USB контроллер", Ui.Get<ComboBox>(form, "device").SelectedItem.ToString());
                // A bin file is read directly, so no temp.bin is written.
                Assert.False(File.Exists(Path.Combine(ui.Folder, "temp.bin")));
            }
        }

        [Fact]
        public void ABrokenHexFileLoadsNothing()
        {
            using (var ui = new Ui())
            using (var form = new MainForm())
            {
                form.Show();
                ui.OpenFile = Path.Combine(ui.Folder, "broken.hex");
                // The first line is a valid record whose colon is missing, the same fault that the
                // conversion test refuses.
                File.WriteAllLines(ui.OpenFile, new[] { "0100000001FE", Record(1, 0) });
                Ui.Get<Button>(form, "button1").PerformClick();
                Assert.Equal(new[] { "Неверный формат hex файла." }, ui.Messages);
                // After the refusal the dump stays empty and the second button stays disabled.
                Assert.Equal("", Ui.Get<RichTextBox>(form, "data").Text);
                Assert.False(Ui.Get<Button>(form, "button2").Enabled);
            }
        }

        [Fact]
        public void StartingWithAFileArgumentOpensItWithoutTheDialog()
        {
            using (var ui = new Ui())
            {
                // A file manager may hand on the extension in upper case.
                var path = Path.Combine(ui.Folder, "FIRMWARE.HEX");
                // The hex file is renamed to an upper-case name, so the test also covers matching
                // the extension regardless of case.
                File.Move(WriteHex(ui.Folder, Image(40, 0x11)), path);
                using (var form = new MainForm(new[] { path }))
                {
                    form.Show();
                    // The test waits for the dump to fill instead of expecting it right after
                    // construction or Show.
                    Ui.Pump(() => Ui.Get<RichTextBox>(form, "data").Text.Length > 0, 10);
                    Assert.Equal(path, Ui.Get<Label>(form, "label3").Text);
                    Assert.Equal("USB концентратор Master", Ui.Get<ComboBox>(form, "device").SelectedItem.ToString());
                }
            }
        }
    }
}
