using System;
using System.Net;

namespace MelroBex.Handlers
{
    // A request of the core, by the core's handle.
    public class HTTPRequest
    {
        public readonly IntPtr m_hdl;

        internal HTTPRequest(IntPtr hdl) { m_hdl = hdl; }
    }

    // Hands the answer to a request back to the core; the first answer given stands.
    public class HTTPRequestCallback : IDisposable
    {
        readonly IntPtr m_hdl;

        internal HTTPRequestCallback(IntPtr hdl) { m_hdl = hdl; }

        public void Completed(HttpStatusCode status, string contentType, string content)
        {
            NativeIterface.HTTPRequestCallback_Completed(m_hdl, status, contentType, content);
        }

        public void Dispose() { NativeIterface.HTTPRequestCallback_Release(m_hdl); }
    }
}
