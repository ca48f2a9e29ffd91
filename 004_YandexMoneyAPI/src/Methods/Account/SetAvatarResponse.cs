/*
 * Response to the avatar update; it reads no extra data from the reply.
 */
using System.Xml.Linq;

namespace Yandex.Money.API.Methods.Account
	{
	public class SetAvatarResponse : YmResponse
	{
		protected override void ProcessRequestSpecificData(XDocument xml)
		{
		}
	}
	}
