// Stand-in for ExitGames.Client.Photon (Photon3Unity3D): Hashtable, custom type registration and the byte form of sent values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    // A missing key reads as null: the program looks custom properties up that way.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        // Sets custom properties: each key takes its new value, and a null value removes the key.
        internal void Apply(Hashtable changes)
        {
            foreach (var change in changes.ToList())
                if (change.Value == null) Remove(change.Key);
                else base[change.Key] = change.Value;
        }
    }

    public class PhotonPeer
    {
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            // A type or code registered a second time here replaces the earlier one and the call
            // still returns true, whereas Photon refuses a type or code that is already registered
            // and returns false.
            Protocol.Register(customType, code, serializeMethod, constructor);
            return true;
        }
    }

    // What one client sends another: null, bool, int, long, float, string, Vector3, Quaternion, object[] and the registered types,
    // each written as its kind and its content. Other values cannot be sent and throw.
    public static class Protocol
    {
        enum Kind : byte { Null, Bool, Int, Long, Float, Text, Vector, Rotation, List, Registered }

        static readonly Dictionary<Type, (byte Code, SerializeMethod Write)> _writers = new Dictionary<Type, (byte, SerializeMethod)>();
        static readonly Dictionary<byte, DeserializeMethod> _readers = new Dictionary<byte, DeserializeMethod>();

        internal static void Register(Type type, byte code, SerializeMethod write, DeserializeMethod read)
        {
            _writers[type] = (code, write);
            _readers[code] = read;
        }

        public static byte[] Serialize(object obj)
        {
            var bytes = new MemoryStream();
            Write(new BinaryWriter(bytes), obj);
            return bytes.ToArray();
        }

        public static object Deserialize(byte[] serializedData) => Read(new BinaryReader(new MemoryStream(serializedData)));

        /// <summary>
        /// The bytes follow this stub's own layout, a kind byte and then the content, not Photon's
        /// wire format. Values that Photon carries, such as byte, double, byte[] or Hashtable,
        /// throw here unless their type is registered.
        /// </summary>
        static void Write(BinaryWriter to, object value)
        {
            switch (value)
            {
                case null: to.Write((byte)Kind.Null); break;
                case bool b: to.Write((byte)Kind.Bool); to.Write(b); break;
                case int i: to.Write((byte)Kind.Int); to.Write(i); break;
                case long l: to.Write((byte)Kind.Long); to.Write(l); break;
                case float f: to.Write((byte)Kind.Float); to.Write(f); break;
                case string s: to.Write((byte)Kind.Text); to.Write(s); break;
                case Vector3 v: to.Write((byte)Kind.Vector); to.Write(v.x); to.Write(v.y); to.Write(v.z); break;
                case Quaternion q: to.Write((byte)Kind.Rotation); to.Write(q.x); to.Write(q.y); to.Write(q.z); to.Write(q.w); break;
                case object[] list:
                    to.Write((byte)Kind.List);
                    to.Write(list.Length);
                    foreach (var item in list) Write(to, item);
                    break;
                default:
                    if (!_writers.TryGetValue(value.GetType(), out var registered)) throw new InvalidDataException("a " + value.GetType() + " cannot be sent: its type is not registered");
                    var bytes = registered.Write(value);
                    to.Write((byte)Kind.Registered);
                    to.Write(registered.Code);
                    to.Write(bytes.Length);
                    to.Write(bytes);
                    break;
            }
        }

        static object Read(BinaryReader from)
        {
            switch ((Kind)from.ReadByte())
            {
                case Kind.Null: return null;
                case Kind.Bool: return from.ReadBoolean();
                case Kind.Int: return from.ReadInt32();
                case Kind.Long: return from.ReadInt64();
                case Kind.Float: return from.ReadSingle();
                case Kind.Text: return from.ReadString();
                case Kind.Vector: return new Vector3(from.ReadSingle(), from.ReadSingle(), from.ReadSingle());
                case Kind.Rotation: return new Quaternion(from.ReadSingle(), from.ReadSingle(), from.ReadSingle(), from.ReadSingle());
                case Kind.List:
                    var list = new object[from.ReadInt32()];
                    for (int i = 0; i < list.Length; i++) list[i] = Read(from);
                    return list;
                default:
                    byte code = from.ReadByte();
                    var bytes = from.ReadBytes(from.ReadInt32());
                    if (!_readers.TryGetValue(code, out var read)) throw new InvalidDataException("no type is registered with code " + code);
                    return read(bytes);
            }
        }
    }
}
