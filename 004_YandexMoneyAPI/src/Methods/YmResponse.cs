/*
 * Base for all typed replies. It reads the common result block of the server's XML (user state,
 * result code, recommended action, delay, next URL and error messages) and then lets a subclass
 * read its own data. LoadResponseData(XDocument) must run ProcessResult before the subclass hook,
 * because the hook runs only when the result code is success or user error. The string and byte
 * overloads skip the common block and go straight to their hooks. Properties have private setters,
 * so only this parsing fills them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Yandex.Money.API.Methods
{
    /// <summary>
    /// Базовый класс для всех ответов
    /// </summary>
    public abstract class YmResponse
    {
        #region  Nodes
        
        /// <summary>
        /// Element and attribute names of the common reply layout. The user-state and response
        /// elements sit under the root, result sits under response, and code, action, delay and url
        /// are attributes of result.
        /// </summary>
        protected const string UserstateNode = "user-state";
        protected const string ResponseNode = "response";
        protected const string ResultNode = "result";
        protected const string ErrorNode = "error";
        protected const string ResultNodeCode = "code";
        protected const string ResultNodeAction = "action";
        protected const string ResultNodeDelay = "delay";
        protected const string ResultNodeUrl = "url";
        #endregion

        #region ResultCodes
        
        /// <summary>
        /// Server values for the code attribute of result. Each one maps to one YmResultCode in
        /// ProcessResult, and any other value becomes UnknownError.
        /// </summary>
        protected const string ResultCodeSuccess = "success";
        protected const string ResultCodeNotAuthorized = "notAuthorized";
        protected const string ResultCodeTechnicalError = "technicalError";
        protected const string ResultCodeOfferNotSigned = "offerNotSigned";
        protected const string ResultCodeNoAccount = "noAccount";
        protected const string ResultCodeNoPhone = "noPhone";

        /// <summary>
        /// Ошибки, связанные с входными параметрами или
        /// содержимым запроса. Эти ошибки клиентское 
        /// приложение может исправить и отправить запрос повторно
        /// </summary>
        protected const string ResultCodeUserError = "userError";

        #endregion

        #region Actions
        
        /// <summary>
        /// Server values for the action attribute. Unlisted values, or a missing attribute, give
        /// YmAction.UnknownAction.
        /// </summary>
        protected const string ActionRetry = "retry";
        protected const string ActionProceedToNextStep = "proceedToNextStep";
        protected const string ActionCorrect = "correct";
        protected const string ActionNeedVerifier = "needVerifier";
        protected const string ActionFirstChallengeCaptcha = "firstChallengeCaptcha";
        protected const string ActionFirstChallengeStrongAuth = "firstChallengeStrongAuth";
        protected const string ActionCorrectChallengeStrongAuth = "correctChallengeStrongAuth";
        protected const string ActionRepeatCheckOffer = "repeatCheckOffer";

        #endregion

        #region UserStates

        /// <summary>
        /// аккаунт зарегистрирован, sauth не включен, авторизация в паспорте выполнена
        /// </summary>
        protected const string UserStateOk = "ok";

        /// <summary>
        /// аккаунт зарегистрирован, sauth не включен, авторизации в паспорте нет. Нужно залогиниться
        /// </summary>
        protected const string UserStateNoAccount = "no-account";

        /// <summary>
        /// аккаунт зарегистрирован, sauth включен
        /// </summary>
        protected const string UserStateNoSauth = "no-sauth";

        /// <summary>
        /// Maps to YmUserState.NoAuth. Like a notAuthorized result, this makes YmRequest raise
        /// PassportAuthorizationRequired when that event is subscribed.
        /// </summary>
        protected const string UserStateNoAuth = "no-auth";

        /// <summary>
        /// Не применимо к мобильному API
        /// </summary>
        protected const string UserStateNoHttps = "no-https";

        #endregion


        /// <summary>
        /// Код результата операции
        /// </summary>
        public YmResultCode ResultCode { get; private set;}

        /// <summary>
        /// Рекомендуемое приложением действие
        /// </summary>
        public YmAction Action { get; private set;}

        /// <summary>
        /// Каково состояние текущей авторизации пользователя
        /// </summary>
        public YmUserState UserState { get; private set;}

        /// <summary>
        /// Сообщения об ошибках, пришедшие с сервера
        /// заполняется только если есть ошибка
        /// </summary>
        public List<YmResponseError> ErrorList;

        /// <summary>
        /// Задержка, с которой можно отправить следующий запрос в миллисекундах
        /// </summary>
        public int NextRequestDelay { get; private set; }

        /// <summary>
        /// Следующий запрос, который нужно выполнить
        /// </summary>
        public string NextActionUrl { get; private set; }

        /// <summary>
        /// Обработка параметров конкретного ответа. Метод вызывается только при успешной обработке Result
        /// </summary>
        /// <param name="xml">Xml в формате YmResponse</param>
        protected virtual void ProcessRequestSpecificData(XDocument xml)
        {
        }

        /// <summary>
        /// Обработка параметров конкретного ответа в виде строки
        /// </summary>
        protected virtual void ProcessRequestSpecificData(string response)
        {
        }

        /// <summary>
        /// Обработка параметров конкретного ответа в виде массива байтов
        /// </summary>
        protected virtual void ProcessRequestSpecificData(byte[] bytes)
        {
        }

        /// <summary>
        /// Entry point for XML replies from YmRequest.BuildResponse. The common block is always
        /// parsed, even when the subclass hook is then skipped.
        /// </summary>
        public void LoadResponseData(XDocument xml)
        {
            //Загружаем результат обработки
            ProcessResult(xml);

            //Только в случае успеха обрабатываем 
            //или пользователь может своими действиями исправить айдию, когда в запросе указывается платежный пароль
            if ((ResultCode == YmResultCode.Success || ResultCode == YmResultCode.UserError))
            {
                ProcessRequestSpecificData(xml);
            }

        }

        /// <summary>
        /// Byte and string replies carry no result block, so ResultCode, Action and UserState keep
        /// their current values.
        /// </summary>
        public void LoadResponseData(byte[] bytes)
        {
            ProcessRequestSpecificData(bytes);
        }

        /// <summary>
        /// Used by YmRequest when neither XML nor byte handling is requested. The body text goes to
        /// the subclass hook unparsed.
        /// </summary>
        public void LoadResponseData(string response)
        {
            ProcessRequestSpecificData(response);
        }

        /// <summary>
        /// Загружает информацию о результатах обработки запроса
        /// </summary>
        private void ProcessResult(XDocument xml)
        {
            // These values are reset first, so a reply lacking parts of the result block reads as
            // UnknownError, UnknownAction and zero delay. UserState, NextActionUrl and ErrorList
            // are set only when their nodes are present.
            NextRequestDelay = 0;
            ResultCode = YmResultCode.UnknownError;
            Action = YmAction.UnknownAction;
            // A null document leaves just those defaults, and no error messages are collected.
            if (xml == null)
            {
                return;
            }
            if (xml.Root != null)
            {
                //Каково состояние текущей авторизации пользователя?
                XElement uStateXml = xml.Root.Element(UserstateNode);
                // Without a user-state node, UserState keeps its current value.
                if (uStateXml != null)
                {
                    // The state is carried by the name of the first child element; for example,
                    // <user-state><no-auth/></user-state> gives NoAuth. An empty user-state or an
                    // unknown name leaves UserState unchanged.
                    XElement uState = uStateXml.Elements().Where(x => x.NodeType == System.Xml.XmlNodeType.Element).FirstOrDefault();
                    string uStateName = uState == null ? string.Empty : uState.Name.LocalName.Trim();
                    // The trimmed local name is compared case-sensitively with the UserState
                    // constants, so a namespace on the element does not matter.
                    switch (uStateName)
                    {
                        case UserStateOk:
                            UserState = YmUserState.Ok;
                            break;
                        case UserStateNoAuth:
                            UserState = YmUserState.NoAuth;
                            break;
                        case UserStateNoSauth:
                            UserState = YmUserState.NoSauth;
                            break;
                        case UserStateNoAccount:
                            UserState = YmUserState.NoAccount;
                            break;
                        case UserStateNoHttps:
                            UserState = YmUserState.NoHttps;
                            break;
                    }
                }
                // The result block lives under response. If response or result is missing, only
                // the user state is read and ResultCode stays UnknownError.
                XElement response = xml.Root.Element(ResponseNode);
                if (response != null)
                {
                    XElement result = response.Element(ResultNode);

                    if (result != null)
                    {
                        //Результат?
                        XAttribute codeAttr = result.Attribute(ResultNodeCode);

                        // Without a code attribute, ResultCode stays UnknownError, which also
                        // triggers the error parsing below.
                        if (codeAttr != null)
                        {
                            // Codes are matched case-sensitively, so "Success" maps to
                            // UnknownError.
                            var resultCode = codeAttr.Value;
                            switch (resultCode)
                            {
                                case ResultCodeSuccess:
                                    ResultCode = YmResultCode.Success;
                                    break;
                                case ResultCodeNotAuthorized:
                                    ResultCode = YmResultCode.NotAuthorized;
                                    break;
                                case ResultCodeTechnicalError:
                                    ResultCode = YmResultCode.TechnicalError;
                                    break;
                                case ResultCodeUserError:
                                    ResultCode = YmResultCode.UserError;
                                    break;
                                case ResultCodeNoAccount:
                                    ResultCode = YmResultCode.NoAccount;
                                    break;
                                case ResultCodeOfferNotSigned:
                                    ResultCode = YmResultCode.OfferNotSigned;
                                    break;
                                case ResultCodeNoPhone:
                                    ResultCode = YmResultCode.NoPhone;
                                    break;
                                default:
                                    ResultCode = YmResultCode.UnknownError;
                                    break;
                            }
                        }

                        //Recommended action?
                        Action = YmAction.UnknownAction;
                        // The action attribute is read independently of the code, so a reply can
                        // pair any code with any action.
                        XAttribute actionAttr = result.Attribute(ResultNodeAction);
                        if (actionAttr != null)
                        {
                            switch (actionAttr.Value)
                            {
                                case ActionRetry:
                                    Action = YmAction.Retry;
                                    break;
                                case ActionProceedToNextStep:
                                    Action = YmAction.ProceedToNextStep;
                                    break;
                                case ActionCorrect:
                                    Action = YmAction.Correct;
                                    break;
                                case ActionNeedVerifier:
                                    Action = YmAction.NeedVerifier;
                                    break;
                                case ActionFirstChallengeCaptcha:
                                    Action = YmAction.FirstChallengeCaptcha;
                                    break;
                                case ActionFirstChallengeStrongAuth:
                                    Action = YmAction.FirstChallengeStrongAuth;
                                    break;
                                case ActionRepeatCheckOffer:
                                    Action = YmAction.RepeatCheckOffer;
                                    break;
                                case ActionCorrectChallengeStrongAuth:
                                    Action = YmAction.CorrectChallengeStrongAuth;
                                    break;
                                default:
                                    Action = YmAction.UnknownAction;
                                    break;
                            }
                        }




                        //delay
                        XAttribute delayAttr = result.Attribute(ResultNodeDelay);
                        // The delay is parsed as an int of milliseconds. Text that is not a valid
                        // int, such as "1.5" or an overflowing number, gives 0 rather than
                        // failing.
                        if (delayAttr != null)
                        {
                            int delay;
                            NextRequestDelay = int.TryParse(delayAttr.Value, out delay) ? delay : 0;
                        }

                        //url
                        XAttribute urlAttr = result.Attribute(ResultNodeUrl);
                        // NextActionUrl stays unset when the attribute is absent.
                        if (urlAttr != null)
                        {
                            NextActionUrl = urlAttr.Value;
                        }

                        // Error messages are gathered only for non-success codes, including an
                        // UnknownError that comes from a missing or unrecognised code.
                        if (ResultCode != YmResultCode.Success)
                        {
                            //Какие ошибки пришли с сервера
                            ParseErrorMessages(result);
                            // Both levels are scanned because each call looks at grandchildren.
                            // For example, with <response><result code="userError"><error
                            // code="c"><para>m</para></error></result></response>, the result call
                            // finds nothing, and the response call sees result's error child and
                            // adds code "c" with message "m".
                            ParseErrorMessages(response);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects error elements one level below the children of el. It creates ErrorList on
        /// first use, so the list is non-null after any non-success reply that has a result node.
        /// </summary>
        private void ParseErrorMessages(XContainer el)
        {
            if (el == null)
            {
                return;
            }
            // The list is created lazily and shared by both calls from ProcessResult, so errors
            // from result and from response end up in one list.
            if (ErrorList == null)
            {
                ErrorList = new List<YmResponseError>();
            }
            //Все ошибки могут быть на одном уровне, или вложены по уровням
            var errResult = el.Elements().Select(x => x.Element(ErrorNode));
            // Each child contributes at most its first error element. Children without one yield
            // null and are skipped.
            foreach (var elm in errResult)
            {
                if (elm == null)
                {
                    continue;
                }

                var code = elm.Attribute(ResultNodeCode);
                // A missing code or para becomes an empty string. An error with neither is
                // dropped, while one with only a message or only a code is kept.
                string errorCode = code != null ? code.Value : string.Empty;
                var para = elm.Element("para");
                string errorMsg = para != null ? para.Value : string.Empty;
                if (!string.IsNullOrEmpty(errorCode) || !string.IsNullOrEmpty(errorMsg))
                {
                    ErrorList.Add(new YmResponseError { ErrorCode = errorCode, ErrorMessage = errorMsg });
                }
            }
        }
    }
}
