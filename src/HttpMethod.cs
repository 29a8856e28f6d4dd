/// <summary>
/// The HTTP verb of a backend request (BaseServiceRequest); the Facebook calls pass it on too.
/// </summary>
public enum HttpMethod
{
	GET,
	POST,
	PUT,
	DELETE
}
