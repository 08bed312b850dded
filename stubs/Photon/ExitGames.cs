// Stand-in for ExitGames.Client.Photon (the Photon client library under PUN), written for the .NET build: Hashtable, StreamBuffer, big-endian Protocol helpers and custom type registration with a serialise/deserialise round trip.
using System;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }
        // Photon's indexer gives null for a missing key instead of throwing.
        public new object this[object key] { get { TryGetValue(key, out var v); return v; } set { base[key] = value; } }
    }

    /// <summary>
    /// Only Udp exists here, while Photon's enum also names Tcp and the WebSocket protocols.
    /// </summary>
    public enum ConnectionProtocol : byte { Udp = 0 }

    public delegate short SerializeStreamMethod(StreamBuffer outStream, object customObject);
    public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

    public class StreamBuffer
    {
        readonly MemoryStream data;
        public StreamBuffer() { data = new MemoryStream(); }
        public StreamBuffer(byte[] buffer) { data = new MemoryStream(); data.Write(buffer, 0, buffer.Length); data.Position = 0; }
        public int Position { get => (int)data.Position; set => data.Position = value; }
        public int Length => (int)data.Length;
        public void Write(byte[] buffer, int offset, int count) => data.Write(buffer, offset, count);
        public int Read(byte[] buffer, int offset, int count) => data.Read(buffer, offset, count);
        public void WriteByte(byte value) => data.WriteByte(value);
        public byte ReadByte() { int b = data.ReadByte(); if (b < 0) throw new EndOfStreamException(); return (byte)b; }
        public byte[] ToArray() => data.ToArray();
    }

    public class PhotonPeer
    {
        public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor) =>
            Protocol.TryRegisterType(customType, code, serializeMethod, constructor);
    }

    public static class Protocol
    {
        class CustomType { public Type type; public byte code; public SerializeStreamMethod write; public DeserializeStreamMethod read; }
        static readonly Dictionary<Type, CustomType> byType = new Dictionary<Type, CustomType>();
        static readonly Dictionary<byte, CustomType> byCode = new Dictionary<byte, CustomType>();

        internal static bool TryRegisterType(Type type, byte code, SerializeStreamMethod write, DeserializeStreamMethod read)
        {
            if (byType.ContainsKey(type) || byCode.ContainsKey(code)) return false;
            var ct = new CustomType { type = type, code = code, write = write, read = read };
            byType[type] = ct; byCode[code] = ct;
            return true;
        }

        // Big-endian, as Photon writes them.
        public static void Serialize(short value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 8);
            target[targetOffset++] = (byte)value;
        }
        public static void Serialize(int value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 24);
            target[targetOffset++] = (byte)(value >> 16);
            target[targetOffset++] = (byte)(value >> 8);
            target[targetOffset++] = (byte)value;
        }
        public static void Serialize(float value, byte[] target, ref int targetOffset) => Serialize(BitConverter.SingleToInt32Bits(value), target, ref targetOffset);
        public static void Deserialize(out short value, byte[] source, ref int offset)
        {
            value = (short)(source[offset] << 8 | source[offset + 1]);
            offset += 2;
        }
        public static void Deserialize(out int value, byte[] source, ref int offset)
        {
            value = source[offset] << 24 | source[offset + 1] << 16 | source[offset + 2] << 8 | source[offset + 3];
            offset += 4;
        }
        public static void Deserialize(out float value, byte[] source, ref int offset)
        {
            Deserialize(out int bits, source, ref offset);
            value = BitConverter.Int32BitsToSingle(bits);
        }

        // The round trip a transport uses for operation parameters: the types Photon sends (enums go as their underlying
        // value, as Photon does), Hashtables, arrays, and registered custom types through their registered methods.
        public static byte[] Serialize(object obj)
        {
            var s = new StreamBuffer();
            Write(s, obj);
            return s.ToArray();
        }
        public static object Deserialize(byte[] serializedData) => Read(new StreamBuffer(serializedData));

        static void Write(StreamBuffer s, object v)
        {
            if (v == null) { s.WriteByte((byte)'*'); return; }
            var t = v.GetType();
            if (byType.TryGetValue(t, out var ct)) { s.WriteByte((byte)'c'); WriteCustom(s, ct, v); return; }
            if (v is Hashtable h)
            {
                s.WriteByte((byte)'h'); WriteInt(s, h.Count);
                foreach (var e in h) { Write(s, e.Key); Write(s, e.Value); }
                return;
            }
            if (v is Array a)
            {
                s.WriteByte((byte)'y'); WriteElementType(s, t.GetElementType()); WriteInt(s, a.Length);
                foreach (var e in a) Write(s, e);
                return;
            }
            if (t.IsEnum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(t));
            switch (v)
            {
                case bool b: s.WriteByte((byte)'o'); s.WriteByte(b ? (byte)1 : (byte)0); return;
                case byte b: s.WriteByte((byte)'b'); s.WriteByte(b); return;
                case short k: s.WriteByte((byte)'k'); WriteBytes(s, 2, k); return;
                case int i: s.WriteByte((byte)'i'); WriteInt(s, i); return;
                case long l: s.WriteByte((byte)'l'); WriteBytes(s, 8, l); return;
                case float f: s.WriteByte((byte)'f'); WriteInt(s, BitConverter.SingleToInt32Bits(f)); return;
                case double d: s.WriteByte((byte)'d'); WriteBytes(s, 8, BitConverter.DoubleToInt64Bits(d)); return;
                case string str:
                    var bytes = System.Text.Encoding.UTF8.GetBytes(str);
                    s.WriteByte((byte)'s'); WriteInt(s, bytes.Length); s.Write(bytes, 0, bytes.Length); return;
            }
            throw new InvalidDataException("cannot serialize(): " + t);
        }

        static void WriteCustom(StreamBuffer s, CustomType ct, object v)
        {
            var tmp = new StreamBuffer();
            short length = ct.write(tmp, v);
            s.WriteByte(ct.code); WriteBytes(s, 2, length);
            s.Write(tmp.ToArray(), 0, length);
        }

        static void WriteElementType(StreamBuffer s, Type t)
        {
            if (t.IsEnum) t = Enum.GetUnderlyingType(t);
            if (byType.TryGetValue(t, out var ct)) { s.WriteByte((byte)'c'); s.WriteByte(ct.code); }
            else if (t.IsArray) { s.WriteByte((byte)'y'); WriteElementType(s, t.GetElementType()); }
            else s.WriteByte(ElementCodes.TryGetValue(t, out var c) ? c : throw new InvalidDataException("cannot serialize array of " + t));
        }

        static readonly Dictionary<Type, byte> ElementCodes = new Dictionary<Type, byte>
        {
            [typeof(object)] = (byte)'z', [typeof(Hashtable)] = (byte)'h', [typeof(bool)] = (byte)'o', [typeof(byte)] = (byte)'b', [typeof(short)] = (byte)'k',
            [typeof(int)] = (byte)'i', [typeof(long)] = (byte)'l', [typeof(float)] = (byte)'f', [typeof(double)] = (byte)'d', [typeof(string)] = (byte)'s',
        };

        static Type ReadElementType(StreamBuffer s)
        {
            byte c = s.ReadByte();
            if (c == 'c') return byCode[s.ReadByte()].type;
            if (c == 'y') return ReadElementType(s).MakeArrayType();
            foreach (var e in ElementCodes) if (e.Value == c) return e.Key;
            throw new InvalidDataException("unknown array type code " + c);
        }

        static object Read(StreamBuffer s)
        {
            byte c = s.ReadByte();
            switch ((char)c)
            {
                case '*': return null;
                case 'o': return s.ReadByte() != 0;
                case 'b': return s.ReadByte();
                case 'k': return (short)ReadBytes(s, 2);
                case 'i': return ReadInt(s);
                case 'l': return ReadBytes(s, 8);
                case 'f': return BitConverter.Int32BitsToSingle(ReadInt(s));
                case 'd': return BitConverter.Int64BitsToDouble(ReadBytes(s, 8));
                case 's':
                    var bytes = new byte[ReadInt(s)];
                    s.Read(bytes, 0, bytes.Length);
                    return System.Text.Encoding.UTF8.GetString(bytes);
                case 'h':
                    var h = new Hashtable();
                    for (int i = ReadInt(s); i > 0; i--) { var k = Read(s); h[k] = Read(s); }
                    return h;
                case 'y':
                    var array = Array.CreateInstance(ReadElementType(s), ReadInt(s));
                    for (int i = 0; i < array.Length; i++) array.SetValue(Read(s), i);
                    return array;
                case 'c':
                    var ct = byCode[s.ReadByte()];
                    short length = (short)ReadBytes(s, 2);
                    var data = new byte[length];
                    s.Read(data, 0, length);
                    return ct.read(new StreamBuffer(data), length);
            }
            throw new InvalidDataException("unknown type code " + c);
        }

        static void WriteInt(StreamBuffer s, int v) => WriteBytes(s, 4, v);
        static int ReadInt(StreamBuffer s) => (int)ReadBytes(s, 4);
        static void WriteBytes(StreamBuffer s, int count, long v) { for (int i = count - 1; i >= 0; i--) s.WriteByte((byte)(v >> (8 * i))); }
        static long ReadBytes(StreamBuffer s, int count)
        {
            long v = 0;
            for (int i = 0; i < count; i++) v = v << 8 | s.ReadByte();
            return count == 8 ? v : count == 4 ? (int)v : (short)v;
        }
    }
}
