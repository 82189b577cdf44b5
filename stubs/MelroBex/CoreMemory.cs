// Stand-in for the connector core: its memory of element infos, their sub-objects and requests, each under a handle,
// and the JSON it answers an info with.
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using MelroBex.SolveriaGeometry;
using MelroBex.UserData;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace MelroBex
{
    internal static class CoreMemory
    {
        internal class InfoRecord
        {
            internal readonly Dictionary<string, object> Parts = new Dictionary<string, object>();
            internal IntPtr Geometry = New(new GeometryRecord());
            internal IntPtr UserData = New("");
        }

        internal class GeometryRecord
        {
            internal Point3D OutlineNormal;
            internal readonly List<Shape3D> Shapes = new List<Shape3D>();
        }

        internal class Parameter
        {
            public string Name;
            public TLibraryParameterType Type;
            public object Value;
        }

        internal class RequestRecord
        {
            internal string Method, Path;
            internal bool Answered;
            internal HttpStatusCode Status;
            internal string ContentType, Content;
        }

        static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        static long lastHandle;

        internal static IntPtr New(object content)
        {
            IntPtr handle = new IntPtr(++lastHandle);
            objects[handle] = content;
            return handle;
        }

        internal static T Get<T>(IntPtr handle)
        {
            if (!objects.TryGetValue(handle, out object content))
                throw new InvalidOperationException("the core holds nothing under handle " + handle);
            return (T)content;
        }

        internal static List<object> List(IntPtr handle) { return Get<List<object>>(handle); }

        internal static void Put(IntPtr handle, object content) { objects[handle] = content; }

        internal static void Release(IntPtr handle) { objects.Remove(handle); }

        // The first answer given to a request stands.
        internal static void Answer(RequestRecord request, HttpStatusCode status, string contentType, string content)
        {
            if (request.Answered)
                return;
            request.Answered = true;
            request.Status = status;
            request.ContentType = contentType;
            request.Content = content;
        }

        internal static IntPtr NewInfo(TElementInfoHeader header)
        {
            InfoRecord info = new InfoRecord();
            info.Parts["header"] = header;
            return New(info);
        }

        static IEnumerable<FieldInfo> HandleFields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(IntPtr));
        }

        // A part read for the first time is a fresh struct whose handles lead to new, empty sub-objects.
        internal static T GetPart<T>(IntPtr info, string name) where T : struct
        {
            Dictionary<string, object> parts = Get<InfoRecord>(info).Parts;
            if (!parts.TryGetValue(name, out object part))
            {
                part = new T();
                foreach (FieldInfo field in HandleFields(typeof(T)))
                    field.SetValue(part, New(new List<object>()));
                parts[name] = part;
            }
            return (T)part;
        }

        internal static void SetPart(IntPtr info, string name, object part) { Get<InfoRecord>(info).Parts[name] = part; }

        internal static void ReleaseInfo(IntPtr info)
        {
            InfoRecord record = Get<InfoRecord>(info);
            foreach (object part in record.Parts.Values)
                foreach (FieldInfo field in HandleFields(part.GetType()))
                    Release((IntPtr)field.GetValue(part));
            Release(record.Geometry);
            Release(record.UserData);
            Release(info);
        }

        static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter(), new SubObjectConverter() },
        });

        static JToken Token(object value) { return value == null ? JValue.CreateNull() : JToken.FromObject(value, json); }

        // Everything stored for an info: its parts with their sub-objects, the geometry, the user data.
        internal static JObject InfoToJson(IntPtr info)
        {
            InfoRecord record = Get<InfoRecord>(info);
            JObject result = new JObject();
            foreach (KeyValuePair<string, object> part in record.Parts)
                result[part.Key] = Token(part.Value);

            GeometryRecord geometry = Get<GeometryRecord>(record.Geometry);
            if (geometry.OutlineNormal != null || geometry.Shapes.Count > 0)
                result["geometry"] = new JObject
                {
                    ["outlineNormal"] = Token(geometry.OutlineNormal),
                    ["shapes"] = new JArray(geometry.Shapes.Select(s => new JObject
                    {
                        ["faces"] = new JArray(s.Faces.Select(f => new JObject
                        {
                            ["normal"] = Token(f.Normal),
                            ["outline"] = Token(f.OutlinePath.Points),
                            ["holes"] = new JArray(f.Holes.Select(h => Token(h.Points))),
                        })),
                    })),
                };

            string userData = Get<string>(record.UserData);
            if (userData != "")
                result["userData"] = (JToken)SolveriaUserData.Parse(userData) ?? userData;
            return result;
        }

        // A sub-object of a part is written as the content the core keeps under its handle.
        class SubObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(TObjectParameters) || objectType == typeof(TElementPlacement) || objectType == typeof(TCompositeQuantities);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                IntPtr handle = (IntPtr)HandleFields(value.GetType()).First().GetValue(value);
                objects.TryGetValue(handle, out object content);
                serializer.Serialize(writer, content);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
