using InControl;

/// <summary>
/// The player's rebindable actions: keyboard on Jump/Gun/Restart, pad on the Alt ones.
/// </summary>
public class RunActions : PlayerActionSet
{
    public PlayerAction Jump, AltJump, Gun, AltGun, Restart, AltRestart;

    public RunActions()
    {
        Jump = CreatePlayerAction("Jump");
        AltJump = CreatePlayerAction("AltJump");
        Gun = CreatePlayerAction("Gun");
        AltGun = CreatePlayerAction("AltGun");
        Restart = CreatePlayerAction("Restart");
        AltRestart = CreatePlayerAction("AltRestart");
    }
}
