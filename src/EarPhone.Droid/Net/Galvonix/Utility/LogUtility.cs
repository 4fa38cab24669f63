/*
 * Writes a console line prefixed with the time of day as hh:mm:ss.fff between double equals signs.
 */
using System;

namespace Net.Galvonix.Utility
{
    public class LogUtility
    {
        public LogUtility()
        {
        }

        //打印log，带有时间戳
        public static void WriteLineWithTime(string log)
        {
            System.Console.WriteLine("=={0}== {1}", DateTime.Now.TimeOfDay.ToString(@"hh\:mm\:ss\.fff"), log);
        }
    }
}
