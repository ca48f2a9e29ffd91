/*
 * Maps the receiver-info text reply to a PaymentPayeeStatus: three exact error strings are matched
 * first, and any other reply is cut at "phone" or "hint" and then classed as Professional,
 * Identified or Anonymous.
 */
using System;
using System.Linq;

using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
	{
	public class DirectPaymentReceiverInfoResponse : YmResponse
  {
    public PaymentPayeeStatus ReceiverStatus
    {
      get; private set;
    }

	  protected override void ProcessRequestSpecificData(string response)
	  {
	    var outRes = response.Trim();

	    switch (outRes)
	    {
	      case "invalidToAccountTheSame":
	        ReceiverStatus = PaymentPayeeStatus.OwnAccount;
	        break;
	      case "ambiguous-receiver":
	        ReceiverStatus = PaymentPayeeStatus.Ambiguous;
	        break;
	      case "not-found":
	        ReceiverStatus = PaymentPayeeStatus.Invalid;
	        break;
	      default:
	        // "phone" is checked before "hint", so "truephone..." becomes "true" (Identified) and
	        // "prohint..." becomes "pro" (Professional); anything else left, including an empty
	        // string, is Anonymous.
	        if (outRes.Contains("phone"))
	          outRes = outRes.Substring(0, outRes.IndexOf("phone"));
	        else if (outRes.Contains("hint"))
					outRes = outRes.Substring(0, outRes.IndexOf("hint"));
	       
	        switch (outRes)
	        {
	          case "pro":
	            ReceiverStatus = PaymentPayeeStatus.Professional;
	            break;
	          case "true":
	            ReceiverStatus = PaymentPayeeStatus.Identified;
	            break;
	          default:
	            ReceiverStatus = PaymentPayeeStatus.Anonymous;
	            break;
	        }
	        break;
	    }
	  }
	}
	}
