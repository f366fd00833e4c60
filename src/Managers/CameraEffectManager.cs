using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen effects: the colour mask sprite, sphere and shock-wave effects at a screen point, and the
/// blur behind pop-ups. Kept as state only: there is no camera image to draw them on.
/// </summary>
public class CameraEffectManager
{
    public static CameraEffectManager Singleton;

    UISprite m_colorMask;
    List<Vector2> m_sphereEffects = new List<Vector2>();
    List<Vector2> m_shockWaveEffects = new List<Vector2>();

    public CameraEffectManager()
    {
        Singleton = this;
    }

    public void SetColorMask(UISprite mask)
    {
        m_colorMask = mask;
    }

    public void AddShpereEffect(int x, int y)
    {
        m_sphereEffects.Add(new Vector2(x, y));
    }

    public void AddShockWavesEffect(int x, int y)
    {
        m_shockWaveEffects.Add(new Vector2(x, y));
    }

    /// <summary>Ends the background blur at once, without fading it out.</summary>
    public void EndBlurRapid()
    {
        // Nothing starts a blur without a camera image, so there is none to end.
    }
}
