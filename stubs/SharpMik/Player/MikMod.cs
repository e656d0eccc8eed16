// Stand-in for SharpMik's MikMod: takes a module and keeps it "playing" until stopped; it makes no sound.
using System;
using System.IO;

namespace SharpMik.Player
{
    public class MikMod
    {
        private Byte[] _Module;

        public event Action<ModPlayer.PlayerState> PlayerStateChangeEvent;

        public void Init<TDriver>() where TDriver : new()
        {
            ModDriver.Driver = new TDriver();
        }

        // reads the whole module, as the caller disposes the stream right after
        public void Play(Stream stream)
        {
            using (var module = new MemoryStream())
            {
                stream.CopyTo(module);
                _Module = module.ToArray();
            }
        }

        public Boolean IsPlaying()
        {
            return _Module != null;
        }

        public void Stop()
        {
            _Module = null;
            PlayerStateChangeEvent?.Invoke(ModPlayer.PlayerState.kStopped);
        }
    }
}
