/*
 * Reads the attributes placed on DeviceTypes members and turns them into firmware device types,
 * boot loader objects, port settings and search speeds. Every lookup goes through GetAttribute. A
 * member without the wanted attribute gets a default instead: DeviceEnum.None, CBootLoader,
 * DefaultPortSettings or 57600 baud. The protocol index picks one entry from the per-protocol
 * attribute arrays. This is the same position that Settings stores in each protocol item's Index.
 */
using System;
using System.IO.Ports;
using FirmwareApp.bootloader;

namespace FirmwareApp
{
    /// <summary>
    /// Чтение атрибутов перечисления DeviceTypes.
    /// </summary>
    internal static class DeviceConverter
    {
        /// <summary>
        /// Атрибут члена перечисления или null.
        /// </summary>
        public static T GetAttribute<T>(DeviceTypes dev) where T : Attribute
        {
            // A value with no named member turns into a number string, so GetField finds no field
            // and null is returned.
            var field = typeof(DeviceTypes).GetField(dev.ToString());
            return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
        }

        /// <summary>
        /// Тип устройства в прошивке.
        /// </summary>
        public static DeviceEnum Convert(DeviceTypes dev)
        {
            var attr = GetAttribute<DeviceTypeAttribute>(dev);
            return attr == null ? DeviceEnum.None : attr.Type;
        }

        /// <summary>
        /// Первое устройство с данным типом прошивки.
        /// </summary>
        public static DeviceTypes Convert(DeviceEnum dev)
        {
            if (dev == DeviceEnum.None)
            {
                return DeviceTypes.None;
            }

            // Enum.GetValues returns members in ascending value order, so when several devices
            // carry one firmware type the lowest member wins.
            foreach (DeviceTypes it in Enum.GetValues(typeof(DeviceTypes)))
            {
                var attr = GetAttribute<DeviceTypeAttribute>(it);
                if (attr != null && attr.Type == dev)
                {
                    return it;
                }
            }

            return DeviceTypes.None;
        }

        /// <summary>
        /// Загрузчик устройства для выбранного протокола.
        /// </summary>
        public static IBootLoader GetBootLoader(DeviceTypes dev, SerialPort port, int protocol)
        {
            var attr = GetAttribute<CheckBootLoaderAttribute>(dev);
            if (attr == null)
            {
                return new CBootLoader(port);
            }

            // The protocol index is used as is, so an index past the end of BootLoaders throws
            // IndexOutOfRangeException. Each listed type needs a constructor taking a SerialPort.
            return (IBootLoader)Activator.CreateInstance(attr.BootLoaders[protocol], port);
        }

        /// <summary>
        /// Настройки порта для выбранного протокола.
        /// </summary>
        public static PortSettingsDataAttribute.DefaultPortSettings GetSettingsData(DeviceTypes dev, int protocol)
        {
            var attr = GetAttribute<PortSettingsDataAttribute>(dev);
            if (attr == null)
            {
                return new PortSettingsDataAttribute.DefaultPortSettings();
            }

            // Unlike the boot loader lookup, a protocol past the end falls back to the first
            // settings type. For example, protocol 5 on a device with two entries uses
            // Settings[0].
            var type = protocol < attr.Settings.Length ? attr.Settings[protocol] : attr.Settings[0];
            return (PortSettingsDataAttribute.DefaultPortSettings)Activator.CreateInstance(type);
        }

        public static ProgrammingAttribute GetProgrammingAttribute(DeviceTypes dev)
        {
            return GetAttribute<ProgrammingAttribute>(dev);
        }

        public static ReadInformationAttribute GetReadInformationAttribute(DeviceTypes dev)
        {
            return GetAttribute<ReadInformationAttribute>(dev);
        }

        /// <summary>
        /// Скорости, на которых ищется загрузчик.
        /// </summary>
        public static int[] GetSpeeds(DeviceTypes dev, ComboValue protocol)
        {
            // Boot loader speeds take priority over the device's own speeds.
            var loader = GetAttribute<SpeedDataLoaderAttribute>(dev);
            if (loader != null)
            {
                return loader.Speeds;
            }

            var speeds = GetAttribute<SpeedDataAttribute>(dev);
            return speeds != null ? speeds.Speeds : new[] { 57600 };
        }
    }
}
