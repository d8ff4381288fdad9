/// <summary>
/// Holds a macro's template. Only referenced, by SatMacro.
/// </summary>
public class MacroTemplateContainer
{
}
