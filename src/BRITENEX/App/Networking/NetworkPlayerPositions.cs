namespace BRITENEX.App.Networking
{
    using UnityEngine;
    using ExitGames.Client.Photon;

    /// <summary>
    /// Per-sample payload; default values are what a receiver keeps when the length check in
    /// deserialization fails.
    /// </summary>
    public class NetworkPlayerPositions
    {
        public Quaternion HeadRot = Quaternion.identity;
        public float AnimationDuration = 0.5f;
        public bool HasHand = false;

        public Vector3 LeftPos = Vector3.zero;
        public Quaternion LeftRot = Quaternion.identity;

        public Vector3 RightPos = Vector3.zero;
        public Quaternion RightRot = Quaternion.identity;
        public long HandsAnimationMask;
    }

    public static class PhotonBodyPlayerSerializer
    {
        const int LONG = 8;
        const int FLOAT_FLOAT = 4;
        const int OTHER_BOOL = 1;

        static SerializeMethod mp;

        static DeserializeMethod mq;

        public static void Register()
        {
            // Registers this class under the custom type code 'A'; every peer must register it
            // with the same code before exchanging samples.
            PhotonPeer.RegisterType(typeof(NetworkPlayerPositions), (byte)'A', SerializePhotonBodyPlayer, DeserializePhotonBodyPlayer);
        }

        public static readonly byte[] bodyPlayerSerializerInfo = new byte[97];

        static byte[] SerializePhotonBodyPlayer(object customObject)
        {
            NetworkPlayerPositions np = (NetworkPlayerPositions)customObject;

            // The array length comes from bodyPlayerSerializerInfo, so the entries after the
            // written fields stay null.
            object[] obj = new object[bodyPlayerSerializerInfo.Length];

            int i = 0;

            // A field count is written first; deserialization reads it and fills the object only
            // when the array holds that many further entries.
            obj[i++] = 7;
            obj[i++] = np.HeadRot;
            obj[i++] = np.AnimationDuration;
            obj[i++] = np.HasHand;
            obj[i++] = np.LeftPos;
            obj[i++] = np.LeftRot;
            obj[i++] = np.RightPos;
            obj[i++] = np.RightRot;
            // The field order here must match the read order in DeserializePhotonBodyPlayer
            // exactly.
            obj[i++] = np.HandsAnimationMask;

            return ExitGames.Client.Photon.Protocol.Serialize(obj);
        }

        static object DeserializePhotonBodyPlayer(byte[] bytes)
        {
            NetworkPlayerPositions np = new NetworkPlayerPositions();

            object[] obj = (object[])ExitGames.Client.Photon.Protocol.Deserialize(bytes);

            int i = 0;


            int size = (int)obj[i++];
            if (obj.Length > i + size - 1)
            {
                np.HeadRot = (Quaternion)obj[i++];
                np.AnimationDuration = (float)obj[i++];
                np.HasHand = (bool)obj[i++];
                np.LeftPos = (Vector3)obj[i++];
                np.LeftRot = (Quaternion)obj[i++];
                np.RightPos = (Vector3)obj[i++];
                np.RightRot = (Quaternion)obj[i++];
                np.HandsAnimationMask = (long)obj[i++];
            }

            return np;
        }
    }
}
