/*
 * Base for every API request: a subclass supplies the URL and parameters, and when the POST
 * completes, PerformRequestCompleted builds the typed response and reports it. Results are posted
 * to the UI dispatcher in a fixed order. The next-request time comes first, then either the
 * passport-authorization event or the completion callback, never both for one response. Transport
 * and parsing failures go only to the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods.PaymentAuthorization;
using Yandex.Money.API.Net;
 
namespace Yandex.Money.API.Methods
{
    /// <summary>
    /// Базовый класс для всех запросов
    /// </summary>
    public abstract class YmRequest<TYmResponse> where TYmResponse:YmResponse, new()
    {
        /// <summary>
        /// Url запроса (без параметров)
        /// </summary>
        public abstract Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider);
        /// <summary>
        /// Построение параметров для запроса
        /// </summary>
        public abstract void BuildRequestParameters(Dictionary<string, string> uiParams);

        /// <summary>
        /// Raised after each parsed response, if subscribed, to tell subscribers the earliest time
        /// for the next request.
        /// </summary>
        internal event NextPossibleRequestTimeHandler NextPossibleRequestTime;
        /// <summary>
        /// Raised instead of the callback when the reply has a notAuthorized result code or the
        /// no-auth user state.
        /// </summary>
        internal event PassportAuthorizationRequiredHandler<TYmResponse> PassportAuthorizationRequired;
        public YmRequestCompletedHandler CallBackHandler;

        /// <summary>
        /// Требуется ли декодировать ответ как Xml
        /// </summary>
        protected virtual bool XmlResponseRequired
        {
            get { return true; }
        }

        protected virtual bool BytesResponseRequired
        {
            get { return false; }
        }

        /// <summary>
        /// XML decoding takes precedence over bytes when both flags are true. With XML on, a body
        /// that is not well-formed makes XDocument.Parse throw, and PerformRequestCompleted turns
        /// that into a callback error.
        /// </summary>
        private TYmResponse BuildResponse(string resultString, byte[] bytes = null)
        {
            TYmResponse resp = new TYmResponse();
            if (XmlResponseRequired)
            {
                //Декодим xml
                var xml = XDocument.Parse(resultString);
                //Загружаем результат
                resp.LoadResponseData(xml);
            }
            else if (BytesResponseRequired)
            {
                resp.LoadResponseData(bytes);
            }
            else
            {
                resp.LoadResponseData(resultString);
            }

            return resp;
        }

        /// <summary>
        /// Обработка ответа от сервера при завершении POST запроса.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Результат запроса.</param>
        public void PerformRequestCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            try
            {
                // A transport error skips parsing altogether, so Result is null.
                if (e.Error != null)
                {
                    if (CallBackHandler != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => CallBackHandler.Invoke(this, new YmRequestCompletedEventArgs { Error = e.Error, Result = null }));
                    }
                    return;
                }

                TYmResponse ymResponse = BuildResponse(e.Response, e.ResponseBytes);

                if (ymResponse != null && NextPossibleRequestTime != null)
                {
                    // The delay is in milliseconds; for example, a delay of 1500 gives the current
                    // local time plus 1.5 seconds.
                    Deployment.Current.Dispatcher.BeginInvoke(() => NextPossibleRequestTime(this, new NextPossibleRequestTimeEventArgs { NextRequestTime = DateTime.Now.AddMilliseconds(ymResponse.NextRequestDelay) }));
                }

                if (ymResponse != null && PassportAuthorizationRequired != null)
                {
                    // This check happens only when a handler is subscribed. Without one,
                    // unauthorized replies reach CallBackHandler like any other reply.
                    if (ymResponse.ResultCode == YmResultCode.NotAuthorized || ymResponse.UserState == YmUserState.NoAuth)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => PassportAuthorizationRequired(this, ymResponse));
                        return;
                    }
                }

                // Non-success result codes still arrive here as a normal Result, so callers must
                // inspect ResultCode themselves.
                if (CallBackHandler != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => CallBackHandler.Invoke(this, new YmRequestCompletedEventArgs { Error = e.Error, Result = ymResponse }));
                }
            }
            catch (Exception ex)
            {
                if (CallBackHandler != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => CallBackHandler.Invoke(this, new YmRequestCompletedEventArgs { Error = ex, Result = null }));
                }
            }
        }
    }
}
