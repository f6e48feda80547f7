using System;
using System.IO.Ports;
using FirmwareApp.device;

namespace FirmwareApp
{
    /// <summary>
    /// Описание устройства в списке устройств.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class DeviceTypeAttribute : Attribute
    {
        public DeviceTypeAttribute(string name, DeviceEnum type, int index)
        {
            Name = name;
            Type = type;
            Index = index;
            SpeedIndex = -1;
        }

        public DeviceTypeAttribute(string name, DeviceEnum type, int index, int speedIndex)
            : this(name, type, index)
        {
            SpeedIndex = speedIndex;
        }

        public DeviceTypeAttribute(string name, DeviceEnum type, int index, int speedIndex, string fileMask)
            : this(name, type, index, speedIndex)
        {
            FileMask = fileMask;
        }

        public DeviceTypeAttribute(string name, DeviceEnum type, int index, int minAddress, int count)
            : this(name, type, index)
        {
            MinAddress = minAddress;
            Count = count;
        }

        /// <summary>
        /// Название устройства.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Тип устройства в прошивке.
        /// </summary>
        public DeviceEnum Type { get; private set; }

        /// <summary>
        /// Позиция в списке устройств.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Индекс скорости (-1 - последняя скорость списка).
        /// </summary>
        public int SpeedIndex { get; set; }

        /// <summary>
        /// Маска файлов прошивки.
        /// </summary>
        public string FileMask { get; private set; }

        /// <summary>
        /// Первый адрес устройства.
        /// </summary>
        public int MinAddress { get; private set; }

        /// <summary>
        /// Количество адресов устройства.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Первый адрес пистолета.
        /// </summary>
        public int MinAddress2 { get; set; }

        /// <summary>
        /// Количество адресов пистолета.
        /// </summary>
        public int Count2 { get; set; }
    }

    /// <summary>
    /// Класс перевода устройства в режим программирования.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class ProgrammingAttribute : Attribute
    {
        private readonly Type _device;

        public ProgrammingAttribute(Type device)
        {
            _device = device;
        }

        /// <summary>
        /// Новый экземпляр класса устройства.
        /// </summary>
        public IDevice Device
        {
            get { return (IDevice)Activator.CreateInstance(_device); }
        }
    }

    /// <summary>
    /// Читать ли размер страницы из загрузчика после перевода в режим программирования.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class ReadInformationAttribute : Attribute
    {
        public ReadInformationAttribute(bool readInfo)
        {
            ReadInfo = readInfo;
        }

        public bool ReadInfo { get; private set; }
    }

    /// <summary>
    /// Настройки порта, по одному типу на протокол.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class PortSettingsDataAttribute : Attribute
    {
        public PortSettingsDataAttribute(params Type[] settings)
        {
            Settings = settings;
        }

        public Type[] Settings { get; private set; }

        /// <summary>
        /// Без чётности, 8 бит, один стоповый бит.
        /// </summary>
        public class DefaultPortSettings
        {
            public DefaultPortSettings()
            {
                Parity = Parity.None;
                DataBit = 8;
                StopBits = StopBits.One;
            }

            public Parity Parity { get; protected set; }

            public int DataBit { get; protected set; }

            public StopBits StopBits { get; protected set; }
        }

        /// <summary>
        /// Чётность Space, 8 бит, два стоповых бита.
        /// </summary>
        public class SpaceTwoPortSettings : DefaultPortSettings
        {
            public SpaceTwoPortSettings()
            {
                Parity = Parity.Space;
                StopBits = StopBits.Two;
            }
        }
    }

    /// <summary>
    /// Загрузчики устройства, по одному на протокол.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class CheckBootLoaderAttribute : Attribute
    {
        public CheckBootLoaderAttribute(params Type[] bootLoaders)
        {
            BootLoaders = bootLoaders;
        }

        public Type[] BootLoaders { get; private set; }
    }

    /// <summary>
    /// Скорости устройства.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class SpeedDataAttribute : Attribute
    {
        public SpeedDataAttribute(params int[] speeds)
        {
            Speeds = speeds;
        }

        public int[] Speeds { get; private set; }
    }

    /// <summary>
    /// Скорости загрузчика устройства.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class SpeedDataLoaderAttribute : Attribute
    {
        public SpeedDataLoaderAttribute(params int[] speeds)
        {
            Speeds = speeds;
        }

        public int[] Speeds { get; private set; }
    }
}
