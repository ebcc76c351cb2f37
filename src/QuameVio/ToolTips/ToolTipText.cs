namespace QuameVio.ToolTips
{
    /// <summary>
    /// A tooltip showing one localized text; set toolTipText.id to pick it.
    /// </summary>
    public class ToolTipText : BaseToolTip
    {
        public LocalizedText toolTipText;
    }
}
