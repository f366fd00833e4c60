using System.Collections.Generic;

/// <summary>
/// A manager that holds per-player state. Every manager registers itself on construction, so
/// ReloadAll can rebuild them all when another player's progress is loaded.
/// </summary>
public abstract class BaseManager
{
    private static readonly List<BaseManager> s_managers = new List<BaseManager>();

    protected BaseManager()
    {
        s_managers.Add(this);
    }

    /// <summary>Rebuilds the manager's state from the current player's data.</summary>
    public abstract void Reload();

    /// <summary>
    /// Reloads every registered manager. The list is emptied first, because a manager may reload
    /// by creating its replacement, which registers itself anew.
    /// </summary>
    public static void ReloadAll()
    {
        List<BaseManager> managers = new List<BaseManager>(s_managers);
        s_managers.Clear();
        foreach (BaseManager manager in managers)
        {
            manager.Reload();
        }
    }
}
