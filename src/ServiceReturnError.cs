/// <summary>
/// Why a backend request failed: no connection (Offline) or the HTTP status the server answered,
/// as BaseServiceRequest maps it.
/// </summary>
public enum ServiceReturnError
{
	Offline,
	ServerNotFound,
	ServerError,
	Unauthorized,
	NotModified,
	BadRequest,
	Conflict,
	InvalidReceipt,
	Other
}
