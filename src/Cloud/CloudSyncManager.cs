using System;
using System.Collections.Generic;

/// <summary>
/// Copies the player's progress between this device (LocalUser, DB) and the cloud user record.
/// Each synced field is a key of the record with a way to read it locally and a way to apply
/// the cloud's value locally.
/// </summary>
public class CloudSyncManager
{
    private class SyncField
    {
        public string Key;
        public Func<object> ReadLocal;
        public Action<object> ApplyToLocal;
    }

    public static CloudSyncManager Instance { get; private set; }

    private readonly List<SyncField> m_fields = new List<SyncField>();

    public CloudSyncManager()
    {
        Instance = this;
    }

    /// <summary>Registers the fields the game syncs: stage progress, stars and scores, pet points and pet slots.</summary>
    public void InitCustomerSyncMethod()
    {
        m_fields.Clear();
        Add("AvailabeStage", () => LocalUser.Current.StageAvailableCount, v =>
        {
            LocalUser.Current.StageAvailableCount = CloudFields.ToInt(v);
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        });
        Add("FinishedStageCount", () => LocalUser.Current.FinishedStageCount, v =>
        {
            LocalUser.Current.FinishedStageCount = CloudFields.ToInt(v);
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
        });
        Add("NeedMoveHeadToNextStage", () => LocalUser.Current.NeedMoveHeadToNextStage, v =>
        {
            LocalUser.Current.NeedMoveHeadToNextStage = CloudFields.ToInt(v);
        });
        Add("TotalStar", () => LocalUser.Current.TotalStar, null);
        Add("Stars", () => CloudFields.FromIntList(LocalUser.Current.StageStars), v =>
        {
            LocalUser.Current.StageStars = MergeInto(LocalUser.Current.StageStars, CloudFields.ToIntArray(v));
            DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
        });
        Add("Scores", () => CloudFields.FromIntList(LocalUser.Current.StageScores), v =>
        {
            LocalUser.Current.StageScores = MergeInto(LocalUser.Current.StageScores, CloudFields.ToIntArray(v));
            DB.SetIntArray("StageScores", LocalUser.Current.StageScores);
        });
        Add("PetPoint", () => LocalUser.Current.PetPoint, v =>
        {
            LocalUser.Current.PetPoint = CloudFields.ToInt(v);
            DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
        });
        Add("ChallengeTakePetCount", () => LocalUser.Current.ChallengeTakePetCount, v =>
        {
            LocalUser.Current.ChallengeTakePetCount = CloudFields.ToInt(v);
            DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
        });
    }

    /// <summary>Writes the local values into the cloud user record (saved by the caller).</summary>
    public void SyncDataToCloud()
    {
        CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
        if (user == null)
        {
            return;
        }
        foreach (SyncField field in m_fields)
        {
            user[field.Key] = field.ReadLocal();
        }
    }

    /// <summary>
    /// When the cloud record is further on than this device (more stages open), its values
    /// replace the local ones. Then onFinished runs.
    /// </summary>
    public void SyncDataToClient(Action onFinished)
    {
        CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
        if (user != null && user.AvailabeStage > LocalUser.Current.StageAvailableCount)
        {
            foreach (SyncField field in m_fields)
            {
                if (field.ApplyToLocal != null && user.Has(field.Key))
                {
                    field.ApplyToLocal(user[field.Key]);
                }
            }
        }
        if (onFinished != null)
        {
            onFinished();
        }
    }

    private void Add(string key, Func<object> readLocal, Action<object> applyToLocal)
    {
        m_fields.Add(new SyncField { Key = key, ReadLocal = readLocal, ApplyToLocal = applyToLocal });
    }

    /// <summary>The cloud's values over the local ones; the longer of the two lengths.</summary>
    private static int[] MergeInto(int[] local, int[] cloud)
    {
        int[] result = new int[Math.Max(local != null ? local.Length : 0, cloud.Length)];
        if (local != null)
        {
            Array.Copy(local, result, local.Length);
        }
        Array.Copy(cloud, result, cloud.Length);
        return result;
    }
}
