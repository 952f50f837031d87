/*
 * Read-only text contract that Entity implements and Word constructors take as owner.
 */
namespace Ralrilor.Digest {
  public interface ITextSource {
    string Text {
      get;
    }
  }
}
