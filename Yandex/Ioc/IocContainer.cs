using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Yandex.Ioc
{
	/// <summary>
	/// Maps services to implementations and builds them by constructor injection.
	/// </summary>
	public class IocContainer
	{
		private class Registration
		{
			public Type Implementation;
			public bool Singleton;
			public IDictionary<string, object> Arguments;
			public object Instance;
		}

		private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

		public IocContainer Register<TService, TImpl>(bool registerAsSing = false, IIocInjectionMember[] iocMembers = null)
			where TImpl : TService
		{
			var arguments = new Dictionary<string, object>();
			if (iocMembers != null)
			{
				foreach (var constructor in iocMembers.OfType<IocInjectionConstructor>())
				{
					foreach (var pair in constructor.Arguments)
						arguments[pair.Key] = pair.Value;
				}
			}
			lock (_registrations)
			{
				_registrations[typeof(TService)] = new Registration
				{
					Implementation = typeof(TImpl),
					Singleton = registerAsSing,
					Arguments = arguments
				};
			}
			return this;
		}

		public object Resolve(Type service)
		{
			Registration registration;
			lock (_registrations)
			{
				if (!_registrations.TryGetValue(service, out registration))
					throw new InvalidOperationException("Type is not registered: " + service.FullName);
				if (!registration.Singleton)
					return Create(registration);
				return registration.Instance ?? (registration.Instance = Create(registration));
			}
		}

		private object Create(Registration registration)
		{
			// The public constructor with the most parameters is the one injected.
			var constructor = registration.Implementation.GetConstructors()
				.OrderByDescending(c => c.GetParameters().Length).First();
			var values = constructor.GetParameters().Select(p => ResolveArgument(registration, p)).ToArray();
			return constructor.Invoke(values);
		}

		private object ResolveArgument(Registration registration, ParameterInfo parameter)
		{
			object value;
			if (registration.Arguments.TryGetValue(parameter.Name, out value))
				return value;
			if (_registrations.ContainsKey(parameter.ParameterType))
				return Resolve(parameter.ParameterType);
			if (parameter.HasDefaultValue)
				return parameter.DefaultValue;
			throw new InvalidOperationException(string.Format("Cannot resolve argument '{0}' of {1}",
				parameter.Name, registration.Implementation.FullName));
		}
	}
}
