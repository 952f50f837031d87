/*
 * A Fragment subtype whose constructor passes an owner, a start and a length to Fragment.
 */
namespace Ralrilor.Digest {
  public class Word : Fragment {


    public Word() {
    }
    public Word(ITextSource owner,int start,int length) : base(owner,start,length) {
    }
  }
}
