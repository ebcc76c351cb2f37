namespace QuameVio.Popups
{
    public interface IPopupService
    {
        /// <summary>The popup made from the resource of that name; made once, then the same one.</summary>
        T GetPopup<T>(string name) where T : BasePopup;

        void OpenAndGoToFrontOfQueue(BasePopup popup);

        void ClosePopup(BasePopup popup);
    }
}
