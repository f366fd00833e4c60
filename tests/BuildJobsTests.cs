using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CellTests
{
    [Fact]
    public void PositionPacksCellsAndPortalCopiesOnlyItsEnds()
    {
        // Packing and unpacking agree: 43 comes back as the same position through both
        // CreatePosition and FromInt. The squared distance from (0,0) to (3,4) is 3*3 + 4*4 = 25.
        var p = new Position(3, 4);
        Assert.Equal(43, p.ToInt());
        Assert.True(Position.CreatePosition(43).Equals(p));
        var q = new Position();
        q.FromInt(p.ToInt());
        Assert.True(q.Equals(p));
        Assert.Equal(25, Position.GetSquaredDistance(new Position(0, 0), p));
        p.MakeItUnAvailable();
        Assert.False(p.IsAvailable());

        // A fresh Portal starts with both ends unavailable, the same state that MakeItUnAvailable
        // leaves on a Position.
        var portal = new Portal();
        Assert.False(portal.from.IsAvailable());
        Assert.False(portal.to.IsAvailable());
        portal.from = new Position(1, 2);
        portal.to = new Position(5, 6);
        portal.flag = 7;
        portal.bStoped = true;
        portal.bProcessed = true;
        // The copy keeps from, to and flag (7), but it starts with bStoped and bProcessed false
        // even though both were set on the source.
        var copy = new Portal(portal);
        Assert.True(copy.from.Equals(portal.from) && copy.to.Equals(portal.to));
        Assert.Equal(7, copy.flag);
        Assert.False(copy.bStoped || copy.bProcessed);
    }
}

public class ServerFlagTests : GameTest
{
    [Fact]
    public void FlagsAreSavedAndReadBackAfterARestart()
    {
        // Clearing Instance first lets the constructor register a new one. In the flag text,
        // entries are split by '|' and each name is split from its value by ','. The 'broken'
        // entry has no value and is dropped, and of the two Ads entries the first (1) wins.
        ServerFlag.Instance = null;
        new ServerFlag();
        ServerFlag.Instance.LoadServerFlag("Ads,1|Notice,hello|broken|Ads,2");
        Assert.Equal(1, ServerFlag.Instance.GetIntFlag("Ads"));

        // After Restart, a new instance reads the saved flags back. An absent name gives 0 or an
        // empty string, while a value that is not a number makes GetIntFlag throw FormatException.
        Restart();
        ServerFlag.Instance = null;
        var reloaded = new ServerFlag();
        Assert.Same(reloaded, ServerFlag.Instance);
        Assert.Equal(1, reloaded.GetIntFlag("Ads"));
        Assert.Equal("hello", reloaded.GetStringFlag("Notice"));
        Assert.False(reloaded.ContainsKey("broken"));
        Assert.Equal(0, reloaded.GetIntFlag("Missing"));
        Assert.Equal(string.Empty, reloaded.GetStringFlag("Missing"));
        Assert.Throws<FormatException>(() => reloaded.GetIntFlag("Notice"));

        // Only the first instance loads and becomes Instance.
        new ServerFlag();
        Assert.Same(reloaded, ServerFlag.Instance);
    }
}

public class CustomConfigTests : GameTest
{
    [Fact]
    public void VersionCodeSeparatesEveryDigit()
    {
        Assert.Equal("0.5.0.4", CustomConfig.GetVersionCode());
    }

    [Fact]
    public void InitReadsTheGameConfigAndReloadsBombEffects()
    {
        // GetBombParas returns the same list on repeated calls until Init reloads the bomb
        // effects, which yields a new list.
        var config = new ConfigOperator("GameConfig");
        config.Read();
        CustomConfig.LoadBombEffects();
        List<float> cached = CustomConfig.GetBombParas("ShpereEffect");
        Assert.Same(cached, CustomConfig.GetBombParas("ShpereEffect"));

        CustomConfig.Init(config);

        Assert.NotSame(cached, CustomConfig.GetBombParas("ShpereEffect"));
        // These values come from the GameConfig read above; Init also fills
        // CapsConfig.MapAreaEndPoszArray.
        Assert.Equal(10, CustomConfig.Add5StepStageNum);
        Assert.Equal(new[] { 10, 20, 30 }, CustomConfig.PopSortedGiftBagStage);
        Assert.Equal(7, CustomConfig.CollectCountColor.Length);
        Assert.Equal("#ff5a5a", CustomConfig.CollectCountColor[0]);
        Assert.Equal(new[] { 1500f, 3000f, 4500f, 6000f }, CapsConfig.MapAreaEndPoszArray);
    }
}

public class GridSpritesTests : GameTest
{
    [Fact]
    public void DestoryLayersDestroysEveryLayerAndEmptiesTheCell()
    {
        var cell = new GameObject("Cell");
        var grid = new GridSprites
        {
            layer0 = Child(cell, "layer0").AddComponent<UISprite>(),
            layerIce = Child(cell, "ice").AddComponent<UISprite>(),
            layerTranspoter = Child(cell, "transpoter").AddComponent<UISprite>(),
            bigGrid = Child(cell, "bigGrid").transform,
            portal = Child(cell, "portal"),
        };
        // Each layer field is nulled, and every child of the cell is gone once a frame has passed.
        // A second call on the emptied cell must not throw.
        grid.DestoryLayers();
        Frames(1);

        Assert.Null(grid.layer0);
        Assert.Null(grid.layerIce);
        Assert.Null(grid.bigGrid);
        Assert.Null(grid.portal);
        Assert.Null(grid.layerTranspoter);
        Assert.Equal(0, cell.transform.childCount);
        grid.DestoryLayers();
    }
}

