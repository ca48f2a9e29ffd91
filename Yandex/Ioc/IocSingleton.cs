namespace Yandex.Ioc
{
	/// <summary>
	/// One container per initializer type, made and filled on first use.
	/// </summary>
	public class IocSingleton<TInit> where TInit : IocInitializer, new()
	{
		private static readonly object Sync = new object();
		private static IocContainer _container;

		public static T Resolve<T>()
		{
			return (T)Container.Resolve(typeof(T));
		}

		private static IocContainer Container
		{
			get
			{
				lock (Sync)
				{
					if (_container == null)
					{
						var initializer = new TInit();
						initializer.Run();
						_container = initializer.Container;
					}
					return _container;
				}
			}
		}
	}
}
