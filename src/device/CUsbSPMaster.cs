using System.IO.Ports;

namespace FirmwareApp.device
{
    /// <summary>
    /// Перевод устройства в режим программирования.
    /// </summary>
    internal class CUsbSPMaster : IDevice
    {
        /// <summary>
        /// Ответ устройства, перешедшего в режим программирования.
        /// </summary>
        private const byte OkByte = 0x0d;

        /// <summary>
        /// Команда перехода в режим программирования: 0x07 и адрес устройства. Если устройство не
        /// отвечает, TimeoutException уходит вызывающему.
        /// </summary>
        public bool Programming(SerialPort serial, byte nAddress, ComboValue protocol)
        {
            serial.DiscardInBuffer();
            serial.Write(new byte[] { 0x07, nAddress }, 0, 2);
            return serial.ReadByte() == OkByte;
        }
    }
}
