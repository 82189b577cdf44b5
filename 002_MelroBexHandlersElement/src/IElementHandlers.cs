/*
 * Contracts the connector core calls on a host application, one per element kind. The empty
 * interfaces mark kinds with no operations yet. The four with members list element ids as strings
 * and fill an info struct for the requested detail levels. Only doors can also be written, and
 * only doors and openings can be deleted.
 */
using MelroBex.Handlers.Element.Definitions;
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface IElementHandler { }
    public interface IWallHandler { }
    public interface IShellHandler { }
    public interface IWindowHandler { }
    public interface ISkylightHandler { }
    public interface ILampHandler { }
    public interface IObjectHandler { }
    public interface IColumnHandler { }
    public interface IBeamHandler { }

    public interface IDoorHandler : IElementHandlerBase
    {
        IEnumerable<string> ListDoors();
        /// <summary>
        /// info is passed by ref, so the handler fills the caller's struct in place for the parts
        /// named in details.
        /// </summary>
        void GetDoorInfo(DetailsType details, ref TDoorInfo info);
        string SetDoorInfo(DetailsType details, TDoorInfo info);
        void DeleteDoors(IEnumerable<string> ids);
    }

    public interface ISlabHandler : IElementHandlerBase
    {
        IEnumerable<string> ListSlabs();
        void GetSlabInfo(DetailsType details, ref TSlabInfo info);
    }

    public interface IRoofHandler : IElementHandlerBase
    {
        IEnumerable<string> ListRoofs();
        void GetRoofInfo(DetailsType details, ref TRoofInfo info);
    }

    public interface IOpeningHandler : IElementHandlerBase
    {
        IEnumerable<string> ListOpenings();
        void GetOpeningInfo(DetailsType details, ref TOpeningInfo info);
        void DeleteOpenings(IEnumerable<string> ids);
    }
}
