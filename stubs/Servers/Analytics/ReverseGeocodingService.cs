// Stand-in for the reverse-geocoding service the analytics agent asks: the nearest place of a small table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers.Analytics
{
    public class ReverseGeocodingService : IStandInService
    {
        public class Place
        {
            public double Latitude, Longitude;
            public string Locality, Region, Country, CountryCode;
        }

        public List<Place> Places { get; } = new List<Place>
        {
            new Place { Latitude = 55.7558, Longitude = 37.6173, Locality = "Moscow", Region = "Moscow", Country = "Russia", CountryCode = "RU" },
            new Place { Latitude = 59.9343, Longitude = 30.3351, Locality = "Saint Petersburg", Region = "Saint Petersburg", Country = "Russia", CountryCode = "RU" },
            new Place { Latitude = 48.8566, Longitude = 2.3522, Locality = "Paris", Region = "Ile-de-France", Country = "France", CountryCode = "FR" }
        };

        public IEnumerable<string> Hosts
        {
            get { return new[] { "maps.googleapis.com" }; }
        }

        /// <summary>Answers ".../geocode/json?latlng=LAT,LON" with the nearest place's address components.</summary>
        public Task HandleAsync(HttpContext context)
        {
            string[] latlng = context.Request.Query["latlng"].ToString().Split(',');
            double lat, lon;
            context.Response.ContentType = "application/json";
            if (latlng.Length != 2 || !double.TryParse(latlng[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(latlng[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
            {
                return context.Response.WriteAsync("{\"results\":[],\"status\":\"INVALID_REQUEST\"}");
            }
            Place place = Places.OrderBy(p => Math.Pow(p.Latitude - lat, 2) + Math.Pow(p.Longitude - lon, 2)).First();
            var answer = new
            {
                results = new[]
                {
                    new
                    {
                        address_components = new[]
                        {
                            new { long_name = place.Locality, short_name = place.Locality, types = new[] { "locality", "political" } },
                            new { long_name = place.Region, short_name = place.Region, types = new[] { "administrative_area_level_1", "political" } },
                            new { long_name = place.Country, short_name = place.CountryCode, types = new[] { "country", "political" } }
                        }
                    }
                },
                status = "OK"
            };
            return context.Response.WriteAsync(JsonSerializer.Serialize(answer));
        }
    }
}
