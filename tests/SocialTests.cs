using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Two players, each with a data folder of their own and one cloud server file between them, as two
/// devices would share the server: what one sends through the social windows, the other receives.
/// </summary>
public class SocialTests : GameTest, IDisposable
{
    HostSession host;

    static CloudGameUser Me
    {
        get { return CloudLoginManager.Instance.CurrentUser; }
    }

    /// <summary>
    /// A start of the game as that player, up to the login window with the cloud user logged in; a
    /// new player takes a name as UIChangeName gives it.
    /// </summary>
    void Start(string player)
    {
        string shared = Path.Combine(DataDir, "cloudserver.json");
        string dir = Path.Combine(DataDir, player);
        Restart();
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
            if (!File.Exists(shared))
            {
                File.WriteAllText(shared, "{}");
            }
            File.CreateSymbolicLink(Path.Combine(dir, "cloudserver.json"), shared);
        }
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        NewProcess();
        Program.BuildScene();
        host = new HostSession(TextWriter.Null);
        for (int i = 0; i < 900 && !(Match3Application.Singleton != null && Match3Application.Singleton.LoadingFinished
            && UIWindowManager.Singleton.IsVisible<UILogin>() && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess); i++)
        {
            host.RunFrames(1);
        }
        host.Wait(1);
        if (LocalUser.Current.IsDefaultName())
        {
            CloudLoginManager.Instance.ChangeName(char.ToUpper(player[0]) + player.Substring(1));
            CloudLoginManager.Instance.UploadUserData();
            host.Wait(0.5f);
        }
    }

    /// <summary>A new process starts with no singletons and a new LocalUser.</summary>
    static void NewProcess()
    {
        foreach (var field in typeof(Match3Application).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsInitOnly && !f.IsLiteral && !f.DeclaringType.IsGenericTypeDefinition && f.FieldType.IsAssignableFrom(f.DeclaringType)))
        {
            field.SetValue(null, null);
        }
        typeof(LocalUser).GetProperty("Current").GetSetMethod(true).Invoke(null, new object[] { new LocalUser() });
    }

    public new void Dispose()
    {
        base.Dispose();
        NewProcess();
    }

    /// <summary>The social window as the game opens it (FruitMixApplication's "social" link).</summary>
    string ShowSocial()
    {
        UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI();
        host.Wait(0.5f);
        return host.Screen();
    }

    void Click(string path, float wait = 0.5f)
    {
        Assert.True(host.Click(path), path + "\n" + host.Screen() + string.Join("\n", UnityEngine.EngineLoop.Exceptions));
        host.Wait(wait);
    }

    static JObject Server(string dataDir)
    {
        return JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "cloudserver.json")));
    }

    [Fact]
    public void AFriendRequestByIdMakesBothPlayersFriends()
    {
        Start("ann");
        int annId = Me.NumberId;
        Start("bob");
        Assert.Contains("UISocial/EmptyFriend/AddFriendBtn1", ShowSocial());
        Click("UISocial/EmptyFriend/AddFriendBtn1");
        Click("UIAddFriend/TabBtn2");
        Assert.Contains("UIAddFriend/AddFriend/UserID text=\"我的ID：2\"", host.Screen());
        Assert.True(host.TypeInto("UIAddFriend/AddFriend/NumberIdTxt", annId.ToString()));
        Click("UIAddFriend/AddFriend/AddBtn", 1);

        Start("ann");
        string screen = ShowSocial();
        Assert.Contains("MessageItem/UserName text=\"Bob\"", screen);
        Assert.Contains("MessageItem/Content text=\"请求加你为好友\"", screen);
        Click("UISocial/Message/MessageList/MessageItem/Btn1", 1);
        Assert.Contains("MessageItem/State sprite=Finished", host.Screen());
        Assert.Equal("Bob", Assert.Single(Me.Friends).DisplayName);

        Start("bob");
        Assert.Equal("Ann", Assert.Single(Me.Friends).DisplayName);
        screen = ShowSocial();
        Assert.Contains("FriendItem/UserName text=\"Ann\"", screen);
        Assert.Contains("MyInfo/FriendCount text=\"好友：1/20\"", screen);
        Assert.Equal(0, UnityEngine.EngineLoop.Exceptions.Count);
    }
}
