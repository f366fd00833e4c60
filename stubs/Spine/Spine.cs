// Stand-in for the Spine runtime (spine-csharp: Spine.AnimationState, TrackEntry, Animation,
// Skeleton). Not the real runtime: no skeleton data is read and nothing is drawn. Tracks keep
// their animation name and time; every animation lasts a nominal Animation.DefaultDuration.
using System;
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
        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; private set; }

        public bool Loop { get; set; }

        /// <summary>Seconds played on this entry.</summary>
        public float Time { get; set; }
    }

    public class AnimationState
    {
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        /// <summary>Raised when a track's animation reaches its end (each cycle when looping).</summary>
        public event CompleteDelegate Complete;

        private readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry(new Animation(animationName, Animation.DefaultDuration), loop);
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
                if (!entry.Loop && entry.Time >= duration)
                {
                    continue;
                }
                float after = entry.Loop ? entry.Time + delta : Math.Min(entry.Time + delta, duration);
                int cyclesBefore = (int)(entry.Time / duration);
                int cyclesAfter = (int)(after / duration);
                entry.Time = after;
                if (cyclesAfter > cyclesBefore && Complete != null)
                {
                    // A handler may set a new animation on this track; the loop then sees it
                    // only on the next update.
                    Complete(this, i, cyclesAfter);
                }
            }
        }
    }

    /// <summary>Nothing is drawn, so skin and pose change nothing.</summary>
    public class Skeleton
    {
        public void SetSkin(string skinName)
        {
        }

        public void SetToSetupPose()
        {
        }
    }
}
