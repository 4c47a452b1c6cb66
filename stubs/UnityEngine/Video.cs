// Stand-in for Unity's VideoPlayer (UnityEngine.Video). There is no decoder or renderer here: Prepare
// reads the local file's duration with TagLibSharp on the next frame, and playback moves a clock that
// counts 30 frames a second. texture stays null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public class VideoPlayer : Component
    {
        private const double FramesPerSecond = 30;
        internal static readonly List<VideoPlayer> players = new List<VideoPlayer>();

        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        private bool preparing;
        private double clock;

        public bool playOnAwake = true;
        public bool waitForFirstFrame = true;
        public bool skipOnDrop = true;
        /// <summary>
        /// frameReady is never raised here even with this flag set, unlike Unity, which raises it
        /// for each new frame; playOnAwake, waitForFirstFrame and skipOnDrop are also never read.
        /// </summary>
        public bool sendFrameReadyEvents;
        public bool isLooping;
        public float playbackSpeed = 1f;
        public VideoSource source;
        public string url;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool canSetTime { get; private set; }
        public bool canStep { get; private set; }
        public double length { get; private set; }
        /// <summary>-1 until a frame is shown.</summary>
        public long frame { get; private set; } = -1;
        public Texture texture => null;

        public double time
        {
            get { return clock; }
            set
            {
                clock = value;
                if (frame >= 0)
                    frame = (long)(value * FramesPerSecond);
            }
        }

        public VideoPlayer()
        {
            players.Add(this);
        }

        /// <summary>Answered on the next frame; with no url nothing happens.</summary>
        public void Prepare()
        {
            if (!string.IsNullOrEmpty(url))
                preparing = true;
        }

        /// <summary>
        /// Unlike Unity, where Play on an unprepared player prepares it first, this only sets the
        /// flag, and Advance moves nothing until a Prepare has loaded.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            preparing = false;
            clock = 0;
            frame = -1;
        }

        public void StepForward()
        {
            frame++;
            clock = frame / FramesPerSecond;
        }

        /// <summary>The player loop's step: answers a Prepare, then moves a playing clip on.</summary>
        internal void Advance()
        {
            if (preparing)
            {
                preparing = false;
                Load();
            }
            if (!isPlaying || !isPrepared)
                return;
            clock += Time.deltaTime * playbackSpeed;
            if (clock >= length)
            {
                clock = isLooping ? 0 : length;
                isPlaying = isLooping;
            }
            frame = (long)(clock * FramesPerSecond);
        }

        private void Load()
        {
            try
            {
                string path = new Uri(url).LocalPath;
                string extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
                string mimeType = "taglib/" + (extension == "mov" ? "mp4" : extension);
                using (TagLib.File file = TagLib.File.Create(path, mimeType, TagLib.ReadStyle.Average))
                    length = file.Properties.Duration.TotalSeconds;
            }
            catch (Exception e)
            {
                errorReceived?.Invoke(this, e.Message);
                return;
            }
            isPrepared = true;
            canSetTime = true;
            canStep = true;
            prepareCompleted?.Invoke(this);
        }
    }
}
