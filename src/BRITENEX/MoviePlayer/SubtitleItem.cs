/*
 * Holds one caption with its start and end times in seconds; players match these against the
 * playback position.
 */
namespace BRITENEX.MoviePlayer
{
    public class SubtitleItem
    {
        public string Caption;
        public double TimeStart;
        public double TimeEnd;

        public SubtitleItem(string caption, double timeStart, double timeEnd)
        {
            Caption = caption;
            TimeStart = timeStart;
            TimeEnd = timeEnd;
        }
    }
}
