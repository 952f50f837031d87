/*
 * Common contract for types that expose a read-only Name.
 */
namespace Iveonik.Hubble
{
    interface INamed
    {
        string Name
        {
            get;
        }
    }
}
