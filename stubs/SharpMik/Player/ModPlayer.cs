// Stand-in for SharpMik's ModPlayer: only the player state that MusicPlayer reads.
namespace SharpMik.Player
{
    public static class ModPlayer
    {
        public enum PlayerState
        {
            kStopped
        }
    }
}
