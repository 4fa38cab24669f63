/*
 * Command codes for requests to the earphone, numbered 0x01 to 0x0b, covering node, mode, status
 * and settings access, saving, factory reset and firmware version.
 */
namespace EarPhone
{
    /// <summary>
    /// 命令
    /// </summary>
    internal enum Command
    {
        WriteNode = 0x01,
        ReadNode = 0x02,
        SelectMode = 0x03,

        ReadStatus = 0x04,
        WriteStatus = 0x05,
        CheckConnection = 0x06,

        SaveChanges = 0x07,

        ReadSettings = 0x08,
        WriteSettings = 0x09,

        FactoryReset = 0x0a,          
        
        /// <summary>
        /// 读取固件版本号
        /// </summary>
        ReadFirmwareVersion = 0x0b,           
    }
}
