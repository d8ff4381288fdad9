// Stand-in for Command Terminal's CommandArg: the type of a command's arguments (the scripts read none of its members).
namespace CommandTerminal
{
    public struct CommandArg
    {
    }
}
