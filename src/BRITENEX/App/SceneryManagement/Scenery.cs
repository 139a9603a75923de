namespace BRITENEX.App.SceneryManagement
{
    public enum Scenery
    {
        NONE,
        THEATER,
        BEACH,
        STADIUM,
        THREESIXTY,
        ONEEIGHTY,
        VOID
    }

    /// <summary>
    /// Whether a scenery is a 3D room or a stereo video sphere.
    /// </summary>
    public enum SceneryType
    {
        SCENERY_STEREO,
        SCENERY_3D
    }
}
