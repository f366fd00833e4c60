using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>Kind of pet skill; Attrack pets show their collect progress as numbers.</summary>
public enum PetType
{
    Attrack = 0,
}

/// <summary>One row of the pet table.</summary>
public class PetData
{
    public PetEnum id;
    public string name;
    public PetType type;
    /// <summary>Stage whose completion unlocks the pet; 9999 for pets not unlocked by stages.</summary>
    public int openStage;
    /// <summary>1 when the pet can be taken into the challenge.</summary>
    public int canUseInChallenge;
    /// <summary>Block colour the pet collects in a challenge game.</summary>
    public TBlockColor collectColor;
    /// <summary>In-game item that belongs to this pet, PurchasedItem.None if none.</summary>
    public PurchasedItem item;
    /// <summary>Per level (index level - 1): coins to level up when points are short.</summary>
    public int[] levelUpGold = new int[0];
    /// <summary>Per level (index level - 1): pet points a level-up costs.</summary>
    public int[] levelUpPoint = new int[0];
    /// <summary>Per level (index level - 1): collected blocks that fill the pet's power.</summary>
    public int[] needPower = new int[0];
    /// <summary>Per level (index level - 1): skill text.</summary>
    public string[] skillDescriptions = new string[0];
}

/// <summary>A pet the player owns: its level, and its power while playing a challenge.</summary>
public class PetObj
{
    public PetData petData;
    public int level;
    public int collectPower;
}

/// <summary>
/// Pets: the pet table, the pets owned with their levels, the three challenge slots, and pet
/// points (LocalUser.Current.PetPoint, saved as "PetPoint").
/// </summary>
public class PetManager
{
    public const int MaxLevel = 5;
    public const int MaxPetPosition = 3;

    public static PetManager Singleton;

    public List<PetData> PetsList = new List<PetData>();
    public Dictionary<PetEnum, PetObj> MyPets = new Dictionary<PetEnum, PetObj>();
    /// <summary>Pet in each challenge slot, PetEnum.None for an empty slot.</summary>
    public List<PetEnum> PetsUsedInChallenge = new List<PetEnum>();

    /// <summary>Pets taken into the current challenge game (see LoadPetsForGame).</summary>
    List<PetObj> m_inGamePets = new List<PetObj>();
    Dictionary<TBlockColor, PetEnum> m_petScoreColor = new Dictionary<TBlockColor, PetEnum>();

    public PetManager()
    {
        Singleton = this;
        LoadPetsConfig();
        Load();
    }

