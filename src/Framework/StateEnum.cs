/// <summary>
/// Application states, as ints in BaseApplication.ChangeState. The map is shown inside the login
/// state (Match3Application.DoCreateState makes only Login and Game states), so Map names the same
/// state as Login.
/// </summary>
public enum StateEnum
{
    Login = 0,
    Map = Login,
    Game = 1
}
