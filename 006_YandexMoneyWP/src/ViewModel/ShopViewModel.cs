/*
 * Builds a shop payment form from an XForm description and tracks whether the form can be paid. A
 * caller sets XFormWrapper; FillUiContainerUp then walks the fields recursively, resolves one
 * control per visible field from the container, binds it to the field and subscribes to field
 * changes, so each edit re-runs CheckAllValues into IsReadyToPay. A failure while building a
 * control surfaces as InvalidParameterException, which BuildUiTree catches by clearing the
 * container and sending an error dialog. PaymentInProgress mirrors the payment processor's start
 * and stop events and keeps PaymentCommand from submitting twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Yandex.Ioc;
using Yandex.Money.API;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.View.Controls;
using Yandex.Money.WP.View.Controls.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using JetBrains.Annotations;
using Yandex.MVVM;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    public class ShopViewModel : YandexMoneyViewModelBase, IShopViewModel
    {
        private readonly IPaymentProcessor _paymentProcessor;
        private bool _isReadyToPay;
        private bool _paymentInProgress;

        public ShopViewModel([NotNull] IUiDispatcher uiDispatcher,
            [NotNull] INavigationManager navigationManager,
            [NotNull] IPaymentProcessor paymentProcessor)
            : base(uiDispatcher, navigationManager)
        {
            _paymentProcessor = paymentProcessor;
            // The processor's start and stop events are the only source of PaymentInProgress,
            // which the payment command reads as its re-entry guard.
            _paymentProcessor.PaymentProcessingStarted += (s, e) => PaymentInProgress = true;
            _paymentProcessor.PaymentProcessingStopped += (s, e) => PaymentInProgress = false;
        }

        public string ShopName { get; set; }

        public XFormWrapper XFormWrapper
        {
            get;
            set;
        }

        public bool IsReadyToPay
        {
            get { return _isReadyToPay; }
            private set
            {
                _isReadyToPay = value;
                OnPropertyChanged("IsReadyToPay");
            }
        }

        /// <summary>
        /// Runs on each bound field's PropertyChanged; while XFormWrapper is unset, IsReadyToPay is
        /// left as it is.
        /// </summary>
        private void CheckPaymentParams()
        {
            if (XFormWrapper == null) return;

            IsReadyToPay = XFormWrapper.CheckAllValues();
        }

        public bool PaymentInProgress
        {
            get { return _paymentInProgress; }
            private set
            {
                _paymentInProgress = value;
                OnPropertyChanged("PaymentInProgress");
            }
        }

        public void FillUiContainerUp([NotNull] IShopItemsContainer container)
        {
            if ((XFormWrapper == null) || (container == null)) return;

            BuildUiTree(container);
            // Readiness is evaluated only when something was added; an empty container, such as
            // one cleared after a build failure, leaves IsReadyToPay unchanged.
            if (container.HasItems()) IsReadyToPay = XFormWrapper.CheckAllValues();
        }

        private RelayCommand _paymentCommand;
        public RelayCommand PaymentCommand
        {
            get
            {
                // Created on first access and cached, so bindings get the same command instance
                // each time.
                return _paymentCommand ?? (_paymentCommand = new RelayCommand(() =>
                {
                    // Tapping pay while a payment is running is ignored instead of starting a
                    // second submission.
                    if (PaymentInProgress) return;
                    if (XFormWrapper == null) return;

                    var values = XFormWrapper.GetAllValues();
                    _paymentProcessor.PerformPaymentToShop(values);
                }));
            }
        }

        private RelayCommand _homeCommand;
        public RelayCommand HomeCommand
        {
            get
            {
                return _homeCommand ?? (_homeCommand = new RelayCommand(() =>
                {
                    NavigationManager.NavigateToMain();
                }));
            }
        }

        private void BuildUiTree(IShopItemsContainer shopItemsContainer)
        {
            if ((XFormWrapper == null) ||
                (XFormWrapper.Fields == null) ||
                (shopItemsContainer == null)) return;
            try
            {
                // Top-level fields of any type other than group, input and single-choice select
                // produce no control.
                foreach (var field in XFormWrapper.Fields)
                {
                    if (field is XformGroupField) BuildUiGroup(field as XformGroupField, shopItemsContainer);
                    else if (field is XformInputField) BuildUiInput(field as XformInputField, shopItemsContainer);
                    else if (field is XformSelect1Field) BuildUiSelect(field as XformSelect1Field, shopItemsContainer);
                }
            }
            catch (InvalidParameterException exc)
            {
                shopItemsContainer.Clear();
                SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["ShopUiParamsInternalException"],
                    exc.Message, MessageBoxButton.OK);
            }
        }

        private void BuildUiGroup(XformGroupField group, IShopItemsContainer shopItemsContainer)
        {
            if ((group == null) || (shopItemsContainer == null)) return;

            // A group label becomes its own label item, placed before the group's children.
            if (!string.IsNullOrEmpty(group.Label))
            {
                var label = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<IShopLabel>();
                label.Text = group.Label;
                shopItemsContainer.AddItem(label);
            }

            if (group.Childs == null) return;

            // PROPERTY1 and PROPERTY2 children in Normal state are treated as phone codes and
            // phone numbers; children in other states are not paired and stay in the ordinary
            // list.
            var phoneCodes = group.Childs.Where(x => (x.Bind == "PROPERTY1") &&
                (x.State == XformFieldState.Normal)).ToList();
            var phoneNumbers = group.Childs.Where(x => (x.Bind == "PROPERTY2") &&
                (x.State == XformFieldState.Normal)).ToList();
            var childs = group.Childs;

            // Pairing happens only for equal, non-zero counts. Two codes and two numbers give two
            // phone controls, while one code and two numbers give none and all three fields go
            // through the ordinary branches.
            if ((phoneNumbers.Count > 0) && (phoneCodes.Count > 0) &&
                (phoneNumbers.Count == phoneCodes.Count))
            {
                BuildUiPhone(phoneCodes, phoneNumbers, shopItemsContainer);
                // Removing the paired fields keeps them from also being rendered as separate
                // inputs.
                childs =
                    childs.Except(phoneCodes).Except(phoneNumbers).ToList();
            }

            foreach (var child in childs)
            {
                if (child is XformGroupField) BuildUiGroup(child as XformGroupField, shopItemsContainer);
                else if (child is XformInputField) BuildUiInput(child as XformInputField, shopItemsContainer);
                else if (child is XformSelect1Field) BuildUiSelect(child as XformSelect1Field, shopItemsContainer);
            }
        }

        /// <summary>
        /// Pairs codes and numbers by position, the first code with the first number, and binds
        /// each pair's Value properties into one phone control with each side's maximum length.
        /// </summary>
        private void BuildUiPhone(ICollection<XformField> codes, ICollection<XformField> phoneNumbers,
            IShopItemsContainer shopItemsContainer)
        {
            if ((codes == null) || (phoneNumbers == null) ||
                (shopItemsContainer == null) || (codes.Count != phoneNumbers.Count)) return;

            var enumPhoneCodes = codes.GetEnumerator();
            var enumPhoneNumbers = phoneNumbers.GetEnumerator();
            while (enumPhoneCodes.MoveNext() && enumPhoneNumbers.MoveNext())
            {
                var phone = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<IShopPhoneNumberField>();

                phone.BindCode(enumPhoneCodes.Current, "Value");
                phone.BindNumber(enumPhoneNumbers.Current, "Value");
                phone.MaxCodeLength(enumPhoneCodes.Current.MaxLength);
                phone.MaxNumberLength(enumPhoneNumbers.Current.MaxLength);
                shopItemsContainer.AddItem(phone);
                // Both halves of the pair re-check readiness, so editing either one updates
                // IsReadyToPay.
                enumPhoneCodes.Current.PropertyChanged += (o, e) => CheckPaymentParams();
                enumPhoneNumbers.Current.PropertyChanged += (o, e) => CheckPaymentParams();
            }
        }

        private void BuildUiInput(XformInputField field, IShopItemsContainer shopItemsContainer)
        {
            if ((field == null) || (shopItemsContainer == null) ||
                (field.State == XformFieldState.Hidden)) return;
            try
            {
                // Role is a flag set. A field with either the Sum or the Price flag gets a
                // currency control bound only to Value; any other field gets a text input bound to
                // Value and Hint.
                if ((field.Role & (XformFieldRole.Sum | XformFieldRole.Price)) != 0)
                {
                    var shopInputCurrencyField = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<IShopInputCurrencyField>();

                    shopInputCurrencyField.SetLabel(field.Label);
                    shopInputCurrencyField.BindTo(field, "Value");
                    shopItemsContainer.AddItem(shopInputCurrencyField);
                    field.PropertyChanged += (o, e) => CheckPaymentParams();
                }
                else
                {
                    var shopInputField = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<IShopInputField>();

                    shopInputField.SetLabel(field.Label);
                    shopInputField.BindValue(field, "Value");
                    shopInputField.BindHint(field, "Hint");
                    // Number-typed fields get a numeric input, and a maximum length is applied
                    // only when it is positive, so zero or less sets no limit.
                    shopInputField.IsNumeric = (field.XformFieldType == XformFieldType.Number);
                    if (field.MaxLength > 0) shopInputField.MaxLength(field.MaxLength);
                    shopItemsContainer.AddItem(shopInputField);
                    field.PropertyChanged += (o, e) => CheckPaymentParams();
                }
            }
            catch (Exception ex)
            {
                // Any exception is replaced by one carrying a localized generic message, so the
                // inner message does not reach the dialog that BuildUiTree shows.
                throw new InvalidParameterException((string)Application.Current.Resources.MergedDictionaries[1]["ShopUiParamsError"]);
            }
        }

        private void BuildUiSelect(XformSelect1Field field, IShopItemsContainer shopItemsContainer)
        {
            // Hidden selects and selects without a choice list or items are skipped and get no
            // control.
            if ((field == null) || (shopItemsContainer == null) ||
                (field.State == XformFieldState.Hidden) ||
                (field.Choice == null) || (field.Choice.Items == null)) return;
            try
            {
                var shopChoiceField = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<IShopChoiceField>();
                // Handlers go on each choice item rather than on the field, and they are attached
                // before SetDefaultSelection, so any item change it raises reaches
                // CheckPaymentParams.
                foreach (var item in field.Choice.Items)
                    item.PropertyChanged += (o, e) => CheckPaymentParams();
                shopChoiceField.BindList(field.Choice, "Items");
                if (!string.IsNullOrEmpty(field.Label)) shopChoiceField.SetLabel(field.Label);
                shopItemsContainer.AddItem(shopChoiceField);
                field.SetDefaultSelection();
            }
            catch (Exception ex)
            {
                throw new InvalidParameterException((string)Application.Current.Resources.MergedDictionaries[1]["ShopUiParamsError"]);
            }
        }
    }
}
