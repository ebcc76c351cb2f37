/// <summary>
/// The in-app-message sale button's state, read by other offers so they keep out of its way. It
/// stays NONE while no sale button runs.
/// </summary>
public static class IamSaleButton
{
	public enum Status
	{
		NONE,
		START,
		SHOWN
	}

	public static Status BtnStatus = Status.NONE;
}
