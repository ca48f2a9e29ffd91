/*
 * Carries the answer to one authentication challenge: its type and whichever password, token, code
 * or captcha values apply.
 */
namespace Yandex.Money.API
  {
  public class ChallengeResult
  {
    public ChallengeType Type { get; set; }

    public string Password { get; set; }

    public string TokenResponse { get; set; }

    public string Code0 { get; set; }

    public string Code1 { get; set; }

    public string Code2 { get; set; }

    public string CaptchaAnswer { get; set; }
    }
  }
