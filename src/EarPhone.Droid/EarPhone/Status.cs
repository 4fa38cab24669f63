/*
 * Response status codes: 0x00 is SUCCESS and 0x01 to 0x06 name the other outcomes a request can
 * report.
 */
namespace EarPhone
{
    /// <summary>
    /// 响应状态
    /// </summary>
    internal enum Status
    {
        SUCCESS                 = 0x00,
        NOT_SUPPORTED           = 0x01,
        NOT_AUTHENTICATED       = 0x02,
        INSUFFICIENT_RESOURCES  = 0x03,
        AUTHENTICATING          = 0x04,
        INVALID_PARAMETER       = 0x05,
        INCORRECT_STATE         = 0x06,     
    }
}
