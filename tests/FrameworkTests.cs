/*
 * Checks the services the game's jobs rest on. DB's int arrays and protected fields must survive a
 * Restart. Timer's delayed calls must fire once when a MonoBehaviour's Update drives them.
 * UIWindowManager must create a window hidden and run its show and hide callbacks across manager
 * updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under every job: saved values, delayed calls and a window's show and hide.
/// </summary>
public class FrameworkTests : GameTest
{
    [Fact]
    public void DbArraysKeepTheirLengthAndAProtectedValueEditedByHandReadsAsDefault()
    {
        // Two values are stored. Reading them with length 4 pads with the default 0, and reading
        // with length 1 keeps only the first. An unknown key gives the default repeated to the
        // asked length.
        DB.SetIntArray("Stars", new List<int> { 3, 2 });
        Assert.Equal(new[] { 3, 2, 0, 0 }, DB.GetIntArray("Stars", 0, 4));
        Assert.Equal(new[] { 3 }, DB.GetIntArray("Stars", 0, 1));
        Assert.Equal(new[] { -1, -1 }, DB.GetIntArray("Missing", -1, 2));

        DB.InitEncryptionField("Gold");
        DB.SetInt("Gold", 120);
        Restart();
        Assert.Equal(120, DB.GetInt("Gold"));
        // The raw pref behind a protected field is written directly, bypassing DB. After that,
        // GetInt no longer returns it and falls back to 0, or to the given default 7.
        PlayerPrefs.SetInt("Gold", 99999);
        Assert.Equal(0, DB.GetInt("Gold"));
        Assert.Equal(7, DB.GetInt("Gold", 7));
    }

    [Fact]
    public void DelayedCallsRunOnceWhenTheirTimeHasPassed()
    {
        new GameObject("App").AddComponent<TimerDriver>();
        var ran = new List<string>();
        Timer.AddDelayFunc(0.5f, () => ran.Add("half"));
        Timer.AddDelayFunc(0.1f, () => ran.Add("tenth"));
        // After 5 frames only the shorter delay has fired, and after 20 both have. Later frames
        // never run either call again.
        Frames(2);
        Assert.Empty(ran);
        Frames(3);
        Assert.Equal(new[] { "tenth" }, ran);
        Frames(15);
        Assert.Equal(new[] { "tenth", "half" }, ran);
        Frames(15);
        Assert.Equal(2, ran.Count);
    }

    class TimerDriver : MonoBehaviour
    {
        void Update()
        {
            Timer.Update();
        }
    }

    [Fact]
    public void ShowAndHideRunTheWindowsHandlersAndCallbacks()
    {
        var root = new GameObject("NGUIRootUI");
        Child(root, "CenterAnchor");
        new UIWindowManager();
        var window = UIWindowManager.Singleton.CreateWindow<UIComeingSoon>();
        Assert.False(window.Visible);
        Assert.False(window.mUIObject.activeSelf);

        bool shown = false, hidden = false;
        window.ShowWindow(() => shown = true);
        Assert.True(window.mUIObject.activeInHierarchy);
        UIWindowManager.Singleton.Update();
        Frames(1);
        UIWindowManager.Singleton.Update();
        Assert.True(shown);

        window.HideWindow(() => hidden = true);
        UIWindowManager.Singleton.Update();
        Frames(1);
        UIWindowManager.Singleton.Update();
        Assert.True(hidden);
        Assert.False(window.Visible);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIComeingSoon>());
        Assert.Equal("OK", window.GetChildComponent<UILabel>("Label").text);
    }
}
