/*
 * Computes the loudness in decibels of a window of 16-bit samples. It averages the squared
 * samples, then takes 10·log10 of the mean.
 */
using System;
namespace Net.Galvonix.AudioVisualizer
{
    public class AudioVisualizerUtils
    {
        public AudioVisualizerUtils()
        {
        }

        /// <summary>
        /// Returns 0 for a null or empty array, or when offset is past the end. A negative or
        /// too-long length is clipped to the rest of the array. Example: samples all ±1000 give a
        /// mean of 1e6, which is 60 dB; all-zero samples give Log10(0), which is negative infinity.
        /// </summary>
        public static double CalcSoundPower(short[] audioData, int offset = 0, int length = -1)
        {
            if (audioData == null)
            {
                return 0;
            }
            var count = audioData.Length;
            if (count == 0 || offset >= count)
            {
                return 0;
            }
            if (length < 0 || length > count - offset)
            {
                length = count - offset;
            }

            double sum = 0;
            for (var i = offset; i < offset + length; i++)
            {
                sum += Math.Pow(audioData[i], 2);
            }

            var avg = sum / length;
            var power = 10 * Math.Log10(avg);
            return power;
        }
    }
}
