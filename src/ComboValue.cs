namespace FirmwareApp
{
    /// <summary>
    /// Элемент выпадающего списка.
    /// </summary>
    public class ComboValue
    {
        private readonly string _text;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="text">Отображаемый текст</param>
        /// <param name="value">Значение</param>
        public ComboValue(string text, object value)
        {
            _text = text;
            Value = value;
        }

        /// <summary>
        /// Значение.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Индекс, который сохраняется в настройках.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Устройство, к которому относится адрес (-1 - общий адрес).
        /// </summary>
        public int AddressIndex { get; set; }

        /// <summary>
        /// Индекс скорости устройства.
        /// </summary>
        public int SpeedIndex { get; set; }

        /// <summary>
        /// Маска файлов прошивки устройства.
        /// </summary>
        public string FileMask { get; set; }

        public override string ToString()
        {
            return _text;
        }
    }
}
