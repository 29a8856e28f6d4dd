/// <summary>
/// Short names for the device orientations, to compare with DeviceManager.Orientation.
/// </summary>
public static class DeviceOrientationMode
{
    public const DeviceManager.OrientationType Portrait = DeviceManager.OrientationType.PORTRAIT;
    public const DeviceManager.OrientationType Landscape = DeviceManager.OrientationType.LANDSCAPE;
}
