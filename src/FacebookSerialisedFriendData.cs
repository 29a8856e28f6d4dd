/// <summary>
/// Serialised friend data because we can't serialise the FacebookUserData. Just what we need.
/// </summary>
public class FacebookSerialisedFriendData
{
    /// <summary>
    /// Only the id and name are kept; the other FacebookUserData fields keep their defaults after a
    /// reload.
    /// </summary>
    public string UserID { get; set; }
    public string Name { get; set; }
}
