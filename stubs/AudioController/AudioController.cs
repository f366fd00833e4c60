// Stand-in for the Audio Toolkit's AudioController (sound effects and music). Not the real toolkit:
// no sound is played; every call is logged.
using UnityEngine;

public static class AudioController
{
    // Named in the log lines.
    private static string s_currentMusic = string.Empty;
    private static bool s_musicEnabled = true;

    public static void Play(string audioId)
    {
        Debug.Log("[Audio] play " + audioId);
    }

    public static void PlayMusic(string audioId)
    {
        s_currentMusic = audioId;
        Debug.Log("[Audio] play music " + audioId + (s_musicEnabled ? string.Empty : " (music disabled)"));
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        Debug.Log("[Audio] stop music " + s_currentMusic + " fade " + fadeOut);
        s_currentMusic = string.Empty;
    }

    public static void PauseMusic(float fadeOut = 0f)
    {
        Debug.Log("[Audio] pause music " + s_currentMusic + " fade " + fadeOut);
    }

    public static void UnpauseMusic(float fadeIn = 0f)
    {
        Debug.Log("[Audio] unpause music " + s_currentMusic + " fade " + fadeIn);
    }

    public static void EnableMusic(bool enable)
    {
        s_musicEnabled = enable;
        Debug.Log("[Audio] music " + (enable ? "enabled" : "disabled"));
    }
}
