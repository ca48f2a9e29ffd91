/*
 * Derives from IocSingleton with MoneyIocInitializer as its type argument and adds no members.
 */
using Yandex.Ioc;

namespace Yandex.Money.WP.Ioc
{
	public class Ioc : IocSingleton<MoneyIocInitializer>
	{
	}
}
