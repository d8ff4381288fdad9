/*
 * Maps the category codes 0 to 4 from Categories to a display color and a name by indexing two
 * parallel arrays, so the constants must stay in step with the array order.
 */
using UnityEngine;

public struct Categories
{
    public static int FRIEND = 0;
    public static int FOE = 1;
    public static int NEUTRAL = 2;
    public static int UNKNOWN = 3;
    public static int COMMS_DOWN = 4;
}

public static class Category
{
    static class CategoryColors
    {
        public static Color[] Colors = {new Color(0.4f, 0.6f, 1f), new Color(1f, 0.4f, 0.4f), Color.green, Color.yellow, Color.grey};
    }

    static class CategoryNames
    {
        public static string[] Names = {"Friend", "Foe", "Neutral", "Unknown", "Comms Down"};
    }
    
    public static Color getColor(int theId)
    {
        // Any code outside 0..4 throws IndexOutOfRangeException; getName behaves the same way.
        return CategoryColors.Colors[theId];
    }

    public static string getName(int theId)
    {
        return CategoryNames.Names[theId];
    }

}
