/*
 * Checks the service on a time entry. A null or zero value fails only when the current company
 * requires a time entry service and its subscription is not free. The error is tied to the
 * ProjectItemId member.
 */
using Lanrinex.Resources;
using Lanrinex.Support;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Lanrinex.ViewModels.CustomValidationAttributes
{
    public class CustomTimeEntryValidation
    {
        public static ValidationResult ServiceValidation(int? value)
        {
            ValidationResult isValid = ValidationResult.Success;

            // A null value is treated like zero here.
            if (value.GetValueOrDefault() == 0 && LanrinexHelper.GetCurrentCompany().IsTimeEntryServiceRequired)
            {
                if (!LanrinexHelper.GetCurrentCompany().SubscriptionInformation.IsFree)
                {
                    isValid = new ValidationResult(AppStrings.Time_Entry_Service_Required_Validation_Message, new List<string> { "ProjectItemId" });
                }
            }

            return isValid;
        }
    }
}
