namespace EVRAFEN.Utilities
{
    public static class StringUtils
    {
        /// <summary>
        /// Joins the lines into one text, one a line.
        /// </summary>
        public static string Multiline(params string[] lines)
        {
            return string.Join("\n", lines);
        }
    }
}
