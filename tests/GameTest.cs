using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene, fresh time and its own data folder. It may start the game
/// in this process as a new process would, or run the host as its own process.
/// </summary>
public abstract class GameTest : IDisposable
{
    // The game's static fields as a new process has them.
    static readonly (FieldInfo Field, object Value)[] s_fresh;

    protected readonly string DataDir;
    /// <summary>The game started in this process, driven as the host drives it.</summary>
    protected HostSession host;
    /// <summary>What the game logs (to stderr) during the test.</summary>
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter m_stderr = Console.Error;

    // Read before the first test that runs game code in this process.
    static GameTest()
    {
        s_fresh = typeof(Match3Application).Assembly.GetTypes()
            .Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains("<"))
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral)
            .Select(f => (f, Copy(f.GetValue(null))))
            .ToArray();
    }

    protected GameTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "match3-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Console.SetError(log);
        EngineLoop.Reset();
    }

    // A mutable value afresh: an array or a collection copied, another object made anew.
    static object Copy(object value)
    {
        if (value is Array array)
            return array.Clone();
        if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
            return value;
        return value is IEnumerable ? Activator.CreateInstance(value.GetType(), value) : Activator.CreateInstance(value.GetType(), true);
    }

    /// <summary>
    /// The game's static state as a new process has it (one process holds one application); the
    /// engine's stand-ins are EngineLoop.Reset's.
    /// </summary>
    static void NewProcess()
    {
        foreach (var (field, value) in s_fresh)
        {
            if (!field.IsInitOnly)
            {
                field.SetValue(null, Copy(value));
            }
            else if (value is Array array)
            {
                Array.Copy(array, (Array)field.GetValue(null), array.Length);
            }
            else if (value is IEnumerable items && !(value is string))
            {
                object kept = field.GetValue(null);
                kept.GetType().GetMethod("Clear").Invoke(kept, null);
                foreach (object item in items)
                    kept.GetType().GetMethod("Add").Invoke(kept, new[] { item });
            }
        }
    }

    /// <summary>
    /// Starts the game in this process as a new process and as the host starts it, until the login
    /// window shows (tells whether it did), then waits. What beforeStart sets is there from the start.
    /// </summary>
    protected bool StartToLogin(Action beforeStart = null, float wait = 1)
    {
        NewProcess();
        if (beforeStart != null)
        {
            beforeStart();
        }
        Program.BuildScene();
        host = new HostSession(TextWriter.Null);
        bool shown = RunUntil(() => Match3Application.Singleton != null && Match3Application.Singleton.LoadingFinished
            && UIWindowManager.Singleton.IsVisible<UILogin>());
        host.Wait(wait);
        return shown;
    }

    /// <summary>Runs frames until done, 30 seconds at the most; tells whether it is.</summary>
    protected bool RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 30 * 30 && !done(); i++)
        {
            host.RunFrames(1);
        }
        return done();
    }

    /// <summary>
    /// One run of the host as its own process on this test's data folder (and the build settings of
    /// root's Resources/): what it printed, then what it logged.
    /// </summary>
    protected string RunHost(string commands, string root = null)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.Environment["GAME_DATA_DIR"] = DataDir;
        if (root != null)
            info.Environment["GAME_ROOT"] = root;
        using (var process = Process.Start(info))
        {
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return output + error.Result;
        }
    }

    /// <summary>A file of this test's data folder.</summary>
    protected string DataFile(string name)
    {
        return Path.Combine(DataDir, name);
    }

    /// <summary>
    /// What a restart does to the engine: saved prefs are written, the scene is dropped, and the
    /// prefs are read back from the file.
    /// </summary>
    protected static void Restart()
    {
        PlayerPrefs.Save();
        EngineLoop.Reset();
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Frame(1.0f / 30.0f);
        }
    }

    protected static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    public void Dispose()
    {
        Console.SetError(m_stderr);
        EngineLoop.Reset();
        // The test's process ends with it, unless it runs on the game its collection started.
        if (GetType().GetCustomAttribute<CollectionAttribute>() == null)
        {
            NewProcess();
        }
        try
        {
            Directory.Delete(DataDir, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
