namespace Yandex.Ioc
{
	/// <summary>
	/// Fills a container with the registrations of one application.
	/// </summary>
	public abstract class IocInitializer
	{
		private readonly IocContainer _container = new IocContainer();

		protected internal IocContainer Container
		{
			get { return _container; }
		}

		protected abstract void Initialize();

		internal void Run()
		{
			Initialize();
		}
	}
}
