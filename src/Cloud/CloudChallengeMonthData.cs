/// <summary>One player's entry in the weekly challenge rank list.</summary>
public class CloudChallengeMonthData
{
    public string UserId { get; set; }

    public string UserName { get; set; }

    public string Head { get; set; }

    public int Reputation { get; set; }
}
