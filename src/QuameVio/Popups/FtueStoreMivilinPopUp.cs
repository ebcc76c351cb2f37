namespace QuameVio.Popups
{
    /// <summary>
    /// First-time help for the decoration store (resource "FtueStoreMivilinPopUp").
    /// </summary>
    public class FtueStoreMivilinPopUp : ClosePopup
    {
    }
}
