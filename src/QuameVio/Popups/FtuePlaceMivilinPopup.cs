namespace QuameVio.Popups
{
    /// <summary>
    /// First-time help for placing a bought decoration (resource "FtuePlaceMivilinPopUp").
    /// </summary>
    public class FtuePlaceMivilinPopup : ClosePopup
    {
    }
}
