/*
 * Declares a class whose only state is a private string field, _section.
 */
namespace Ralrilor.Common
{
    public class LocalizableDictionary
    {
        string _section;
    }
}
