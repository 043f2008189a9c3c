/*
 * A named INI section with its own property set, whose name can be changed.
 */
namespace Evvovik.Configuration.Ini
{
    public interface IIniSection
    {
        string Name { get; set; }

        IIniProperties Properties { get; }
    }
}
