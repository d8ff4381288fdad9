namespace SatInfo
{
    internal class ContentDivider : ContentItem
    {
        protected override void AssignItems()
        {
            return; //Nothing to do, no text to assign.
        }
    }
}
