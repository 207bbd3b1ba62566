// Stand-in for Binaron.Serializer, written from its callers: a tagged reflective binary serializer.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

#pragma warning disable SYSLIB0050, SYSLIB0051

namespace Binaron.Serializer
{
    public static class BinaronConvert
    {
        private enum Tag : byte { Null, Bool, Int, String, Enum, Bytes, List, Serializable, Object }

        public static void Serialize(object obj, Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                Write(writer, obj);
        }

        public static T Deserialize<T>(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                return (T)Read(reader);
        }

        private static PropertyInfo[] Properties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        private static void WriteHeader(BinaryWriter w, Tag tag, Type type)
        {
            w.Write((byte)tag);
            // Each header stores the runtime type's assembly-qualified name, and reading rebuilds
            // that written type whatever T is, so a stream only reads back where that name
            // resolves; Binaron itself writes no type names and builds the type asked for.
            w.Write(type.AssemblyQualifiedName);
        }

        private static Type ReadType(BinaryReader r) => Type.GetType(r.ReadString(), true);

        private static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)Tag.Null); return;
                case bool b: w.Write((byte)Tag.Bool); w.Write(b); return;
                case Enum e: WriteHeader(w, Tag.Enum, e.GetType()); w.Write(Convert.ToInt64(e)); return;
                case int i: w.Write((byte)Tag.Int); w.Write(i); return;
                case string s: w.Write((byte)Tag.String); w.Write(s); return;
                case byte[] bytes: w.Write((byte)Tag.Bytes); w.Write(bytes.Length); w.Write(bytes); return;
                case IList list:
                    WriteHeader(w, Tag.List, list.GetType());
                    w.Write(list.Count);
                    foreach (var item in list)
                        Write(w, item);
                    return;
                case ISerializable serializable:
                    var info = new SerializationInfo(value.GetType(), new FormatterConverter());
                    serializable.GetObjectData(info, default);
                    WriteHeader(w, Tag.Serializable, value.GetType());
                    w.Write(info.MemberCount);
                    foreach (SerializationEntry entry in info)
                    {
                        w.Write(entry.Name);
                        Write(w, entry.Value);
                    }
                    return;
            }
            var type = value.GetType();
            var properties = Properties(type);
            WriteHeader(w, Tag.Object, type);
            w.Write(properties.Length);
            foreach (var property in properties)
            {
                w.Write(property.Name);
                Write(w, property.GetValue(value));
            }
        }

        private static object Read(BinaryReader r)
        {
            var tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.Bool: return r.ReadBoolean();
                case Tag.Int: return r.ReadInt32();
                case Tag.String: return r.ReadString();
                case Tag.Enum: return Enum.ToObject(ReadType(r), r.ReadInt64());
                case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
            }
            var type = ReadType(r);
            var count = r.ReadInt32();
            switch (tag)
            {
                case Tag.List:
                    var list = (IList)Activator.CreateInstance(type);
                    for (var i = 0; i < count; i++)
                        list.Add(Read(r));
                    return list;
                case Tag.Serializable:
                    var info = new SerializationInfo(type, new FormatterConverter());
                    for (var i = 0; i < count; i++)
                        info.AddValue(r.ReadString(), Read(r));
                    var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)
                        ?? throw new SerializationException("No serialization constructor on " + type.FullName);
                    return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { info, default(StreamingContext) }, null);
                default:
                    var obj = Activator.CreateInstance(type, true);
                    for (var i = 0; i < count; i++)
                    {
                        var name = r.ReadString();
                        var value = Read(r);
                        type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.SetValue(obj, value);
                    }
                    return obj;
            }
        }
    }
}
