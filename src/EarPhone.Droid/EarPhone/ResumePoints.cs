/*
 * Numbered stages of a download, from data transfer and validation through to commit.
 */
namespace EarPhone
{
    /// <summary>
    /// 下载阶段
    /// </summary>
    internal enum ResumePoints
    {
        DATA_TRANSFER    = 0,
        VALIDATION       = 1,

        TRANSFER_COMPLETE = 2,

        IN_PROGRESS       = 3,
        COMMIT            = 4
    }
}
