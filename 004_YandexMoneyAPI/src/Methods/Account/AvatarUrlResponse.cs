/*
 * Reads the image-url element under the response node into Url; a missing element gives an empty
 * string, while a missing root or response node leaves Url null.
 */
using System.Xml.Linq;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Account
	{
	public class AvatarUrlResponse : YmResponse
	{
		public string Url{ get; private set; }

		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (xml.Root == null)
				return;

			var response = xml.Root.Element(ResponseNode);
			if (response == null)
				return;

			var imageUrlNode = response.Element("image-url");			
			Url = imageUrlNode == null ? string.Empty : imageUrlNode.Value;
		}
	}
	}
