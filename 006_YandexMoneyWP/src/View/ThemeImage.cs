/*
 * Provides theme-matched images for the panorama section headers, the panorama title, the logo and
 * the favorite star. Each property calls App.LightThemeEnabled() every time it is read and builds
 * a new BitmapImage from the path chosen for that theme. The properties raise no change
 * notification, so a theme change shows up only when a property is read again.
 */
using System;
using System.Windows.Media.Imaging;

namespace Yandex.Money.WP.View
{
    public class ThemeImage
    {
        public static BitmapImage PanoramaAccountInfoItemImage
        {
            get
            {
                string path = App.LightThemeEnabled()
                                  ? "../Resources/Images/AccountHeader_White.png"
                                  : "../Resources/Images/AccountHeader_Black.png";

                // RelativeOrAbsolute lets the Uri constructor accept the "../" path without a base
                // URI.
                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }

        public static BitmapImage PanoramaFavoriteItemImage
        {
            get
            {
                string path = App.LightThemeEnabled()
                                  ? "../Resources/Images/FavoriteHeader_White.png"
                                  : "../Resources/Images/FavoriteHeader_Black.png";

                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }

        public static BitmapImage PanoramaPaymentItemImage
        {
            get
            {
                string path = App.LightThemeEnabled()
                                  ? "../Resources/Images/PaymentHeader_White.png"
                                  : "../Resources/Images/PaymentHeader_Black.png";

                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }

        public static BitmapImage PanoramaTitleImage
        {
            get
            {
                // The title image does not follow the White/Black naming: pano_wal.png is used for
                // the light theme and pano_wal2.png otherwise.
                string path = App.LightThemeEnabled()
                              ? "../Resources/Images/pano_wal.png"
                              : "../Resources/Images/pano_wal2.png";

                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }

        public static BitmapImage LogoImage
        {
            get
            {
                string path = App.LightThemeEnabled()
                              ? "../Resources/Images/Logo_White.png"
                              : "../Resources/Images/Logo_Black.png";

                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }

        public static BitmapImage FavoriteStar
        {
            get
            {
                // Here the colour is a prefix instead of a suffix: WhiteStar.png for the light
                // theme, BlackStar.png otherwise.
                string path = App.LightThemeEnabled()
                                  ? "../Resources/Images/WhiteStar.png"
                                  : "../Resources/Images/BlackStar.png";
                return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }
    }
}
