/// <summary>
/// Screen effects: the colour mask sprite, sphere and shock-wave effects at a screen point, and the
/// blur behind pop-ups. There is no camera image to draw them on, so they show nothing.
/// </summary>
public class CameraEffectManager
{
    public static CameraEffectManager Singleton;

    public CameraEffectManager()
    {
        Singleton = this;
    }

    public void SetColorMask(UISprite mask)
    {
    }

    public void AddShpereEffect(int x, int y)
    {
    }

    public void AddShockWavesEffect(int x, int y)
    {
    }

    /// <summary>Ends the background blur at once, without fading it out.</summary>
    public void EndBlurRapid()
    {
        // Nothing starts a blur without a camera image, so there is none to end.
    }
}
