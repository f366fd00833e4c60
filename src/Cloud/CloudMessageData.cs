using System;

/// <summary>A message from another player (friend request, heart, unlock help).</summary>
public class CloudMessageData : CloudObject
{
    public CloudMessageData()
        : base("GameMessages", BucketScope.Application)
    {
    }

    public string FromUserId
    {
        get { return CloudFields.ToStr(this["FromUserId"]); }
        set { this["FromUserId"] = value; }
    }

    public string DisplayName
    {
        get { return CloudFields.ToStr(this["DisplayName"]); }
        set { this["DisplayName"] = value; }
    }

    public string HeadUrl
    {
        get { return CloudFields.ToStr(this["HeadUrl"]); }
        set { this["HeadUrl"] = value; }
    }

    public KiiMsgType MsgType
    {
        get { return (KiiMsgType)CloudFields.ToInt(this["MsgType"]); }
        set { this["MsgType"] = (int)value; }
    }

    /// <summary>The message's content, e.g. the stage number of an unlock help.</summary>
    public string MsgData
    {
        get { return CloudFields.ToStr(this["MsgData"]); }
        set { this["MsgData"] = value; }
    }

    public bool IsRead
    {
        get { return CloudFields.ToBool(this["IsRead"]); }
        set { this["IsRead"] = value; }
    }

    /// <summary>Set once the message's request was answered.</summary>
    public bool IsFinished
    {
        get { return CloudFields.ToBool(this["IsFinished"]); }
        set { this["IsFinished"] = value; }
    }

    /// <summary>
    /// Saves the message read and agrees to it (CloudStore.AnswerGameMessage); once the answer went
    /// through it is saved finished, then onSuccess or onError follows.
    /// </summary>
    public void Read(Action onSuccess, Action onError)
    {
        IsRead = true;
        Save();
        CloudStore.Instance.AnswerGameMessage(this, () =>
        {
            IsFinished = true;
            Save((obj, state) =>
            {
                if (state.ResponseSuccess)
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
                else if (onError != null)
                {
                    onError();
                }
            });
        }, () =>
        {
            if (onError != null)
            {
                onError();
            }
        });
    }
}
