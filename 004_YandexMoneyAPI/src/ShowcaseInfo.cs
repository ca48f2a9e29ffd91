/*
 * Showcase data filled by ShowcaseParametersResponse: form wrapper, optional update time, name and
 * additional-authorization type.
 */
namespace Yandex.Money.API
	{
	public class ShowcaseInfo
		{
		public XFormWrapper XForm{ get; set; }

		public System.DateTime? LastUpdateTime{ get; set; }

		public string Name{ get; set; }

        public ShowcaseAdditionalAuthorizationType AdditionalAuthorization { get; set; }
		}
	}
