using Autodesk.Revit.DB;

namespace Solveria.Common
{
    /// <summary>
    /// Solveria user data of elements, kept as text in the element's "SolveriaUserData" parameter
    /// </summary>
    public class UserDataStorage
    {
        public const string ParameterName = "SolveriaUserData";

        readonly Document document;

        public UserDataStorage(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// The element's user data text, empty when it has none
        /// </summary>
        public string ReadData(Element element)
        {
            return element.LookupParameter(ParameterName)?.AsString() ?? "";
        }
    }
}
