/*
 * Stored document: its MetaInformation plus content bytes supplied by derived classes.
 */
namespace Iveonik.Hubble
{
	public abstract class RawDocument
	{
		public MetaInformation MetaInformation;

		public abstract byte[] Data
		{
			get;
		}
	}
}
