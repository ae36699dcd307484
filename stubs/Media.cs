// Stand-in for the Unity engine: the camera, audio and video components. Nothing is drawn or
// heard; they keep the state that a real player would have (what plays, how long, how loud).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Component
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>
    /// A placeholder clip: a name and no sound.
    /// </summary>
    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Every clip that PlayOneShot has played, for the host to read.
        /// </summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public float time { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            time = 0f;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            oneShots.Add(clip);
        }

        internal void Advance(float deltaTime)
        {
            if (isPlaying)
            {
                time += deltaTime;
            }
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>
    /// A placeholder clip: a name and a length in seconds.
    /// </summary>
    public class VideoClip : Object
    {
        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }

        public double length { get; }
    }

    public class VideoPlayer : Component
    {
        public delegate void EventHandler(VideoPlayer source);

        private VideoClip current;
        private double time;

        /// <summary>
        /// Raised once the clip's length has played.
        /// </summary>
        public event EventHandler loopPointReached;

        public VideoClip clip
        {
            get { return current; }
            set
            {
                current = value;
                time = 0;
            }
        }

        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        internal override void Awaken()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        // A looping clip starts over; another stops before the event, so that a handler may start
        // the next clip.
        internal void Advance(float deltaTime)
        {
            if (!isPlaying)
            {
                return;
            }

            time += deltaTime;

            if (time < clip.length)
            {
                return;
            }

            if (isLooping)
            {
                time -= clip.length;
            }
            else
            {
                Stop();
            }

            loopPointReached?.Invoke(this);
        }
    }
}
