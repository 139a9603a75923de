// Stand-in for ExitGames.Client.Photon (Photon3Unity3D): Hashtable, custom type registration and a wire format that Photon calls serialize with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int x) : base(x) { }

        public new object this[object key]
        {
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (var kv in (Dictionary<object, object>)this) yield return new DictionaryEntry(kv.Key, kv.Value);
        }

        public override string ToString() => this.ToStringFull();
    }

    public class PhotonPeer
    {
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
            => Protocol.TryRegisterType(customType, code, serializeMethod, constructor);
    }

    // Values are written self-described: a type descriptor, then the payload. Unsupported types throw, as Photon does.
    public static class Protocol
    {
        class Custom { public Type Type; public byte Code; public SerializeMethod Ser; public DeserializeMethod De; }
        static readonly Dictionary<Type, Custom> byType = new Dictionary<Type, Custom>();
        static readonly Dictionary<byte, Custom> byCode = new Dictionary<byte, Custom>();
        static readonly Type[] Types = { typeof(object), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(string), typeof(Hashtable) };
        const string Tags = "Oobkilfdsh";

        static Protocol()
        {
            TryRegisterType(typeof(Vector2), (byte)'W', o => { var v = (Vector2)o; return Floats(v.x, v.y); }, b => { var f = Floats(b); return new Vector2(f[0], f[1]); });
            TryRegisterType(typeof(Vector3), (byte)'V', o => { var v = (Vector3)o; return Floats(v.x, v.y, v.z); }, b => { var f = Floats(b); return new Vector3(f[0], f[1], f[2]); });
            TryRegisterType(typeof(Quaternion), (byte)'Q', o => { var q = (Quaternion)o; return Floats(q.w, q.x, q.y, q.z); }, b => { var f = Floats(b); return new Quaternion(f[1], f[2], f[3], f[0]); });
            TryRegisterType(typeof(PhotonPlayer), (byte)'P', o => BitConverter.GetBytes(((PhotonPlayer)o).ID), b => PhotonPlayer.Find(BitConverter.ToInt32(b, 0)));
        }

        static byte[] Floats(params float[] f) { var b = new byte[f.Length * 4]; Buffer.BlockCopy(f, 0, b, 0, b.Length); return b; }
        static float[] Floats(byte[] b) { var f = new float[b.Length / 4]; Buffer.BlockCopy(b, 0, f, 0, b.Length); return f; }

        internal static bool TryRegisterType(Type type, byte code, SerializeMethod ser, DeserializeMethod de)
        {
            if (byType.ContainsKey(type) || byCode.ContainsKey(code)) return false;
            byType[type] = byCode[code] = new Custom { Type = type, Code = code, Ser = ser, De = de };
            return true;
        }

        public static byte[] Serialize(object obj)
        {
            var ms = new MemoryStream();
            Write(new BinaryWriter(ms), obj);
            return ms.ToArray();
        }

        public static object Deserialize(byte[] serializedData) => Read(new BinaryReader(new MemoryStream(serializedData)));

        static void Write(BinaryWriter w, object o)
        {
            if (o == null) { w.Write((byte)'*'); return; }
            WriteType(w, o.GetType());
            Type t = o.GetType();
            Custom c;
            if (t.IsArray) { var a = (Array)o; w.Write(a.Length); foreach (var e in a) Write(w, e); }
            else if (o is IDictionary d) { w.Write(d.Count); foreach (DictionaryEntry e in d) { Write(w, e.Key); Write(w, e.Value); } }
            else if (byType.TryGetValue(t, out c)) { var b = c.Ser(o); w.Write(b.Length); w.Write(b); }
            else if (o is bool) w.Write((bool)o);
            else if (o is byte) w.Write((byte)o);
            else if (o is short) w.Write((short)o);
            else if (o is int) w.Write((int)o);
            else if (o is long) w.Write((long)o);
            else if (o is float) w.Write((float)o);
            else if (o is double) w.Write((double)o);
            else if (o is string) w.Write((string)o);
            else throw new InvalidDataException("cannot serialize(): " + t);
        }

        static void WriteType(BinaryWriter w, Type t)
        {
            Custom c;
            if (t.IsArray && t.GetArrayRank() == 1) { w.Write((byte)'y'); WriteType(w, t.GetElementType()); }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                w.Write((byte)'D');
                foreach (var a in t.GetGenericArguments()) WriteType(w, a);
            }
            else if (byType.TryGetValue(t, out c)) { w.Write((byte)'c'); w.Write(c.Code); }
            else if (Array.IndexOf(Types, t) >= 0) w.Write((byte)Tags[Array.IndexOf(Types, t)]);
            else throw new InvalidDataException("cannot serialize(): " + t);
        }

        static object Read(BinaryReader r)
        {
            byte tag = r.ReadByte();
            if (tag == '*') return null;
            Type t = ReadType(r, tag);
            Custom c;
            if (t.IsArray)
            {
                var a = Array.CreateInstance(t.GetElementType(), r.ReadInt32());
                for (int i = 0; i < a.Length; i++) a.SetValue(Read(r), i);
                return a;
            }
            if (typeof(IDictionary).IsAssignableFrom(t))
            {
                var d = (IDictionary)Activator.CreateInstance(t);
                for (int n = r.ReadInt32(); n > 0; n--) { var k = Read(r); d[k] = Read(r); }
                return d;
            }
            if (byType.TryGetValue(t, out c)) return c.De(r.ReadBytes(r.ReadInt32()));
            switch (Tags[Array.IndexOf(Types, t)])
            {
                case 'o': return r.ReadBoolean();
                case 'b': return r.ReadByte();
                case 'k': return r.ReadInt16();
                case 'i': return r.ReadInt32();
                case 'l': return r.ReadInt64();
                case 'f': return r.ReadSingle();
                case 'd': return r.ReadDouble();
                case 's': return r.ReadString();
            }
            throw new InvalidDataException("cannot deserialize(): " + t);
        }

        static Type ReadType(BinaryReader r, byte tag)
        {
            Custom c;
            if (tag == 'y') return ReadType(r, r.ReadByte()).MakeArrayType();
            if (tag == 'D') { var k = ReadType(r, r.ReadByte()); return typeof(Dictionary<,>).MakeGenericType(k, ReadType(r, r.ReadByte())); }
            if (tag == 'c') { byte code = r.ReadByte(); if (byCode.TryGetValue(code, out c)) return c.Type; throw new InvalidDataException("cannot deserialize(): custom type " + code + " is not registered"); }
            int i = Tags.IndexOf((char)tag);
            if (i < 0) throw new InvalidDataException("cannot deserialize(): type tag " + tag);
            return Types[i];
        }
    }
}
