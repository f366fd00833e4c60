// Stand-in for the Spine runtime (spine-csharp: Spine.AnimationState, TrackEntry, Animation,
// Skeleton). Not the real runtime: no skeleton data is read and nothing is drawn. Tracks keep
// their animation name and time; every animation lasts a nominal Animation.DefaultDuration.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        /// <summary>Length given to every animation, as no skeleton data is read.</summary>
        public const float DefaultDuration = 1f;

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }

        public float Duration { get; private set; }
    }

    public class TrackEntry
    {
        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; private set; }

        public Animation Animation { get; private set; }

        public bool Loop { get; set; }

        /// <summary>Seconds played on this entry.</summary>
        public float Time { get; set; }

        /// <summary>How many times the animation has reached its end.</summary>
        public int LoopCount { get; internal set; }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    public class AnimationState
    {
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        /// <summary>Raised when a track's animation reaches its end (each cycle when looping).</summary>
        public event CompleteDelegate Complete;

        private readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry(trackIndex, new Animation(animationName, Animation.DefaultDuration), loop);
            while (m_tracks.Count <= trackIndex)
            {
                m_tracks.Add(null);
            }
            m_tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            if (trackIndex < 0 || trackIndex >= m_tracks.Count)
            {
                return null;
            }
            return m_tracks[trackIndex];
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= 0 && trackIndex < m_tracks.Count)
            {
                m_tracks[trackIndex] = null;
            }
        }

        public void ClearTracks()
        {
            m_tracks.Clear();
        }

        /// <summary>
        /// Advances every track by delta seconds. A track that passes the end of its animation
        /// raises Complete once; a non-looping one then stays current, stopped at its end.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                TrackEntry entry = m_tracks[i];
                if (entry == null)
                {
                    continue;
                }
                float duration = entry.Animation.Duration;
                float before = entry.Time;
                if (!entry.Loop && before >= duration)
                {
                    continue;
                }
                float after = before + delta;
                int cyclesBefore = duration > 0f ? (int)(before / duration) : 0;
                int cyclesAfter = duration > 0f ? (int)(after / duration) : 1;
                if (!entry.Loop && after >= duration)
                {
                    after = duration;
                    cyclesAfter = 1;
                }
                entry.Time = after;
                if (cyclesAfter > cyclesBefore)
                {
                    entry.LoopCount = cyclesAfter;
                    if (Complete != null)
                    {
                        // A handler may set a new animation on this track; the loop then sees it
                        // only on the next update.
                        Complete(this, i, entry.LoopCount);
                    }
                }
            }
        }
    }

    public class Skeleton
    {
        public string SkinName { get; private set; }

        /// <summary>Times the skeleton was put back in its setup pose.</summary>
        public int SetupPoseCount { get; private set; }

        public Skeleton()
        {
            SkinName = "default";
        }

        public void SetSkin(string skinName)
        {
            SkinName = skinName;
        }

        public void SetToSetupPose()
        {
            SetupPoseCount++;
        }
    }
}