public class ShowingNumberEffectTests : GameTest
{
    [Fact]
    public void NumberFloatsFromTheCellAndEndsWithItsFade()
    {
        var board = new GameObject("Board");
        var template = Child(board, "Number");
        template.AddComponent<UILabel>();
        template.AddComponent<TweenAlpha>().duration = 0.8f;
        template.AddComponent<TweenPosition>();
        template.AddComponent<TweenScale>();
        template.SetActive(false);

        var effect = new ShowingNumberEffect();
        // The template is child 0 of the board and stays inactive, so the shown number is read as
        // child 1, an active copy.
        effect.Init(template);
        effect.SetNumber(120, 10, 50, TBlockColor.Red);

        GameObject shown = board.transform.GetChild(1).gameObject;
        var label = shown.GetComponent<UILabel>();
        Assert.True(shown.activeSelf);
        Assert.Equal("120", label.text);
        Assert.Equal(new Color(0.9019608f, 0.22352941f, 0.30588236f), label.color);
        // The copy starts at the given x with y negated (50 becomes -50) and floats to y -20,
        // which is 30 units up. A Red block gives the colour checked above.
        Assert.Equal(new Vector3(10, -50, -120), shown.transform.localPosition);
        Assert.Equal(new Vector3(10, -20, 0), shown.GetComponent<TweenPosition>().to);
        Assert.False(effect.IsEnd());

        // After 30 frames the effect reports its end. SetFree then hides the copy, and the label's
        // font size reads 28 afterwards, not the 40 set just before.
        Frames(30);
        Assert.True(effect.IsEnd());
        effect.SetFontSize(40);
        effect.SetFree();
        Assert.False(shown.activeSelf);
        Assert.Equal(28, label.fontSize);
    }
}

public class UniIconTests : GameTest
{
    [Fact]
    public void SetIconShowsOnlyTheSpriteOfThePrefix()
    {
        var go = new GameObject("Icon");
        var icon = go.AddComponent<UniIcon>();
        icon.uiSingleIcon = Child(go, "Single").AddComponent<UISprite>();
        icon.uiBoardIcon = Child(go, "Board").AddComponent<UISprite>();
        icon.uiRiddle = Child(go, "Riddle").AddComponent<UISprite>();

        // The prefix before ':' picks which sprite is shown, and the rest becomes its spriteName.
        // The second call hides the sprite that the first one showed.
        icon.SetIcon("UISingle:coin");
        icon.SetIcon("UIBoard:star");

        Assert.False(icon.uiSingleIcon.gameObject.activeSelf);
        Assert.False(icon.uiRiddle.gameObject.activeSelf);
        Assert.True(icon.uiBoardIcon.gameObject.activeSelf);
        Assert.Equal("star", icon.uiBoardIcon.spriteName);
        Assert.Equal("UIBoard:star", icon.iconString);
    }
}

public class TreeManagerTests : GameTest
{
    [Fact]
    public void OnlyOneInstanceAndReLoadReplacesIt()
    {
        // ReLoad always makes a new Singleton. Constructing one directly while an instance exists
        // throws and leaves the old one in place.
        TreeManager.ReLoad();
        TreeManager first = TreeManager.Singleton;
        Assert.NotNull(first);
        Assert.Throws<Exception>(() => new TreeManager());
        Assert.Same(first, TreeManager.Singleton);
        TreeManager.ReLoad();
        Assert.NotSame(first, TreeManager.Singleton);
    }
}

public class WindowFrameworkTests : GameTest
{
    [Fact]
    public void WindowOpensFromItsViewAndItsButtonClosesIt()
    {
        var root = new GameObject("NGUIRootUI");
        Child(root, "CameraUI");
        foreach (string anchor in new[] { "TopAnchor", "CenterAnchor", "BottomAnchor", "BottomRightAnchor" })
        {
            Child(root, anchor);
        }
        new UIWindowManager();
        new LoginStateDefaultImpl();

        // The window is built from its view and placed under CenterAnchor, as the Find path below
        // checks. GetUIWindow gives the same instance for a type on every call.
        var window = UIWindowManager.Singleton.GetUIWindow<UIComeingSoon>();
        Assert.Same(window, UIWindowManager.Singleton.GetUIWindow<UIComeingSoon>());
        LoginState.Instance.PopUpWindow(window);
        Frames(1);
        Assert.True(window.Visible);
        Assert.True(UIWindowManager.Singleton.IsVisible<UIComeingSoon>());
        Assert.NotNull(GameObject.Find("NGUIRootUI/CenterAnchor/UIComeingSoon/OKBtn"));

        // The click reaches the active OK button through HostSession by its path. It hides the
        // window and its object, and no exception is recorded in the engine loop.
        Assert.True(HostSession.FindActive("UIComeingSoon/OKBtn") != null);
        new HostSession(Console.Out).Click("UIComeingSoon/OKBtn");

        Assert.False(window.Visible);
        Assert.False(window.mUIObject.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
