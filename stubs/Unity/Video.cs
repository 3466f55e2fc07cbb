// Stand-in for Unity's video player (UnityEngine.Video), a device that is not rebuilt: it shows no picture
// and plays no sound. It reads a file's real duration from an MP4's mvhd box and plays in game time.
using System;
using System.IO;

namespace UnityEngine.Video
{
    /// <summary>
    /// This stub has only FitHorizontally, unlike Unity, whose enum also holds other scaling modes
    /// such as Stretch and FitInside.
    /// </summary>
    public enum VideoAspectRatio
    {
        FitHorizontally
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        bool preparing;
        float volume = 1;

        public string url { get; set; }
        public double length { get; private set; }
        /// <summary>
        /// The time can't be set from outside in this stub, unlike Unity, where setting time seeks
        /// the video.
        /// </summary>
        public double time { get; private set; }
        public bool isPlaying { get; private set; }
        public VideoAspectRatio aspectRatio { get; set; }

        public void Prepare()
        {
            preparing = true;
        }

        public void Play()
        {
            length = ReadLength(url);
            time = 0;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>
        /// The track index is ignored, so one volume is shared by every track, unlike Unity, which
        /// keeps a separate volume for each audio track.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            this.volume = volume;
        }

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            return volume;
        }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                length = ReadLength(url);
                prepareCompleted?.Invoke(this);
            }
            if (isPlaying && (time += Time.deltaTime) >= length)
            {
                isPlaying = false;
                loopPointReached?.Invoke(this);
            }
        }

        static double ReadLength(string path)
        {
            try
            {
                using var reader = new BinaryReader(File.OpenRead(path));
                return FindDuration(reader, reader.BaseStream.Length);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        static double FindDuration(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 8 <= end)
            {
                long start = reader.BaseStream.Position;
                long size = ReadUInt(reader, 4);
                string type = new string(reader.ReadChars(4));
                if (size == 1)
                    size = ReadUInt(reader, 8);
                else if (size == 0)
                    size = end - start;
                if (type == "moov")
                    return FindDuration(reader, start + size);
                if (type == "mvhd")
                {
                    int version = reader.ReadByte();
                    reader.ReadBytes(3 + (version == 1 ? 16 : 8));
                    long timescale = ReadUInt(reader, 4);
                    return (double)ReadUInt(reader, version == 1 ? 8 : 4) / timescale;
                }
                reader.BaseStream.Position = start + size;
            }
            return 0;
        }

        static long ReadUInt(BinaryReader reader, int bytes)
        {
            long value = 0;
            for (int i = 0; i < bytes; i++)
                value = value << 8 | reader.ReadByte();
            return value;
        }
    }
}
