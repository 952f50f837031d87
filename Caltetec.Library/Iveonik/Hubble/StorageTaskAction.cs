/*
 * Lists the actions a storage task can take: add, update, remove or skip.
 */
namespace Iveonik.Hubble
{
    public enum StorageTaskAction
    {
        Add,
        Update,
        Remove,
        Skip

    }
}
