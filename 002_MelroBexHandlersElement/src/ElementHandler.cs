/*
 * Base element handler that supplies no sub-handlers: every Get...Handler returns null and
 * HandleRequest returns false until a subclass overrides them. DefaultRequestHandle passes the
 * request's native handle to the shared native default routine, then answers the callback with OK
 * and empty strings.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public class ElementHandler : IElementHandler
    {
        public virtual IWallHandler GetWallHandler() { return null; }
        public virtual ISlabHandler GetSlabHandler() { return null; }
        public virtual IShellHandler GetShellHandler() { return null; }
        public virtual IWindowHandler GetWindowHandler() { return null; }
        public virtual IDoorHandler GetDoorHandler() { return null; }
        public virtual ISkylightHandler GetSkylightHandler() { return null; }
        public virtual ILampHandler GetLampHandler() { return null; }
        public virtual IRoofHandler GetRoofHandler() { return null; }
        public virtual IObjectHandler GetObjectHandler() { return null; }
        public virtual IColumnHandler GetColumnHandler() { return null; }
        public virtual IBeamHandler GetBeamHandler() { return null; }
        public virtual IOpeningHandler GetOpeningHandler() { return null; }

        public virtual bool HandleRequest(HTTPRequestCallback cb, HTTPRequest request, IntPtr nativeHandler) { return false; }
        public void DefaultRequestHandle(HTTPRequestCallback cb, HTTPRequest request, IntPtr nativeHandler)
        {
            // The using block disposes cb once the reply is sent, and also if the native call
            // throws, in which case Completed is never reached.
            using (cb)
            {
                SolveriaCommon.ElementHandler_DefaultRequestHandle(nativeHandler, request.m_hdl);
                cb.Completed(System.Net.HttpStatusCode.OK, "", "");
            }
        }

    }
}
