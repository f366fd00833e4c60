using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Pets, pet slots, the tree and the bottle: the game is started as the host starts it, from saved
/// data of a player who finished 25 stages, and played to the map.
/// </summary>
public class PetTests : GameTest
{
    void StartToMap(int petPoint, int coins)
    {
        StartAgain(() =>
        {
            DB.SetInt("FinishedStageCount", 25);
            DB.SetInt("StageAvailableCount", 26);
            DB.SetInt("PetPoint", petPoint);
            DB.SetInt("Coins", coins);
        });
    }

    void StartAgain(Action beforeStart = null)
    {
        Restart();
        Assert.True(StartToLogin(beforeStart));
        Click("UILogin/Body/PlayBtn");
        if (UIWindowManager.Singleton.IsVisible<UIComic>())
        {
            Click("UIComic/BtSkip");
        }
        host.Wait(9);
        Assert.Contains("[UIMap]", host.Screen());
    }

    void Click(string path)
    {
        Assert.True(host.Click(path), path);
        host.Wait(0.5f);
    }

    [Fact]
    public void ThePetListFromTheHudLevelsAPetByPointsThenByCoins()
    {
        StartToMap(15, 250);
        Click("UIHud/MainMenu/PetBtn");
        string screen = host.Screen();
        // The goat (stage 40) is selected and locked; the bear (stage 20) is owned at level 1.
        Assert.Contains("UIPetList/UserName text=\"羊羊\"", screen);
        Assert.Contains("UIPetList/UserType text=\"收集型\"", screen);
        Assert.Contains("UIPetList/Close/LockTxt text=\"通过40关解锁\"", screen);
        Assert.Contains("UIPetList/Pet1Btn/PetLevel text=\"1\"", screen);

        // The first pet button is the bear: 15 points cover its 10, so only the point button shows.
        Click("UIPetList/Pet1Btn");
        screen = host.Screen();
        Assert.Contains("UIPetList/Open/ProgressTxt text=\"15/10\"", screen);
        Assert.DoesNotContain("LevelUpByGold", screen);
        Click("UIPetList/LevelUp/LevelUpByPoint");
        screen = host.Screen();
        Assert.Contains("UIPetList/Open/LVTxt text=\"2\"", screen);
        Assert.Contains("UIPetList/Open/ProgressTxt text=\"5/20\"", screen);
        Assert.Contains("UIPetList/LevelUp/LevelUpByPoint sprite=BtnGreen [button disabled]", screen);
        Assert.Contains("UIPetList/LevelUp/LevelUpByGold/GoldNum text=\"200\"", screen);
        Assert.Equal(5, LocalUser.Current.PetPoint);

        // Short of points, coins pay: 200 of 250; then 50 coins are short of 400 and the store opens.
        Click("UIPetList/LevelUp/LevelUpByGold");
        Assert.Contains("UIPetList/Open/LVTxt text=\"3\"", host.Screen());
        Assert.Equal(50, LocalUser.Current.Coins);
        Click("UIPetList/LevelUp/LevelUpByGold");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        Assert.Equal(3, PetManager.Singleton.GetPetObj(PetEnum.Pet_Bear).level);
        Assert.Equal(50, LocalUser.Current.Coins);
        Assert.Empty(EngineLoop.Exceptions);

        StartAgain();
        Assert.Equal(3, PetManager.Singleton.GetPetObj(PetEnum.Pet_Bear).level);
        Assert.Null(PetManager.Singleton.GetPetObj(PetEnum.Pet_Goat));
        Assert.Equal(5, LocalUser.Current.PetPoint);
        Assert.Equal(50, LocalUser.Current.Coins);
    }

