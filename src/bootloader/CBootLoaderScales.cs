/*
 * Runs the same bootloader commands as the other IBootLoader classes through a variable-length
 * frame: 0x01, a command byte of its own, every data byte split into two bytes, 0x03 and an XOR
 * checksum. WriteCmd builds and sends that frame, then reads input until a reply starts with 0x01
 * and ends at the next 0x03, returning the bytes between, or null on any read exception. Each
 * public method treats null or a first returned byte other than 0x0d as failure; reply bytes are
 * compared as received, without joining nibbles.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace FirmwareApp.bootloader
{
    /// <summary>
    /// Класс интерфейса загрузчика.
    /// </summary>
    class CBootLoaderScales : IBootLoader
    {
        /// <summary>
        /// Reply payloads are checked for this byte at index 0; CheckDeviceType and GetPageSize
        /// also read index 1.
        /// </summary>
        private const byte OkByte = 0x0d;

        private readonly SerialPort _port;
        
        /// <summary>
        /// Конструктор.
        /// </summary>
        public CBootLoaderScales(SerialPort nPort)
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
            // With no data the frame is just 0x01, 0x56, 0x03 and checksum 0x55: 0x01^0x56^0x03 is
            // 0x54, then XORed with 0x01.
            List<byte> retVal = WriteCmd(new List<byte>(), 0x56);
            if (retVal == null || retVal[0] != OkByte )
            {
                MessageBox.Show("Неверный ответ на команду [0x06].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The reported device code is the second byte between the reply markers, taken raw.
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

            List<byte> retVal = WriteCmd(new List<byte>(), 0x54);
            if (retVal == null || retVal[0] != OkByte )
            {
                MessageBox.Show("Неверный ответ на команду [0x04].", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            var pageSize = 0;
            // Same code-to-size mapping as the other loaders; an unknown code leaves 0.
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

            // Four checksum bytes, lowest first, become eight encoded bytes in the frame.
            List<byte> retVal = WriteCmd(new List<byte>{ crc1, crc2, crc3, crc4}, 0x53);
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
            // The data goes in 8-byte chunks; a tail shorter than 8 is not sent and stays in the
            // caller's list, which loses each sent chunk.
            var cntr = buffer.Count/8;
            for (var i = 0; i < cntr; i++)
            {
                var list = new List<byte>();
                for (var j = 0; j < 8; j++)
                {
                    list.Add(buffer[j]);    
                }

                // The low two checksum bytes are appended to every chunk, so each frame carries
                // ten data bytes, 20 encoded bytes and 24 bytes in all.
                var crc1 = (byte)(crc & 0xff);
                var crc2 = (byte)((crc >> 8) & 0xff);
                
                list.Add(crc1);
                list.Add(crc2);

                buffer.RemoveRange(0, 8);

                List<byte> retVal = WriteCmd(list, 0x52);
                if (retVal == null || retVal[0] != OkByte )
                {
                    // The first failed chunk ends the upload, with the earlier chunks already
                    // removed from the list.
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
            // Page index low byte first, bits above 16 dropped: 0x0123 is sent as 0x23, 0x01
            // before encoding.
            var index1 = (byte)(nIndex & 0xff);
            nIndex = nIndex >> 8;
            var index2 = (byte)(nIndex & 0xff);

            List<byte> retVal = WriteCmd(new List<byte>{ index1, index2 }, 0x51);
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
            List<byte> retVal = WriteCmd(new List<byte>(), 0xaa);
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
            List<byte> retVal = WriteCmd(new List<byte>(), 0x55);
            if (retVal != null)
            {
                if (retVal[0] == OkByte)
                    return true;
            }
            MessageBox.Show("Программирование устройства невозможно.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        private List<byte> WriteCmd(List<byte> nData, byte nCommand)
        {
            var frame = new List<byte>{0x01, nCommand};

            foreach (var t in nData)
            {
                // High nibble then low nibble, each plus 0x30, so 0xA7 becomes 0x3A, 0x37 and
                // every encoded byte lies in 0x30 to 0x3F, never equal to a marker.
                frame.Add((byte)((t>>4 & 0x0f) + 0x30));
                frame.Add((byte)((t & 0x0f) + 0x30));
            }

            frame.AddRange(new byte[] { 0x03 } );

            // XOR of all frame bytes including both markers, then XORed with 0x01.
            var crc = 0;
            foreach (var t in frame)
            {
                crc = crc ^ t;
            }

            frame.Add((byte)(crc ^ 0x01));

            // Stale input is dropped before sending so the reply scan below starts with fresh
            // bytes.
            _port.DiscardInBuffer();
            _port.Write(frame.ToArray(), 0, frame.Count);
            
            try
            {
                var buffer = new List<byte>();
                var packetBeg = false;
                var packetEnd = false;

                while (!packetEnd)
                {
                    var data = (byte)_port.ReadByte();


                    if (!packetBeg)
                    {
                        // Bytes before the first 0x01 are skipped.
                        if (data != 0x01)
                            continue;
                        packetBeg = true;
                    }
                    // The first 0x03 after the start ends the reply, so a 0x03 inside the payload
                    // cuts it short; without any 0x03, ReadByte waits until the port's read
                    // timeout throws, or indefinitely if that timeout is infinite.
                    if (!packetEnd && data == 0x03)
                    {
                        packetEnd = true;
                    }
                    buffer.Add(data);
                }

                if (buffer[0] != 0x01 || buffer[buffer.Count - 1] != 0x03)
                    return null;

                // Both markers are left out; bytes after the 0x03 stay in the input buffer until
                // the next DiscardInBuffer.
                var list = new List<byte>();
                for (var i = 1; i < buffer.Count - 1; i++)
                    list.Add(buffer[i]);
                // A 25 ms pause follows each good reply before the next command can be written.
                Thread.Sleep(25);
                return list;
            }
            catch{}
            return null;
        }

    }
}
