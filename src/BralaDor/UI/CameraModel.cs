namespace BralaDor
{
    /// <summary>Which camera the 3D content is shown through.</summary>
    public enum CameraModel
    {
        Normal,
        AR
    }
}
