namespace EarPhone.Libs
{
    /// <summary>
    /// The main activity as the shared pages see it: the sender type of its Bluetooth state
    /// messages.
    /// </summary>
    public interface IActivityUtil
    {
    }
}
