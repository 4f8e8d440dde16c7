namespace BigDataLibrary
{
	public class BigDataProvider
	{
		private static IBigData bigDataInstance = null;
		private static readonly object obj = new object();

		/// <summary>
		/// Lazily creates a single PCountly under a lock, so concurrent first callers share one
		/// instance.
		/// </summary>
		public static IBigData BigDataInstance
		{
			get
			{
				lock (obj)
				{
					if (null == bigDataInstance)
						bigDataInstance = new PCountly();

					return bigDataInstance;
				}

			}
		}
	}
}
