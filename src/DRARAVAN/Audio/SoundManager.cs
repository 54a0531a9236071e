using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// The game's XACT project: one engine, wave bank and sound bank loaded by name.
    /// </summary>
    public class SoundManager
    {
        public static readonly SoundManager Instance = new SoundManager();

        AudioEngine _engine;
        WaveBank _waveBank;
        SoundBank _soundBank;

        /// <summary>
        /// Loads Content/name.xgs, Content/name.xwb and Content/name.xsb. MonoGame opens them
        /// through TitleContainer, which takes paths relative to the program folder.
        /// </summary>
        public void Load(string name)
        {
            string path = Path.Combine("Content", name);
            _engine = new AudioEngine(path + ".xgs");
            _waveBank = new WaveBank(_engine, path + ".xwb");
            _soundBank = new SoundBank(_engine, path + ".xsb");
        }

        public Cue PlayInstance(string cueName)
        {
            Cue cue = _soundBank.GetCue(cueName);
            cue.Play();
            return cue;
        }

        /// <summary>Runs the engine's per-frame work.</summary>
        public void Update()
        {
            _engine.Update();
        }
    }
}
