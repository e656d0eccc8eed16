/*
 * Plays tracker-module music stored as embedded resources, using SharpMik's MikMod player with the
 * NAudio driver and cycling through a playlist shuffled once. When a track ends by itself, the
 * player's state-change event moves on to the next one. _StopRequested separates deliberate stops
 * from natural track ends, so Stop and track switches do not trigger this advance. Turning
 * IsEnabled on starts playback if nothing is playing; turning it off stops playback.
 */
namespace Sudoku.Controls
{
    using System;
    using System.Linq;
    using System.Reflection;
    using SharpMik.Player;
    using SharpMik.Drivers;

    public class MusicPlayer
    {
        private readonly MikMod Player = new MikMod();
        private float _Volume;
        private string[] _PlayList;
        private int _PlayListIndex;
        /// <summary>
        /// True between a deliberate stop and the next Play, so the stop event this produces does
        /// not start another track.
        /// </summary>
        private bool _StopRequested;
        private bool _IsEnabled;

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                if (!value)
                {
                    Stop();
                }
                else
                {
                    if (!Player.IsPlaying())
                    {
                        PlayNext();
                    }
                }
            }
        }

        public float Volume
        {
            get
            {
                return _Volume;
            }
            // Casts the driver that Init registered, so the constructor must call Init before
            // assigning Volume.
            set
            {
                _Volume = value;
                (ModDriver.Driver as NaudioDriver).Volume = value;
            }
        }

        public string[] PlayList
        {
            get
            {
                if (_PlayList == null)
                {
                    // Built once from resource names starting with "Sudoku.Music" and shuffled
                    // once; the order then stays fixed for this instance.
                    _PlayList = Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(i => i.StartsWith("Sudoku.Music")).Shuffled().ToArray();
                }
                return _PlayList;
            }
        }

        public MusicPlayer()
        {
            Player.Init<NaudioDriver>();
            Volume = .2f;
            Player.PlayerStateChangeEvent += Player_PlayerStateChangeEvent;
        }

        public void PlayFirst()
        {
            if (!_IsEnabled)
            {
                return;
            }
            if (Player.IsPlaying())
            {
                // Set before stopping so the resulting stopped event is ignored, then cleared
                // before Play so the new track can still advance on its own when it ends.
                _StopRequested = true;
                Player.Stop();
            }
            _StopRequested = false;
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(PlayList.First()))
            {
                Player.Play(s);
            }
        }

        public void PlayNext()
        {
            if (!_IsEnabled)
            {
                return;
            }
            if (Player.IsPlaying())
            {
                _StopRequested = true;
                Player.Stop();
            }
            _StopRequested = false;
            // The index starts at 0 and is increased before use, so the first PlayNext plays entry
            // 1. With three tracks the order runs 1, 2, 0, 1 and so on; PlayFirst plays entry 0
            // without moving the index.
            _PlayListIndex++;
            if (_PlayListIndex >= PlayList.Length)
            {
                _PlayListIndex = 0;
            }
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(PlayList[_PlayListIndex]))
            {
                Player.Play(s);
            }
        }

        public void Stop()
        {
            // Set even when nothing is playing, so no later stopped event auto-advances until a
            // Play method clears it.
            _StopRequested = true;
            if (Player.IsPlaying())
            {
                Player.Stop();
            }
        }

        private void Player_PlayerStateChangeEvent(ModPlayer.PlayerState state)
        {
            // Only a stop that was not requested counts as a natural track end and moves to the
            // next entry.
            if (!_StopRequested && state == ModPlayer.PlayerState.kStopped)
            {
                PlayNext();
            }
        }
    }
}
