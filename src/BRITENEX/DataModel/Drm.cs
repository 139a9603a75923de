/*
 * Serializable set of DRM request values: the DRM type plus license server address, token,
 * merchant, session, user and asset identifiers.
 */
using System;

namespace BRITENEX.DataModel
{

    [Serializable]
    public class Drm
    {
        public DrmType Type { get; set; }
        public string LicenseServerUrl { get; set; }
        public string Token { get; set; }
        public string Merchant { get; set; }
        public string SessionId { get; set; }
        public string UserId { get; set; }
        public string AssetId { get; set; }
    }

}
