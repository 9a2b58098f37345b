// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
using System;

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException(string message) : Exception(message)
    {
    }

    public class PaymentActionCancelledException() : Exception("The payment action was cancelled.")
    {
    }

    public class InsufficientLicenseException : Exception
    {
    }
}
