using System.Collections.Generic;
using System.Linq;
namespace Ellemex.Framework.SmmBasics.Helper
{
	/// <summary>Represents a special WaitHandle() where you can wait for multiple handles without restrict</summary>
	public class WaitAllHandle
	{
		List<System.Threading.WaitHandle> handles = new List<System.Threading.WaitHandle>();
		List<System.Threading.WaitHandle[]> handleArrays = new List<System.Threading.WaitHandle[]>();

		/// <summary>Wait for all registered threads.</summary>
		public void WaitAll()
		{
			// WaitHandle.WaitAll accepts at most 64 handles, so the handles are waited on in
			// batches, one after another. For example, 150 handles give batches of 64, 64 and 22.
			// A handle added twice into one batch makes WaitAll throw.
			if (handles.Any())
			{
				while (handles.Any())
				{
					if (handles.Count() <= 64)
					{
						System.Threading.WaitHandle[] handleArray = new System.Threading.WaitHandle[handles.Count()];
						for (int i = 0; i < handles.Count(); i++)
						{
							handleArray[i] = handles[i];
						}
						handleArrays.Add(handleArray);
						handles.Clear();
					}
					else
					{
						System.Threading.WaitHandle[] handleArray = new System.Threading.WaitHandle[64];
						for (int i = 0; i < 64; i++)
						{
							handleArray[i] = handles[i];
						}
						handleArrays.Add(handleArray);
						handles = (from h in handles select h).Skip(64).ToList();
					}
				}
			}
			if (handleArrays.Any())
			{
				foreach (System.Threading.WaitHandle[] handleArray in handleArrays)
				{
					System.Threading.WaitHandle.WaitAll(handleArray);
				}
			}
		}

		/// <summary>Adds a waithandle to wait for.</summary>
		/// <param name="handle">The handle to add and wait for.</param>
		public void Add(System.Threading.WaitHandle handle)
		{
			handles.Add(handle);
		}
	}

}
