// Stand-in for Json.NET's XML node interface (internal in the current package).
namespace Newtonsoft.Json.Converters
{
    public interface IXmlNode {}
}
