/*
 * Checks collected pay data against a payment: Amount must equal the given sum exactly and Tpn
 * must not be empty, each with its own message.
 */
using FluentValidation;
using Plugin.App.Models;

namespace Plugin.App.Validators
{
    public class DejavooPayDataValidator : AbstractValidator<DejavooPayData>
    {
        public DejavooPayDataValidator(decimal sum)
        {
            RuleFor(data => data.Amount).Equal(sum).WithMessage($"Amount must equal the payment sum {sum}.");
            RuleFor(data => data.Tpn).NotEmpty().WithMessage("Tpn must not be empty.");
        }
    }
}
