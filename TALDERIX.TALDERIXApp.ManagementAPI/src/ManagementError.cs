/*
 * Pairs an error code with a message. The parameterless constructor and the shared None instance
 * both give code None and an empty message.
 */
namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class ManagementError
{
	public static ManagementError None = new ManagementError(ManagementErrorCode.None, string.Empty);

	public ManagementErrorCode Code;

	public string Message;

	public ManagementError()
	{
		Code = ManagementErrorCode.None;
		Message = string.Empty;
	}

	public ManagementError(ManagementErrorCode theErrorCode, string theMessage)
	{
		Code = theErrorCode;
		Message = theMessage;
	}
}
