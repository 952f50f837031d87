/*
 * Callback signature for progress notifications that carry DigestProgressArgs.
 */
namespace Ralrilor.Digest {
  public delegate void ProcessingProgressHandler(object sender,DigestProgressArgs args);
}
