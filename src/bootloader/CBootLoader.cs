/*
 * Drives a serial bootloader by writing short raw command packets to the port and reading the
 * reply byte by byte, with 0x0d as the only success answer. Each command first discards pending
 * input so that an old byte is not taken as its reply. CheckDeviceType and GetPageSize read a
 * second byte after the success byte, and GetPageSize pings before asking. Only Ping catches a
 * read timeout; in the other methods a TimeoutException from ReadByte reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace FirmwareApp.bootloader
{
    /// <summary>
    /// Класс интерфейса загрузчика.
    /// </summary>
    class CBootLoader : IBootLoader
    {
        /// <summary>
        /// Every command counts as accepted only when the first byte read back equals this value.
        /// </summary>
        private const byte OkByte = 0x0d;

        /// <summary>
        /// The port is supplied by the constructor and used as it is; nothing here opens, closes or
        /// configures it.
        /// </summary>
        private readonly SerialPort _port;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public CBootLoader(SerialPort nPort)
        {
            _port = nPort;
        }

        /// <summary>
        /// Пинг.
        /// </summary>
        /// <returns></returns>
        public bool Ping()
        {
            try
            {
                _port.DiscardInBuffer();
                _port.Write(new byte[] { 0x55 }, 0, 1);
                // A wrong reply byte and a read timeout both give false; any other exception from
                // the port is not caught.
                return (_port.ReadByte() == OkByte);
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Проверка типа устройства.
        /// </summary>
        /// <param name="dev">Ожидаемый тип устройства</param>
        /// <returns></returns>
        public bool CheckDeviceType(DeviceTypes dev)
        {
            _port.DiscardInBuffer();
            _port.Write(new byte[] { 0x06 }, 0, 1);
            // A first reply byte other than the ok byte fails the check, as a mismatch does.
            if (_port.ReadByte() != OkByte)
            {
                MessageBox.Show("Неверный ответ на команду [0x06].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The second reply byte is the reported device code; a value with no named DeviceEnum
            // member still casts and simply fails the comparison below.
            var val = (DeviceEnum) _port.ReadByte();
            // If the expected type converts to DeviceEnum.None, any reported code is accepted and
            // only the ok byte is checked.
            if (DeviceConverter.Convert(dev) != DeviceEnum.None)
            {
                if (DeviceConverter.Convert(dev) != val)
                {
                    MessageBox.Show("Неверный тип программируемого устройства. - " + ((int) val).ToString("X2") + " - " + ((int) DeviceConverter.Convert(dev)).ToString("X2"), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Установка адреса устройства для программирования.
        /// </summary>
        /// <param name="nAddr">Адрес устройства для программирования</param>
        /// <returns></returns>
        public bool SetAddress(byte nAddr)
        {
            _port.DiscardInBuffer();
            _port.Write(new byte[] { 0x05, nAddr }, 0, 2);
            if (_port.ReadByte() != OkByte)
            {
                MessageBox.Show("Программирование устройства невозможно.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Загрузка команды со страницей для программирования.
        /// </summary>
        /// <param name="nIndex">Индекс страницы</param>
        /// <returns></returns>
        public bool LoadPageIndex(int nIndex)
        {
            _port.DiscardInBuffer();
            // The page index goes out low byte first in two bytes, so 0x0123 is sent as 0x23, 0x01
            // and bits above 16 are dropped.
            var index1 = (byte)(nIndex & 0xff);
            var index2 = (byte)((nIndex >> 8) & 0xff);
            _port.Write(new byte[] { 0x01, index1, index2 }, 0, 3);
            if (_port.ReadByte() != OkByte)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Загрузка команды с контрольной суммой.
        /// </summary>
        /// <param name="crc">Контрольная сумма</param>
        /// <returns></returns>
        public bool LoadCRC(int crc)
        {
            _port.DiscardInBuffer();
            // The checksum is sent as four bytes, lowest first: 0x12345678 goes out as 0x78, 0x56,
            // 0x34, 0x12.
            var crc1 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc2 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc3 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc4 = (byte)(crc & 0xff);
            _port.Write(new byte[] { 0x03, crc1, crc2, crc3, crc4 }, 0, 5);
            if (_port.ReadByte() != OkByte)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Загрузка данных для программирования.
        /// </summary>
        /// <param name="buffer">Данные</param>
        /// <param name="crc">Контрольная сумма</param>
        /// <returns></returns>
        public bool LoadData(List<byte> buffer, int crc)
        {
            _port.DiscardInBuffer();
            // The caller's list is changed in place: the command byte is put at index 0 and the
            // two low checksum bytes are appended, so 0x1234ABCD adds 0xCD, 0xAB and the list
            // afterwards holds the whole frame.
            buffer.Insert(0, 0x02);
            buffer.Add((byte)(crc & 0xff));
            buffer.Add((byte)((crc >> 8) & 0xff));
            _port.Write(buffer.ToArray(), 0, buffer.Count);
            if (_port.ReadByte() != OkByte)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Получение размера страницы программируемого устройства.
        /// </summary>
        /// <returns></returns>
        public int GetPageSize()
        {
            // Ping also discards input, so a failed ping stops here with -1 before the size
            // command is sent.
            if (!Ping())
            {
                MessageBox.Show("Неверный ответ на команду [0x55].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            _port.DiscardInBuffer();
            _port.Write(new byte[] { 0x04 }, 0, 1);
            if (_port.ReadByte() != OkByte)
            {
                MessageBox.Show("Неверный ответ на команду [0x04].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            var pageSize = 0;
            // The size code maps to 16 << (code - 4) bytes, so 0x04 gives 16 and 0x08 gives 256;
            // any other code gives 0.
            switch (_port.ReadByte())
            {
                case 0x04:
                    pageSize = 16;
                    break;

                case 0x05:
                    pageSize = 32;
                    break;

                case 0x06:
                    pageSize = 64;
                    break;

                case 0x07:
                    pageSize = 128;
                    break;

                case 0x08:
                    pageSize = 256;
                    break;
            }
            
            // Callers can tell -1, a failed exchange, apart from 0, an unrecognised size code.
            return pageSize;
        }
    }
}
