using System.IO.Ports;
using System.Windows.Forms;

namespace FirmwareApp
{
    /// <summary>
    /// Перечисление поддерживаемых устройств.
    /// </summary>
    public enum DeviceEnum
    {
        /// <summary>
        /// Marks a device type with no fixed code; CheckDeviceType then skips the type comparison.
        /// </summary>
        None = 0xff,
        /// <summary>
        /// USB концентратор Master Firmware Ver {X}
        /// </summary>
        KoncMaster_vX = 0x11,
        /// <summary>
        /// USB концентратор Slave Firmware Ver {8.X.X}
        /// </summary>
        slave8_XX = 0x12,
        /// <summary>
        /// КОНТРОЛЛЕР ТРК Firmware Ver {X}
        /// </summary>
        KoncCenstarGazKit_vX = 0x12,

        /// <summary>
        /// Контроллер ТРК Master Firmware GLOBAL Temp
        /// </summary>
        ControllerFuelGlobal_SlaverTemp = 0x14,

        /// <summary>
        /// Контроллер ТРК Master Firmware GLOBAL ТРК
        /// </summary>
        ControllerFuelGlobal_SlaverTRK = 0x15,

        /// <summary>
        /// Контроллер ТРК Master Firmware GLOBAL Master
        /// </summary>
        ControllerFuelGlobal_Master = 0x16,

        /// <summary>
        /// TK Master Firmware Ver {X}
        /// </summary>
        ControllerFuel_Master = 0x17,

        /// <summary>
        /// TK Slave ТРК Firmware Ver {X}
        /// </summary>
        ControllerFuel_SlaverTRK = 0x18,

        /// <summary>
        /// Device codes are cast straight from the byte the device reports, so the numeric values
        /// must match the firmware.
        /// </summary>
        UZSG_1 = 0x21,

        UZSG_2 = 0x22,

        /// <summary>
        /// Контроллер ТРК Lanfeng
        /// </summary>
        Lanfeng = 0x23,

        /// <summary>
        /// Концентратор HUB RS232
        /// </summary>
        HubRS232 = 0x25,

        /// <summary>
        /// Эмулятор ТРК Искра 1.72
        /// </summary>
        Iskra172 = 0x26,

        /// <summary>
        /// Эмулятор ТРК Искра 1.72(Все)
        /// </summary>
        Iskra172_All = 0x27,

        /// <summary>
        ///  Контроллер ТРК Технопроект
        /// </summary>
        CallalioTexno,

        /// <summary>
        /// Контроллер ТРК АСУ Весы
        /// </summary>
        CallalioScales,
        
        /// <summary>
        ///  Контроллер ALLATRO-ТРК Main
        /// </summary>
        CallalioBoardMain = 0x30,

        /// <summary>
        /// Контроллер ALLATRO-ТРК Slave
        /// </summary>
        CallalioBoardSlave = 0x31,
    }

