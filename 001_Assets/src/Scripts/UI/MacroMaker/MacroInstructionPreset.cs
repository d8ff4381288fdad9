/// <summary>
/// A preset of a macro instruction's arguments. Only referenced, by SatArgumentWindow.
/// </summary>
public class MacroInstructionPreset
{
}
