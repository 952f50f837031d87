/*
 * Growable array of text containers, which lets several lists share the same objects. Dispose
 * releases each held container, while Clear only drops them and resets the capacity.
 */
namespace Ralrilor.NaturalTextParsing
{
	public sealed class ContainersList
	{
		private const int initialSize = 4;

		private TextContainer[] containers;
		private int counter;
		private int size = initialSize;

		internal ContainersList()
		{
			Clear();
		}

		internal void Dispose()
		{
			for(int i=0; i<counter; i++)
			{
				containers[i].Dispose();
			}
		}

		/// <summary>
		/// Doubles the capacity as soon as the next slot would fill the array. For example, with
		/// size 4 and counter 3 it grows to 8 before the fourth add.
		/// </summary>
		private void TestForGrow()
		{
			if(counter+1 >= size) 
			{
				TextContainer[] newArray = new TextContainer[size*2];
		
				System.Array.Copy(containers, newArray, size);
				
				size *= 2;
				containers = newArray;
			}
		}    

		internal void Add(TextContainer newContainer)
		{
			TestForGrow();
			containers[counter++] = newContainer;
		}
		
		internal void Clear()
		{
			containers = new TextContainer[initialSize];
			counter = 0;
			size = initialSize;
		}

		internal void ClearAndDispose()
		{
			Dispose();
			Clear();
		}

		public int Count
		{
			get { return counter; }
		}
		
		public TextContainer this[int index]
		{
			get { return containers[index]; }
		}
	}
}
