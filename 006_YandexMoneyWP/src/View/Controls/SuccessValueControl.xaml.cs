/*
 * Shows the result of a successful payment: a prompt, a value and an image fetched through the
 * client. Setting ImageUri raises ImageLoadingStarted and sends a request. The completion handler
 * raises ImageLoadingStopped, then decodes the response bytes into a bitmap for VisualValue, but
 * only when there is no error and bytes are present. Promt and Value are write-only and set their
 * text blocks directly.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using JetBrains.Annotations;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    public partial class SuccessValueControl : UserControl, ISuccessValueControl
    {
        #region private fields

        /// <summary>
        /// Client given to the constructor, marked not null, that performs each image request.
        /// </summary>
        private readonly IYandexMoneyClient _yandexMoneyClient;
        private Uri _imageUri;

        #endregion

        #region public properties

        /// <summary>
        /// Promt for resusl handler
        /// </summary>
        public string Promt
        {
            set { promtText.Text = value; }
        }

        /// <summary>
        /// Value of seccess
        /// </summary>
        public string Value
        {
            set {valueText.Text = value; }
        }

        /// <summary>
        /// Visual confirmation result image
        /// </summary>
        public Uri ImageUri
        {
            set
            {
                _imageUri = value;
                OnPaymentProcessingStarted();
                // Each set sends a fresh request, and its completion is delivered to
                // VisualPinResponseHandler.
                var visualPinRequest = new VisualPinRequest<VisualPinResponse>(_imageUri);
                visualPinRequest.CallBackHandler = VisualPinResponseHandler;
                _yandexMoneyClient.PerformRequest(visualPinRequest);
            }
        }

        #endregion

        #region .ctor

        public SuccessValueControl([NotNull] IYandexMoneyClient yandexMoneyClient)
        {
            InitializeComponent();
            _yandexMoneyClient = yandexMoneyClient;
        }

        #endregion

        private void VisualPinResponseHandler(object sender, YmRequestCompletedEventArgs args)
        {
            // Stopped is raised before any early return, so a listener sees the stop even when the
            // response has an error or carries no image.
            OnPaymentProcessingStopped();
            if (args.Error != null)
            {
                return;
            }
            var result = args.Result as VisualPinResponse;
            if (result == null)
            {
                return;
            }
            if (result.Bytes == null)
            {
                return;
            }
            // The memory stream wraps the received bytes and becomes the bitmap's source; the
            // image is then shown in VisualValue.
            var stream = new MemoryStream(result.Bytes);
            var picture = new BitmapImage();
            picture.SetSource(stream);
            VisualValue.Source = picture;
        }

        public event EventHandler ImageLoadingStarted;

        public event EventHandler ImageLoadingStopped;

        private void OnPaymentProcessingStarted()
        {
            if (ImageLoadingStarted != null) ImageLoadingStarted(this, new EventArgs());
        }

        private void OnPaymentProcessingStopped()
        {
            if (ImageLoadingStopped != null) ImageLoadingStopped(this, new EventArgs());
        }
    }
}
