// Stand-in for the Spine Unity runtime (spine-unity: Spine.Unity.SkeletonRenderer and
// SkeletonAnimation). Not the real runtime: nothing is drawn. SkeletonAnimation advances its
// AnimationState by the frame time, so a track's Complete fires when its nominal length has played.
// SkeletonAnimation is declared in the global namespace only: the game names it both with and
// without `using Spine.Unity`, and one type in the global namespace serves both.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        // Made on first use, so a copy made by Instantiate builds its own skeleton.
        private Skeleton m_skeleton;

        public Skeleton Skeleton
        {
            get
            {
                if (m_skeleton == null)
                {
                    m_skeleton = new Skeleton();
                }
                return m_skeleton;
            }
        }
    }
}

public class SkeletonAnimation : Spine.Unity.SkeletonRenderer
{
    // Made on first use, so a copy made by Instantiate builds its own tracks.
    private Spine.AnimationState m_state;

    /// <summary>The animation tracks (spine-unity names this member in lower case).</summary>
    public Spine.AnimationState state
    {
        get
        {
            if (m_state == null)
            {
                m_state = new Spine.AnimationState();
            }
            return m_state;
        }
    }

    private int m_lastUpdateFrame = -1;

    /// <summary>
    /// Called by the engine every frame, and by the game right after SetAnimation to apply the
    /// new pose at once. Time advances once per frame: a second call in the same frame applies
    /// without advancing.
    /// </summary>
    public void Update()
    {
        float delta = 0f;
        if (m_lastUpdateFrame != Time.frameCount)
        {
            m_lastUpdateFrame = Time.frameCount;
            delta = Time.deltaTime;
        }
        state.Update(delta);
    }
}
