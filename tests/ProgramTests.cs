/*
 * Tests FileAssociation against the real HKEY_CURRENT_USER Software\Classes keys, and the private
 * Program.MakeCmd through reflection. Associate links each extension to the FirmwareApp.Firmware
 * key, Remove clears only the extensions that still point there, and RemoveAll also removes that
 * key. Each test ends by removing what it wrote.
 */
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace FirmwareApp.Tests
{
    /// <summary>
    /// The file association and the command-line switches.
    /// </summary>
    public class ProgramTests
    {
        private static readonly string[] Extensions = { ".hex", ".bin", ".s380" };

        /// <summary>
        /// Reads a key's default value; null means either the key or its default value is absent.
        /// </summary>
        private static object Value(string key)
        {
            using (var found = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + key))
            {
                return found == null ? null : found.GetValue("");
            }
        }

        private static bool MakeCmd(params string[] args)
        {
            var method = typeof(MainForm).Assembly.GetType("FirmwareApp.Program").GetMethod("MakeCmd", BindingFlags.Static | BindingFlags.NonPublic);
            // The arguments array is wrapped as the single element of the parameter array, so
            // MakeCmd receives it as its one string[] parameter.
            return (bool)method.Invoke(null, new object[] { args });
        }

        [Fact]
        public void AssociateRemoveAndRemoveAllLeaveTheirEntries()
        {
            // An empty description makes Associate fall back to the default text checked two lines
            // below.
            FileAssociation.Associate("", "/opt/fw/FirmwareApp.exe");
            Assert.Equal("\"/opt/fw/FirmwareApp.exe\" \"%1\"", Value(@"FirmwareApp.Firmware\shell\open\command"));
            Assert.Equal("Файл прошивки", Value("FirmwareApp.Firmware"));
            foreach (var ext in Extensions)
            {
                Assert.Equal("FirmwareApp.Firmware", Value(ext));
            }

            // An extension that another program has taken is not removed.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.bin"))
            {
                key.SetValue("", "Other.Program");
            }

            // Remove leaves .bin alone because its value no longer names this program's key.
            FileAssociation.Remove();
            Assert.Null(Value(".hex"));
            Assert.Null(Value(".s380"));
            Assert.Equal("Other.Program", Value(".bin"));
            // Remove keeps the program's own key; only RemoveAll deletes it.
            Assert.NotNull(Value("FirmwareApp.Firmware"));

            FileAssociation.RemoveAll();
            Assert.Null(Value("FirmwareApp.Firmware"));
            // A second RemoveAll, with nothing left to remove, must not throw.
            FileAssociation.RemoveAll();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.bin");
        }

        [Fact]
        public void RemoveSwitchesActAndEndTheStart()
        {
            FileAssociation.Associate("Прошивка", "/opt/fw/FirmwareApp.exe");
            // True means the switch was handled and the start ends; -r acts like Remove, so the
            // key and its description stay.
            Assert.True(MakeCmd("", "-r"));
            Assert.Null(Value(".hex"));
            Assert.Equal("Прошивка", Value("FirmwareApp.Firmware"));

            Assert.True(MakeCmd("-rf"));
            Assert.Null(Value("FirmwareApp.Firmware"));
            // -removeforce still returns true when nothing is left to remove.
            Assert.True(MakeCmd("-removeforce"));

            // An unknown switch returns false, so the start goes on.
            Assert.False(MakeCmd("-x", "firmware.hex"));
        }
    }
}
