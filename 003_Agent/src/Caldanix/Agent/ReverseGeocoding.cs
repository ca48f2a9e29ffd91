using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;
using System.Device.Location;
using System.IO;
using Caldanix;

namespace Caldanix.Agent
{
	/// <summary>
	/// Single shared instance through Instance. GetInfo blocks the calling thread until the
	/// geocoding reply has been read, and it keeps the last address fields between calls.
	/// </summary>
	class ReverseGeocoding
	{
		private string BuildGoogleAPI_URL()
		{
			// For example, latitude "48.85" and longitude "2.35" give
			// "...geocode/json?latlng=48.85,2.35&sensor=true".
			return GoogleAPI_URL + "json?latlng=" + latitude + "," + longitude + "&sensor=true";
		}

		private void CalculateCoodinates()
		{
			GeoCoordinateWatcher watcher = new GeoCoordinateWatcher();
			// The first argument suppresses the permission prompt. new TimeSpan(1000L) is 1000
			// ticks, which is 0.1 ms, so Position is read almost at once and may still be unknown.
			watcher.TryStart(false, new TimeSpan(1000L));
			coord = watcher.Position.Location;
			if (!coord.IsUnknown)
			{
				// A culture with a comma decimal separator prints 48.85 as "48,85", which would
				// clash with the comma between lat and lng in the query. The Replace turns it back
				// into "48.85".
				latitude = coord.Latitude.ToString().Replace(",", ".");
				longitude = coord.Longitude.ToString().Replace(",", ".");
			}
			else
			{
				return;
			}
		}

		public GeoCoordinate GetCoordObject()
		{
			return coord;
		}


		/// <summary>
		/// Catch of the JSON with Google API.
		/// </summary>
		private void GetAddress()
		{
			CalculateCoodinates();
			if (!coord.IsUnknown)
			{
				WebClient client = new WebClient();
				client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);
				client.OpenReadAsync(new Uri(BuildGoogleAPI_URL()));
				// Waits with no timeout for client_OpenReadCompleted to call Set. Because ready is
				// an AutoResetEvent, each Set releases one wait and resets it.
				ready.WaitOne();
			}
			else
			{
				return;
			}
		}

		private void client_OpenReadCompleted(Object sender, OpenReadCompletedEventArgs e)
		{
			Stream stream = e.Result;
			StreamReader reader = new StreamReader(stream);
			this.JsonAddress = reader.ReadToEnd();
			stream.Close();
			reader.Close();
			this.ready.Set();
		}

		/// <summary>
		/// Parse of the JSON Object.
		/// To extract datas, you have to watch the structure of the JSON Object.
		/// </summary>
		/// <returns>Dictionary of addresses.</returns>
		private Dictionary<string, object> GetDictionaryAddress()
		{
			GetAddress();
			// With no position fix no request is sent, so null means "no location".
			if (GetCoordObject().IsUnknown)
			{
				return null;
			}
			CaldanixJSONParser parser = new CaldanixJSONParser(this.JsonAddress);
			return parser.Decode() as Dictionary<string, object>;
		}

		/// <summary>
		/// Get the address of the current location with Google API.
		/// </summary>
		/// <returns>Address of the city.</returns>
		public Dictionary<string, object> GetInfo()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			List<object> listAddressComponents = new List<object>();
			List<object> listTypes = new List<object>();

			result = Instance.GetDictionaryAddress();
			if (GetCoordObject().IsUnknown)
			{
				return null;
			}
			Object outObject;

			// If no entry under "results" has "address_components", outObject stays null and the
			// fields below are not touched.
			result.TryGetValue("results", out outObject);
			listAddressComponents = outObject as List<object>;
			outObject = null;
			for (int i = 0; i < listAddressComponents.Count; i++)
			{
				result = listAddressComponents[i] as Dictionary<string, object>;
				if (result.ContainsKey("address_components"))
				{
					result.TryGetValue("address_components", out outObject);
					listAddressComponents = outObject as List<object>;
				}
			}
			if (outObject != null)
			{
				for (int i = 0; i < listAddressComponents.Count; i++)
				{
					result = listAddressComponents[i] as Dictionary<string, object>;
					if (result.ContainsKey("types"))
					{

						result.TryGetValue("types", out outObject);

						listTypes = outObject as List<object>;

						// Only the first type listed for a component decides which field it fills.
						if ((string)listTypes[0] == "street_number")
						{
							Object typeValue;
							result.TryGetValue("long_name", out typeValue);
							this.mStreet_number = typeValue.ToString();
						}
						if ((string)listTypes[0] == "route")
						{
							Object typeValue;
							result.TryGetValue("long_name", out typeValue);
							this.mRoute = typeValue.ToString();
						}
						if ((string)listTypes[0] == "locality")
						{
							Object typeValue;
							result.TryGetValue("long_name", out typeValue);
							this.mLocality = typeValue.ToString();
						}
						else if ((string)listTypes[0] == "postal_code")
						{
							Object typeValue;
							result.TryGetValue("long_name", out typeValue);
							this.mPostal_code = typeValue.ToString();
						}
						else if ((string)listTypes[0] == "administrative_area_level_1")
						{
							Object typeValue;
							result.TryGetValue("long_name", out typeValue);
							this.mRegion = typeValue.ToString();
						}
						else if ((string)listTypes[0] == "country")
						{
							Object typeValue;
							result.TryGetValue("long_name", out typeValue);
							this.mCountry = typeValue.ToString();
							result.TryGetValue("short_name", out typeValue);
							this.mCountrycode = typeValue.ToString();
						}
					}
				}
			}

			// Fields live on the shared instance, so a component missing from this reply keeps the
			// value from an earlier call, or null.
			result.Clear();
			result.Add("street_number", this.mStreet_number);
			result.Add("route", this.mRoute);
			result.Add("locality", this.mLocality);
			// Output keys differ from the service's type names: "postalcode", and "region" for
			// administrative_area_level_1.
			result.Add("postalcode", this.mPostal_code);
			result.Add("region", this.mRegion);
			result.Add("country", this.mCountry);
			result.Add("countrycode", this.mCountrycode);
			result.Add("lat", this.latitude);
			result.Add("lon", this.longitude);

			return result;
		}

		public static ReverseGeocoding Instance = new ReverseGeocoding();

		private GeoCoordinate coord;
		private string latitude;
		private string longitude;

		private string mCountry;
		private string mCountrycode;
		private string mPostal_code;
		private string mRegion;
		private string mLocality;
		private string mRoute;
		private string mStreet_number;

		private string JsonAddress;
		private string GoogleAPI_URL = "http://maps.googleapis.com/maps/api/geocode/";

		AutoResetEvent ready = new AutoResetEvent(false);

		private ReverseGeocoding()
		{
		}
	}
}
