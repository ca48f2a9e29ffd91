namespace Yandex.Ioc
{
	/// <summary>
	/// Tells the container how to inject one member of a registered type.
	/// </summary>
	public interface IIocInjectionMember
	{
	}
}
