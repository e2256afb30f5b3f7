using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Autofac;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.ViewModels
{
    /// <summary>
    /// Checks values against the DataAnnotations attributes of the subclass's properties and keeps
    /// the messages of each property that failed. CanBeSubmitted is true while none is kept.
    /// </summary>
    public class BaseValidationViewModel : BaseViewModel
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public bool CanBeSubmitted => _errors.Count == 0;

        /// <summary>
        /// Validates the incoming value, so a setter can call it before the value is stored. A
        /// pass clears the property's earlier errors.
        /// </summary>
        protected virtual void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            var results = new List<ValidationResult>();
            if (Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results))
            {
                _errors.Remove(propertyName);
            }
            else
            {
                _errors[propertyName] = results.Select(x => x.ErrorMessage).ToList();
            }
        }

        /// <summary>
        /// Lets EntryValidationBehavior validate a property from the view.
        /// </summary>
        internal void Validate(object value, string propertyName) => ValidateProperty(value, propertyName);

        /// <summary>
        /// Validates every annotated property as it is stored and shows the messages.
        /// </summary>
        protected virtual bool ValidateSave()
        {
            var results = new List<ValidationResult>();
            var isValid = Validator.TryValidateObject(this, new ValidationContext(this), results, true);
            DisplayErrors(results.Select(x => x.ErrorMessage).ToList());
            return isValid;
        }

        /// <summary>
        /// Shows the messages in one toast; an empty list shows nothing.
        /// </summary>
        protected void DisplayErrors(List<string> errors)
        {
            App.GetContainer().Resolve<INavigationService>().DisplayMessage(errors);
        }
    }
}
