/*
 * Runs the same bootloader commands as CBootLoader, but every request and reply travels in a fixed
 * 23-byte frame built and parsed by WriteCmd. Each public method passes its command code and
 * arguments as up to three byte lists and gets back the 16 payload bytes of the reply, or null.
 * Null, or a first payload byte other than 0x0d, counts as failure; CheckDeviceType and
 * GetPageSize take their code from payload byte 1. Any exception while reading the reply is turned
 * into null inside WriteCmd.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace FirmwareApp.bootloader
{
    /// <summary>
    /// Класс интерфейса загрузчика.
    /// </summary>
    class CBootLoader172 : IBootLoader
    {
        private const byte OkByte = 0x0d;
        private readonly SerialPort _port;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public CBootLoader172(SerialPort nPort)
        {
            _port = nPort;
        }

        /// <summary>
        /// Проверка типа устройства.
        /// </summary>
        /// <param name="dev">Ожидаемый тип устройства</param>
        /// <returns></returns>
        public bool CheckDeviceType(DeviceTypes dev)
        {
            List<byte> retVal = WriteCmd(new List<byte>{0x06}, new List<byte>());
            // A non-null reply always holds 16 bytes, so index 1 below exists whenever this check
            // passes.
            if (retVal == null || retVal[0] != OkByte )
            {
                MessageBox.Show("Неверный ответ на команду [0x06].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The reported device code is the second payload byte, compared raw with the converted
            // expected type.
            var val = (DeviceEnum) retVal[1];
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
        /// Получение размера страницы программируемого устройства.
        /// </summary>
        /// <returns></returns>
        public int GetPageSize()
        {
            if (!Ping())
            {
                MessageBox.Show("Неверный ответ на команду [0x55].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            List<byte> retVal = WriteCmd(new List<byte> { 0x04 }, new List<byte>());
            if (retVal == null || retVal[0] != OkByte )
            {
                MessageBox.Show("Неверный ответ на команду [0x04].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            var pageSize = 0;
            // Same code-to-size mapping as CBootLoader: 0x04 gives 16 bytes up to 0x08 giving 256,
            // anything else 0.
            switch (retVal[1])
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
            return pageSize;
        }

        /// <summary>
        /// Загрузка команды с контрольной суммой.
        /// </summary>
        /// <param name="crc">Контрольная сумма</param>
        /// <returns></returns>
        public bool LoadCRC(int crc)
        {
            var crc1 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc2 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc3 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc4 = (byte)(crc & 0xff);

            // Command, 0x30 and four checksum bytes lowest first fill all six nPrice bytes, so no
            // padding is added.
            List<byte> retVal = WriteCmd(new List<byte> { 0x03, 0x30, crc1, crc2, crc3, crc4 }, new List<byte> { });
            if (retVal == null || retVal[0] != OkByte )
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
            // Only the low two checksum bytes are used, and the same pair is sent as nError with
            // every chunk.
            var crc1 = (byte)(crc & 0xff);
            crc = crc >> 8;
            var crc2 = (byte)(crc & 0xff);

            // The data goes in 8-byte chunks; a tail shorter than 8 is not sent and stays in the
            // list, so 20 bytes give 2 frames and 4 bytes left over.
            var cntr = buffer.Count/8;
            for (var i = 0; i < cntr; i++)
            {
                // Each chunk's first two bytes follow this four-byte prefix to fill nPrice, and
                // its other six fill nVolume.
                var list1 = new List<byte> { 0x02, 0x30, 0x30, 0x30 };
                var list2 = new List<byte>();
                for (var j = 0; j < 2; j++)
                    list1.Add(buffer[j]);

                for (var j = 0; j < 6; j++) 
                    list2.Add(buffer[j+2]);

                // Removing the sent chunk from the caller's list lets the next pass read again
                // from index 0.
                buffer.RemoveRange(0, 8);

                List<byte> retVal = WriteCmd(list1, list2, new List<byte>{ crc1, crc2 });
                // The first failed chunk ends the loop; chunks already sent have been removed from
                // the caller's list.
                if (retVal == null || retVal[0] != OkByte )
                {
                    return false;
                }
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
            var index1 = (byte)(nIndex & 0xff);
            nIndex = nIndex >> 8;
            var index2 = (byte)(nIndex & 0xff);

            // Command, 0x30 and the index low byte first; WriteCmd pads the remaining two nPrice
            // bytes with 0x30.
            List<byte> retVal = WriteCmd(new List<byte> { 0x01, 0x30, index1, index2 }, new List<byte> { });
            if (retVal == null || retVal[0] != OkByte )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Пинг.
        /// </summary>
        /// <returns></returns>
        public bool Ping()
        {
            List<byte> retVal = WriteCmd(new List<byte> { 0x55 }, new List<byte>());
            if (retVal == null) 
                return false;
            return retVal[0] == OkByte;
        }

        /// <summary>
        /// Установка адреса устройства для программирования.
        /// </summary>
        /// <param name="nAddr">Адрес устройства для программирования</param>
        /// <returns></returns>
        public bool SetAddress(byte nAddr)
        {
            List<byte> retVal = WriteCmd(new List<byte> { 0x05, nAddr }, new List<byte>());
            if (retVal != null)
            {
                if (retVal[0] == OkByte)
                    return true;
            }
            MessageBox.Show("Программирование устройства невозможно.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>
        /// Frame layout: five header bytes, six nPrice, six nVolume, two nError, three trailer
        /// bytes and one checksum byte, 23 in all while the lists are no longer than the padded
        /// sizes, as every caller here keeps them.
        /// </summary>
        private List<byte> WriteCmd(List<byte> nPrice, List<byte> nVolume, List<byte> nError = null)
        {
            // Padding changes the caller's lists; shorter lists are filled up to six bytes with
            // 0x30.
            for (var i = nPrice.Count; i < 6; i++)
                nPrice.Add(0x30);
            for (var i = nVolume.Count; i < 6; i++)
                nVolume.Add(0x30);

            var list = new List<byte>{0x01, 0x30, 0x30, 0x34, 0x02};
            list.AddRange(nPrice);
            list.AddRange(nVolume);

            if (nError == null)
                nError = new List<byte> {0x30, 0x30};
            list.AddRange(nError);
            
            list.AddRange(new byte[] {0x30, 0x30, 0x03});
            
            // The checksum is the XOR of all 22 bytes before it, then XORed with 0x01, so an XOR
            // total of 0x05 is sent as 0x04.
            var crc = 0;
            foreach (var t in list)
            {
                crc = crc ^ t;
            }
            list.Add((byte)(crc ^ 0x01));

            _port.DiscardInBuffer();
            _port.Write(list.ToArray(), 0, list.Count);
            
            try
            {
                // The reply is expected to be exactly 23 bytes; fewer causes a timeout and null,
                // and extra bytes are left for the next DiscardInBuffer to drop.
                var buf = new byte[23];

                for (var i = 0; i < buf.Length; i++)
                {
                    buf[i] = (byte)_port.ReadByte();
                }

                // Only the three marker positions are checked here; index 22 is read but not
                // compared.
                if (buf[0] != 0x01 || buf[4] != 0x02 || buf[21] != 0x03)
                    return null;

                var retVal = new List<byte>();
                // Payload is indexes 5 to 20, so retVal[0] is the reply's first byte after the
                // 0x02 marker.
                for (var i = 5; i < 21; i++)
                    retVal.Add(buf[i]);
                // A 15 ms pause follows each good reply before the next command can be written.
                System.Threading.Thread.Sleep(15);
                return retVal;
            }
            catch{}
            return null;
            
        }
    }
}
