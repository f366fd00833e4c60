/*
 * Top-anchored banner for an achievement. PopArchivement shows the window and formats the
 * localized text for "Archivement" plus the id, filling in the target at the data's current
 * progress index.
 */
using System;
using UnityEngine;

public class UIGetArchivement : UIWindow
{
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
    }

    public void PopArchivement(ArchivementData data)
    {
        ShowWindow();
        UILabel nameTxt = GetChildComponent<UILabel>("ArchivementContent");
        if (data.type == ArchivementType.Normal)
            nameTxt.text = String.Format(Localization.Get("Archivement" + data.id.ToInt()), data.targets[data.currentProgress]);
        else
            nameTxt.text = String.Format(Localization.Get("Archivement" + data.id.ToInt()), data.targets[data.currentProgress]);
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }
}
