/*
 * Holds the game's static settings: version constants and values copied from a ConfigOperator in
 * Init. Init first reloads the separate "BombEffects" config through LoadBombEffects, then reads
 * integer settings and splits comma-separated strings into the color and map end-position arrays.
 * GetBombParas turns one effect's comma list into floats and caches it, so LoadBombEffects must
 * run before it, since m_bombEffectConfig starts null.
 */
using System;
using System.Collections.Generic;

public class CustomConfig
{
    public static int clientVersionNumber = 504;

    public static string VersionString = "0504";

    public static string GAVersion = "0.5.0.4";

    public static string ProjectCode = "FruitMix";

    public static float SquareBombEffectInterval = 0.1f;

    public static readonly string BeeEatEffect = "MilkPotbrokenEffect";

    /// <summary>
    /// Cache of parsed bomb-effect parameters, keyed by effect name; emptied by LoadBombEffects.
    /// </summary>
    public static Dictionary<string, List<float>> m_cameraEffectMap = new Dictionary<string, List<float>>();

    public static int Add5StepStageNum = 0;

    public static int Add5StepTime = 0;

    public static int[] PopSortedGiftBagStage;

    public static int NewPlayerGiftFreeHeartTime;

    public static string[] CollectCountColor;

    public static int OpenGiftStage;

    public static int PopSortedNewPlayerGiftBag;

    private static ConfigOperator m_bombEffectConfig;

    public static string GetVersionCode()
    {
        string result = string.Empty;
        foreach (char c in VersionString)
        {
            if (result.Length > 0)
            {
                result += ".";
            }
            result += c;
        }
        return result;
    }

    public static void Init(ConfigOperator config)
    {
        LoadBombEffects();
        string colorSetting = config.GetStringValue("CollectCountColor");
        // When the setting is missing or empty, CollectCountColor keeps its previous value, which
        // is null if it was never set.
        if (!string.IsNullOrEmpty(colorSetting))
        {
            string[] colors = colorSetting.Split(',');
            CollectCountColor = new string[colors.Length];
            for (int j = 0; j < CollectCountColor.Length; j++)
            {
                CollectCountColor[j] = colors[j];
            }
        }
        Add5StepStageNum = config.GetIntValue("Add5StepStageNum");
        Add5StepTime = config.GetIntValue("Add5StepTime");
        PopSortedGiftBagStage = CapsConfig.LoadConfigArray(config, "PopSortedGiftBagStage");
        NewPlayerGiftFreeHeartTime = config.GetIntValue("NewPlayerGiftFreeHeartTime");
        OpenGiftStage = config.GetIntValue("OpenGiftStage");
        PopSortedNewPlayerGiftBag = config.GetIntValue("PopSortedNewPlayerGiftBag");
        string endPosSetting = config.GetStringValue("MapAreaEndPosZ");
        if (!string.IsNullOrEmpty(endPosSetting))
        {
            string[] endPositions = endPosSetting.Split(',');
            CapsConfig.MapAreaEndPoszArray = new float[endPositions.Length];
            for (int i = 0; i < CapsConfig.MapAreaEndPoszArray.Length; i++)
            {
                // Convert.ToSingle throws FormatException on any entry that is not a number.
                CapsConfig.MapAreaEndPoszArray[i] = Convert.ToSingle(endPositions[i]);
            }
        }
    }

    public static void LoadBombEffects()
    {
        m_bombEffectConfig = new ConfigOperator("BombEffects");
        m_bombEffectConfig.Read();
        // Clearing the cache makes parameters from the freshly read config get parsed again,
        // rather than the old lists being served.
        m_cameraEffectMap.Clear();
    }

    public static List<float> GetBombParas(string effect)
    {
        // The lookup and split run on every call, even on a cache hit.
        string[] values = m_bombEffectConfig.GetStringValue(effect).Split(',');
        if (!m_cameraEffectMap.ContainsKey(effect))
        {
            List<float> paras = new List<float>();
            foreach (string input in values)
            {
                paras.Add(Convert.ToSingle(input));
            }
            m_cameraEffectMap.Add(effect, paras);
            return paras;
        }
        // Returns the same cached list each time, so changes a caller makes to it show up in later
        // calls.
        return m_cameraEffectMap[effect];
    }
}
