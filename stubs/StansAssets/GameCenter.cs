// Stand-in for the Stan's Assets Game Center plugin: init signs in the player that the settings file
// names (see SignInSettings); Player stays null when it names none.
public class GK_Player
{
    public string Id { get; private set; }

    public GK_Player(string id)
    {
        Id = id;
    }
}

public static class GameCenterManager
{
    public static GK_Player Player { get; private set; }

    public static void init()
    {
        string id = SignInSettings.Get("gamecenter", "id");
        Player = string.IsNullOrEmpty(id) ? null : new GK_Player(id);
    }
}
