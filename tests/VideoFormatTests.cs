/*
 * Checks that a Video holding two OR-combined format flags reports each set flag, and no unset
 * ones, through both the instance and static checks.
 */
using BRITENEX.DataModel;
using Xunit;

namespace BriteNex.Tests
{
    public class VideoFormatTests
    {
        [Fact]
        public void FlagsCombineProjectionAndLayout()
        {
            var video = new Video { VideoFormat = VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_TOP_DOWN };

            Assert.True(video.HasFlag(VideoFormat.FRR_SPHERICAL_360));
            Assert.True(video.HasFlag(VideoFormat.FRR_SPHERICAL_TOP_DOWN));
            Assert.False(video.HasFlag(VideoFormat.FRR_SPHERICAL_180));
            Assert.False(video.HasFlag(VideoFormat.FRR_SPHERICAL_SBS));
            // Expected false because the second argument also carries SBS, which the first
            // argument lacks.
            Assert.False(Video.VideoHasFlag(VideoFormat.FRR_SPHERICAL_360, VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_SBS));
        }
    }
}
