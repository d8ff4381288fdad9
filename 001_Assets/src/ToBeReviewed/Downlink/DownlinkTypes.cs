/*
 * Names file kinds numbered from 1, so the default value 0 matches no member.
 */
namespace EVRAFEN.Downlinking
{
    public enum FileType
    {
        Image = 1,
        Log = 2,
        Other = 3
    }
}