    /// <summary>
    /// Reads Resources/Config/Pets.txt; the per-level columns are comma-separated (skills
    /// separated by '/').
    /// </summary>
    void LoadPetsConfig()
    {
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("Pets"))
        {
            PetsList.Add(new PetData
            {
                id = (PetEnum)Enum.Parse(typeof(PetEnum), row["Id"]),
                name = row["Name"],
                type = (PetType)Enum.Parse(typeof(PetType), row["Type"]),
                openStage = Convert.ToInt32(row["OpenStage"]),
                canUseInChallenge = Convert.ToInt32(row["CanUseInChallenge"]),
                collectColor = (TBlockColor)Enum.Parse(typeof(TBlockColor), row["CollectColor"]),
                item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), row["Item"]),
                levelUpGold = Ints(row["LevelUpGold"]),
                levelUpPoint = Ints(row["LevelUpPoint"]),
                needPower = Ints(row["NeedPower"]),
                skillDescriptions = row["Skills"].Split('/'),
            });
        }
    }

    static int[] Ints(string text)
    {
        return text.Split(',').Select(p => Convert.ToInt32(p.Trim())).ToArray();
    }

    /// <summary>Second start step, once the login screen is up: grants pets earned so far.</summary>
    public void InitStage2()
    {
        UnlockNormalPet();
    }

    /// <summary>Gives level 1 of every pet whose open stage the player has finished.</summary>
    public void UnlockNormalPet()
    {
        bool changed = false;
        foreach (PetData data in PetsList)
        {
            if (data.openStage <= LocalUser.Current.FinishedStageCount && !MyPets.ContainsKey(data.id))
            {
                MyPets[data.id] = new PetObj { petData = data, level = 1 };
                changed = true;
            }
        }
        if (changed)
        {
            Save();
        }
    }

    public void AddPetScoreColorMapping(TBlockColor color, PetEnum pet)
    {
        m_petScoreColor[color] = pet;
    }

    public PetData GetPetData(PetEnum pet)
    {
        return PetsList.FirstOrDefault(p => p.id == pet);
    }

    /// <summary>The owned pet, or null.</summary>
    public PetObj GetPetObj(PetEnum pet)
    {
        PetObj obj;
        return MyPets.TryGetValue(pet, out obj) ? obj : null;
    }

    public void AddPetPoint(int point)
    {
        LocalUser.Current.PetPoint += point;
        DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
    }

    /// <summary>Spends pet points; false (and nothing spent) when there are too few.</summary>
    public bool UsePetPoint(int point)
    {
        if (LocalUser.Current.PetPoint < point)
        {
            return false;
        }
        LocalUser.Current.PetPoint -= point;
        DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
        return true;
    }

    /// <summary>Opens the next challenge slot.</summary>
    public void UnlockPetPosition()
    {
        if (LocalUser.Current.ChallengeTakePetCount >= MaxPetPosition)
        {
            return;
        }
        LocalUser.Current.ChallengeTakePetCount++;
        DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
    }

    /// <summary>
    /// Cost of the owned pet's next level: basePoint pet points, or needGold coins when the
    /// points are short; needPoint is how many points are missing.
    /// </summary>
    public void GetLevelUpNeed(PetEnum pet, out int needGold, out int needPoint, out int basePoint)
    {
        needGold = 0;
        needPoint = 0;
        basePoint = 0;
        PetObj obj = GetPetObj(pet);
        if (obj == null)
        {
            return;
        }
        int index = obj.level - 1;
        needGold = ValueAt(obj.petData.levelUpGold, index);
        basePoint = ValueAt(obj.petData.levelUpPoint, index);
        needPoint = Math.Max(0, basePoint - LocalUser.Current.PetPoint);
    }

    /// <summary>
    /// Raises the owned pet one level, paid with pet points when there are enough, else with
    /// coins. False when below the cap nothing could pay for it.
    /// </summary>
    public bool LevelUp(PetEnum pet)
    {
        PetObj obj = GetPetObj(pet);
        if (obj == null || obj.level >= MaxLevel)
        {
            return false;
        }
        int needGold, needPoint, basePoint;
        GetLevelUpNeed(pet, out needGold, out needPoint, out basePoint);
        if (needPoint == 0)
        {
            UsePetPoint(basePoint);
        }
        else if (!PaymentManager.GetInstance().ConsumeCoins(needGold))
        {
            return false;
        }
        obj.level++;
        Save();
        return true;
    }

    /// <summary>Collected blocks that fill the pet's power at its level.</summary>
    public int GetNeedPower(PetObj obj)
    {
        return ValueAt(obj.petData.needPower, obj.level - 1);
    }

    /// <summary>Skill text at the pet's level and at the next one (empty at the cap).</summary>
    public void GetPetSkillDescription(PetEnum pet, out string current, out string next)
    {
        current = string.Empty;
        next = string.Empty;
        PetData data = GetPetData(pet);
        if (data == null)
        {
            return;
        }
        PetObj obj = GetPetObj(pet);
        int level = obj != null ? obj.level : 1;
        current = TextAt(data.skillDescriptions, level - 1);
        next = level < MaxLevel ? TextAt(data.skillDescriptions, level) : string.Empty;
    }

    /// <summary>Takes the owned pets in the challenge slots into the game, with no power yet.</summary>
    public void LoadPetsForGame()
    {
        m_inGamePets.Clear();
        foreach (PetEnum pet in PetsUsedInChallenge)
        {
            PetObj obj = GetPetObj(pet);
            if (obj != null)
            {
                obj.collectPower = 0;
                m_inGamePets.Add(obj);
            }
        }
    }

    public void UnLoadPetsForGame()
    {
        foreach (PetObj obj in m_inGamePets)
        {
            obj.collectPower = 0;
        }
        m_inGamePets.Clear();
    }

    /// <summary>The in-game pet that collects this colour, or null.</summary>
    public PetObj GetInGamePetByColor(TBlockColor color)
    {
        return m_inGamePets.FirstOrDefault(p => p.petData.collectColor == color);
    }

    /// <summary>The in-game pet whose item this is, or null.</summary>
    public PetObj GetPetByItem(PurchasedItem item)
    {
        return m_inGamePets.FirstOrDefault(p => p.petData.item == item);
    }

    /// <summary>Saves owned pet levels ("PetLevels") and the challenge slots ("PetsUsedInChallenge").</summary>
    public void Save()
    {
        StringBuilder levels = new StringBuilder();
        foreach (KeyValuePair<PetEnum, PetObj> pair in MyPets)
        {
            if (levels.Length > 0)
            {
                levels.Append(';');
            }
            levels.Append((int)pair.Key).Append(':').Append(pair.Value.level);
        }
        DB.SetString("PetLevels", levels.ToString());
        DB.SetString("PetsUsedInChallenge", string.Join(",", PetsUsedInChallenge.Select(p => ((int)p).ToString()).ToArray()));
    }

    void Load()
    {
        MyPets.Clear();
        if (DB.HasKey("PetLevels"))
        {
            foreach (string part in DB.GetString("PetLevels").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = part.Split(':');
                int id, level;
                if (fields.Length != 2 || !int.TryParse(fields[0], out id) || !int.TryParse(fields[1], out level))
                {
                    continue;
                }
                PetData data = GetPetData((PetEnum)id);
                if (data != null && level > 0)
                {
                    MyPets[data.id] = new PetObj { petData = data, level = level };
                }
            }
        }

        PetsUsedInChallenge.Clear();
        if (DB.HasKey("PetsUsedInChallenge"))
        {
            foreach (string part in DB.GetString("PetsUsedInChallenge").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int id;
                if (int.TryParse(part, out id) && PetsUsedInChallenge.Count < MaxPetPosition)
                {
                    PetsUsedInChallenge.Add((PetEnum)id);
                }
            }
        }
        while (PetsUsedInChallenge.Count < MaxPetPosition)
        {
            PetsUsedInChallenge.Add(PetEnum.None);
        }
    }

    static int ValueAt(int[] values, int index)
    {
        if (values == null || values.Length == 0)
        {
            return 0;
        }
        return values[Mathf.Clamp(index, 0, values.Length - 1)];
    }

    static string TextAt(string[] values, int index)
    {
        if (values == null || index < 0 || index >= values.Length)
        {
            return string.Empty;
        }
        return values[index];
    }
}
