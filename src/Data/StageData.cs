using System;

/// <summary>
/// Targets and limits of one stage: step limit, score needed per star and the four collect
/// goals. Read from Resources/Config/Stages/Stage&lt;n&gt;.txt (ConfigOperator format):
///   StepLimit=20
///   StarScore=1000,2000,3000
///   CollectColors=Red,Blue,None,None   (TBlockColor names or numbers)
///   CollectCount=10,8,0,0
///   CollectSpecial=0,0,0,0
/// Missing keys keep zero / None.
/// </summary>
public class StageData
{
    public const int CollectSlotCount = 4;

    public int LoadedStageNum;
    public int StepLimit;
    public int[] StarScore = new int[3];
    public TBlockColor[] CollectColors = new TBlockColor[CollectSlotCount];
    public int[] CollectCount = new int[CollectSlotCount];
    public int[] CollectSpecial = new int[CollectSlotCount];

    public static StageData CreateStageData()
    {
        return new StageData();
    }

    /// <summary>Loads the stage GlobalVars.CurStageNum.</summary>
    public void LoadCurrentStage()
    {
        LoadStageData(GlobalVars.CurStageNum);
    }

    /// <summary>
    /// Loads stage stageNum. normalStage is false when the stage is played in the challenge; the
    /// stage file is the same either way.
    /// </summary>
    public void LoadStageData(int stageNum, bool normalStage = true)
    {
        ConfigOperator config = new ConfigOperator("Stages/Stage" + stageNum);
        config.Read();

        StepLimit = config.GetIntValue("StepLimit");
        StarScore = ReadInts(config, "StarScore", 3);
        CollectCount = ReadInts(config, "CollectCount", CollectSlotCount);
        CollectSpecial = ReadInts(config, "CollectSpecial", CollectSlotCount);

        CollectColors = new TBlockColor[CollectSlotCount];
        string colors = config.GetStringValue("CollectColors");
        if (colors.Length > 0)
        {
            string[] parts = colors.Split(',');
            for (int i = 0; i < parts.Length && i < CollectSlotCount; i++)
            {
                CollectColors[i] = (TBlockColor)Enum.Parse(typeof(TBlockColor), parts[i].Trim());
            }
        }
        LoadedStageNum = stageNum;
    }

    private static int[] ReadInts(ConfigOperator config, string key, int count)
    {
        int[] result = new int[count];
        int[] values = CapsConfig.LoadConfigArray(config, key);
        Array.Copy(values, result, Math.Min(count, values.Length));
        return result;
    }
}
