/*
 * Contract for reading one search hit's fields, and named properties, as strings.
 */
namespace Seldeza.DesktopSearch.Definition
{
    public interface IResultItem
    {
        string GetChanged();
        string GetFileName();
        string GetFileType();
        string GetProperty(string propertyName);
        string GetTextContent();
        string GetTitle();
        string GetUri();
    }
}
