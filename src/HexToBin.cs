/*
 * Parses an Intel HEX file record by record into an address-to-byte map, then writes the covered
 * span as a flat binary file. Each address is the 16-bit record offset plus a base set by segment
 * or linear address records. The binary starts at the lowest written address, and gaps between
 * records are filled with 0xFF. ConvertFile must succeed before TempBinFile holds the image.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FirmwareApp
{
    /// <summary>
    /// Преобразование файла Intel HEX во временный двоичный файл.
    /// </summary>
    internal class HexToBin
    {
        private readonly string _file;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="file">Файл hex</param>
        /// <param name="folder">Папка для временного файла</param>
        public HexToBin(string file, string folder)
        {
            _file = file;
            TempBinFile = folder + "temp.bin";
        }

        /// <summary>
        /// Временный двоичный файл.
        /// </summary>
        public string TempBinFile { get; private set; }

        /// <summary>
        /// Преобразование; false при ошибке формата.
        /// </summary>
        public bool ConvertFile()
        {
            var image = new SortedDictionary<long, byte>();
            long baseAddress = 0;
            try
            {
                foreach (var text in File.ReadAllLines(_file))
                {
                    var line = text.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // A record is a colon followed by an even number of hex digits, so a valid
                    // line has odd length.
                    if (line[0] != ':' || line.Length % 2 == 0)
                    {
                        return false;
                    }

                    // Integer halving drops the colon: 11 characters give 5 bytes.
                    var bytes = new byte[line.Length / 2];
                    for (var i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber);
                    }

                    // Запись: длина, адрес (2 байта), тип, данные, контрольная сумма.
                    if (bytes.Length < 5 || bytes.Length != bytes[0] + 5 || bytes.Sum(b => b) % 256 != 0)
                    {
                        return false;
                    }

                    // Example: :0400100001020304E2 has length 4, offset 0x0010, type 00 and four
                    // data bytes. Its bytes sum to 0x100, so the checksum test passes.
                    var address = (bytes[1] << 8) | bytes[2];
                    switch (bytes[3])
                    {
                        case 0x00:
                            for (var i = 0; i < bytes[0]; i++)
                            {
                                // A later record for the same address overwrites the earlier byte.
                                image[baseAddress + address + i] = bytes[4 + i];
                            }

                            break;

                        case 0x02:
                            // Type 02 sets a segment base: 0x1000 times 16 gives 0x10000.
                            baseAddress = ((bytes[4] << 8) | bytes[5]) * 16L;
                            break;

                        case 0x04:
                            // Type 04 sets the upper 16 bits: 0x0001 gives 0x10000.
                            baseAddress = (long)((bytes[4] << 8) | bytes[5]) << 16;
                            break;
                    }

                    // Type 01 ends the file and later lines are not read; record types other than
                    // 00, 01, 02 and 04 are skipped.
                    if (bytes[3] == 0x01)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Unreadable files and non-hex digits land here and count as a format failure.
                return false;
            }

            // An empty image yields a zero-length file.
            var start = image.Count == 0 ? 0 : image.Keys.First();
            var end = image.Count == 0 ? 0 : image.Keys.Last() + 1;
            var bin = Enumerable.Repeat((byte)0xFF, (int)(end - start)).ToArray();
            foreach (var it in image)
            {
                bin[it.Key - start] = it.Value;
            }

            // Writing happens outside the try, so a write error propagates instead of returning
            // false.
            File.WriteAllBytes(TempBinFile, bin);
            return true;
        }
    }
}
