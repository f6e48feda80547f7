/*
 * Registers this program as the opener of firmware files, and removes that registration, under the
 * current user's Software\Classes key, so only per-user registry entries change. Associate writes
 * one program entry with an open command and points each listed extension at it. Remove and
 * RemoveAll undo that.
 */
using Microsoft.Win32;

namespace FirmwareApp
{
    /// <summary>
    /// Связь файлов прошивки с программой в реестре текущего пользователя.
    /// </summary>
    internal static class FileAssociation
    {
        private const string Classes = @"Software\Classes";

        private const string ProgId = "FirmwareApp.Firmware";

        private static readonly string[] Extensions = { ".hex", ".bin", ".s380" };

        /// <summary>
        /// Регистрирует программу для открытия файлов прошивки.
        /// </summary>
        /// <param name="description">Описание типа файла</param>
        /// <param name="exePath">Путь к программе</param>
        public static void Associate(string description, string exePath)
        {
            using (var classes = Registry.CurrentUser.CreateSubKey(Classes))
            {
                using (var prog = classes.CreateSubKey(ProgId))
                {
                    prog.SetValue("", string.IsNullOrEmpty(description) ? "Файл прошивки" : description);
                    using (var command = prog.CreateSubKey(@"shell\open\command"))
                    {
                        // Both parts are quoted so paths with spaces survive. The shell replaces
                        // %1 with the opened file's path.
                        command.SetValue("", "\"" + exePath + "\" \"%1\"");
                    }
                }

                foreach (var ext in Extensions)
                {
                    using (var key = classes.CreateSubKey(ext))
                    {
                        // Any association the extension had before is overwritten.
                        key.SetValue("", ProgId);
                    }
                }
            }
        }

        /// <summary>
        /// Удаляет расширения, указывающие на программу.
        /// </summary>
        public static void Remove()
        {
            using (var classes = Registry.CurrentUser.CreateSubKey(Classes))
            {
                foreach (var ext in Extensions)
                {
                    // The key is opened read-only and disposed at the end of this block, before
                    // the delete below runs.
                    using (var key = classes.OpenSubKey(ext))
                    {
                        // Extensions that now point at another program, or that have no key, are
                        // left alone.
                        if (key == null || ProgId != key.GetValue("") as string)
                        {
                            continue;
                        }
                    }

                    // Passing false means a missing key raises no error.
                    classes.DeleteSubKeyTree(ext, false);
                }
            }
        }

        /// <summary>
        /// Удаляет расширения и запись программы.
        /// </summary>
        public static void RemoveAll()
        {
            Remove();
            using (var classes = Registry.CurrentUser.CreateSubKey(Classes))
            {
                // The program entry is deleted only after the extensions pointing at it are gone.
                classes.DeleteSubKeyTree(ProgId, false);
            }
        }
    }
}
