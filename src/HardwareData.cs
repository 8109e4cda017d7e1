/*
 * Holds one hardware target's conversion settings, fixed at construction: a size cap CheckSize
 * compares with rate times duration, a resolution string, a per-quality rate table and an output
 * extension.
 */
using System.Collections.Generic;

namespace Signing_Content_Creator
{
    public class HardwareData
    {
        public double MaxSize { get; }
        public Dictionary<Quality, double> BitRate { get; }
        public string Resolution { get; }
        public Extensions AssociatedExtension { get; }
        public HardwareData(double maxsize, string resolution, Dictionary<Quality, double> bitRate, Extensions extension)
        {
            MaxSize = maxsize;
            BitRate = bitRate;
            Resolution = resolution;
            AssociatedExtension = extension;
        }
    }
}
