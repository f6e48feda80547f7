namespace FirmwareApp.device
{
    /// <summary>
    /// Перевод устройства в режим программирования командой CUsbSPMaster.
    /// </summary>
    internal class CCallalioScales : CUsbSPMaster
    {
    }
}
