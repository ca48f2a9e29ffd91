using System.Collections.Generic;

namespace Yandex.Ioc
{
	/// <summary>
	/// Constructor arguments given by parameter name; the other arguments are resolved from the container.
	/// </summary>
	public class IocInjectionConstructor : IIocInjectionMember
	{
		public IocInjectionConstructor(IDictionary<string, object> arguments)
		{
			Arguments = arguments;
		}

		public IDictionary<string, object> Arguments { get; private set; }
	}
}
