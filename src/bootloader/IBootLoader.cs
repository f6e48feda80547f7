using System.Collections.Generic;

namespace FirmwareApp.bootloader
{
    /// <summary>
    /// Интерфейс загрузчика.
    /// </summary>
    internal interface IBootLoader
    {
        /// <summary>
        /// Пинг.
        /// </summary>
        bool Ping();

        /// <summary>
        /// Проверка типа устройства.
        /// </summary>
        bool CheckDeviceType(DeviceTypes dev);

        /// <summary>
        /// Установка адреса устройства для программирования.
        /// </summary>
        bool SetAddress(byte nAddr);

        /// <summary>
        /// Загрузка команды со страницей для программирования.
        /// </summary>
        bool LoadPageIndex(int nIndex);

        /// <summary>
        /// Загрузка команды с контрольной суммой.
        /// </summary>
        bool LoadCRC(int crc);

        /// <summary>
        /// Загрузка данных для программирования.
        /// </summary>
        bool LoadData(List<byte> buffer, int crc);

        /// <summary>
        /// Получение размера страницы программируемого устройства.
        /// </summary>
        int GetPageSize();
    }
}
