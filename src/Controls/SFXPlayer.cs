/*
 * Plays short sound effects stored as embedded MP3 resources. Each sound is decoded once into WAV
 * bytes and kept in SoundCache. The constructor loads five of the seven SFX values, and the rest
 * load on their first Play. Every playback runs on its own thread with its own output device, so
 * sounds can overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Sudoku.Controls
{
    public class SFXPlayer
    {
        public bool IsEnabled
        {
            get; set;
        }

        /// <summary>
        /// Master gain multiplied with the per-call volume. For example, 0.8 here and 0.5 passed to
        /// Play give 0.4.
        /// </summary>
        public float Volume { get; set; } = 1.0f;

        Assembly ExecutingAssembly { get; } = Assembly.GetExecutingAssembly();
        Dictionary<SFX, byte[]> SoundCache { get; } = new Dictionary<SFX, byte[]>();

        public enum SFX
        {
            Arc,
            Explode,
            Glass,
            Interface,
            Taze,
            Woof,
            Panting,
        }

        public SFXPlayer()
        {
            // preload
            SoundCache.Add(SFX.Arc, ReadMP3FromMRS(SFX.Arc));
            SoundCache.Add(SFX.Explode, ReadMP3FromMRS(SFX.Explode));
            SoundCache.Add(SFX.Glass, ReadMP3FromMRS(SFX.Glass));
            SoundCache.Add(SFX.Interface, ReadMP3FromMRS(SFX.Interface));
            SoundCache.Add(SFX.Taze, ReadMP3FromMRS(SFX.Taze));
        }

        Stream GetSFXFromMRS(SFX name)
        {
            // The enum name is lower-cased, so SFX.Glass resolves to Sudoku.Sounds.glass.mp3.
            var filestr = $"Sudoku.Sounds.{name.ToString().ToLowerInvariant()}.mp3";
            return ExecutingAssembly.GetManifestResourceStream(filestr);
        }

        /// <summary>
        /// Converts the MP3 to PCM and writes it through WaveFileWriter into a MemoryStream, giving
        /// a complete WAV file as bytes that WaveFileReader can reopen in Play.
        /// </summary>
        byte[] ReadMP3FromMRS(SFX name)
        {
            using (var mp3Stream = GetSFXFromMRS(name))
            {
                using (var ms = new MemoryStream())
                {
                    using (var pcmStream = WaveFormatConversionStream.CreatePcmStream(
                        new Mp3FileReader(mp3Stream)
                        ))
                    {
                        using (var stream = new WaveFileWriter(ms, pcmStream.WaveFormat))
                        {
                            var buf = new byte[pcmStream.Length];
                            pcmStream.Position = 0;
                            pcmStream.Read(buf, 0, (int)pcmStream.Length);
                            stream.Write(buf, 0, buf.Length);
                            stream.Flush();
                        }
                    }

                    // Called after the writer is disposed so the WAV header is finished;
                    // MemoryStream.ToArray still returns the data once the stream is closed.
                    return ms.ToArray();
                }
            }
        }


        void Play(byte[] data, float volume = 1.0f)
        {
            if (!IsEnabled) return;
            // Each call gets a new thread that blocks on the AutoResetEvent until PlaybackStopped
            // fires, so the reader and WaveOut are disposed only after the sound finishes.
            var thread = new Thread(
                () =>
                {
                    using (var reader = new BlockAlignReductionStream(new WaveFileReader(new MemoryStream(data))))
                    {
                        var smpr = new SampleChannel(reader);
                        smpr.Volume = volume * Volume;
                        using (var player = new WaveOut())
                        {
                            var re = new AutoResetEvent(false);
                            player.PlaybackStopped += (sender, e) => { re.Set(); };
                            player.Init(smpr);
                            player.Play();
                            re.WaitOne();
                        }
                    }
                });
            thread.Start();
        }

        public void Play(SFX name, float volume = 1.0f)
        {
            // The IsEnabled check comes before the cache lookup, so a disabled player never
            // decodes an uncached sound.
            if (!IsEnabled) return;
            // Sounds not preloaded are decoded on first request and then cached, so later calls
            // reuse the bytes.
            if (SoundCache.ContainsKey(name))
                Play(SoundCache[name], volume);
            else
            {
                var data = ReadMP3FromMRS(name);
                SoundCache.Add(name, data);
                Play(data, volume);
            }
        }
    }
}
