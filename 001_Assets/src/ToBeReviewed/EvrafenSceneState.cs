/// <summary>
/// Two mode flags held in static fields, shared app-wide and both false at start.
/// </summary>
public static class EvrafenSceneState
{
    public static bool ExplodedMode = false;

    public static bool CommandAndControlMode = false;
}
