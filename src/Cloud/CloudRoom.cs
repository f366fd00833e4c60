using System.Collections.Generic;

/// <summary>A challenge room: players of one room are ranked against each other.</summary>
public class CloudRoom
{
    public int RoomId { get; set; }

    public string RoomName { get; set; }

    /// <summary>The city the room belongs to; "activity" marks an event room.</summary>
    public string Area1 { get; set; }

    /// <summary>1 when the room is open.</summary>
    public int State { get; set; }

    /// <summary>Number of places still free.</summary>
    public int EmptyPosition { get; set; }

    /// <summary>The three best players of the room.</summary>
    public List<CloudChallenge> Top3 { get; set; }

    public CloudRoom()
    {
        RoomName = string.Empty;
        Area1 = string.Empty;
        Top3 = new List<CloudChallenge>();
    }
}
