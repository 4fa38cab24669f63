using System;
using System.Collections.Generic;

namespace EarPhone.Bluetooth
{
    /// <summary>
    /// 协助管理蓝牙连接
    /// </summary>
    public class BluetoothLESimpleDevice
    {
        /// <summary>
        /// 服务uuid
        /// </summary>
        public String ServiceUUID { get; set; }
        /// <summary>
        /// 写uuid
        /// </summary>
        public String CharacteristicSendUUID { get; set; }
        /// <summary>
        /// 收uuid
        /// </summary>
        public String CharacteristicRecvUUID { get; set; }

        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a dictionary; check before
        /// use.
        /// </summary>
        public Dictionary<string,string> characteristics;
    }
}
