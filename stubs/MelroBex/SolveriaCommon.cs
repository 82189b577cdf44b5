// Stand-in for the connector core's common entry (SolveriaCommon): registration of the add-in's element handler and
// progress window, a plain request entry for a host, and the core's default element request handling.
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MelroBex
{
    public static class SolveriaCommon
    {
        static IntPtr elementHandler;
        static Func<string, int, int> progressShow;
        static Func<int> progressHide;
        static Func<string, int> progressNewPhase;
        static Func<double, double, double, bool> progressSetValue;

        public static void RegisterElementHandler(ElementHandler handler)
        {
            elementHandler = CoreMemory.New(handler);
        }

        internal static void RegisterProgressWindow(Func<string, int, int> show, Func<int> hide, Func<string, int> newPhase, Func<double, double, double, bool> setValue)
        {
            progressShow = show;
            progressHide = hide;
            progressNewPhase = newPhase;
            progressSetValue = setValue;
        }

        // A request as the core gets it: method and path, e.g. "GET", "/doors/12?details=Attributes,Placement".
        // The handler is asked first (HandleRequest), otherwise its DefaultRequestHandle answers.
        public static (HttpStatusCode Status, string Body) Request(string method, string path)
        {
            if (elementHandler == IntPtr.Zero)
                return (HttpStatusCode.ServiceUnavailable, Error("no element handler registered"));
            CoreMemory.RequestRecord record = new CoreMemory.RequestRecord { Method = method, Path = path };
            IntPtr requestHandle = CoreMemory.New(record);
            IntPtr callbackHandle = CoreMemory.New(record);
            try
            {
                ElementHandler handler = CoreMemory.Get<ElementHandler>(elementHandler);
                HTTPRequestCallback callback = new HTTPRequestCallback(callbackHandle);
                HTTPRequest request = new HTTPRequest(requestHandle);
                if (!handler.HandleRequest(callback, request, elementHandler))
                    handler.DefaultRequestHandle(callback, request, elementHandler);
            }
            catch (Exception e)
            {
                CoreMemory.Answer(record, HttpStatusCode.InternalServerError, "application/json", Error(e.Message));
            }
            finally
            {
                CoreMemory.Release(requestHandle);
                CoreMemory.Release(callbackHandle);
            }
            CoreMemory.Answer(record, HttpStatusCode.InternalServerError, "application/json", Error("the request was not answered"));
            return (record.Status, record.Content);
        }

        internal static void ElementHandler_DefaultRequestHandle(IntPtr nativeHandler, IntPtr request)
        {
            CoreMemory.RequestRecord record = CoreMemory.Get<CoreMemory.RequestRecord>(request);
            try
            {
                JToken answer = Handle(CoreMemory.Get<ElementHandler>(nativeHandler), record.Method, record.Path);
                CoreMemory.Answer(record, HttpStatusCode.OK, "application/json", answer.ToString(Formatting.None));
            }
            catch (RequestException e)
            {
                CoreMemory.Answer(record, e.Status, "application/json", Error(e.Message));
            }
            catch (Exception e)
            {
                CoreMemory.Answer(record, HttpStatusCode.InternalServerError, "application/json", Error(e.Message));
            }
        }

        class RequestException : Exception
        {
            internal readonly HttpStatusCode Status;

            internal RequestException(HttpStatusCode status, string message) : base(message) { Status = status; }
        }

        static string Error(string message) { return new JObject { ["error"] = message }.ToString(Formatting.None); }

        // What the core does with each kind: the handler getter, list, read (info created by the core), delete.
        class Kind
        {
            internal string Name;
            internal TElementType Type;
            internal Func<ElementHandler, object> Handler;
            internal Func<object, IEnumerable<string>> List;
            internal Func<object, IntPtr, DetailsType, TElementInfo> Read;
            internal Action<object, IEnumerable<string>> Delete;
        }

        static readonly Kind[] kinds =
        {
            new Kind
            {
                Name = "doors", Type = TElementType.Door, Handler = h => h.GetDoorHandler(), List = h => ((IDoorHandler)h).ListDoors(),
                Read = (h, ptr, details) => { TDoorInfo info = new TDoorInfo(ptr, details); ((IDoorHandler)h).GetDoorInfo(details, ref info); return info; },
                Delete = (h, ids) => ((IDoorHandler)h).DeleteDoors(ids),
            },
            new Kind
            {
                Name = "slabs", Type = TElementType.Slab, Handler = h => h.GetSlabHandler(), List = h => ((ISlabHandler)h).ListSlabs(),
                Read = (h, ptr, details) => { TSlabInfo info = new TSlabInfo(ptr, details); ((ISlabHandler)h).GetSlabInfo(details, ref info); return info; },
            },
            new Kind
            {
                Name = "roofs", Type = TElementType.Roof, Handler = h => h.GetRoofHandler(), List = h => ((IRoofHandler)h).ListRoofs(),
                Read = (h, ptr, details) => { TRoofInfo info = new TRoofInfo(ptr, details); ((IRoofHandler)h).GetRoofInfo(details, ref info); return info; },
            },
            new Kind
            {
                Name = "openings", Type = TElementType.Unknown, Handler = h => h.GetOpeningHandler(), List = h => ((IOpeningHandler)h).ListOpenings(),
                Read = (h, ptr, details) => { TOpeningInfo info = new TOpeningInfo(ptr, details); ((IOpeningHandler)h).GetOpeningInfo(details, ref info); return info; },
                Delete = (h, ids) => ((IOpeningHandler)h).DeleteOpenings(ids),
            },
        };

        // GET /elements, GET /{kind}, GET /{kind}/{id}, DELETE /{kind}/{id}[,{id}...]; query "details=Attributes,Placement,..."
        static JToken Handle(ElementHandler handler, string method, string path)
        {
            string[] pathAndQuery = (path ?? "").Split(new[] { '?' }, 2);
            string[] segments = pathAndQuery[0].Trim('/').Split('/');
            if (segments.Length > 2 || segments.Any(s => s == ""))
                throw new RequestException(HttpStatusCode.BadRequest, "malformed path: " + path);
            DetailsType details = Details(pathAndQuery.Length > 1 ? pathAndQuery[1] : "");
            bool get = string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase);
            bool delete = string.Equals(method, "DELETE", StringComparison.OrdinalIgnoreCase);

            if (segments.Length == 1 && segments[0] == "elements")
                return get ? ReadAll(handler, details) : throw NotSupported(method, path);
            Kind kind = kinds.FirstOrDefault(k => k.Name == segments[0]);
            if (kind == null)
                throw new RequestException(HttpStatusCode.NotFound, "unknown kind: " + segments[0]);
            object typeHandler = kind.Handler(handler);
            if (typeHandler == null)
                throw new RequestException(HttpStatusCode.NotImplemented, "no handler for " + kind.Name);

            List<string> ids = kind.List(typeHandler).ToList();
            if (segments.Length == 1 && get)
                return new JArray(ids);
            string[] requested = segments.Length == 2 ? segments[1].Split(',') : new string[0];
            string unknown = requested.FirstOrDefault(id => !ids.Contains(id));
            if (unknown != null)
                throw new RequestException(HttpStatusCode.NotFound, kind.Name + ": unknown id " + unknown);
            if (get && requested.Length == 1)
                return ReadInfo(kind, typeHandler, requested[0], details);
            if (delete && requested.Length > 0 && kind.Delete != null)
            {
                kind.Delete(typeHandler, requested);
                return new JObject { ["deleted"] = new JArray(requested) };
            }
            throw get ? new RequestException(HttpStatusCode.BadRequest, "one id expected: " + path) : NotSupported(method, path);
        }

        static RequestException NotSupported(string method, string path)
        {
            return new RequestException(HttpStatusCode.MethodNotAllowed, method + " " + path + " is not supported");
        }

        // All details unless the query names some.
        static DetailsType Details(string query)
        {
            string value = query.Split('&').Where(p => p.StartsWith("details=")).Select(p => p.Substring("details=".Length)).FirstOrDefault();
            if (value == null)
                return Enum.GetValues(typeof(DetailsType)).Cast<DetailsType>().Aggregate((a, b) => a | b);
            if (!Enum.TryParse(value, true, out DetailsType details))
                throw new RequestException(HttpStatusCode.BadRequest, "unknown details: " + value);
            return details;
        }

        // The core creates the info with the id in its header, the handler fills it, Store() hands it back.
        static JToken ReadInfo(Kind kind, object typeHandler, string id, DetailsType details)
        {
            IntPtr info = CoreMemory.NewInfo(new TElementInfoHeader { Id = id, Type = kind.Type });
            try
            {
                kind.Read(typeHandler, info, details).Store();
                return CoreMemory.InfoToJson(info);
            }
            finally
            {
                CoreMemory.ReleaseInfo(info);
            }
        }

        // Every element of every kind the handler has a handler for, with progress: a phase per kind, a value per element.
        static JToken ReadAll(ElementHandler handler, DetailsType details)
        {
            var present = kinds.Select(k => new { Kind = k, Handler = k.Handler(handler) }).Where(k => k.Handler != null).ToList();
            JObject result = new JObject();
            progressShow?.Invoke("Reading elements", present.Count);
            try
            {
                foreach (var k in present)
                {
                    progressNewPhase?.Invoke("Reading " + k.Kind.Name);
                    List<string> ids = k.Kind.List(k.Handler).ToList();
                    JArray infos = new JArray();
                    for (int i = 0; i < ids.Count; i++)
                    {
                        infos.Add(ReadInfo(k.Kind, k.Handler, ids[i], details));
                        progressSetValue?.Invoke(i + 1, 0, ids.Count);
                    }
                    result[k.Kind.Name] = infos;
                }
            }
            finally
            {
                progressHide?.Invoke();
            }
            return result;
        }
    }
}
