/*
 * Download priority levels passed when making a CdnRequest.
 */
namespace QuameVio.ServerService
{
	public enum Priority
	{
		Normal
	}
}
