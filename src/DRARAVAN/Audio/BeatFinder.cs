using System;
using Microsoft.Xna.Framework.Media;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// Finds beats as peaks of low-band energy in visualization data and averages their rate.
    /// </summary>
    public class BeatFinder
    {
        public float AverageBMP
        {
            get { throw new NotImplementedException(); }
        }

        public void Update(VisualizationData data, TimeSpan elapsed)
        {
            throw new NotImplementedException();
        }
    }
}
