/*
 * Fixed-size text ids as the core stores them. TStringId holds 64 bytes and TLongStringId 256,
 * each as zero-terminated UTF-8 marshalled inline. Strings and ints convert implicitly, and the
 * JSON converter reads and writes them as plain strings.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace MelroBex.Handlers
{
    [StructLayout(LayoutKind.Sequential)]
    [JsonConverter(typeof(StringIdConverter))]
    public struct TStringId
    {
        internal const int Size = 64;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Size)]
        byte[] data;

        public static implicit operator TStringId(string value)
        {
            TStringId id = new TStringId();
            StringIdHelper.Set(ref id.data, value, Size);
            return id;
        }

        /// <summary>
        /// Invariant culture keeps the text independent of the user's culture; for example, -5
        /// always becomes "-5".
        /// </summary>
        public static implicit operator TStringId(int value) { return value.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// A default struct has no array and gives "".
        /// </summary>
        public override string ToString() { return StringIdHelper.ToString(data); }
    }

    [StructLayout(LayoutKind.Sequential)]
    [JsonConverter(typeof(StringIdConverter))]
    public struct TLongStringId
    {
        internal const int Size = 256;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Size)]
        byte[] data;

        public static implicit operator TLongStringId(string value)
        {
            TLongStringId id = new TLongStringId();
            StringIdHelper.Set(ref id.data, value, Size);
            return id;
        }

        public override string ToString() { return StringIdHelper.ToString(data); }
    }

    public struct TBool3
    {
    }

    // Fixed-size, zero-terminated UTF-8 text as the core stores it.
    public static class StringIdHelper
    {
        public static string ToString(byte[] data)
        {
            if (data == null)
                return "";
            int length = Array.IndexOf(data, (byte)0);
            // No zero byte means the text fills the whole array.
            return Encoding.UTF8.GetString(data, 0, length < 0 ? data.Length : length);
        }

        // Always a new array: copies of a struct must not share the text.
        public static void Set(ref byte[] data, string value, int size = 256)
        {
            // A new struct has no array yet, so size decides the length; otherwise the existing
            // length is kept.
            byte[] text = new byte[data != null ? data.Length : size];
            value = value ?? "";
            // Drops one character at a time until the text leaves room for the terminating zero
            // byte; for example, 70 ASCII characters put into 64 bytes end as 63 characters, with
            // byte 64 left zero.
            while (Encoding.UTF8.GetByteCount(value) >= text.Length)
                value = value.Substring(0, value.Length - 1);
            Encoding.UTF8.GetBytes(value, 0, value.Length, text, 0);
            data = text;
        }
    }

    class StringIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(TStringId) || objectType == typeof(TLongStringId); }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(value.ToString()); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JSON null gives "" and a number gives its invariant text; for example, 42 becomes
            // "42".
            string text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            return objectType == typeof(TStringId) ? (object)(TStringId)text : (TLongStringId)text;
        }
    }
}
