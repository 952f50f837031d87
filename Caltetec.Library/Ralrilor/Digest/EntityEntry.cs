namespace Ralrilor.Digest {
  /// <summary>
  /// For internal use: contains text pointer to Somthing /In digest
  /// <see cref="Ralrilor.Digest.Entity"/>
  /// </summary>
  public class EntityEntry : Fragment {
    /// <summary>
    /// Internal so the digest assembly can set it, while callers only read Entity.
    /// </summary>
    internal Entity entity;
    public Entity Entity {
      get { return entity; }
    }

    public EntityEntry() {

    }
  }
}
