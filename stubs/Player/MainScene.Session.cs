// The Unity player's part (a stand-in): scene 2's session keeper, as the scene file holds it.
namespace Player
{
    public static partial class MainScene
    {
        /// <summary>ApiRefresh among the managers: from the scene's start it refreshes the access token through /refresh, then on its
        /// period, after the login scene (and its own refresh loop) is gone.</summary>
        static void Session()
        {
            SceneBuilder.Child<ApiRefresh>(managers, "ApiRefresh");
        }
    }
}
