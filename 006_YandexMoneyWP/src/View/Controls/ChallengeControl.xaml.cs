/*
 * Shows one of four input panels for an authentication challenge (secure password, token response,
 * three grid codes, or a captcha picture with an answer box) and turns what the user typed into a
 * ChallengeResult. Assigning Challenge collapses and clears every panel, then reveals the one
 * matching the type. Result and HasResult read only the controls of that same type. Every input
 * change raises ResultChanged, and Enter in a box raises ControlClosed once HasResult is true, so
 * a host can enable its confirm action and close on Enter. The captcha picture loads through a
 * C1GifImage whose DownloadCompleted handler hands the finished image to CaptchaImage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using C1.Phone.Imaging;
using Yandex.Money.API;

namespace Yandex.Money.WP.View.Controls
{
    public partial class ChallengeControl
    {
        /// <summary>
        /// Downloads the captcha GIFs. It is created once with a single DownloadCompleted
        /// subscription, and its UriSource is replaced for each new or refreshed captcha.
        /// </summary>
        private readonly C1GifImage _captchaGifImage;
        /// <summary>
        /// Starts as Unknown so Result and HasResult can be read before any challenge is assigned;
        /// HasResult is false in that state.
        /// </summary>
        private Challenge _challenge = new Challenge { Type = ChallengeType.Unknown };

        public ChallengeControl()
        {
            InitializeComponent();

            // The password panel starts visible; assigning a Challenge collapses it again for the
            // other types.
            SetSecurePasswordVisibility(Visibility.Visible);
            SetTokenResponseVisibility(Visibility.Collapsed);
            SetGridCodesVisibility(Visibility.Collapsed);
            SetCaptchaVisibility(Visibility.Collapsed);

            _captchaGifImage = new C1GifImage();
            _captchaGifImage.DownloadCompleted += CaptchaDownloadCompleted;
        }

        public Challenge Challenge
        {
            set
            {
                // Every panel is collapsed and cleared first, so input from a previous challenge
                // never carries into the new one.
                SetSecurePasswordVisibility(Visibility.Collapsed);
                SetTokenResponseVisibility(Visibility.Collapsed);
                SetGridCodesVisibility(Visibility.Collapsed);
                SetCaptchaVisibility(Visibility.Collapsed);

                // A null value keeps the current Challenge object but sets its Type to Unknown,
                // which leaves every panel hidden and HasResult false.
                if (value == null)
                {
                    _challenge.Type = ChallengeType.Unknown;
                    return;
                }

                _challenge = value;
                switch (_challenge.Type)
                {
                    case ChallengeType.SecurePassword:
                        SetSecurePasswordVisibility(Visibility.Visible);
                        break;
                    case ChallengeType.Token:
                        SetTokenResponseVisibility(Visibility.Visible);
                        break;
                    case ChallengeType.VirtualGrid:
                    case ChallengeType.RealGrid:
                        SetGridCodesVisibility(Visibility.Visible);
                        Code0NameBox.Text = _challenge.Code0;
                        Code1NameBox.Text = _challenge.Code1;
                        Code2NameBox.Text = _challenge.Code2;
                        break;
                    case ChallengeType.Captcha:
                        SetCaptchaVisibility(Visibility.Visible);
                        // The picture appears only after CaptchaDownloadCompleted runs; until then
                        // CaptchaImage.Source stays null and HasResult stays false.
                        _captchaGifImage.UriSource = new Uri(_challenge.Url);
                        break;
                    // This includes Unknown: a Challenge whose Type is Unknown throws here, so
                    // callers must filter it out before assigning.
                    default:
                        throw new ArgumentException("Unknown challenge type");
                }
            }
        }

        public ChallengeResult Result
        {
            get
            {
                // Type is copied even for Unknown, in which case the result carries no answer
                // fields.
                var result = new ChallengeResult { Type = _challenge.Type };
                switch (_challenge.Type)
                {
                    case ChallengeType.SecurePassword:
                        result.Password = PasswordBox.Password;
                        break;
                    case ChallengeType.Token:
                        result.TokenResponse = TokenResponseBox.Text;
                        break;
                    case ChallengeType.RealGrid:
                    case ChallengeType.VirtualGrid:
                        result.Code0 = Code0Box.Text;
                        result.Code1 = Code1Box.Text;
                        result.Code2 = Code2Box.Text;
                        break;
                    case ChallengeType.Captcha:
                        result.CaptchaAnswer = CaptchaAnswerBox.Text;
                        break;
                }
                return result;
            }
        }

        public bool HasResult
        {
            get
            {
                switch (_challenge.Type)
                {
                    case ChallengeType.SecurePassword:
                        return !string.IsNullOrEmpty(PasswordBox.Password);
                    case ChallengeType.Token:
                        return !string.IsNullOrEmpty(TokenResponseBox.Text);
                    case ChallengeType.RealGrid:
                    case ChallengeType.VirtualGrid:
                        // All three grid boxes need text; a single empty box keeps the result
                        // incomplete.
                        return !string.IsNullOrEmpty(Code0Box.Text)
                               && !string.IsNullOrEmpty(Code1Box.Text)
                               && !string.IsNullOrEmpty(Code2Box.Text);
                    case ChallengeType.Captcha:
                        // The picture must have loaded, so an answer typed while a refresh is
                        // still downloading is not accepted.
                        return CaptchaImage.Source != null && !string.IsNullOrEmpty(CaptchaAnswerBox.Text);
                    default:
                        return false;
                }
            }
        }

        public event EventHandler ResultChanged;

        private void OnResultChanged()
        {
            if (ResultChanged != null)
            {
                ResultChanged(this, new EventArgs());
            }
        }

        public event EventHandler ControlClosed;

        private void OnControlClosed()
        {
            if (ControlClosed != null)
            {
                ControlClosed(this, new EventArgs());
            }
        }

        private void SetSecurePasswordVisibility(Visibility visibility)
        {
            // Each of these setters clears its input whether it shows or hides the panel, and the
            // Challenge setter relies on that to drop stale answers.
            PasswordBox.Password = "";
            Password.Visibility = visibility;
        }

        private void SetTokenResponseVisibility(Visibility visibility)
        {
            TokenResponseBox.Text = "";
            TokenResponse.Visibility = visibility;
        }

        private void SetGridCodesVisibility(Visibility visibility)
        {
            Code0Box.Text = "";
            Code1Box.Text = "";
            Code2Box.Text = "";
            Codes.Visibility = visibility;
        }

        private void SetCaptchaVisibility(Visibility visibility)
        {
            CaptchaImage.Source = null;
            CaptchaAnswerBox.Text = "";
            Captcha.Visibility = visibility;
        }

        /// <summary>
        /// Shared by the three grid code boxes. It uppercases the input and, when a box reaches two
        /// characters, moves focus to the next box. For example, typing "a1" in Code0Box leaves
        /// "A1" and focuses Code1Box. Code2Box has no next box, so it keeps focus.
        /// </summary>
        private void CodeBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            OnResultChanged();

            TextBox box = (TextBox)sender;
            box.Text = box.Text.ToUpper();
            // Replacing Text resets the caret, so the caret is put back at the end to let typing
            // continue.
            box.SelectionStart = box.Text.Length;
            if (box.Text.Length != 2)
            {
                return;
            }

            if (sender == Code0Box)
            {
                Code1Box.Focus();
                return;
            }

            if (sender == Code1Box)
            {
                Code2Box.Focus();
                return;
            }
        }

        /// <summary>
        /// Backspace in an empty box moves focus back one box, so the user can erase across boxes.
        /// Enter closes the control only from the last box.
        /// </summary>
        private void CodeBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back && string.IsNullOrEmpty(((TextBox)sender).Text))
            {
                if (sender == Code2Box)
                {
                    Code1Box.Focus();
                }
                
                if (sender == Code1Box)
                {
                    Code0Box.Focus();
                }

                return;
            }

            if (e.Key == System.Windows.Input.Key.Enter && sender == Code2Box && HasResult)
            {
                OnControlClosed();
            }
        }

        /// <summary>
        /// Enter in the password, token or captcha box closes the control only when HasResult is
        /// true.
        /// </summary>
        private void BoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter && HasResult)
            {
                OnControlClosed();
            }
        }

        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            OnResultChanged();
        }

        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            OnResultChanged();
        }

        /// <summary>
        /// Clears the current picture and disables the button until the download completes, so only
        /// one refresh runs at a time. A random value from 10000 to 99999 is appended, so each
        /// refresh URL differs from the previous one.
        /// </summary>
        private void RefreshCaptchaButtonClick(object sender, RoutedEventArgs e)
        {
            Random r = new Random();
            CaptchaImage.Source = null;
            RefreshCaptchaButton.IsEnabled = false;
            _captchaGifImage.UriSource =
                new Uri(_challenge.Url + string.Format("&cantread=1&ncrnd={0}", r.Next(10000, 100000)));
        }

        /// <summary>
        /// Re-enables refresh and shows the downloaded image, which satisfies the image part of
        /// HasResult for captcha.
        /// </summary>
        private void CaptchaDownloadCompleted(object sender, System.Net.OpenReadCompletedEventArgs e)
        {
            RefreshCaptchaButton.IsEnabled = true;
            CaptchaImage.Source = _captchaGifImage;
        }
    }
}
