/*
 * Groups a command value with an integer offset and length.
 */
namespace EarPhone
{
    internal struct CommandParseResult
    {
        public int command;
        public int offset;
        public int length;
    }

}
