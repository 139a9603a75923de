/*
 * Names the four places movies can come from: three APIs and local.
 */
namespace BRITENEX.App.MovieDataSource
{
    public enum MovieSource
    {
        API_SOURCE_JALSAVEX,
        API_SOURCE_BRITENEX,
        API_SOURCE_360,
        LOCAL_SOURCE
    }
}
