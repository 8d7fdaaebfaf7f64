/*
 * Builds a 0.3-second, mono, 16-bit, 22050 Hz WAV file in memory and plays it. PlaySync blocks the
 * calling thread until the chime ends.
 */
using System;
using System.IO;
using System.Media;

namespace belvonix;

/// <summary>
/// Plays a short "ting" notification (generated PCM).
/// </summary>
public static class TingNotificationSound
{
    public static void Play()
    {
        const int sampleRate = 22050;
        // 22050 × 0.3 = 6615 samples, each 2 bytes.
        const int durationSamples = (int)(sampleRate * 0.3);

        using var wav = new MemoryStream();
        using (var writer = new BinaryWriter(wav, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            writer.Write("RIFF"u8);
            // The RIFF size counts the 36 header bytes that follow this field plus the data: 36 +
            // 13230 = 13266.
            writer.Write(36 + durationSamples * 2);
            writer.Write("WAVE"u8);
            writer.Write("fmt "u8);
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(sampleRate);
            // Byte rate is sample rate × 1 channel × 2 bytes per sample, which gives 44100.
            writer.Write(sampleRate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(durationSamples * 2);

            const double fundamentalHz = 1046.5;
            const double overtoneHz = 1318.5;
            for (int i = 0; i < durationSamples; i++)
            {
                double t = i / (double)sampleRate;
                double envelope = Math.Exp(-t * 10);
                double fundamental = Math.Sin(2 * Math.PI * fundamentalHz * t);
                // The overtone starts 0.075 seconds in, with its phase starting at zero from that
                // point, so it sounds like a second strike.
                double overtone = t > 0.075 ? 0.45 * Math.Sin(2 * Math.PI * overtoneHz * (t - 0.075)) : 0;
                // The envelope e^(−10t) falls to about 0.05 by 0.3 s. Clamping keeps the summed
                // waves within ±1, and the 0.42 scale caps the peak at about 13762.
                var sample = (short)(Math.Clamp((fundamental + overtone) * envelope, -1, 1) * short.MaxValue * 0.42);
                writer.Write(sample);
            }
        }

        // The stream must be rewound, because SoundPlayer reads from the current position, which
        // is at the end after writing.
        wav.Position = 0;
        using var player = new SoundPlayer(wav);
        player.PlaySync();
    }
}
