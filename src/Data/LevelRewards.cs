/// <summary>
/// Rewards given when the map reaches a stage (MapUI.CheckMapRewardPop).
/// </summary>
public class LevelRewards
{
    public GameRewards rewards;
}
