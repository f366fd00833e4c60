/// <summary>
/// One story/tip text: shown for a map area or blocker (BlockStage), with an image.
/// </summary>
public class StoryData
{
    public int BlockStage;
    public string Content = string.Empty;
    public string Img = string.Empty;
}
