using System;
using UnityEngine;

/// <summary>How a fly effect is drawn.</summary>
public enum FlyEffectCase
{
    UISIngleSprite = 0,
    UISingleSpriteOnUI = 1,
}

/// <summary>
/// Sprites and particles that fly across the screen. Visual only: there is no screen to draw on,
/// so each flight just runs its callback once its delay and flight time have passed.
/// </summary>
public class FlyEffectManager
{
    public static FlyEffectManager Singleton;

    /// <summary>Creates the manager the first time.</summary>
    public static void CheckInit()
    {
        if (Singleton == null)
        {
            Singleton = new FlyEffectManager();
        }
    }

    public void AddFlyEffect(FlyEffectCase flyCase, string spriteName, Vector2 from, Vector2 to, float flyTime, float delay, Action onFinish = null)
    {
        Start(delay + flyTime, onFinish);
    }

    public void AddFlyEffectWithScale(FlyEffectCase flyCase, string spriteName, Vector3 from, Vector3 to, Vector2 fromScale, Vector2 toScale,
        float flyTime, float alphaFrom, float alphaTo, int depth, Action onFinish)
    {
        Start(flyTime, onFinish);
    }

    public void AddFlyPartile(string particleName, Vector2 from, Vector2 to, float flyTime, Transform parent)
    {
        Start(flyTime, null);
    }

    public void AddPartile(string particleName, Transform parent, int x, int y, Transform target, int depth, float lifeTime)
    {
        Start(lifeTime, null);
    }

    void Start(float time, Action onFinish)
    {
        if (onFinish != null)
        {
            Timer.AddDelayFunc(time, onFinish);
        }
    }
}
