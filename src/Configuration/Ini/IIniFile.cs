/*
 * An INI document: top-level properties placed before any section, plus named sections.
 */
namespace Evvovik.Configuration.Ini
{
    public interface IIniFile
    {
        IIniProperties Properties { get; }

        IIniSections Sections { get; }
    }
}
