// Stand-in for SharpMik's NAudio output driver: keeps the volume it is given; it makes no sound.
namespace SharpMik.Drivers
{
    public class NaudioDriver
    {
        public float Volume { get; set; }
    }
}
