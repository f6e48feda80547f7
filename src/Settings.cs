/*
 * Builds the item lists for the device, speed, address and protocol selectors from the attributes
 * on DeviceTypes, plus the serial port list on demand. Each item carries its list position in
 * Index. Device items also carry a speed index and file mask, and address items carry their owning
 * device. Ports stays null until RefreshPorts is called.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace FirmwareApp
{
    /// <summary>
    /// Списки устройств, скоростей, адресов, протоколов и портов.
    /// </summary>
    internal class Settings
    {
        /// <summary>
        /// Маска файлов прошивки по умолчанию.
        /// </summary>
        private const string DefaultFileMask =
            "Файлы прошивки (*.hex)|*.hex|Файлы прошивки (*.bin)|*.bin|Все поддерживаемые форматы |*.bin; *.hex";

        private static readonly int[] Speeds = { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 };

        public Settings()
        {
            // Index is the position in Speeds, 0 to 8.
            Speed = Speeds.Select((it, i) => new ComboValue(it.ToString(), it) { Index = i }).ToArray();
            var device = new List<ComboValue>();
            // The first 16 addresses belong to no single device and are marked with AddressIndex
            // -1.
            var address1 = Enumerable.Range(0, 16).Select(it => Address(it, -1)).ToList();
            var address2 = new List<ComboValue>();
            var protocols = new List<ComboValue>();
            foreach (DeviceTypes it in Enum.GetValues(typeof(DeviceTypes)))
            {
                var attr = DeviceConverter.GetAttribute<DeviceTypeAttribute>(it);
                if (attr != null)
                {
                    // A SpeedIndex of -1 becomes 8, the last speed, 115200; a missing mask uses
                    // the default filter.
                    device.Add(new ComboValue(attr.Name, it)
                                   {
                                       Index = attr.Index,
                                       SpeedIndex = attr.SpeedIndex < 0 ? Speeds.Length - 1 : attr.SpeedIndex,
                                       FileMask = attr.FileMask ?? DefaultFileMask
                                   });
                    // Devices declaring no range have Count 0 and add nothing. Each added address
                    // records its device's enum value.
                    address1.AddRange(Enumerable.Range(attr.MinAddress, attr.Count).Select(a => Address(a, (int)it)));
                    address2.AddRange(Enumerable.Range(attr.MinAddress2, attr.Count2).Select(a => Address(a, (int)it)));
                }

                var loaders = DeviceConverter.GetAttribute<CheckBootLoaderAttribute>(it);
                if (loaders != null)
                {
                    // Adds one item per boot loader type, shown by type name. Index is the
                    // protocol position that DeviceConverter.GetBootLoader and GetSettingsData
                    // take.
                    protocols.AddRange(loaders.BootLoaders.Select((t, i) => new ComboValue(t.Name, it) { Index = i }));
                }
            }

            // Devices are sorted by the attribute's list position, not by enum order.
            Device = device.OrderBy(it => it.Index).ToArray();
            Address1 = address1.ToArray();
            Address2 = address2.ToArray();
            Protocols = protocols.ToArray();
        }

        public ComboValue[] Device { get; private set; }

        public ComboValue[] Speed { get; private set; }

        public ComboValue[] Address1 { get; private set; }

        public ComboValue[] Address2 { get; private set; }

        public ComboValue[] Protocols { get; private set; }

        /// <summary>
        /// Порты компьютера, null если их нет.
        /// </summary>
        public ComboValue[] Ports { get; private set; }

        /// <summary>
        /// Перечитывает список портов.
        /// </summary>
        public void RefreshPorts()
        {
            var names = SerialPort.GetPortNames();
            // Index follows the order GetPortNames returns.
            Ports = names.Length == 0 ? null : names.Select((it, i) => new ComboValue(it, it) { Index = i }).ToArray();
        }

        private static ComboValue Address(int address, int device)
        {
            return new ComboValue(address.ToString(), address) { Index = address, AddressIndex = device };
        }
    }
}
