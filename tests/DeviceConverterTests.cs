/*
 * Checks DeviceConverter's lookups against the attributes of actual DeviceTypes members. It covers
 * firmware type mapping in both directions, boot loader choice by protocol index, port settings
 * with their fallback, and the loader search speeds.
 */
using System.IO.Ports;
using FirmwareApp.bootloader;
using Xunit;

namespace FirmwareApp.Tests
{
    public class DeviceConverterTests
    {
        [Fact]
        public void MapsDevicesBootLoadersPortSettingsAndSpeeds()
        {
            Assert.Equal(DeviceEnum.KoncMaster_vX, DeviceConverter.Convert(DeviceTypes.UsbConcentratorMaster));
            Assert.Equal(DeviceEnum.None, DeviceConverter.Convert(DeviceTypes.PosS530));
            Assert.Equal(DeviceTypes.Iskra172, DeviceConverter.Convert(DeviceEnum.Iskra172));
            // The reverse mapping returns the first member, in enum value order, that carries this
            // firmware type.
            Assert.Equal(DeviceTypes.UsbConcentratorSlave, DeviceConverter.Convert(DeviceEnum.KoncCenstarGazKit_vX));
            Assert.Equal(DeviceTypes.None, DeviceConverter.Convert(DeviceEnum.None));
            // A firmware type that no member carries falls through the loop to None.
            Assert.Equal(DeviceTypes.None, DeviceConverter.Convert((DeviceEnum)0x40));

            using (var port = new SerialPort())
            {
                Assert.IsType<CBootLoader>(DeviceConverter.GetBootLoader(DeviceTypes.Lanfeng, port, 0));
                Assert.IsType<CBootLoader>(DeviceConverter.GetBootLoader(DeviceTypes.CallalioScales, port, 0));
                // Index 1 picks the second type listed in the boot loader attribute.
                Assert.IsType<CBootLoaderScales>(DeviceConverter.GetBootLoader(DeviceTypes.CallalioScales, port, 1));
                Assert.IsType<CBootLoader172>(DeviceConverter.GetBootLoader(DeviceTypes.CallalioTexno, port, 1));
            }

            var space = DeviceConverter.GetSettingsData(DeviceTypes.CallalioScales, 1);
            Assert.Equal(Parity.Space, space.Parity);
            Assert.Equal(StopBits.Two, space.StopBits);
            Assert.Equal(8, space.DataBit);
            // Protocol 5 is past the settings array and falls back to its first entry, which
            // therefore also has Space parity.
            Assert.Equal(Parity.Space, DeviceConverter.GetSettingsData(DeviceTypes.CallalioScales, 5).Parity);
            Assert.Equal(Parity.None, DeviceConverter.GetSettingsData(DeviceTypes.CallalioTexno, 1).Parity);
            Assert.Equal(StopBits.One, DeviceConverter.GetSettingsData(DeviceTypes.HUBRS232, 0).StopBits);

            // Speeds come from the loader attribute first, then the device attribute, then the
            // 57600 fallback.
            Assert.Equal(new[] { 9600 }, DeviceConverter.GetSpeeds(DeviceTypes.CallalioScales, null));
            Assert.Equal(new[] { 2400, 4800, 9600 }, DeviceConverter.GetSpeeds(DeviceTypes.Lanfeng, null));
            Assert.Equal(new[] { 57600 }, DeviceConverter.GetSpeeds(DeviceTypes.UsbConcentratorMaster, null));
        }
    }
}
