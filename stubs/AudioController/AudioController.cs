// Stand-in for the Audio Toolkit's AudioController (sound effects and music). Not the real toolkit:
// no sound is played; the music state is kept in memory and every call is logged.
using UnityEngine;

public static class AudioController
{
    private static string s_currentMusic = string.Empty;
    private static bool s_musicPaused;
    private static bool s_musicEnabled = true;
    private static string s_lastSound = string.Empty;

    /// <summary>Name of the music that is playing (empty when none).</summary>
    public static string CurrentMusic
    {
        get { return s_currentMusic; }
    }

    public static bool IsMusicPaused
    {
        get { return s_musicPaused; }
    }

    public static bool IsMusicEnabled
    {
        get { return s_musicEnabled; }
    }

    /// <summary>Name of the last sound effect played.</summary>
    public static string LastSound
    {
        get { return s_lastSound; }
    }

    public static void Play(string audioId)
    {
        s_lastSound = audioId;
        Debug.Log("[Audio] play " + audioId);
    }

    public static void PlayMusic(string audioId)
    {
        s_currentMusic = audioId;
        s_musicPaused = false;
        Debug.Log("[Audio] play music " + audioId + (s_musicEnabled ? string.Empty : " (music disabled)"));
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        Debug.Log("[Audio] stop music " + s_currentMusic + " fade " + fadeOut);
        s_currentMusic = string.Empty;
        s_musicPaused = false;
    }

    public static void PauseMusic(float fadeOut = 0f)
    {
        s_musicPaused = true;
        Debug.Log("[Audio] pause music " + s_currentMusic + " fade " + fadeOut);
    }

    public static void UnpauseMusic(float fadeIn = 0f)
    {
        s_musicPaused = false;
        Debug.Log("[Audio] unpause music " + s_currentMusic + " fade " + fadeIn);
    }

    public static void EnableMusic(bool enable)
    {
        s_musicEnabled = enable;
        Debug.Log("[Audio] music " + (enable ? "enabled" : "disabled"));
    }
}
