using System;
using Microsoft.Xna.Framework.Audio;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// The game's XACT project: one engine, wave bank and sound bank loaded by name.
    /// </summary>
    public class SoundManager
    {
        public static readonly SoundManager Instance = new SoundManager();

        /// <summary>Loads Content/name.xgs, Content/name.xwb and Content/name.xsb.</summary>
        public void Load(string name)
        {
            throw new NotImplementedException();
        }

        public Cue PlayInstance(string cueName)
        {
            throw new NotImplementedException();
        }

        /// <summary>Runs the engine's per-frame work.</summary>
        public void Update()
        {
            throw new NotImplementedException();
        }
    }
}
