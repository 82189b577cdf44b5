/*
 * Managed views over the core's element info, each holding the core's handle and reading or
 * writing through NativeIterface. A TElementInfo reads its header, geometry and user data handles
 * on construction, and Store writes the header back. User data properties are parsed from the
 * stored JSON text, edited in memory and written back on Dispose.
 */
using MelroBex.Handlers.Element.Definitions;
using MelroBex.UserData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace MelroBex.Handlers
{
    /// <summary>
    /// Bit flags combine: Attributes | Geometry is 1 + 8 = 9, which asks for both parts.
    /// </summary>
    [Flags]
    public enum DetailsType
    {
        Attributes = 1 << 0,
        Placement = 1 << 1,
        Quantities = 1 << 2,
        Geometry = 1 << 3,
        ElementPlacement = 1 << 4,
        UserData = 1 << 5,
    }

    public abstract class TElementInfo
    {
        internal readonly IntPtr intPtr;
        internal readonly DetailsType details;

        /// <summary>
        /// A field rather than a property, so the constructor can pass it as an out argument.
        /// </summary>
        public TElementInfoHeader Header;

        internal TElementInfo(IntPtr intPtr, DetailsType details)
        {
            this.intPtr = intPtr;
            this.details = details;
            NativeIterface.ElementInfo_GetHeader(intPtr, out Header);
            Geometry = new TGeometry(NativeIterface.ElementInfo_GetGeometry(intPtr));
            UserData = new TUserData(NativeIterface.ElementInfo_GetUserData(intPtr));
        }

        internal virtual void Store()
        {
            NativeIterface.ElementInfo_SetHeader(intPtr, Header);
        }

        public TGeometry Geometry { get; }

        public TUserData UserData { get; }

        public abstract TElementPlacement ElementPlacement { get; }
    }

    // The element's user data text (one JSON object, see SolveriaUserData) kept by the core.
    public class TUserData
    {
        readonly IntPtr intPtr;

        internal TUserData(IntPtr intPtr) { this.intPtr = intPtr; }

        public void Set(string userDataText) { NativeIterface.UserData_Set(intPtr, userDataText ?? ""); }

        public TUserDataProperties GetProperties() { return new TUserDataProperties(intPtr); }
    }

    // The top-level keys of the user data text; changes reach the core on Dispose.
    public sealed class TUserDataProperties : IDisposable
    {
        readonly IntPtr intPtr;
        readonly JObject properties;
        bool changed;

        internal TUserDataProperties(IntPtr intPtr)
        {
            this.intPtr = intPtr;
            // Missing or unparsable text starts as an empty object, so a write on Dispose replaces
            // it with the new properties.
            properties = SolveriaUserData.Parse(NativeIterface.UserData_Get(intPtr)) ?? new JObject();
        }

        public bool HasUniquePropertyValue(string name)
        {
            JToken value = properties[name];
            // Missing keys, JSON null and values whose text is empty count as absent; a number 0
            // counts as present, since its text is "0".
            return value != null && value.Type != JTokenType.Null && value.ToString() != "";
        }

        public void SetUniquePropertyValue(string name, string value)
        {
            properties[name] = value;
            changed = true;
        }

        public void Dispose()
        {
            if (changed)
                NativeIterface.UserData_Set(intPtr, properties.ToString(Formatting.None));
            // Reset so that a second Dispose does not write the same text again.
            changed = false;
        }
    }
}
