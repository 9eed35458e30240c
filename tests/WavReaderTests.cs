/*
 * Builds small RIFF files in memory and feeds them to WavReader.Read. One file checks decoded
 * stereo 16-bit samples and format values. Three other files must throw FormatException.
 */
using System;
using System.IO;
using System.Text;
using SeaShanty4Heim;
using Xunit;

public class WavReaderTests
{
    /// <summary>
    /// The three files are 8-bit samples, a file with no data chunk, and a form other than WAVE.
    /// </summary>
    public static TheoryData<byte[]> Unplayable => new TheoryData<byte[]>
    {
        Wav("WAVE", ("fmt ", Fmt(8)), ("data", new byte[32])),
        Wav("WAVE", ("fmt ", Fmt(16)), ("LIST", new byte[32])),
        Wav("AVI ", ("fmt ", Fmt(16)), ("data", new byte[32])),
    };

    [Fact]
    public void ReadsStereoSamplesPastAnOddSizedChunk()
    {
        // The three-byte LIST chunk gets a pad byte, so the reader must skip four bytes to reach
        // data.
        byte[] wav = Wav("WAVE", ("fmt ", Fmt(16)), ("LIST", new byte[3]),
            ("data", new byte[] { 0x00, 0x40, 0x00, 0xC0, 0xFF, 0x7F, 0x00, 0x80 }));
        float[] samples = WavReader.Read(wav, out int channels, out int frequency);
        // Little-endian 16-bit values are divided by 32768: 0x4000 gives 0.5, 0xC000 gives -0.5,
        // 0x8000 gives -1.
        Assert.Equal(new[] { 0.5f, -0.5f, 32767 / 32768f, -1f }, samples);
        Assert.Equal(2, channels);
        Assert.Equal(22050, frequency);
    }

    [Theory]
    [MemberData(nameof(Unplayable))]
    public void RejectsEightBitAudioAFileWithNoDataAndANonWaveFile(byte[] wav)
    {
        Assert.Throws<FormatException>(() => WavReader.Read(wav, out _, out _));
    }

    // A stereo fmt body at 22,050 Hz.
    private static byte[] Fmt(short bits)
    {
        MemoryStream body = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(body);
        // Format tag 1 is PCM, and 2 is the channel count.
        writer.Write((short)1);
        writer.Write((short)2);
        writer.Write(22050);
        // For two channels, the byte rate is rate × 2 × bits/8, which is rate × bits/4.
        writer.Write(22050 * bits / 4);
        writer.Write((short)(bits / 4));
        writer.Write(bits);
        return body.ToArray();
    }

    // A RIFF file of the given form, its odd-sized chunks padded.
    private static byte[] Wav(string form, params (string Id, byte[] Body)[] chunks)
    {
        MemoryStream file = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(file);
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size field is left at zero.
        writer.Write(0);
        writer.Write(Encoding.ASCII.GetBytes(form));
        foreach ((string id, byte[] body) in chunks)
        {
            writer.Write(Encoding.ASCII.GetBytes(id));
            writer.Write(body.Length);
            writer.Write(body);
            // RIFF chunks are word-aligned, so an odd-sized body gets one zero pad byte.
            if (body.Length % 2 == 1)
            {
                writer.Write((byte)0);
            }
        }
        return file.ToArray();
    }
}
