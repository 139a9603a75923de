/*
 * Defines the pose packet of a networked player body and lets Photon send it as a custom type.
 * Register must run before any packet is sent or received. After that, Photon calls the serializer
 * to write the fields as an object array with Protocol.Serialize, and the deserializer to read
 * them back in the same order.
 */
namespace BRITENEX.App.Networking
{
    using UnityEngine;
    using ExitGames.Client.Photon;

    /// <summary>
    /// Zero hand positions carry meaning: receivers hide any hand whose position is Vector3.zero.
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
        /// <summary>
        /// Copied to and from HandsAnimator.AnimationMask by NetworkPlayerBody.
        /// </summary>
        public long HandsAnimationMask;
    }

    public static class PhotonBodyPlayerSerializer
    {
        const int LONG = 8;
        const int FLOAT_FLOAT = 4;
        const int OTHER_BOOL = 1;

        static SerializeMethod serializeMethod;

        static DeserializeMethod deserializeMethod;

        public static void Register()
        {
            // Every peer must register under the same type code and use the same field order, or
            // packets cannot be read.
            PhotonPeer.RegisterType(typeof(NetworkPlayerPositions), (byte)'A', SerializePhotonBodyPlayer, DeserializePhotonBodyPlayer);
        }

        public static readonly byte[] bodyPlayerSerializerInfo = new byte[97];

        static byte[] SerializePhotonBodyPlayer(object customObject)
        {
            NetworkPlayerPositions np = (NetworkPlayerPositions)customObject;

            // The array takes the fixed length of bodyPlayerSerializerInfo; slots after the
            // written fields stay null and are serialized too.
            object[] fields = new object[bodyPlayerSerializerInfo.Length];

            int i = 0;

            // The first slot holds the count 7, which the reader uses to check length. The fields
            // follow in an order the deserializer must match exactly.
            fields[i++] = 7;
            fields[i++] = np.HeadRot;
            fields[i++] = np.AnimationDuration;
            fields[i++] = np.HasHand;
            fields[i++] = np.LeftPos;
            fields[i++] = np.LeftRot;
            fields[i++] = np.RightPos;
            fields[i++] = np.RightRot;
            fields[i++] = np.HandsAnimationMask;

            return ExitGames.Client.Photon.Protocol.Serialize(fields);
        }

        static object DeserializePhotonBodyPlayer(byte[] bytes)
        {
            NetworkPlayerPositions np = new NetworkPlayerPositions();

            object[] fields = (object[])ExitGames.Client.Photon.Protocol.Deserialize(bytes);

            int i = 0;


            // After the count is read, i is 1, so with size 7 the array needs more than 7 entries.
            // Otherwise a NetworkPlayerPositions with its default values is returned.
            int size = (int)fields[i++];
            if (fields.Length > i + size - 1)
            {
                np.HeadRot = (Quaternion)fields[i++];
                np.AnimationDuration = (float)fields[i++];
                np.HasHand = (bool)fields[i++];
                np.LeftPos = (Vector3)fields[i++];
                np.LeftRot = (Quaternion)fields[i++];
                np.RightPos = (Vector3)fields[i++];
                np.RightRot = (Quaternion)fields[i++];
                np.HandsAnimationMask = (long)fields[i++];
            }

            return np;
        }
    }
}