    /// <summary>
    /// Перечисление поддерживаемых устройств для программирования.
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>
        /// Тупо USB кабель для программатора.
        /// </summary>
        [DeviceType("USB контроллер", DeviceEnum.None, 0)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UsbController,

        /// <summary>
        /// Devices with DeviceEnum.None in this attribute skip the device type check.
        /// </summary>
        [DeviceType("Терминал ALLATRO(COM)", DeviceEnum.None, 1, 2)]
        [Programming(typeof(FirmwareApp.device.CTBR))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        Terminal,

        [DeviceType("Считыватель ДК", DeviceEnum.None, 2, 3)]
        [Programming(typeof(FirmwareApp.device.CSDC))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        Sdc,

        /// <summary>
        /// Has no DeviceType attribute, unlike the other members.
        /// </summary>
        [Programming(typeof(FirmwareApp.device.CPOS530))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        PosS530,

        #region DalmeVel

        /// <summary>
        /// USB концентратор Slave
        /// </summary>
        [DeviceType("USB концентратор Slave", DeviceEnum.slave8_XX, 3, 0, 8)]
        [Programming(typeof(FirmwareApp.device.CUsbSPSlave))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UsbConcentratorSlave,

        [DeviceType("POS ALLATRO S380", DeviceEnum.None, 4, 8, "Файлы прошивки (*.s380)|*.s380")]
        [Programming(typeof(FirmwareApp.device.CPOS380))]
        [ReadInformation(false)]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        PosS380,
        #endregion

        #region 1.72

        /// <summary>
        /// USB концентратор 1.72 Master
        /// </summary>
        [DeviceType("USB концентратор 1.72 Master", DeviceEnum.None, 7, 0, 1)]
        [Programming(typeof(FirmwareApp.device.CUsbSP172))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UsbConcentrator172Master,

        /// <summary>
        /// USB концентратор Master
        /// </summary>
        [DeviceType("USB концентратор Master", DeviceEnum.KoncMaster_vX, 6)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UsbConcentratorMaster,

        /// <summary>
        /// USB концентратор 1.72 Slave
        /// </summary>
        [DeviceType("USB концентратор 1.72 Slave", DeviceEnum.None, 8, 0, 8)]
        [Programming(typeof(FirmwareApp.device.CUsbSP172))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UsbConcentrator172Slave,
        #endregion

        #region Controller
        /// <summary>
        /// TK Global Master
        /// </summary>
        [DeviceType("TK Global Master", DeviceEnum.ControllerFuelGlobal_Master, 9)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        TKGlobalMaster,

        /// <summary>
        /// TK Global Slave ТРК
        /// </summary>
        [DeviceType("TK Global Slave ТРК", DeviceEnum.ControllerFuelGlobal_SlaverTRK, 11, 0, 1)]
        [Programming(typeof(FirmwareApp.device.CUsbSPSlave))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        TKGlobalSlaveTRK,

        /// <summary>
        /// TK Global Slave Температура
        /// </summary>
        [DeviceType("TK Global Slave Температура", DeviceEnum.ControllerFuelGlobal_SlaverTemp, 10, 1, 1)]
        [Programming(typeof(FirmwareApp.device.CUsbSPSlave))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        TKGlobalSlaveTemp,

        /// <summary>
        /// Sits between other device types; moving it changes the numeric values of every member
        /// after it.
        /// </summary>
        None,
        /// <summary>
        /// TK Master
        /// </summary>
        [DeviceType("TK Master", DeviceEnum.ControllerFuel_Master, 12)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        TKMaster,

        /// <summary>
        /// TK Slave ТРК
        /// </summary>
        [DeviceType("TK Slave ТРК", DeviceEnum.ControllerFuel_SlaverTRK, 13, 0, 1)]
        [Programming(typeof(FirmwareApp.device.CUsbSPSlave))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        TKSlave,

        /// <summary>
        /// Контроллер УЗСГ-1
        /// </summary>
        [DeviceType("Контроллер УЗСГ-1", DeviceEnum.UZSG_1, 14)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UZSG,

        /// <summary>
        /// Контроллер УЗСГ-2
        /// </summary>
        [DeviceType("Контроллер УЗСГ-2", DeviceEnum.UZSG_2, 15)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        UZSG2,

        /// <summary>
        /// Контроллер ТРК Lanfeng
        /// </summary>
        [DeviceType("Контроллер ТРК Lanfeng", DeviceEnum.Lanfeng, 16, 0, 32, SpeedIndex = 2)]
        [Programming(typeof(FirmwareApp.device.CLanfeng))]
        [SpeedData(2400, 4800, 9600)]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        Lanfeng,

        /// <summary>
        /// Has no PortSettingsData attribute, unlike its neighbours.
        /// </summary>
        [DeviceType("Концентратор HUB RS232", DeviceEnum.HubRS232, 17, 0, 16)]
        [Programming(typeof(FirmwareApp.device.CLanfengHUB))]
        HUBRS232,

        /// <summary>
        /// Контроллер ТРК Искра 1.72
        /// </summary>
        [DeviceType("Эмулятор ТРК Искра 1.72", DeviceEnum.Iskra172, 18)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        Iskra172,

        /// <summary>
        /// Контроллер ТРК Искра 1.72 (Все)
        /// </summary>
        [DeviceType("Эмулятор ТРК Искра 1.72 (Все)", DeviceEnum.Iskra172_All, 19)]
        [Programming(typeof(FirmwareApp.device.CUsbSPMaster))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        Iskra172_All,

        /// <summary>
        ///  Контроллер ТРК Технопроект
        /// </summary>
        [DeviceType("Контроллер ТРК Технопроект", DeviceEnum.CallalioTexno, 20, 0, 32)]
        [Programming(typeof(FirmwareApp.device.CCallalioTexno))]
        [CheckBootLoader(typeof(FirmwareApp.bootloader.CBootLoader), typeof(FirmwareApp.bootloader.CBootLoader172))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        [SpeedDataLoader(57600, 2400, 4800, 9600, 19200, 115200)]
        CallalioTexno,

        /// <summary>
        /// Контроллер ТРК АСУ Весы
        /// </summary>
        [DeviceType("Контроллер ТРК АСУ Весы", DeviceEnum.CallalioScales, 21, 0, 1)]
        [Programming(typeof(FirmwareApp.device.CCallalioScales))]
        [CheckBootLoader(typeof(FirmwareApp.bootloader.CBootLoader), typeof(FirmwareApp.bootloader.CBootLoaderScales))]
        [PortSettingsData(typeof(PortSettingsDataAttribute.SpaceTwoPortSettings), typeof(PortSettingsDataAttribute.SpaceTwoPortSettings))]
        [SpeedDataLoader(9600)]
        CallalioScales,

        /// <summary>
        ///  Контроллер ALLATRO-ТРК Main
        /// </summary>
        [DeviceType("Контроллер ALLATRO-ТРК Main", DeviceEnum.CallalioBoardMain, 22, 1, 15)]
        [Programming(typeof(FirmwareApp.device.CSNCBoardMain))]
        [SpeedData(2400, 4800, 9600)]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        CALLALIOMainBoard,

        /// <summary>
        /// Контроллер ALLATRO-ТРК Slave
        /// </summary>
        [DeviceType("Контроллер ALLATRO-ТРК Slave", DeviceEnum.CallalioBoardSlave, 23, 1, 15, MinAddress2 = 1, Count2 = 4)]
        [Programming(typeof(FirmwareApp.device.CSNCBoardMain))]
        [SpeedData(2400, 4800, 9600)]
        [PortSettingsData(typeof(PortSettingsDataAttribute.DefaultPortSettings))]
        CALLALIOSlaveBoard,
        #endregion
    }
}

namespace FirmwareApp.device
{
    internal interface IDevice
    {
        /// <summary>
        /// Returns whether programming succeeded; nAddress is the device address to program.
        /// </summary>
        bool Programming(SerialPort serial, byte nAddress, ComboValue protocol);
    }
}
