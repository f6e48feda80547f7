/*
 * Loads a firmware image, shows its first bytes as a hex dump, and writes it page by page to a
 * device's bootloader over a serial port. OpenClick picks the file, converting .hex to a temporary
 * binary through HexToBin, then calls LoadInfoToData, which reads the device type from the image
 * and selects it. SwitchClick opens the port with the device's default settings, asks the device
 * to enter programming mode, closes the port, and can reopen it to read the real page size.
 * ProgramClick goes through ProgrammingDevice, which finds a bootloader speed and starts Run on a
 * worker thread. _port, _nBoot, _path and _selectedAddress are shared by these steps, and the
 * combo selections are saved to Firmware.xml on close and restored at construction.
 */
namespace FirmwareApp
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    using FirmwareApp.bootloader;

    public partial class MainForm : Form
    {
        /// <summary>
        /// Bootloader bound to the current _port, created by the speed search in
        /// OpenPort(DeviceTypes, ComboValue). Run sets it back to null when it finishes, so each
        /// programming run needs a new search.
        /// </summary>
        private IBootLoader _nBoot;

        /// <summary>
        /// Source of every combo list: addresses, speeds, devices, protocols and ports.
        /// </summary>
        private readonly Settings _settigs;

        /// <summary>
        /// The single serial port, used by both the UI thread and the worker thread. OpenPort
        /// closes the previous port before it replaces this reference, and ClosePort only closes it
        /// without clearing the reference.
        /// </summary>
        private SerialPort _port;

        /// <summary>
        /// Worker thread running Run. ProgrammingDevice will not start a second one while this one
        /// is alive, and form closing aborts it.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Points to the same dialog instance as openFileDialog. DeviceSelectedIndexChanged resets
        /// its filter from the selected device.
        /// </summary>
        private OpenFileDialog _file;

        /// <summary>
        /// A relative path, so it resolves against the current working directory, not against
        /// _executePath.
        /// </summary>
        private const string Config = "Firmware.xml";

        /// <summary>
        /// Argument handed to Thread.Start for Run. Address is the decimal string of the combined
        /// address byte.
        /// </summary>
        private class DeviceData
        {
            public string Address { get; set; }

            public DeviceTypes Type { get; set; }
        }

        private delegate bool ProgrammingHandle (DeviceTypes dev, byte address);

        /// <summary>
        /// Used by SetPersent and SetWait to re-invoke themselves on the UI thread.
        /// </summary>
        public delegate void SetInfoDelegate(object info);

        /// <summary>
        /// Used by SetInfo to marshal the page counter onto the UI thread.
        /// </summary>
        private delegate void SetPagesDelegate(long pages, int current);

        private string _wait;

        /// <summary>
        /// File actually read for the dump and for programming. For a .hex file this is the
        /// converted temporary binary, not the chosen file.
        /// </summary>
        private string _path;

        /// <summary>
        /// Written as a side effect of OpenPort(settings, speed, timeout) and passed to Run, which
        /// parses it with byte.Parse.
        /// </summary>
        private string _selectedAddress;

        /// <summary>
        /// Device code taken from byte 4 of the loaded image. It stays None until a file has been
        /// dumped, and DeviceSelectedIndexChanged rejects any device that does not match it.
        /// </summary>
        private DeviceEnum _nSelectedType = DeviceEnum.None;

        /// <summary>
        /// Folder of the executable, including the trailing backslash. It is passed to HexToBin.
        /// </summary>
        private readonly string _executePath;

        /// <summary>
        /// True only when the form is built with exactly one command-line argument. It makes
        /// OpenClick use the preset FileName without showing the dialog, and MainFormLoad clears it
        /// again.
        /// </summary>
        private bool _firstStart;

        public MainForm()
        {
            this.InitializeComponent();
            this._firstStart = false;
            this._executePath = Assembly.GetExecutingAssembly().Location;
            // Keeps everything up to and including the last backslash, e.g. C:\App\Firmware.exe
            // becomes C:\App\.
            this._executePath = this._executePath.Substring(0, this._executePath.LastIndexOf("\\") + 1);
            this._file = this.openFileDialog;
            this._selectedAddress = "";
            this._path = "";
            this._settigs = new Settings();
            // LoadAll must run before LoadXml, because LoadXml selects saved entries among items
            // that must already be in the lists.
            this.LoadAll();
            this.LoadXml();
            this.Text += " Версия " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        public MainForm(string[] args)
            : this()
        {
            // Any other argument count starts the form normally, with no file preselected.
            if (args.Length != 1)
            {
                return;
            }

            this._file.FileName = args[0];
            this._firstStart = true;
        }

        private void CheckBox1CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shared by SetEnable and SetVisible, which have the same signature.
        /// </summary>
        private delegate void SetEnableDelegate(object info, bool set, Bitmap map);

        private void LoadAll()
        {
            this.adress1.Items.Clear();
            this.device.Items.Clear();
            this.speed.Items.Clear();

            // Generic addresses, those with AddressIndex -1, are loaded first. Selecting a device
            // just below fires DeviceSelectedIndexChanged, which replaces them with the device's
            // own list when it has one.
            this.adress1.Items.AddRange(this._settigs.Address1.Where(it => it.AddressIndex == -1).ToArray());
            this.adress1.SelectedIndex = 0;
            this.speed.Items.AddRange(this._settigs.Speed);
            // The default speed is the last entry in the speed list.
            this.speed.SelectedIndex = this._settigs.Speed.Length - 1;
            this.device.Items.AddRange(this._settigs.Device);
            this.device.SelectedIndex = 0;
            // Fills the port list in the same way as the refresh button.
            this.Button3Click(null, null);
        }

        private void OpenClick(object sender, EventArgs e)
        {
            // Switching and programming stay disabled until a file has been read and matched to a
            // device.
            this.button4.Enabled = this.button2.Enabled = false;
            this.button2.BackgroundImage = Properties.Resources.play_off;
            this.data.Text = "";
            this.label3.Text = "";
            // On a command-line start the dialog is skipped and its preset FileName is used.
            if (!this._firstStart && this._file.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            this.label3.Text = this._file.FileName;
            this._path = this._file.FileName;
            if (this._file.FileName.EndsWith(".hex", StringComparison.OrdinalIgnoreCase))
            {
                var convert = new HexToBin(this._path, this._executePath);
                if (!convert.ConvertFile())
                {
                    MessageBox.Show("Неверный формат hex файла.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // From here on the dump and Run read the converted binary.
                this._path = convert.TempBinFile;
            }

            // The Tag of openFileDialog is set to "256" when the form is initialised. That is a
            // provisional page size used to group the dump until the device reports its own size
            // (256 / 16 = 16 lines per page).
            if (!this.LoadInfoToData(int.Parse(this._file.Tag.ToString())))
            {
                return;
            }

            this.button4.Enabled = this.button2.Enabled = true;
            this.button2.BackgroundImage = Properties.Resources.play;
        }

        private void Button3Click(object sender, EventArgs e)
        {
            this.ports.Items.Clear();
            this._settigs.RefreshPorts();
            // The list has already been cleared, so with no ports the combo is empty and both
            // device buttons are disabled.
            if (this._settigs.Ports == null)
            {
                this.button4.Enabled = this.button2.Enabled = false;
                this.button2.BackgroundImage = Properties.Resources.play_off;
                return;
            }

            this.ports.Items.AddRange(this._settigs.Ports);
            this.ports.SelectedIndex = 0;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // 0x100 and 0x104 are the Windows WM_KEYDOWN and WM_SYSKEYDOWN messages. F1 opens
            // About modally, and returning true stops further handling of the key.
            if (msg.Msg == 0x100 || msg.Msg == 0x104)
            {
                if (keyData == Keys.F1)
                {
                    var fm = new About();
                    fm.ShowDialog();
                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private IBootLoader LoadBootLoader(DeviceTypes nType, ComboValue prot)
        {
            // Binds the bootloader to the current _port, so this must be called only after a port
            // has been opened.
            return DeviceConverter.GetBootLoader(nType, this._port, prot.Index);
        }

        private void SwitchClick(object sender, EventArgs e)
        {
            // Everything below runs on the UI thread, sleeps included, so the controls are
            // disabled first and re-enabled at the end.
            SetEnable(this.button4, false, Properties.Resources.app);
            SetEnable(this.button2, false, Properties.Resources.play_off);
            SetEnable(this.button1, false, Properties.Resources.file_import_off);
            SetEnable(this.groupBox2, false, null);
            if (this.groupBox1.Visible)
            {
                SetEnable(this.groupBox1, false, null);
            }

            var type = DeviceTypes.None;
            ComboValue prot = null;
            var speedToOpen = 0;
            byte addr = 0;
            var parsed = false;
            try
            {
                // On a parse failure type stays None, parsed stays false, and the method goes
                // straight to re-enabling the controls, including button2.
                type = (DeviceTypes)(this.device.SelectedItem as ComboValue).Value;
                speedToOpen = int.Parse((this.speed.SelectedItem as ComboValue).ToString());
                addr = byte.Parse((this.adress1.SelectedItem as ComboValue).Value.ToString());
                if (this.adress2.SelectedItem != null)
                {
                    // adress1 supplies the low bits and adress2 is shifted into the high nibble,
                    // e.g. values 3 and 2 give 3 | (2 << 4) = 35.
                    addr |= (byte)(byte.Parse((this.adress2.SelectedItem as ComboValue).Value.ToString()) << 4);
                }

                // With no protocol list the placeholder has Index 0, which is what GetSettingsData
                // and Programming receive.
                prot = this.protocolCombo.SelectedItem as ComboValue ?? new ComboValue("", 0);
                parsed = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка применения параметров!\n" + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // An already open port is reused. Otherwise the port is opened with the device's
            // default line settings and the chosen speed, at the 5000 ms read timeout.
            if (parsed && ((this._port != null && this._port.IsOpen) || this.OpenPort(DeviceConverter.GetSettingsData(type, prot.Index), speedToOpen)))
            {
                Thread.Sleep(500);
                var switched = false;
                try
                {
                    var programmingAttribute = DeviceConverter.GetProgrammingAttribute(type);
                    if (programmingAttribute == null)
                    {
                        MessageBox.Show("Неизвестное устройство!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (!programmingAttribute.Device.Programming(this._port, addr, prot))
                    {
                        MessageBox.Show(
                            "Невозможно перевести устройство\nв режим программирования!", 
                            "Ошибка", 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Error);
                    }
                    else
                    {
                        // Waits three seconds after a successful switch, before the finally block
                        // closes the port.
                        Thread.Sleep(3000);
                        switched = true;
                    }
                }
                catch (TimeoutException)
                {
                    MessageBox.Show("Устройство не отвечает!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // The port is closed on every path, so ProgramClick and
                    // ReadInformationFromDevice always reopen it through the bootloader speed
                    // search.
                    this.ClosePort();
                }

                if (switched)
                {
                    var isRead = true;
                    // Devices without this attribute default to reading the page size back after
                    // switching.
                    var readInformation = DeviceConverter.GetReadInformationAttribute(type);
                    if (readInformation != null)
                    {
                        isRead = readInformation.ReadInfo;
                    }

                    Thread.Sleep(500);
                    // Reading back reopens the port and rebuilds the dump, grouped by the page
                    // size the device reports.
                    if (!isRead || this.ReadInformationFromDevice(type, prot))
                    {
                        MessageBox.Show(
                            "Устройство готово к программированию", "Оповещение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }

            SetEnable(this.button4, true, Properties.Resources.app);
            SetEnable(this.button1, true, Properties.Resources.file_import);
            SetEnable(this.groupBox2, true, null);
            if (this.groupBox1.Visible)
            {
                SetEnable(this.groupBox1, true, null);
            }

            // For these two types button2 keeps the disabled state set at the start. The device
            // handler then runs again, refreshing addresses, protocols and the file filter and
            // closing the port.
            if (type == DeviceTypes.PosS530 || type == DeviceTypes.PosS380)
            {
                this.DeviceSelectedIndexChanged(null, null);
            }
            else
            {
                SetEnable(this.button2, true, Properties.Resources.play);
            }
        }

        /// <summary>
        /// Also recomputes _selectedAddress with the same nibble combination as SwitchClick.
        /// Failures show a message and return false, so the speed search may show one message per
        /// speed that fails to open.
        /// </summary>
        private bool OpenPort(PortSettingsDataAttribute.DefaultPortSettings nSettings, int speedToOpen, int timeout = 5000)
        {
            string port;
            try
            {
                port = (this.ports.SelectedItem as ComboValue).Value.ToString();
                this._selectedAddress = (this.adress1.SelectedItem as ComboValue).Value.ToString();
                if (this.adress2.SelectedItem != null)
                {
                    var ad = int.Parse(this._selectedAddress);
                    ad |= byte.Parse((this.adress2.SelectedItem as ComboValue).Value.ToString()) << 4;
                    this._selectedAddress = ad.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка применения параметров!\n" + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                // Any earlier port is closed before its reference is replaced.
                this.ClosePort();
                this._port = new SerialPort(port, speedToOpen, nSettings.Parity, nSettings.DataBit, nSettings.StopBits)
                                 {
                                    ReadTimeout = timeout
                                 };
                this._port.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        private void ClosePort()
        {
            // Does nothing when no port exists or it is already closed. The SerialPort object is
            // kept.
            if (this._port != null && this._port.IsOpen)
            {
                this._port.Close();
            }
        }

        private bool ProgrammingDevice(DeviceTypes nType, ComboValue nProt)
        {
            // Returns false while a previous run is still alive, and ProgramClick then restores
            // the controls.
            if ((this._thread != null) && (this._thread.IsAlive))
            {
                return false;
            }

            if ((this._port == null) || (!this._port.IsOpen))
            {
                // The speed search runs only when no port is open. If one is already open, _nBoot
                // must still hold a bootloader from an earlier search or the check below fails.
                this.OpenPort(nType, nProt);
            }

            if ((this._port == null) || (!this._port.IsOpen) || (this._nBoot == null))
            {
                return false;
            }

            this._thread = new Thread(this.Run);
            // From here on the worker owns the port and bootloader until Run closes and clears
            // them.
            this._thread.Start(new DeviceData { Address = this._selectedAddress, Type = nType });
            return true;
        }

        /// <summary>
        /// Runs on the worker thread started by ProgrammingDevice, with a DeviceData argument.
        /// TimeoutException and port IOException are caught at this level; file errors are caught
        /// around the file loop.
        /// </summary>
        private void Run(object nData)
        {
            try
            {
                var data = nData as DeviceData;
                // A null _port passes this check and goes on to Ping.
                if (this._port != null && !this._port.IsOpen)
                {
                    MessageBox.Show("Невозможно открыть порт.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (!this._nBoot.Ping())
                {
                    MessageBox.Show("Неверный ответ на команду [0x55].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (this._nBoot.CheckDeviceType(data.Type))
                {
                    // The page size in bytes both splits the file and is the length of each page
                    // sent.
                    var pageSize = this._nBoot.GetPageSize();
                    if (pageSize <= 0)
                    {
                        MessageBox.Show("Программирование устройства невозможно.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (this._nBoot.SetAddress(byte.Parse(data.Address)))
                    {
                        try
                        {
                            using (var file = new BinaryReader(new FileStream(this._path, FileMode.Open, FileAccess.Read)))
                            {
                                // Rounds up to whole pages, e.g. 1000 bytes with 256-byte pages
                                // gives 3 plus a partial page, 4 pages in all.
                                var counter = file.BaseStream.Length / pageSize;
                                if (file.BaseStream.Length % pageSize != 0)
                                {
                                    counter++;
                                }

                                var crc = 0;
                                var failed = false;
                                this.SetPersent(0);
                                for (var i = 0; i < counter; i++)
                                {
                                    this.SetInfo(counter, i + 1);
                                    // The counter and bar are updated before a page is sent, so
                                    // page 1 of 4 already shows 25% and the bar reaches 100 while
                                    // the last page is still being transferred.
                                    var persent = ((double)(i + 1) / counter) * 100;
                                    this.SetPersent((int)persent);
                                    // The page index is sent before that page's data.
                                    if (!this._nBoot.LoadPageIndex(i))
                                    {
                                        MessageBox.Show("Ошибка загрузки прошивки.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        failed = true;
                                        break;
                                    }

                                    var bytes = new List<byte>();
                                    var crcp = 0;
                                    for (var j = 1; j <= pageSize; j++)
                                    {
                                        // Past the end of the file the page is padded with 0xFF,
                                        // e.g. the last of 4 pages for 1000 bytes holds 232 file
                                        // bytes and 24 padding bytes.
                                        var value = file.BaseStream.Length != file.BaseStream.Position ? file.ReadByte() : 0xFF;
                                        bytes.Add((byte)value);
                                        // The checksum is a plain sum of the byte values, padding
                                        // included, e.g. a page of 256 bytes of 0xFF sums to
                                        // 65280. crc adds up the sums of all pages and is sent
                                        // once after the loop.
                                        crcp += value;
                                    }

                                    crc += crcp;
                                    if (!this._nBoot.LoadData(bytes, crcp))
                                    {
                                        MessageBox.Show("Ошибка загрузки прошивки.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        failed = true;
                                        break;
                                    }
                                }

                                if (!failed)
                                {
                                    if (this._nBoot.LoadCRC(crc))
                                    {
                                        MessageBox.Show("Прошивка успешно загружена.", "Оповещение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Ошибка загрузки прошивки.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            MessageBox.Show("Ошибка при чтении файла!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                MessageBox.Show(
                    "Программирование устройства невозможно.\nУстройство не отвечает..", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Reached after success or any handled failure. The controls are restored from the
            // worker thread through Invoke.
            SetEnable(this.button4, true, Properties.Resources.app);
            SetEnable(this.button2, true, Properties.Resources.play);
            SetEnable(this.button1, true, Properties.Resources.file_import);
            SetEnable(this.groupBox2, true, null);
            if (this.groupBox1.Visible)
            {
                SetEnable(this.groupBox1, true, null);
            }

            SetVisible(this.groupBox3, false, null);
            // Clearing the bootloader forces a new speed search before the next programming run.
            this._nBoot = null;
            this.ClosePort();
        }

        private void OpenPort(DeviceTypes nType, ComboValue nProt)
        {
            if (nProt == null)
            {
                nProt = new ComboValue("", 0);
            }

            // Each candidate speed is tried at a 1000 ms read timeout, and the loop stops at the
            // first speed whose port stays open.
            var speed = DeviceConverter.GetSpeeds(nType, nProt);
            var settings = DeviceConverter.GetSettingsData(nType, nProt.Index);
            foreach (var s in speed)
            {
                if (this.OpenPort(settings, s, 1000))
                {
                    this._nBoot = this.LoadBootLoader(nType, nProt);
                    var retry = 4;
                    // retry starts at 4 and is decremented before each test, so the loop pings at
                    // most three times with 10 ms between attempts. A further Ping below decides
                    // whether the port is kept.
                    while (--retry > 0 && !this._nBoot.Ping())
                    {
                        Thread.Sleep(10);
                    }

                    if (!this._nBoot.Ping())
                    {
                        // If no speed answers, _port is left closed and _nBoot still holds the
                        // bootloader from the last speed tried.
                        this._port.Close();
                    }

                    if (this._port.IsOpen)
                    {
                        break;
                    }
                }
            }
        }

        private bool ReadInformationFromDevice(DeviceTypes nType, ComboValue nProt)
        {
            // Reopens the port through the bootloader speed search, because SwitchClick has closed
            // it.
            this.OpenPort(nType, nProt);
            try
            {
                if (this._port != null && !this._port.IsOpen)
                {
                    MessageBox.Show("Невозможно открыть порт", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                var pageSize = this._nBoot.GetPageSize();
                // A negative page size fails without a message, while zero is reported.
                if (pageSize < 0)
                {
                    return false;
                }

                if (pageSize == 0)
                {
                    MessageBox.Show("Неверный размер страницы.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The dump is rebuilt with the device's page size, which also re-reads the device
                // type and reselects the device.
                return this.LoadInfoToData(pageSize);
            }
            catch (TimeoutException)
            {
                MessageBox.Show("Устройство не отвечает!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                this.ClosePort();
            }
        }

        /// <summary>
        /// Returns false after a read error, or when the image names a device missing from the
        /// device list. Either way OpenClick leaves the device buttons disabled.
        /// </summary>
        private bool LoadInfoToData(int sizeP)
        {
            this.data.Text = "";
            this.pagesSize.Text = sizeP.ToString();
            try
            {
                // The dump goes to a file named temp in the working directory, which is read back
                // into the text box and then deleted.
                using (var writetext = new StreamWriter("temp"))
                {
                    using (var file = new BinaryReader(new FileStream(this._path, FileMode.Open, FileAccess.Read)))
                    {
                        var offset = 0;
                        // Lines per page, e.g. 256 / 16 = 16. A page size below 16 gives 0 here,
                        // so a blank line follows every dump line.
                        var linesLeft = sizeP / 16;
                        // A page size of 0 throws here and is reported as a file read error.
                        var pagesCount = file.BaseStream.Length / sizeP;
                        if (file.BaseStream.Length % sizeP != 0)
                        {
                            pagesCount++;
                        }

                        this.pagesCount.Text = pagesCount.ToString();
                        // The dump stops at offset 1072, i.e. after 67 lines of 16 bytes, however
                        // large the file is.
                        while (file.BaseStream.Length != file.BaseStream.Position && offset < 1072)
                        {
                            writetext.Write("{0:X4}:\t", offset);
                            for (var i = 0; i < 16; i++)
                            {
                                // When the file ends mid-line, the rest of the line is shown as
                                // FF, matching the padding that Run sends.
                                var value = 0xFF;
                                if (file.BaseStream.Length != file.BaseStream.Position)
                                {
                                    value = file.ReadByte();
                                }

                                writetext.Write("{0:X2}\t", value);
                                if (offset == 0 && i == 4)
                                {
                                    // тип устройства
                                    this._nSelectedType = (DeviceEnum)value;
                                }
                            }

                            offset += 16;
                            writetext.Write("\n");
                            // linesLeft counts down the sizeP / 16 lines of a page; the blank
                            // line follows the page's last line.
                            if (--linesLeft <= 0)
                            {
                                linesLeft = sizeP / 16;
                                writetext.Write("\n");
                            }
                        }
                    }

                    writetext.Flush();
                }
            }
            catch
            {
                MessageBox.Show("Ошибка при чтении файла!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (File.Exists("temp"))
                {
                    File.Delete("temp");
                }

                return false;
            }

            using (var sr = new StreamReader("temp"))
            {
                // Tab positions in pixels that line up the offset column and the tab-separated
                // byte columns.
                this.data.SelectionTabs = new[] { 60, 80, 100, 120, 140, 160, 180, 200, 240, 260, 280, 300, 320, 340, 360, 380 };
                this.data.Text = sr.ReadToEnd();
            }

            if (File.Exists("temp"))
            {
                File.Delete("temp");
            }

            return this.SelectDevice();
        }

        private bool SelectDevice()
        {
            // Images whose code maps to None leave the current selection alone and count as a
            // match.
            var type = DeviceConverter.Convert(this._nSelectedType);
            if (type != DeviceTypes.None)
            {
                var val = this.device.Items.Cast<ComboValue>().FirstOrDefault(it => (DeviceTypes)it.Value == type);
                if (val == null)
                {
                    MessageBox.Show(
                        "Версия прошивки для неопределенного устройства.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Changing the selection fires DeviceSelectedIndexChanged, which loads that
                // device's addresses, protocols, speed and file filter.
                this.device.SelectedItem = val;
            }

            return true;
        }

        private void MainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (this._thread != null && this._thread.IsAlive)
            {
                // Aborts a transfer in progress before the port is closed beneath it.
                this._thread.Abort();
            }

            if (this._port != null && this._port.IsOpen)
            {
                this._port.Close();
            }

            // Saves the current selections as the last closing step.
            this.SaveXml();
        }

        private void SetPersent(object persent)
        {
            if (this.progress.InvokeRequired)
            {
                // Invoke is synchronous, so the worker waits until the UI thread has applied the
                // value.
                this.progress.Invoke(new SetInfoDelegate(this.SetPersent), new object[] { persent });
                return;
            }

            // Callers pass 0 to 100, within the default range of the progress bar.
            this.progress.Value = (int)persent;
            this.progress.Update();
        }

        private void SetInfo(long pages, int current)
        {
            if (this.label9.InvokeRequired)
            {
                this.label9.Invoke(new SetPagesDelegate(this.SetInfo), new object[] { pages, current });
                return;
            }

            this.label9.Text = string.Format("Загружено страниц: {0} из {1}", current, pages);
            this.label9.Update();
        }

        private static void SetEnable(object control, bool set, Bitmap map)
        {
            // Takes object so it matches SetEnableDelegate. Anything that is not a Control is
            // ignored.
            var ctr = control as Control;
            if (ctr == null)
            {
                return;
            }

            if (ctr.InvokeRequired)
            {
                ctr.Invoke(new SetEnableDelegate(SetEnable), new object[] { control, set, map });
                return;
            }

            ctr.Enabled = set;
            // A null bitmap keeps the current background image, which is how group boxes are
            // toggled.
            if (map != null)
            {
                ctr.BackgroundImage = map;
            }

            ctr.Update();
        }

        /// <summary>
        /// Same marshalling pattern as SetEnable, but it toggles Visible.
        /// </summary>
        private static void SetVisible(object control, bool set, Bitmap map)
        {
            var ctr = control as Control;
            if (ctr == null)
            {
                return;
            }

            if (ctr.InvokeRequired)
            {
                ctr.Invoke(new SetEnableDelegate(SetVisible), new object[] { control, set, map });
                return;
            }

            ctr.Visible = set;
            if (map != null)
            {
                ctr.BackgroundImage = map;
            }

            ctr.Update();
        }

        private void SetWait(object wait)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetInfoDelegate(this.SetWait), new[] { wait });
                return;
            }

            this._wait = wait.ToString();
        }

        private void ProgramClick(object sender, EventArgs e)
        {
            if ((this._port != null) && (this._port.IsOpen))
            {
                // Discards up to five reads of at most 1024 bytes still waiting in the input
                // buffer, if a port is open.
                var trys = 5;
                while (this._port.BytesToRead > 0 && trys > 0)
                {
                    trys--;
                    this._port.Read(new byte[1024], 0, Math.Min(1024, this._port.BytesToRead));
                }
            }

            SetEnable(this.button4, false, Properties.Resources.app);
            SetEnable(this.button2, false, Properties.Resources.play_off);
            SetEnable(this.button1, false, Properties.Resources.file_import_off);
            SetEnable(this.groupBox2, false, null);
            if (this.groupBox1.Visible)
            {
                SetEnable(this.groupBox1, false, null);
            }

            // The progress group stays visible until Run hides it, or until the failure branch
            // below hides it.
            SetVisible(this.groupBox3, true, null);
            // Run restores the controls on success, so only a failed start has to restore them
            // here.
            if (!this.ProgrammingDevice((DeviceTypes)(this.device.SelectedItem as ComboValue).Value, this.protocolCombo.SelectedItem as ComboValue))
            {
                SetEnable(this.button4, true, Properties.Resources.app);
                SetEnable(this.button2, true, Properties.Resources.play);
                SetEnable(this.button1, true, Properties.Resources.file_import);
                SetEnable(this.groupBox2, true, null);
                if (this.groupBox1.Visible)
                {
                    SetEnable(this.groupBox1, true, null);
                }

                SetVisible(this.groupBox3, false, null);
            }
        }

        private void DeviceSelectedIndexChanged(object sender, EventArgs e)
        {
            var val = this.device.SelectedItem as ComboValue;
            if (val == null)
            {
                return;
            }

            var type = (DeviceTypes)val.Value;
            // A device that does not match the loaded image is refused. SelectDevice then restores
            // the matching entry, which runs this handler again with the correct type.
            if (this._nSelectedType != DeviceEnum.None && DeviceConverter.Convert(this._nSelectedType) != type)
            {
                MessageBox.Show("Версия прошивки не для данного вида устройства.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.SelectDevice();
                return;
            }

            this.adress1.Items.Clear();
            // The device's own addresses take precedence, and the generic entries with
            // AddressIndex -1 are the fallback.
            var addr1 = this._settigs.Address1.Where(it => it.AddressIndex == (int)type);
            if (addr1.ToArray().Length == 0)
            {
                addr1 = this._settigs.Address1.Where(it => it.AddressIndex == -1);
            }

            this.adress1.Items.AddRange(addr1.ToArray());
            this.adress1.SelectedIndex = 0;
            this.adress2.Items.Clear();
            var addr2 = this._settigs.Address2.Where(it => it.AddressIndex == (int)type);
            this.adress2.Items.AddRange(addr2.ToArray());
            if (this.adress2.Items.Count > 0)
            {
                this.adress2.SelectedIndex = 0;
            }

            // The second address and its label appear only for devices that have entries. With no
            // entries SelectedItem is null, so the high nibble is not combined.
            this.adress2.Visible = this.adress2.Items.Count > 0;
            this.label11.Visible = this.adress2.Items.Count > 0;
            this.button1.Enabled = true;
            this.protocolCombo.Items.Clear();
            this.protocolCombo.Items.AddRange(this._settigs.Protocols.Where(it => (DeviceTypes)it.Value == type).ToArray());
            if (this.protocolCombo.Items.Count > 0)
            {
                this.protocolCombo.SelectedIndex = 0;
            }

            // The protocol row is shown only for devices that define protocols. Otherwise callers
            // substitute the Index 0 placeholder.
            this.panel1.Visible = this.protocolCombo.Items.Count > 0;
            // Selects the speed index the device prefers.
            if (this.speed.Items.Count >= val.SpeedIndex)
            {
                this.speed.SelectedIndex = val.SpeedIndex;
            }

            // The port is closed so the next operation reopens it with the new device's settings.
            this.ClosePort();
            this._file = this.openFileDialog;
            // The device's file mask replaces the filter, so only that device's firmware formats
            // are offered.
            this._file.Filter = val.FileMask;
            this._file.FilterIndex = 0;
        }

        private void SaveXml()
        {
            try
            {
                if (!File.Exists(Config))
                {
                    this.CreateXml();
                }

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Config);
                // The Root children are rebuilt on each save, so the stored elements are always
                // exactly the seven written below.
                doc["Root"].RemoveAll();
                XmlNode node = doc.CreateElement("Port");
                // The Index of each ComboValue is stored, not its Value, because SetIndex looks
                // items up by Index. Empty selections are written as "" or "0".
                node.InnerText = this.ports.SelectedItem == null ? "" : ((ComboValue)this.ports.SelectedItem).Index.ToString();
                doc["Root"].AppendChild(node);
                node = doc.CreateElement("Device");
                node.InnerText = this.device.SelectedItem == null ? "" : ((ComboValue)this.device.SelectedItem).Index.ToString();
                doc["Root"].AppendChild(node);
                node = doc.CreateElement("Filter");
                node.InnerText = this.openFileDialog.FilterIndex.ToString();
                doc["Root"].AppendChild(node);
                node = doc.CreateElement("Speed");
                node.InnerText = this.speed.SelectedItem == null ? "" : ((ComboValue)this.speed.SelectedItem).Index.ToString();
                doc["Root"].AppendChild(node);
                node = doc.CreateElement("Address");
                node.InnerText = this.adress1.SelectedItem == null ? "0" : ((ComboValue)this.adress1.SelectedItem).Index.ToString();
                doc["Root"].AppendChild(node);
                node = doc.CreateElement("Address2");
                node.InnerText = this.adress2.SelectedItem == null ? "0" : ((ComboValue)this.adress2.SelectedItem).Index.ToString();
                doc["Root"].AppendChild(node);
                node = doc.CreateElement("Protocol");
                node.InnerText = this.protocolCombo.SelectedItem == null ? "0" : ((ComboValue)this.protocolCombo.SelectedItem).Index.ToString();
                doc["Root"].AppendChild(node);
                // Any failure while saving is swallowed, so closing the form never stops on
                // settings errors.
                doc.Save(Config);
            }
            catch
            {
            }
        }

        private void LoadXml()
        {
            if (!File.Exists(Config))
            {
                return;
            }

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(Config);
            int val;
            var node = doc["Root"]["Port"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                SetIndex(this.ports, val);
            }

            // Device must be restored before Protocol and Address, because selecting it
            // repopulates those lists through DeviceSelectedIndexChanged.
            node = doc["Root"]["Device"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                SetIndex(this.device, val);
            }

            node = doc["Root"]["Filter"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                this.openFileDialog.FilterIndex = val;
            }

            node = doc["Root"]["Speed"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                SetIndex(this.speed, val);
            }

            node = doc["Root"]["Protocol"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                SetIndex(this.protocolCombo, val);
            }

            node = doc["Root"]["Address"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                SetIndex(this.adress1, val);
            }

            node = doc["Root"]["Address2"];
            if (node != null && int.TryParse(node.InnerText, out val))
            {
                SetIndex(this.adress2, val);
            }
        }

        /// <summary>
        /// Matches items by their ComboValue Index, not by their position in the list. With no
        /// match the current selection is left unchanged.
        /// </summary>
        private static void SetIndex(ComboBox val, int index)
        {
            foreach (ComboValue item in val.Items)
            {
                if (item.Index != index)
                {
                    continue;
                }

                val.SelectedItem = item;
                break;
            }
        }

        private void CreateXml()
        {
            var writer = new XmlTextWriter(Config, Encoding.UTF8);
            writer.WriteStartDocument();
            writer.WriteStartElement("Root");
            // WriteEndDocument closes the open Root element, leaving an empty root for SaveXml to
            // fill.
            writer.WriteEndDocument();
            writer.Close();
        }

        private void MainFormLoad(object sender, EventArgs e)
        {
            if (this._firstStart)
            {
                // Runs OpenClick with _firstStart still true, so the command-line file loads
                // without a dialog. Clearing the flag afterwards makes later clicks show the
                // dialog.
                this.button1.PerformClick();
            }

            this._firstStart = false;
        }
    }
}
