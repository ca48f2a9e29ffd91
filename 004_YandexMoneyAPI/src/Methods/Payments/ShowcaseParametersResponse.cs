/*
 * Fills one ShowcaseInfo, created with the response object and exposed through Showcase, from the
 * response node's xforms, last-update-time, name and additional-authorization elements. Showcase
 * is never null, but without a root or response node its properties keep their defaults.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
	{
	public class ShowcaseParametersResponse : YmResponse
	{
		public ShowcaseInfo Showcase
		{
			get
			{
				return _showcase;
			}
		}

		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (xml.Root == null)
				return;

			var response = xml.Root.Element(ResponseNode);
			if (response == null)
				return;

			// Without an xforms element XForm is set to null; otherwise the element is handed to
			// XFormWrapper.
			_showcase.XForm = response.Element(@"xforms") != null ? new XFormWrapper(response.Element(@"xforms")) : null;

			if (response.Element(@"last-update-time") != null)
			{
				var lastUpdateTimeUnformatted = response.Element(@"last-update-time");

				// The day.month.year hour:minute form given by FullDateTimePattern is tried first,
				// then any format DateTime.TryParse recognises; if both fail the time is set to null.
				var provider = new DateTimeFormatInfo
					{
						FullDateTimePattern = "dd.MM.yyyy HH:mm"
					};

				DateTime t;
				if (DateTime.TryParseExact(lastUpdateTimeUnformatted.Value, provider.FullDateTimePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)
					|| DateTime.TryParse(lastUpdateTimeUnformatted.Value, provider, DateTimeStyles.None, out t))
					_showcase.LastUpdateTime = t;
				else
					_showcase.LastUpdateTime = new DateTime?();
			}
			else
				_showcase.LastUpdateTime = new DateTime?();

            // A missing name gives an empty string, not null.
            if (response.Element(@"name") != null)
				_showcase.Name = response.Element(@"name").Value;
			else
				_showcase.Name = "";

            // Matching is case-insensitive through ToLower and only skype is recognised; any other
            // value assigns nothing, so AdditionalAuthorization keeps the value it already had,
            // while a missing element sets Unknown.
            if (response.Element(@"additional-authorization") != null)
                switch (response.Element(@"additional-authorization").Value.ToLower())
                {
                    case "skype":
                        _showcase.AdditionalAuthorization = ShowcaseAdditionalAuthorizationType.Skype;
                        break;
                }
            else
                _showcase.AdditionalAuthorization = ShowcaseAdditionalAuthorizationType.Unknown;
		}

		private readonly ShowcaseInfo _showcase = new ShowcaseInfo{};
	}
	}
