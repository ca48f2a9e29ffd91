/*
 * Dialog that wraps ChallengeControl under an upper-cased header. It forwards the control's result
 * changes, passes on the control's closing only once a result exists, and exposes the control's
 * Result and HasResult as its own.
 */
namespace Yandex.Money.WP.View.Dialogs
{
  using System;
  using System.Windows.Controls;
  using API;

  public partial class ChallengeDialog
  {
    public ChallengeDialog()
    {
      InitializeComponent();
      ChallengeControl.ControlClosed += ChallengeControlClosed;
      ChallengeControl.ResultChanged += ChallengeControlResultChanged;
    }

    /// <summary>
    /// header must not be null, because ToUpper is called on it.
    /// </summary>
    public ChallengeDialog(string header, Challenge challenge)
      :this()
    {
      Header.Text = header.ToUpper();
      ChallengeControl.Challenge = challenge;
    }


    void ChallengeControlResultChanged(object sender, EventArgs e)
    {
      OnResultChanged(e);
    }

    private void ChallengeControlClosed(object sender, EventArgs e)
    {
      if(HasResult)
          OnControlClosed(e);
    }

    public override object Result
    {
      get { return (ChallengeControl).Result; }
    }

    public override bool HasResult { get { return ChallengeControl.HasResult; } }
  }
}
