namespace BRITENEX.App.MovieDataSource.Jalsavex
{
    /// <summary>
    /// The language version of a trailer video, as the trailer API numbers it in "format".
    /// </summary>
    public enum LanguageVersion
    {
        NORMAL,
        VOST,
        VO
    }
}