    [Fact]
    public void LevelUpRulesAtTheCapAndWithoutCoins()
    {
        StartToMap(0, 100);
        PetManager pets = PetManager.Singleton;
        // Not owned: nothing to level.
        Assert.False(pets.LevelUp(PetEnum.Pet_Goat));
        // 10 points are missing and 100 coins pay the first level; 200 coins are short for the next.
        int gold, point, basePoint;
        pets.GetLevelUpNeed(PetEnum.Pet_Bear, out gold, out point, out basePoint);
        Assert.Equal(new[] { 100, 10, 10 }, new[] { gold, point, basePoint });
        Assert.True(pets.LevelUp(PetEnum.Pet_Bear));
        Assert.False(pets.LevelUp(PetEnum.Pet_Bear));
        Assert.Equal(2, pets.GetPetObj(PetEnum.Pet_Bear).level);
        Assert.Equal(0, LocalUser.Current.Coins);

        pets.AddPetPoint(1000);
        while (pets.LevelUp(PetEnum.Pet_Bear))
        {
        }
        Assert.Equal(PetManager.MaxLevel, pets.GetPetObj(PetEnum.Pet_Bear).level);
        Assert.Equal(1000 - 20 - 40 - 80, LocalUser.Current.PetPoint);
        string current, next;
        pets.GetPetSkillDescription(PetEnum.Pet_Bear, out current, out next);
        Assert.Equal("收集18个红色水果后敲碎一个方块", current);
        Assert.Equal(string.Empty, next);

        // At the cap the list shows the cap instead of the level-up part.
        Click("UIHud/MainMenu/PetBtn");
        Click("UIPetList/Pet1Btn");
        string screen = host.Screen();
        Assert.Contains("UIPetList/Close/LockTxt text=\"已到达等级上限  \\^o^/ \"", screen);
        Assert.DoesNotContain("UIPetList/LevelUp", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void APetSlotIsBoughtFromTheChallengeListWithCoinsOrPetPointsAndUploaded()
    {
        StartToMap(150, 250);
        Click("UIHud/MainMenu/ChallengeBtn");
        host.Wait(3);
        // The second slot is not bought yet: its button opens the purchase.
        Click("UIChallengeList/Pets/Pet2Btn");
        string screen = host.Screen();
        Assert.Contains("UIChallengeList/Pets/PetTrans2/Lock sprite=Lock", screen);
        Assert.Contains("UIBuyPetPosition/BuyPositionGoldBtn/PositionGoldNum text=\"200\"", screen);
        Assert.Contains("UIBuyPetPosition/BuyPositionPetPointBtn sprite=BtnGreen [button disabled]", screen);
        Click("UIBuyPetPosition/BuyPositionGoldBtn");
        Assert.Equal(2, LocalUser.Current.ChallengeTakePetCount);
        Assert.Equal(50, LocalUser.Current.Coins);
        screen = host.Screen();
        Assert.DoesNotContain("[UIBuyPetPosition]", screen);
        Assert.DoesNotContain("PetTrans2/Lock", screen);
        Assert.Contains("\"ChallengeTakePetCount\": 2", File.ReadAllText(DataFile("cloudserver.json")));

        // The third slot costs 400: coins are short and the store opens.
        PetManager.Singleton.AddPetPoint(250);
        Click("UIChallengeList/Pets/Pet3Btn");
        Click("UIBuyPetPosition/BuyPositionGoldBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        Assert.Equal(2, LocalUser.Current.ChallengeTakePetCount);
        LoginState.Instance.CloseAllPopUpWindow();
        // 400 points open the point button, which takes half the price.
        Click("UIChallengeList/Pets/Pet3Btn");
        Click("UIBuyPetPosition/BuyPositionPetPointBtn");
        Assert.Equal(3, LocalUser.Current.ChallengeTakePetCount);
        Assert.Equal(200, LocalUser.Current.PetPoint);
        PetManager.Singleton.UnlockPetPosition();
        Assert.Equal(PetManager.MaxPetPosition, LocalUser.Current.ChallengeTakePetCount);
        Assert.Empty(EngineLoop.Exceptions);

        StartAgain();
        Assert.Equal(3, LocalUser.Current.ChallengeTakePetCount);
        Assert.Equal(200, LocalUser.Current.PetPoint);
    }

    [Fact]
    public void AChallengeSlotTakesAPetThatIsNotWorkingYet()
    {
        StartToMap(0, 0);
        Click("UIHud/MainMenu/ChallengeBtn");
        host.Wait(3);
        Click("UIChallengeList/Pets/Pet1Btn");
        Click("UISelectUser/Body/Pet");
        Click("UISelectUser/OKBtn");
        Assert.Equal(PetEnum.Pet_Bear, PetManager.Singleton.PetsUsedInChallenge[0]);
        Assert.DoesNotContain("[UISelectUser]", host.Screen());
        // Now working, the bear is not taken again.
        Click("UIChallengeList/Pets/Pet1Btn");
        Click("UISelectUser/Body/Pet");
        Click("UISelectUser/OKBtn");
        Assert.Contains("UISelectUser/SkillInfo text=\"→_→ 选了店员才能开始工作哦~ \"", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheBottleFillsItsSectionsFromAScoreOrShowsTheStarsWithout()
    {
        StartToMap(0, 0);
        // The stage info loads stage 20; the score fills the first section and half the second.
        Click("UIMap/Stages/Stage20");
        int[] stars = GlobalVars.CurStageData.StarScore;
        bool over = false;
        UIBottle bottle = UIWindowManager.Singleton.GetUIWindow<UIBottle>();
        bottle.ShowBottle(() => over = true, stars[0] + stars[1] / 2);
        host.Wait(3);
        string screen = host.Screen();
        Assert.True(over);
        Assert.Contains("BottleCamera/State1 sprite=BottleState1\n", screen.Replace("\r", ""));
        Assert.Contains("BottleCamera/State2 sprite=BottleState2 fill=0.50", screen);
        Assert.Contains("BottleCamera/State3 sprite=BottleState3 fill=0.00", screen);

        bottle.HideWindow();
        host.Wait(0.5f);
        Assert.DoesNotContain("[BottleCamera]", host.Screen());
        LocalUser.Current.StageStars[19] = 2;
        bottle.ShowBottle(null, 0);
        host.Wait(0.5f);
        screen = host.Screen();
        Assert.Contains("BottleCamera/State2 sprite=BottleState2", screen);
        Assert.DoesNotContain("State3", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheTreeGivesWhatItsGrownFunctionsGiveAtTheirStates()
    {
        // States by function index: colour score 2, challenge step 5 (past its last value), one
        // watering, the bomb after a bomb item.
        DB.SetIntArray("TreeFunctionState", new[] { 0, 0, 0, 2, 5, 1, 1, 0 });
        StartToMap(0, 0);
        TreeManager tree = TreeManager.Singleton;
        Assert.Equal(8, tree.TreeFunctions.Count);
        Assert.Equal("Item:ItemInGame_Hammer:1", "Item:" + tree.TreeFunctions[7].rewards.Items[0].ItemId + ":" + tree.TreeFunctions[7].rewards.Items[0].Value);
        Assert.Equal(new[] { 1, 5, 1 }, tree.TreeRewards[1][1]);
        Assert.Equal(1, tree.PlusChallengeStep.stage);
        Assert.Equal(3, tree.PlusChallengeStep.step);
        Assert.Equal(1, tree.FreeWateringCount);
        Assert.True(tree.IsGenerateBombAfterBombItemUsed);

        // Without states nothing is given.
        DB.DeleteKey("TreeFunctionState");
        TreeManager.ReLoad();
        Assert.Equal(0, TreeManager.Singleton.PlusChallengeStep.step);
        Assert.Equal(0, TreeManager.Singleton.FreeWateringCount);
        Assert.False(TreeManager.Singleton.IsGenerateBombAfterBombItemUsed);
    }
}
